/*
 * Bindable list of user names, each with a check state. Replacing the whole collection raises a
 * change notification, while additions and removals are reported by the ObservableCollection
 * itself.
 */
using System.Collections.ObjectModel;
using ReactiveUI;

namespace SharedUI.ViewModels;

public class ShareUsersModel :ReactiveObject
{
    private ObservableCollection<ShareUserItem> _shareUsersList = new ObservableCollection<ShareUserItem>();

    public ObservableCollection<ShareUserItem> ShareUsersList
    {
        get => _shareUsersList;
        set => this.RaiseAndSetIfChanged(ref _shareUsersList,value);
    }
}

/// <summary>
/// 共享用户项的ViewModel
/// </summary>
public class ShareUserItem:ReactiveObject
{
    private string _userName = "";

    public string UserName
    {
        get => _userName;
        set => this.RaiseAndSetIfChanged(ref _userName,value);
    }
    
    private bool _isChecked = false;
    public bool IsChecked
    {
        get => _isChecked;
        set => this.RaiseAndSetIfChanged(ref _isChecked, value);
    }
}
