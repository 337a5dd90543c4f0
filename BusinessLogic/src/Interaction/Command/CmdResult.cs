namespace BusinessLogic.Interaction.Command;

/// <summary>The reply of a command: Code 0 is success.</summary>
public class CmdResult
{
    public int Code { get; set; }

    public string Message { get; set; }
}
