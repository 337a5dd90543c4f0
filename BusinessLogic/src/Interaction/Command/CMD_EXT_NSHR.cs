using BusinessLogic.Interaction.Command;

namespace BusinessLogic.Interaction.Command;

[CommandHandler("CMD_EXT_NSHR")]
internal class CMD_EXT_NSHR : CommandHandler
{   
    public override CmdResult Execute()
    {
        return new CmdResult() {Code = 0};
    }
}
