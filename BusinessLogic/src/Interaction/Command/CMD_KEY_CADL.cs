using System.Runtime.InteropServices;
using TALRORO.Common.Util;
using Microsoft.Win32;

namespace BusinessLogic.Interaction.Command;

[CommandHandler("CMD_KEY_CADL")]
public class CMD_KEY_CADL : CommandHandler
{
    private static IntPtr sasLibrary = IntPtr.Zero;
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr LoadLibrary(string lpFileName);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool FreeLibrary(IntPtr hModule);
    
    private static SendSASDelegate _SendSAS = null;

    public override CmdResult Execute()
    {
        if (sasLibrary == IntPtr.Zero)
        {
            LogUtil.LogInfo("sasLibrary is null");
            sasLibrary = LoadLibrary("sas.dll");
            if (sasLibrary != IntPtr.Zero)
            {
                LogUtil.LogInfo("sasLibrary loaded");
                IntPtr ptr = GetProcAddress(sasLibrary, "SendSAS");
                if (ptr != IntPtr.Zero)
                {
                    LogUtil.LogInfo("sasLibrary ProcAddress != Zero");
                    _SendSAS = (SendSASDelegate)Marshal.GetDelegateForFunctionPointer(
                        ptr, typeof(SendSASDelegate));
                }
                else
                {
                    LogUtil.LogInfo("sasLibrary ProcAddress == Zero");
                }
            }
        }

        if (_SendSAS != null)
        {
            RegistryKey key = null;
            int SoftwareSASGeneration = 0;
            object SoftwareSASGenerationValue = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", true);
                SoftwareSASGenerationValue = key.GetValue("SoftwareSASGeneration");
                if (SoftwareSASGenerationValue != null)
                {
                    int.TryParse(SoftwareSASGenerationValue.ToString(), out SoftwareSASGeneration);
                }

                switch (SoftwareSASGeneration)
                {
                    case 1:
                    case 3:
                        break;
                    default:
                        key.SetValue("SoftwareSASGeneration", 1, RegistryValueKind.DWord);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }

            _SendSAS(false);

            try
            {
                if (key != null && SoftwareSASGeneration != 1 && SoftwareSASGeneration != 3)
                {
                    key.SetValue("SoftwareSASGeneration", SoftwareSASGeneration, RegistryValueKind.DWord);
                }

                if (key != null)
                {
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }

            LogUtil.LogInfo("sasLibrary _SendSAS is called.");
        }

        return new CmdResult() { Code = 0 };
    }

    //调用的sas.dll函数
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate void SendSASDelegate(bool asUser);
}
