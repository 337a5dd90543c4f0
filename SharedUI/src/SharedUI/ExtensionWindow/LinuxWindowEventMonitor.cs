/*
 * Implements IWindowEventMonitor with empty start and stop methods, so calling either has no
 * effect.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using PlatformAbstraction.EventArgu;

namespace SharedUI.ExtensionWindow
{
    public class LinuxWindowEventMonitor : IWindowEventMonitor
    {

        public void StartMonitoring()
        {
        }

        public void StopMonitoring()
        {
        }
    }
}
