/*
 * Subscribes to Windows suspend and resume notifications through Powrprof.dll and turns the two
 * resume events into the managed HandlePowerState event. PowerStateChangeRegister fills a
 * subscription struct with a static callback, copies it to unmanaged memory and registers it. The
 * returned handle is kept in static state for PowerStateChangeUnregister, which releases both the
 * registration and that memory. The callback logs every notification type but raises the event
 * only for automatic and user-triggered resume. All state is static and shared across the process.
 */
using TALRORO.Common.Util;
using System;
using System.Runtime.InteropServices;

namespace BusinessLogic.Utils
{
    public class PowerManager
    {
        /// <summary>
        /// Sequential layout keeps the fields in native order: a callback pointer followed by a
        /// context pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            public PowerManager.DeviceNotifyCallbackRoutine Callback;
            public IntPtr Context;
        }

        /// <summary>
        /// Handle returned by registration; IntPtr.Zero means there is nothing to unregister.
        /// </summary>
        private static IntPtr registrationHandle;
        private static IntPtr pRecipient;
        /// <summary>
        /// Kept in a static field so the callback delegate inside it stays referenced while native
        /// code may still call it.
        /// </summary>
        private static DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient;

        // Define necessary constants
        private const int WM_POWERBROADCAST = 0x0218; // 定义Windows消息 // 定义电源管理广播事件常量
        /// <summary>
        /// Power broadcast event codes compared against the callback's type argument.
        /// </summary>
        private const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;
        /// <summary>
        /// Flag telling the registration API that the recipient is a callback structure.
        /// </summary>
        private const int DEVICE_NOTIFY_CALLBACK = 2;

        [DllImport("Powrprof.dll", SetLastError = true)]
        static extern uint PowerRegisterSuspendResumeNotification(uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS receipient, ref IntPtr registrationHandle);
        [DllImport("Powrprof.dll", SetLastError = true)]
        static extern uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);

        /// <summary>
        /// Only the two resume cases are passed on to subscribers.
        /// </summary>
        public enum PowerChangedState
        {
            RESUMEAUTOMATIC = 0,
            RESUMESUSPEND = 1
        }

        /// <summary>
        /// Raised with a null sender from inside the native callback.
        /// </summary>
        public static event EventHandler<PowerChangedState> HandlePowerState;

        /// <summary>
        /// 注册电源模式改变事件
        /// </summary>
        public static void PowerStateChangeRegister()
        {
            registrationHandle = IntPtr.Zero;
            recipient = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS();
            recipient.Callback = DeviceNotifyCallback; // 设置回调函数
            recipient.Context = IntPtr.Zero; // 设置回调函数的参数

            // Copy the parameters into unmanaged memory
            pRecipient = Marshal.AllocHGlobal(Marshal.SizeOf(recipient));
            Marshal.StructureToPtr(recipient, pRecipient, false);

            // A nonzero result means failure; the logged code comes from GetLastWin32Error.
            var res = PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK, ref recipient, ref registrationHandle);
            if (res != 0)
            {
                LogUtil.LogInfo("Error registering for power notifications: " + Marshal.GetLastWin32Error().ToString());
            }
            else
            {
                LogUtil.LogInfo("Successfully Registered for power notifications!");
            }
        }

        /// <summary>
        /// Managed shape of the native callback: context, event type and setting pointer, returning
        /// an int to the system.
        /// </summary>
        public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

        // 回调函数，用来处理接收到的电源模式改变消息
        static int DeviceNotifyCallback(IntPtr context, int type, IntPtr setting)
        {
            // Unrecognised event types fall to the default branch and are only logged.
            switch (type)
            {
                case PBT_APMPOWERSTATUSCHANGE:
                    {
                        LogUtil.LogInfo("\t 1. Power status has changed.");
                        break;
                    }
                case PBT_APMRESUMEAUTOMATIC:
                    {
                        // A user-triggered resume is followed by PBT_APMRESUMESUSPEND, so
                        // subscribers may receive both states for one wake-up.
                        HandlePowerState?.Invoke(null, PowerChangedState.RESUMEAUTOMATIC);
                        LogUtil.LogInfo("\t 2. Operation is resuming automatically from a low-power state.This message is sent every time the system resumes.");
                        break;
                    }
                case PBT_APMRESUMESUSPEND:
                    {
                        HandlePowerState?.Invoke(null, PowerChangedState.RESUMESUSPEND);
                        LogUtil.LogInfo("\t 3. Operation is resuming from a low-power state." +
                            "This message is sent after PBT_APMRESUMEAUTOMATIC if the resume is triggered by user input, such as pressing a key.");
                        break;
                    }
                case PBT_APMSUSPEND:
                    {
                        LogUtil.LogInfo("\t 4. System is suspending operation.");
                        break;
                    }
                case PBT_POWERSETTINGCHANGE:
                    {
                        LogUtil.LogInfo("\t 5. A power setting change event has been received. ");
                        break;
                    }
                default:
                    {
                        LogUtil.LogInfo(" 6. unknown");
                        break;
                    }
            }
            return 0; // return value is ignored
        }

        public static void PowerStateChangeUnregister()
        {
            // Zeroing the handle here and the pointer below makes a repeated call, or a call with
            // no prior registration, do nothing.
            if (registrationHandle != IntPtr.Zero)
            {
                var res = PowerUnregisterSuspendResumeNotification(registrationHandle);
                if (res != 0)
                {
                    LogUtil.LogInfo("Error unregistering power notifications: " + Marshal.GetLastWin32Error().ToString());
                }
                else
                {
                    LogUtil.LogInfo("Successfully unregistered power notifications.");
                }
                registrationHandle = IntPtr.Zero;
            }

            if (pRecipient != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pRecipient);
                pRecipient = IntPtr.Zero;
            }
        }
    }
}
