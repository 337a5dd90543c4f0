/*
 * Prefixes content with an info type name and a colon: `InfoType_ShowUIInfo` with "x" gives
 * "InfoType_ShowUIInfo:x".
 */
namespace BusinessLogic.WebRTC.Transfer.data
{
    public  class Info
    {
        public enum  InfoType
        {
            InfoType_ShowUIInfo,
            InfoType_ToFileInfo
        }


        public static string getInfoAs(InfoType infoType,string content)
        {
            return infoType.ToString() + ":" + content;
        }
    }
}
