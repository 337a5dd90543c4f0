using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using SharedUI.Model;

namespace SharedUI
{
    /// <summary>
    /// The enlarged thumbnail the local share list shows over an entry while the pointer rests on
    /// it. Its title keeps it out of the list of shareable windows (filterTitleList).
    /// </summary>
    public class PopupThumbnailWindow : Window
    {
        private readonly Image _image = new Image { Width = 320, Height = 180, Stretch = Stretch.Uniform };
        private readonly TextBlock _name = new TextBlock { Margin = new Thickness(4), TextTrimming = TextTrimming.CharacterEllipsis, HorizontalAlignment = HorizontalAlignment.Center };

        public PopupThumbnailWindow()
        {
            Title = "PopupThumbnailWindow";
            WindowDecorations = Avalonia.Controls.WindowDecorations.None;
            ShowInTaskbar = false;
            CanResize = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            var panel = new StackPanel();
            panel.Children.Add(_image);
            panel.Children.Add(_name);
            Content = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1), Background = Brushes.White, Child = panel };
        }

        public void Update(RemoteItem item)
        {
            _image.Source = item.Thumbnail;
            _name.Text = item.Name;
        }
    }
}
