/*
 * Abstract bridge to a service that starts and stops it, sets path permissions, reports login and
 * sandbox state, sets plist run-at-load and wakes the display asynchronously. GetInstance builds a
 * new subclass instance per call.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace PlatformAbstraction;

public abstract class XPCBridge
{
    public XPCBridge()
    {
    }

    public abstract void StartService();
    public abstract void StopService();
    public abstract void SetPathPermission(string path);
    public abstract bool IsUserLoggedIn();
    public abstract void SetRunAtLoadOfPlist(String path, int runAtLoad);

    public abstract Task<string> DisplayWake(int time);

    public abstract bool IsAppSandbox();

     public static XPCBridge GetInstance()
     {
         return PlatformManager.GetClassInstance<XPCBridge>();
     }
}
