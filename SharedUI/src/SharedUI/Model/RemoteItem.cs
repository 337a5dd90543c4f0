using System;
using Avalonia.Media.Imaging;
using BusinessLogic.WebRTC.VideoSources;
using ReactiveUI;

namespace SharedUI.Model
{
    /// <summary>
    /// One shareable source in the local share list: a screen or an application window (ID is its
    /// screen index or window handle), with the thumbnail the list shows.
    /// </summary>
    public class RemoteItem : ReactiveObject, IDisposable
    {
        private string _name;
        private string _appName;
        private string _appTileTip;
        private Bitmap _thumbnail;
        private bool _isMinimized;
        private bool _isShowRestoreButton;
        private bool _isSupportZoomIn;
        private bool _isShare;
        private bool _isShowIconOverlay;
        private string _remoteNameTip;

        public int ID { get; set; }
        public VideoSrcType sourceViewType { get; set; }
        public string AppType { get; set; }
        /// <summary>When the thumbnail may be taken again.</summary>
        public DateTime LastGetThumbnailTime { get; set; } = DateTime.MinValue;
        public bool IsNeedUpdate { get; set; }

        public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }
        public string AppName { get => _appName; set => this.RaiseAndSetIfChanged(ref _appName, value); }
        public string AppTileTip { get => _appTileTip; set => this.RaiseAndSetIfChanged(ref _appTileTip, value); }
        public Bitmap Thumbnail { get => _thumbnail; set => this.RaiseAndSetIfChanged(ref _thumbnail, value); }
        public bool IsMinimized { get => _isMinimized; set => this.RaiseAndSetIfChanged(ref _isMinimized, value); }
        public bool IsShowRestoreButton { get => _isShowRestoreButton; set => this.RaiseAndSetIfChanged(ref _isShowRestoreButton, value); }
        public bool IsSupportZoomIn { get => _isSupportZoomIn; set => this.RaiseAndSetIfChanged(ref _isSupportZoomIn, value); }
        public bool IsShare { get => _isShare; set => this.RaiseAndSetIfChanged(ref _isShare, value); }
        /// <summary>Marks a source a remote viewer is watching; RemoteNameTip names it.</summary>
        public bool IsShowIconOverlay { get => _isShowIconOverlay; set => this.RaiseAndSetIfChanged(ref _isShowIconOverlay, value); }
        public string RemoteNameTip { get => _remoteNameTip; set => this.RaiseAndSetIfChanged(ref _remoteNameTip, value); }

        /// <summary>Frees the thumbnail.</summary>
        public void Dispose()
        {
            _thumbnail?.Dispose();
            _thumbnail = null;
        }
    }

    /// <summary>A screen entry of the older desktop list.</summary>
    public class RemoteDesktopItem : RemoteItem
    {
    }

    /// <summary>What AppWindowHelper hands the list: which sources to add, update and remove, of which type.</summary>
    public class AppWindowData
    {
        public System.Collections.Generic.List<RemoteItem> sourceViewList;
        public System.Collections.Generic.List<RemoteItem> itemsToAdd;
        public System.Collections.Generic.List<RemoteItem> itemsToUpdate;
        public System.Collections.Generic.List<RemoteItem> itemsToRemove;
        public VideoSrcType windowType;
        public AppWindowHelpeUpdate_Type updateType;
    }

    public enum AppWindowHelpeUpdate_Type
    {
        InitData,
        RefreshAction,
        UIUpdateResponse,
        UINormalWindowResponse,
        UIMinimizedWindowResponse,
        UIDeleteWindowResponse
    }

    public enum UIUpdateSourceView_Type
    {
        Refresh,
        MinimizedWindow,
        RestoreWindowFromMinimized,
        DeleteWindow
    }
}
