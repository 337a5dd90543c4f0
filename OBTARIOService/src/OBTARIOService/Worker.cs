/*
 * Sets up file logging, initialises the platform layer and starts the command server when the
 * service runs. It then asks ProcessMonitor to start the app if the RunAsService setting is on. On
 * stop, it halts the monitor and the app before stopping the command server.
 */
using BusinessLogic;
using BusinessLogic.BKService;
using BusinessLogic.Interaction.Server;
using TALRORO.Common;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using System.ServiceProcess;
using System.Threading;

namespace OBTARIOService
{
    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        private CommandServer? cmdSver;

        public Worker(ILogger<Worker> logger)
        {
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // On a standard Windows install, CommonApplicationData is C:\ProgramData, giving
            // C:\ProgramData\WellaNo\TALROROTeamAnywhere\Service.
            string logRootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WellaNo", "TALROROTeamAnywhere", "Service");
            LogUtil.SetLogRoot(logRootDir);
            LogUtil.IsEnabled = true;
            // The root and the enabled flag are set before Start, so the first entries land in
            // that folder.
            LogUtil.Start();

            Version? ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            LogUtil.LogInfo($"Service started, ver={ver}");

            // The commands reach the keyboard, mouse and windows through this OS's platform assembly, beside the exe as the app's.
            PlatformAbstraction.PlatformManager.Initialize(PlatformAbstraction.PlatformManager.PlatformAssemblyName);

            //Start the service
            cmdSver = new CommandServer();
            // The returned task is not awaited, so startup goes on to the app check at once.
            cmdSver.StartAsync(false);
            

            //Check whether we need to start the application
            string exeName = "TALROROTeamAnywhere";
            AppDataPath.Instance.AssemName = exeName;

            if (AppDataPath.Instance.Setting.RunAsService)
            {
                BusinessLogic.BKService.ProcessMonitor.Instance.StartApp();
            }
        }

        public override Task StartAsync(CancellationToken cancellationToken)
        {
            LogUtil.LogInfo("Service override start.");
            return base.StartAsync(cancellationToken);
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            // The monitor is stopped before the app is stopped, and the command server is stopped
            // last.
            ProcessMonitor.Instance.StopMonitor();
            ProcessMonitor.Instance.StopApp();

            cmdSver.Stop();
            return base.StopAsync(cancellationToken);
        }
    }
}
