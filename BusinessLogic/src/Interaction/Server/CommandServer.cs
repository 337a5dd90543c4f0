using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using BusinessLogic.Interaction.Command;
using BusinessLogic.Interaction.Command.File;
using TALRORO.Common.Util;

namespace BusinessLogic.Interaction.Server;

/// <summary>
/// The local HTTP command server on 127.0.0.1. It listens on the first free one of its two ports
/// (41960, else 41961). A request to /CMD_… runs the [CommandHandler("CMD_…")] class with the body as
/// InData and gets its CmdResult back as JSON; /http/GET and /http/POST go to the transfer's
/// FileCmdBase handlers, which answer the request themselves. A server set to SetUsePortForTrans
/// takes the handler from the request's method instead (GET → http/GET, POST → http/POST).
/// An unknown command gets 404 and a failing one 500, both with a CmdResult of Code -1.
/// </summary>
public class CommandServer
{
    private static readonly Dictionary<string, Type> _commandHandlers = new Dictionary<string, Type>();
    private static readonly Dictionary<string, Type> _fileHandlers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

    private int[] _ports = { 41960, 41961 };
    private bool _usePortForTrans = false;
    private HttpListener _listener;

    /// <summary>Called with the port once a restarted server listens.</summary>
    public Action<int> OnRestartCompleted { get; set; }

    /// <summary>The port listened on, 0 before a start.</summary>
    public int Port { get; private set; }

    static CommandServer()
    {
        foreach (Type type in typeof(CommandServer).Assembly.GetTypes())
        {
            if (type.IsAbstract)
            {
                continue;
            }
            CommandHandlerAttribute attr = type.GetCustomAttribute<CommandHandlerAttribute>();
            if (attr != null && typeof(CommandHandler).IsAssignableFrom(type))
            {
                _commandHandlers[attr.Command] = type;
            }
            else if (typeof(FileCmdBase).IsAssignableFrom(type))
            {
                _fileHandlers[type.Namespace.Substring(type.Namespace.LastIndexOf('.') + 1) + "/" + type.Name] = type;
            }
        }
    }

    public void SetPorts(int port, int backupPort)
    {
        _ports = new[] { port, backupPort };
    }

    public void SetUsePortForTrans()
    {
        _usePortForTrans = true;
    }

    /// <summary>
    /// Listens on the first free port before it returns; the task returned ends when the server stops.
    /// </summary>
    public Task StartAsync(bool isRestart)
    {
        foreach (int port in _ports)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException ex)
            {
                LogUtil.LogError($"Command server: port {port} is not free, {ex.Message}");
                listener.Close();
                continue;
            }

            _listener = listener;
            Port = port;
            LogUtil.LogInfo($"Command server listens on 127.0.0.1:{port}");
            if (isRestart)
            {
                OnRestartCompleted?.Invoke(port);
            }
            return ListenAsync(listener);
        }

        LogUtil.LogError("Command server: none of the ports " + string.Join(",", _ports) + " is free.");
        return Task.CompletedTask;
    }

    public void Stop()
    {
        HttpListener listener = _listener;
        _listener = null;
        if (listener != null)
        {
            listener.Close();
            LogUtil.LogInfo($"Command server on port {Port} stopped");
        }
    }

    private async Task ListenAsync(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = await listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                break;
            }
            _ = Task.Run(() => HandleAsync(ctx));
        }
    }

    private async Task HandleAsync(HttpListenerContext ctx)
    {
        string name = _usePortForTrans ? "http/" + ctx.Request.HttpMethod : ctx.Request.Url.AbsolutePath.Trim('/');
        try
        {
            if (_fileHandlers.TryGetValue(name, out Type fileType))
            {
                FileCmdBase fileCmd = (FileCmdBase)Activator.CreateInstance(fileType);
                fileCmd.hCtx = ctx;
                await fileCmd.ExecAsync();
                return;
            }

            CmdResult result;
            if (!_usePortForTrans && _commandHandlers.TryGetValue(name, out Type type))
            {
                CommandHandler handler = (CommandHandler)Activator.CreateInstance(type, true);
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    handler.InData = await reader.ReadToEndAsync();
                }
                try
                {
                    result = handler.Execute();
                }
                catch (Exception ex)
                {
                    LogUtil.LogError($"Command {name} failed: {ex}");
                    ctx.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    result = new CmdResult() { Code = -1, Message = ex.Message };
                }
            }
            else
            {
                LogUtil.LogError($"Unknown command: {name}");
                ctx.Response.StatusCode = (int)HttpStatusCode.NotFound;
                result = new CmdResult() { Code = -1, Message = "Unknown command: " + name };
            }

            byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(result));
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = body.Length;
            await ctx.Response.OutputStream.WriteAsync(body);
            ctx.Response.Close();
        }
        catch (Exception ex)
        {
            LogUtil.LogError($"Command server: {name}: {ex.Message}");
            ctx.Response.Abort();
        }
    }
}
