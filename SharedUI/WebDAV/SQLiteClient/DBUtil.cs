using TALRORO.WindowsPhoneDataEntities.MOD;
using static WebDAV.SQLiteClient.UtilitySQLiteCommands;

namespace WebDAV.SQLiteClient
{
    /// <summary>
    /// Reads the cloud items that the drive proxy has cached for one customer (table ObjItem), so
    /// a detail can be had without a server call.
    /// </summary>
    public class DBUtil
    {
        private readonly long _customerID;

        public DBUtil(long customerID)
        {
            _customerID = customerID;
        }

        /// <summary>
        /// The cached item of a cloud path (compared without case). Result is false and ObjValue null
        /// when the cache does not hold it.
        /// </summary>
        public FuncResult<ObjItemBase> GetObjItemByPathSync(string path)
        {
            FuncResult<ObjItemBase> res = new FuncResult<ObjItemBase>();
            var items = Query("SELECT * FROM ObjItem WHERE CusID = @cusID AND ObjPath = @path", reader => new ObjItemBase
            {
                ObjPath = GetString(reader, "ObjPath"),
                ObjID = GetLong(reader, "ObjID"),
                ObjName = GetString(reader, "ObjName"),
                ObjType = (int)GetLong(reader, "ObjType"),
                ObjSize = GetLong(reader, "ObjSize"),
                CreateTime = GetDate(reader, "CreateTime"),
                ModifyTime = GetDate(reader, "ModifyTime"),
                ShareID = GetLong(reader, "ShareID"),
                CreatorID = GetLong(reader, "CreatorID"),
                CustomerID = _customerID,
            }, "@cusID", _customerID, "@path", path);
            if (items.Count > 0)
            {
                res.Result = true;
                res.ObjValue = items[0];
            }
            return res;
        }
    }
}
