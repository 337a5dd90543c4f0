/*
 * Sends one file or folder entry of a transfer task to a peer as messages passed through the
 * inherited send helpers. BeginSenderTask announces the item with a BEGIN JSON message. MsgArrived
 * reacts to the peer's GET and ERROR replies: it stops any current read, then restarts from the
 * requested position, reports completion, retries or reports an issue. StartFileSender opens a
 * VariableBlockReader and either runs a background loop that frames and posts each block, or, on
 * the viewer side in HTTP mode, only sends a GET-HTTP position message. A process-wide semaphore
 * lets only one block be read and posted at a time across all senders.
 */
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.filefolder;
using BusinessLogic.WebRTC.Transfer.util;
using TALRORO.Common.Util;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace BusinessLogic.WebRTC.Transfer
{
    /// <summary>
    /// _pointType, _pointBelongType, _runningID, _transTaskID and _fileName are inherited from
    /// PointBase. BeginSenderTask must run before MsgArrived, which reads _transTask without a null
    /// check.
    /// </summary>
    public class Sender : ControlBase.PointBase, IAsyncDisposable
    {
        /// <summary>
        /// Used only to tag log lines.
        /// </summary>
        private String SenderID;

        /// <summary>
        /// Set by BeginSenderTask. It is kept for restarts on a REDO error and supplies ToSavePath
        /// and TransAction to status updates.
        /// </summary>
        private TransferTask _transTask;

        /// <summary>
        /// Created anew by each StartFileSender, then cancelled, disposed and set to null by
        /// StopFileSender, so null means no read is active.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _worker;            // 读取任务
        /// <summary>
        /// Opened at the requested start position by StartFileSender, shared by the background loop
        /// and RunReadBlock2, and disposed by StopFileSender.
        /// </summary>
        private VariableBlockReader reader;

        /// <summary>
        /// Static, so it is shared by every Sender: across all instances at most one block is read,
        /// framed and posted at a time.
        /// </summary>
        private static readonly SemaphoreSlim _sendSemaphore = new(1, 1);

        /// <summary>
        /// Copied from the task in BeginSenderTask; it is 0 for a folder and is passed to each new
        /// VariableBlockReader.
        /// </summary>
        private long fileLength = 0;

        /// <summary>
        /// Stores the device ID for logs and fixes the point type as SENDER; no file work starts
        /// until BeginSenderTask.
        /// </summary>
        public Sender(string LDeviceID, PointBelongType belongType,byte runningID) {
            SenderID = LDeviceID;
            _pointType = PointType.SENDER;
            _pointBelongType = belongType;
            _runningID = runningID;
        }

        public void SetSendMsgCallBack(TransferControl.SendMsgCallBack callBack)
        {
            _sendMsgCallBack = callBack;
        }

        // 可选属性，提示是否正在发送
        public bool IsRunning => _worker is { IsCompleted: false };

        /// <summary>
        /// Records the task and rewrites FileName from the file's name, decoded on Windows and
        /// encoded elsewhere. It sets FileLength, which is 0 for a folder, and sends BEGIN; reading
        /// starts only when MsgArrived receives a GET.
        /// </summary>
        public void BeginSenderTask(TransferTask fileTask)
        {
            _transTask = fileTask;
            _transTaskID = this._transTask.TransTaskID;
            FileInfo fileinfo = new FileInfo(fileTask.GetFilePath());

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                fileTask.FileName = FileNameEncoder.Decode(fileinfo.Name!);
            }
            else
            {
                fileTask.FileName = FileNameEncoder.Encode(fileinfo.Name!);
            }

            // _fileName keeps the raw name for logs, while fileTask.FileName carries the converted
            // name to the peer.
            _fileName = fileinfo.Name;
            //if get dir , reset file length = 0
            fileTask.FileLength = fileTask.IsFile ? fileinfo.Length : 0;
            this.fileLength = fileTask.FileLength;

            // des and fn pass through EncodeMessage, and filemodifytime is the file's UTC last
            // write time.
            var jsonData = JsonSerializer.Serialize(new
            {
                cmd = TransCMD.TYPE_TRANS, // 类型标识
                step = TransCMD.BEGIN,
                des = fileTask.GetToSavePath().EncodeMessage(),
                rID = fileTask.TransTaskID,
                fn = fileTask.FileName.EncodeMessage(),
                fl = fileTask.FileLength,
                f_id = fileTask.FileID,
                fromuid = fileTask.beLongID,
                IsFile = fileTask.IsFile,
                _runningID = fileTask.RunningID,
                filemodifytime = fileinfo.LastWriteTimeUtc
            });

            TransUtils.LogInfo($"BEGIN Sender trans :: {_fileName}--{fileTask.TransTaskID}--{_runningID}");
            // 发送
            this.SendMsgBack(jsonData, TransCMD.BEGIN);
        }

        /// <summary>
        /// Handles a JSON reply from the peer. GetProperty throws if cmd is missing, or any field a
        /// branch reads, and nothing here catches it. Any other cmd value is ignored.
        /// </summary>
        public void MsgArrived(string data)
        {
            using var doc = JsonDocument.Parse(data);
            var root = doc.RootElement;
            if (root.GetProperty("cmd").GetString() == TransCMD.GET)
            {
                long pos = root.GetProperty("pos").GetInt64();
                int tID = root.GetProperty("taskID").GetInt32();
                // Any running read is stopped first, so a GET restarts from pos instead of adding
                // a second reader; StopFileSender also sends GET-HTTP with -1.
                StopFileSender();
                // A pos of -1 marks the end of the task: a Finish update is sent, then another
                // GET-HTTP -1.
                if (pos == -1)
                { //task finish
                    SendUpdateCMDJsonAs(TaskUpdateType.Finish.ToString(), TransCMD.Step.REQUEST.ToString(),
                        -1, 0, "", "", -1, _transTask.ToSavePath,_transTask.TransAction);
                    this.SendMsgBack(_runningID + "-:-" + (-1), TransCMD.GET_HTTP);
                }
                else
                {
                    // Otherwise reading restarts at pos; for example, 1048576 resumes after the
                    // first mebibyte.
                    TransUtils.LogInfo($"BEGIN trans -{_fileName}--{tID}--{_runningID}:: Start File Sender from {pos}");
                    this.StartFileSender(pos);
                }
            }
            else if (root.GetProperty("cmd").GetString() == "ERROR")
            {
                int cause = root.GetProperty("cause").GetInt32();
                TransUtils.LogError($"Sender trans -{_fileName}:: meet error {cause}");
                StopFileSender();
                // TaskError_REDO restarts from the announcement: BeginSenderTask re-reads the file
                // info and resends BEGIN, and no Issue update is sent.
                if (cause == TransResource.TaskError_REDO) {
                    BeginSenderTask(this._transTask);
                    return;
                }
                string? messages = "";
                // Only cause 0 carries a free-text reason in des. A missing or undecodable des is
                // logged and leaves the message empty.
                if (cause == 0) { //other reason
                    try
                    {
                        messages = root.GetProperty("des").GetString()!.DecodeMessage();
                    }
                    catch (Exception ex) { LogUtil.LogError(ex); }
                }
                // Every cause other than REDO, including 0, is reported as an Issue update
                // carrying the cause code.
                SendUpdateCMDJsonAs(TaskUpdateType.Issue.ToString(), TransCMD.Step.REQUEST.ToString(), cause, 0, messages, "", -1, _transTask.ToSavePath,_transTask.TransAction);
                this.SendMsgBack(_runningID + "-:-" + (-1), TransCMD.GET_HTTP);
            }
        }

        /// <summary>
        /// Starts reading the task's file at startPos or reports why it cannot. Errors become cause
        /// codes sent with SendErrorBack rather than being thrown.
        /// </summary>
        private void StartFileSender(long startPos)
        {
            // A missing path is reported with a BEGIN message whose fl is -1 and whose other
            // fields are empty, and no reader is created.
            if (_transTask != null && !File.Exists(_transTask.GetFilePath())) {
                var jsonData = JsonSerializer.Serialize(new {
                    cmd = TransCMD.TYPE_TRANS, // 类型标识
                    step = TransCMD.BEGIN,
                    tofilepath = "",
                    des = "",
                    rID = 0,
                    fn = "",
                    fl = -1,
                    f_id = "",
                    IsFile = _transTask.IsFile
                });

                this.SendMsgBack(jsonData, TransCMD.BEGIN);
                return;
            }

            try
            {
                _cts = new CancellationTokenSource();

                // If the reader constructor throws, the exception lands in the catch below.
                reader = new VariableBlockReader(_transTask.GetFilePath(),_transTask.TransTaskID,
                    startPos, fileLength,_pointBelongType);
                TransUtils.LogInfo($"BEGIN Sender trans -{_fileName}:: new  BlockReader ---type={_pointBelongType} (0=controlled)");

                // On the controlled side, or on any side when HTTP mode is off, blocks are pushed
                // from a background task. With UseHttpMode true, the viewer side instead sends its
                // running ID and start position as GET-HTTP, for example "3-:-4096".
                if (_pointBelongType == PointBelongType.CONTROLED || !TransCMD.UseHttpMode) //send block
                {
                    var token = _cts?.Token ?? CancellationToken.None;
                    if (token != CancellationToken.None)
                        _worker = Task.Run(() => RunReadBlockAsync(startPos, token), token);
                }
                if (_pointBelongType == PointBelongType.VIEWER && TransCMD.UseHttpMode) {
                    this.SendMsgBack(_runningID + "-:-" + startPos, TransCMD.GET_HTTP);
                }

            }
            catch (Exception ex)
            {
                LogUtil.LogError($"[Sender-{SenderID}-{_fileName}] -- {ex} -- StartFileSender :: " + startPos);
                // Checks go from specific to general. FileNotFoundException derives from
                // IOException, and ArgumentOutOfRangeException from ArgumentException, so
                // reordering would turn them into codes 5 and 7.
                if (ex is FileNotFoundException)
                {
                    // A missing file is reported like the missing-path case above, with fl set to
                    // -1.
                    TransUtils.LogError(TransResource.TaskError1);
                    var jsonData = JsonSerializer.Serialize(new
                    {
                        cmd = TransCMD.TYPE_TRANS, // 类型标识
                        step = TransCMD.BEGIN,
                        tofilepath = "",
                        des = "",
                        rID = 0,
                        fn = "",
                        fl = -1,
                        f_id = "",
                        IsFile = _transTask.IsFile
                    });

                    this.SendMsgBack(jsonData, TransCMD.BEGIN);
                }
                else if (ex is UnauthorizedAccessException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] UnauthorizedAccessException");
                    // Codes sent back: 2 for access denied, 5 for IO, 6 for out of range, 7 for a
                    // bad argument, and otherwise 0 with the exception message.
                    SendErrorBack(2);
                }
                else if (ex is IOException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] IO error");
                    SendErrorBack(5);
                }
                else if (ex is ArgumentOutOfRangeException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] parameter is out of range:: " + startPos);
                    SendErrorBack(6);
                }
                else if (ex is ArgumentException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] wrong parms");
                    SendErrorBack(7);
                }
                else
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] " + ex.Message);
                    SendErrorBack(0, ex.Message);
                }
            }
        }


        // work/send blocks
        public async Task<byte[]?> RunReadBlock2()
        {

            // Pull-style alternative to the background loop: returns the next framed block, or
            // null when no reader is open, at end of file or after an error.
            try
            {

                if (reader == null || _cts == null) return null;
                var block = await reader.ReadNextBlockAsync(_cts.Token).ConfigureAwait(false);
                if (block == null) return null;

                var buf = block.bytes;
                // An extra leading int precedes the usual HeaderLength bytes and holds payload
                // plus header length; for a 1000-byte block it is 1020.
                byte[] header = new byte[sizeof(int) + TransCMD.HeaderLength];
                using (var ms = new MemoryStream(header))
                using (var bw = new BinaryWriter(ms, System.Text.Encoding.UTF8, leaveOpen: true))
                {
                    bw.Write(block.BytesGot + TransCMD.HeaderLength);
                    bw.Write((byte)TransCMD.CmdVersion);
                    bw.Write(block.Checksum);
                    bw.Write(block.Pos);
                    bw.Write(block.BytesGot);
                    bw.Write(block.TansTaskID);
                    bw.Write(_runningID);
                }

                // The array is sized for a full _blockSize payload, so for a short final block the
                // length prefix is smaller than the array and the trailing bytes stay zero.
                byte[] full = new byte[header.Length + VariableBlockReader._blockSize];
                Buffer.BlockCopy(header, 0, full, 0, header.Length);
                Buffer.BlockCopy(buf, 0, full, header.Length, buf.Length);
                TransUtils.LogTest($"[Sender-{SenderID}-{_fileName}]:: block.Pos={block.Pos}, block.BytesGot={block.BytesGot}");
                return full;
            }
            catch (Exception ex)
            {
                TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] : {ex.Message} -- RunReadBlock2");

                // Cancellation, disposal and NotSupportedException are only logged. IO, range and
                // other errors are also sent back as cause codes 5, 6 and 0.
                if (ex is OperationCanceledException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] operation canceled");
                }
                else if (ex is IOException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] IO error");
                    SendErrorBack(5);
                }
                else if (ex is ObjectDisposedException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] Object Disposed");
                }
                else if (ex is ArgumentOutOfRangeException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] parameter is out of range");
                    SendErrorBack(6);
                }
                else if (ex is NotSupportedException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] not support operation");
                }
                else
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] " + ex.Message);
                    SendErrorBack(0, ex.Message);
                }
                return null;
            }

        }


        /// <summary>
        /// Each pass takes the shared semaphore, waits for send capacity, reads one block and posts
        /// it with a binary header. The loop runs until cancellation, end of file or an error.
        /// </summary>
        private async Task RunReadBlockAsync(long startPos, CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // The wait is outside the inner try, so a cancelled wait never releases a
                    // permit it did not take.
                    await _sendSemaphore.WaitAsync(ct).ConfigureAwait(false);

                    try
                    {
                        // While TransferControl._sendAbleAmount is 0 or less, a buffer-check
                        // message is sent every 50 ms. The semaphore is held meanwhile, so other
                        // senders wait too.
                        while (TransferControl._sendAbleAmount <= 0 && !ct.IsCancellationRequested)
                        {
                            SendMsgBack("", TransCMD.BUFFEREDCHECK);
                            await Task.Delay(50, ct).ConfigureAwait(false);
                        }

                        // Returning here still runs finally, so the permit is released at end of
                        // file or after StopFileSender clears reader.
                        if (reader == null) return;
                        var block = await reader.ReadNextBlockAsync(ct).ConfigureAwait(false);
                        if (block == null) return; // EOF
                        var buf = block.bytes;

                        // Header fields in write order: version byte, checksum, position, bytes
                        // read, task ID, running ID. The fixed MemoryStream cannot grow, so writes
                        // past HeaderLength throw NotSupportedException, which the outer handler
                        // only logs.
                        byte[] header = new byte[TransCMD.HeaderLength];
                        using (var ms = new MemoryStream(header))
                        using (var bw = new BinaryWriter(ms, System.Text.Encoding.UTF8, leaveOpen: true))
                        {
                            bw.Write((byte)TransCMD.CmdVersion);
                            bw.Write(block.Checksum);
                            bw.Write(block.Pos);
                            bw.Write(block.BytesGot);
                            bw.Write(block.TansTaskID);
                            bw.Write(_runningID);
                        }

                        // Unlike RunReadBlock2, the array is exactly header plus payload, with no
                        // length prefix.
                        byte[] full = new byte[TransCMD.HeaderLength + buf.Length];
                        Buffer.BlockCopy(header, 0, full, 0, TransCMD.HeaderLength);
                        Buffer.BlockCopy(buf, 0, full, TransCMD.HeaderLength, buf.Length);
                        TransUtils.LogTest($"[Sender-{SenderID}-{_fileName}-:-{_transTask.TransTaskID}-:-{_runningID}]:: block.Pos={block.Pos}, block.BytesGot={block.BytesGot}");
                        this.SendMsgBack("", TransCMD.POST, full);
                    }
                    catch(Exception err) {
                        // Rethrown so the outer handler maps it to a cause code; the original
                        // type is kept, so cancellation and IO errors reach their own branches.
                        TransUtils.LogTest($"[Sender-{SenderID}-{_fileName}] {err.GetType().Name}");
                        throw;
                    }

                    finally
                    {
                        _sendSemaphore.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] : {ex.Message} -- RunReadBlockAsync : " + startPos);
                // Same mapping as RunReadBlock2. A cancelled or disposed reader after
                // StopFileSender ends the loop without sending an error.
                if (ex is OperationCanceledException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] operation canceled");
                }
                else if (ex is IOException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] IO error");
                    SendErrorBack(5);
                }
                else if (ex is ObjectDisposedException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] Object Disposed");
                }
                else if (ex is ArgumentOutOfRangeException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] parameter is out of range");
                    SendErrorBack(6);
                }
                else if (ex is NotSupportedException)
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] not support operation");
                }
                else
                {
                    TransUtils.LogError($"[Sender-{SenderID}-{_fileName}] " + ex.Message);
                    SendErrorBack(0, ex.Message);
                }
            }
        }



        /// <summary>
        /// Sends GET-HTTP -1, cancels and disposes the token source, and disposes the reader; a
        /// running loop then ends through cancellation or the disposed reader. A second call
        /// repeats only the message, since the other steps are null-guarded.
        /// </summary>
        public void StopFileSender()
        {
            this.SendMsgBack(_runningID + "-:-" + (-1), TransCMD.GET_HTTP);
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }

        // 推荐用异步释放，方便 await
        public async ValueTask DisposeAsync()
        {
            // Sends a TASK message with action CONNITUE before stopping. The worker is then
            // awaited, so disposal finishes only after the loop has exited.
            await SendGETCMDAsync(TransCMD.TASK, TransCMD.Action.CONNITUE,-1,0,"");
            this.StopFileSender();
            if (_worker != null)
                await _worker.ConfigureAwait(false);
            // Normally already null, because StopFileSender disposed it.
            if (reader != null)
            {
                await reader.DisposeAsync().ConfigureAwait(false);
                reader = null;
            }
        }
    }
}
