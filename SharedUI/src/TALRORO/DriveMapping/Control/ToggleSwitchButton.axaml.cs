/*
 * Draws a two-state switch whose sliding block and track color follow the IsTurnOn styled
 * property, and flips that property on each pointer release. The constructor resolves the named
 * XAML parts, then sizes them from IconSize and InternalMargin once the control loads. A static
 * class handler reacts to each IsTurnOn change by recoloring the inner track and moving the block
 * left or right, while pointer enter and exit handlers shade the track on top of that state.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace TALRORO.DriveMapping.Control;

public partial class ToggleSwitchButton : UserControl
{
    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<ToggleSwitchButton, string>(nameof(Text));
    /// <summary>
    /// NaN means no size was given, and the Loaded handler then leaves the XAML dimensions as they
    /// are.
    /// </summary>
    public static readonly StyledProperty<double> IconSizeProperty =
        AvaloniaProperty.Register<ToggleSwitchButton, double>(nameof(IconSize), Double.NaN);
    public static readonly StyledProperty<Thickness> InternalMarginProperty =
        AvaloniaProperty.Register<ToggleSwitchButton, Thickness>(nameof(InternalMargin));
    public static readonly StyledProperty<IBrush?> TurnOnStateColorProperty =
    AvaloniaProperty.Register<ToggleSwitchButton, IBrush?>(nameof(TurnOnStateColor));
    public static readonly StyledProperty<bool> IsTurnOnProperty =
        AvaloniaProperty.Register<ToggleSwitchButton, bool>(nameof(IsTurnOn), false);
    public ToggleSwitchButton()
    {
        InitializeComponent();
        // Each named part must exist in the XAML; a missing one throws here, so the handlers below
        // use these fields without null checks.
        MainGrid = this.FindControl<Grid>("MainGrid") ?? throw new InvalidOperationException("MainGrid not found.");
        ExternalBorder = this.FindControl<Border>("ExternalBorder") ?? throw new InvalidOperationException("ExternalBorder not found.");
        BlockBorder = this.FindControl<Border>("BlockBorder") ?? throw new InvalidOperationException("BlockBorder not found.");
        tbMain = this.FindControl<TextBlock>("tbMain") ?? throw new InvalidOperationException("tbMain not found.");
        MiddleBorder = this.FindControl<Border>("MiddleBorder") ?? throw new InvalidOperationException("MiddleBorder not found.");
        InternalBorder = this.FindControl<Border>("InternalBorder") ?? throw new InvalidOperationException("InternalBorder not found.");
        Loaded += (sender, e) =>
        {
            // Example: IconSize 20 gives a 20 by 50 grid and outer border, a block about 11.56
            // wide, and a left margin of 60 on the label, placing it past the 50-wide track.
            if (!Double.IsNaN(IconSize))
            {
                MainGrid.Height = IconSize;
                MainGrid.Width = IconSize * 2.5;
                ExternalBorder.Height = IconSize;
                ExternalBorder.Width = IconSize * 2.5;
                BlockBorder.Height = IconSize;
                BlockBorder.Width = IconSize / 1.73;
                tbMain.Margin = new Thickness(IconSize * 3, 0, 0, 0);
            }

            MiddleBorder.Margin = InternalMargin;
            // The inner border gets half of each side of InternalMargin, so a margin of 4 becomes
            // 2.
            InternalBorder.Margin = new Thickness(InternalMargin.Left / 2,
                InternalMargin.Top / 2, InternalMargin.Right / 2, InternalMargin.Bottom / 2);

            // Text is copied to the label once at load; later changes to Text are not pushed to
            // tbMain by this code.
            if (Text != null)
            {
                tbMain.Text = Text;
            }
        };

        PointerEntered += (sender, e) =>
        {
            if (IsTurnOn)
            {
                // Hover on the on state re-tints only solid brushes, keeping their RGB with alpha
                // 204; other brush types keep their look.
                if (TurnOnStateColor is SolidColorBrush brush)
                {
                    Color c = brush.Color;
                    InternalBorder.Background = new SolidColorBrush(new Color(204, c.R, c.G, c.B));
                }
            }
            else
            {
                // Off-state hover uses a lighter gray than the 0xbf gray that pointer exit and
                // SetIsturnOnState restore.
                InternalBorder.Background = new SolidColorBrush((Color.FromArgb(255, 0xcc, 0xcc, 0xcc)));
            }
        };

        PointerExited += (sender, e) =>
        {
            if (IsTurnOn)
            {
                InternalBorder.Background = TurnOnStateColor;
            }
            else
            {
                InternalBorder.Background = new SolidColorBrush((Color.FromArgb(255, 0xbf, 0xbf, 0xbf)));
            }
        };
    }

    public string Text
    {
      get => GetValue(TextProperty);
      set => SetValue(TextProperty, value);
    }
    public double IconSize
    {
      get => GetValue(IconSizeProperty);
      set => SetValue(IconSizeProperty, value);
    }
    public Thickness InternalMargin
    {
      get=>GetValue(InternalMarginProperty);
      set=>SetValue(InternalMarginProperty, value);
    }

    public IBrush? TurnOnStateColor
    {
      get=>GetValue(TurnOnStateColorProperty);
      set=>SetValue(TurnOnStateColorProperty, value);
    }

    public bool IsTurnOn
    {
      get => GetValue(IsTurnOnProperty);
      set { SetValue(IsTurnOnProperty, value); }
    }
    /// <summary>
    /// Setting IsTurnOn here fires the class change handler, which updates the visuals before the
    /// base handling runs.
    /// </summary>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        if (IsTurnOn)
        {
            IsTurnOn = false;
            
        }
        else
        {
            IsTurnOn = true;
            
        }
        base.OnPointerReleased(e);
    }

    static ToggleSwitchButton()
    {
        // Registered once for the class, so every instance reacts to any IsTurnOn change, whether
        // from a click, a binding or code; the default false value raises no change.
        IsTurnOnProperty.Changed.AddClassHandler<ToggleSwitchButton>((x, _) => x.SetIsturnOnState(x.IsTurnOn));
    }

    private void SetIsturnOnState(bool value)
    {
        // Any exception is swallowed, leaving the previous visuals in place.
        try
        {
            if (value)
            {
                InternalBorder.Background = TurnOnStateColor;
                BlockBorder.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else
            {
                InternalBorder.Background = new SolidColorBrush((Color.FromArgb(255, 0xbf, 0xbf, 0xbf)));
                BlockBorder.HorizontalAlignment = HorizontalAlignment.Left;
            }
        }
        catch (Exception e)
        {

        }
    }

}
