using System.Collections.ObjectModel;
using ReactiveUI;

namespace SharedUI.DataModels
{
    /// <summary>The general page's data context: the device IDs refused a connection.</summary>
    public class BlockDeviceIDlistModel : ReactiveObject
    {
        public ObservableCollection<string> BlockDeviceIDList { get; } = new ObservableCollection<string>();
    }
}
