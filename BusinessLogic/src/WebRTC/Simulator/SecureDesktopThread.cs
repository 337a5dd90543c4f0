using System.Runtime.InteropServices;
using System.Text.Json;
using PlatformAbstraction;
using TALRORO.Common.Util;

namespace BusinessLogic.WebRTC.Simulator
{
    /// <summary>
    /// Plays one input event (EventData as JSON, with the browser's event names and MouseEvent.button
    /// numbers as SubType) through the platform's KeyMouseSimulator on a thread of its own. On
    /// Windows that thread first moves to the desktop that takes input, which is the secure desktop
    /// (Winlogon) while it is shown.
    /// </summary>
    public static class SecureDesktopThread
    {
        public static void SendInSecureDesktop(string data)
        {
            EventData eventData = JsonSerializer.Deserialize<EventData>(data);
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                IntPtr desktop = IntPtr.Zero;
                try
                {
                    if (OperatingSystem.IsWindows())
                    {
                        desktop = OpenInputDesktop(0, false, GENERIC_ALL);
                        SetThreadDesktop(desktop);
                    }
                    Simulate(PlatformManager.GetKeyMouseSimulator(), eventData);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    if (desktop != IntPtr.Zero)
                    {
                        CloseDesktop(desktop);
                    }
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                LogUtil.LogError("SendInSecureDesktop: " + error.Message);
                throw error;
            }
        }

        private static void Simulate(KeyMouseSimulator simulator, EventData eventData)
        {
            switch (eventData.EventType?.ToLowerInvariant())
            {
                case "keydown":
                    simulator.SimulateKeyDown(eventData);
                    break;
                case "keyup":
                    simulator.SimulateKeyUp(eventData);
                    break;
                case "mousemove":
                    simulator.MoveMouse(eventData);
                    break;
                case "click":
                    simulator.SimulateClick(eventData);
                    break;
                case "wheel":
                    simulator.SimulateWHEELMove(eventData);
                    break;
                case "mousedown":
                    if (eventData.SubType == "2") simulator.SimulateRightDown(eventData);
                    else if (eventData.SubType == "1") simulator.SimulateMiddleDown(eventData);
                    else simulator.SimulateMouseLeftDown(eventData);
                    break;
                case "mouseup":
                    if (eventData.SubType == "2") simulator.SimulateRightUp(eventData);
                    else if (eventData.SubType == "1") simulator.SimulateMiddleUp(eventData);
                    else simulator.SimulateMouseLeftUp(eventData);
                    break;
                default:
                    throw new ArgumentException("Unknown input event: " + eventData.EventType);
            }
        }

        private const uint GENERIC_ALL = 0x10000000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr OpenInputDesktop(uint flags, bool inherit, uint access);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetThreadDesktop(IntPtr desktop);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseDesktop(IntPtr desktop);
    }
}
