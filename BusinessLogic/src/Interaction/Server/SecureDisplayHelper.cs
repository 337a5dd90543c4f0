using System.ServiceProcess;
using TALRORO.Common.Util;

namespace BusinessLogic.Interaction.Server;

/// <summary>
/// The service's state of the secure display: the last session change and the id of the display
/// program it started.
/// </summary>
public class SecureDisplayHelper : Singleton<SecureDisplayHelper>
{
    /// <summary>Whether a session change may open the secure display.</summary>
    public bool AllowOpenSDPViaTimer { get; set; } = true;

    public bool IsSessionChange { get; set; }

    public int SecureDisplayID { get; set; }

    public SessionChangeReason? SessionChangeReason { get; private set; }

    public void OnSessionChange(SessionChangeReason reason)
    {
        SessionChangeReason = reason;
    }

    public void ResetSessionChangeReason()
    {
        SessionChangeReason = null;
    }
}
