namespace TALRORO.DriveMapping.Code.WebDAV.Windows
{
    public enum OfficeComponent
    {
        Word,
        Excel,
        PowerPoint,
        Outlook
    }
}
