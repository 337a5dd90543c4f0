/*
 * Handles the CMD_SND_SDP_MSG command by launching SendSecureDisplayMessage.exe from the
 * installation folder with the command's input data as its arguments, and reports the outcome as a
 * CmdResult.
 */
using BusinessLogic.Interaction.Command;
using TALRORO.Common.Util;
using TALRORO.Common.Util.Windows;
using System;

namespace BusinessLogic.Interaction
{
    [CommandHandler("CMD_SND_SDP_MSG")]
    public class CMD_SND_SDP_MSG : CommandHandler
    {
        public override CmdResult Execute()
        {
            string args = InData;
            // Starts as failure (code 1), so a launch that returns false without throwing still
            // reports "Failed"; only a true return sets code 0, and an exception replaces the
            // message with its own text.
            CmdResult Result = new CmdResult() { Code = 1, Message = "Failed" };
            string appPath = FileSystemUtil.GetAppInstallationPath() + "\\" + "SendSecureDisplayMessage.exe";
            try
            {
                if (LaunchProcess.Launch(appPath, InData, "system", "WinLogOn"))
                {
                    Result.Code = 0;
                    Result.Message = "Success";
                }
            }
            catch (Exception ex)
            {
                Result.Code = 1;
                Result.Message = ex.Message;
            }
            return Result;
        }
    }
}
