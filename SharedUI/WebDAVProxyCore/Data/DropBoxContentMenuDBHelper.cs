using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using TALRORO.WindowsPhoneDataEntities.MOD;
using WebDAVProxyCore.Util;
using static WebDAV.SQLiteClient.UtilitySQLiteCommands;

namespace WebDAVProxyCore.Data
{
    /// <summary>
    /// The customer's file drop boxes in the local database (table DropBoxPathInfo), which the
    /// Explorer menu reads to mark drop-box folders. Each is filed under its parent folder
    /// (Utility.GetParentPath of its path), the key the server's list is asked with.
    /// </summary>
    public class DropBoxContentMenuDBHelper
    {
        public static DropBoxContentMenuDBHelper dropBoxInstance { get; } = new DropBoxContentMenuDBHelper();

        /// <summary>The drop boxes stored in the folder parentPath (compared without case).</summary>
        public List<DropBoxPathInfo> GetDropboxList(string parentPath, long cusID)
        {
            return Query("SELECT * FROM DropBoxPathInfo WHERE CusID = @cusID AND ParentPath = @parent", Read,
                "@cusID", cusID, "@parent", parentPath);
        }

        /// <summary>Adds a drop box, or replaces the one stored at the same path.</summary>
        public void Insert(DropBoxPathInfo info)
        {
            ExecuteNonQuery(@"INSERT OR REPLACE INTO DropBoxPathInfo (CusID, DropBoxPath, ParentPath, DropBoxID, DropBoxName, DropBoxCaption,
  DropBoxDescription, DropBoxCreateTime, DropBoxModifyTime, DropBoxSubFoldersCount, DrobBoxSubFilesCount, DrobBoxIsNotify,
  DropBoxIsEmail, DropBoxFolderSize, DropBoxURL) VALUES (@CusID, @DropBoxPath, @ParentPath, @DropBoxID, @DropBoxName,
  @DropBoxCaption, @DropBoxDescription, @DropBoxCreateTime, @DropBoxModifyTime, @DropBoxSubFoldersCount, @DrobBoxSubFilesCount,
  @DrobBoxIsNotify, @DropBoxIsEmail, @DropBoxFolderSize, @DropBoxURL)",
                "@CusID", info.CusID, "@DropBoxPath", info.DropBoxPath, "@ParentPath", Utility.GetParentPath(info.DropBoxPath),
                "@DropBoxID", info.DropBoxID, "@DropBoxName", info.DropBoxName, "@DropBoxCaption", info.DropBoxCaption,
                "@DropBoxDescription", info.DropBoxDescription, "@DropBoxCreateTime", info.DropBoxCreateTime,
                "@DropBoxModifyTime", info.DropBoxModifyTime, "@DropBoxSubFoldersCount", info.DropBoxSubFoldersCount,
                "@DrobBoxSubFilesCount", info.DrobBoxSubFilesCount, "@DrobBoxIsNotify", info.DrobBoxIsNotify,
                "@DropBoxIsEmail", info.DropBoxIsEmail, "@DropBoxFolderSize", info.DropBoxFolderSize, "@DropBoxURL", info.DropBoxURL);
        }

        public void DeletePath(string dropBoxPath, long cusID)
        {
            ExecuteNonQuery("DELETE FROM DropBoxPathInfo WHERE CusID = @cusID AND DropBoxPath = @path", "@cusID", cusID, "@path", dropBoxPath);
        }

        private static DropBoxPathInfo Read(SqliteDataReader r)
        {
            return new DropBoxPathInfo
            {
                CusID = GetLong(r, "CusID"),
                DropBoxPath = GetString(r, "DropBoxPath"),
                DropBoxID = GetString(r, "DropBoxID"),
                DropBoxName = GetString(r, "DropBoxName"),
                DropBoxCaption = GetString(r, "DropBoxCaption"),
                DropBoxDescription = GetString(r, "DropBoxDescription"),
                DropBoxCreateTime = GetDate(r, "DropBoxCreateTime"),
                DropBoxModifyTime = GetDate(r, "DropBoxModifyTime"),
                DropBoxSubFoldersCount = (int)GetLong(r, "DropBoxSubFoldersCount"),
                DrobBoxSubFilesCount = (int)GetLong(r, "DrobBoxSubFilesCount"),
                DrobBoxIsNotify = GetLong(r, "DrobBoxIsNotify") != 0,
                DropBoxIsEmail = GetLong(r, "DropBoxIsEmail") != 0,
                DropBoxFolderSize = GetLong(r, "DropBoxFolderSize"),
                DropBoxURL = GetString(r, "DropBoxURL"),
            };
        }
    }

    /// <summary>Drop boxes are the same when their paths are (without case), as the database keys them.</summary>
    public class DropboxListComparer : IEqualityComparer<DropBoxPathInfo>
    {
        public bool Equals(DropBoxPathInfo x, DropBoxPathInfo y)
        {
            return string.Equals(x?.DropBoxPath, y?.DropBoxPath, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(DropBoxPathInfo obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj?.DropBoxPath ?? string.Empty);
        }
    }
}
