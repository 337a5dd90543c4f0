namespace BusinessLogic.Interaction.Command;

/// <summary>Names the command ("CMD_…") a CommandHandler answers.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class CommandHandlerAttribute : Attribute
{
    public CommandHandlerAttribute(string command)
    {
        Command = command;
    }

    public string Command { get; }
}
