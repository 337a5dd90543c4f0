/*
 * HTTP handler that streams binary data back to the requester, in blocks pulled from a producer
 * registered under the request's Remote-CamID header. Another component adds an async handler to
 * NotifyGetBlock_eventHandlers for that ID; each call returns the next block, and a null or empty
 * block ends the stream. Exec and ExecAsync follow the same steps: the first blocks on each block,
 * and the second awaits it and also logs.
 */
using BusinessLogic.Interaction.Command.File;
using BusinessLogic.WebRTC.Transfer.util;
using TALRORO.Common.Util;
using System.Net;

namespace BusinessLogic.WebRTC.Transfer.http
{
    public class GET : FileCmdBase
    {
        /// <summary>
        /// Producer signature: each invocation returns the next block of bytes to send, or null or
        /// empty when there is no more.
        /// </summary>
        public delegate Task<byte[]> AsyncEventHandlerWithResult(object sender, EventArgs e);
        /// <summary>
        /// Keyed by Remote-CamID and shared by all requests, so the entry for an ID must be
        /// registered before the GET for that ID arrives.
        /// </summary>
        public static Dictionary<string, AsyncEventHandlerWithResult> NotifyGetBlock_eventHandlers = new Dictionary<string, AsyncEventHandlerWithResult>();
        public GET()
        {

        }
        public override bool Exec()
        {
            // A missing header or an empty value gets 400, and the response is closed before any
            // body is written.
            var remoteCamID = hCtx.Request.Headers["Remote-CamID"]!;
            if (string.IsNullOrEmpty(remoteCamID))
            {
                hCtx.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                hCtx.Response.StatusDescription = "Remote-CamID is required.";
                hCtx.Response.Close();
                return false;
            }

            // Get-Size is the number of bytes the caller expects, and it must parse as a positive
            // long.
            if (!long.TryParse(hCtx.Request.Headers["Get-Size"], out var needSendSize) || needSendSize <= 0)
            {
                hCtx.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                hCtx.Response.StatusDescription = "Invalid Get-Size";
                hCtx.Response.Close();
                return false;
            }

            // Chunked encoding lets the body be sent without knowing its length up front, and
            // KeepAlive false closes the connection after this one response.
            hCtx.Response.StatusCode = (int)HttpStatusCode.OK;
            hCtx.Response.StatusDescription = "OK";
            hCtx.Response.SendChunked = true;
            hCtx.Response.KeepAlive = false;
            hCtx.Response.ContentType = "application/octet-stream";

            long totalSent = 0;
            bool isSuccess = true;
            bool streamOpened = false;

            if (NotifyGetBlock_eventHandlers.TryGetValue(remoteCamID, out var eventHandler))
            {
                using (var outputStream = hCtx.Response.OutputStream)
                {
                    try
                    {
                        streamOpened = true;
                        // The loop runs until Get-Size bytes have been sent or the handler has no
                        // more data.
                        while (totalSent < needSendSize)
                        {
                            // Blocks on the producer's task. A block may overshoot Get-Size: with
                            // Get-Size 100 and two 64-byte blocks, 128 bytes go out and then the
                            // loop stops.
                            var result = eventHandler?.Invoke(this, null!).Result!;
                            if (result == null || result.Length == 0)
                                break;

                            // Flushing after each block pushes it to the client instead of leaving
                            // it buffered.
                            outputStream.Write(result, 0, result.Length);
                            outputStream.Flush();
                            totalSent += result.Length;
                        }
                    }
                    catch (Exception)
                    {
                        // A failure after writing has started cannot change the status already
                        // sent, so only the return value reports it.
                        isSuccess = false;
                    }
                }
            }
            else
            {
                // There is no producer for this ID, so the response is 404.
                hCtx.Response.StatusCode = (int)HttpStatusCode.NotFound;
                hCtx.Response.StatusDescription = "Source not found.";
                isSuccess = false;
            }

            // The 500 status applies only when the output stream was never opened, sending failed
            // and fewer bytes than requested went out. Once the stream has been used, the status
            // line has already been sent.
            if (!isSuccess && !streamOpened && totalSent < needSendSize)
            {
                // streamOpened is set before the first write, so this branch is reached only from
                // the not-found case above, and its 404 is replaced here by 500.
                hCtx.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                hCtx.Response.StatusDescription = "Incomplete data.";
            }

            hCtx.Response.Close();
            return isSuccess;
        }
        /// <summary>
        /// Async twin of Exec: it awaits each block, write and flush, and logs the total sent
        /// against Get-Size.
        /// </summary>
        public override async Task<bool> ExecAsync()
        {
            var remoteCamID = hCtx.Request.Headers["Remote-CamID"]!;
            if (string.IsNullOrEmpty(remoteCamID))
            {
                hCtx.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                hCtx.Response.StatusDescription = "Remote-CamID is required.";
                hCtx.Response.Close();
                return false;
            }

            if (!long.TryParse(hCtx.Request.Headers["Get-Size"], out var needSendSize) || needSendSize <= 0)
            {
                hCtx.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                hCtx.Response.StatusDescription = "Invalid Get-Size";
                hCtx.Response.Close();
                return false;
            }

            hCtx.Response.StatusCode = (int)HttpStatusCode.OK;
            hCtx.Response.StatusDescription = "OK";
            hCtx.Response.SendChunked = true;
            hCtx.Response.KeepAlive = false;
            hCtx.Response.ContentType = "application/octet-stream";

            long totalSent = 0;
            bool isSuccess = true;
            bool streamOpened = false;

            if (NotifyGetBlock_eventHandlers.TryGetValue(remoteCamID, out var eventHandler))
            {
                using (var outputStream = hCtx.Response.OutputStream)
                {
                    try
                    {
                        streamOpened = true;
                        while (totalSent < needSendSize)
                        {
                            var result = await eventHandler?.Invoke(this, null!)!;
                            if (result == null || result.Length == 0)
                                break;

                            await outputStream.WriteAsync(result, 0, result.Length);
                            await outputStream.FlushAsync();
                            totalSent += result.Length;
                        }
                        TransUtils.LogTest($"GET: Transfer sent total amount (totalSent/needSendSize ): {totalSent} / {needSendSize}");
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError("GET: Transfer sent error: " + ex.Message);
                        isSuccess = false;
                    }
                }
            }
            else
            {
                TransUtils.LogError("GET: Transfer sent: Source not found.");
                hCtx.Response.StatusCode = (int)HttpStatusCode.NotFound;
                hCtx.Response.StatusDescription = "Source not found.";
                isSuccess = false;
            }

            if (!isSuccess && !streamOpened && totalSent < needSendSize)
            {
                TransUtils.LogError("GET: Transfer sent: Incomplete data.");
                hCtx.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                hCtx.Response.StatusDescription = "Incomplete data.";
            }

            hCtx.Response.Close();
            return isSuccess;
        }
    }
}
