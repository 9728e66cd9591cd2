using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Versioning;
using log4net;
using Newtonsoft.Json;
using UpdaterServiceUtility.Models;

namespace TelreFen
{
    /// <summary>
    /// This class establishes communication between updater service and user initiator.
    /// It sends the message to start and reads the response from updater service.
    /// </summary>
    [SupportedOSPlatform("windows")]
    class UpdaterServiceCommunication
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Initiates communication with updater service.
        /// </summary>
        /// <param name="msgToUpdaterService">Message to be send to updater service.</param>
        /// <param name="msgFromUpdaterService">Expected message from updater service.</param>
        /// <returns>exitcode.</returns>
        public uint InitiateUpdaterServiceCommunication(MessageType msgToUpdaterService, MessageType msgFromUpdaterService)
        {
            try
            {
                Log.Info($"Initiating communication with Updater Service for message type: {msgToUpdaterService}.");
                // The reply must carry the same type as msgFromUpdaterService for its exit code to
                // be used.
                NamedPipeMessage message = new NamedPipeMessage { MessageType = msgToUpdaterService };
                string serializedUpdateMessage = JsonConvert.SerializeObject(message);
                return CommunicateWithUpdaterService(serializedUpdateMessage, msgFromUpdaterService);
            }
            catch (Exception ex)
            {
                Log.Error($"Error while communicating with Updater Service: {ex}.");
                // Failure is 0x7FFFFFFF, 2147483647, which the cast to uint keeps unchanged.
                return (uint)InstallationExitCodes.Failure;
            }
        }

        /// <summary>
        /// Communicates with updater service.
        /// </summary>
        /// <param name="serializedUpdateMessage">Serialized messages.</param>
        /// <param name="msgFromUpdaterService">Message from updater service.</param>
        /// <returns>exitcode.</returns>
        private uint CommunicateWithUpdaterService(string serializedUpdateMessage, MessageType msgFromUpdaterService)
        {
            NamedPipeClientStream? pipeClient = null;
            try
            {
                Log.Info($"Connecting to Updater Service for message: {serializedUpdateMessage}.");

                // "." is the local machine; the name must match exactly the pipe the updater
                // service creates.
                pipeClient = new NamedPipeClientStream(".", "UpdaterServicePipe-800fad42-1d0f-4f66-8e18-8a0938cdc721", PipeDirection.InOut);

                // Throws TimeoutException if the service does not accept within 5 seconds, caught
                // below as Failure.
                pipeClient.Connect(5000);
                // Set only after Connect, since setting the read mode on an unconnected pipe
                // throws. It also requires the server to have created the pipe in message mode.
                pipeClient.ReadMode = PipeTransmissionMode.Message;

                // One JSON object per line in each direction. The writer and reader are not
                // disposed; the pipe itself is disposed in finally.
                StreamWriter writer = new StreamWriter(pipeClient);
                StreamReader reader = new StreamReader(pipeClient);

                writer.WriteLine(serializedUpdateMessage);
                // StreamWriter buffers, so without Flush the service would not see the line and
                // the read below would keep waiting.
                writer.Flush();
                Log.Info($"Message sent to UpdaterService: {serializedUpdateMessage}.");

                // The ReadLine there blocks with no timeout until the service replies or closes
                // the pipe.
                return IsActionTriggeredByUpdaterService(reader, writer, msgFromUpdaterService);
            }
            catch (Exception ex)
            {
                Log.Error($"Error while communicating with Updater Service: {ex}.");
                return (uint)InstallationExitCodes.Failure;
            }
            finally
            {
                // Disposing closes the connection for both the writer and the reader built on it.
                pipeClient?.Dispose();
            }
        }

        /// <summary>
        /// Get exitcode from updater service message.
        /// </summary>
        /// <param name="reader">Stream reader to load message from updater service.</param>
        /// <param name="writer">Stream writer to send message to updater service.</param>
        /// <param name="msgFromUpdaterService">Message from updater service..</param>
        /// <returns>exitcode.</returns>
        private uint IsActionTriggeredByUpdaterService(StreamReader reader, StreamWriter writer, MessageType msgFromUpdaterService)
        {
            // Stays Failure unless the reply carries the expected type with an exit code.
            uint exitCode = (uint)InstallationExitCodes.Failure;

            string? receiveMessage = reader.ReadLine();
            Log.Info($"Message received from Updater Service: {receiveMessage}.");

            // A pipe closed by the service gives null, which counts as Failure without parsing.
            if (string.IsNullOrWhiteSpace(receiveMessage))
            {
                return exitCode;
            }

            try
            {
                // Parsed twice from the same text: first as NamedPipeMessage to read the type,
                // then as InstallationMessage to read ExitCode.
                var namedPipeMessage = JsonConvert.DeserializeObject<NamedPipeMessage>(receiveMessage);
                if (namedPipeMessage!.MessageType.Equals(msgFromUpdaterService))
                {
                    var installationMessage = JsonConvert.DeserializeObject<InstallationMessage>(receiveMessage);
                    exitCode = installationMessage!.ExitCode;
                    // The disconnect goes out only after the expected reply; an Error or any other
                    // type gets none.
                    SendDisconnectMessage(writer);
                }
                else if (namedPipeMessage.MessageType.Equals(MessageType.Error))
                {
                    exitCode = (uint)InstallationExitCodes.Failure;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error while parsing message from Updater Service: {ex}.");
                exitCode = (uint)InstallationExitCodes.Failure;
            }

            Log.Info($"Updater service ipc exit code: {exitCode}.");
            return exitCode;
        }

        /// <summary>
        /// Sending message to updater service to disconnect.
        /// </summary>
        /// <param name="writer">Stream writer to send message to updater service.</param>
        private void SendDisconnectMessage(StreamWriter writer)
        {
            // A failure here is only logged; the exit code already read is still returned.
            try
            {
                NamedPipeMessage message = new NamedPipeMessage { MessageType = MessageType.Disconnect };
                string serializedMessage = JsonConvert.SerializeObject(message);
                Log.Info($"Sending disconnect message to Updater Service: {serializedMessage}.");

                writer.WriteLine(serializedMessage);
                writer.Flush();
                Log.Info($"Disconnect message sent to Updater Service: {serializedMessage}.");
            }
            catch (Exception ex)
            {
                Log.Error($"Error while sending disconnect message to Updater Service: {ex}.");
            }
        }
    }
}
