/*
 * Holds the two drive lists the main window binds to, reached through a lazily created shared
 * instance. GetInstance uses double-checked locking so concurrent first calls create one instance;
 * the public constructor still allows separate instances with their own empty lists.
 */
using System.Collections.ObjectModel;

using TALRORO.DriveMapping.Code.WebDAV;

namespace TALRORO.DriveMapping.ViewModel;

public class MainWindowViewModel
{
    static MainWindowViewModel mainVM = null;
    static object m_lock = new object();
    public static MainWindowViewModel GetInstance
    {
        get
        {
            if (mainVM == null)
            {
                lock (m_lock)
                {
                    if (mainVM == null)
                        mainVM = new MainWindowViewModel();
                }
            }
            return mainVM;
        }
    }

    public MainWindowViewModel()
    {
        MappedDriveList = new ObservableCollection<DirInfo>();
        ServerDriveList = new ObservableCollection<DirInfo>();
    }
    public ObservableCollection<DirInfo> MappedDriveList { get; set; }
    public ObservableCollection<DirInfo> ServerDriveList { get; set; }
}
