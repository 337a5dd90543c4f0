namespace BusinessLogic.Interaction.Msg;

/// <summary>The desktop a secure-display program is started on.</summary>
public enum WindowStationType
{
    Default
}
