// Stand-in for the cloud API server (the host of Config.SecureUrlBase): answers the .aspx pages the
// cloud-drive and remote-control clients call, in their reply format (">RETURN_KEY=value<" lines,
// RETURN_STATUS 0 = OK, 1 = session invalid), from accounts it keeps in <data>/accounts.json (with
// each one's address book, "Contacts"), each account's files under <data>/files/<customerID>, and
// the shares, quick links, drop boxes and device access codes in <data>/records.json. It also serves
// the signalling stand-in's hub (stubs/SignalingHub) at /SignalRConnHub, as the real host does.
// Start: dotnet run --project stubs/CloudApi -- --urls http://127.0.0.1:5080 --data <dir> [--account user:password[:2fa]]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CloudApi
{
    public static class CloudApiServer
    {
        public static async Task Main(string[] args)
        {
            WebApplication app = Build(args);
            await app.RunAsync();
        }

        /// <summary>
        /// Builds and starts the server on url (e.g. http://127.0.0.1:0 for a free port; app.Urls
        /// then holds the real one), keeping its data under dataRoot; accounts are "user:password"
        /// or "user:password:2fa" (device check on log-on).
        /// </summary>
        public static WebApplication Start(string url, string dataRoot, params string[] accounts)
        {
            List<string> args = new List<string> { "--urls", url, "--data", dataRoot };
            if (accounts.Length > 0)
            {
                args.Add("--account");
                args.Add(string.Join(",", accounts));
            }
            WebApplication app = Build(args.ToArray());
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            string urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
            foreach (string u in urls.Split(';'))
            {
                // Only this machine is served.
                if (!new Uri(u).IsLoopback)
                {
                    throw new ArgumentException("The stand-in listens on 127.0.0.1 only: " + u);
                }
            }
            builder.WebHost.UseUrls(urls);
            string dataRoot = builder.Configuration["data"] ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CloudApiData");
            Store store = new Store(dataRoot);
            foreach (string account in (builder.Configuration["account"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = account.Split(':');
                store.EnsureAccount(parts[0], parts.Length > 1 ? parts[1] : "", parts.Length > 2 && parts[2] == "2fa");
            }
            // The remote-control client reaches its signalling hub on this same host.
            builder.Services.AddSignalR();
            WebApplication app = builder.Build();
            Pages pages = new Pages(store);
            pages.Map(app);
            app.MapHub<SignalingHub.StandIn.SignalRConnHub>("/SignalRConnHub");
            return app;
        }
    }
}
