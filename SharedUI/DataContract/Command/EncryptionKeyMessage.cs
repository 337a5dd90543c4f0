namespace DataContract.Command
{
    /// <summary>
    /// The proxy asks for the key of an encrypted file (Action 1: a decryption key, else a new
    /// encryption key); the client answers with NewKey under the request's SesID, and the proxy's
    /// answer carries Result ("OK", or "_CANCELLED_" from the client when the user gives up).
    /// </summary>
    public class EncryptionKeyMessage : CommandBase
    {
        public string FileName { get; set; }
        public int Action { get; set; }
        public string NewKey { get; set; }
        public string Result { get; set; }
    }
}
