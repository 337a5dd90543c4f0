using System;
using System.ServiceProcess;

namespace TALRORO.DriveMapping.Code.WebDAV.Service
{
    /// <summary>
    /// The local drive proxy, whether it runs as the Windows service (WindowsService) or as an
    /// ordinary process on its own port (NonServiceProcess).
    /// </summary>
    public interface IServiceInterface
    {
        ServiceControllerStatus Status { get; }

        void Start();

        void Stop();

        void WaitForStatus(ServiceControllerStatus desiredStatus);

        void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);
    }
}
