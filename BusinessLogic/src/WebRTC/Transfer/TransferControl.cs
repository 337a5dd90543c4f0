using Avalonia.Threading;
using BusinessLogic.WebRTC.Transfer.ControlBase;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.filefolder;
using BusinessLogic.WebRTC.Transfer.http;
using BusinessLogic.WebRTC.Transfer.util;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using TALRORO.Common.Util;
using TaskStatus = BusinessLogic.WebRTC.Transfer.data.TaskStatus;

namespace BusinessLogic.WebRTC.Transfer
{
    /// <summary>
    /// The transfer's link to the data channel of one session, on each end. Its events and the task
    /// list's changes come on the UI thread. The viewer end keeps the
    /// task list (TransferTaskManager) and its scheduler, starts a Sender for an upload and a Receiver
    /// for a download; the controlled end answers file commands, listings and download requests and
    /// creates its points when the viewer's messages ask for them. Points are found by their running
    /// ID, which every message and block header carries. The Sender's BEGIN and the points' ERROR are
    /// put into the keys the other end's point reads.
    /// </summary>
    public class TransferControl : TransferControlBase, PointCallBack, IDisposable
    {
        /// <summary>Sends one message of a point: JSON content and its cmd, or a binary block in bytes.</summary>
        public delegate void SendMsgCallBack(string content, string cmd, byte[] bytes = null, PointType pointType = PointType.SENDER, PointBelongType pointBelongType = PointBelongType.Local);

        /// <summary>Bytes the data channel still takes before its buffer is full; senders wait while it is 0 or less.</summary>
        public static long _sendAbleAmount = MaxBufferedAmount;
        private const long MaxBufferedAmount = 4 * 1024 * 1024;
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Action<string> _sendText;
        private readonly Action<byte[]> _sendData;
        private readonly Func<ulong> _bufferedAmount;
        private readonly ConcurrentDictionary<byte, Sender> _senders = new ConcurrentDictionary<byte, Sender>();
        private readonly ConcurrentDictionary<byte, Receiver> _receivers = new ConcurrentDictionary<byte, Receiver>();
        private readonly ConcurrentDictionary<byte, CancellationTokenSource> _httpPulls = new ConcurrentDictionary<byte, CancellationTokenSource>();
        private readonly TimeWindowSpeedCalculator _receivedSpeed = new TimeWindowSpeedCalculator();

        /// <summary>The viewer's task list and scheduler; null on the controlled end.</summary>
        public TransferTaskManager taskManager;
        private TransferTaskScheduler _scheduler;

        public event Action<DirectoryItem> GotFilesListBack;
        public event Action<TransAction, DirectoryItem, List<string>, string, bool, string> GotFileCMDResult;
        public event Action<TransModuleState> ModuleStateChanged;
        public event Action<bool> ShowFechingProgress;
        public event Action<TransferTask> TransferTaskFinishRefresh;

        /// <param name="sendText">sends a text message over the session's data channel</param>
        /// <param name="sendData">sends a binary block over the data channel</param>
        /// <param name="bufferedAmount">bytes queued in the data channel, for the send credit; null for none</param>
        public TransferControl(string localDeviceID, string remoteDeviceID, PointBelongType belongType,
            Action<string> sendText, Action<byte[]> sendData, Func<ulong> bufferedAmount = null)
        {
            LocalDeviceID = localDeviceID;
            RemoteDeviceID = remoteDeviceID;
            _pointBelongType = belongType;
            _sendText = sendText;
            _sendData = sendData;
            _bufferedAmount = bufferedAmount;
            _sendMsgCall = (c, cmd, b, pt, pb) => SendMsg(c, cmd, b, pt, pb, 0);
            if (belongType == PointBelongType.VIEWER)
            {
                taskManager = new TransferTaskManager(localDeviceID, remoteDeviceID);
                _scheduler = new TransferTaskScheduler(new SemaphoreSlim(1, 1));
                _scheduler.TaskOneStart += StartTask;
                _scheduler.TaskCheckEnd += () => { };
                if (TransCMD.UseHttpMode)
                {
                    TransCmdServerManager.StartTransCMDServer();
                    // Blocks a viewer's page receives on its data channel come in through http/POST.
                    POST.NewBinData_eventHandlers[remoteDeviceID] = (s, bin) => DataArrived(bin);
                }
            }
        }

        private static readonly object _listLock = new object();

        /// <summary>
        /// Runs a change of the task list on the UI thread when there is one (the list is bound to the
        /// window), else one change at a time.
        /// </summary>
        private static void OnList(Action action)
        {
            if (Avalonia.Application.Current == null)
                lock (_listLock) action();
            else if (Dispatcher.UIThread.CheckAccess())
                action();
            else
                Dispatcher.UIThread.Post(action);
        }

        #region ---- calls of the browse window (viewer) ----

        /// <summary>Asks the peer whether file transfer is allowed; the answer raises ModuleStateChanged.</summary>
        public void CheckTRANSCHANNELState()
        {
            _sendText(JsonSerializer.Serialize(new Dictionary<string, object> {
                { "type", TransCMD.TYPE_TRANS }, { "cmd", TransCMD.TRANSCHANNEL }, { "step", TransCMD.Step.REQUEST.ToString() } }));
        }

        /// <summary>A file command on the remote side: list, rename, delete or create a folder; paths and names are Base64.</summary>
        public void SendFILECmdMSG(TransAction action, string base64TargetFolder, List<string> base64NameList, string base64NewName)
        {
            SendFileCMDJsonAs(FileActionOf(action), TransCMD.Step.REQUEST.ToString(), PointType.SENDER, base64TargetFolder,
                base64NameList ?? new List<string>(), base64NewName ?? "", null, false, "");
        }

        private static string FileActionOf(TransAction action) => action switch
        {
            TransAction.LIST => TransCMD.Action.LIST_ALL,
            TransAction.RENAME => TransCMD.Action.RENAME,
            TransAction.DELETE => TransCMD.Action.DELETE,
            _ => TransCMD.Action.CREATE_FOLDER
        };

        private static TransAction TransActionOf(string fileAction) =>
            fileAction == TransCMD.Action.RENAME ? TransAction.RENAME :
            fileAction == TransCMD.Action.DELETE ? TransAction.DELETE :
            fileAction == TransCMD.Action.CREATE_FOLDER ? TransAction.CREATEDIR : TransAction.LIST;

        /// <summary>
        /// Queues an upload (from = local file or folder, to = remote folder) or a download (from = local
        /// folder, to = remote file or folder; the window passes the local folder first). An empty path
        /// with a file list queues each file of the list. A folder is queued as its files and empty
        /// folders; a remote folder is listed by the peer first.
        /// </summary>
        public void DownUploadFileOrFolder(string localPath, string remotePath, string name, TransAction action, bool isFile,
            string size, long fileLength, List<DirectoryItem> files, string remoteAuthCode, string localAuthCode)
        {
            bool upload = action == TransAction.Upload;
            if (files != null)
            {
                var tasks = files.Select(f => upload
                    ? NewTask(f.FullPath, f.Name, remotePath, TransAction.Upload, true, f.Size, f.FileLength)
                    : NewTask(f.FullPath, f.Name, localPath, TransAction.Download, true, f.Size, f.FileLength)).ToList();
                QueueTasks(tasks);
                return;
            }
            if (isFile)
            {
                QueueTasks(new List<TransferTask> { upload
                    ? NewTask(localPath, name, remotePath, TransAction.Upload, true, size, fileLength)
                    : NewTask(remotePath, name, localPath, TransAction.Download, true, size, fileLength) });
                return;
            }
            if (upload)
            {
                var all = DirectoryHelper.QueryFolderStructureAsync(localPath).Result;
                QueueTasks(FolderTasks(all, localPath, remotePath, TransAction.Upload));
            }
            else
            {
                ShowFechingProgress?.Invoke(true);
                SendTaskCMDJsonAs(TransCMD.Action.LIST_ALL, TransCMD.Step.REQUEST.ToString(), PointType.RECEIVER,
                    TransUtils.GetBase64String(remotePath), TransUtils.GetBase64String(localPath), null, 0, 0, null);
            }
        }

        /// <summary>
        /// Pause (Issue; with an error code the task shows Error instead), resume (Progress), remove
        /// (Finish) or retire as done (OneProcessingFinished) the given tasks.
        /// </summary>
        public void UpdateTaskState(short[] transTaskIDs, TaskUpdateType updateType, int errorCode, string msg)
        {
            OnList(() =>
            {
                foreach (var id in transTaskIDs)
                {
                    var task = taskManager.GetTransTaskByID(id);
                    if (task == null) continue;
                    if (updateType == TaskUpdateType.Progress)
                    {
                        taskManager.SaveOneTask(task, true);
                        _scheduler.AddWaitingTask(task, true);
                        continue;
                    }
                    StopTask(task, true);
                    if (updateType == TaskUpdateType.Issue)
                    {
                        task.ErrorCode = errorCode;
                        task.ErrorMsg = errorCode >= 0 ? (string.IsNullOrEmpty(msg) ? TransResource.GetErrorMsgByCode(errorCode) : msg) : "";
                        task.TransStatus = errorCode >= 0 ? TaskStatus.Error.ToString() : TaskStatus.Paused.ToString();
                        task.Speed = "";
                        task.LeftTime = "";
                        taskManager.SaveTaskListToXml();
                    }
                    else
                    {
                        taskManager.RemoveOneTask(id, false, true, updateType);
                    }
                }
                _ = _scheduler.TryScheduleTasks();
            });
        }

        #endregion

        #region ---- tasks (viewer) ----

        private TransferTask NewTask(string filePath, string name, string toSavePath, TransAction action, bool isFile, string size, long length)
        {
            string sendID = action == TransAction.Upload ? LocalDeviceID : RemoteDeviceID;
            string receiverID = action == TransAction.Upload ? RemoteDeviceID : LocalDeviceID;
            string fileID = TransCMD.UseMD5Check && isFile && action == TransAction.Upload ? TransUtils.GetFileMd5(filePath) : "";
            return new TransferTask(filePath, name, 0, toSavePath, sendID, receiverID, fileID, action, isFile,
                size ?? TransUtils.ToReadableSize(length), length, LocalDeviceID);
        }

        /// <summary>
        /// One task a file and an empty folder of a folder listing. An item keeps its place under the
        /// folder: its target is the target folder plus the item's parent relative to the folder's parent.
        /// </summary>
        private List<TransferTask> FolderTasks(OneFolderAllItems all, string folder, string target, TransAction action)
        {
            string baseParent = TransUtils.GetParentDirectory(folder.TrimEnd('/', '\\'));
            var tasks = new List<TransferTask>();
            foreach (var item in all.EmptyFolders.Concat(all.Files))
            {
                string rel = TransUtils.GetParentDirectory(item.Path).Substring(baseParent.Length).Trim('/', '\\');
                string to = rel.Length == 0 ? target
                    : action == TransAction.Upload ? TransUtils.CombinePaths(target.TrimEnd('/', '\\'), rel)
                    : Path.Combine(target, rel.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
                tasks.Add(NewTask(item.Path, item.Name, to, action, item.IsFile, item.SizeStr, item.Length));
            }
            return tasks;
        }

        private void QueueTasks(List<TransferTask> tasks)
        {
            OnList(() =>
            {
                foreach (var task in tasks)
                    taskManager.SaveOneTask(task, false);
                taskManager.SaveTaskListToXml();
                // A task already in the list (same paths and way) is queued as the listed object.
                foreach (var task in tasks)
                    _scheduler.AddWaitingTask(taskManager.GetTransTaskByID(task.TransTaskID) ?? task, true);
                _ = _scheduler.TryScheduleTasks();
            });
        }

        /// <summary>Scheduler's start of one task: a Sender for an upload; a Receiver and an EXCUTE request for a download.</summary>
        private void StartTask(TransferTask task)
        {
            byte rid = task.RunningID;
            OnList(() =>
            {
                // Stopped between its pick and its start: it stays as the user left it.
                if (task.TransStatus == TaskStatus.Paused.ToString() || task.TransStatus == TaskStatus.Error.ToString())
                {
                    _scheduler.RemoveRunningTask(task.TransTaskID);
                    return;
                }
                task.TransStatus = TaskStatus.Started.ToString();
                try
                {
                    if (task.TransAction == TransAction.Upload.ToString())
                    {
                        var sender = NewSender(rid);
                        sender.BeginSenderTask(task);
                    }
                    else
                    {
                        NewReceiver(rid);
                        SendTaskCMDJsonAs(TransCMD.Action.EXCUTE, TransCMD.Step.REQUEST.ToString(), PointType.RECEIVER, "", "", null,
                            task.TransTaskID, rid, task);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex);
                    TaskEnded(rid, TaskUpdateType.Issue, ex is FileNotFoundException ? 1 : 0, ex.Message);
                }
            });
        }

        /// <summary>A task's end as an UPDATE reports it: the task leaves the list (Finish) or shows its error (Issue).</summary>
        private void TaskEnded(byte rid, TaskUpdateType act, int errorCode, string msg)
        {
            OnList(() =>
            {
                var task = taskManager._taskList.FirstOrDefault(t => t != null && t.RunningID == rid &&
                    t.TransStatus != TaskStatus.Paused.ToString() && t.TransStatus != TaskStatus.Error.ToString());
                if (task == null) return;
                StopTask(task, true);
                if (act == TaskUpdateType.Finish)
                {
                    task.Progress = 100;
                    taskManager.RemoveOneTask(task.TransTaskID, false, true, TaskUpdateType.OneProcessingFinished);
                    TransferTaskFinishRefresh?.Invoke(task);
                }
                else
                {
                    task.ErrorCode = errorCode;
                    task.ErrorMsg = string.IsNullOrEmpty(msg) ? TransResource.GetErrorMsgByCode(errorCode) : msg;
                    task.TransStatus = TaskStatus.Error.ToString();
                    task.Speed = "";
                    task.LeftTime = "";
                    taskManager.SaveTaskListToXml();
                }
                _ = _scheduler.TryScheduleTasks();
            });
        }

        /// <summary>Stops a running task's points here and, when asked, at the peer (TASK Pause).</summary>
        private void StopTask(TransferTask task, bool tellPeer)
        {
            _scheduler.RemoveWaitingTask(task.TransTaskID);
            _scheduler.RemoveRunningTask(task.TransTaskID);
            if (tellPeer && (_senders.ContainsKey(task.RunningID) || _receivers.ContainsKey(task.RunningID)))
                SendTaskCMDJsonAs(TransCMD.Action.PAUSE, TransCMD.Step.REQUEST.ToString(), PointType.SENDER, "", "", null,
                    task.TransTaskID, task.RunningID, null);
            DropPoints(task.RunningID);
        }

        private void ApplyUpdate(JsonElement root)
        {
            byte rid = root.GetProperty("runningID").GetByte();
            string act = root.GetProperty("act").GetString();
            if (act == TaskUpdateType.Progress.ToString())
            {
                OnList(() =>
                {
                    var task = taskManager._taskList.FirstOrDefault(t => t != null && t.RunningID == rid);
                    bool up = task?.TransAction == TransAction.Upload.ToString();
                    taskManager.updateTaskParamsByID(rid, root.GetProperty("progress").GetDouble(), root.GetProperty("speedstr").GetString(),
                        root.GetProperty("lefttime").GetString(), root.GetProperty("totalspeed").GetDouble(),
                        up ? PointBelongType.Server : PointBelongType.Local);
                });
            }
            else if (act == TaskUpdateType.Finish.ToString())
            {
                TaskEnded(rid, TaskUpdateType.Finish, -1, "");
            }
            else if (act == TaskUpdateType.Issue.ToString())
            {
                int code = root.GetProperty("errorcode").GetInt32();
                string msg = StringUtil.DecodeMessage(root.GetProperty("errorNoTypeMsg").GetString());
                TaskEnded(rid, TaskUpdateType.Issue, code, msg);
            }
        }

        #endregion

        #region ---- points ----

        private Sender NewSender(byte rid)
        {
            DropPoints(rid);
            var sender = new Sender(LocalDeviceID, _pointBelongType, rid);
            sender.SetSendMsgCallBack((c, cmd, b, pt, pb) => SendMsg(c, cmd, b, pt, pb, rid));
            _senders[rid] = sender;
            return sender;
        }

        private Receiver NewReceiver(byte rid)
        {
            DropPoints(rid);
            var receiver = new Receiver(LocalDeviceID, _pointBelongType, rid);
            receiver.SetSendMsgCallBack((c, cmd, b, pt, pb) => SendMsg(c, cmd, b, pt, pb, rid));
            receiver.setPointCallBack(this);
            _receivers[rid] = receiver;
            return receiver;
        }

        /// <summary>Disposes the points of a running ID in the background (a point may be the caller).</summary>
        private void DropPoints(byte rid)
        {
            StopHttpPull(rid);
            if (_senders.TryRemove(rid, out var sender))
                _ = Task.Run(async () => { try { await sender.DisposeAsync(); } catch (Exception ex) { LogUtil.LogError(ex); } });
            if (_receivers.TryRemove(rid, out var receiver))
                _ = Task.Run(async () => { try { await receiver.DisposeAsync(); } catch (Exception ex) { LogUtil.LogError(ex); } });
        }

        public double getReceivedSpeed()
        {
            return _receivedSpeed.GetSpeed();
        }

        #endregion

        #region ---- outgoing ----

        /// <summary>
        /// The callback of every point and of the base's message builders. BUFFEREDCHECK, GET-HTTP and a
        /// point's continue stay here; a viewer applies its own points' UPDATEs; the rest goes to the peer.
        /// </summary>
        private void SendMsg(string content, string cmd, byte[] bytes, PointType pointType, PointBelongType pointBelongType, byte rid)
        {
            try
            {
                if (bytes != null)
                {
                    _sendData(bytes);
                    RefreshSendAble();
                    return;
                }
                if (cmd == TransCMD.BUFFEREDCHECK)
                {
                    RefreshSendAble();
                    return;
                }
                if (cmd == TransCMD.GET_HTTP)
                {
                    var parts = content.Split("-:-");
                    long pos = long.Parse(parts[1]);
                    if (pos < 0) StopHttpPull(rid);
                    else if (_senders.TryGetValue(rid, out var sender)) StartHttpPull(rid, sender);
                    return;
                }
                if (cmd.StartsWith(TransCMD.TASK + ":" + TransCMD.Action.CONNITUE))
                    return;
                if (cmd == TransCMD.UPDATE && _pointBelongType == PointBelongType.VIEWER)
                {
                    using var doc = JsonDocument.Parse(content);
                    ApplyUpdate(doc.RootElement.Clone());
                    return;
                }
                if (cmd == TransCMD.BEGIN)
                    content = BeginForReceiver(content, rid);
                else if (cmd == TransCMD.ERROR)
                    content = ErrorForPeer(content, pointType);
                _sendText(content);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        /// <summary>The Sender's BEGIN (fn, fl, f_id, des, rID, fromuid, IsFile, filemodifytime) in the Receiver's keys, with the point's running ID.</summary>
        private static string BeginForReceiver(string content, byte rid)
        {
            var s = JsonNode.Parse(content).AsObject();
            var begin = new JsonObject
            {
                ["type"] = TransCMD.TYPE_TRANS,
                ["cmd"] = TransCMD.BEGIN,
                ["fileName"] = s["fn"]?.GetValue<string>(),
                ["fileLength"] = s["fl"]?.GetValue<long>(),
                ["fileID"] = s["f_id"]?.GetValue<string>(),
                ["targetDir"] = s["des"]?.GetValue<string>(),
                ["taskID"] = s["rID"]?.GetValue<short>(),
                ["runningID"] = rid,
                ["belongToDeviceID"] = s["fromuid"]?.GetValue<string>() ?? "",
                ["isFile"] = s["IsFile"]?.GetValue<bool>(),
                ["modifyDateTimeUTC"] = s["filemodifytime"]?.DeepClone() ?? JsonValue.Create(DateTime.MinValue)
            };
            return begin.ToJsonString();
        }

        /// <summary>An ERROR (code, msg) in the keys the peer's point reads (cause, des), with the side it comes from.</summary>
        private static string ErrorForPeer(string content, PointType from)
        {
            var e = JsonNode.Parse(content).AsObject();
            e["cause"] = e["code"]?.DeepClone();
            e["des"] = e["msg"]?.DeepClone();
            e["from"] = from.ToString();
            return e.ToJsonString();
        }

        private void RefreshSendAble()
        {
            if (_bufferedAmount != null)
                _sendAbleAmount = MaxBufferedAmount - (long)_bufferedAmount();
        }

        /// <summary>
        /// HTTP mode: a viewer's Sender hands its blocks to the command server's http/GET, keyed by
        /// Remote-CamID; they are pulled from there and go over the data channel as the controlled
        /// side's pushed blocks do. Each frame is a length, the 20-byte header and the block.
        /// </summary>
        private void StartHttpPull(byte rid, Sender sender)
        {
            StopHttpPull(rid);
            string camID = RemoteDeviceID + "-" + rid;
            GET.NotifyGetBlock_eventHandlers[camID] = async (s, e) => await sender.RunReadBlock2() ?? Array.Empty<byte>();
            var cts = new CancellationTokenSource();
            _httpPulls[rid] = cts;
            int frameSize = sizeof(int) + TransCMD.HeaderLength + VariableBlockReader._blockSize;
            _ = Task.Run(async () =>
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{TransCmdServerManager.Port}/");
                    request.Headers.Add("Remote-CamID", camID);
                    request.Headers.Add("Get-Size", long.MaxValue.ToString());
                    using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                    using var stream = await response.Content.ReadAsStreamAsync(cts.Token);
                    byte[] frame = new byte[frameSize];
                    while (!cts.IsCancellationRequested)
                    {
                        int got = 0, n;
                        while (got < frameSize && (n = await stream.ReadAsync(frame, got, frameSize - got, cts.Token)) > 0)
                            got += n;
                        if (got < sizeof(int) + TransCMD.HeaderLength) break;
                        int length = BitConverter.ToInt32(frame, 0);
                        while (_bufferedAmount != null && (long)_bufferedAmount() > MaxBufferedAmount && !cts.IsCancellationRequested)
                            await Task.Delay(20, cts.Token);
                        _sendData(frame[sizeof(int)..(sizeof(int) + length)]);
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    TransUtils.LogError("HTTP pull of blocks failed: " + ex.Message);
                }
                finally
                {
                    GET.NotifyGetBlock_eventHandlers.Remove(camID);
                }
            });
        }

        private void StopHttpPull(byte rid)
        {
            if (_httpPulls.TryRemove(rid, out var cts))
                cts.Cancel();
        }

        #endregion

        #region ---- incoming ----

        /// <summary>A text message from the data channel; false when it is not a transfer message.</summary>
        public bool MsgArrived(string json)
        {
            JsonElement root;
            try
            {
                using var doc = JsonDocument.Parse(json);
                root = doc.RootElement.Clone();
                if (!root.TryGetProperty("type", out var type) || type.GetString() != TransCMD.TYPE_TRANS)
                    return false;
            }
            catch (JsonException)
            {
                return false;
            }
            try
            {
                string cmd = root.GetProperty("cmd").GetString();
                byte rid = root.TryGetProperty("runningID", out var r) ? r.GetByte() : (byte)0;
                switch (cmd)
                {
                    case TransCMD.BEGIN:
                        if (!_receivers.TryGetValue(rid, out var receiver))
                            receiver = NewReceiver(rid);
                        receiver.MsgArrived(json);
                        break;
                    case "GET":
                        if (_senders.TryGetValue(rid, out var sender))
                            sender.MsgArrived(json);
                        break;
                    case TransCMD.ERROR:
                        if (root.GetProperty("from").GetString() == PointType.RECEIVER.ToString())
                        {
                            if (_senders.TryGetValue(rid, out var s)) s.MsgArrived(json);
                        }
                        else if (_receivers.TryGetValue(rid, out var rc)) rc.MsgArrived(json);
                        break;
                    case "UPDATE":
                        if (_pointBelongType == PointBelongType.VIEWER)
                            ApplyUpdate(root);
                        break;
                    case "TASK":
                        TaskArrived(root, rid);
                        break;
                    case "FILE":
                        FileArrived(root);
                        break;
                    case "Trans-Channel2":
                        if (root.GetProperty("step").GetString() == TransCMD.Step.REQUEST.ToString())
                            _sendText(JsonSerializer.Serialize(new Dictionary<string, object> {
                                { "type", TransCMD.TYPE_TRANS }, { "cmd", TransCMD.TRANSCHANNEL },
                                { "step", TransCMD.Step.RESULT.ToString() }, { "state", TransModuleState.Enable.ToString() } }));
                        else
                        {
                            var state = Enum.Parse<TransModuleState>(root.GetProperty("state").GetString());
                            // The channel is ready: tasks left waiting (e.g. from the last session) are queued.
                            if (state == TransModuleState.Enable && taskManager != null)
                                OnList(() =>
                                {
                                    foreach (var task in taskManager._taskList.Where(t => t != null && t.TransStatus == TaskStatus.Waiting.ToString()))
                                        _scheduler.AddWaitingTask(task, true);
                                    _ = _scheduler.TryScheduleTasks();
                                });
                            OnList(() => ModuleStateChanged?.Invoke(state));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
            return true;
        }

        /// <summary>A binary block from the data channel: the 20-byte header (version, checksum, pos, bytes, task ID, running ID) and the block.</summary>
        public void DataArrived(byte[] frame)
        {
            if (frame == null || frame.Length < TransCMD.HeaderLength || frame[0] != TransCMD.CmdVersion)
                return;
            using var br = new BinaryReader(new MemoryStream(frame));
            br.ReadByte();
            var block = new BlocksBin { Checksum = br.ReadInt32(), Pos = br.ReadInt64(), BytesGot = br.ReadInt32(), TansTaskID = br.ReadInt16() };
            byte rid = br.ReadByte();
            block.bytes = frame[TransCMD.HeaderLength..(TransCMD.HeaderLength + block.BytesGot)];
            _receivedSpeed.AddSample(block.BytesGot);
            if (_receivers.TryGetValue(rid, out var receiver))
                receiver.DataArrived(block);
        }

        private void TaskArrived(JsonElement root, byte rid)
        {
            string act = root.GetProperty("act").GetString();
            bool request = root.GetProperty("step").GetString() == TransCMD.Step.REQUEST.ToString();
            if (act == TransCMD.Action.EXCUTE)
            {
                var task = root.GetProperty("task").Deserialize<TransferTask>();
                task.FileName = TransUtils.GetFromBase64String(task.FileName);
                NewSender(task.RunningID).BeginSenderTask(task);
            }
            else if (act == TransCMD.Action.PAUSE)
            {
                DropPoints(rid);
            }
            else if (act == TransCMD.Action.LIST_ALL && request)
            {
                string remote = TransUtils.GetFromBase64String(root.GetProperty("remote").GetString());
                var all = DirectoryHelper.QueryFolderStructureAsync(remote).Result;
                SendTaskCMDJsonAs(TransCMD.Action.LIST_ALL, TransCMD.Step.RESULT.ToString(), PointType.SENDER,
                    root.GetProperty("remote").GetString(), root.GetProperty("local").GetString(), all, 0, 0, null);
            }
            else if (act == TransCMD.Action.LIST_ALL && taskManager != null)
            {
                string remote = TransUtils.GetFromBase64String(root.GetProperty("remote").GetString());
                string local = TransUtils.GetFromBase64String(root.GetProperty("local").GetString());
                var items = root.GetProperty("items").Deserialize<OneFolderAllItems>();
                QueueTasks(FolderTasks(items, remote, local, TransAction.Download));
                if (root.GetProperty("finish").GetInt32() >= root.GetProperty("total").GetInt32())
                    OnList(() => ShowFechingProgress?.Invoke(false));
            }
        }

        private void FileArrived(JsonElement root)
        {
            string act = root.GetProperty("act").GetString();
            string base64Folder = root.GetProperty("folder").GetString();
            string folder = TransUtils.GetFromBase64String(base64Folder);
            var names = new List<string>();
            string newName = "";
            if (act == TransCMD.Action.RENAME)
            {
                names.Add(root.GetProperty("name").GetString());
                newName = root.GetProperty("newname").GetString();
            }
            else if (act == TransCMD.Action.DELETE)
            {
                names = root.GetProperty("name").Deserialize<List<string>>();
            }

            if (root.GetProperty("step").GetString() == TransCMD.Step.REQUEST.ToString())
            {
                DirectoryItem item = null;
                (bool, string) result = (true, "");
                if (act == TransCMD.Action.LIST_ALL)
                    item = DirectoryHelper.GetFileFolderList(folder);
                else if (act == TransCMD.Action.CREATE_FOLDER)
                    item = DirectoryHelper.CreateFolder(folder);
                else if (act == TransCMD.Action.DELETE)
                    result = DirectoryHelper.DeleteFiles(folder, names.Select(TransUtils.GetFromBase64String).ToList());
                else if (act == TransCMD.Action.RENAME)
                    result = DirectoryHelper.RenameFileOrFolder(folder, TransUtils.GetFromBase64String(names[0]), TransUtils.GetFromBase64String(newName));
                if (item != null)
                {
                    item.Icon = null;
                    item.Children?.ForEach(c => c.Icon = null);
                }
                SendFileCMDJsonAs(act, TransCMD.Step.RESULT.ToString(), PointType.RECEIVER, base64Folder, names, newName, item, result.Item1, result.Item2);
                return;
            }

            DirectoryItem back = root.TryGetProperty("item", out var it) ? it.Deserialize<DirectoryItem>() : null;
            if (act == TransCMD.Action.LIST_ALL)
            {
                OnList(() => GotFilesListBack?.Invoke(back));
                return;
            }
            var plainNames = names.Select(TransUtils.GetFromBase64String).ToList();
            if (act == TransCMD.Action.RENAME)
                plainNames.Add(TransUtils.GetFromBase64String(newName));
            bool result1 = root.GetProperty("result1").GetBoolean();
            string result2 = root.GetProperty("result2").GetString();
            OnList(() => GotFileCMDResult?.Invoke(TransActionOf(act), back, plainNames, folder, result1, result2));
        }

        #endregion

        /// <summary>The session ended: every point stops; the viewer's running tasks show the connection error.</summary>
        public void Dispose()
        {
            foreach (var rid in _senders.Keys.Concat(_receivers.Keys).Distinct().ToList())
            {
                if (taskManager != null) TaskEnded(rid, TaskUpdateType.Issue, 8, "");
                DropPoints(rid);
            }
            taskManager?.Dispose();
            if (taskManager != null)
                POST.NewBinData_eventHandlers.Remove(RemoteDeviceID);
        }
    }
}
