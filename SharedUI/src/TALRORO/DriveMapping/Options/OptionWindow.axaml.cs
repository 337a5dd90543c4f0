/*
 * Hosts ten option pages in one modal dialog and switches between them through a row of tab header
 * buttons. Init fills an index-to-page map, and switchTab puts the control that the chosen page's
 * NewInstance returns into the Container border. switchTab also lets that control fill the bottom
 * button bar through AddButton and ClearButtonArea, and marks the header button whose Tag matches
 * the index. A save handler registered statically before a window is built is passed on to its
 * shell extension page.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Options
{
    public partial class OptionWindow : TALRORO.DriveMapping.Code.WindowBase
    {
        private StackPanel? _btmButtons;
        private StackPanel? _spHeader;
        private Border? _container;
        private ControlTabHeaderButton? _tabShellExtension;
        private Dictionary<int, OptionControlBase> dictWindows = new Dictionary<int, OptionControlBase>();
        private int _tag = 0;
        /// <summary>
        /// Shared by every OptionWindow. It must be registered before a window is constructed, or
        /// that window's shell extension page gets no handler.
        /// </summary>
        private static ShellExtention.SaveShellExtensionsDelegate? _staticSaveHandler = null;

        public OptionWindow()
        {
            InitializeComponent();
            Init();
            switchTab(0);
        }

        /// <summary>
        /// tag picks the starting page. A tag of 10 or more leaves the container empty.
        /// </summary>
        public OptionWindow(int tag)
        {
            InitializeComponent();
            _tag = tag;
            Init();
            switchTab(_tag);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            _btmButtons = this.FindControl<StackPanel>("btmButtons");
            _spHeader = this.FindControl<StackPanel>("spHeader");
            _container = this.FindControl<Border>("Container");
            _tabShellExtension = this.FindControl<ControlTabHeaderButton>("tabShellExtension");
        }

        private void Init()
        {
            // The keys 0 to 9 must equal the header buttons' Tag values, because switchTab matches
            // them as strings.
            dictWindows = new Dictionary<int, OptionControlBase>();
            dictWindows.Add(0, new MyProfile());
            dictWindows.Add(1, new AccountBalance());
            dictWindows.Add(2, new ChangePassword());
            dictWindows.Add(3, new Subscription());
            dictWindows.Add(4, new SystemOptions());
            dictWindows.Add(5, new AdvancedMapping());
            dictWindows.Add(6, CreateShellExtentionInstance());
            dictWindows.Add(7, new GroupAccount());
            dictWindows.Add(8, new EventLog());
            dictWindows.Add(9, new Update());
            ApplyLocalizedCaptions();
        }

        private OptionControlBase CreateShellExtentionInstance()
        {
            var instance = new ShellExtention();
            if (_staticSaveHandler != null)
            {
                // The lambda reads the static field when it is called, so a later
                // RegisterSaveHandler call also reaches pages that were already created.
                instance.SaveShellExtensionsHandler = (toEnable, toDisable, parent) => _staticSaveHandler(toEnable, toDisable, parent);
            }
            return instance;
        }

        public static void RegisterSaveHandler(ShellExtention.SaveShellExtensionsDelegate saveHandler)
        {
            _staticSaveHandler = saveHandler;
        }

        private void ApplyLocalizedCaptions()
        {
            if (_spHeader == null)
                return;

            string[] keys = new[] { "MyProfile", "AccountBalance", "ChangePassword", "Subscription", "SystemOptions", "AdvancedMapping", "ShellExtention", "GroupAccount", "EventLog", "tabUpdate" };
            // Paired by position with the header children. Only index 5 uses a different key from
            // keys.
            string[] titleKeys = new[] { "MyProfile", "AccountBalance", "ChangePassword", "Subscription", "SystemOptions", "AdvanceMapping", "ShellExtention", "GroupAccount", "EventLog", "tabUpdate"};

            // Stops at the shorter of the two, so extra header children keep their XAML captions.
            for (int i = 0; i < _spHeader.Children.Count && i < keys.Length; i++)
            {
                if (_spHeader.Children[i] is ControlTabHeaderButton btn)
                {
                    btn.Text = GetResString(keys[i]);
                    btn.Title = GetResString(titleKeys[i]);
                }
            }
        }

        /// <summary>
        /// Index of the page now shown. The tab event handler uses it to skip reselecting the
        /// current tab.
        /// </summary>
        int record = 0;
        private void switchTab(int index)
        {
            if (index >= dictWindows.Count) { return; }

            record = index;

            var current = dictWindows[record];
            var currentWindow = current.NewInstance();
            // Passing this lets the page call AddButton and ClearButtonArea on this window.
            currentWindow.RenderButtons(this);

            if (_container != null)
                _container.Child = currentWindow;

            if (_spHeader == null)
                return;

            for (int i = 0; i < _spHeader.Children.Count; i++)
            {
                if (_spHeader.Children[i] is ControlTabHeaderButton ctr)
                {
                    // For example, record 3 selects the button whose Tag is "3". Other buttons are
                    // not deselected here.
                    if ((ctr.Tag?.ToString() ?? "") == (record.ToString() ?? ""))
                    {
                        ctr.IsSelected = true;
                    }
                }
            }
        }

        private void ControlTabHeaderButton_SelectedEvent(object? sender, EventArgs e)
        {
            try
            {
                // Any exception from parsing the Tag or switching pages is swallowed by the empty
                // catch.
                var tag = StringUtil.StrToInt((sender as ControlTabHeaderButton)?.Tag);
                if (record == tag)
                    return;

                record = tag;
                switchTab(record);
            }
            catch { }
        }

        public async static Task<bool?> ShowAsync(int tag, Window parentWindow)
        {
            var w = new OptionWindow(tag);
            w.Owner = parentWindow;
            w.Activate();
            w._enableMin = false;
            // Resolves when the dialog closes, with the result the window was closed with.
            bool? ret = await w.ShowDialog<bool?>(parentWindow);

            return ret;
        }

        public void AddButton(Button btn)
        {
            _btmButtons?.Children.Add(btn);
        }

        public void ClearButtonArea()
        {
            _btmButtons?.Children.Clear();
        }
    }
}
