/*
 * Hosts the client main view under a custom title bar. The view is created once the window has
 * loaded, and each time it raises a share-screen request the window moves to the bottom-right
 * corner of the primary screen's working area, ignoring the request's arguments.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using OBTARIO.SharedUI.MainUI;
using Avalonia;
using BusinessLogic;
using Avalonia.Media.Transformation;
using Avalonia.Platform;
using BusinessLogic.WebRTC;

namespace SharedUI
{
    public partial class ClientMainWindow : CustomizeWindowBase
    {
        private Border _titleBorder;

        public ClientMainWindow()
        {
            InitializeComponent();
            SetupTitleBar();
            Loaded += View_Loaded;
        }

        /// <summary>
        /// The title bar is attached only when the content is a Border wrapping a Grid; otherwise
        /// it is created but never shown.
        /// </summary>
        private void SetupTitleBar()
        {
            // 初始化自定义标题栏
            _titleBorder = CreateTitle(true, "");

            // 将自定义标题栏添加到窗口
            if (Content is Border border && border.Child is Grid rootGrid)
            {
                // 将标题栏添加到第一行
                rootGrid.Children.Add(_titleBorder);
            }
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateChildControl();
        }
        private void UpdateChildControl()
        {
            var view = new ClientMainUserControl();
            Container.Child = view;
            view.ShareScreenAction += (timeout, allow, visible, permission) =>
            {
                Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    MoveToBottomRight();
                });
            };
        }



        private void MoveToBottomRight()
        {
            var screen = Screens.Primary;
            if (screen != null)
            {
                // 获取工作区大小
                var workingArea = screen.WorkingArea;

                double width = Width;
                // Width and Height are device-independent while WorkingArea and Position are in
                // pixels, so the size is scaled; a non-positive scaling keeps the raw size.
                if (screen.Scaling > 0.0)
                {
                    width = Width * screen.Scaling;
                }

                double height = Height;
                if (screen.Scaling > 0.0)
                {
                    height = Height * screen.Scaling;
                }
                // Example: a working area at X 0 and 1920 wide, with a window 400 wide at scaling
                // 1.5, gives 600 pixels and x = 1320.
                var x = workingArea.Width - width + workingArea.X;
                var y = workingArea.Height - height + workingArea.Y;
                // Raises the window by one unit times the scaling before the cast truncates: 590
                // at scaling 1.5 becomes 588.5, then 588.
                y = y - 1 * screen.Scaling * 1;
                // 设置窗口位置到右下角
                Position = new PixelPoint((int)x, (int)y);
            }
        }
    }
}
