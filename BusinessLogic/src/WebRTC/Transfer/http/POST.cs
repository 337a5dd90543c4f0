/*
 * HTTP handler that reads the whole request body into memory and hands it, as one byte array, to
 * the handler registered for the request's Remote-CamID in NewBinData_eventHandlers. It answers
 * 400 "No handler." when the header is missing or no handler is registered for it, 500 when
 * reading or the handler throws, and 200 after the handler returns.
 */
using BusinessLogic.Interaction.Command.File;
using BusinessLogic.WebRTC.Transfer.util;
using System.Net;

namespace BusinessLogic.WebRTC.Transfer.http
{
    public class POST : FileCmdBase
    {
        public POST()
        {

        }

        public override bool Exec()
        {
            try
            {
                using (var infStream = hCtx.Request.InputStream)
                using (var streamOutput = new MemoryStream())
                {
                    // The body is copied in 32 KB reads until the stream ends, so its full size is
                    // held in memory before dispatch; the header is checked only after this.
                    byte[] buffer = new byte[32768];
                    int bytesRead;

                    while ((bytesRead = infStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        streamOutput.Write(buffer, 0, bytesRead);
                    }
                    byte[] binData = streamOutput.ToArray();
                    var remoteCamID = hCtx.Request.Headers["Remote-CamID"];
                    if (string.IsNullOrEmpty(remoteCamID))
                    {
                        TransUtils.LogError("[Post Exec] Remote-CamID is empty");
                        hCtx.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                        hCtx.Response.StatusDescription = "No handler.";
                        hCtx.Response.Close();
                        return false;
                    }

                    // The handler runs synchronously on this request, so the 200 is sent only
                    // after it returns. A key whose handler is null still gets 200.
                    if (NewBinData_eventHandlers.TryGetValue(remoteCamID, out var eventHandler))
                    {
                        if (eventHandler != null)
                        {
                            eventHandler.Invoke(this, binData);
                        }
                    }
                    else
                    {
                        hCtx.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                        hCtx.Response.StatusDescription = "No handler.";
                        hCtx.Response.Close();
                        TransUtils.LogError($"[Post Exec] No handler found for Remote-CamID: {remoteCamID}");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                TransUtils.LogError($"[Post Exec] Error: {ex.Message}");
                if (hCtx.Response != null)
                {
                    hCtx.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    hCtx.Response.StatusDescription = "Internal Server Error";
                    hCtx.Response.Close();
                }
                return false;
            }
            hCtx.Response.StatusCode = 200;
            hCtx.Response.StatusDescription = "ok";
            hCtx.Response.Close();
            return true;
        }

        /// <summary>
        /// Receivers keyed by Remote-CamID; each must be added before POSTs for that ID arrive.
        /// </summary>
        public static Dictionary<string, EventHandler<byte[]>> NewBinData_eventHandlers = new Dictionary<string, EventHandler<byte[]>>();
    }
}
