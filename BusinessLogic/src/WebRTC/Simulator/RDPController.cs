namespace BusinessLogic.WebRTC.Simulator
{
    /// <summary>The remote-desktop input state the service's command handlers share.</summary>
    public class RDPController
    {
        /// <summary>The token of the session allowed to send input to the secure desktop.</summary>
        public static string SecureTokenId { get; set; }
    }
}
