using System;
using System.Threading.Tasks;
using Avalonia.Controls;

namespace SharedUI.ViewModel
{
    /// <summary>The devices page's window states: the same as the viewer's.</summary>
    public class ManageDevicesModel : RDPViewerModel
    {
        public ManageDevicesModel(Window window, Action<WindowState> stateChanged) : base(window, stateChanged)
        {
        }

        public Task DoubleClickTileBar2() => DoubleClickTileBar();
    }
}
