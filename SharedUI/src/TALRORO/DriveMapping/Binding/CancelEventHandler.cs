namespace TALRORO.DriveMapping.Binding
{
    /// <summary>Asked before a view model loads; setting Canceled on the argument stops the load.</summary>
    public delegate void CancelEventHandler(object sender, CancelEventArg e);
}
