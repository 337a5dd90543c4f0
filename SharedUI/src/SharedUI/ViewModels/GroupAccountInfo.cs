/*
 * Builds and tracks a tree of group members for check-box selection. GroupAccountInfo is one node,
 * and its IsChecked setter can push a check down to its children. GroupAccountModel places members
 * from a flat list under parents chosen by their customer, parent and sub-group IDs. It subscribes
 * to each node it adds, so SelectedNodes follows check changes. Name lookups and deletion walk the
 * tree depth-first and stop at the first case-insensitive UserName match; a deleted subtree is
 * unsubscribed and dropped from the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TALRORO.APILibrary.MOD;
using ReactiveUI;
using System.ComponentModel;

namespace SharedUI.ViewModels
{
    public class GroupAccountInfo : ReactiveObject
    {
        /// <summary>
        /// Stays null until children are passed to the constructor or added through
        /// GroupAccountModel. Code that walks the tree checks for null rather than expecting an
        /// empty collection.
        /// </summary>
        private ObservableCollection<GroupAccountInfo> _subNodes;
        private bool _isChecked;
        private string _userName = "";
        private string _emailAddress;
        private long _parentID;
        private long _subGroupID;
        private long _customerID;
        public ObservableCollection<GroupAccountInfo> SubNodes

        {
            get { return _subNodes; }
            set
            {
                if (_subNodes != value)
                {
                    this.RaiseAndSetIfChanged(ref _subNodes, value);
                }
            }
        }

        /// <summary>
        /// A null info leaves UserName empty, EmailAddress null and every ID zero.
        /// </summary>
        public GroupAccountInfo(GroupMemberInfo info)
        {
            if (info != null)
            {
                UserName = info.UserName;
                CustomerID = info.CustomerID;
                EmailAddress = info.EmailAddress;
                SubGroupID = info.SubGroupID;
                ParentID = info.ParentID;
            }
        }

        /// <summary>
        /// subNodes is stored as given, and no handler is subscribed to its nodes here.
        /// </summary>
        public GroupAccountInfo(GroupMemberInfo info, ObservableCollection<GroupAccountInfo> subNodes)
        {
            if (info != null)
            {
                UserName = info.UserName;
                EmailAddress = info.EmailAddress;
                SubGroupID = info.SubGroupID;
                ParentID = info.ParentID;
            }
            SubNodes = subNodes;
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    this.RaiseAndSetIfChanged(ref _userName, value);
                }
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    this.RaiseAndSetIfChanged(ref _isChecked, value);
                    // The check cascades only when no descendant is checked yet. Each direct child
                    // is set to true, and the child's own setter repeats this test, so checking a
                    // node whose whole subtree is unchecked checks the entire subtree. Unchecking
                    // never cascades. A node that has any checked descendant leaves its children
                    // as they are.
                    if (_isChecked && AllSubNodeUnChecked(this))
                    {
                        UpdateSubtreeCheckState(value);
                    }
                }
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                if (_emailAddress != value)
                {
                    this.RaiseAndSetIfChanged(ref _emailAddress, value);
                }
            }
        }

        public long ParentID
        {
            get { return _parentID; }
            set
            {
                if (_parentID != value)
                {
                    this.RaiseAndSetIfChanged(ref _parentID, value);
                }
            }
        }

        public long SubGroupID
        {
            get { return _subGroupID; }
            set
            {
                if (_subGroupID != value)
                {
                    this.RaiseAndSetIfChanged(ref _subGroupID, value);
                }
            }
        }
        public long CustomerID
        {
            get { return _customerID; }
            set
            {
                if (_customerID != value)
                {
                    this.RaiseAndSetIfChanged(ref _customerID, value);
                }
            }
        }

        /// <summary>
        /// Tests the descendants of node, not node itself, depth-first. A null or empty SubNodes
        /// counts as all unchecked. The walk stops at the first checked descendant it finds.
        /// </summary>
        private bool AllSubNodeUnChecked( GroupAccountInfo node)
        {
            if (node.SubNodes != null)
            {
                foreach (GroupAccountInfo subItem in node.SubNodes)
                {
                    if (subItem.IsChecked)
                    {
                        return false;
                    }
                    else if (!AllSubNodeUnChecked(subItem))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Sets only the direct children; deeper levels are reached through each child's IsChecked
        /// setter.
        /// </summary>
        private void UpdateSubtreeCheckState(bool isChecked)
        {
            if (SubNodes != null)
            {
                foreach (GroupAccountInfo subItem in SubNodes)
                {
                    subItem.IsChecked = isChecked;
                }
            }
        }
    }


    /// <summary>
    /// Owns the root collection and the selection list. Nodes enter SelectedNodes only through
    /// Node_PropertyChanged, so a node must be subscribed to be tracked.
    /// </summary>
    public class GroupAccountModel : ReactiveObject
    {
        public ObservableCollection<GroupAccountInfo> Nodes { get; }
        /// <summary>
        /// Holds checked, subscribed nodes in the order they became checked, with no duplicates.
        /// </summary>
        public ObservableCollection<GroupAccountInfo> SelectedNodes { get; }



        public GroupAccountModel()
        {
            SelectedNodes = new ObservableCollection<GroupAccountInfo>();
            Nodes = new ObservableCollection<GroupAccountInfo>();
            // Nodes is empty here, so this subscribes nothing; root nodes added later are
            // subscribed by SetupGroupMembers.
            SubscribeToNodePropertyChanged(Nodes);
        }

        /// <summary>
        /// Members are placed in list order, so a parent must already be in the tree when its child
        /// is processed. A member whose parent comes later in the list, or matches nothing, becomes
        /// a root. Example: a root with CustomerID 1 and ParentID 1 comes first; a member with
        /// CustomerID 7, ParentID 1 and SubGroupID 0 then goes under it. A null list does nothing.
        /// Existing nodes are kept, so a second call adds the members again.
        /// </summary>
        public void SetupGroupMembers(List<GroupMemberInfo> list)
        {
            if (list != null)
            {
                foreach (var item in list)
                {
                    var child = new GroupAccountInfo(item);
                    var parent = SearchParentNode(child);
                    if (parent == null)
                    {
                        child.PropertyChanged += Node_PropertyChanged;
                        Nodes.Add(child);
                    }
                    else
                    {
                        AddNode(parent, child);
                    }
                }
            }
            
        }

        private void SubscribeToNodePropertyChanged(ObservableCollection<GroupAccountInfo> nodes)
        {
            foreach (GroupAccountInfo node in nodes)
            {
                node.PropertyChanged += Node_PropertyChanged;
                if (node.SubNodes != null)
                {
                    SubscribeToNodePropertyChanged(node.SubNodes);
                }
            }
        }

        /// <summary>
        /// Keeps SelectedNodes in step with IsChecked: a checked node is appended once and an
        /// unchecked node is removed. Changes to other properties are ignored.
        /// </summary>
        private void Node_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GroupAccountInfo.IsChecked))
            {
                GroupAccountInfo node = sender as GroupAccountInfo;
                if (node != null)
                {
                    if (node.IsChecked == true)
                    {
                        if (!SelectedNodes.Contains(node))
                        {
                            SelectedNodes.Add(node);
                        }
                    }
                    else
                    {
                        if (SelectedNodes.Contains(node))
                            SelectedNodes.Remove(node);
                    }
                }
                
            }
        }

        private void UnsubscribeFromNodePropertyChanged(ObservableCollection<GroupAccountInfo> nodes)
        {
            foreach (var node in nodes)
            {
                node.PropertyChanged -= Node_PropertyChanged;
                if (node.SubNodes != null)
                {
                    UnsubscribeFromNodePropertyChanged(node.SubNodes);
                }
            }
        }

        public void IterateNodes()
        {
            foreach (var node in Nodes)
            {
                IterateNode(node);
            }
        }

        private void IterateNode(GroupAccountInfo node)
        {
            if (node.SubNodes != null)
            {
                foreach (var subNode in node.SubNodes)
                {
                    IterateNode(subNode);
                }
            }
        }


        /// <summary>
        /// Finds where a node belongs, not the node itself, and returns null when no place matches.
        /// The matching rules are in SearchNodeInCollection.
        /// </summary>
        public GroupAccountInfo SearchParentNode(GroupAccountInfo searchNode)
        {
            return SearchNodeInCollection(Nodes, searchNode, true);
        }
        /// <summary>
        /// Matches on UserName alone, ignoring case, so the first node in pre-order with that name
        /// wins even when several share it.
        /// </summary>
        public GroupAccountInfo SearchNode(GroupAccountInfo searchNode)
        {
            return SearchNodeInCollection(Nodes, searchNode, false);
        }

        /// <summary>
        /// Tests each node before its children (pre-order) and returns the first hit anywhere in
        /// the tree.
        /// </summary>
        private GroupAccountInfo SearchNodeInCollection(ObservableCollection<GroupAccountInfo> nodes, GroupAccountInfo searchNode, bool bSearchParent = false)
        {
            foreach (var node in nodes)
            {
                if (bSearchParent)
                {
                    // With no sub-group, the parent must be a root-style node (its CustomerID
                    // equals its own ParentID) whose CustomerID equals the searched node's
                    // ParentID.
                    if (searchNode.SubGroupID == 0 && node.CustomerID == searchNode.ParentID && node.CustomerID == node.ParentID)
                    {
                        return node;
                    }
                    else if(searchNode.SubGroupID != 0)
                    {
                        // A sub-group ID equal to the node's own CustomerID uses the same root
                        // rule. Any other sub-group ID points to the node whose CustomerID equals
                        // it; for example, SubGroupID 5 goes under the node with CustomerID 5, at
                        // any depth.
                        if (searchNode.SubGroupID == searchNode.CustomerID && node.CustomerID == searchNode.ParentID && node.CustomerID == node.ParentID)
                        {
                            return node;
                        }
                        else if ( searchNode.SubGroupID != searchNode.CustomerID && node.CustomerID == searchNode.SubGroupID)
                        {
                            return node;
                        }
                    }
                }
                else
                {
                    // The comparison ignores case and follows the current culture. Two null names
                    // compare as equal.
                    if (String.Compare(node.UserName, searchNode.UserName, true) == 0)
                    {
                        return node;
                    }
                }

                // 如果當前節點有子節點，則遞歸搜索子節點
                if (node.SubNodes != null)
                {
                    GroupAccountInfo foundNode = SearchNodeInCollection(node.SubNodes, searchNode, bSearchParent);
                    if (foundNode != null)
                    {
                        return foundNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The parent is found by name, not by reference, so the new node goes under the first node
        /// with that name. When no such node is found, the new node is neither added nor
        /// subscribed.
        /// </summary>
        public void AddNodeWithSearch(GroupAccountInfo parentNode, GroupAccountInfo newNode)
        {
            var foundNode = SearchNode(parentNode);
            if (foundNode != null)
            {
                if (foundNode.SubNodes == null)
                {
                    foundNode.SubNodes = new ObservableCollection<GroupAccountInfo>();
                }
                // Only the new node itself is subscribed here, not any children it already holds.
                newNode.PropertyChanged += Node_PropertyChanged;
                foundNode.SubNodes.Add(newNode);
            }
        }

        /// <summary>
        /// Uses parentNode as given, without checking that it belongs to this tree. A null parent
        /// adds nothing.
        /// </summary>
        public void AddNode(GroupAccountInfo parentNode, GroupAccountInfo newNode)
        {
            if (parentNode != null)
            {
                if (parentNode.SubNodes == null)
                {
                    parentNode.SubNodes = new ObservableCollection<GroupAccountInfo>();
                }
                newNode.PropertyChanged += Node_PropertyChanged;
                parentNode.SubNodes.Add(newNode);
            }
        }

        public bool DeleteNode(GroupAccountInfo nodeToDelete)
        {
            return DeleteNodeRecursive(Nodes, nodeToDelete);
        }

        /// <summary>
        /// Removes only the first node matched by case-insensitive UserName, with its whole
        /// subtree; removed nodes are unsubscribed and dropped from SelectedNodes.
        /// </summary>
        private bool DeleteNodeRecursive(ObservableCollection<GroupAccountInfo> nodes, GroupAccountInfo nodeToDelete)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                if (String.Compare(node.UserName, nodeToDelete.UserName, true) == 0)
                {
                    // The method returns right after the removal, so the loop never reads the
                    // shifted indexes.
                    nodes.RemoveAt(i);
                    ReleaseRemovedSubtree(node);
                    return true;
                }
                else if (node.SubNodes != null)
                {
                    if (DeleteNodeRecursive(node.SubNodes, nodeToDelete))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void ReleaseRemovedSubtree(GroupAccountInfo node)
        {
            // Without unsubscribing, a later IsChecked change on a removed node would put it back
            // into SelectedNodes.
            node.PropertyChanged -= Node_PropertyChanged;
            SelectedNodes.Remove(node);
            if (node.SubNodes != null)
            {
                foreach (var subNode in node.SubNodes)
                {
                    ReleaseRemovedSubtree(subNode);
                }
            }
        }
    }
}
