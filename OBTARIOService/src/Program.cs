using Microsoft.Extensions.Hosting.WindowsServices;
using OBTARIOService;

internal class Program
{
    static void Main(string[] args)
    {
        // The service name set here has to match the name the service is installed under for the
        // service control manager to start it.
        IHost host = Host.CreateDefaultBuilder(args)
            .UseWindowsService(options =>
            {
                options.ServiceName = "WellaNoTeamAnywhereSvc";
            })
            .ConfigureServices(services =>
            {
                // Register the background service
                services.AddHostedService<Worker>();
                
                // Register the custom Windows service lifetime; elsewhere, as UseWindowsService does,
                // the host keeps its console lifetime.
                if (WindowsServiceHelpers.IsWindowsService())
                {
                    services.AddSingleton<IHostLifetime, CustomWindowsServiceLifetime>();
                }
            })
            .Build();

        host.Run();
    }
}
