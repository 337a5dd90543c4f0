namespace TALRORO.DriveMapping.MainUI.Search
{
    /// <summary>
    /// The column of the search results a sort goes by.
    /// </summary>
    public enum CompareBy
    {
        Name,
        InFolder,
        Size,
        Type,
        DateModified,
        DateCreated
    }
}
