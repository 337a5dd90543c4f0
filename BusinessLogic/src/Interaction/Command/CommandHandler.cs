namespace BusinessLogic.Interaction.Command;

/// <summary>
/// A command the command server runs: a class marked [CommandHandler("CMD_…")] gets the request's
/// body in InData, and its Execute gives the reply.
/// </summary>
public abstract class CommandHandler
{
    public string InData { get; set; }

    public abstract CmdResult Execute();
}
