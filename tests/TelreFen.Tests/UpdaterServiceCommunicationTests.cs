/*
 * Tests the exit codes that UpdaterServiceCommunication returns. With no service listening, the
 * public call gives Failure. The private reply reader, reached by reflection, returns the
 * service's exit code and writes a disconnect message only for one accepted reply.
 */
using System.IO;
using System.Reflection;
using System.Text;
using UpdaterServiceUtility.Models;
using Xunit;

namespace TelreFen.Tests
{
    public class UpdaterServiceCommunicationTests
    {
        [Fact]
        public void WithNoUpdaterServiceListeningTheExitCodeIsFailure()
        {
            // No updater service pipe exists in the test run, so the connection cannot be made.
            uint exitCode = new UpdaterServiceCommunication().InitiateUpdaterServiceCommunication(MessageType.UpdateShellForDesktopLock, MessageType.UpdateShellForDesktopLock);

            Assert.Equal((uint)InstallationExitCodes.Failure, exitCode);
        }

        // Message-mode pipes do not run here, so the reply is read from a stream as the pipe would give it.
        [Theory]
        [InlineData("{\"MessageType\":6,\"ExitCode\":3010}", 3010u, true)]
        [InlineData("{\"MessageType\":0}", (uint)InstallationExitCodes.Failure, false)]
        [InlineData("{\"MessageType\":4,\"ExitCode\":0}", (uint)InstallationExitCodes.Failure, false)]
        [InlineData("not json", (uint)InstallationExitCodes.Failure, false)]
        [InlineData("", (uint)InstallationExitCodes.Failure, false)]
        public void OnlyTheExpectedReplyGivesItsExitCodeAndADisconnect(string reply, uint expectedExitCode, bool disconnectSent)
        {
            StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(reply)));
            MemoryStream sent = new MemoryStream();
            // The method is private, so the test looks it up by name; after a rename it is null
            // and Invoke throws.
            MethodInfo readReply = typeof(UpdaterServiceCommunication).GetMethod("IsActionTriggeredByUpdaterService", BindingFlags.NonPublic | BindingFlags.Instance)!;

            object? exitCode = readReply.Invoke(new UpdaterServiceCommunication(), new object[] { reader, new StreamWriter(sent), MessageType.UpdateShellForDesktopLock });

            Assert.Equal(expectedExitCode, exitCode);
            // The test never flushes the writer, so the disconnect line appears only if the method
            // flushes it.
            Assert.Equal(disconnectSent ? "{\"MessageType\":3}" + System.Environment.NewLine : "", Encoding.UTF8.GetString(sent.ToArray()));
        }
    }
}
