/*
 * Keeps the file-transfer queue and the completed-transfer history for one remote device, and
 * stores both as XML files under the user's data path, named after the remote device ID. Static
 * dictionaries keyed by remote ID hold the task collection, the history collection and the totals
 * object, so managers created for the same remote device reuse the same instances. Callers add or
 * reset tasks through SaveOneTask, update them through UpdateOneTask and updateTaskParamsByID, and
 * drop them through RemoveOneTask. RemoveOneTask turns finished file tasks into history entries.
 * Pending history entries are written by a 3-second timer that stops itself once nothing is
 * pending, and Dispose releases that timer.
 */
using Avalonia.Threading;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.util;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using TaskStatus = BusinessLogic.WebRTC.Transfer.data.TaskStatus;

namespace BusinessLogic.WebRTC.Transfer
{
    /// <summary>
    /// The instance fields _taskList and _historyTaskList are references into the static caches, so
    /// a change made through one manager is visible to every other manager and view that holds the
    /// same remote ID's collections.
    /// </summary>
    public class TransferTaskManager : IDisposable
    {
        //本端的设备ID
        private string LocalDeviceID = null;
        //记录传输文件任务的
        public static Dictionary<string, BatchObservableCollection<TransferTask>> _CachedTaskSets = new Dictionary<string, BatchObservableCollection<TransferTask>>();

        //每个ID的用于文件状态统计的类
        public static Dictionary<string, TransParamsTotal> _totalParamsSets = new Dictionary<string, TransParamsTotal>();

        //传输完成的历史记录
        public static Dictionary<string, ObservableCollection<TransHistoryTask>> _CachedhistoryTaskSets = new Dictionary<string,ObservableCollection<TransHistoryTask>>();

        // 正在传输的任务集合
        public BatchObservableCollection<TransferTask> _taskList;

        // 历史记录集合
        private ObservableCollection<TransHistoryTask> _historyTaskList;

        // 列表刷新通知
        public Action<TransListType> RefreshTransList;

        /// <summary>
        /// Holds the last ID assigned by SaveOneTask or found by getMaxTaskID, and stays -1 until
        /// either of them runs.
        /// </summary>
        public short taskMaxID = -1;

        /// <summary>
        /// Starts at construction time. updateTaskParamsByID uses it to recompute totals at most
        /// once per second.
        /// </summary>
        private DateTime lastUpdateTime = DateTime.Now;
        // 异步锁确保线程安全
        private readonly SemaphoreSlim _taskSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Taken around reads and writes of the history cache and of the pending-history list.
        /// </summary>
        private readonly SemaphoreSlim _historytaskSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds history entries added since the last history save. A non-empty list is what makes
        /// the timer callback save.
        /// </summary>
        private List<TransHistoryTask> _historyTasks_temp = new List<TransHistoryTask>();

        // 定时保存句柄和间隔
        private Timer _autoSaveTimer;
        /// <summary>
        /// Set and cleared only inside _timerLock. The callback checks it so that a tick arriving
        /// after a stop does nothing.
        /// </summary>
        private bool _isTimerRunning;
        private const int AUTO_SAVE_INTERVAL = 3000; // 3秒
        private readonly object _timerLock = new object();
        /// <summary>
        /// The saved history is trimmed to this many entries, dropping the oldest first.
        /// </summary>
        private readonly int MAX_HISTORY_COUNT = 1000;

        
        /// <summary>
        /// Serves as the key into all three static dictionaries and as the file name of both XML
        /// files.
        /// </summary>
        string RemoteDeviceID = null;
        
        /// <summary>
        /// The timer is created disarmed, with infinite due time and period, and only starts when a
        /// history entry is queued.
        /// </summary>
        public TransferTaskManager(string LDeviceID,string remoteDeviceID) 
        {
            this.LocalDeviceID = LDeviceID;
            // This must be assigned before the two loads below, because ReloadTasks and
            // ReloadHistoryTasks build their file paths from this field, not from the argument.
            this.RemoteDeviceID = remoteDeviceID;
            _taskList =  GetTaskList(RemoteDeviceID);
            _historyTaskList = GetHistoryTaskList(RemoteDeviceID);

            // 初始化定时器（但不立即启动）
            _autoSaveTimer = new Timer(
                callback: AutoSaveCallback,
                state: null,
                dueTime: Timeout.Infinite,
                period: Timeout.Infinite
            );
        }

        /// <summary>
        /// Returns the cached collection for RemoteID, or builds it from the XML file when there is
        /// no entry or the entry is null. A cached empty list is returned as it is and not
        /// reloaded. The totals entry for the ID is created here too, so updateTaskParamsByID finds
        /// one later.
        /// </summary>
        public BatchObservableCollection<TransferTask> GetTaskList(string RemoteID)
        {
            _taskSemaphore.WaitAsync();
            try
            {
                // An existing totals object is left in place, so values already shown for this
                // device are kept.
                if (!_totalParamsSets.TryGetValue(RemoteID,out TransParamsTotal _transtotalParams))
                {
                    if (!_totalParamsSets.ContainsKey(RemoteID))
                    {
                        _totalParamsSets.Add(RemoteID,new TransParamsTotal());
                    }
                }

                if (!_CachedTaskSets.TryGetValue(RemoteID, out BatchObservableCollection<TransferTask> rslt) || rslt == null)
                {
                    if (rslt == null)
                    {
                        rslt = new BatchObservableCollection<TransferTask>();
                    }
                    // ReloadTasks never returns null and already removes null items.
                    foreach (var item in ReloadTasks() ?? new BatchObservableCollection<TransferTask>())
                    {
                        if (item == null) continue;
                        // A task saved in the middle of a transfer or check is loaded back as
                        // Waiting, because nothing is running for it after a reload. For example,
                        // a stored TRANSFERING status becomes TaskStatus.Waiting.
                        if (item.TransStatus.Equals(TransCMD.Action.TRANSFERING) ||
                            item.TransStatus.Equals(TransCMD.Action.CHECKING)
                            )
                        {
                            item.TransStatus = TaskStatus.Waiting.ToString();
                        }
                        rslt.Add(item);
                    }
                    // This replaces a null cached entry or adds a new one.
                    if (_CachedTaskSets.ContainsKey(RemoteID))
                    {
                        _CachedTaskSets[RemoteID] = rslt;
                    }
                    else
                    {
                        _CachedTaskSets.Add(RemoteID, rslt);
                    }
                }
                return rslt;
            }
            finally
            {
                _taskSemaphore.Release();
            }

        }

        /// <summary>
        /// Unlike the task list, an empty cached history is also filled from the file. Items are
        /// appended into that same instance, so anyone already holding the collection sees them.
        /// </summary>
        public ObservableCollection<TransHistoryTask> GetHistoryTaskList(string RemoteID)
        {
            _historytaskSemaphore.WaitAsync();
            try
            {
                if (!_CachedhistoryTaskSets.TryGetValue(RemoteID, out ObservableCollection<TransHistoryTask> rslt) || rslt == null||rslt.Count == 0)
                {
                    if (rslt == null)
                    {
                        rslt = new ObservableCollection<TransHistoryTask>();
                    }
                    foreach (var item in ReloadHistoryTasks() ?? new ObservableCollection<TransHistoryTask>())
                    {
                        rslt.Add(item);
                    }
                    if (_CachedhistoryTaskSets.ContainsKey(RemoteID))
                    {
                        _CachedhistoryTaskSets[RemoteID] = rslt;
                    }
                    else
                    {
                        _CachedhistoryTaskSets.Add(RemoteID, rslt);
                    }
                }
                return rslt;
            }
            finally
            {
                _historytaskSemaphore.Release();
            }

        }

        /// <summary>
        /// Reads the task file and copies its non-null items into a new collection. A null read
        /// result gives an empty collection.
        /// </summary>
        private BatchObservableCollection<TransferTask> ReloadTasks()
        {
            var _tasklist = XMLUtil.ReadXml(typeof(BatchObservableCollection<TransferTask>), GetTransDataPath(), FileMode.Open)
                as BatchObservableCollection<TransferTask>;

            // 确保始终返回非空集合
            var safeTasklist = new BatchObservableCollection<TransferTask>();
            if (_tasklist != null)
            {
                safeTasklist.AddRange(_tasklist.Where(t => t != null));
            }

            return safeTasklist;
        }

        /// <summary>
        /// Returns the deserialized history, or an empty collection when the read gives null.
        /// </summary>
        private ObservableCollection<TransHistoryTask> ReloadHistoryTasks()
        {
            var _tasklist = (ObservableCollection<TransHistoryTask>)XMLUtil.ReadXml(typeof(ObservableCollection<TransHistoryTask>), GetTransFinishedPath(), FileMode.Open);

            // 确保始终返回非空集合
            return _tasklist ?? new ObservableCollection<TransHistoryTask>();
        }

        //所有任务得的唯一ID:int
        public short[] getAllTaskIds()
        {
            // IDs come out in the current list order, one for each non-null task.
            var allTask = getAllTask();
            short[] arrayID = new short[allTask.Count];
            for (int i = 0; i < allTask.Count; i++)
            {
                arrayID[i] = allTask[i].TransTaskID;
            }
            return arrayID;
        }
        /// <summary>
        /// 所有不存在错误码的（即正常传输的 ,且还没有停止的）
        /// </summary>
        public int getAllNormalNotPausedCount()
        {
            int num = 0;
            var allTasks = getAllTask();
            for (int i = 0; i < allTasks.Count; i++)
            {
                if (allTasks[i].ErrorCode == -1)
                {
                    if (!allTasks[i].TransStatus.Equals(TaskStatus.Paused.ToString()))
                    {
                        num++;
                    }
                }
            }
            return num;
        }
        /// <summary>
        /// 所有没停止的（即正在传输或者在等待列队里等着传输的）
        /// </summary>
        public int getAllNotPausedTasksCount()
        {
            int num = 0;
            var allTasks = getAllTask();
            for (int i = 0; i < allTasks.Count; i++)
            {
                if (!allTasks[i].TransStatus.Equals(TaskStatus.Paused.ToString()))
                {
                    num += 1;
                }
            }
            return num;
        }

        //获取当前传输任务列表
        public ReadOnlyCollection<TransferTask> getAllTask()
        {
            _taskSemaphore.WaitAsync();
            try
            {
                // 过滤掉空任务
                var invalidTasks = _taskList.Where(item => item == null).ToList();
                foreach (var item in invalidTasks)
                {
                    _taskList.Remove(item);
                }
                return new ReadOnlyCollection<TransferTask>(_taskList);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message);
                return new ReadOnlyCollection<TransferTask>(_taskList);
            }
            finally
            {
                _taskSemaphore.Release();
            }
        }

        /// <summary>
        /// The file sits at TYPE_TRANS/&lt;remote ID&gt;.xml inside the user file area.
        /// </summary>
        private string GetTransDataPath()
        {
            string localCachePath = Path.Combine(TransCMD.TYPE_TRANS, RemoteDeviceID + ".xml");
            return AppDataPath.Instance.GetUserFilePath("",localCachePath);
        }

        /// <summary>
        /// History is stored in a history subfolder next to the task file, using the same remote-ID
        /// file name.
        /// </summary>
        private string GetTransFinishedPath()
        {
            string localCachePath = Path.Combine(TransCMD.TYPE_TRANS, "history",RemoteDeviceID + ".xml");
            return AppDataPath.Instance.GetUserFilePath("", localCachePath);
        }

        //获取最大ID
        public short getMaxTaskID()
        {
            // Gives 0 for an empty list and records the result in taskMaxID.
            short max = _taskList.Any() ? (short)_taskList.Max(t => t.TransTaskID) : (short)0;
            this.taskMaxID = max;
            return max;
        }

        public List<string> GetAllTaskUniqueCodes()
        {

            // Returns an empty list when no task list is loaded.
            return _taskList?.Select(task => task.GetTaskUniqueCode())
                          .ToList() ?? new List<string>();


        }

        // 保存任务到队列
        public void SaveTasks(List<TransferTask> tasks)
        {
            // Tasks are appended as given. There is no duplicate check and no ID assignment,
            // unlike SaveOneTask. The whole list is then written to disk.
            foreach (var task in tasks)
            {
                _taskList.Add(task);
            }

            SaveTaskListToXml();
        }

        
        /// <summary>
        /// Both methods forward to the task collection and do nothing when no list is loaded.
        /// </summary>
        public void PauseTaskListCollectionNotify()
        {
            if (_taskList != null)
            {
                _taskList.PausedNotifyChanged();
            }
        }

        public void ResumeTaskListCollectionNotify()
        {
            if (_taskList != null)
            {
                _taskList.ResumeNotifyChanged();
            }
        }

        // 保存或更新任务（线程安全）
        public bool SaveOneTask(TransferTask sendTask, bool saveback)
        {
            _taskSemaphore.Wait(); // 获取锁（同步等待）
            try
            {
                //判断是否存在相同任务
                string UniqueCode = sendTask.GetTaskUniqueCode();
                TransferTask oTask = null;
                try
                {
                    // If computing a unique code throws, the task is treated as new.
                    oTask = _taskList.Where(t => t != null)
                                 .FirstOrDefault(t => t.GetTaskUniqueCode().Equals(UniqueCode));
                }
                catch (Exception)
                {
                    oTask = null;
                }


                if (oTask != null)
                {
                    // The ID is copied back so the caller's object refers to the stored entry.
                    sendTask.TransTaskID = oTask.TransTaskID;


                    //如果已是等待状态，无需重复保存
                    if (oTask.TransStatus.Equals(TaskStatus.Waiting.ToString()))
                    {
                        // A task that is already Waiting needs no change, so the method returns
                        // early and skips the file save even when saveback is true.
                        return true;
                    }

                    oTask.TransStatus = TaskStatus.Waiting.ToString();
                    oTask.ErrorCode = -1;
                    oTask.ErrorMsg = "";
                }
                else
                {
                    // The new ID is the largest existing ID plus one. For example, IDs 3 and 7
                    // give 8, and an empty list gives 1.
                    short maxID = _taskList.Any() ? (short)_taskList.Where(t => t != null).Max(t => t.TransTaskID) : (short)0;
                    taskMaxID = (short)(maxID + 1);
                    sendTask.TransTaskID = taskMaxID;
                    _taskList.Add(sendTask);
                }


                //保存到队列中
                if (saveback)
                {
                   // When saveback is false, the file stays as it was until a later save.
                   return SaveTaskListToXml();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
                return false;
            }
            finally
            {
                _taskSemaphore.Release(); // 释放锁
            }
        }

        /// <summary>
        /// Does nothing when the list is empty, even when deleteOld is set. With deleteOld, the
        /// task with the same TransTaskID is removed and the given object is appended at the end,
        /// and it is appended even when no match was found. Without deleteOld, only the
        /// progress-related fields are copied onto the stored task. Its TransStatus is kept.
        /// </summary>
        public void UpdateOneTask(TransferTask task, bool deleteOld, bool savaBack, TaskUpdateType updateType)
        {
            _taskSemaphore.Wait(); // 获取锁（同步等待）
            try
            {
                if (_taskList == null || _taskList.Count == 0)
                {
                    return;
                }

                if (deleteOld)
                {
                    TransferTask oldTask = _taskList.FirstOrDefault(t => t.TransTaskID == task.TransTaskID);
                    if (oldTask != null)
                    {
                        _taskList.Remove(oldTask);
                    }
                    _taskList.Add(task);
                }
                else
                {
                    TransferTask oldTask = _taskList.FirstOrDefault(t => t != null && t.TransTaskID == task.TransTaskID);
                    if (oldTask != null)
                    {
                        int currErrorCode = oldTask.ErrorCode;
                        oldTask.ErrorCode = task.ErrorCode;
                        oldTask.ErrorMsg = task.ErrorMsg;
                        oldTask.Progress = task.Progress;
                        oldTask.Size = task.Size;
                        oldTask.Speed = task.Speed;
                        oldTask.LeftTime = task.LeftTime;
                        oldTask.RunningID = task.RunningID;
                        oldTask.TransTaskID = task.TransTaskID;
                        oldTask.FileLength = task.FileLength;
                    }
                }

                // Exceptions are logged and not rethrown, so a failed save is not reported to the
                // caller.
                if (savaBack)
                {
                   SaveTaskListToXml();
                }
            }
            catch (Exception ex)
            {
                TransUtils.LogError(ex.Message);
            }
            finally
            {
                _taskSemaphore.Release(); // 释放锁
            }

        }

        /// <summary>
        /// 删除一个任务
        /// </summary>
        /// <param name="taskID">根据taskID作为标识删除</param>
        /// <param name="saveHistory">是不是相当于取消任务</param>
        /// <param name="saveBack">是不是直接更新到XML</param>
        public bool RemoveOneTask(int taskID, bool saveHistory, bool saveBack, TaskUpdateType action)
        {
            TransferTask waitToSaveTask = null;
            _taskSemaphore.Wait();
            try
            {
                if (_taskList == null || _taskList.Count == 0)
                {
                    return true;
                }

                try
                {
                    TransferTask dTask = _taskList.FirstOrDefault(t => t.TransTaskID == taskID);
                    if (dTask == null)
                    {
                        return false;
                    }


                    if (!_taskList.Remove(dTask))
                    {
                        TransUtils.LogError("--- _taskList.Remove() = false ------");
                    }
                    else
                    {
                        TransUtils.LogInfo("--- _taskList finish one, name = " + dTask.TransTaskID + "-" + dTask.FileName);
                    }

                    if (action == TaskUpdateType.OneProcessingFinished)
                    {
                        waitToSaveTask = dTask;
                    }



                    // Removing the last task always writes the file, even without saveBack, so an
                    // empty queue is stored on disk.
                    if (saveBack || _taskList.Count == 0)
                    {
                        if (!SaveTaskListToXml())
                        {
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex);
                    return false;
                }
            }
            finally
            {
                _taskSemaphore.Release(); // 释放锁
            }


            // Runs outside the task semaphore. addTo_historyTasks_temp takes the history semaphore
            // and starts the timer.
            if (waitToSaveTask != null && waitToSaveTask.IsFile)
            {
                //更新到缓存
                addTo_historyTasks_temp(waitToSaveTask);
            }
            // If nothing is pending, SaveHistoryTaskToXML returns without writing. Otherwise
            // pending entries not written here are left for the timer.
            if (saveHistory || _taskList.Count == 0)
            {
                SaveHistoryTaskToXML();
            }

            return true;
        }

        /// <summary>
        /// 根据运行ID获取传输任务
        /// </summary>
        public TransferTask GetTransTaskByID(int taskID)
        {
            _taskSemaphore.WaitAsync();
            try
            {
                return _taskList.FirstOrDefault<TransferTask>(t => t.TransTaskID == taskID);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
                return null;
            }
            finally
            {
                _taskSemaphore.Release(); // 释放锁
            }
        }

        // 更新任务进度
        internal void updateTaskParamsByID(byte runID, double progress, string speedStr, string leftTime, double totalSpeed, PointBelongType pointBelong)
        {
             _taskSemaphore.Wait();
            try
            {
                //先更新传输页面下方的统计列表
                if (_totalParamsSets.TryGetValue(RemoteDeviceID,out TransParamsTotal _transtotalParams))
                {
                    //修改保存参数之后，自动通知界面刷新
                    if (pointBelong == PointBelongType.Server)
                    {
                        _transtotalParams.SpeedUpload = totalSpeed;
                    }
                    else
                    {
                        _transtotalParams.SpeedDownload = totalSpeed;
                    }

                    // 每秒钟更新一次剩余统计值，避免频繁计算
                    if ((DateTime.Now - lastUpdateTime).TotalSeconds >= 1)
                    {
                        // 操作：计算上传下载各自剩余
                        var allTasks = getAllTask();

                        // Counts only files below 100% that are neither Paused nor Error, using
                        // the same test as the byte totals.
                        _transtotalParams.TotalLeftNum = allTasks.Count(task => meetCalculateCondition(task));

                        CalculateTotalUnTransferredBytes(allTasks, out long uploaddLefteSize,out long downloadLeftSize);
                        _transtotalParams.UP_TotalLeftSize = uploaddLefteSize;
                        _transtotalParams.DOWN_TotalLeftSize = downloadLeftSize;
                        _transtotalParams.TotalLeftSize = uploaddLefteSize + downloadLeftSize;
                        // Called after the four totals are set, so the message is built from fresh
                        // values.
                        _transtotalParams.GenerateTotalMessage();
                        lastUpdateTime = DateTime.Now;
                    }

                }

                // Only the first task with this RunningID is updated.
                TransferTask updatedTask = _taskList.FirstOrDefault<TransferTask>(t => t.RunningID == runID);
                if (updatedTask != null)
                {
                    if (!updatedTask.TransStatus.Equals(TaskStatus.Paused.ToString()))
                    {
                        // Any non-paused task, including one in Waiting or Checking, switches to
                        // TRANSFERING when progress arrives.
                        updatedTask.TransStatus = TransCMD.Action.TRANSFERING;
                        updatedTask.Progress = progress;
                        updatedTask.Speed = speedStr;
                        updatedTask.LeftTime = leftTime;
                        updatedTask.ErrorCode = -1;
                        updatedTask.ErrorMsg = "";
                    }
                }
            }
            catch (Exception ex)
            {
                TransUtils.LogError("Failed to update task progress: " + ex.Message);
            }
            finally
            {
                _taskSemaphore.Release(); // 释放锁
            }
        }

        // 更新任务检查就绪状态（检查文件是不是有重名）
        public void updateTaskCheckingStateByID(byte runID, bool on)
        {
            try
            {
                TransferTask currTask = _taskList.FirstOrDefault<TransferTask>(t => t.RunningID == runID);

                //如果已经是暂停状态了，那么就不用再更新及保存了
                if (currTask?.TransStatus == TaskStatus.Paused.ToString()) 
                {
                    return;
                }

                if (currTask != null)
                {

                    //如果已是暂停状态，则无需再设置成等待状态
                    if (!currTask.TransStatus.Equals(TaskStatus.Paused.ToString()))
                    {
                        //CheckingState只在两个状态间切换
                        currTask.TransStatus = on? "Checking..." : "Waiting...";
                        currTask.Progress = 0;
                        currTask.Speed = "";
                        currTask.LeftTime = "";
                        currTask.ErrorCode = -1;
                        currTask.ErrorMsg = "";
                    }
                }
            }
            catch (Exception ex)
            {
                TransUtils.LogError("Failed to update task checking state: " + ex.Message);
            }
        }

        // 计算是否符合统计条件的任务
        bool meetCalculateCondition(TransferTask task)
        {
            if (task.IsFile && task.Progress < 100)
            {
                if (!task.TransStatus.Equals(TaskStatus.Paused.ToString()))
                {
                    if (!task.TransStatus.Equals(TaskStatus.Error.ToString()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        // 计算未传输的剩余字节
        void CalculateTotalUnTransferredBytes(ReadOnlyCollection<TransferTask> tasks, out long uploadLeftSize, out long downloadLeftSize)
        {
            uploadLeftSize = 0;
            downloadLeftSize = 0;
            if (tasks == null)
            {
                return;
            }

            foreach (var obj in tasks)
            {
                if (meetCalculateCondition(obj))
                {
                    double unTransferredPercentage = 1 - (obj.Progress / 100.0);

                    long unTransferredBytes = (long)Math.Round(obj.FileLength * unTransferredPercentage);

                    if (unTransferredBytes > 0)
                    {
                        if (obj.TransAction.Equals(TransAction.Upload.ToString()))
                        {
                            uploadLeftSize += unTransferredBytes;
                        }
                        else if (obj.TransAction.Equals(TransAction.Download.ToString()))
                        {
                            downloadLeftSize += unTransferredBytes;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 保存传输任务列表
        /// </summary>
        public bool SaveTaskListToXml()
        {
            return XMLUtil.SaveXml(typeof(BatchObservableCollection<TransferTask>), _CachedTaskSets[RemoteDeviceID], GetTransDataPath(), FileMode.Create);
        }

        // 将已完成任务添加到待保存队列
        private void addTo_historyTasks_temp(TransferTask task)
        {
            _historytaskSemaphore.WaitAsync(); // 获取锁（异步等待）
            try
            {
                if (task == null)
                {
                    return;
                }

                TransHistoryTask hTask = new TransHistoryTask();
                hTask.FileName = task.FileName;
                hTask.FileLength = task.FileLength;
                hTask.FilePath = task.FilePath;
                hTask.ToSavePath = task.ToSavePath;
                hTask.FinishTime = DateTime.Now;
                hTask.TransAction = task.TransAction;
                if (hTask.FileLength == 0)
                {
                    try
                    {
                        if (hTask.TransAction.Equals(TransAction.Upload.ToString()))
                        {
                            string sfileName = hTask.GetFilePath();
                            if (File.Exists(sfileName))
                            {
                                FileInfo fileInfo = new FileInfo(sfileName);
                                hTask.FileLength = fileInfo.Length;
                            }
                        }
                        else
                        {
                            string dfileName = Path.Combine(hTask.GetToSavePath(), hTask.FileName);
                            if (File.Exists(dfileName))
                            {
                                FileInfo fileInfo = new FileInfo(dfileName);
                                hTask.FileLength = fileInfo.Length;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                _historyTasks_temp.Add(hTask);
                _historyTaskList.Add(hTask);

                // 触发定时保存（内置线程安全）
                StartAutoSaveTimer();
            }
            finally
            {
                _historytaskSemaphore.Release(); // 释放锁
            }
        }

        // 保存历史记录...
        private bool SaveHistoryTaskToXML()
        {
            try
            {
                if (_historyTasks_temp.Count == 0)
                {
                    return true;
                }

                // 移除最旧的记录如果超过限制（FIFO策略）
                if (_historyTaskList.Count > MAX_HISTORY_COUNT)
                {
                    // Entries are appended at the end, so index 0 is the oldest. For example, 1003
                    // entries lose the first 3.
                    int overflowCount = _historyTaskList.Count - MAX_HISTORY_COUNT;
                    for (int i = 0; i < overflowCount; i++)
                    {
                        if (_historyTaskList.Count > 0)
                            _historyTaskList.RemoveAt(0); // 删除最旧的记录
                    }
                }

                // The pending list is cleared before the write. If the write fails, the next timer
                // tick finds nothing pending and stops the timer without retrying.
                _historyTasks_temp.Clear(); // 清除临时队列

                // 保存到XML
                var success = XMLUtil.SaveXml(
                    typeof(ObservableCollection<TransHistoryTask>),
                    _historyTaskList,
                    GetTransFinishedPath(),
                    FileMode.Create);

                // 保存后停止定时器
                if (success && _historyTasks_temp.Count == 0)
                {
                    StopAutoSaveTimer();
                }

                return success;
            }
            catch (Exception ex)
            {
                LogUtil.LogError($"Failed to save history task: {ex.Message}{ex}");
                return false;
            }
        }

        // 智能保存回调
        private void AutoSaveCallback(object state)
        {
            if (!_isTimerRunning)
                return;

            try
            {
                if (_historyTasks_temp != null && _historyTasks_temp.Count > 0)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        SaveTaskListToXml();
                        SaveHistoryTaskToXML();  // 关键保存点

                    }).Wait();
                }
                else
                {
                    // 停止定时器
                    StopAutoSaveTimer();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("AutoSave callback error: " + ex.Message);
                StopAutoSaveTimer();
            }
        }

        // 启动定时器（线程安全）
        private void StartAutoSaveTimer()
        {
            lock (_timerLock)
            {
                if (!_isTimerRunning)
                {
                    _isTimerRunning = true;
                    _autoSaveTimer.Change(
                        dueTime: AUTO_SAVE_INTERVAL,
                        period: AUTO_SAVE_INTERVAL);
                }
            }
        }

        // 停止定时器（线程安全）
        private void StopAutoSaveTimer()
        {
            lock (_timerLock)
            {
                if (_isTimerRunning)
                {
                    _isTimerRunning = false;
                    _autoSaveTimer.Change(
                        dueTime: Timeout.Infinite,
                        period: Timeout.Infinite);
                    TransUtils.LogInfo("AutoSave timer stopped");
                }
            }
        }


        /// <summary>
        /// Only disposes the timer. Pending history entries are not written here.
        /// </summary>
        public void Dispose()
        {
            _autoSaveTimer?.Dispose();
        }
    }
}
