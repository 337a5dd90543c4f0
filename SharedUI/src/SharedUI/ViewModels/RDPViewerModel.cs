using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using ReactiveUI;

namespace SharedUI.ViewModel
{
    /// <summary>
    /// The window-state side of a WebView window (RDPViewer, ManageDevices): its own title bar's
    /// buttons and the page's requests change the state; the title bar hides in full screen.
    /// fixedConcurrentQueue holds the last two states, so a window minimized from full screen can
    /// go back to full screen.
    /// </summary>
    public class RDPViewerModel : ReactiveObject
    {
        protected readonly Window window;
        private readonly Action<WindowState> stateChanged;
        public readonly List<WindowState> fixedConcurrentQueue = new List<WindowState>();

        public bool IsTitleBarVisible
        {
            get => _isTitleBarVisible;
            set => this.RaiseAndSetIfChanged(ref _isTitleBarVisible, value);
        }
        bool _isTitleBarVisible = true;

        public RDPViewerModel(Window window, Action<WindowState> stateChanged)
        {
            this.window = window;
            this.stateChanged = stateChanged;
            window.PropertyChanged += (s, e) =>
            {
                if (e.Property != Window.WindowStateProperty)
                    return;
                WindowState state = (WindowState)e.NewValue;
                lock (fixedConcurrentQueue)
                {
                    fixedConcurrentQueue.Add(state);
                    if (fixedConcurrentQueue.Count > 2)
                        fixedConcurrentQueue.RemoveAt(0);
                }
                IsTitleBarVisible = state != WindowState.FullScreen;
                stateChanged?.Invoke(state);
            };
        }

        public Task ToggleFullScreen()
        {
            window.WindowState = window.WindowState == WindowState.FullScreen ? WindowState.Normal : WindowState.FullScreen;
            return Task.CompletedTask;
        }

        public Task ExitFullScreen()
        {
            if (window.WindowState == WindowState.FullScreen)
                window.WindowState = WindowState.Normal;
            return Task.CompletedTask;
        }

        public Task ToggleMiniScreen()
        {
            window.WindowState = WindowState.Minimized;
            return Task.CompletedTask;
        }

        public Task ToggleMaxScreen()
        {
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            return Task.CompletedTask;
        }

        /// <summary>A double click on the title bar maximizes or restores.</summary>
        public Task DoubleClickTileBar() => ToggleMaxScreen();
    }
}
