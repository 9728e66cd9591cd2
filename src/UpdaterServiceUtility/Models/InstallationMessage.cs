namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// The updater service's reply to a request it has carried out.
    /// </summary>
    public class InstallationMessage : NamedPipeMessage
    {
        /// <summary>
        /// Exit code of the request, one of <see cref="InstallationExitCodes"/>.
        /// </summary>
        public uint ExitCode { get; set; }
    }
}
