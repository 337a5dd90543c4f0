namespace BusinessLogic.Interaction.Server;

/// <summary>What the service asks of the secure-display program it starts (its EVROVIACommandType argument).</summary>
public enum CommandType
{
    OpenDisplayAppOnSessionChangeViaTimer
}
