/*
 * Builds the main window in code: a menu bar whose login or welcome links show according to bound
 * flags, local device and share panels beside remote connect and history panels, and a bound
 * status bar.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using Newtonsoft.Json;
using System.Drawing;

namespace OBTARIO.SharedUI.MainUI
{
    public partial class MainWindow : CustomizeWindowBase
    {
        private global::SharedUI.LocalDeviceInfoControl controlLocalDeviceInfo;
        private TextBlock SelectWndShareTextBlock;
        private global::SharedUI.LocalShareListControl controlLocalShareList;
        /// <summary>
        /// Holds SelectWndStatusTextBlock1 and SelectWndStatusTextBlock2 as inline children,
        /// separated by a space.
        /// </summary>
        private TextBlock SelectWndStatusTextBlock;
        private TextBlock SelectWndStatusTextBlock1;
        private TextBlock SelectWndStatusTextBlock2;
        private global::SharedUI.RemoteDeviceConnectControl controlRemoteDeviceConnect;
        private global::SharedUI.HistoryListControl controlHistoryList;

        /// <summary>
        /// Fields are found by name only after the name scope is attached and completed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();
            object resxProvider = this.FindResource("ResxProvider");

            var transparentBrush = new ImmutableSolidColorBrush(0x00FFFFFF);
            var lineBrush = new ImmutableSolidColorBrush(0xFFE1E1E1);
            var blackBrush = new ImmutableSolidColorBrush(0xFF000000);
            var redBrush = new ImmutableSolidColorBrush(0xFFFF0000);
            var accentBrush = new ImmutableSolidColorBrush(0xFF007ACC);

            Binding ResxBinding(string key) => new Binding(key) { Source = resxProvider };

            T Named<T>(T control, string name) where T : Control
            {
                control.Name = name;
                nameScope.Register(name, control);
                return control;
            }

            Run BoundRun(BindingBase binding)
            {
                var run = new Run();
                run.Bind(Run.TextProperty, binding);
                return run;
            }

            Border CreateLink(EventHandler<TappedEventArgs> onTapped, Run run, Thickness margin)
            {
                var textBlock = new TextBlock();
                textBlock.Classes.Add("TextUnderlinePenOffsetStyle");
                textBlock.Inlines.Add(run);

                var border = new Border
                {
                    Margin = margin,
                    Cursor = new Cursor(StandardCursorType.Hand),
                    Background = transparentBrush,
                    Child = textBlock
                };
                border.Tapped += onTapped;
                border.Classes.Add("TextUnderlineStyle");
                return border;
            }

            Border CreatePermissionIcon()
            {
                var image = new Avalonia.Controls.Image { Width = 15, Height = 15 };
                image.Bind(Avalonia.Controls.Image.SourceProperty, new Binding("PermissionIcon"));

                var border = new Border { Margin = new Thickness(10, 0, 0, 0), Child = image };
                Grid.SetColumn(border, 0);
                border.Tapped += OnImageTapped;
                border.Bind(Visual.IsVisibleProperty, new Binding("PermissionsVisible"));
                return border;
            }

            Border CreatePermissionText()
            {
                var textBlock = new TextBlock { Margin = new Thickness(2, 0, 16, 0), Foreground = redBrush };
                textBlock.Inlines.Add(new Run("Permission Required"));

                var border = new Border
                {
                    Cursor = new Cursor(StandardCursorType.Hand),
                    Background = transparentBrush,
                    Child = textBlock
                };
                border.Tapped += OnImageTapped;
                border.Bind(Visual.IsVisibleProperty, new Binding("PermissionsVisible"));
                return border;
            }

            Width = 844;
            Height = 633;
            Focusable = true;
            Title = "WellaNo Team Anywhere";

            var groupBorderShadowStyle = new Style(x => x.OfType<Border>().Class("GroupBorderShadow"));
            groupBorderShadowStyle.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)));
            groupBorderShadowStyle.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(3)));
            groupBorderShadowStyle.Setters.Add(new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 0 1 0 LightGray")));
            Styles.Add(groupBorderShadowStyle);

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition(30, GridUnitType.Pixel));
            rootGrid.RowDefinitions.Add(new RowDefinition(42, GridUnitType.Pixel));
            rootGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            rootGrid.RowDefinitions.Add(new RowDefinition(30, GridUnitType.Pixel));

            var windowBorder = new Border { Child = rootGrid };
            windowBorder.Classes.Add("WindowBorder");
            Content = windowBorder;

            // Menu bar
            var loginPanel = new StackPanel
            {
                Margin = new Thickness(16, 0, 0, 0),
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(loginPanel, 0);
            loginPanel.Bind(Visual.IsVisibleProperty, new Binding("LoginVisible"));
            loginPanel.Children.Add(CreateLink(LogonClick, BoundRun(ResxBinding("[LogonMenu]")), new Thickness(0)));
            loginPanel.Children.Add(CreatePermissionIcon());
            loginPanel.Children.Add(CreatePermissionText());

            var welcomePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(welcomePanel, 0);
            welcomePanel.Bind(Visual.IsVisibleProperty, new Binding("WelcomeVisible"));
            welcomePanel.Children.Add(new TextBlock { Margin = new Thickness(16, 0, 2, 0), Text = "Welcome" });
            welcomePanel.Children.Add(CreateLink(AccountClick, BoundRun(new Binding("Username")), new Thickness(0)));
            welcomePanel.Children.Add(CreateLink(LogOffClick, new Run("Log off"), new Thickness(16, 0, 0, 0)));
            welcomePanel.Children.Add(CreatePermissionIcon());
            welcomePanel.Children.Add(CreatePermissionText());

            var menuPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(menuPanel, 1);
            menuPanel.Children.Add(CreateLink(DevicesClick, new Run("Devices"), new Thickness(16, 0, 0, 0)));
            menuPanel.Children.Add(CreateLink(SettingClick, BoundRun(ResxBinding("[SettingsMenu]")), new Thickness(16, 0, 0, 0)));
            menuPanel.Children.Add(CreateLink(EventLogClick, BoundRun(ResxBinding("[EventLogMenu]")), new Thickness(16, 0, 0, 0)));
            menuPanel.Children.Add(CreateLink(AboutClick, BoundRun(ResxBinding("[About]")), new Thickness(16, 0, 16, 0)));

            var menuGrid = new Grid();
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            menuGrid.Children.Add(loginPanel);
            menuGrid.Children.Add(welcomePanel);
            menuGrid.Children.Add(menuPanel);

            var menuBorder = new Border
            {
                Margin = new Thickness(0),
                BorderThickness = new Thickness(0, 1, 0, 1),
                BorderBrush = lineBrush,
                Background = new ImmutableSolidColorBrush(0xFFF0F0F0),
                Child = menuGrid
            };

            var menuRow = new Grid();
            Grid.SetRow(menuRow, 1);
            menuRow.Children.Add(menuBorder);
            rootGrid.Children.Add(menuRow);

            // Local device side
            var localGrid = new Grid();
            localGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            localGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            localGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            localGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            localGrid.RowDefinitions.Add(new RowDefinition(20, GridUnitType.Pixel));

            var deviceTitle = new TextBlock
            {
                Margin = new Thickness(16, 12, 0, 8),
                FontWeight = FontWeight.Bold,
                Text = "Your Device Information"
            };
            Grid.SetRow(deviceTitle, 0);
            deviceTitle.Classes.Add("LeftTextBlock");

            var deviceTitlePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetRow(deviceTitlePanel, 0);
            deviceTitlePanel.Children.Add(deviceTitle);
            localGrid.Children.Add(deviceTitlePanel);

            controlLocalDeviceInfo = Named(new global::SharedUI.LocalDeviceInfoControl(), "controlLocalDeviceInfo");
            controlLocalDeviceInfo.Margin = new Thickness(0, 4, 0, 8);
            var deviceInfoBorder = new Border { Margin = new Thickness(16, 0, 16, 0), Child = controlLocalDeviceInfo };
            Grid.SetRow(deviceInfoBorder, 1);
            deviceInfoBorder.Classes.Add("GroupBorderShadow");
            localGrid.Children.Add(deviceInfoBorder);

            SelectWndShareTextBlock = Named(new TextBlock
            {
                Margin = new Thickness(16, 16, 16, 4),
                Foreground = blackBrush,
                FontWeight = FontWeight.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis
            }, "SelectWndShareTextBlock");
            Grid.SetRow(SelectWndShareTextBlock, 2);
            SelectWndShareTextBlock.Bind(TextBlock.TextProperty, ResxBinding("[AppWindowShareTitle]"));
            localGrid.Children.Add(SelectWndShareTextBlock);

            controlLocalShareList = Named(new global::SharedUI.LocalShareListControl(), "controlLocalShareList");
            var shareListBorder = new Border { Margin = new Thickness(16, 0, 16, 3), Child = controlLocalShareList };
            Grid.SetRow(shareListBorder, 3);
            shareListBorder.Classes.Add("GroupBorderShadow");
            localGrid.Children.Add(shareListBorder);

            SelectWndStatusTextBlock = Named(new TextBlock
            {
                Margin = new Thickness(16, 0, 0, 0),
                Foreground = blackBrush,
                Text = "",
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                FontSize = 12
            }, "SelectWndStatusTextBlock");
            ToolTip.SetTip(SelectWndStatusTextBlock, "");

            SelectWndStatusTextBlock1 = Named(new TextBlock
            {
                Text = "",
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            }, "SelectWndStatusTextBlock1");
            SelectWndStatusTextBlock.Inlines.Add(new InlineUIContainer { Child = SelectWndStatusTextBlock1 });
            SelectWndStatusTextBlock.Inlines.Add(" ");

            SelectWndStatusTextBlock2 = Named(new TextBlock
            {
                Text = "",
                Foreground = accentBrush,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            }, "SelectWndStatusTextBlock2");
            SelectWndStatusTextBlock.Inlines.Add(new InlineUIContainer { Child = SelectWndStatusTextBlock2 });

            var statusBorder = new Border { Margin = new Thickness(0, 0, 0, 3), Child = SelectWndStatusTextBlock };
            Grid.SetRow(statusBorder, 4);
            statusBorder.Classes.Add("GroupBorderBackground");
            localGrid.Children.Add(statusBorder);

            var localBorder = new Border
            {
                Margin = new Thickness(0),
                BorderThickness = new Thickness(0, 0, 1, 0),
                BorderBrush = lineBrush,
                Child = localGrid
            };
            Grid.SetColumn(localBorder, 0);
            localBorder.Classes.Add("GroupBorderBackground");

            // Remote connection side
            var remoteGrid = new Grid();
            remoteGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            remoteGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            remoteGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            remoteGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            remoteGrid.RowDefinitions.Add(new RowDefinition(20, GridUnitType.Pixel));

            var connectTitle = new TextBlock { Margin = new Thickness(16, 12, 0, 8), FontWeight = FontWeight.Bold };
            Grid.SetRow(connectTitle, 0);
            connectTitle.Classes.Add("LeftTextBlock");
            connectTitle.Bind(TextBlock.TextProperty, ResxBinding("[ConnectRemoteMachine]"));
            remoteGrid.Children.Add(connectTitle);

            controlRemoteDeviceConnect = Named(new global::SharedUI.RemoteDeviceConnectControl(), "controlRemoteDeviceConnect");
            controlRemoteDeviceConnect.Margin = new Thickness(0, 4, 0, 8);
            var connectBorder = new Border { Margin = new Thickness(16, 0, 16, 0), Child = controlRemoteDeviceConnect };
            Grid.SetRow(connectBorder, 1);
            connectBorder.Classes.Add("GroupBorderShadow");
            remoteGrid.Children.Add(connectBorder);

            var historyTitle = new TextBlock
            {
                Margin = new Thickness(16, 16, 8, 4),
                Foreground = blackBrush,
                FontWeight = FontWeight.Bold
            };
            Grid.SetColumn(historyTitle, 0);
            historyTitle.Bind(TextBlock.TextProperty, ResxBinding("[ConnectionHistory]"));

            var refreshButton = new Button
            {
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Bottom,
                Content = "\uE6C5",
                Foreground = accentBrush
            };
            Grid.SetColumn(refreshButton, 1);
            if (this.FindResource("IconFont") is Avalonia.Media.FontFamily iconFont)
            {
                refreshButton.FontFamily = iconFont;
            }
            refreshButton.Classes.Add("IconButton");
            refreshButton.Click += btnRefreshHistory_Click;
            ToolTip.SetTip(refreshButton, "Refresh");

            var historyHeaderGrid = new Grid();
            historyHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            historyHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            historyHeaderGrid.Children.Add(historyTitle);
            historyHeaderGrid.Children.Add(refreshButton);

            var historyHeaderBorder = new Border { Child = historyHeaderGrid };
            Grid.SetRow(historyHeaderBorder, 2);
            remoteGrid.Children.Add(historyHeaderBorder);

            controlHistoryList = Named(new global::SharedUI.HistoryListControl(), "controlHistoryList");
            var historyListBorder = new Border { Margin = new Thickness(16, 0, 16, 3), Child = controlHistoryList };
            Grid.SetRow(historyListBorder, 3);
            historyListBorder.Classes.Add("GroupBorderShadow");
            remoteGrid.Children.Add(historyListBorder);

            var remoteFooterBorder = new Border { Margin = new Thickness(0, 0, 0, 3) };
            Grid.SetRow(remoteFooterBorder, 4);
            remoteGrid.Children.Add(remoteFooterBorder);

            var remoteBorder = new Border { Child = remoteGrid };
            Grid.SetColumn(remoteBorder, 1);
            remoteBorder.Classes.Add("GroupBorderBackground");

            var mainGrid = new Grid();
            mainGrid.Bind(Visual.IsVisibleProperty, new Binding("MainWindowVisible"));
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            mainGrid.Children.Add(localBorder);
            mainGrid.Children.Add(remoteBorder);

            var mainRow = new Grid();
            Grid.SetRow(mainRow, 2);
            mainRow.Children.Add(mainGrid);
            rootGrid.Children.Add(mainRow);

            // Status bar
            var messageIcon = new Avalonia.Controls.Image { Width = 15, Height = 15 };
            messageIcon.Bind(Avalonia.Controls.Image.SourceProperty, new Binding("MessageTypeIcon"));
            var messageIconBorder = new Border { Margin = new Thickness(16, 0, 2, 0), Child = messageIcon };
            Grid.SetColumn(messageIconBorder, 0);

            var messageText = new TextBlock { Margin = new Thickness(0), FontSize = 12 };
            messageText.Classes.Add("LeftTextBlock");
            messageText.Bind(TextBlock.TextProperty, new Binding("Message"));
            var messageTextBorder = new Border { Margin = new Thickness(0), Child = messageText };
            Grid.SetColumn(messageTextBorder, 1);

            var bottomGrid = new Grid();
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            bottomGrid.Children.Add(messageIconBorder);
            bottomGrid.Children.Add(messageTextBorder);

            var bottomBorder = new Border { Margin = new Thickness(0), Child = bottomGrid };
            bottomBorder.Classes.Add("WindowBottom");

            var bottomRow = new Grid();
            Grid.SetRow(bottomRow, 3);
            bottomRow.Children.Add(bottomBorder);
            rootGrid.Children.Add(bottomRow);

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }
    }
}
