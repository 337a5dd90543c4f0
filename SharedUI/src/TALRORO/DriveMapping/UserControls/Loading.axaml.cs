/*
 * A loading spinner control that turns a canvas by 36 degrees every 90 ms. The constructor caches
 * the canvas's rotate transform and the tip text block, then sets up the timer. When the control
 * is loaded, the handler places nine ellipses on a ring and starts the timer. The timer stops on
 * unload and whenever the control is hidden, and starts again when it is shown.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Controls.Shapes;
using Avalonia.Media.Transformation;

namespace TALRORO.DriveMapping.UserControls
{
    public partial class Loading : UserControl
    {
        private DispatcherTimer animationTimer;
        private RotateTransform _spinnerRotate;
        private TextBlock _loadingTip;

        public string LoadingTipMessage
        {
            set
            {
                // The text block is looked up once in the constructor, so if it is missing, any
                // message set here is silently dropped.
                if (_loadingTip != null)
                {
                    _loadingTip.Text = value;
                }
            }
        }
        public Loading()
        {
            this.InitializeComponent();

            var canvas = this.FindControl<Canvas>("SpinnerCanvas");
            // If the canvas has no RotateTransform, `_spinnerRotate` stays null and every tick
            // does nothing.
            if (canvas?.RenderTransform is RotateTransform rotate)
            {
                _spinnerRotate = rotate;
            }

            _loadingTip = this.FindControl<TextBlock>("LoadingTip");

            // Setup animation timer
            animationTimer = new DispatcherTimer(DispatcherPriority.Normal);
            animationTimer.Interval = TimeSpan.FromMilliseconds(90);
            animationTimer.Tick += HandleAnimationTick;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void Start()
        {
            animationTimer.Start();
        }

        private void Stop()
        {
            animationTimer.Stop();
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            if (_spinnerRotate != null)
            {
                // The modulo keeps the angle in [0, 360). Ten ticks make one full turn in 900 ms,
                // and each step matches the 36° spacing of the circles.
                _spinnerRotate.Angle = (_spinnerRotate.Angle + 36) % 360;
            }
        }

        private void HandleLoaded(object sender, VisualTreeAttachmentEventArgs e)
        {
            // Position circles C0–C8 on a circle of radius 10
            for (int i = 0; i <= 8; i++)
            {
                var circle = this.FindControl<Ellipse>($"C{i}");
                if (circle != null)
                {
                    // The circle is divided into ten slots but only i = 0..8 are filled, which
                    // leaves one gap. For i = 0 and a 5-unit circle, x = 12.5 + 0 - 2.5 = 10 and y
                    // = 12.5 - 10 - 2.5 = 0, the top slot.
                    double angle = Math.PI + (i * 2 * Math.PI / 10); // Start at 180° and step 36°
                    double x = 12.5 + (Math.Sin(angle) * 10) - (circle.Width / 2); // Center X: 12.5, RADIUS: 10
                    double y = 12.5 + (Math.Cos(angle) * 10) - (circle.Height / 2); // Center Y: 12.5, RADIUS: 10

                    Canvas.SetLeft(circle, x);
                    Canvas.SetTop(circle, y);
                }
            }

            Start(); // Start spinner spin
        }

        private void HandleUnloaded(object sender, VisualTreeAttachmentEventArgs e)
        {
            Stop();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // Hiding pauses the timer and showing restarts it, independent of the loaded handlers.
            if (change.Property == Visual.IsVisibleProperty)
            {
                if (change.NewValue is bool isVisible)
                {
                    if (isVisible)
                    {
                        Start();
                    }
                    else
                    {
                        Stop();
                    }
                }
            }
        }
    }
}
