using System;
using static WebDAV.SQLiteClient.UtilitySQLiteCommands;

namespace WebDAVProxyCore.Data
{
    /// <summary>
    /// A lock on a cloud file as the local database keeps it (table LockFileInfo), read by the
    /// drive proxy to show and keep the lock. ParentID is the hash of the parent path, lower case
    /// with backslashes.
    /// </summary>
    public class LockFileInfo
    {
        public long CusID { get; set; }
        public string ServerPath { get; set; }
        public int ParentID { get; set; }
        public string LockOwner { get; set; }
        public string LockBy { get; set; }
        public DateTime LockTime { get; set; }
        public DateTime ExpirationTime { get; set; }
    }

    /// <summary>The customer's locked cloud files in the local database (paths compared without case).</summary>
    public class LockCloudFileDBHelper
    {
        public static LockCloudFileDBHelper Instance { get; } = new LockCloudFileDBHelper();

        /// <summary>Adds a lock, or replaces the one stored for the same file.</summary>
        public void Insert(LockFileInfo info)
        {
            ExecuteNonQuery(@"INSERT OR REPLACE INTO LockFileInfo (CusID, ServerPath, ParentID, LockOwner, LockBy, LockTime, ExpirationTime)
  VALUES (@CusID, @ServerPath, @ParentID, @LockOwner, @LockBy, @LockTime, @ExpirationTime)",
                "@CusID", info.CusID, "@ServerPath", info.ServerPath, "@ParentID", info.ParentID, "@LockOwner", info.LockOwner,
                "@LockBy", info.LockBy, "@LockTime", info.LockTime, "@ExpirationTime", info.ExpirationTime);
        }

        public void DeletePath(string serverPath, long cusID)
        {
            ExecuteNonQuery("DELETE FROM LockFileInfo WHERE CusID = @cusID AND ServerPath = @path", "@cusID", cusID, "@path", serverPath);
        }
    }
}
