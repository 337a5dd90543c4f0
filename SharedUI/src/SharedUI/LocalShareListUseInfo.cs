/*
 * Holds per-use state for the local share-window list: the caller type, token, remote name, video
 * source type and selected handle, plus two busy flags that together decide whether thumbnail
 * popups are allowed.
 */
namespace SharedUI
{
    public class LocalShareListUseInfo
    {
        public LocalShareList_Call_Type _callType;
        private string _remoteName;
        public LocalShareListUseInfo()
        {
            // Starts as the main-window caller, so popups are allowed until another caller type is
            // set or a busy flag is raised.
            _callType = LocalShareList_Call_Type.MainUI_Call;
            IsUpdatingListItem = false;
            IsRefreshingList = false;
            TokenID = "";
            RemoteName = "";
        }

        public bool IsUpdatingListItem { get; set; }
        public bool IsRefreshingList { get; set; }

        public bool IsSupportPopupThumbnail()
        {
            //取消勾选窗口或更新时，会触发OnSelectionChanged事件，
            //这时候需要屏蔽鼠标移到列表上时，弹出窗口缩略图
            if(IsUpdatingListItem || IsRefreshingList)
            {
                return false;
            }

            // Only the main-window caller allows popups; the other two call types always fall
            // through to false.
            if (_callType == LocalShareList_Call_Type.MainUI_Call)
                return true;

            return false;
        }

        public string TokenID { get; set; }
        public enum LocalShareList_Call_Type
        {
            MainUI_Call,//主窗口使用
            SessionPermission_Call,//远程用户申请共享窗口时使用
            AcceptShareWindow_Call,//接受窗口共享，主要通知共享窗口状态
        }

        public BusinessLogic.WebRTC.VideoSources.VideoSrcType videoScrType { get; set; }

        public int SelectedHwnd { get; set; }

        /// <summary>
        /// The constructor sets this to empty, so it starts non-null.
        /// </summary>
        public string RemoteName
        { 
            get
            {
                return _remoteName;
            }
            set
            {
                _remoteName = value;
            }
        }
    }
}
