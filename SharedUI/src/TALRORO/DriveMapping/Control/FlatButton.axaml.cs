/*
 * Draws a flat clickable button whose background and text colours follow pointer enter, exit,
 * press and release, and whose label follows the ButtonContent styled property. The constructor
 * sets the idle colours and hooks the pointer handlers. OnPropertyChanged keeps the label in sync
 * with later property changes, and OnPointerPressed raises Click.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using System;

namespace TALRORO.DriveMapping.Control
{
    public partial class FlatButton : UserControl
    {
        public static readonly StyledProperty<string> ButtonContentProperty =
            AvaloniaProperty.Register<FlatButton, string>(nameof(ButtonContent), defaultValue: string.Empty);

        public string ButtonContent
        {
            get => GetValue(ButtonContentProperty);
            set => SetValue(ButtonContentProperty, value);
        }
        public event EventHandler Click;
        public FlatButton()
        {
            InitializeComponent();
            this.border.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xcc, 0xcc, 0xcc));
            // ButtonContent usually still holds its registered default here, an empty string;
            // values set later, such as from XAML, arrive through OnPropertyChanged.
            this.tbBtnConten.Text = ButtonContent ?? string.Empty;

            this.PointerEntered += (_, _) =>
            {
                this.border.Background = new SolidColorBrush(Color.FromArgb(0xff, 0x66, 0x66, 0x66));
            };
            this.PointerExited += (_, _) =>
            {
                // Restores both the background and the text colour, undoing the hover look and the
                // pressed look.
                this.border.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xcc, 0xcc, 0xcc));
                this.tbBtnConten.Foreground = Brushes.Black;
            };
            this.PointerPressed += (_, _) =>
            {
                this.border.Background = Brushes.Black;
                this.tbBtnConten.Foreground = Brushes.White;
            };
            this.PointerReleased += (_, _) =>
            {
                this.border.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xcc, 0xcc, 0xcc));
                this.tbBtnConten.Foreground = Brushes.Black;
            };
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == ButtonContentProperty)
            {
                // Converts NewValue with a null check, so clearing the property shows an empty
                // label.
                this.tbBtnConten.Text = change.NewValue?.ToString() ?? string.Empty;
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // Click fires on press, before the base handler runs, not on release.
            Click?.Invoke(this, EventArgs.Empty);
            base.OnPointerPressed(e);
        }
    }
}
