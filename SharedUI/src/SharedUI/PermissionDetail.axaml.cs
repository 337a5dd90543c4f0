/*
 * Holds two types: a plain state holder for how a session permission window is expanded and laid
 * out, and a window that shows the screen, microphone and accessibility permission statuses. The
 * window keeps the three statuses from its constructor, adds a title panel to its content grid,
 * and on load centers itself over the registered main window and hands the statuses to its
 * permission control. When the control asks for a reset with a type code, the window shows a
 * yes/no box and, on yes, passes that code to the reset routine. Regist must run before loading
 * for centering and re-activation to apply.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using BusinessLogic.WebRTC.VideoSources;
using OBTARIO.SharedUI.MainUI;
using PlatformAbstraction;
using System;

namespace SharedUI
{
    /// <summary>
    /// Public fields and properties with no validation; the properties only wrap their backing
    /// fields.
    /// </summary>
    public class SessionPermissionWindowProperties
    {
        private bool _bExpandSourceView = false;
        private bool _bExpandPermissionContorl = false;
        private int _yIndex = 0;

        public Action<string, ExpandSessionWindowType, Window, bool> LayoutAction;

        public string RemoteName="";

        public int space=62;

        public bool NeedAddWindow = true;

        public int selectWindowIndex = -1;

        public bool IsExpandSourceView
        {
            get { return _bExpandSourceView; }
            set { _bExpandSourceView = value; }
        }
        public bool IsExpandPermissionContorl
        {
            get { return _bExpandPermissionContorl; }
            set { _bExpandPermissionContorl = value; }
        }
        public int YIndex
        {
            get { return _yIndex; }
            set { _yIndex = value; }
        }
        public ExpandSessionWindowType expandSessionWindowType;

        public bool PlayIconOverlay;
        /// <summary>
        /// 用户手动关闭sourceView，以后在有source添加的时候不在显示此窗体
        /// </summary>
        public bool IsManuallyHideSourceView;
        public VideoSrcType videoSrcType;
    }

    /// <summary>
    /// ClientApp独有窗体，用于展示核心能力缺乏，精干用户开启。
    /// 否则将要求用户退出App的情况
    /// </summary>
    public partial class StorePermissionWindow : OBTARIO.SharedUI.MainUI.CustomizeWindowBase
    {
        private MainWindow? _mainWindow = null;

        private bool nowScreenPermission;

        private bool nowAccessibilityPermission;

        private int nowMicPermissionStatus;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public StorePermissionWindow(bool isOpenScreen,int isOpenMicStatus,bool isOpenAccessibility)
        {
            this.InitializeComponent();
            // Turns off minimizing through a flag held by the base window class.
            _bEnableMinimize = false;

            // The title panel is added only when Content is a Border whose Child is a Grid; with
            // any other layout it is silently left out.
            Border titlePanel = CreateTitle();
            if (Content is Border border)
            {
                if (border.Child is Grid content)
                {
                    content.Children.Add(titlePanel);
                }
            }

            // Kept in fields because the control gets these values only in Window_Loaded.
            nowScreenPermission = isOpenScreen;
            nowMicPermissionStatus = isOpenMicStatus;
            nowAccessibilityPermission = isOpenAccessibility;
            Loaded += Window_Loaded;
            Closing += SystemPermissionWindow_Closing;
        }

        private void SystemPermissionWindow_Closing(object sender, WindowClosingEventArgs e)
        {
            // Detaching first keeps main window activation from calling Activate on a window that
            // is closing; the control's timer is then stopped.
            Unregist();
            storePermissionControl.StopTimer();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        { 
            if(_mainWindow!=null)
            {
                var parentPos = _mainWindow.Position;
                var parentSize = _mainWindow.ClientSize;
                var width = Width;
                var height = Height;
                // 计算居中位置
                var x = parentPos.X + (int)((parentSize.Width - width) / 2);
                var y = parentPos.Y + (int)((parentSize.Height - height) / 2);
                Position = new PixelPoint(x, y);
            }

            storePermissionControl.ShowStatus(nowScreenPermission, nowMicPermissionStatus,nowAccessibilityPermission);
            // The handler is attached on every Loaded event.
            storePermissionControl.ShowResetPermissionInfo += ShowResetPermissionInfo;
            
        }

        private async void ShowResetPermissionInfo(int type)
        {
            string info = "";
            // Codes 0 to 3 pick the message; any other code leaves the text empty, yet the box
            // still shows and a yes still forwards that code.
            switch (type)
            {
                case 0:
                    info=Resource.AppResource.ResetAllPermission;
                    break;
                case 1:
                    info=Resource.AppResource.ResetScreenPermission;
                    break;
                case 2:
                    info = Resource.AppResource.ResetMicPermission;
                    break;
                case 3:
                    info=Resource.AppResource.ResetAccessibilityPermission;
                    break;
                default:
                    break;
            }

            MessageBox messageBox = new MessageBox(info,MessageBoxButtonType.enum_YESNO);
            messageBox.WindowStartupLocation=WindowStartupLocation.CenterOwner;
            // Awaits the modal box; as an async void handler, an exception here cannot be caught
            // by whoever raised the event.
            await messageBox.ShowDialog(this);
            if (messageBox.ReturnType == MessageBoxRetunType.enum_RETURN_YES)
            {
                BusinessLogic.Utils.ResetAllPermission.ResetPermissionOption(type);
            }

        }


        /// <summary>
        /// 注册窗口跟随父窗口移动。
        /// </summary>
        /// <param name="mainWindow"></param>
        public void Regist(MainWindow mainWindow)
        {
            // A null window is ignored, leaving any earlier registration in place.
            if (mainWindow != null)
            {
                _mainWindow = mainWindow;
                mainWindow.MainWindowActivatedEvent += OnWindowActivated;
            }
        }

        /// <summary>
        /// 注销窗口和绘制窗口活动回调事件。
        /// </summary>
        public void Unregist()
        {
            if(_mainWindow != null )
            {
                if (_mainWindow.MainWindowActivatedEvent!=null)
                {
                    _mainWindow.MainWindowActivatedEvent -= OnWindowActivated;
                }
            }
        }

        /// <summary>The main window came forward: this window stays in front of it.</summary>
        private void OnWindowActivated(object sender, EventArgs e)
        {
            // Brings this window forward so it is not hidden behind the main window.
            Activate();
        }

        protected void btnClose_Click(object sender, RoutedEventArgs re)
        {
            // Closing raises the Closing handler, which unregisters and stops the timer.
            this.Close();
        }
    }
}
