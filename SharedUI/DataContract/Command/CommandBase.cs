using Newtonsoft.Json;

namespace DataContract.Command
{
    /// <summary>
    /// A message between the client and the drive proxy on the notify channel, sent as one line of
    /// JSON. Command names the message's type; SesID pairs an answer with its request.
    /// </summary>
    public class CommandBase
    {
        public string Command
        {
            get { return GetType().Name; }
        }

        public string SesID { get; set; }

        /// <summary>The client that received the message, for answering it.</summary>
        [JsonIgnore]
        public NotifyClient NotifyClient { get; set; }
    }
}
