using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;

namespace WebDAV.SQLiteClient
{
    /// <summary>
    /// The client's SQLite database, &lt;cache root&gt;/DB/WebDAVClient.db, shared with the drive
    /// proxy: shares (ShareFileInfo), cached cloud items (ObjItem), locks (LockFileInfo) and drop
    /// boxes (DropBoxPathInfo). The tables are made on first use. Values always go in as parameters
    /// (name, value pairs); a failing statement is logged and gives no rows.
    /// </summary>
    public static class UtilitySQLiteCommands
    {
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS ShareFileInfo (CurrentUserID INTEGER NOT NULL, ShareID INTEGER NOT NULL, ShareName TEXT COLLATE NOCASE,
  ShareDescr TEXT, SharePassword TEXT, Users TEXT COLLATE NOCASE, PermissionID REAL, ShareChgNotification INTEGER, Filters TEXT,
  ExpirationDate TEXT, DisableComment TEXT, ReShare INTEGER, Searchable TEXT, ObjID INTEGER, CatID INTEGER, PricePerFile TEXT,
  SubCatID INTEGER, ShareStatus TEXT, CreatorID INTEGER, CustomerID INTEGER, ObjPath TEXT COLLATE NOCASE, CreateTime TEXT,
  ModifyTime TEXT, PRIMARY KEY (CurrentUserID, ShareID));
CREATE TABLE IF NOT EXISTS ObjItem (CusID INTEGER NOT NULL, ObjPath TEXT NOT NULL COLLATE NOCASE, ObjID INTEGER, ObjName TEXT,
  ObjType INTEGER, ObjSize INTEGER, CreateTime TEXT, ModifyTime TEXT, ShareID INTEGER, CreatorID INTEGER, PRIMARY KEY (CusID, ObjPath));
CREATE TABLE IF NOT EXISTS LockFileInfo (CusID INTEGER NOT NULL, ServerPath TEXT NOT NULL COLLATE NOCASE, ParentID INTEGER,
  LockOwner TEXT, LockBy TEXT, LockTime TEXT, ExpirationTime TEXT, PRIMARY KEY (CusID, ServerPath));
CREATE TABLE IF NOT EXISTS DropBoxPathInfo (CusID INTEGER NOT NULL, DropBoxPath TEXT NOT NULL COLLATE NOCASE, ParentPath TEXT COLLATE NOCASE,
  DropBoxID TEXT, DropBoxName TEXT, DropBoxCaption TEXT, DropBoxDescription TEXT, DropBoxCreateTime TEXT, DropBoxModifyTime TEXT,
  DropBoxSubFoldersCount INTEGER, DrobBoxSubFilesCount INTEGER, DrobBoxIsNotify INTEGER, DropBoxIsEmail INTEGER,
  DropBoxFolderSize INTEGER, DropBoxURL TEXT, PRIMARY KEY (CusID, DropBoxPath));";

        private static readonly object _locker = new object();
        private static string _createdFor;

        /// <summary>A share path starts with two backslashes ("\\user\share\...", "\\" for all shares).</summary>
        public static bool IsSharePath(string path)
        {
            return path != null && path.StartsWith("\\\\");
        }

        /// <summary>An open connection to the database, its folder and tables made if needed.</summary>
        internal static SqliteConnection Open()
        {
            string dbPath = Path.Combine(WebDAVCacheDir.GetCacheRootPath(), "DB", "WebDAVClient.db");
            if (_createdFor != dbPath)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
            }
            SqliteConnection conn = new SqliteConnection("Data Source=" + dbPath);
            conn.Open();
            lock (_locker)
            {
                if (_createdFor != dbPath)
                {
                    using (SqliteCommand cmd = CreateCommand(conn, Schema))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    _createdFor = dbPath;
                }
            }
            return conn;
        }

        internal static SqliteCommand CreateCommand(SqliteConnection conn, string sql, params object[] nameValues)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>Runs one statement; the number of rows changed, -1 when it failed.</summary>
        internal static int ExecuteNonQuery(string sql, params object[] nameValues)
        {
            try
            {
                using (SqliteConnection conn = Open())
                using (SqliteCommand cmd = CreateCommand(conn, sql, nameValues))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("SQLite: " + ex.Message + " -- " + sql);
                return -1;
            }
        }

        /// <summary>The rows of a query, each read by read; an empty list when it failed.</summary>
        internal static List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params object[] nameValues)
        {
            List<T> list = new List<T>();
            try
            {
                using (SqliteConnection conn = Open())
                using (SqliteCommand cmd = CreateCommand(conn, sql, nameValues))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(read(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("SQLite: " + ex.Message + " -- " + sql);
                list.Clear();
            }
            return list;
        }

        internal static string GetString(SqliteDataReader reader, string column)
        {
            int i = reader.GetOrdinal(column);
            return reader.IsDBNull(i) ? null : reader.GetString(i);
        }

        internal static long GetLong(SqliteDataReader reader, string column)
        {
            int i = reader.GetOrdinal(column);
            return reader.IsDBNull(i) ? 0 : reader.GetInt64(i);
        }

        internal static double GetDouble(SqliteDataReader reader, string column)
        {
            int i = reader.GetOrdinal(column);
            return reader.IsDBNull(i) ? 0 : reader.GetDouble(i);
        }

        internal static DateTime GetDate(SqliteDataReader reader, string column)
        {
            int i = reader.GetOrdinal(column);
            return reader.IsDBNull(i) ? DateTime.MinValue : reader.GetDateTime(i);
        }
    }
}
