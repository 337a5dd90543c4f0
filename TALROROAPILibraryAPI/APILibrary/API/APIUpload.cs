using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// Uploads files into the cloud folder parentpath, one POST each (the file's bytes from its
    /// Offset as the body), one after another; funcProgress hears of every block sent. The result
    /// is the number of bytes sent. SetUploadAPIURL sends to another page (a drop box) instead.
    /// </summary>
    public class APIUpload : APIBase<long>
    {
        private const int BlockSize = 64 * 1024;

        private readonly string _parentPath;
        private readonly List<UploadFileInfo> _files;
        private readonly Action<ProgressInfo> _funcProgress;
        private readonly bool _isOverwrite;
        private string _uploadUrl;
        private int _index;
        private long _doneSize;

        public APIUpload(string parentpath, List<UploadFileInfo> files, Action<ProgressInfo> funcProgress, bool isOverwrite)
        {
            _parentPath = parentpath;
            _files = files ?? new List<UploadFileInfo>();
            _funcProgress = funcProgress;
            _isOverwrite = isOverwrite;
        }

        /// <summary>A full URL (with its session and target) to upload to, in place of the upload page.</summary>
        public void SetUploadAPIURL(string url)
        {
            _uploadUrl = url;
        }

        public override void SendRequestToServer()
        {
            _index = 0;
            _doneSize = 0;
            SendFile();
        }

        private void SendFile()
        {
            UploadFileInfo file = _files[_index];
            string url = string.IsNullOrEmpty(_uploadUrl)
                ? GetBaseUrlWithSessionID(APIURLsPool.API_Upload) + "&parentPath=" + UriUtil.EscapeDataString(_parentPath)
                    + "&offset=" + file.Offset + "&overwrite=" + _isOverwrite.ToString().ToLower()
                : _uploadUrl;
            url += "&fileName=" + UriUtil.EscapeDataString(file.FileName) + "&fileSize=" + file.Filesize
                + "&createTime=" + UriUtil.EscapeDataString(StringUtil.DateToUTCStringFull(file.CreateTime))
                + "&modifyTime=" + UriUtil.EscapeDataString(StringUtil.DateToUTCStringFull(file.ModifyTime));
            if (file.FileStreamReader.CanSeek)
            {
                file.FileStreamReader.Seek(file.Offset, SeekOrigin.Begin);
            }
            HttpContent content = new ProgressContent(file, _funcProgress, ReqCancellation);
            content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
            BeginSendRequest(url, content);
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            string status;
            if (fRet.Result && mapResults.TryGetValue("RETURN_STATUS", out status) && status == "0")
            {
                UploadFileInfo file = _files[_index];
                _doneSize += file.Filesize - file.Offset;
                if (++_index < _files.Count)
                {
                    SendFile();
                    return;
                }
            }
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<long> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = _doneSize;
        }

        /// <summary>The body of one upload: the file's stream from where it stands, read in blocks with a progress report after each.</summary>
        private class ProgressContent : HttpContent
        {
            private readonly UploadFileInfo _file;
            private readonly Action<ProgressInfo> _progress;
            private readonly CancellationToken _token;

            public ProgressContent(UploadFileInfo file, Action<ProgressInfo> progress, CancellationToken token)
            {
                _file = file;
                _progress = progress;
                _token = token;
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                SerializeToStream(stream, context, _token);
                return Task.CompletedTask;
            }

            protected override void SerializeToStream(Stream stream, TransportContext context, CancellationToken cancellationToken)
            {
                byte[] buffer = new byte[BlockSize];
                long total = _file.Filesize - _file.Offset;
                long done = 0;
                int read;
                while ((read = _file.FileStreamReader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _token.ThrowIfCancellationRequested();
                    stream.Write(buffer, 0, read);
                    done += read;
                    _progress?.Invoke(new ProgressInfo
                    {
                        FileName = _file.FileName,
                        DoneThisTime = read,
                        DoneSize = done,
                        TotalSize = total,
                        Precent = total <= 0 ? 1 : (double)done / total,
                    });
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _file.Filesize - _file.Offset;
                return length >= 0;
            }
        }
    }
}
