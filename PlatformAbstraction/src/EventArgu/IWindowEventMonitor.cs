namespace PlatformAbstraction.EventArgu;

/// <summary>
/// Watches the window an extension window is attached to (moves, resizes, closes) while it is
/// started. Each OS has its own monitor.
/// </summary>
public interface IWindowEventMonitor
{
    void StartMonitoring();
    void StopMonitoring();
}
