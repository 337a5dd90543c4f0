/*
 * Holds user-facing text for the file transfer feature and maps numeric task error codes to
 * messages. Codes 0 to 10 and 996 each have their own message, -1 yields an empty string, and any
 * other code gets the generic unknown-error text.
 */
namespace BusinessLogic.WebRTC.Transfer.util
{
    public class TransResource
    {
        //Only document the existing feature version, older versions still support the ability to transfer files
        public static readonly string supportAfterVersion = "1.2.413.260";
        public static readonly string SelectFileFolderFirstlyLocal = "Please select a file or folder from your computer to upload.";
        public static readonly string SelectFileFolderFirstlyRemote = "Please select a file or folder from the remote device to download.";

        public static readonly string SelectTragetFirstly_up = "Please choose a suitable upload directory.";
        public static readonly string SelectTragetFirstly_down = "Please choose a suitable download directory.";


        public static readonly string ChannelOffline = "Connection lost. File transfer stopped.";

        public static readonly string TaskError0 = "Unknown error.";
        public static readonly string TaskError1 = "Cannot transfer file: file does not exist.";
        public static readonly string TaskError2 = "Failed to write file: permission denied.";
        public static readonly string TaskError3 = "Failed to write file: insufficient disk space.";
        public static readonly string TaskError4 = "Failed to write file: file path is too long.";
        public static readonly string TaskError5 = "Failed to read file: an I/O error occurred.";
        public static readonly string TaskError6 = "Failed to read file: the offset is out of range.";
        public static readonly string TaskError7 = "Failed to read file: the parameter is set incorrectly.";
        public static readonly string TaskError8 = "Connection Error!";
        public static readonly string TaskError9 = "Transfer feature is disabled by user.";
        public static readonly string TaskError10= "Timeout, waiting for retransmission.";
        public static readonly string TaskError996 = "The file is corrupted and needs to be retransferred.";
        /// <summary>
        /// Labels with empty value slots.
        /// </summary>
        public static readonly string TotalParamMsg = "Estimated time left: , Download Speed: , Upload Speed: , Left files: , Left size: .";

        /// <summary>
        /// Matches case 10 in GetErrorMsgByCode, which gives the timeout message.
        /// </summary>
        public static readonly int TimeoutError = 10;
        /// <summary>
        /// Code 11 has no case of its own, so GetErrorMsgByCode returns TaskError0 for it.
        /// </summary>
        public static readonly int WriteError = 11;
        public static readonly int TaskError_REDO = 996;//Processing errors for damaged files after receiving a transmission and requesting the file resend
        /// <summary>
        /// Examples: 3 gives the insufficient disk space text, 996 the corrupted-file text, 11 or
        /// 42 the default TaskError0, and -1 an empty string.
        /// </summary>
        public static string GetErrorMsgByCode(int code)
        {
            var errmsg = "Unknown error!";
            switch (code)
            {
                case 0:
                    errmsg =  TransResource.TaskError0; break;
                case 1:
                    errmsg = TransResource.TaskError1; break;
                case 2:
                    errmsg = TransResource.TaskError2; break;
                case 3:
                    errmsg = TransResource.TaskError3; break;
                case 4:
                    errmsg = TransResource.TaskError4; break;
                case 5:
                    errmsg = TransResource.TaskError5; break;
                case 6:
                    errmsg = TransResource.TaskError6; break;
                case 7:
                    errmsg = TransResource.TaskError7; break;
                case 8:
                    errmsg = TransResource.TaskError8; break;
                case 9:
                    errmsg = TransResource.TaskError9; break;
                case 10:
                    errmsg = TransResource.TaskError10; break;
                case 996:
                    errmsg = TransResource.TaskError996; break;
                case -1://Remove abandon buffer
                    errmsg = ""; break;
                default:
                    errmsg = TransResource.TaskError0; break;
            }
            return errmsg;
        }
    }
}
