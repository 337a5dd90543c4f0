using Metis.WebUI.Shared.Workers;

namespace Blazor.Tests
{
    /// <summary>
    /// The idle-session timer: keep-alive while active, warning and countdown when idle, then the end.
    /// </summary>
    public class SessionWorkerTests
    {
        private DateTime _now = new DateTime(2026, 1, 1, 12, 0, 0);
        private readonly List<string> _events = new();
        private readonly SessionWorker _worker;

        public SessionWorkerTests()
        {
            _worker = new SessionWorker(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(5), () => _now);
            _worker.OnRefreshSession += (s, e) => _events.Add("refresh");
            _worker.OnNotifySessionEnding += (s, e) => _events.Add("warn");
            _worker.OnCloseNotifySessionEnding += (s, e) => _events.Add("close");
            _worker.OnEndSession += (s, e) => _events.Add("end");
            _worker.OnCountdown += (s, e) => _events.Add($"left {e.TimeLeft:mm\\:ss}");
            _worker.StartChecking();
        }

        [Fact]
        public void IdleSessionIsWarnedCountedDownAndEnded()
        {
            _now = _now.AddMinutes(18).AddSeconds(30);
            _worker.Check();
            _now = _now.AddSeconds(60);
            _worker.Check();
            _now = _now.AddSeconds(30);
            _worker.Check();
            _worker.Check();

            Assert.Equal(new[] { "warn", "left 01:30", "left 00:30", "end" }, _events);
            _worker.Dispose();
        }

        [Fact]
        public void ActivityClosesTheWarningAndIsKeptAlive()
        {
            _now = _now.AddMinutes(19);
            _worker.Check();
            _worker.ResetSessionChecker();
            _now = _now.AddMinutes(1);
            _worker.Check();

            Assert.Equal(new[] { "warn", "left 01:00", "close", "refresh" }, _events);
            _worker.Dispose();
        }
    }
}
