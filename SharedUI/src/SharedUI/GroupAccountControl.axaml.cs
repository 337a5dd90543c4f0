using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using TALRORO.APILibrary.MOD;
using SharedUI.ViewModels;

namespace SharedUI
{
    /// <summary>
    /// The account's group members as a tree to tick (sub-groups under their parent), under a
    /// title, for sharing an app to group users.
    /// </summary>
    public partial class GroupAccountControl : UserControl
    {
        public ObservableCollection<GroupAccountInfo> Members { get; } = new ObservableCollection<GroupAccountInfo>();

        public GroupAccountControl()
        {
            InitializeComponent();
            treeMembers.ItemsSource = Members;
        }

        /// <summary>The title may carry inline markup (a span); its text is shown.</summary>
        public void SetTitleTextBlock(string text, Thickness margin)
        {
            txtTitle.Text = Regex.Replace(text ?? "", "<[^>]+>", "");
            txtTitle.Margin = margin;
        }

        /// <summary>From any thread: members whose ParentID is another member's SubGroupID go under it.</summary>
        public void SetupGroupMembers(List<GroupMemberInfo> members)
        {
            Dispatcher.UIThread.Post(() =>
            {
                Members.Clear();
                List<GroupAccountInfo> all = members.Select(m => new GroupAccountInfo(m)).ToList();
                foreach (GroupAccountInfo info in all)
                {
                    GroupAccountInfo parent = all.FirstOrDefault(p => p != info && p.SubGroupID != 0 && p.SubGroupID == info.ParentID);
                    if (parent == null)
                    {
                        Members.Add(info);
                    }
                    else
                    {
                        parent.SubNodes ??= new ObservableCollection<GroupAccountInfo>();
                        parent.SubNodes.Add(info);
                    }
                }
            });
        }
    }
}
