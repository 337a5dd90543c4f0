/*
 * Receives one file or folder for a transfer task. A JSON BEGIN message sets up the target, and
 * binary blocks are written at their offsets into a ".tmp" file that is checked and then moved
 * into place. MsgArrived routes control messages to HandleBeginAsync, which holds _gate while it
 * reads the task fields. It skips the transfer when an existing target or temp file already
 * matches; otherwise it starts the writer and asks the sender to resume from the temp file's
 * length. DataArrived pushes each block into an unbounded channel, starting the writer first if
 * none is running, and the background WriterLoopAsyncBin drains it. Outcomes leave through
 * SendGETCMDAsync, SendErrorBack and SendUpdateCMDJsonAs.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.util;
using BusinessLogic.WebRTC.Transfer.ControlBase;
using BusinessLogic.WebRTC.Transfer.filefolder;
using TALRORO.Common.Util;
using System.Threading.Channels;

namespace BusinessLogic.WebRTC.Transfer;

public class Receiver : PointBase, IAsyncDisposable
{
    private string ReceiverID;

    private string _targetDir;

    private string _belongToDeviceID;

    /// <summary>
    /// Serializes HandleBeginAsync against the writer start in DataArrived, so a BEGIN and an early
    /// block cannot both set up the temp file and writer.
    /// </summary>
    private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Cancelled by StopWriterAsync or by its own timer. The timer is re-armed for every block
    /// read, so it fires only after CancellationTokenSourceTimeoutSecond seconds without a block.
    /// </summary>
    private CancellationTokenSource? _writerCts;

    private int CancellationTokenSourceTimeoutSecond = 30;

    /// <summary>
    /// Read by the cancellation callback to tell an idle timeout from a cancel issued shortly after
    /// a write.
    /// </summary>
    private DateTime _lastWriteTime = DateTime.MinValue;

    /// <summary>
    /// Set on the cancellation callback and read in the writer's catch block, which run on
    /// different threads.
    /// </summary>
    private volatile bool _isTimeout = false;

    private Task? _writerTask;

    /// <summary>
    /// Unbounded, so DataArrived never waits on disk writes; WriterLoopAsyncBin is its only reader,
    /// and the writer is completed only in DisposeAsync.
    /// </summary>
    private readonly Channel<BlocksBin> _channelBin;

    private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

    /// <summary>
    /// True from writer start until the writer loop's finally block or StopWriterAsync clears it;
    /// DataArrived uses it to decide whether a writer must be started.
    /// </summary>
    private bool _isReceiving = false;

    private long _fileLength = 0;

    private DateTime _fileModifyDateUTC = DateTime.MinValue;

    private bool _isFile = true;

    private string _fileId = string.Empty;

    private string _tempPath = string.Empty;

    private bool receivedData = false;

    private TransferingParams transferingParams = new TransferingParams();

    private PointCallBack _PointCallBack;

    /// <summary>
    /// Sent in the position argument of SendGETCMDAsync when no further bytes are wanted, in place
    /// of the resume offset sent when data is still needed.
    /// </summary>
    private int finishCode = -1;

    public Receiver(string LDeviceID, PointBelongType pointBelongType, byte runningID)
    {
        ReceiverID = LDeviceID;
        _pointType = PointType.RECEIVER; //localPointType
        _pointBelongType = pointBelongType;
        _channelBin = Channel.CreateUnbounded<BlocksBin>();
        _runningID = runningID;

        // Only drives the one-time "first data" log in DataArrived.
        receivedData = false;
    }

    public void setPointCallBack(PointCallBack pointCallBack)
    {
        _PointCallBack = pointCallBack;
    }

    public void SetSendMsgCallBack(TransferControl.SendMsgCallBack callBack)
    {
        _sendMsgCallBack = callBack;
    }

    public async void MsgArrived(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        switch (root.GetProperty("cmd").GetString())
        {
            case "BEGIN":
                await HandleBeginAsync(root);
                break;

            case "ERROR":
                // Only cause 0 carries an encoded "des" text; for other causes, or when decoding
                // fails (logged), an empty message is forwarded with the Issue update.
                int cause = root.GetProperty("cause").GetInt32();
                string msg = "";
                if (cause == 0)
                {
                    try
                    {
                        var encodeStr = root.GetProperty("des").GetString();
                        msg = StringUtil.DecodeMessage(encodeStr);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError(ex);
                    }
                }
                SendUpdateCMDJsonAs(TaskUpdateType.Issue.ToString(), TransCMD.Step.REQUEST.ToString(), cause, 0, msg, "",
                    -1);
                break;
        }
    }

    public async void DataArrived(BlocksBin binBlock)
    {
        // Null blocks are dropped before logging, since the log reads their fields.
        if (binBlock == null) return;
        TransUtils.LogTest(
            $"Receive {_fileName}-:-{_transTaskID}-:-{_runningID} data --- pos =" + binBlock.Pos + ", -- BytesGot=" +
            binBlock.BytesGot + ", -- realLength=" + binBlock.bytes.Length);
        if (!receivedData)
        {
            try
            {
                TransUtils.LogInfo("Receive first data ---" + _fileName + "::" + binBlock.Pos + "--" +
                                   binBlock.BytesGot);
            }
            catch (Exception ex)
            {
            }

            receivedData = true;
        }

        try
        {
            // Checked twice: the outer test skips the gate once a writer runs, and the inner test
            // after WaitAsync stops a second writer when two blocks race in.
            if (!_isReceiving)
            {
                await _gate.WaitAsync();
                try
                {
                    if (!_isReceiving)
                        await BeginToReceiveData();
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex);
                }
                finally
                {
                    try
                    {
                        _gate.Release();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError(ex);
                    }
                }
            }

            // Blocks are only queued here; the writer places each one by its Pos, so queue order
            // does not decide file layout. After DisposeAsync completes the channel, this write
            // throws and the error is logged.
            await _channelBin.Writer.WriteAsync(binBlock);
        }
        catch (Exception ex)
        {
            TransUtils.LogError(ex.ToString());
        }
    }

    private async Task HandleBeginAsync(JsonElement msg)
    {
        // Held for the whole setup, so a block arriving meanwhile waits in DataArrived until the
        // temp file and writer state are settled.
        await _gate.WaitAsync();
        try
        {
            // Ends any writer from a previous BEGIN before the task fields are overwritten.
            await StopWriterAsync();

            _fileLength = msg.GetProperty("fileLength").GetInt64();
            transferingParams.setTransTotalLength(_fileLength);
            _fileName = StringUtil.DecodeMessage(msg.GetProperty("fileName").GetString());
            _fileId = msg.GetProperty("fileID").GetString();
            _targetDir = StringUtil.DecodeMessage(msg.GetProperty("targetDir").GetString());
            _transTaskID = msg.GetProperty("taskID").GetInt16();
            _belongToDeviceID = msg.GetProperty("belongToDeviceID").GetString();
            _isFile = msg.GetProperty("isFile").GetBoolean();
            // A date that cannot be read falls back to MinValue, which makes CheckModifyTime skip
            // the time test and SetFileModifyTime do nothing.
            try { _fileModifyDateUTC = msg.GetProperty("modifyDateTimeUTC").GetDateTime(); } catch (JsonException ex) { _fileModifyDateUTC = DateTime.MinValue; }
            TransUtils.LogTest($"Received file modify time - {_fileName}: {_fileModifyDateUTC}");
            TransUtils.LogInfo($"Received Task info - {_fileName}-:-{_transTaskID}-:-{_runningID}");
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                _fileName = FileNameEncoder.Encode(_fileName);
            else _fileName = FileNameEncoder.Decode(_fileName);

            // A length of -1 is answered with error code 1 before anything is created.
            if (_fileLength == -1)
            {
                SendErrorBack(1);
                return;
            }

            string targetPath = Path.Combine(_targetDir, _fileName);

            // Folders carry no data: the directory is created and GET is sent with finishCode, so
            // no bytes are requested.
            if (!_isFile)
            {
                if (!string.IsNullOrEmpty(targetPath)) Directory.CreateDirectory(targetPath);
                await SendGETCMDAsync(TransCMD.GET, TransCMD.Action.NONE, finishCode, 0, targetP: _targetDir);
                TriggeNotifyProgress(false);

                return;
            }

            string directory = Path.GetDirectoryName(targetPath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            // An existing target is reused only if its write time matches (or none was sent) and,
            // with MD5 checking on, its hash equals the fileID; then nothing is transferred.
            bool fileTrue = CheckModifyTime(targetPath);

            if (fileTrue)
                fileTrue = await CheckHashAsync(targetPath);

            if (fileTrue)
            {
                await SendGETCMDAsync(TransCMD.GET, TransCMD.Action.NONE, finishCode, 1, targetP: _targetDir);
                return;
            }

            _tempPath = Path.Combine(_targetDir, _fileName + ".tmp");
            // Only for an empty file: an existing zero-length temp file is complete, so it is
            // moved into place at once.
            if (File.Exists(_tempPath) && new FileInfo(_tempPath).Length == _fileLength && _fileLength == 0)
            {
                // if file already exists under “dir” folder
                TransUtils.LogInfo("File move to normal " + _fileName + "- 1!");
                File.Move(_tempPath, targetPath, true);
                SetFileModifyTime(targetPath);

                await SendGETCMDAsync(TransCMD.GET, TransCMD.Action.NONE, finishCode, 2, targetP: _targetDir);

                return;
            }
            else if (File.Exists(_tempPath) && new FileInfo(_tempPath).Length == _fileLength)
            {
                if (await CheckHashAsync(_tempPath))
                {
                    TransUtils.LogInfo("File move to normal " + _fileName + "- 2!");
                    File.Move(_tempPath, targetPath, true);
                    SetFileModifyTime(targetPath);

                    await SendGETCMDAsync(TransCMD.GET, TransCMD.Action.NONE, finishCode, 3, targetP: _targetDir);
                    return;
                }
                else
                {
                    File.Delete(_tempPath);
                }
            }

            // A partial temp file is kept unchecked and its length becomes the resume offset; for
            // example, 4,194,304 bytes already on disk make the sender resume at 4,194,304, and
            // progress counts from there.
            await BeginToReceiveData();
            // An empty file is already moved into place and finished by BeginToReceiveData.
            if (!File.Exists(_tempPath)) return;
            long pos = new FileInfo(_tempPath).Length;
            transferingParams.setBeginPos(pos);

            await SendGETCMDAsync(TransCMD.GET, TransCMD.Action.NONE, pos, 5, targetP: _targetDir);
        }
        catch (Exception ex)
        {
            // Known failures map to error codes sent back: access denied 2, disk full 3, path too
            // long 4; anything else is sent as code 0 with its message.
            switch (ex)
            {
                case UnauthorizedAccessException:
                    TransUtils.LogError($"[Receiver-{ReceiverID}-{_fileName}]-" + TransResource.GetErrorMsgByCode(2));
                    SendErrorBack(2);
                    break;
                case IOException ioex when ioex.HResult == unchecked((int)0x80070027) || // ERROR_HANDLE_DISK_FULL
                                           ioex.HResult == unchecked((int)0x80070070): // ERROR_DISK_FULL
                    TransUtils.LogError($"[Receiver-{ReceiverID}-{_fileName}]-" + TransResource.GetErrorMsgByCode(3));
                    SendErrorBack(3);
                    break;
                case PathTooLongException:
                    TransUtils.LogError($"[Receiver-{ReceiverID}-{_fileName}]-" + TransResource.GetErrorMsgByCode(4));
                    SendErrorBack(4);
                    break;
                default:
                    TransUtils.LogError($"[Receiver-{ReceiverID}-{_fileName}]-" + ex.Message);
                    SendErrorBack(0, ex.Message);
                    break;
            }
        }
        finally
        {
            try
            {
                _gate.Release();
            }
            catch (Exception ex)
            {
                TransUtils.LogError(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Both callers hold _gate. Creates the temp file if it is missing, finishes a zero-length file
    /// at once, and otherwise replaces any earlier writer with a new one on a fresh token.
    /// </summary>
    private async Task BeginToReceiveData()
    {
        if (!File.Exists(_tempPath))
            TransUtils.CreateEmptyFile(_targetDir, _fileName + ".tmp");

        if (File.Exists(_tempPath) && new FileInfo(_tempPath).Length == _fileLength && _fileLength == 0)
        {
            // if file already exists under “dir” folder
            string targetPath = Path.Combine(_targetDir, _fileName);
            TransUtils.LogInfo("File move to normal " + _fileName + "- 3!");
            File.Move(_tempPath, targetPath, true);
            SetFileModifyTime(targetPath);
            TriggeNotifyProgress(true);
            await SendGETCMDAsync(TransCMD.GET, TransCMD.Action.NONE, finishCode, 4, targetP: _targetDir);

            return;
        }

        await StopWriterAsync();
        _writerCts = new CancellationTokenSource();
        // The callback runs on any cancellation, but marks a timeout only if the last write is
        // older than the limit, so a StopWriterAsync cancel right after a write is not reported as
        // a timeout.
        _writerCts.Token.Register(() =>
        {
            if (DateTime.Now - _lastWriteTime > TimeSpan.FromSeconds(CancellationTokenSourceTimeoutSecond))
                _isTimeout = true;
        });

        _isReceiving = true;
        _lastWriteTime = DateTime.Now;
        // Armed before the first block, so a writer that never receives data still times out.
        _writerCts.CancelAfter(TimeSpan.FromSeconds(CancellationTokenSourceTimeoutSecond));
        _writerTask = Task.Run(() => WriterLoopAsyncBin(_writerCts.Token));
    }

    /// <summary>
    /// Restores the sender's write time on the moved file, so a later BEGIN for the same file can
    /// pass CheckModifyTime; a failure is only logged.
    /// </summary>
    private void SetFileModifyTime(string targetPath)
    {
        if (_fileModifyDateUTC != DateTime.MinValue)
        {
            try
            {
                File.SetLastWriteTimeUtc(targetPath, _fileModifyDateUTC);
                TransUtils.LogTest($"Set file modify time - {_fileName}: {_fileModifyDateUTC}");
            }
            catch (Exception ex)
            {
                TransUtils.LogError("Failed to set modify time -" + _fileName + ": " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Returns false for an empty path or missing file, true when no time was sent, and otherwise
    /// requires exact UTC equality; a read failure yields MinValue, which fails the comparison.
    /// </summary>
    public bool CheckModifyTime(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return false;

        if (_fileModifyDateUTC == DateTime.MinValue)
            return true;

        DateTime time;
        try
        {
            time = File.GetLastWriteTimeUtc(path);
        }
        catch (Exception ex)
        {
            TransUtils.LogError("Failed to GetLastWriteTimeUtc -" + _fileName + ": " + ex.Message);
            time = DateTime.MinValue;
        }

        return time.Equals(_fileModifyDateUTC);
    }

    /// <summary>
    /// With MD5 checking off, existence is enough; otherwise the file's MD5 must equal _fileId,
    /// ignoring case.
    /// </summary>
    private async Task<bool> CheckHashAsync(string path)
    {
        if (!File.Exists(path))
            return false;

        if (!TransCMD.UseMD5Check)
            return true;
        return TransUtils.GetFileMd5(path).Equals(_fileId, StringComparison.OrdinalIgnoreCase);
    }

    private async Task WriterLoopAsyncBin(CancellationToken ct)
    {
        bool receivedLastBlock = false;
        bool finishWrite = false;
        try
        {
            // OpenOrCreate does not truncate, so bytes from an earlier attempt stay, and each
            // block is written at its absolute Pos.
            await using var fs = new FileStream(_tempPath, FileMode.OpenOrCreate,
                FileAccess.Write, FileShare.ReadWrite, 16 * 1024, FileOptions.RandomAccess | FileOptions.Asynchronous);

            await foreach (var binBlock in _channelBin.Reader.ReadAllAsync(ct))
            {
                _writerCts?.CancelAfter(TimeSpan.FromSeconds(CancellationTokenSourceTimeoutSecond));
                // Null blocks are skipped after a short pause without stopping the loop.
                if (binBlock == null)
                {
                    Thread.Sleep(10);
                    continue;
                }

                await _writeLock.WaitAsync(ct);
                try
                {
                    TransUtils.LogTest($"Begin write {_fileName} Block --- pos = {binBlock.Pos} , " +
                                       $"BytesGot={binBlock.BytesGot}, realLength={binBlock.bytes.Length}");
                    fs.Position = binBlock.Pos;
                    // Only BytesGot bytes are written; the buffer may be longer than the data it
                    // holds.
                    int byteGot = (int)binBlock.BytesGot;
                    await fs.WriteAsync(binBlock.bytes, 0, byteGot, ct);
                    _lastWriteTime = DateTime.Now;
                    // Restarted once the write time is stored, so a timeout finds 30 seconds since it.
                    _writerCts?.CancelAfter(TimeSpan.FromSeconds(CancellationTokenSourceTimeoutSecond));
                    transferingParams.transferedLength(byteGot);
                    TriggeNotifyProgress();
                    TransUtils.LogTest($"End write {_fileName} Block --- pos ={binBlock.Pos}");
                    TransUtils.LogTest($"Info write {_fileName} details::" +
                                       $" - startPos = {transferingParams.getStartPos()}, " +
                                       $"totalReceived = {transferingParams.getReceivedLenth()}, " +
                                       $"totalFinished = {transferingParams.getTotalFinished()}, " +
                                       $"fstream.Length = {fs.Length}" +
                                       $", fileLength={_fileLength}");

                    // Uses the buffer length rather than BytesGot; this flag lets the finally
                    // block discard the temp file when the end was reached but writing did not
                    // finish.
                    if (binBlock.Pos + binBlock.bytes.Length >= _fileLength)
                    {
                        receivedLastBlock = true;
                    }
                }
                catch (Exception ex)
                {
                    throw;
                }
                finally
                {
                    _writeLock.Release();
                }

                // Completion is decided by the byte count in transferingParams, not by the last
                // block, and the data is flushed to disk before the hash is taken.
                if (transferingParams.IsReachFileEnd())
                {
                    await fs.FlushAsync(ct);
                    fs.Flush(flushToDisk: true);
                    TransUtils.LogInfo("Finish write " + _fileName + "!");
                    finishWrite = true;
                    break;
                }
            }

            if (finishWrite)
            {
                if (await CheckHashAsync(_tempPath))
                {
                    TransUtils.LogInfo("File move to normal " + _fileName + "- 0!");
                    // if file already exists under “dir” folder 
                    string targetPath = Path.Combine(_targetDir, _fileName);
                    File.Move(_tempPath, targetPath, true);
                    SetFileModifyTime(targetPath);
                    TriggeNotifyProgress(true);

                    await SendGETCMDAsync(TransCMD.GET, TransCMD.Action.NONE, finishCode, 6, targetP: _targetDir);
                    return;
                }
                else
                {
                    // A hash mismatch after a full write deletes the temp file and sends REDO, so
                    // the next attempt starts from position 0.
                    TransUtils.LogError("Failed to download...retry from pos 0 ... " + _fileName);
                    File.Delete(_tempPath);
                    SendErrorBack(TransResource.TaskError_REDO);
                }
            }

            return;
        }
        catch (OperationCanceledException ex)
        {
            // A cancel from StopWriterAsync is only logged; just an idle timeout sends
            // TimeoutError back.
            if (_isTimeout)
            {
                TransUtils.LogError("Read timeout: " + _fileName);
                SendErrorBack(TransResource.TimeoutError);
            }

            TransUtils.LogError("Write task cancelled: " + _fileName + ex.Message);
        }
        catch (Exception ex)
        {
            TransUtils.LogError("Write task error:  " + _fileName + "-" + ex.Message);
            SendErrorBack(0, ex.Message);
        }
        finally
        {
            _isReceiving = false;
            // Both operands are plain bools, so & gives the same result as &&: the last block was
            // written but the loop ended without finishing, so the temp file is dropped and REDO
            // is sent.
            if (!finishWrite & receivedLastBlock)
            {
                TransUtils.LogError("Failed to download...retry from pos 0 (finally check)... " + _fileName);
                File.Delete(_tempPath);
                SendErrorBack(TransResource.TaskError_REDO);
            }
        }
    }

    /// <summary>
    /// Each step swallows its own errors, so this can run when no writer was started or after the
    /// token source was already disposed.
    /// </summary>
    private async Task StopWriterAsync()
    {
        try
        {
            _writerCts?.Cancel();
        }
        catch { }

        if (_writerTask != null)
            try
            {
                await _writerTask;
            }
            catch { }

        try
        {
            _writerCts?.Dispose();
        }
        catch { }

        _isReceiving = false;
    }

    /// <summary>
    /// Sends the TASK CONNITUE command before stopping the writer, then completes the channel so
    /// later DataArrived writes fail instead of queuing.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        TransUtils.LogInfo("DisposeAsync()-- " + _fileName + ", channelBin.Writer.Complete():: continue next");
        await SendGETCMDAsync(TransCMD.TASK, TransCMD.Action.CONNITUE, finishCode, 0, targetP: _targetDir);
        await StopWriterAsync();
        try
        {
            _gate.Dispose();
            _channelBin.Writer.Complete();
        }
        catch (Exception ex)
        {
            TransUtils.LogError(ex.ToString());
        }

        _writeLock.Dispose();
    }

    private void TriggeNotifyProgress(bool force100Percent = false)
    {
        // Negative lengths send no progress; refresh decides whether an update is due, and
        // force100Percent asks for a final full-progress report.
        if (_fileLength < 0)
            return;
        if (transferingParams.refresh(force100Percent))
        {
            SendUpdateCMDJsonAs(TaskUpdateType.Progress.ToString(), TransCMD.Step.RESULT.ToString(),
                -1, (double)transferingParams.progressPercent, transferingParams.speedStr, transferingParams.leftTimeStr, _PointCallBack.getReceivedSpeed());
        }
    }
}
