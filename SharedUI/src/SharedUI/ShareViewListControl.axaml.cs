/*
 * Avalonia control that binds itself to its own ShareViewModel and asks that model to set up its
 * data once the control has loaded.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SharedUI.Model;
using SharedUI.ViewModels;

namespace SharedUI;
public partial class ShareViewListControl : UserControl
{
    private ShareViewModel _shareViewModel = new ShareViewModel();
    public ShareViewListControl()
    {
        InitializeComponent();
        // Bindings in the markup resolve against this instance, the same one View_Loaded sets up.
        this.DataContext = _shareViewModel;
        this.Loaded += View_Loaded;
    }

    private void View_Loaded(object? sender, RoutedEventArgs e)
    {
        _shareViewModel.SetupModel();
    }
    private void ListBoxItem_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (sender is StackPanel vitem)
        {
            if (vitem.DataContext is RemoteItem remoteItem)
            {
            }
        }
    }


}
