namespace Metis.Domain.Common
{
    /// <summary>
    /// The server's answer to a workflow route or a method save: its status ("Success", "Warning",
    /// "Error", "Validation"), the messages to show, and where the client goes next.
    /// </summary>
    public class MWorkflowResult
    {
        public string Status { get; set; } = "Success";
        public Message[] Messages { get; set; } = Array.Empty<Message>();
        public bool RefreshContext { get; set; }
        public bool RefreshMyTasks { get; set; }
        public bool CanNavigateToAssignedTask { get; set; }
        public int? Oid { get; set; }
        public int QueueOid { get; set; }

        /// <summary>
        /// Success and Warning let the client go on; Error and Validation stop it.
        /// </summary>
        public bool HasAnAcceptableStatus()
        {
            return Status == "Success" || Status == "Warning";
        }

        public static MWorkflowResult BuildErrorResult(string description)
        {
            return Build("Error", description);
        }

        public static MWorkflowResult BuildWarningResult(string description)
        {
            return Build("Warning", description);
        }

        private static MWorkflowResult Build(string status, string description)
        {
            return new MWorkflowResult { Status = status, Messages = new[] { new Message { Status = status, Description = description } } };
        }
    }

    public class Message
    {
        public string Status { get; set; }
        public string Description { get; set; }
    }
}
