namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// A message exchanged with the updater service over its named pipe, one JSON line each.
    /// </summary>
    public class NamedPipeMessage
    {
        /// <summary>
        /// Type of the message.
        /// </summary>
        public MessageType MessageType { get; set; }
    }
}
