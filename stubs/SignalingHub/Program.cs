// Stand-in for the remote-control signalling server: a SignalR hub at /SignalRConnHub on
// 127.0.0.1 that relays between clients by device ID. A device registers its IDs; a viewer's
// auth-code check goes to the device that holds the code and the device's answer comes back;
// offers, answers and candidates go to the device or viewer they are addressed to. It keeps no
// accounts and checks no password itself (the device does).
// Start: dotnet run --project stubs/SignalingHub -- <port>   (default 5090)
using SignalingHub.StandIn;

int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5090;
var app = RelayServer.Build(port);
app.Run();

namespace SignalingHub.StandIn
{
    using System.Collections.Concurrent;
    using Microsoft.AspNetCore.SignalR;

    public static class RelayServer
    {
        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSignalR();
            var app = builder.Build();
            app.MapHub<SignalRConnHub>("/SignalRConnHub");
            return app;
        }
    }

    public class SignalRConnHub : Hub
    {
        // device or viewer ID -> connection; device ID -> reported status
        private static readonly ConcurrentDictionary<string, string> Connections = new();
        private static readonly ConcurrentDictionary<string, int> Status = new();

        private const int Offline = 1;

        public async Task Register(string type, string[] ids, string name)
        {
            foreach (var id in ids)
            {
                Connections[id] = Context.ConnectionId;
                Status[id] = 1;
            }
            await Clients.Caller.SendAsync("Registed", true, ids);
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            foreach (var entry in Connections.Where(e => e.Value == Context.ConnectionId).ToList())
            {
                Connections.TryRemove(entry.Key, out _);
                Status[entry.Key] = 0;
            }
            return base.OnDisconnectedAsync(exception);
        }

        public void UpdateCameraStatus(string id, int status) => Status[id] = status;

        public Task GetCamStatus(string id) =>
            Clients.Caller.SendAsync("GotCamStatu", id, Status.TryGetValue(id, out int s) ? s.ToString() : "0");

        /// <summary>The caller's own registered ID, by which devices address it.</summary>
        public Task GetServerViewID(string camID) =>
            Clients.Caller.SendAsync("GotViewID", camID, Connections.FirstOrDefault(e => e.Value == Context.ConnectionId).Key ?? Context.ConnectionId);

        public Task CheckAuthCode(string authCode, string password, int action, string viewerID, string viewerName)
        {
            if (!string.IsNullOrEmpty(viewerID))
                Connections[viewerID] = Context.ConnectionId;
            if (!Connections.TryGetValue(authCode, out var device))
                return Clients.Caller.SendAsync("RemoteIDOnline", authCode, action, "offline");
            return Clients.Client(device).SendAsync("CheckAuthCodePassword", password, viewerID, authCode, viewerID, viewerName, action);
        }

        public Task AuthCodeResult(string viewerID, string authCode, int action, string msg) =>
            Connections.TryGetValue(viewerID, out var viewer)
                ? Clients.Client(viewer).SendAsync("RemoteIDOnline", authCode, action, msg)
                : Task.CompletedTask;

        public Task CloseAuthCodeCheck(string cameraID, string viewerID) =>
            Connections.TryGetValue(cameraID, out var device)
                ? Clients.Client(device).SendAsync("CloseAuthCodeCheck", cameraID, viewerID)
                : Task.CompletedTask;

        public Task SendMessage(string fromID, string toID, string payload)
        {
            Connections.TryAdd(fromID, Context.ConnectionId);
            return Connections.TryGetValue(toID, out var target)
                ? Clients.Client(target).SendAsync("ReceiveMessage", fromID, toID, payload)
                : Clients.Caller.SendAsync("FailToSendMsg", fromID, toID, Offline);
        }

        public void ReportRTCConnectionStatus(string status) =>
            Console.WriteLine($"RTC status from {Context.ConnectionId}: {status}");
    }
}
