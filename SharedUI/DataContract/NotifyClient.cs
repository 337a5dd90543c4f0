using DataContract.ClientProxy;
using DataContract.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TALRORO.Common.Util;

namespace DataContract
{
    /// <summary>
    /// The client's end of the proxy's push channel. ConnectToProxy opens a TCP connection to the
    /// proxy and sends the request line "NOTIFY / HTTP/1.1" and a blank line, as the proxy's other
    /// commands start; from then on both sides send one CommandBase a line, as JSON, its Command
    /// property naming its type. A received message goes to the handler of its type, on the
    /// reading thread, unless it answers a request that SendMessageWithSession waits for.
    /// </summary>
    public class NotifyClient
    {
        public Action<TransferItem> NewTransferItemHandler;
        public Action<StopTransfer> StopTransferHandler;
        public Action<EncryptionKeyMessage> EnterEncKeyHandler;
        public Action<LockUnlockMessage> LockUnlockMessageHandler;
        public Action<RefreshExplorerMessage> RefreshExplorerMessageHandler;
        public Action<ServiceMonitoringMessage> ServiceMonitoringMessageHandler;
        public Action<LongPathMessage> LongPathMessageHandler;
        /// <summary>The proxy closed the connection (not called after Close).</summary>
        public Action RemoteClosedHandler;

        private static readonly Dictionary<string, Type> _messageTypes = new Dictionary<string, Type>();
        private readonly object _locker = new object();
        private readonly Dictionary<string, Action<CommandBase>> _waiting = new Dictionary<string, Action<CommandBase>>();
        private TcpClient _client;
        private StreamWriter _writer;
        private bool _closed;

        static NotifyClient()
        {
            foreach (Type t in new[] { typeof(TransferItem), typeof(StopTransfer), typeof(EncryptionKeyMessage), typeof(LockUnlockMessage),
                typeof(RefreshExplorerMessage), typeof(ServiceMonitoringMessage), typeof(LongPathMessage) })
            {
                _messageTypes[t.Name] = t;
            }
        }

        /// <summary>Connects and starts reading; false (and logged) when the proxy can't be reached.</summary>
        public bool ConnectToProxy(string host, int port)
        {
            try
            {
                TcpClient client = new TcpClient();
                client.Connect(host, port);
                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                writer.Write("NOTIFY / HTTP/1.1\r\n\r\n");
                lock (_locker)
                {
                    _client = client;
                    _writer = writer;
                    _closed = false;
                }
                Thread reader = new Thread(() => ReadMessages(new StreamReader(stream, Encoding.UTF8))) { IsBackground = true, Name = "NotifyClient" };
                reader.Start();
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.LogError($"NotifyClient: can't connect to {host}:{port}, {ex.Message}");
                return false;
            }
        }

        /// <summary>Sends msg to the proxy; when not connected, or the write fails, it is logged and dropped.</summary>
        public void SendMessage<T>(T msg) where T : CommandBase
        {
            Send(msg);
        }

        /// <summary>
        /// Sends msg under the session sesID. With a timeout (ms, -1 for none) it waits for the
        /// proxy's message of the same session and returns it, null when none came in time; with 0
        /// it returns null at once.
        /// </summary>
        public CommandBase SendMessageWithSession(CommandBase msg, string sesID, int timeout)
        {
            msg.SesID = sesID;
            if (timeout == 0)
            {
                SendMessage(msg);
                return null;
            }
            CommandBase answer = null;
            // Not disposed: an answer that comes just after the timeout may still set it.
            ManualResetEvent received = new ManualResetEvent(false);
            lock (_locker)
            {
                _waiting[sesID ?? string.Empty] = (a) => { answer = a; received.Set(); };
            }
            try
            {
                if (Send(msg))
                {
                    received.WaitOne(timeout);
                }
            }
            finally
            {
                lock (_locker)
                {
                    _waiting.Remove(sesID ?? string.Empty);
                }
            }
            return answer;
        }

        /// <summary>SendMessageWithSession that waits for the answer, by default up to 30 s.</summary>
        public CommandBase SendMessageWithAnswer(CommandBase msg, string sesID, int timeout = 30000)
        {
            return SendMessageWithSession(msg, sesID, timeout);
        }

        public void Close()
        {
            lock (_locker)
            {
                _closed = true;
                _writer = null;
                _client?.Close();
                _client = null;
            }
        }

        private bool Send(CommandBase msg)
        {
            string line = JsonConvert.SerializeObject(msg);
            try
            {
                lock (_locker)
                {
                    if (_writer == null)
                    {
                        LogUtil.LogError("NotifyClient: not connected, " + msg.Command + " dropped");
                        return false;
                    }
                    _writer.WriteLine(line);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("NotifyClient: " + msg.Command + " not sent, " + ex.Message);
                return false;
            }
        }

        private void ReadMessages(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        Dispatch(line);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!_closed)
                {
                    LogUtil.LogError("NotifyClient: " + ex.Message);
                }
            }
            if (!_closed)
            {
                RemoteClosedHandler?.Invoke();
            }
        }

        private void Dispatch(string line)
        {
            try
            {
                if (!line.StartsWith("{"))
                {
                    return; // the proxy's status line to the request
                }
                JObject obj = JObject.Parse(line);
                if (!_messageTypes.TryGetValue((string)obj["Command"] ?? string.Empty, out Type type))
                {
                    LogUtil.LogError("NotifyClient: unknown message " + line);
                    return;
                }
                CommandBase msg = (CommandBase)obj.ToObject(type);
                msg.NotifyClient = this;
                Action<CommandBase> answer = null;
                lock (_locker)
                {
                    if (msg.SesID != null)
                    {
                        _waiting.TryGetValue(msg.SesID, out answer);
                    }
                }
                if (answer != null)
                {
                    answer(msg);
                    return;
                }
                switch (msg)
                {
                    case TransferItem m: NewTransferItemHandler?.Invoke(m); break;
                    case StopTransfer m: StopTransferHandler?.Invoke(m); break;
                    case EncryptionKeyMessage m: EnterEncKeyHandler?.Invoke(m); break;
                    case LockUnlockMessage m: LockUnlockMessageHandler?.Invoke(m); break;
                    case RefreshExplorerMessage m: RefreshExplorerMessageHandler?.Invoke(m); break;
                    case ServiceMonitoringMessage m: ServiceMonitoringMessageHandler?.Invoke(m); break;
                    case LongPathMessage m: LongPathMessageHandler?.Invoke(m); break;
                }
            }
            catch (Exception ex)
            {
                // A bad message or a failing handler doesn't stop the channel.
                LogUtil.LogError("NotifyClient: " + ex.Message);
            }
        }
    }
}
