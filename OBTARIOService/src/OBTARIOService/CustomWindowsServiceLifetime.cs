/*
 * Runs the program as a Windows service whose lifetime opts in to pause, continue, shutdown,
 * session-change and power notifications. Apart from session changes, the overrides just pass
 * through to the base lifetime. Each session change is logged and handed to the
 * SecureDisplayHelper singleton. On logon or remote-control sessions it may also launch the secure
 * display executable. That singleton holds the state shared here: whether timer launch is allowed,
 * the session-change flag and the launched process ID.
 */
using BusinessLogic;
using BusinessLogic.Interaction.Server;
using TALRORO.Common.Util;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Options;
using System.ServiceProcess;

namespace OBTARIOService;

public class CustomWindowsServiceLifetime : WindowsServiceLifetime
{
    public CustomWindowsServiceLifetime(IHostEnvironment environment, IHostApplicationLifetime applicationLifetime, ILoggerFactory loggerFactory, IOptions<HostOptions> optionsAccessor)
        : base(environment, applicationLifetime, loggerFactory, optionsAccessor)
    {
        // These flags decide which notifications the service control manager delivers; without
        // CanHandleSessionChangeEvent, OnSessionChange below would never run.
        CanPauseAndContinue = true;
        CanShutdown = true;
        CanHandleSessionChangeEvent = true;
        CanHandlePowerEvent = true;
    }

    protected override void OnStart(string[] args)
    {
        base.OnStart(args);
    }

    

    protected override void OnPause()
    {
        base.OnPause();
    }

    protected override void OnContinue()
    {
        base.OnContinue();
    }

    protected override void OnShutdown()
    {
        base.OnShutdown();
    }

    protected override void OnSessionChange(SessionChangeDescription changeDescription)
    {
        LogUtil.LogInfo($"Session change: {changeDescription.Reason}, Session ID: {changeDescription.SessionId}");

        // Handle session change logic here
        SecureDisplayHelper.Instance.OnSessionChange(changeDescription.Reason);

        // The helper is told of the change before any launch is tried, and the base handler runs
        // last.
        OpenSecureDisplay(changeDescription);

        base.OnSessionChange(changeDescription);
    }

    private void OpenSecureDisplay(SessionChangeDescription changeDescription)
    {
        if (SecureDisplayHelper.Instance.AllowOpenSDPViaTimer)
        {
            // Only these two reasons launch the display; any other reason, such as a logoff, only
            // reaches the helper call above.
            if (changeDescription.Reason == SessionChangeReason.SessionRemoteControl || changeDescription.Reason == SessionChangeReason.SessionLogon)
            {
                SecureDisplayHelper.Instance.IsSessionChange = true;
                //Start the SP application
                string spPath = FileSystemUtil.GetAppInstallationPath() + "\\DHQTASecureDisplay.exe";
                try
                {
                    LogUtil.LogInfo($"Open the secure display via timer");
                    // 60 * 1000 gives 60000, sent unchanged as the TimerInterval parameter.
                    int timeInterval = 60 * 1000;

                    // Parameters are Key:value pairs joined by '|', with each enum sent as its
                    // integer value.
                    string paras = $"EVROVIACommandType:{(int)CommandType.OpenDisplayAppOnSessionChangeViaTimer}|WindowStationType:{(int)BusinessLogic.Interaction.Msg.WindowStationType.Default}|TimerInterval:{timeInterval}";
                    TALRORO.Common.Util.Windows.LaunchProcess.Launch(spPath, paras, "system", "default");
                    // The ID is read from LaunchProcess right after Launch returns and kept on the
                    // helper.
                    SecureDisplayHelper.Instance.SecureDisplayID = TALRORO.Common.Util.Windows.LaunchProcess.ProcessId;
                    LogUtil.LogInfo($"Create a new secure display: {SecureDisplayHelper.Instance.SecureDisplayID}");
                    SecureDisplayHelper.Instance.ResetSessionChangeReason();
                }
                catch (Exception ex)
                {
                    LogUtil.LogInfo("Unable to open the secure display. " + ex.Message);
                    // The reason is reset on both success and failure, so a failed launch does not
                    // leave it set.
                    SecureDisplayHelper.Instance.ResetSessionChangeReason();
                }
            }
        }
    }

    protected override void OnCustomCommand(int command)
    {
        base.OnCustomCommand(command);
    }
}
