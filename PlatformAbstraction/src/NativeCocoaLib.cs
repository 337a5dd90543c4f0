/*
 * Abstract native hooks for dock clicks, quit handling, app nap, user name, secure display
 * windows, display info and screen locking. GetInstance has PlatformManager build a new object of
 * the one concrete subclass in the loaded platform assembly on each call.
 */
namespace PlatformAbstraction;
using System.Net.NetworkInformation;
using Avalonia;

public abstract class NativeCocoaLib
{
    public delegate void DockClickDelegate();
    public delegate void QuitHandlerDelegate();

    /// <summary>
    /// These stay null until assigned; this class itself neither sets nor invokes either delegate.
    /// </summary>
    public DockClickDelegate dockClickHandler;
    public QuitHandlerDelegate quitHandlerDelegate;

    public NativeCocoaLib()
    {
    }

    public abstract void RegisterDockClickCallbackFun(DockClickDelegate callback);
    public abstract void RegisterQuitHandlerDelegate(QuitHandlerDelegate callback);

    public abstract void PreventAppNapWhenMinimize();

    public abstract string GetUserName();

    public abstract string GetScureDisplayWindowIDs();

    public abstract void OpenCurrentSecureDisplay(string path);

    public abstract string GetDisplaysInfo();

    public abstract void CloseCurrentSecureDisplay();

    public abstract void LockOSScreen();
    
    public static NativeCocoaLib GetInstance()
    {
        return PlatformManager.GetClassInstance<NativeCocoaLib>();
    }
}
