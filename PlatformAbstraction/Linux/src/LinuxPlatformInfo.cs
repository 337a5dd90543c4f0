using System.Runtime.InteropServices;

namespace PlatformAbstraction.Linux;

public class LinuxPlatformInfo : PlatformInfo
{
    public override string GetPlatformOSName() => "Linux " + RuntimeInformation.OSDescription;
}
