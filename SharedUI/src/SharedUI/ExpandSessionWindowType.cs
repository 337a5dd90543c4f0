namespace SharedUI
{
    /// <summary>How a session permission window is laid out: its source list or its permission buttons shown or folded.</summary>
    public enum ExpandSessionWindowType
    {
        enum_ExpandSourceView,
        enum_CollapseSourceView,
        enum_ExpandPermissionControl,
        enum_CollapsePermissionControl
    }
}
