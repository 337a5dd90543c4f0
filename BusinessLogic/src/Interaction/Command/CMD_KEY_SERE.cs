using BusinessLogic.WebRTC.Simulator;
using TALRORO.Common.Util;

namespace BusinessLogic.Interaction.Command;

[CommandHandler("CMD_KEY_SERE")]
internal class CMD_KEY_SERE : CommandHandler
{
    public override CmdResult Execute()
    {
        string data = InData;
        var storedToken = RDPController.SecureTokenId;
        LogUtil.LogInfo("CMD_KEY_SERE, data length=" + (data?.Length ?? 0));
        SecureDesktopThread.SendInSecureDesktop(data);
        return new CmdResult();
    }
}
