using BusinessLogic.Utils;
using BusinessLogic.WebRTC.VideoSources;

namespace BusinessLogic.WebRTC
{
    /// <summary>The sessions (tokens) open on this device, by token ID.</summary>
    public class TokenManager
    {
        public static TokenManager Instance { get; } = new TokenManager();

        /// <summary>(token ID, source type, source index): the viewer switched the shared source.</summary>
        public event Action<string, int, int> ChangeVideoSourceFromViewCallBack;

        private readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();

        public void AddToken(Token token)
        {
            lock (tokens)
            {
                tokens[token.TokenID] = token;
            }
        }

        public void RemoveToken(string tokenID)
        {
            lock (tokens)
            {
                tokens.Remove(tokenID);
            }
        }

        public Token GetTokenID(string tokenID)
        {
            lock (tokens)
            {
                return tokenID != null && tokens.TryGetValue(tokenID, out Token token) ? token : null;
            }
        }

        public void ChangeVideoSourceFromView(string tokenID, int type, int index)
        {
            ChangeVideoSourceFromViewCallBack?.Invoke(tokenID, type, index);
        }

        /// <summary>Drops the source a session no longer shares.</summary>
        public void RemoveOldVideoSource(string tokenID, VideoSrcType type, int index)
        {
            Token token = GetTokenID(tokenID);
            if (token == null)
                return;
            lock (tokens)
            {
                token.VideoSources.RemoveAll(s => s.VideoSourceType == type && s.VideoSrcIndex == index);
            }
        }

        /// <summary>The secure display (macOS) stays only while a session opened by the user is left.</summary>
        public void CheckIfNeedCloseSecureDisplay()
        {
            lock (tokens)
            {
                if (tokens.Values.Any(t => t.IsConnectByUser))
                    return;
            }
            if (OperatingSystem.IsMacOS())
                AppWindowInstance.Instance.appWinManager.CloseSecureDisplay();
        }
    }
}
