/*
 * Pairs a local and a remote path with an auth code for each side, as plain properties.
 */
namespace BusinessLogic.WebRTC.Transfer.data
{
    public class TransHistoryPath
    {
        public string LocalPath { get; set; }
        public string RemotePath { get; set; }

        public string LocalAuthCode { get; set; }
        public string RemoteAuthCode { get; set; }
    }
}
