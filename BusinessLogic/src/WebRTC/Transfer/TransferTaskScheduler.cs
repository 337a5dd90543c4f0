/*
 * Keeps transfer tasks in two concurrent dictionaries keyed by task ID, one for waiting tasks and
 * one for running tasks, and moves tasks from waiting to running up to a maximum count. Callers
 * queue tasks with AddWaitingTask, then call TryScheduleTasks, which runs one pass under the
 * shared semaphore. Each pass starts tasks one at a time, gives each a RunningID byte, raises
 * TaskOneStart per task, and raises TaskCheckEnd once if anything started. Running slots free up
 * only when callers remove finished tasks with RemoveRunningTask.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.util;
using System.Collections.Generic;

namespace BusinessLogic.WebRTC.Transfer
{
    /*
     * Task manager for each transfer
     * */
    public class TransferTaskScheduler //regulate each task
    {
        private readonly int _maxConcurrentTasks;
        /// <summary>
        /// Integer half of the limit, the number of running slots each direction is preferred for:
        /// with the default 2 it is 1, with 3 it is also 1, and with 1 it is 0, so neither
        /// direction is preferred and the lowest ID is taken.
        /// </summary>
        private readonly int _assignTaskActionNum;

        private UniqueValueGenerator mUniqueGenerator;
        private long runningTaskNow = 0;

        private readonly ConcurrentDictionary<short, TransferTask> _waitingTasks = new ConcurrentDictionary<short, TransferTask>();
        private readonly ConcurrentDictionary<short, TransferTask> _runningTasks = new ConcurrentDictionary<short, TransferTask>();
        /// <summary>
        /// Its keys are RunningIDs still held by abandoned transfers, and they are kept out of the
        /// set a new RunningID may take.
        /// </summary>
        public ConcurrentDictionary<byte, RunningAbandon> runningAbandonQueue = new ConcurrentDictionary<byte, RunningAbandon>();
       
        public event Action<TransferTask> TaskOneStart;
        /// <summary>
        /// Supplied by the caller and awaited for a whole scheduling pass, so passes sharing this
        /// semaphore never interleave.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        //一个文件变为已启动，其已启动任务数变化后，所有传输任务都尝试寻找下一个任务启动，直到不再有任务需要启动
        //Only when the file initiates a start , this event is triggered.
        public event Action TaskCheckEnd;

        public TransferTaskScheduler(SemaphoreSlim semaphore, int maxConcurrentTasks = 2)
        {
            _maxConcurrentTasks = maxConcurrentTasks;
            _assignTaskActionNum = maxConcurrentTasks / 2;
            this.mUniqueGenerator = new UniqueValueGenerator();
            this._semaphore = semaphore;
        }
        /// <summary>
        /// Looks in waiting first, then running, and returns a match only if its unique code equals
        /// the given task's; a different task stored under the same ID is dropped as stale and null
        /// is returned, which frees the ID for a new add.
        /// </summary>
        private TransferTask FindTask(TransferTask _task) //find the task based on one object
        {
            TransferTask temp;
            if (_waitingTasks.TryGetValue(_task.TransTaskID, out temp))
            {
                if (!temp.GetTaskUniqueCode().Equals(_task.GetTaskUniqueCode()))
                {
                    //Old task ID was removed but still exist and another task has took the same ID.
                    _waitingTasks.TryRemove(_task.TransTaskID, out _);
                    //The old task should be considered as an error which had been handled by other distribution.
                    return null;
                }
                return temp;
            }
            if (_runningTasks.TryGetValue(_task.TransTaskID, out temp))
            {
                if (!temp.GetTaskUniqueCode().Equals(_task.GetTaskUniqueCode()))
                {
                    _runningTasks.TryRemove(_task.TransTaskID, out _);
                    return null;
                }
                return temp;
            }
            //NOT find it 
            return null;
        }
        /// <summary>
        /// Removes keys from a snapshot so concurrent adds don't disturb the loop; running tasks
        /// are not touched.
        /// </summary>
        public void ClearWaitings()
        {
            var keys = _waitingTasks.Keys.ToList();
            foreach (var key in keys)
            {
                _waitingTasks.TryRemove(key, out _);
            }
        }

        //Channel status: 
        //      return 0:not ready
        //      return 1: ready        
        public int AddWaitingTask(TransferTask task, bool ChannelReady)
        {
            // Returns 0 for null or an already known task, otherwise stores it and returns 1 only
            // when the channel is ready, as a hint that scheduling can proceed.
            if (task == null) return 0;
            if (FindTask(task) != null) // 任务已经存在
            {
                return 0;
            }
            _waitingTasks.TryAdd(task.TransTaskID, task);
            return (ChannelReady ? 1 : 0);
        }

        public async Task TryScheduleTasks()
        {
            // The pass runs on the thread pool and only starts after the shared semaphore is
            // acquired.
            await Task.Run(async () =>
            {
            await _semaphore.WaitAsync();
            try
            {
                int count = 0;//调度次数计数

                // Each iteration starts at most one task, so a pass ends when the running limit is
                // reached or nothing is left waiting.
                while (_runningTasks.Count < _maxConcurrentTasks && _waitingTasks.Count > 0)    //Task scheduling sequence: run one task or more(max limited)
                {
                    // Rebuilt every iteration, sorted by ID, because the previous iteration
                    // removed a task; uploads and downloads are counted by comparing the enum
                    // names as strings.
                    var waitingList = _waitingTasks.Values.OrderBy(t => t.TransTaskID).ToList();
                    int go = _runningTasks.Values.Count(t => t.TransAction.Equals(TransAction.Upload.ToString())); //正在执行的上传任务数量
                    int ge = _runningTasks.Values.Count(t => t.TransAction.Equals(TransAction.Download.ToString())); //正在执行的下载任务数量

                    //1. find exist task
                    TransferTask? nextTask = null;
                    // Example with a limit of 4 (preferred share 2): two uploads running and none
                    // downloading skips uploads and takes the lowest-ID waiting download; if no
                    // download waits, the lowest-ID waiting task of any kind is taken.
                    if (go < _assignTaskActionNum)
                        nextTask = waitingList.FirstOrDefault(t => t.TransAction.Equals(TransAction.Upload.ToString()));
                    if (nextTask == null && ge < _assignTaskActionNum)
                        nextTask = waitingList.FirstOrDefault(t => t.TransAction.Equals(TransAction.Download.ToString()));
                    if (nextTask == null)//no existing task
                        nextTask = waitingList.FirstOrDefault();
                    // If another thread already removed the chosen task, the pass stops rather
                    // than retrying.
                    if (nextTask == null || !_waitingTasks.TryRemove(nextTask.TransTaskID, out var task))
                        break;

                    _runningTasks.TryAdd(task.TransTaskID, task);


                    // The new task is already in running here, so its current RunningID is part of
                    // the set given to the generator along with the abandon keys.
                    byte[] runningCodes = _runningTasks.Values.Select(task => task.RunningID).ToArray();
                    byte[] abandonCodes = runningAbandonQueue.Keys.ToArray();
                    var allRunningCodes = runningCodes.Concat(abandonCodes).ToArray();
                    task.RunningID = mUniqueGenerator.GetNextUniqueValue(allRunningCodes);
                  

                    //3. Start a task and notify the upper-level services to handle transmission tasks.
                    TransUtils.LogInfo("--- _taskList Start one, name = " + task.TransTaskID + "-" + task.FileName);
  
                    
                    count++;
                    // Handlers run while the semaphore is still held, and an exception from one is
                    // logged by the catch below.
                    this.TaskOneStart?.Invoke(task);

                } //End while

                if(count>0)
                     this.TaskCheckEnd();
            }
            catch (Exception e)
            {
            TransUtils.LogError("TryScheduleTasks() meet error::" + e);
            }
            finally
            {
                // Released in finally, so a failing handler does not block later passes.
                _semaphore.Release();
            }

         });
        }

        /// <summary>
        /// Frees a running slot but does not start a pass; TryScheduleTasks must be called again.
        /// </summary>
        public void RemoveRunningTask(short taskID)//用于任务完成时退出已完成任务队列
        {
            _runningTasks?.TryRemove(taskID, out _);
        }
        public int RunningTaskNum()
        {
            if (_runningTasks == null)  return 0;
            return _runningTasks.Count;
        }
        public void RemoveWaitingTask(short taskID) //用于Task等待超时检查，任务完成时退出已完成任务队列
        {
           _waitingTasks?.TryRemove(taskID, out _);
        }
    }  //End class
}
