/*
 * Tab header control that shows a text label and acts like one radio button among the sibling
 * headers in its parent. Text and TextMargin are styled properties, and their class handlers copy
 * each new value onto the inner TextBlock. IsSelected holds the selection state. Its change
 * handler runs SetSelectState, which copies the value into _isSelected and restyles the header. On
 * selection it also clears IsSelected on every other ControlTabHeaderButton in the same parent
 * Panel and raises SelectedEvent. Hovering and pressing change the look, or select the header,
 * only while it is not already selected.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Input;

namespace TALRORO.DriveMapping.Control
{
    public partial class ControlTabHeaderButton : UserControl
    {
        #region ctor
        string title;
        public ControlTabHeaderButton()
        {
            // Both named parts are looked up right after the XAML load, and a missing one throws
            // at once, so later handlers use txt and border without null checks.
            InitializeComponent(true);

            this.txt = this.FindControl<TextBlock>("txt")
                ?? throw new InvalidOperationException("txt not found.");

            this.border = this.FindControl<Border>("border")
                ?? throw new InvalidOperationException("border not found.");

            // Starting border colour for an unselected header; hovering and deselection replace it
            // later.
            this.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 204, 204, 204), 1d);
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        #endregion

        public static readonly StyledProperty<string>
            TextProperty = AvaloniaProperty.Register<ControlTabHeaderButton, string>
            (nameof(Text), "");

        /// <summary>
        /// A null value is reported as an empty string, so readers of Text never get null.
        /// </summary>
        public string Text { get => GetValue(TextProperty) ?? String.Empty; set => SetValue(TextProperty, value); }

        public static readonly StyledProperty<Thickness>
            TextMarginProperty = AvaloniaProperty.Register<ControlTabHeaderButton, Thickness>
            (nameof(TextMargin), new Thickness());

        public Thickness TextMargin { get => GetValue(TextMarginProperty); set => SetValue(TextMarginProperty, value); }

        public static readonly StyledProperty<bool>
            IsSelectedProperty = AvaloniaProperty.Register<ControlTabHeaderButton, bool>
            (nameof(IsSelected));

        public bool IsSelected { get => GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        private void SyncText() => this.txt.Text = this.Text;

        private void SyncTextMargin() => this.txt.Margin = this.TextMargin;

        static ControlTabHeaderButton()
        {
            // Class handlers run only when a value actually changes, so setting IsSelected to its
            // current value neither restyles nor raises SelectedEvent.
            TextProperty.Changed.AddClassHandler<ControlTabHeaderButton>((x, _) => x.SyncText());

            TextMarginProperty.Changed.AddClassHandler<ControlTabHeaderButton>((x, _) => x.SyncTextMargin());

            IsSelectedProperty.Changed.AddClassHandler<ControlTabHeaderButton>((x, _) => x.SetSelectState(x.IsSelected));
        }

        /// <summary>
        /// Copy of IsSelected set by SetSelectState; the pointer handlers read it so the selected
        /// look is left alone.
        /// </summary>
        bool _isSelected;
        protected override void OnPointerEntered(PointerEventArgs e)
        {
            if (!_isSelected)
            {
                this.Background = Brushes.White;
                this.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 163, 184, 204), 1d);
                this.BorderThickness = new Thickness(1, 1, 1, 1);
            }

            base.OnPointerEntered(e);
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            if (!_isSelected)
            {
                this.Background = Brushes.Transparent;
                this.BorderBrush = new SolidColorBrush(Color.Parse("#E8EEF7"), 1);
                this.BorderThickness = new Thickness(1);
            }

            base.OnPointerExited(e);
        }

        /// <summary>
        /// A press on an unselected header sets IsSelected, and its change handler does the
        /// restyling and clears the siblings; pressing the selected header adds nothing.
        /// </summary>
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            if (!_isSelected)
            {
                this.IsSelected = true;
            }
            base.OnPointerPressed(e);
        }

        public event EventHandler SelectedEvent;
        /// <summary>
        /// Example: with headers A (selected) and B, pressing B runs this with true. A gets
        /// IsSelected false, which runs this method again for A and clears its backgrounds with
        /// thickness 0. The loop then gives A its brush and thickness 1 again, and B gets its
        /// highlight colours before SelectedEvent fires for B.
        /// </summary>
        private void SetSelectState(bool value)
        {
            _isSelected = value;
            try
            {
                if (_isSelected)
                {
                    // Siblings are reached through the parent cast to Panel; if the parent is not
                    // a Panel the cast throws, the empty catch ends the work, and only _isSelected
                    // has changed.
                    foreach (Avalonia.Controls.Control child in ((Panel)this.Parent).Children)
                    {
                        if (child is ControlTabHeaderButton rdo)

                        {
                            if (rdo != this)
                            {
                                rdo.IsSelected = false;
                                rdo.BorderBrush = new SolidColorBrush(Color.Parse("#E8EEF7"), 1);
                          

                            }
                            else
                            {
                                rdo.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 163, 177, 204), 1);
                                rdo.border.Background = new SolidColorBrush(Color.FromArgb(255, 224, 235, 255), 1);
                            }
                            // Applied to every header in the group, after the nested deselection
                            // above has set the other headers' thickness to 0.
                            rdo.BorderThickness = new Thickness(1);

                            if (rdo == this && SelectedEvent != null)
                                SelectedEvent(this, new EventArgs());
                        }
                    }
                }
                else
                {
                    // Deselection clears both the control's and the inner border's backgrounds;
                    // BorderBrush is set by the selecting header's loop.
                    this.Background = Brushes.Transparent;
                    this.border.Background = Brushes.Transparent;
                    this.BorderThickness = new Thickness(0);
                }
            }
            catch { }

        }



    }
}
