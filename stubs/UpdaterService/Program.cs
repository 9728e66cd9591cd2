// Stands in for the updater service, a Windows service that is not in this repository. It serves
// the named pipe that TelreFen's UpdaterServiceCommunication talks to and sets the desktop lock
// shell on request. Run it from an elevated prompt: it writes HKLM.
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Versioning;
using Microsoft.Win32;
using Newtonsoft.Json;
using UpdaterServiceUtility.Models;

namespace UpdaterService
{
    /// <summary>
    /// Serves the updater service's named pipe, one client at a time.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal static class Program
    {
        private const string PipeName = "UpdaterServicePipe-800fad42-1d0f-4f66-8e18-8a0938cdc721";

        /// <summary>
        /// Waits for a client, answers its messages until it disconnects, then waits for the next.
        /// </summary>
        private static void Main()
        {
            while (true)
            {
                using NamedPipeServerStream server = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message);
                Console.WriteLine($"Waiting for a client on {PipeName}.");
                server.WaitForConnection();
                try
                {
                    ServeClient(new StreamReader(server), new StreamWriter(server));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error while serving the client: {ex}.");
                }
            }
        }

        /// <summary>
        /// Answers one JSON line with one JSON line, until Disconnect or the end of the pipe.
        /// </summary>
        /// <param name="reader">Reads the client's messages.</param>
        /// <param name="writer">Writes the replies.</param>
        private static void ServeClient(StreamReader reader, StreamWriter writer)
        {
            string? receivedMessage;
            while ((receivedMessage = reader.ReadLine()) != null)
            {
                Console.WriteLine($"Received: {receivedMessage}");
                NamedPipeMessage message = JsonConvert.DeserializeObject<NamedPipeMessage>(receivedMessage)!;
                if (message.MessageType == MessageType.Disconnect)
                {
                    return;
                }

                NamedPipeMessage reply = message.MessageType == MessageType.UpdateShellForDesktopLock
                    ? new InstallationMessage { MessageType = MessageType.UpdateShellForDesktopLock, ExitCode = (uint)UpdateShellForDesktopLock() }
                    : new NamedPipeMessage { MessageType = MessageType.Error };
                string serializedReply = JsonConvert.SerializeObject(reply);
                writer.WriteLine(serializedReply);
                writer.Flush();
                Console.WriteLine($"Sent: {serializedReply}");
            }
        }

        /// <summary>
        /// Sets the Winlogon shell to the configured desktop lock shell.
        /// </summary>
        /// <returns>Success, or Failure when the desktop lock shell is missing or the write fails.</returns>
        private static InstallationExitCodes UpdateShellForDesktopLock()
        {
            try
            {
                string? desktopLockShell;
                using (RegistryKey? ctxKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro"))
                {
                    desktopLockShell = ctxKey?.GetValue("CtxDesktopLockShell")?.ToString();
                }

                if (string.IsNullOrEmpty(desktopLockShell))
                {
                    Console.WriteLine("CtxDesktopLockShell is not set.");
                    return InstallationExitCodes.Failure;
                }

                using (RegistryKey winlogonKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true)!)
                {
                    winlogonKey.SetValue("Shell", desktopLockShell);
                }

                Console.WriteLine($"Shell set to {desktopLockShell}.");
                return InstallationExitCodes.Success;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error while setting the shell: {ex}.");
                return InstallationExitCodes.Failure;
            }
        }
    }
}
