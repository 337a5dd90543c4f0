using System;
using System.ServiceProcess;

namespace TALRORO.DriveMapping.Code.WebDAV.Service
{
    /// <summary>
    /// The proxy installed as a Windows service.
    /// </summary>
    public class WindowsService : IServiceInterface
    {
        private readonly ServiceController _controller;

        public WindowsService(ServiceController controller)
        {
            _controller = controller;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                _controller.Refresh();
                return _controller.Status;
            }
        }

        public void Start()
        {
            _controller.Start();
        }

        public void Stop()
        {
            _controller.Stop();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            _controller.WaitForStatus(desiredStatus);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            _controller.WaitForStatus(desiredStatus, timeout);
        }
    }
}
