/*
 * Lists the files and folders under a parent path, with optional recursion, a fetch limit and a
 * modified-since filter. SendRequestToServer builds the query and records the start time.
 * GetCustStream wraps the response in StreamBridge, which detects a GZip header and decompresses
 * without the caller needing to know. EndRequestToServer logs slow calls and maps RETURN_STATUS;
 * on zero, GetValueFromServer parses the indexed RETURN_OBJ* fields, skipping the parent folder
 * itself unless asked to keep it.
 */
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace TALRORO.APILibrary.API
{
    public class APIGetFileFolderList : APIBase<List<ObjItemBase>>
    {
        string mParentpath;
        int fetchMethod = 2;
        int Recursive;
        bool GetMoreLevel = false;
        int FetchNumber = 3000;
        /// <summary>
        /// DateTime.MinValue means no lastModifyTimeInUTC parameter is sent.
        /// </summary>
        DateTime LastModifyTimeUTC = DateTime.MinValue;
        /// <summary>
        /// This is reset just before sending, so the logged duration covers only the request
        /// itself.
        /// </summary>
        DateTime dtReqStart = DateTime.Now;
        /// <summary>
        /// When true, entries whose path is the parent folder itself are kept instead of filtered
        /// out.
        /// </summary>
        bool _returnParentFolder =false;
        public APIGetFileFolderList(string parentpath, int _fetchMethod = 2, bool getMoreLevel = false, int recursive = 0, int fetchNumber = 3000)
        {
            this.mParentpath = parentpath;
            this.fetchMethod = _fetchMethod;
            this.GetMoreLevel = getMoreLevel;
            this.Recursive = recursive;
            this.FetchNumber = fetchNumber;
        }
        /// <summary>
        /// default(DateTime) equals DateTime.MinValue, so leaving out lastModifyTimeInUTC sends no
        /// modified-since filter.
        /// </summary>
        public APIGetFileFolderList(string parentpath, int _fetchMethod = 2, bool getMoreLevel = false, int recursive = 0, int fetchNumber = 3000, DateTime lastModifyTimeInUTC = default, bool returnParentFolder = false)
        {
            this.mParentpath = parentpath;
            this.fetchMethod = _fetchMethod;
            this.GetMoreLevel = getMoreLevel;
            this.Recursive = recursive;
            this.FetchNumber = fetchNumber;
            this.LastModifyTimeUTC = lastModifyTimeInUTC;
            this._returnParentFolder = returnParentFolder;
        }

        /// <summary>
        /// This overload leaves recursion off, the fetch number at 3000 and the parent folder
        /// excluded.
        /// </summary>
        public APIGetFileFolderList(string parentpath, int _fetchMethod = 2, DateTime lastModifyTimeInUTC = default)
        {
            this.mParentpath = parentpath;
            this.fetchMethod = _fetchMethod;
            this.LastModifyTimeUTC = lastModifyTimeInUTC;
        }

        public override void SendRequestToServer()
        {
            string surl = GetBaseUrlWithSessionID(APIURLsPool.API_GetFileFolderList);
            // The parent path is escaped with UriUtil, and fetchMethod is appended as a plain
            // number.
            var sX = string.Format("parentpath={0}&fetchMethod=" + fetchMethod.ToString(), TALRORO.Common.Util.UriUtil.EscapeDataString(mParentpath));
            surl = surl + "&" + sX;
            // The tail starts as the placeholder pair 1=1. When GetMoreLevel is on, the tail is
            // replaced by the recursive and fetchNumber pair, which carries its own leading
            // ampersand.
            sX = "1=1";
            if (GetMoreLevel)
                sX = $"&recursive={Recursive}&fetchNumber={FetchNumber}";
            // The time is formatted as MM/dd/yyyy HH:mm:ss with the invariant culture, so the
            // server sees the same text whatever the device locale.
            if (LastModifyTimeUTC!= DateTime.MinValue)//不设置默认为不判断
                sX  = $"{sX}&lastModifyTimeInUTC={TALRORO.Common.Util.UriUtil.EscapeDataString(LastModifyTimeUTC.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture))}";
            // These flags are always appended. A compressed reply is handled by GetCustStream.
            sX = sX + "&wellanozip=true&Base64Encode=false";
            dtReqStart = DateTime.Now;
            BeginSendRequest(surl + "&" + sX, "");
        }

        /// <summary>
        /// Returns either a GZipStream decompressing through the bridge or the bridge itself,
        /// depending on the first two bytes of the response.
        /// </summary>
        protected override Stream GetCustStream(Stream resStream)
        { 
            StreamBridge _streamBridge = new StreamBridge(resStream);
            return _streamBridge.GetStream();
            
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            var timeSpan = DateTime.Now.Subtract(dtReqStart);
            // Requests that take longer than 5 seconds from send to response are logged with their
            // path and fetch method.
            if (timeSpan.TotalSeconds > 5) LogUtil.LogPerf($"API-GetFileFolderList - path={mParentpath}, method={fetchMethod}, cost={timeSpan.TotalMilliseconds}ms");
            var fres = new FuncResult<List<ObjItemBase>>();
            if (fRet.Result)
            {
                string resV = "";
                if (this.mapResults.TryGetValue("RETURN_STATUS", out resV))
                {
                    fres.status = int.Parse(resV);
                    fRet.status = int.Parse(resV);
                    if (resV != "0")
                    {
                        fres.Result = false;
                        if (resV == "1")
                        {
                            fres.Description = DictUtil.GetResource("API.NotLogOn");
                        }
                        else if (resV == "3")
                        {
                            fres.Description = DictUtil.GetResource("API.FolderList_NullParent");
                        }
                        else if(resV == "5")
                        {
                            // Status 5 gets fixed English text rather than a resource lookup.
                            fres.Description = "Folder not modified.";
                        }
                    }
                    else
                    {
                        this.GetValueFromServer(fres);
                    }
                }
                else
                {
                    fres.Result = false;
                    fres.Description = DictUtil.GetResource("API.ServerUnknowError");
                }
            }
            else
            {
                // Unlike the detail requests, a transport failure reports a generic network-error
                // resource instead of fRet.Description.
                fres.Description = DictUtil.GetResource("API.Network.Error");
                fres.Result = false;
            }
            ActionCallback?.Invoke(fres);
        }

        protected override void GetValueFromServer(FuncResult<List<ObjItemBase>> fres)
        {
            var _startTime = DateTime.Now;
            base.GetValueFromServer(fres);

            int iNumOfResult = 0;

            string sKey = "RETURN_OBJNAME_NUM";
            if (this.mapResults.ContainsKey(sKey))
                iNumOfResult = StringUtil.StrToInt(this.mapResults[sKey]); 
            string sIndex = "";
            string pre = "RETURN_";
            List<ObjItemBase> lstFileFolder = new List<ObjItemBase>();
            // Keys use the same scheme as the drop-box list: no suffix for the first entry, then
            // _1 to _N. The loop is inclusive, so a count of N reads N+1 positions.
            for (int i = 0; i <= iNumOfResult; i++)
            {
                if (i == 0)
                {
                    sIndex = "";
                }
                else
                {
                    sIndex = "_" + i.ToString();
                }
                string sObjPath;
                if (this.mapResults.TryGetValue(pre + "OBJPATH" + sIndex, out sObjPath))
                {
                    // Spaces are removed before comparing. Unless _returnParentFolder is set, an
                    // entry is dropped when its path is blank, equals the parent, or equals the
                    // parent plus a backslash. For example, with parent Docs, the paths Docs and
                    // Doc s\ are skipped while Docs\a.txt is kept.
                    if (_returnParentFolder || !(sObjPath.Replace(" ", "") == "" || sObjPath.Replace(" ", "").CompareTo(this.mParentpath.Replace(" ", "")) == 0
                || sObjPath.Replace(" ", "").CompareTo(this.mParentpath.Replace(" ", "") + @"\") == 0))
                    {
                        var obj = new ObjItemBase();

                        try
                        {
                            obj.ObjID = StringUtil.StrToLong(mapResults[pre + "OBJID" + sIndex], 0);

                            string sObjName;
                            // This continue leaves a try block, so the finally below still adds
                            // the entry, with only ObjID set.
                            if (!mapResults.TryGetValue(pre + "OBJNAME" + sIndex, out sObjName)) continue;
                            obj.ObjName = sObjName;

                            // The trailing backslash is trimmed exactly as in the drop-box list,
                            // keeping a lone \ or \\ unchanged.
                            if (sObjPath != "\\" && sObjPath != @"\\" && sObjPath.EndsWith(@"\"))
                            {
                                obj.ObjPath = sObjPath.Remove(sObjPath.Length - 1);
                            }
                            else
                            {
                                obj.ObjPath = sObjPath;
                            }
                            obj.ObjType = StringUtil.StrToInt(mapResults[pre + "OBJTYPE" + sIndex], 0);
                            obj.ObjSize = StringUtil.StrToLong(mapResults[pre + "OBJSIZE" + sIndex], 0);
                            obj.SubFilesCount = StringUtil.StrToInt(mapResults[pre + "SUBFILESCOUNT" + sIndex], 0);
                            obj.SubFolderCount = StringUtil.StrToInt(mapResults[pre + "SUBFOLDERSCOUNT" + sIndex], 0);
                            // List times are parsed as UTC strings and stored without the
                            // local-time conversion the detail requests apply.
                            obj.ModifyTime = StringUtil.UTCStringFullToDate(mapResults[pre + "MODIFYTIME" + sIndex]);
                            obj.ShareID = StringUtil.StrToLong(mapResults[pre + "SHAREID" + sIndex], 0);
                            obj.Permission = StringUtil.StrToDouble(mapResults[pre + "PERMISSIONID" + sIndex], 0);
                            obj.Md5Code = mapResults[pre + "MD5CODE" + sIndex] ?? "";
                            obj.CreatorID = StringUtil.StrToLong(mapResults[pre + "CREATEID" + sIndex], 0);
                            obj.CreateTime = StringUtil.UTCStringFullToDate(mapResults[pre + "CREATETIME" + sIndex]);
                            string parentFolPath = "";
                            // An empty ObjPath leaves parentFolPath empty, so ParentID becomes the
                            // hash of the empty string.
                            if (!string.IsNullOrEmpty(obj.ObjPath)) parentFolPath = FileSystemUtil.GetParnetFolderPath(obj.ObjPath);
                            obj.ParentID = parentFolPath.GetHashCode();
                            obj.RefTime = DateTime.Now;  
                            // Uid falls back to 0 when no customer has been loaded into
                            // WellaNoSystem.Instance.
                            obj.Uid = WellaNoSystem.Instance.Customer!=null? WellaNoSystem.Instance.Customer.CustomerID:0;

                        }
                        catch (Exception ex)
                        {
                            // Errors are only traced, and the partly filled entry is still added
                            // by the finally block.
                            LogUtil.Trace(ex);
                        }
                        finally
                        {
                            lstFileFolder.Add(obj);
                        }
                    }
                }

            }
            var timeSpan = DateTime.Now.Subtract(_startTime);
            // Parsing that takes longer than 1 second is logged together with the reported record
            // count.
            if (timeSpan.TotalSeconds > 1) LogUtil.LogPerf($"API GetFolderFileList-GetValueFromServer-Records: {iNumOfResult}; cost={timeSpan.TotalMilliseconds}ms");
            fres.ObjValue = lstFileFolder;
        }
    }

    /// <summary>
    /// Peeks at the first two bytes of the response stream, then replays them ahead of the
    /// remaining data. This way either a GZipStream or the caller reads the complete byte sequence.
    /// It supports forward reading only.
    /// </summary>
    class StreamBridge : Stream
    {
        Stream definedStream;
        Stream origiStream;
        /// <summary>
        /// Holds the peeked bytes until the first Read, after which it is set to null so they are
        /// replayed exactly once.
        /// </summary>
        byte[] header = new byte[2];
       
        public StreamBridge(Stream _origiStream)
        {
            this.origiStream = _origiStream;
        }

        public Stream GetStream()
        {
            // 0x1f 0x8b is the GZip magic number. The GZipStream reads from this bridge with
            // leaveOpen set to true.
            if (origiStream.Read(header, 0, header.Length) == 2 && header[0] == 0x1f && header[1] == 0x8b)
            {
                definedStream = new GZipStream(this, CompressionMode.Decompress,true);
                return definedStream;
            }
            return this;
        }

        /// <summary>
        /// On the first call, the two peeked bytes are copied to buffer[offset] and
        /// buffer[offset+1], then up to count-2 more bytes are read, and 2 is added to the result.
        /// For example, a first call with count 4096 that gets 1000 bytes from the source returns
        /// 1002. Later calls pass straight through. The first call needs count of at least 2.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int begin = 0;
            if (header != null)
            {
                Array.Copy(header, 0, buffer, offset, header.Length); 
                begin = 2;
                header = null;
            }

            return origiStream.Read(buffer, offset + begin, count - begin) + begin;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        /// <summary>
        /// Length, Position, Seek, SetLength, Flush and Write all throw NotSupportedException,
        /// because the bridge is read-only and non-seekable.
        /// </summary>
        public override long Length => throw new NotSupportedException();

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
