/*
 * Builds the JSON control messages for one transfer task (progress or state updates, errors, GET
 * requests) and passes each one to `_sendMsgCallBack`. Every message carries `_transTaskID` and
 * `_runningID`, and the callback also gets `_pointType` and `_pointBelongType`, so the owner must
 * set these fields before sending. Messages are dropped without notice while the callback is null.
 */
using BusinessLogic.WebRTC.Transfer.util;
using TALRORO.Common.Util;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace BusinessLogic.WebRTC.Transfer.ControlBase
{
#nullable enable
    public class PointBase
    {
        public TransferControl.SendMsgCallBack? _sendMsgCallBack;

        public string _fileName = string.Empty;
        public data.PointBelongType _pointBelongType;

        public data.PointType _pointType;

        public Int16 _transTaskID;
        public Byte _runningID;


        /// <summary>
        /// Every update carries type, cmd, act, step, taskID and runningID. Extra keys are added
        /// only when `updateStr` equals an enum name exactly, with an ordinal, case-sensitive
        /// compare. For example, "Progress" adds progress, speedstr, lefttime and totalspeed. Any
        /// other string sends only the base keys, so unused arguments are ignored.
        /// </summary>
        public void SendUpdateCMDJsonAs(string updateStr, string stepStr, int errorCode, double progress,
                string speedStr, string leftTime, double totalSpeed, string base64TargetPath = "", string transAction = "")
        {

            var msgDic = new Dictionary<string, object>()
            {
                {"type",TransCMD.TYPE_TRANS},
                {"cmd" ,TransCMD.UPDATE},
                {"act",updateStr},
                {"step",stepStr},
                {"taskID", _transTaskID},
                {"runningID", _runningID}
            };

            if (updateStr.Equals(data.TaskUpdateType.Issue.ToString()))
            {
                msgDic.Add("errorcode", errorCode);
                // For Issue updates, `speedStr` holds the error text rather than a speed.
                msgDic.Add("errorNoTypeMsg", StringUtil.EncodeMessage(speedStr));
            } 

            if(updateStr.Equals(data.TaskUpdateType.Finish.ToString()))
            {                
                msgDic.Add("transAction", transAction); 
                msgDic.Add("folder", base64TargetPath);
            }

            if (updateStr.Equals(data.TaskUpdateType.Progress.ToString()))
            {
                msgDic.Add("progress", progress);
                msgDic.Add("speedstr", speedStr);
                msgDic.Add("lefttime", leftTime);
                msgDic.Add("totalspeed", totalSpeed);
            }



            // Keys keep the casing written in the dictionary, so receivers must match names such
            // as "errorcode" and "speedstr" exactly.
            var sendContent = JsonSerializer.Serialize(msgDic);
            this._sendMsgCallBack?.Invoke(sendContent, TransCMD.UPDATE, null, this._pointType, this._pointBelongType);
        }


        /// <summary>
        /// The anonymous type's property names become the JSON keys as written. The cmd passed to
        /// the callback is the literal "ERROR", not a `TransCMD` constant.
        /// </summary>
        public void SendErrorBack(int code, string msg = "")
        {
            var errBackMsg = new
            {
                type = TransCMD.TYPE_TRANS,
                cmd = "ERROR",
                taskID = this._transTaskID,
                runningID = this._runningID,
                code = code,
                msg = StringUtil.EncodeMessage(msg)
            };


            var sendContent = JsonSerializer.Serialize(errBackMsg);
            this._sendMsgCallBack?.Invoke(sendContent, "ERROR", null, this._pointType, this._pointBelongType);

        }

        /// <summary>
        /// When `cmdStr` is "GET" and `pos` is -1, a Finish update goes out before the GET, and the
        /// GET itself still follows with pos -1. The transAction is Upload for a Local point and
        /// Download otherwise. The CONNITUE check runs separately from the GET check, so one call
        /// can send both. `index` appears only in the log.
        /// </summary>
        public async Task SendGETCMDAsync(string cmdStr, string action, long pos,int index,string targetP)
        {
            if (cmdStr == "GET")
            {
                
                if (pos == -1)
                {
                    TransUtils.LogInfo($"Send pos = -1  ({_fileName}) at {index}!");
                    data.TransAction transAction = data.TransAction.Download;
                    if(_pointBelongType == data.PointBelongType.Local)
                    {
                        transAction = data.TransAction.Upload;
                    }
                    // The errorCode -1 and totalSpeed -1 have no effect here, because the Finish
                    // branch adds only transAction and folder.
                    SendUpdateCMDJsonAs(data.TaskUpdateType.Finish.ToString(), TransCMD.Step.REQUEST.ToString(),
                        -1, 0.0, "", "", -1, TransUtils.GetBase64String(targetP),transAction.ToString());
                }

                var getMsg = new
                {
                    type = TransCMD.TYPE_TRANS,
                    cmd = TransCMD.GET,
                    taskID = this._transTaskID,
                    runningID = this._runningID,
                    pos = pos
                };


                var sendContent = JsonSerializer.Serialize(getMsg);
                TransUtils.LogInfo($"Send GET cmd to {_fileName}-:-{this._transTaskID}-:-{this._runningID}, from pos = {pos}(-1 = finish)");
                this._sendMsgCallBack?.Invoke(sendContent, TransCMD.GET, null, this._pointType, this._pointBelongType);
            }

            if (action == TransCMD.Action.CONNITUE)
            {
                // The content is just the task ID as decimal text, for example 12 becomes "12",
                // and the cmd is "TASK:" joined with the CONNITUE action.
                this._sendMsgCallBack?.Invoke(this._transTaskID + "", TransCMD.TASK + ":" + TransCMD.Action.CONNITUE, null, this._pointType, this._pointBelongType);
            }
        }

        /// <summary>
        /// Passes content, cmd and optional raw bytes to the callback unchanged, tagged with this
        /// point's types.
        /// </summary>
        public void SendMsgBack(string Content, string cmd, byte[]? bytes = null)
        {
            this._sendMsgCallBack?.Invoke(Content, cmd, bytes, this._pointType, this._pointBelongType);
        }
    }
}
