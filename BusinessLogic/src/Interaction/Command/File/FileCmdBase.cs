using System.Net;

namespace BusinessLogic.Interaction.Command.File;

/// <summary>
/// A handler that answers the HTTP request itself (status, body, Close) through hCtx; the command
/// server finds it as "&lt;folder&gt;/&lt;class&gt;", e.g. http/GET.
/// </summary>
public abstract class FileCmdBase
{
    public HttpListenerContext hCtx { get; set; }

    public abstract bool Exec();

    public virtual Task<bool> ExecAsync()
    {
        return Task.FromResult(Exec());
    }
}
