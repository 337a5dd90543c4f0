/*
 * Writes mouse-event messages to the log only when the DebugMouseInfo setting is "true".
 */
using TALRORO.Common.Util;
using System;

namespace BusinessLogic.Utils
{
    /// <summary>
    /// 这个类使用了静态链接，保持跟 avalonia app 同样的配置信息
    /// </summary>
    public class LogUtilWrapper
    {
        public static void LogMouseInfo(string msg)
        {
            try
            {
                string shouldLog = DictUtil.GetValueWithDefault("DebugMouseInfo", "false");
                // A missing setting defaults to "false"; the comparison ignores case, so "True"
                // also enables logging, and any exception is swallowed so logging never disturbs
                // the caller.
                if (string.Compare(shouldLog, "true", true) == 0)
                {
                    LogUtil.LogInfo("[Mouse Event]" + msg);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
