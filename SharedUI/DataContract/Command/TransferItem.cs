using System;

namespace DataContract.Command
{
    /// <summary>What the proxy reports a transfer or a notice to be doing.</summary>
    public enum TransferAction
    {
        Upload,
        Download,
        Delete,
        Copy,
        Move,
        Mkdir,
        Export,
        Done,
        DoneTrash,
        Restored,
        Error,
        Fail,
        Ignored,
        NotTransferred,
        Skip,
        DriveSpace,
        UserInfo,
        OnlineUsers,
        Log,
        Logout,
        UsernameOrPasswdIncorrect,
        NeedReopenFile,
        LockFile,
        UnLockFile,
        LockFileRemind,
        UnLockFileRemind,
        LockedNotice,
        OfficeToLockedNotice,
        LockedByOther,
        UnlockedByOther,
        LockFailed,
        UnlockFailed,
        UPLOAD,
        INFO_SERVICE_LOCKING_NOT_COMPLETE,
        INFO_SERVICE_UNLOCKING_NOT_COMPLETE,
        INFO_SERVICE_NEED_TO_REOPEN_FILE,
        INFO_MANUAL_LOCKING_NOT_COMPLETE,
        INFO_MANUAL_UNLOCKING_NOT_COMPLETE,
        DEVICE_JOIN,
        DEVICE_LEFT,
        USER_SHUTDONW,
        USER_REBOOT,
        ENDPOINT_REGISTER_SUCCED,
        ENDPOINT_REGISTER_FAILED,
        ENDPOINT_UPDATE_REQUEST,
    }

    /// <summary>
    /// One update of a transfer (or a notice) pushed by the proxy; updates of one transfer share
    /// TransferItemID, which is null in an empty item.
    /// </summary>
    public class TransferItem : CommandBase
    {
        public string TransferItemID { get; set; }
        public TransferAction Action { get; set; }
        public string ObjName { get; set; }
        public string ObjPath { get; set; }
        /// <summary>Bytes; -1 when unknown.</summary>
        public long ObjSize { get; set; }
        public long ObjDoneSize { get; set; }
        public double Precentage { get; set; }
        public string Speed { get; set; }
        public int Status { get; set; }
        public string Message { get; set; }
        public DateTime TransferTime { get; set; }
    }
}
