using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Threading;
using TALRORO.APILibrary.API;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using static WebDAV.SQLiteClient.UtilitySQLiteCommands;

namespace WebDAV.SQLiteClient
{
    /// <summary>
    /// The local copy of the customer's shares and publishes (table ShareFileInfo). RefreshShareList
    /// replaces it with the server's list; the share windows add what they create. Paths are compared
    /// without case.
    /// </summary>
    public class DBShareFileWriterHelper
    {
        public static DBShareFileWriterHelper InstanceShareFileWriter { get; } = new DBShareFileWriterHelper();

        private const string InsertSql = @"INSERT OR REPLACE INTO ShareFileInfo (CurrentUserID, ShareID, ShareName, ShareDescr, SharePassword,
  Users, PermissionID, ShareChgNotification, Filters, ExpirationDate, DisableComment, ReShare, Searchable, ObjID, CatID, PricePerFile,
  SubCatID, ShareStatus, CreatorID, CustomerID, ObjPath, CreateTime, ModifyTime) VALUES (@CurrentUserID, @ShareID, @ShareName,
  @ShareDescr, @SharePassword, @Users, @PermissionID, @ShareChgNotification, @Filters, @ExpirationDate, @DisableComment, @ReShare,
  @Searchable, @ObjID, @CatID, @PricePerFile, @SubCatID, @ShareStatus, @CreatorID, @CustomerID, @ObjPath, @CreateTime, @ModifyTime)";

        /// <summary>The shares whose folder the customer owns.</summary>
        public List<ShareFileInfo> GetShareList(long customerID)
        {
            return Query("SELECT * FROM ShareFileInfo WHERE CustomerID = @cid", Read, "@cid", customerID);
        }

        /// <summary>Every share stored for the signed-in customer, the ones shared with them included.</summary>
        public List<ShareFileInfo> GetShareListWithCurrentUserID(long customerID)
        {
            return Query("SELECT * FROM ShareFileInfo WHERE CurrentUserID = @cid", Read, "@cid", customerID);
        }

        /// <summary>The customer's shares of the folder path.</summary>
        public List<ShareFileInfo> GetShareListByPath(string path, long customerID)
        {
            return Query("SELECT * FROM ShareFileInfo WHERE CustomerID = @cid AND ObjPath = @path", Read, "@cid", customerID, "@path", path);
        }

        /// <summary>The publish (a share to ALL_MEMBERS) of path; null when path is not published.</summary>
        public ShareFileInfo GetPublish(string path, long customerID)
        {
            List<ShareFileInfo> list = Query("SELECT * FROM ShareFileInfo WHERE CustomerID = @cid AND ObjPath = @path AND Users = @users",
                Read, "@cid", customerID, "@path", path, "@users", "ALL_MEMBERS");
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>Adds a share, or replaces the stored one of the same ShareID.</summary>
        public void Insert(ShareFileInfo info)
        {
            ExecuteNonQuery(InsertSql, Parameters(info));
        }

        /// <summary>Sets the folder path of the customer's stored shares named shareName.</summary>
        public void UpdateObjPath(long customerID, string shareName, string path)
        {
            ExecuteNonQuery("UPDATE ShareFileInfo SET ObjPath = @path WHERE CurrentUserID = @cid AND ShareName = @name",
                "@path", path, "@cid", customerID, "@name", shareName);
        }

        /// <summary>Whether another folder of the customer is already shared under name (compared without case).</summary>
        public bool IsSameShareName(string name, string path, long customerID)
        {
            return Query("SELECT ShareID FROM ShareFileInfo WHERE CustomerID = @cid AND ShareName = @name AND ObjPath <> @path",
                reader => reader.GetInt64(0), "@cid", customerID, "@name", name, "@path", path ?? string.Empty).Count > 0;
        }

        /// <summary>
        /// Whether path is sharePath or lies below it, without case: "\Docs\a.txt" is in "\Docs" but
        /// not in "\Do". The root share ("" or "\") holds every path.
        /// </summary>
        public bool FindPathNoCaseModern(string path, string sharePath)
        {
            if (path == null || sharePath == null)
            {
                return false;
            }
            string root = sharePath.TrimEnd('\\');
            return string.Equals(path.TrimEnd('\\'), root, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces the customer's stored shares with the server's list (publishes included). When the
        /// server can't be asked, the stored list stays and the error is logged.
        /// </summary>
        public void RefreshShareList(long customerID)
        {
            FuncResult<List<ShareListDetail>> result = new FuncResult<List<ShareListDetail>>();
            ManualResetEvent mre = new ManualResetEvent(false);
            APIBase<List<ShareListDetail>> api = new APIGetShareListDetail("");
            api.ActionCallback = (ret) =>
            {
                result = ret;
                mre.Set();
            };
            api.SendRequestToServer();
            // A reply the API class can't read gets no callback; the wait ends after the HTTP timeout.
            if (!mre.WaitOne(TimeSpan.FromMinutes(2)) || !result.Result)
            {
                LogUtil.LogError($"RefreshShareList: status:{result.status}, {result.Description}");
                return;
            }
            try
            {
                using (SqliteConnection conn = Open())
                using (SqliteTransaction tran = conn.BeginTransaction())
                {
                    using (SqliteCommand cmd = CreateCommand(conn, "DELETE FROM ShareFileInfo WHERE CurrentUserID = @cid", "@cid", customerID))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    foreach (ShareListDetail detail in result.ObjValue ?? new List<ShareListDetail>())
                    {
                        using (SqliteCommand cmd = CreateCommand(conn, InsertSql, Parameters(ToShareFileInfo(detail, customerID))))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("RefreshShareList: " + ex.Message);
            }
        }

        private static ShareFileInfo ToShareFileInfo(ShareListDetail detail, long customerID)
        {
            string now = DateTime.Now.ToString("M/d/yyyy h:mm:ss tt");
            return new ShareFileInfo
            {
                ShareID = detail.ShareID,
                ShareName = detail.ShareName,
                ShareDescr = detail.ShareDescr,
                SharePassword = detail.SharePassword,
                Users = detail.toUsers,
                PermissionID = detail.permissionID,
                ShareChgNotification = detail.ShareChgNotification,
                Filters = detail.Filters,
                ExpirationDate = detail.ExpirationDate,
                // Stored as the share windows store it: "0" is False, anything else True.
                DisableComment = detail.DisableComment == "0" ? bool.FalseString : bool.TrueString,
                ReShare = detail.ReShare,
                Searchable = detail.searchAble,
                CurrentUserID = customerID,
                ObjID = detail.ObjID,
                CatID = detail.catID,
                PricePerFile = detail.priceperfile.ToString(),
                SubCatID = detail.subCatID,
                ShareStatus = detail.ShareStatus,
                CreatorID = detail.CreatorID,
                CustomerID = detail.CustomerID,
                ObjPath = detail.ObjPath,
                CreateTime = detail.createTime == DateTime.MinValue ? now : detail.createTime.ToString("M/d/yyyy h:mm:ss tt"),
                ModifyTime = detail.modifyTime == DateTime.MinValue ? now : detail.modifyTime.ToString("M/d/yyyy h:mm:ss tt"),
            };
        }

        private static object[] Parameters(ShareFileInfo s)
        {
            return new object[]
            {
                "@CurrentUserID", s.CurrentUserID, "@ShareID", s.ShareID, "@ShareName", s.ShareName, "@ShareDescr", s.ShareDescr,
                "@SharePassword", s.SharePassword, "@Users", s.Users, "@PermissionID", s.PermissionID,
                "@ShareChgNotification", s.ShareChgNotification, "@Filters", s.Filters, "@ExpirationDate", s.ExpirationDate,
                "@DisableComment", s.DisableComment, "@ReShare", s.ReShare, "@Searchable", s.Searchable, "@ObjID", s.ObjID,
                "@CatID", s.CatID, "@PricePerFile", s.PricePerFile, "@SubCatID", s.SubCatID, "@ShareStatus", s.ShareStatus,
                "@CreatorID", s.CreatorID, "@CustomerID", s.CustomerID, "@ObjPath", s.ObjPath, "@CreateTime", s.CreateTime,
                "@ModifyTime", s.ModifyTime,
            };
        }

        private static ShareFileInfo Read(SqliteDataReader r)
        {
            return new ShareFileInfo
            {
                ShareID = GetLong(r, "ShareID"),
                ShareName = GetString(r, "ShareName"),
                ShareDescr = GetString(r, "ShareDescr"),
                SharePassword = GetString(r, "SharePassword"),
                Users = GetString(r, "Users"),
                PermissionID = GetDouble(r, "PermissionID"),
                ShareChgNotification = GetLong(r, "ShareChgNotification"),
                Filters = GetString(r, "Filters"),
                ExpirationDate = GetString(r, "ExpirationDate"),
                DisableComment = GetString(r, "DisableComment"),
                ReShare = GetLong(r, "ReShare"),
                Searchable = GetString(r, "Searchable"),
                CurrentUserID = GetLong(r, "CurrentUserID"),
                ObjID = GetLong(r, "ObjID"),
                CatID = GetLong(r, "CatID"),
                PricePerFile = GetString(r, "PricePerFile"),
                SubCatID = GetLong(r, "SubCatID"),
                ShareStatus = GetString(r, "ShareStatus"),
                CreatorID = GetLong(r, "CreatorID"),
                CustomerID = GetLong(r, "CustomerID"),
                ObjPath = GetString(r, "ObjPath"),
                CreateTime = GetString(r, "CreateTime"),
                ModifyTime = GetString(r, "ModifyTime"),
            };
        }
    }
}
