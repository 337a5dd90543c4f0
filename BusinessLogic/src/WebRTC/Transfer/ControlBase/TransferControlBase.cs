/*
 * Builds JSON control messages for the transfer channel and passes them to a send callback.
 * SendTaskCMDJsonAs handles the task actions LIST_ALL, EXCUTE, PAUSE and CHECKING;
 * SendFileCMDJsonAs handles file actions such as rename, delete and folder creation;
 * NeedFilesAndFoldersPermission forwards a message that is already built. The two builders fill a
 * dictionary with type, cmd, act and step plus fields for the action, serialize it, and invoke
 * _sendMsgCall with a command type and the shared _pointBelongType. A LIST_ALL result whose item
 * list serializes above a byte threshold is split into several messages, each batch sized by trial
 * serialization.
 */
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.filefolder;
using System.Text;
using System.Text.Json;
using static BusinessLogic.WebRTC.Transfer.TransferControl;

namespace BusinessLogic.WebRTC.Transfer.ControlBase
{
    public class TransferControlBase
    {
        /// <summary>
        /// When null, every send in this class is skipped without error, because each call goes
        /// through ?.Invoke.
        /// </summary>
        public SendMsgCallBack? _sendMsgCall;
        /// <summary>
        /// Passed unchanged as pointBelongType on every message sent from here.
        /// </summary>
        public PointBelongType _pointBelongType;

        public string LocalDeviceID = string.Empty;
        public string RemoteDeviceID = string.Empty;

        /// <summary>
        /// Byte limit for the UTF-8 JSON of a LIST_ALL item list: 120 * 1024 = 122880 bytes. A list
        /// at or under it goes in one message; a larger one is batched.
        /// </summary>
        private int threshold = 120 * 1024;

        /// <summary>
        /// actionStr and stepStr are matched against enum names by case-sensitive string
        /// comparison, so no branch applies unless they equal a member's ToString() exactly; then
        /// only the four base fields are sent. oneFolderAllItems is read only for a LIST_ALL
        /// RESULT, and transferTask only for EXCUTE.
        /// </summary>
        public void SendTaskCMDJsonAs(string actionStr, string stepStr, PointType pointType, string base64Remotepath, string base64Localpath, OneFolderAllItems oneFolderAllItems, short taskID, byte runningID, TransferTask transferTask)
        {
            // For CHECKING this gets ":" and the action appended below; chunked LIST_ALL sends use
            // it unmodified.
            String sendMsgcmdType = TransCMD.TASK;
            var allMsg = new Dictionary<string, object>
            {
                { "type", TransCMD.TYPE_TRANS },
                { "cmd", TransCMD.TASK },
                { "act", actionStr },
                { "step", stepStr }
            };

            // 对于 LIST_ALL 的处理
            if (actionStr.Equals(TransCMD.Action.LIST_ALL.ToString()))
            {
                allMsg.Add("remote", base64Remotepath);
                allMsg.Add("local", base64Localpath);

                // 在分块发送之前，检查数据是否超过阈值
                if (stepStr.Equals(TransCMD.Step.RESULT.ToString()))
                {
                    // The whole list is serialized here only to measure its size; the dictionary
                    // embeds the object itself, not this string.
                    var allItemsJson = JsonSerializer.Serialize(oneFolderAllItems);
                    var jsonBytes = Encoding.UTF8.GetBytes(allItemsJson);

                    var totalEmptyFolders = oneFolderAllItems.EmptyFolders.Count;
                    var totalFiles = oneFolderAllItems.Files.Count;
                    // Items are addressed by one index across both lists: indexes below
                    // totalEmptyFolders are put in EmptyFolders, the rest in Files.
                    var totalItems = totalEmptyFolders + totalFiles;
                    // Single-message case: finish equals total, which marks the list as complete,
                    // and control falls through to the common serialization and send at the end.
                    if (jsonBytes.Length <= threshold)
                    {
                        allMsg.Add("items", oneFolderAllItems);
                        allMsg.Add("finish", totalItems);
                        allMsg.Add("total", totalItems);
                    }
                    else
                    {
                        // finish starts as a trial batch size of 100 items; lastSuccessFinish
                        // keeps the last size that fit and becomes the batch size for every later
                        // batch.
                        int start = 0;
                        int finish = 100;

                        // 保存上次成功的finish值作为默认值
                        int lastSuccessFinish = finish;
                        // The loop ends once start reaches totalItems, and the method then returns
                        // so the single-message send at the end does not also run.
                        while (start < totalItems)
                        {
                            var tempOneFolderAllItems = new OneFolderAllItems();

                            // The first batch searches for a size by shrinking or growing it;
                            // later batches reuse that size and can only shrink it.
                            if (start == 0)
                            {
                                // 查找合适的finish值，基于总项目数计算一个初始finish
                                // 从一个适当的批量大小开始
                                finish = Math.Min(start + finish, totalItems);
                                for (int i = start; i < finish; i++)
                                {
                                    var item = oneFolderAllItems.GetItemByIndex(i);
                                    if (item != null)
                                    {
                                        // 判断是文件夹还是文件
                                        if (i < totalEmptyFolders)
                                        {
                                            tempOneFolderAllItems.EmptyFolders.Add(item);
                                        } else
                                        {
                                            tempOneFolderAllItems.Files.Add(item);
                                        }
                                    }
                                }

                                // 检查当前finish值是否产生了太大的JSON
                                var testJson = JsonSerializer.Serialize(tempOneFolderAllItems);
                                // The test measures only the item batch; remote, local, step and
                                // the counts are added on top of it in the sent message.
                                if (Encoding.UTF8.GetBytes(testJson).Length > threshold)
                                {
                                    // 如果当前finish值太大，减小它
                                    finish--;
                                    if (finish <= 0)
                                    {
                                        finish = 1; // 确保至少包含一个项目
                                    }
                                    // 不执行发送添加和发送操作，继续使用新的 finish 值重试
                                }
                                else
                                {
                                    // 保存当前成功的 finish 值
                                    lastSuccessFinish = finish;

                                    // 尝试增大finish值以优化批量大小
                                    while (finish + 5 <= totalItems - start)
                                    {
                                        // The batch grows in steps of 5 only while a full step
                                        // still fits within the item count; for example, with 103
                                        // items and a first fit of 100, 105 exceeds 103 and the
                                        // batch stays at 100.
                                        finish += 5;

                                        // 测试更大的finish值
                                        var biggerTempItems = new OneFolderAllItems();
                                        // start is 0 here, so the trial batch is items 0 to finish
                                        // - 1, capped at totalItems.
                                        var biggerFinish = Math.Min(start + finish, totalItems);
                                        for (int i = start; i < biggerFinish; i++)
                                        {
                                            var item = oneFolderAllItems.GetItemByIndex(i);
                                            if (item != null)
                                            {
                                                // 判断是文件夹还是文件
                                                if (i < totalEmptyFolders)
                                                {
                                                    biggerTempItems.EmptyFolders.Add(item);
                                                } else
                                                {
                                                    biggerTempItems.Files.Add(item);
                                                }
                                            }
                                        }

                                        // 如果更大的块没有超过阈值，保存它
                                        var biggerJson = JsonSerializer.Serialize(biggerTempItems);
                                        if (Encoding.UTF8.GetBytes(biggerJson).Length > threshold)
                                        {
                                            // 这个finish值太大，恢复到上一个值
                                            finish -= 5;
                                            // finish goes back to the last size that fit, which
                                            // equals lastSuccessFinish, and tempOneFolderAllItems
                                            // still holds that batch.
                                            break;
                                        } else
                                        {
                                            // 保存当前成功的finish值
                                            lastSuccessFinish = finish;
                                            // The larger batch replaces the pending one, so the
                                            // message below carries the largest size that passed.
                                            tempOneFolderAllItems = biggerTempItems;
                                        }
                                    }

                                    // 创建分块消息并添加到待发送列表
                                    allMsg.Remove("items");
                                    // Each key is removed first because Dictionary.Add throws on a
                                    // duplicate key, and earlier batches leave these keys in
                                    // place.
                                    allMsg.Add("items", tempOneFolderAllItems);
                                    allMsg.Remove("finish");
                                    // finish is the running end index, not the batch size: for
                                    // example, 300 items in batches of 110 send finish values 110,
                                    // 220 and 300, each with total 300.
                                    allMsg.Add("finish", Math.Min(start + lastSuccessFinish, totalItems));
                                    allMsg.Remove("total");
                                    allMsg.Add("total", totalItems);
                                    var tempJson = JsonSerializer.Serialize(allMsg);
                                    _sendMsgCall?.Invoke(tempJson, sendMsgcmdType, pointType: pointType, pointBelongType: _pointBelongType);

                                    // 移动到下一批次
                                    start += lastSuccessFinish;
                                }
                            } else
                            {
                                // Later batches reuse the settled size; for example, start 110
                                // with size 110 and 300 items takes items 110 to 219, and the last
                                // batch is cut off at totalItems.
                                var localFinish = Math.Min(start + lastSuccessFinish, totalItems);
                                for (int i = start; i < localFinish; i++)
                                {
                                    var item = oneFolderAllItems.GetItemByIndex(i);
                                    if (item != null)
                                    {
                                        // 判断是文件夹还是文件
                                        if (i < totalEmptyFolders)
                                        {
                                            tempOneFolderAllItems.EmptyFolders.Add(item);
                                        } else
                                        {
                                            tempOneFolderAllItems.Files.Add(item);
                                        }
                                    }
                                }
                                // 检查当前finish值是否产生了太大的JSON
                                var testJson = JsonSerializer.Serialize(tempOneFolderAllItems);
                                // If a later batch is too large, its size drops by one and the
                                // same start is tried again; the smaller size then carries on to
                                // all following batches.
                                if (Encoding.UTF8.GetBytes(testJson).Length > threshold)
                                {
                                    // 如果当前finish值太大，减小它
                                    lastSuccessFinish--;
                                    if (lastSuccessFinish <= 0)
                                    {
                                        lastSuccessFinish = 1; // 确保至少包含一个项目
                                    }
                                    // 不执行发送添加和发送操作，继续使用新的 finish 值重试
                                } else
                                {
                                    // 创建分块消息并添加到待发送列表
                                    allMsg.Remove("items");
                                    allMsg.Add("items", tempOneFolderAllItems);
                                    allMsg.Remove("finish");
                                    // This equals localFinish, the same value that start advances
                                    // to.
                                    allMsg.Add("finish", Math.Min(start + lastSuccessFinish, totalItems));
                                    allMsg.Remove("total");
                                    allMsg.Add("total", totalItems);
                                    var tempJson = JsonSerializer.Serialize(allMsg);
                                    _sendMsgCall?.Invoke(tempJson, sendMsgcmdType, pointType: pointType, pointBelongType: _pointBelongType);

                                    // 移动到下一批次
                                    start = localFinish;
                                }
                            }
                        }

                        // 返回而不是继续执行原始代码
                        return;
                    }
                }
            }

            // Marks that transferTask.FileName was encoded in place and must be decoded again
            // after serialization.
            bool itemIssueWithisplusfile = false;
            if (actionStr.Equals(TransCMD.Action.EXCUTE.ToString()))
            {
                allMsg.Add("taskID", taskID);
                // The task object is modified in place rather than copied, so the base64 name
                // appears in the serialized task; an exception during serialization leaves the
                // caller's FileName encoded.
                transferTask.FileName = Transfer.util.TransUtils.GetBase64String(transferTask.FileName);
                itemIssueWithisplusfile = true;

                allMsg.Add("task", transferTask);
            }
            if (actionStr.Equals(TransCMD.Action.PAUSE.ToString()))
            {
                allMsg.Add("taskID", taskID);
                allMsg.Add("runningID", runningID);
            }
            if (actionStr.Equals(TransCMD.Action.CHECKING.ToString()))
            {
                sendMsgcmdType = sendMsgcmdType + ":" + actionStr;// 这用于测速的结果
                allMsg.Add("taskID", taskID);
                allMsg.Add("runningID", runningID);
                // isOn is true only for the REQUEST step; every other step sends false.
                allMsg.Add("isOn", (stepStr == TransCMD.Step.REQUEST.ToString()) ? true : false);
            }
            var allMsgJson = JsonSerializer.Serialize(allMsg);
            if (itemIssueWithisplusfile)
            {
                // Restores the caller's plain file name after the JSON string has been produced.
                transferTask.FileName = Transfer.util.TransUtils.GetFromBase64String(transferTask.FileName);
            }
            _sendMsgCall?.Invoke(allMsgJson, sendMsgcmdType, pointType: pointType, pointBelongType: _pointBelongType);
        }

        /// <summary>
        /// Forwards msg as it is, without the type, cmd, act and step fields, and tags it with
        /// TransCMD.Permission as its command type.
        /// </summary>
        public void NeedFilesAndFoldersPermission(string msg, PointType pointType)
        {
            _sendMsgCall?.Invoke(msg, TransCMD.Permission, pointType: pointType, pointBelongType: _pointBelongType);
        }
        /// <summary>
        /// RENAME reads the first entry of base64OldNames, while DELETE sends the whole list.
        /// directoryItem is read only for a RESULT step of CREATE_FOLDER or LIST_ALL.
        /// </summary>
        public void SendFileCMDJsonAs(
            string actionStr,
            string stepStr,
            PointType pointType,
            string base64TargetPath,
            List<string> base64OldNames,
            string newName,
            DirectoryItem? directoryItem,
            bool res1,
            String res2
        )
        {
            var allMsg = new Dictionary<string, Object>
                {
                    { "type", TransCMD.TYPE_TRANS },
                    { "cmd", TransCMD.FILE },
                    { "act", actionStr },
                    { "step",  stepStr},
                    { "folder",  base64TargetPath }
                };

            // 根据不同动作添加特定字段
            if (actionStr.Equals(TransCMD.Action.RENAME.ToString()))
            {
                // Only the first name is used; an empty list throws ArgumentOutOfRangeException
                // here.
                allMsg.Add("name", base64OldNames[0]);
                allMsg.Add("newname", newName);
            } else if (actionStr.Equals(TransCMD.Action.DELETE.ToString()))
            {
                allMsg.Add("name", base64OldNames);
            }

            if (stepStr.Equals(TransCMD.Step.RESULT.ToString()))
            {
                if (actionStr.Equals(TransCMD.Action.CREATE_FOLDER.ToString()) || actionStr.Equals(TransCMD.Action.LIST_ALL.ToString()))
                {
                    // The null-forgiving operator only silences the compiler; a null directoryItem
                    // is stored and serialized as JSON null.
                    allMsg.Add("item", directoryItem!);
                }
                // result1 and result2 are sent only with the RESULT step; every other step leaves
                // them out.
                allMsg.Add("result1", res1);
                allMsg.Add("result2", res2);
            }

            var allMsgJson = JsonSerializer.Serialize(allMsg);
            // Unlike task messages, file messages always use TransCMD.FILE as their command type.
            _sendMsgCall?.Invoke(allMsgJson, TransCMD.FILE, pointType: pointType, pointBelongType: _pointBelongType);
        }


    }
}
