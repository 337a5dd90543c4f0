using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BusinessLogic.WebRTC.Transfer;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.util;
using Xunit;

namespace Remote.Tests
{
    /// <summary>The transfer's block reader and task scheduler rules.</summary>
    public class TransferRulesTests
    {
        [Fact]
        public async Task BlockReaderCutsFixedBlocksAndResumesFromAnOffset()
        {
            string path = Path.GetTempFileName();
            int bs = VariableBlockReader._blockSize;
            var bytes = new byte[bs * 2 + 100];
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            try
            {
                var sizes = new List<(long, int)>();
                await using (var reader = new VariableBlockReader(path, 7, 0, bytes.Length, PointBelongType.VIEWER))
                {
                    Blocks b;
                    while ((b = await reader.ReadNextBlockAsync()) != null)
                    {
                        Assert.Equal(7, b.TansTaskID);
                        Assert.Equal(bytes.Skip((int)b.Pos).Take(b.BytesGot), b.bytes);
                        sizes.Add((b.Pos, b.BytesGot));
                    }
                }
                Assert.Equal(new[] { (0L, bs), ((long)bs, bs), (2L * bs, 100) }, sizes);

                await using (var resumed = new VariableBlockReader(path, 7, bs + 40, bytes.Length, PointBelongType.VIEWER))
                {
                    var first = await resumed.ReadNextBlockAsync();
                    Assert.Equal(bs + 40, first.Pos);
                    Assert.Equal(bs, first.BytesGot);
                }
                Assert.Throws<ArgumentOutOfRangeException>(() => new VariableBlockReader(path, 7, bytes.Length + 1, bytes.Length, PointBelongType.VIEWER));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SenderStoppedWhileWaitingForSendCreditSendsNoError()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[VariableBlockReader._blockSize * 2]);
            var cmds = new List<string>();
            var sender = new Sender("a", PointBelongType.CONTROLED, 1);
            sender.SetSendMsgCallBack((content, cmd, bytes, pointType, belongType) => { lock (cmds) cmds.Add(cmd); });
            long credit = TransferControl._sendAbleAmount;
            try
            {
                sender.BeginSenderTask(new TransferTask(path, "f", 1, "/tmp/t", "a", "b", "", TransAction.Download, true, "", 0, "a"));
                TransferControl._sendAbleAmount = 0;
                sender.MsgArrived("{\"cmd\":\"GET\",\"pos\":0,\"taskID\":1}");
                for (int i = 0; i < 100 && !cmds.Contains(TransCMD.BUFFEREDCHECK); i++) Thread.Sleep(20);
                Assert.Contains(TransCMD.BUFFEREDCHECK, cmds);

                // The peer has the whole file: a repeated GET with -1 stops the waiting worker.
                sender.MsgArrived("{\"cmd\":\"GET\",\"pos\":-1,\"taskID\":1}");
                for (int i = 0; i < 100 && sender.IsRunning; i++) Thread.Sleep(20);
                Assert.False(sender.IsRunning);
                lock (cmds) Assert.DoesNotContain("ERROR", cmds);
            }
            finally
            {
                TransferControl._sendAbleAmount = credit;
                File.Delete(path);
            }
        }

        private static TransferTask NewTask(short id, TransAction action) => new TransferTask("/tmp/f" + id, "f" + id, id, "/tmp/t", "a", "b", "", action, true, "1 B", 1, "a");

        [Fact]
        public async Task SchedulerRunsOneUploadAndOneDownloadAtATimeLowestIDFirst()
        {
            var scheduler = new TransferTaskScheduler(new SemaphoreSlim(1, 1));
            var started = new List<TransferTask>();
            scheduler.TaskOneStart += t => started.Add(t);
            scheduler.TaskCheckEnd += () => { };

            Assert.Equal(1, scheduler.AddWaitingTask(NewTask(2, TransAction.Upload), true));
            scheduler.AddWaitingTask(NewTask(1, TransAction.Upload), true);
            scheduler.AddWaitingTask(NewTask(3, TransAction.Download), true);
            Assert.Equal(0, scheduler.AddWaitingTask(NewTask(3, TransAction.Download), true));
            await scheduler.TryScheduleTasks();

            Assert.Equal(new short[] { 1, 3 }, started.Select(t => t.TransTaskID));
            Assert.NotEqual(started[0].RunningID, started[1].RunningID);

            scheduler.RemoveRunningTask(1);
            await scheduler.TryScheduleTasks();
            Assert.Equal(2, started.Last().TransTaskID);
            Assert.Equal(3, started.Select(t => t.RunningID).Distinct().Count());
        }
    }
}
