using System;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// Whether a server answers: a TCP connection to host (port 443 unless host says "name:port")
    /// within 5 seconds. The answer is kept for 30 seconds per host, so the watch loops don't open a
    /// connection each time they ask.
    /// </summary>
    public static class CheckRemoteServer
    {
        private static readonly TimeSpan CacheTime = TimeSpan.FromSeconds(30);
        private const int TimeoutMs = 5000;
        private static readonly ConcurrentDictionary<string, Tuple<DateTime, bool>> _cache = new ConcurrentDictionary<string, Tuple<DateTime, bool>>(StringComparer.OrdinalIgnoreCase);

        public static bool IfWorkwithCache(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            if (_cache.TryGetValue(host, out Tuple<DateTime, bool> cached) && DateTime.UtcNow - cached.Item1 < CacheTime)
            {
                return cached.Item2;
            }
            bool ok = IfWork(host);
            _cache[host] = Tuple.Create(DateTime.UtcNow, ok);
            return ok;
        }

        private static bool IfWork(string host)
        {
            if (!Uri.TryCreate("https://" + host, UriKind.Absolute, out Uri uri))
            {
                return false;
            }
            try
            {
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(TimeoutMs) && client.Connected;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogInfo("CheckRemoteServer " + host + ": " + ex.GetBaseException().Message);
                return false;
            }
        }
    }
}
