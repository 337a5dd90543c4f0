/*
 * Shows a TreeControl's catalog values as child nodes under one root node and turns the selection
 * into a pipe-separated key string. The root is built at initialization and shared by the editable
 * and read-only MMTreeItem views, so a change made in either is seen by both. When MMTreeItem
 * raises OnChange, SetValueString walks the tree depth-first. It collects a "|key" entry for each
 * selected node and recalculates each parent's selection from its children. It then joins the
 * entries, strips the leading pipe and auto-saves. LoadContextValue can append more catalog items
 * that pass IsValidItem to the same root.
 */
using Metis.Domain.Common.Controls;
using Metis.Domain.Enums;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Method.Tree;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods.Controls.Common.Tree;


namespace SharedUI.Shared.Methods.Controls;

public class MMTreeControl : MMBaseControl
{
    public DotNetObjectReference<MMTreeControl> RefControl;

    #region Fields Declaration
    /// <summary>
    /// Passed to MMTreeItem as the depth limit; it is 0 until initialization sets it to 8.
    /// </summary>
    private int MaxLevel = 0;
    /// <summary>
    /// Depth passed to MMTreeItem for the root; the catalog children are also created with Level 1.
    /// </summary>
    private int Level = 1;
    private List<TreeNode> _selectedElements { get; set; } = new List<TreeNode>();
    /// <summary>
    /// Root of the tree; its Key is "1", and it can appear in the value string like any other node.
    /// </summary>
    private TreeNode TreeNodes = new TreeNode();
    /// <summary>
    /// Rebuilt on each SetValueString; every entry starts with "|", so joining gives "|a|b" before
    /// the leading pipe is dropped.
    /// </summary>
    private List<string> nodesKey = new List<string>();
    #endregion

    #region Variables Declaration
    public TreeControl Control { get; set; }
    #endregion

    protected override async Task OnInitializedAsync()
    {
        base.OnInitializedAsync();
        Control = (TreeControl)BControl;
        TreeNodes = GetTreeNodes();
        StateHasChanged();


        MaxLevel = 8;
        // A control that observes another starts unloaded until LoadControlValueAsync completes.
        Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
    }

    /// <summary>
    /// Appends to the root's existing children without clearing them, and adds only items that pass
    /// IsValidItem, while GetTreeNodes adds every catalog item.
    /// </summary>
    protected override Task LoadContextValue()
    {
        if (Control?.ControlValue != null)
        {
            if (Control?.ControlValue.isCatalog == true)
            {
                if (Control?.ControlValue.catalog != null && Control?.ControlValue.catalog.values != null)
                {
                    foreach (var item in Control?.ControlValue.catalog.values)
                    {
                        if (IsValidItem(item))
                        {
                            TreeNodes?.Nodes?.Add(new TreeNode()
                            {
                                Description = item.Text,
                                Key = item.Value,
                                IsSelected = item.Selected,
                                Nodes = new List<TreeNode>(),
                                Level = 1
                            });
                        }
                    }
                }
            }
        }
        return Task.CompletedTask;
    }

    protected override async Task LoadControlValueAsync(object? triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);
        Control.Loaded = true;
    }

    /// <summary>
    /// An item is kept only when its Value parses as an integer above zero and its Text contains no
    /// "select" in any letter case. Value "0" or "abc" is rejected, and so is "5" with "Select an
    /// option", while "5" with "Red" is kept. Any text containing "select a" also contains
    /// "select", so the last test alone decides.
    /// </summary>
    private bool IsValidItem(Values item)
    {        
        if (int.TryParse(item.Value, out var result))
        {
            if (result <= 0)
            {                
                return false;
            }
            if ((item.Text.ToLower().Trim().Contains("select a") || item.Text.ToLower().Contains("select an") || item.Text.ToLower().Contains("select")))
            {                
                return false;
            }
        }
        else
        {            
            return false;
        }
        return true;
    }

    private void SetValueString()
    {
        if (Control == null)
            return;

        // Cleared first so the value is rebuilt entirely from the current tree each time.
        Control.ValueString = "";
        nodesKey.Clear();
        // The root is checked before the walk, and if UpdateSelectParentNode later deselects it,
        // its entry is removed again.
        if (TreeNodes.IsSelected)
        {
            nodesKey.Add("|" + TreeNodes.Key);
        }
        // Example: the root "1" is unselected and its children "10" and "11" are selected. "|10"
        // is added, the root is then found fully selected and "|1" is added, then "|11" follows,
        // giving "|10|1|11" and finally "10|1|11". With only "10" selected the root stays
        // unselected and the result is "10".
        SetValues(TreeNodes);

        Control.ValueString = string.Join("", nodesKey);

        // Every entry starts with "|", so the joined string does too, unless nothing was selected
        // and it stays empty.
        if (Control.ValueString.StartsWith("|"))
        {
            Control.ValueString = Control.ValueString.Substring(1);
        }

        AutoSaveControl();
    }

    private void SetValues(TreeNode treeNode)
    {
        if (treeNode == null)
            return;

        // The parent is recalculated once per child, after that child's own key is recorded and
        // before recursing into it, so the parent's key lands where its state first changes and
        // sees each child as it was before the child's own children are checked.
        foreach (var _node in treeNode.Nodes)
        {
            if (_node.IsSelected)
            {
                nodesKey.Add("|" + _node.Key);
            }
            UpdateSelectParentNode(treeNode);

            SetValues(_node);
        }
    }

    /// <summary>
    /// A parent becomes selected only when every direct child is selected, and otherwise it is
    /// deselected. Its key is added or removed only when its own state changes. This runs only for
    /// nodes that have at least one child.
    /// </summary>
    private void UpdateSelectParentNode(TreeNode treeNode)
    {
        var count = treeNode.Nodes.Count(n => n.IsSelected);
        var wasSelected = treeNode.IsSelected;

        if (count == treeNode.Nodes.Count)
        {
            treeNode.IsSelected = true;
            if (!wasSelected)
            {
                nodesKey.Add("|" + treeNode.Key);
            }
        }
        else
        {
            treeNode.IsSelected = false;
            if (wasSelected)
            {
                nodesKey.Remove("|" + treeNode.Key);
            }
        }
    }

    private void OnChangeTree()
    {
        SetValueString();
    }

    /// <summary>
    /// Returns a root keyed "1" with no children when the control, its value, its catalog or the
    /// values list is null. Otherwise every catalog item becomes a level-1 child carrying its text,
    /// value and selected flag, with no filtering.
    /// </summary>
    private TreeNode GetTreeNodes()
    {
        TreeNode result = new TreeNode()
        {
            Description = Control?.DisplayName,
            Key = "1",
            IsSelected = false,
            Nodes = new List<TreeNode>()
        };

        if (Control == null)
            return result;

        if (Control?.ControlValue == null)
            return result;

        if (Control?.ControlValue.catalog == null)
            return result;

        if (Control?.ControlValue.catalog.values == null)
            return result;

        foreach (var item in Control?.ControlValue.catalog.values)
        {
            result.Nodes.Add(new TreeNode()
            {
                Description = item.Text,
                IsSelected = item.Selected,
                Key = item.Value,
                Nodes = new List<TreeNode>(),
                Level = 1
            });
        }

        return result;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only on the first render is this instance registered with script under ClientId and
        // prefix, and validation is then set up.
        if (firstRender)
        {
            RefControl = DotNetObjectReference.Create(this);
            await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
            await InitValidation();
            base.OnAfterRenderAsync(firstRender);
        }

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);

        if (Control == null)
        {
            builder.OpenComponent<MMControlLoading>(0);
            builder.CloseComponent();
            return;
        }

        // Editable and read-only blocks are both rendered, and IsReadOnly only decides which one
        // is hidden with d-none.
        builder.OpenElement(1, "div");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
        builder.OpenComponent<MMControlContainer>(4);
        builder.AddAttribute(5, "InputControl", Control);
        builder.AddAttribute(6, "IsLoading", Control.IsLoading);
        builder.AddAttribute(7, "MethodControl", (RenderFragment)BuildEditableTree);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "id", Control.ClientId + "-m-readonly");
        builder.AddAttribute(10, "class", IsReadOnly() ? "" : "d-none");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "m-method-field-row mt-4 mb-4");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "m-method-field-value");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "tabindex", "0");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "attribute-name");
        builder.AddContent(19, Control?.DisplayName);
        builder.CloseElement();

        builder.OpenElement(20, "ul");
        builder.AddAttribute(21, "tabindex", "0");
        builder.AddAttribute(22, "id", Control?.ClientId + "-items-read-only");
        builder.AddAttribute(23, "role", "tree");
        builder.AddAttribute(24, "aria-labelledby", "tree_label");
        builder.AddAttribute(25, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(26, "class", Control.IsValidControl ? "" : "mm-is-invalid");
        // The read-only copy uses ids suffixed "-read-only" so they differ from the editable
        // tree's ids, and it always forces ReadOnly mode.
        BuildTreeItem(builder, Control?.ClientId + "-read-only", MethodViewMode.ReadOnly);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildEditableTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "tabindex", "0");
        builder.AddAttribute(2, "id", Control?.ClientId);
        builder.AddAttribute(3, "role", "tree");
        builder.AddAttribute(4, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
        builder.AddAttribute(5, "aria-label", Control?.DisplayName);
        builder.AddAttribute(6, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(7, "class", (Control.IsValidControl ? "" : "mm-is-invalid") + " " + (Control.IsLoading ? "d-none" : ""));
        // The editable tree takes its mode from the control, while the read-only copy forces
        // ReadOnly.
        BuildTreeItem(builder, Control?.ClientId, Control?.ViewMode);
        builder.CloseElement();
    }

    private void BuildTreeItem(RenderTreeBuilder builder, string? id, MethodViewMode? viewMode)
    {
        // Sequence numbers start at 100 so they stay above those of the elements either caller has
        // already opened; the item's OnChange triggers OnChangeTree, which rebuilds the value
        // string.
        builder.OpenComponent<MMTreeItem>(100);
        builder.AddAttribute(101, "ControlKey", Control?.Key);
        builder.AddAttribute(102, "Level", Level);
        builder.AddAttribute(103, "MaxLevel", MaxLevel);
        builder.AddAttribute(104, "TreeNode", TreeNodes);
        builder.AddAttribute(105, "OnChange", EventCallback.Factory.Create(this, OnChangeTree));
        builder.AddAttribute(106, "Id", id);
        builder.AddAttribute(107, "ViewMode", viewMode);
        builder.CloseComponent();
    }
}
