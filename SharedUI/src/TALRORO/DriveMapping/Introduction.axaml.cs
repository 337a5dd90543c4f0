/*
 * An Avalonia window that pages through a fixed run of six introduction slides, moved by next and
 * back arrows or by clicking dot indicators. After each move, the current slide index drives three
 * things kept in step: the shown image, whether the back arrow is visible, and which dot is
 * highlighted. Every image goes through one per-window cache, so hover icon swaps reuse bitmaps
 * after their first load. Leaving by the quit button, the close icon or stepping past the last
 * slide closes the window, and first opens a Logon window unless SetBack(true) was called;
 * ShowAsync always sets it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.Controls.Shapes;
using TALRORO.DriveMapping;

namespace TALRORO.DriveMapping
{
    public partial class Introduction : Window
    {
        #region "Constants"
        /// <summary>
        /// Bounds the slide list that is built and the index checks in the next and dot handlers;
        /// the indicator loop relies instead on panel child positions matching slide indexes.
        /// </summary>
        private const int SlideCount = 6;
        #endregion

        #region "Fields"
      
        private static readonly string CloseIcon = "avares://SharedUI/Assets/Icons/introclose.png";
        private static readonly string CloseHoverIcon = "avares://SharedUI/Assets/Icons/closeOver.png";
        private static readonly string FullSizeIcon = "avares://SharedUI/Assets/Icons/FullSize.png";
        private static readonly string FullSizeHoverIcon = "avares://SharedUI/Assets/Icons/FullSize_over.png";
        private static readonly string RestoreIcon = "avares://SharedUI/Assets/Icons/restore.png";
        private static readonly string RestoreHoverIcon = "avares://SharedUI/Assets/Icons/restore_over.png";

        /// <summary>
        /// Maps a URI or file path to its loaded bitmap; the ignore-case comparer makes strings
        /// differing only in case share one entry.
        /// </summary>
        private readonly Dictionary<string, IImage> _imageCache = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _slides;
        /// <summary>
        /// When false, each way of leaving the window opens a Logon window before closing.
        /// </summary>
        private bool _canBack = false;
        /// <summary>
        /// Index into _slides, kept between 0 and SlideCount - 1 whenever a slide is shown.
        /// </summary>
        private int _selectedIndex;

        private readonly Image _intoImage;
        private readonly Button _quitButton;
        private readonly Image _fullSize;
        private readonly Image _closeImage;
        private readonly Image _next;
        private readonly Image _back;
        private readonly StackPanel _panel;

        #endregion

        #region "Construction"
        public Introduction()
        {
            // Built before the controls are looked up because the constructor shows slide 0 at its
            // end.
            _slides = BuildSlideUris();
            InitializeComponent();
            // Each lookup throws if the markup lacks the named control, so a renamed element fails
            // at construction rather than as a later null reference.
            _intoImage = this.FindControl<Image>("IntoImage") ?? throw new InvalidOperationException("IntoImage not found.");
            _quitButton = this.FindControl<Button>("QuitButton") ?? throw new InvalidOperationException("QuitButton not found.");
            _fullSize = this.FindControl<Image>("FullSize") ?? throw new InvalidOperationException("FullSize not found.");
            _closeImage = this.FindControl<Image>("CloseImage") ?? throw new InvalidOperationException("CloseImage not found.");
            _next = this.FindControl<Image>("Next") ?? throw new InvalidOperationException("Next not found.");
            _back = this.FindControl<Image>("Back") ?? throw new InvalidOperationException("Back not found.");
            _panel = this.FindControl<StackPanel>("Panel") ?? throw new InvalidOperationException("Panel not found.");

            // Static icons.
            _closeImage.Source = LoadImage(CloseIcon);
            _fullSize.Source = LoadImage(FullSizeIcon);

            // Nav icons.
            _next.Source = LoadImage(GetNextIconUri(isHover: false));
            _back.Source = LoadImage(GetBackIconUri(isHover: false));

            _selectedIndex = 0;
            _intoImage.Source = LoadImage(_slides[_selectedIndex]);
            UpdateIndicators();
        }

        /// <summary>
        /// Read only when the window is being left, so it must be set before the user can close it.
        /// </summary>
        public void SetBack(bool isBack)
        {
            _canBack = isBack;
        }
        #endregion

        #region "Functions"
        public static async Task<bool?> ShowAsync(Window parentWindow)
        {
            var dialog = new Introduction();
            dialog.SetBack(true);
            dialog.ShowInTaskbar = false;
            // Every close path here calls Close() without a result, so the returned task completes
            // with null.
            return await dialog.ShowDialog<bool?>(parentWindow);
        }
        #endregion

        #region "Events"
        private void Window_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Lets the window be moved by dragging it with the left button.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                BeginMoveDrag(e);
            }
        }

        private void Quit_Click(object? sender, RoutedEventArgs e)
        {
            // Same rule as the other exits: Logon opens only when the window was not marked as
            // able to go back.
            if (!_canBack)
            {
                var login = new Logon();
                login.Show();
            }
                
            Close();
        }

        private void Next_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            // Example: on index 5, the sixth slide, a click makes 6, which equals SlideCount, so
            // the window closes instead of indexing past the list.
            _selectedIndex++;

            if (_selectedIndex >= SlideCount)
            {
                if (!_canBack)
                {
                    var login = new Logon();
                    login.Show();
                }

                Close();
                return;
            }

            // The back arrow shows from the second slide on.
            _back.IsVisible = _selectedIndex > 0;
            _intoImage.Source = LoadImage(_slides[_selectedIndex]);
            UpdateIndicators();
        }

        private void Back_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            // Math.Max clamps at 0, so back on the first slide only redraws the same slide.
            _selectedIndex = Math.Max(0, _selectedIndex - 1);
            _back.IsVisible = _selectedIndex > 0;
            _intoImage.Source = LoadImage(_slides[_selectedIndex]);
            UpdateIndicators();
        }

        private void Ellipse_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            if (sender is not Ellipse ellipse)
            {
                return;
            }

            if (ellipse.Tag == null)
            {
                return;
            }

            // The Tag is turned into invariant-culture text and parsed, so a Tag of "3" or the
            // integer 3 both select the fourth slide; a non-numeric Tag is ignored.
            if (!int.TryParse(Convert.ToString(ellipse.Tag,System.Globalization.CultureInfo.InvariantCulture), out var index))
            {
                return;
            }

            // Out-of-range tags are ignored so _slides is never indexed outside its six entries.
            if (index < 0 || index >= SlideCount)
            {
                return;
            }

            _selectedIndex = index;
            _back.IsVisible = _selectedIndex > 0;
            _intoImage.Source = LoadImage(_slides[_selectedIndex]);
            UpdateIndicators();
        }

        private void Close_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }
            if (!_canBack)
            {
                var login = new Logon();
                login.Show();
            }
            Close();
        }

        private void FullSize_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            // The icon tracks the new state: the restore icon while maximized, the full-size icon
            // otherwise.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                _fullSize.Source = LoadImage(FullSizeIcon);
            }
            else
            {
                WindowState = WindowState.Maximized;
                _fullSize.Source = LoadImage(RestoreIcon);
            }
        }

        private void Next_PointerEntered(object sender, PointerEventArgs e)
        {
            // Hover swaps go through LoadImage, so after the first use each icon comes from the
            // cache.
            _next.Source = LoadImage(GetNextIconUri(isHover: true));
        }
        private void Next_PointerExited(object sender, PointerEventArgs e)
        {
            _next.Source = LoadImage(GetNextIconUri(isHover: false));
        }

        private void Back_PointerEntered(object sender, PointerEventArgs e)
        {
            _back.Source = LoadImage(GetBackIconUri(isHover: true));
        }

        private void Back_PointerExited(object sender, PointerEventArgs e)
        {
            _back.Source = LoadImage(GetBackIconUri(isHover: false));
        }

        private void Close_PointerEntered(object sender, PointerEventArgs e)
        {
            _closeImage.Source = LoadImage(CloseHoverIcon);
        }

        private void Close_PointerExited(object sender, PointerEventArgs e)
        {
            _closeImage.Source = LoadImage(CloseIcon);
        }

        private void FullSize_PointerEntered(object sender, PointerEventArgs e)
        {
            // Picks the hover variant matching the current window state, so hovering does not show
            // the wrong action.
            _fullSize.Source = LoadImage(WindowState == WindowState.Maximized ? RestoreHoverIcon : FullSizeHoverIcon);
        }

        private void FullSize_PointerExited(object sender, PointerEventArgs e)
        {
            // Mirrors the entered handler, falling back to the plain icon for the current state.
            _fullSize.Source = LoadImage(WindowState == WindowState.Maximized ? RestoreIcon : FullSizeIcon);
        }
        #endregion

        #region "Utilities"
        /// <summary>
        /// Walks the panel's children by position and colours each Ellipse: yellow-green where the
        /// position equals _selectedIndex, gray elsewhere. Because i counts every child, a
        /// non-Ellipse child before the dots would shift which dot lights; with only dots,
        /// _selectedIndex 2 lights the third child.
        /// </summary>
        private void UpdateIndicators()
        {
            for (int i = 0; i < _panel.Children.Count; i++)
            {
                var child = _panel.Children[i];
                if (child is not Ellipse ellipse)
                {
                    continue;
                }

                // Fresh brushes are created for every dot on each call.
                ellipse.Fill = i == _selectedIndex ? new SolidColorBrush(Colors.YellowGreen) : new SolidColorBrush(Colors.Gray);
            }
        }

        private static List<string> BuildSlideUris()
        {
            var list = new List<string>(SlideCount);
            // File numbers 1 to 6 map to slide indexes 0 to 5.
            for (int i = 1; i <= SlideCount; i++)
            {
                list.Add($"avares://SharedUI/Resources/en-us/DMT_intro{i}.png");
            }
            return list;
        }

        private static string GetNextIconUri(bool isHover) => isHover
            ? "avares://SharedUI/Resources/en-us/NextOver.png"
            : "avares://SharedUI/Resources/en-us/Next.png";

        private static string GetBackIconUri(bool isHover) => isHover
            ? "avares://SharedUI/Resources/en-us/PreOver.png"
            : "avares://SharedUI/Resources/en-us/Pre.png";

        /// <summary>
        /// Returns a cached image when present; otherwise opens an avares URI through AssetLoader
        /// or a file path from disk. Returns null when neither applies, and a null result is not
        /// cached, so the same missing path is checked again on the next call.
        /// </summary>
        private IImage? LoadImage(string uriOrFilePath)
        {
            if (_imageCache.TryGetValue(uriOrFilePath, out var cached))
            {
                return cached;
            }

            IImage? loaded;

            // Only absolute URIs with the avares scheme go to the asset loader; any other string,
            // including other absolute URIs, falls to the file test, which takes the raw string as
            // a path.
            if (Uri.TryCreate(uriOrFilePath, UriKind.Absolute, out var uri) && uri.Scheme.Equals("avares", StringComparison.OrdinalIgnoreCase))
            {
                using var stream = AssetLoader.Open(uri);
                loaded = new Bitmap(stream);
            }
            else if (File.Exists(uriOrFilePath))
            {
                using var fileStream = File.OpenRead(uriOrFilePath);
                loaded = new Bitmap(fileStream);
            }
            else
            {
                return null;
            }

            // Stored only after a successful load.
            _imageCache[uriOrFilePath] = loaded;
            return loaded;
        }
        #endregion
    }
}
