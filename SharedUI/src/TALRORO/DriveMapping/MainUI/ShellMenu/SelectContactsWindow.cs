/*
 * Shows a dialog that loads contact groups and their contacts through APIUtil into a two-level
 * TreeView of TreeViewContactItem nodes. The OK button is enabled only while at least one
 * non-group contact is checked. On OK, the checked items are turned into SelectedContacts for the
 * caller to read after the window closes. The static CheckedStateChanged event is subscribed in
 * the constructor and removed in OnClosed. The _closeWindow flag decides whether a close request
 * really closes the window or only hides it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.APILibrary;
using TALRORO.APILibrary.MOD;
using TALRORO.Common;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Resources;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;
using APIUtil = TALRORO.DriveMapping.Code.APIUtil;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    public partial class SelectContactsWindow : WindowBase
    {


        // 新增属性
        public List<TreeViewContactItem> SelectedContacts { get; private set; }

        // 存储联系人列表
        public List<ContactGroupInfo> contactList = new List<ContactGroupInfo>();

        public SelectContactsWindow()
        {
            // With _closeWindow false, any close request that does not come from OK or Cancel is
            // cancelled in OnClosing, and the window is hidden instead.
            _closeWindow = false;
            _enableMin = false;
            // 初始化选中联系人列表
            SelectedContacts = new List<TreeViewContactItem>();

            // 订阅联系人项的选中状态改变事件
            TreeViewContactItem.CheckedStateChanged += TreeViewContactItem_CheckedStateChanged;

            // InitializeComponent must run before LoadContacts, because LoadContacts assigns the
            // tree found here and skips the assignment if that control is still null.
            this.InitializeComponent();
            LoadContacts();
        }

        #region UI
        /// <summary>
        /// These controls are looked up by name after the XAML loads; the tree and the OK button
        /// are null-checked wherever they are used.
        /// </summary>
        private TreeView _treeViewContacts;
        private Button _buttonOK;
        private Button _buttonManageContacts;
        private Button _buttonCancel;

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            // 查找控件
            _treeViewContacts = this.FindControl<TreeView>("TreeView_Contacts");
            _buttonOK = this.FindControl<Button>("Button_OK");
            _buttonManageContacts = this.FindControl<Button>("Button_ManageContacts");
            _buttonCancel = this.FindControl<Button>("Button_Cancel");
        }

        /// <summary>
        /// The event is subscribed through the type, so a checked-state change on any
        /// TreeViewContactItem triggers a recount for this window.
        /// </summary>
        private void TreeViewContactItem_CheckedStateChanged(object sender, EventArgs e)
        {
            // 更新OK按钮状态
            UpdateOKButtonState();
        }

        private void UpdateOKButtonState()
        {
            // Stays false when the tree has no items source, which leaves OK disabled.
            bool hasCheckedContacts = false;

            // 检查是否有选中的联系人
            if (this._treeViewContacts?.ItemsSource is IEnumerable<TreeViewContactItem> items)
            {
                foreach (var item in items)
                {
                    if (HasCheckedContacts(item))
                    {
                        hasCheckedContacts = true;
                        break;
                    }
                }
            }

            // 设置OK按钮的启用状态
            if (this._buttonOK != null)
            {
                this._buttonOK.IsEnabled = hasCheckedContacts;
            }
        }

        /// <summary>
        /// Depth-first search below parent that returns at the first checked non-group descendant.
        /// The parent's own state is not tested, so a checked group with no checked contacts
        /// beneath it returns false.
        /// </summary>
        private bool HasCheckedContacts(TreeViewContactItem parent)
        {
            foreach (var child in parent.Items)
            {
                if (child is TreeViewContactItem childItem)
                {
                    // 如果是联系人节点且被选中，返回true
                    if (childItem.IsChecked && childItem.IsGroup == false)
                    {
                        return true;
                    }
                    // 递归检查子节点
                    if (HasCheckedContacts(childItem))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches all group names first, then makes one GetContactsByGroup call per group. If the
        /// first call fails, the tree gets an empty collection.
        /// </summary>
        private void LoadContacts()
        {
            APIUtil apI = new APIUtil();
            var ret = apI.APIGetContactsGroupNames();
            ObservableCollection<TreeViewContactItem> contactsTree = new ObservableCollection<TreeViewContactItem>();
            if (ret.Result && ret.ObjValue != null)
            {
                contactList.Clear();
                foreach (var contactGroup in ret.ObjValue)
                {
                    // create group like TreeViewFileItem
                    var groupNode = new TreeViewContactItem();
                    groupNode.HeaderText = contactGroup.GroupName;
                    // The node name is the group name with a leading backslash, so a group "Sales"
                    // gets the name "\Sales".
                    groupNode.Name = "\\" + contactGroup.GroupName;
                    groupNode.IsGroup = true;
                    groupNode.Icon = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/Group.png");

                    // If this call fails, the group still appears in the tree, only with no
                    // children.
                    var contentRet = apI.GetContactsByGroup(contactGroup.GroupID);
                    if (contentRet.Result && contentRet.ObjValue != null)
                    {
                        contactGroup.contactList.AddRange(contentRet.ObjValue);
                        foreach (var item in contentRet.ObjValue)
                        {
                            var itemNode = new TreeViewContactItem();
                            string email = item.Email;
                            // Name is the text before the first '@', or the whole email if there
                            // is no '@'. A null email gives an empty name and a header of " <>".
                            string name = email?.Split('@')[0] ?? email ?? "";
                            itemNode.HeaderText = $"{name} <{email}>";
                            itemNode.IsGroup = false;
                            itemNode.Name = name;
                            itemNode.Email = email;
                            itemNode.Icon = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/Group.png");
                            itemNode.Parent = groupNode;
                            groupNode.Items.Add(itemNode);
                        }
                    }
                    contactList.Add(contactGroup);
                    contactsTree.Add(groupNode);
                    // Expanding is done after the children are added, so each group opens showing
                    // its contacts.
                    groupNode.IsExpanded = true;
                }
            }
            if (this._treeViewContacts != null)
            {
                this._treeViewContacts.ItemsSource = contactsTree;
            }
        }

        /// <summary>
        /// Appends to SelectedContacts without clearing it, so the caller clears it first. Only
        /// direct children of each group are examined. A checked group adds one new item that
        /// stands for the whole group, and its members are not added. Otherwise each checked
        /// contact node is added as is.
        /// </summary>
        private void CollectSelectedContactGroups()
        {
            // 获取TreeView的数据源
            if (this._treeViewContacts?.ItemsSource is not IEnumerable<TreeViewContactItem> items)
                return;

            // 遍历所有分组节点
            foreach (var groupNode in items)
            {
                if (groupNode != null && groupNode.IsGroup)
                {
                    // 获取分组名称
                    var groupName = groupNode.HeaderText;

                    // 检查分组是否被选中
                    var isGroupChecked = groupNode.IsChecked;

                    // 检查分组是否有被单独选中的子节点
                    var hasCheckedChildren = false;
                    foreach (var child in groupNode.Items)
                    {
                        if (child != null && child.IsChecked && !child.IsGroup)
                        {
                            hasCheckedChildren = true;
                            break;
                        }
                    }

                    if (isGroupChecked)
                    {
                        // 如果分组被选中，只保存分组本身
                        var groupItem = new TreeViewContactItem();  // 创建一个新的item专门用于访问group
                        groupItem.Name = groupNode.Name;  // 设置name为group name
                        // A group is marked by its Email value, "GroupName:\" followed by the
                        // group header, rather than by the IsGroup flag, which is left unset.
                        groupItem.Email = "GroupName:\\" + groupName;
                        SelectedContacts.Add(groupItem);
                    }
                    else if (hasCheckedChildren)
                    {
                        // 如果有被单独选中的子节点，保存这些子节点
                        foreach (var child in groupNode.Items)
                        {
                            if (child != null && child.IsChecked && !child.IsGroup)
                            {
                                SelectedContacts.Add(child);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Events
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Both lists are cleared before collecting. After OK, contactList is empty and only
            // SelectedContacts carries the result.
            SelectedContacts.Clear();
            this.contactList.Clear();
            // 收集选中的联系人组
            CollectSelectedContactGroups();
            // The flag has to be set before Close so that OnClosing lets the close go through.
            _closeWindow = true;//closing by OK button
            // 关闭窗口
            this.Close();
        }

        private void Button_ManageContacts_Click(object sender, RoutedEventArgs e)
        {
            // Builds an auto-logon URL with the current WebDAV session ID and opens it in the
            // default browser through shell execute. Any exception from starting the process is
            // swallowed.
            Uri uri = new Uri(string.Format(WellaNoSystem.Instance.UrlBase + "/secure/autologon.aspx?sesID={0}&gotoURL=/msg/ContactGroupList.aspx", Singleton<WebDAVSystem>.Instance.SessionID));
            try
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cancel leaves SelectedContacts untouched, so it keeps whatever it held before.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            _closeWindow = true;//closing by cancel button
            // 关闭窗口
            this.Close();
        }

        /// <summary>
        /// Reactivates the owner and clears the title on every close request. If no button set
        /// _closeWindow, the close is cancelled and the window is hidden, so the instance and its
        /// tree state survive.
        /// </summary>
        protected override void OnClosing(WindowClosingEventArgs e)
        {
            if (Owner != null)
            {
                Owner.Activate();
            }

            this.Title = "";
            base.OnClosing(e);
            if (!_closeWindow)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The handler is removed only on a real close. A hidden window stays subscribed to the
            // static event.
            TreeViewContactItem.CheckedStateChanged -= TreeViewContactItem_CheckedStateChanged;
            base.OnClosed(e);
        }
        #endregion
    }
}
