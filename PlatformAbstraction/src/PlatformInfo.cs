namespace PlatformAbstraction;


/// <summary>
/// Abstract Class<br/>
/// Getting platform info
/// </summary>
public abstract class PlatformInfo
{
    /// <summary>
    /// Returns an instance of subclass which have a default constructor.
    /// </summary>
    public static PlatformInfo GetInstance()
    {
        // Not cached. Every call builds a new instance, unlike GetPlatformInfo.
        return PlatformManager.GetClassInstance<PlatformInfo>();
    }

    private static readonly object lockObject_PlatformInfo = new object();
    /// <summary>
    /// The field is volatile so other threads see a fully built instance after the unlocked null
    /// check.
    /// </summary>
    private static volatile PlatformInfo _PlatformInfo;
    /// <summary>
    /// @detail API
    /// Get current PlatformInfo instance.
    /// </summary>
    /// <returns>
    /// Current PlatformInfo instance.
    /// </returns>
    /// <remarks>
    /// This method will create a PlatformInfo instance if it hasn't been created yet.
    /// </remarks>
    public static PlatformInfo GetPlatformInfo()
    {
        // Double-checked locking: the first check skips the lock once the instance is set, and the
        // second check inside the lock stops two threads from both creating one.
        if (_PlatformInfo == null)
        {
            lock (lockObject_PlatformInfo)
            {
                if (_PlatformInfo == null)
                {
                    _PlatformInfo = GetInstance();
                }
            }
        }
        return _PlatformInfo;
    }


    /// <summary>
    /// Get OS_NAME in platform info
    /// </summary>
    public abstract string GetPlatformOSName();

}
