namespace Metis.WebUI.Shared.Workers
{
    /// <summary>
    /// The idle-session timer of the shell: keeps the server session alive while the user works,
    /// warns before an idle session ends, counts down, and ends it.
    /// </summary>
    public interface ISessionWorker : IDisposable
    {
        event EventHandler OnRefreshSession;
        event EventHandler OnNotifySessionEnding;
        event EventHandler OnCloseNotifySessionEnding;
        event EventHandler OnEndSession;
        event EventHandler<SessionCountdownEventArgs> OnCountdown;

        /// <summary>Starts the timer; later calls while it runs change nothing.</summary>
        void StartChecking();

        /// <summary>The user did something: the idle time starts again.</summary>
        void ResetSessionChecker();
    }

    public class SessionCountdownEventArgs : EventArgs
    {
        public TimeSpan TimeLeft { get; set; }
    }

    public class SessionWorker : ISessionWorker
    {
        private readonly TimeSpan _sessionTime;
        private readonly TimeSpan _warningTime;
        private readonly TimeSpan _refreshTime;
        private readonly Func<DateTime> _now;
        private System.Threading.Timer _timer;
        private DateTime _lastActivity;
        private DateTime _lastRefresh;
        private bool _notified;
        private bool _ended;

        public event EventHandler OnRefreshSession;
        public event EventHandler OnNotifySessionEnding;
        public event EventHandler OnCloseNotifySessionEnding;
        public event EventHandler OnEndSession;
        public event EventHandler<SessionCountdownEventArgs> OnCountdown;

        /// <param name="sessionTime">Idle time after which the session ends.</param>
        /// <param name="warningTime">How long before the end the user is warned.</param>
        /// <param name="refreshTime">How often an active session is kept alive on the server.</param>
        public SessionWorker(TimeSpan sessionTime, TimeSpan warningTime, TimeSpan refreshTime, Func<DateTime> now = null)
        {
            _sessionTime = sessionTime;
            _warningTime = warningTime;
            _refreshTime = refreshTime;
            _now = now ?? (() => DateTime.UtcNow);
        }

        public void StartChecking()
        {
            if (_timer != null) return;
            _lastActivity = _lastRefresh = _now();
            _notified = _ended = false;
            _timer = new System.Threading.Timer(_ => Check(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public void ResetSessionChecker()
        {
            if (_ended) return;
            _lastActivity = _now();
            if (_notified)
            {
                _notified = false;
                OnCloseNotifySessionEnding?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One tick of the timer: refresh while active, warn and count down when idle, end at zero.
        /// </summary>
        public void Check()
        {
            if (_ended) return;
            var now = _now();
            var timeLeft = _sessionTime - (now - _lastActivity);
            if (timeLeft <= TimeSpan.Zero)
            {
                _ended = true;
                _timer?.Dispose();
                _timer = null;
                OnEndSession?.Invoke(this, EventArgs.Empty);
                return;
            }
            if (timeLeft <= _warningTime)
            {
                if (!_notified)
                {
                    _notified = true;
                    OnNotifySessionEnding?.Invoke(this, EventArgs.Empty);
                }
                OnCountdown?.Invoke(this, new SessionCountdownEventArgs { TimeLeft = timeLeft });
            }
            else if (now - _lastRefresh >= _refreshTime && _lastActivity > _lastRefresh)
            {
                _lastRefresh = now;
                OnRefreshSession?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
