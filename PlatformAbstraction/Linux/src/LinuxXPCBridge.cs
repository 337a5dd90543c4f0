using System;
using System.Threading.Tasks;

namespace PlatformAbstraction.Linux;

/// <summary>
/// The macOS helper-service bridge on Linux: there are no launch agents, no sandbox and no XPC
/// service, so the calls the options pages make unconditionally do nothing here (autorun goes
/// through RegistryHelper's XDG autostart entry).
/// </summary>
public class LinuxXPCBridge : XPCBridge
{
    public override void StartService() { }
    public override void StopService() { }
    public override void SetPathPermission(string path) { }
    public override bool IsUserLoggedIn() => true;
    public override void SetRunAtLoadOfPlist(String path, int runAtLoad) { }
    public override Task<string> DisplayWake(int time) => Task.FromResult(string.Empty);
    public override bool IsAppSandbox() => false;
}
