/*
 * Holds the constants shared by the transfer code: JSON command, step and action names, feature
 * switches, and the binary block header size.
 */
using TALRORO.Common.Util;
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace BusinessLogic.WebRTC.Transfer
{
    public class TransCMD
    {
        public static readonly bool UseMD5Check = false;
        /// <summary>
        /// Sender reads UseHttpMode to choose, on the viewer side, between pushing blocks and
        /// sending GET-HTTP positions.
        /// </summary>
        public static readonly bool UseHttpMode = true;
        /// <summary>
        /// Written as the first byte of every block header, so it must stay within 0 to 255.
        /// </summary>
        public static readonly int CmdVersion = 103;
        //used by Json
        public static readonly string TYPE_TRANS = "Trans";
        public static readonly string INFO = "Info";
        /// <summary>
        /// Sent with an empty payload by the Sender loop while it waits for send capacity.
        /// </summary>
        public static readonly string BUFFEREDCHECK = "buffer-check";

        #region ---- Header for binary data---

        public static readonly string GET = "GET";
        /// <summary>
        /// Sender sends GET-HTTP as "runningID-:-position", with -1 as the position to signal stop
        /// or finish.
        /// </summary>
        public static readonly string GET_HTTP = "GET-HTTP";
        public static readonly string BLOCK = "BLOCK";

        public static readonly string TASK = "TASK";
        public static readonly string FILE = "FILE";

        public static readonly string UPDATE = "UPDATE";
        public static readonly string FECHING = "Feching";
        public static readonly string TRANSCHANNEL = "Trans-Channel2";
        public static readonly string Permission = "PERMISSION";
        /// <summary>
        /// Size of the binary block header: 1 + 4 + 8 + 4 + 2 + 1 bytes.
        /// </summary>
        public const int HeaderLength = 20; 

        public class Action
        {
            public static readonly string NONE = "none";
            public static readonly string EXCUTE = "excute";
            public static readonly string START = "Start";
            public static readonly string CLOSE = "Close";
            public static readonly string PAUSE = "Pause";
            public static readonly string RENAME = "rename";
            /// <summary>
            /// Sender sends CONNITUE with a TASK message when it is disposed.
            /// </summary>
            public static readonly string CONNITUE = "CONNITUE";

            public static readonly string CHECKING = "Checking";
            public static readonly string TRANSFERING = "Transferring";
            public static readonly string WAITING = "Waiting";
            public static readonly string LIST_ALL = "list-all";
            public static readonly string ADD = "add";
            public static readonly string CREATE_FOLDER = "create-folder";
            public static readonly string CREATE_FILE= "create-file";
            public static readonly string DELETE = "delete";


        }


        /// <summary>
        /// Sender sends BEGIN to announce a task and POST with each binary block.
        /// </summary>
        public const string ERROR = "ERROR";
        public const string BEGIN = "BEGIN";
        public const string POST = "POST";


        




        /// <summary>
        /// Sender sends Step.REQUEST.ToString(), so the text sent is the member name "REQUEST", and
        /// renaming a member changes what goes out.
        /// </summary>
        public enum Step
        {
            REQUEST,
            RESULT
        }

        #endregion

    }




}
