namespace TALRORO.DriveMapping.Code
{
    /// <summary>Where WebDAVSettings.Parse is in a settings block: none opened yet, inside one, or after its end.</summary>
    public enum ParsingStage
    {
        None,
        Parsing,
        Ended
    }
}
