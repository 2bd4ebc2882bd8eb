/*
 * Tests drive server commands through ActiveCommandRepository.CreateCommand and RunCommand, the
 * same path every job takes, against loopback endpoints: a port from Device.ClosedPort, a
 * TcpListener that never accepts, the BackOfficeFixture server, or OneExchange, a scripted peer
 * for one connection. Each test awaits Device.StartPointedAt before running commands and may then
 * change Settings between commands, so Settings, the database and the static CommStatusChanged
 * event are state shared across the run. Results are checked by error code, message and command
 * status, and the upload test also checks the unsent records left in DeliveryPlusDB and the bytes
 * the peer received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeliveryPlus.Core.CommServer;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Helpers;
using Xunit;

namespace DeliveryPlus.Tests
{
    /// <summary>The command layer that every server job runs through, and the record import of downloads.</summary>
    public class CommandLayerTests
    {
        /// <summary>
        /// Every command line below ends with company XX and this date, as a two-digit month and
        /// day and a four-digit year.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("MM/dd/yyyy");

        /// <summary>
        /// The command is built from its text line and run, so parsing and running are both
        /// covered.
        /// </summary>
        private static Task<CommandResult> Run(string command)
            => ActiveCommandRepository.RunCommand(ActiveCommandRepository.CreateCommand(command));

        [Fact]
        public async Task ACommandThatCannotStartReportsItsError()
        {
            // The port is closed, yet the asserted message is the System ID one, not a connection
            // error: with an empty second argument, the command stops before it connects.
            await Device.StartPointedAt(Device.ClosedPort(), string.Empty);
            var result = await Run("SelectRoute NONE XX " + Today);
            Assert.Equal(ServerCommandError.Failed, result.ErrorCode);
            Assert.Equal("You must set the System ID on setup screen.", result.Message);
        }

        [Fact]
        public async Task ACancelStopsTheRunningCommandButNotTheNextOne()
        {
            // Port 0 gives a free port. AcceptTcpClient is never called, so the app's connection
            // completes in the listener's backlog and then hears nothing back.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                await Device.StartPointedAt(((IPEndPoint)silent.LocalEndpoint).Port);
                var running = false;
                // The |= latch stays true once any status reported true, even if a later status is
                // false.
                Action<object, bool> watch = (s, on) => running |= on;
                ActiveCommandRepository.CommStatusChanged += watch;
                var first = Run("SelectRoute NONE XX " + Today);
                // The wait ends when the command has reported communication and its connection is
                // queued at the listener. The 200 ms delay then lets it get into its wait before
                // the cancel.
                await Device.Until(() => running && silent.Pending());
                await Task.Delay(200);
                ActiveCommandRepository.CancelAllCommands();
                var canceled = await first;
                // The event is static, so the handler is removed before any assert can end the
                // test early.
                ActiveCommandRepository.CommStatusChanged -= watch;
                Assert.Equal(ServerCommandError.Canceled, canceled.ErrorCode);

                // Now that nothing listens on the internal port, the next command must fail with
                // the connection error rather than Canceled, which shows that the cancel was not
                // carried over to it.
                Settings.InternalPort = Device.ClosedPort();
                var next = await Run("Load R1 XX " + Today);
                Assert.Equal(ServerCommandError.Failed, next.ErrorCode);
                Assert.Equal("Failed to establish a connection", next.Message);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public async Task AConnectionCanceledBeforeItIsTriedIsReportedCanceled()
        {
            await Device.StartPointedAt(Device.ClosedPort());
            var canceled = new CancellationTokenSource();
            // The token is canceled before the call, so the result must be Canceled rather than a
            // connection failure on the closed port.
            canceled.Cancel();
            var conn = await Server.EstablishNewConnection(Guid.NewGuid(), canceled.Token);
            Assert.Equal(ServerCommandError.Canceled, conn.Result.ErrorCode);
        }

        [Fact]
        public async Task TheExternalAddressIsTriedWhenTheInternalOneRefuses()
        {
            using (var backOffice = new BackOfficeFixture())
            {
                // The internal port refuses, so NoError can only come from the external address,
                // which the before callback points at the back office.
                await Device.StartPointedAt(Device.ClosedPort(), before: () =>
                {
                    Settings.ExternalIP = "127.0.0.1";
                    Settings.ExternalPort = backOffice.Server.Port;
                });
                var result = await Run("SelectRoute NONE XX " + Today);
                Assert.Equal(ServerCommandError.NoError, result.ErrorCode);
            }
        }

        [Fact]
        public async Task ACommandWhoseSystemIDIsNeverEchoedTimesOut()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                await Device.StartPointedAt(((IPEndPoint)silent.LocalEndpoint).Port);
                var run = Run("SelectRoute NONE XX " + Today);
                // A 60 s bound, twice the 30 s echo timeout, makes a hang fail this assert instead
                // of stalling the whole test run.
                Assert.True(await Task.WhenAny(run, Task.Delay(60000)) == run, "The command ends at its 30 s echo timeout");
                var result = await run;
                Assert.Equal(ServerCommandError.Timeout, result.ErrorCode);
                Assert.Equal("SystemID confirmation timed out", result.Message);
            }
            finally
            {
                silent.Stop();
            }
        }

        /// <summary>
        /// One connection of a back office that echoes the System ID, echoes the command line
        /// only when told to, and answers an upload's closing '!' with the byte count given;
        /// the result is what the app sent after its command line.
        /// </summary>
        private static Task<string> OneExchange(TcpListener listener, bool echoCommand, string byteCount) => Task.Run(() =>
        {
            // This blocks until the app connects and serves just that one connection.
            using (var client = listener.AcceptTcpClient())
            {
                var stream = client.GetStream();
                // A read that waits 5 s throws IOException, which the catch below turns into the
                // end of the exchange.
                stream.ReadTimeout = 5000;
                // Bytes are read up to '\n' and a newline is always added back, even when the
                // stream ends first.
                Func<string> readLine = () =>
                {
                    var bytes = new List<byte>();
                    int c;
                    while ((c = stream.ReadByte()) != '\n' && c != -1) bytes.Add((byte)c);
                    return Encoding.UTF8.GetString(bytes.ToArray()) + "\n";
                };
                Action<string> write = text => stream.Write(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));
                // The first line, the System ID, is echoed unchanged.
                write(readLine());
                var command = readLine();
                // The wrong echo keeps the length but replaces every character, newline included:
                // a 2-character "X\n" becomes "??".
                write(echoCommand ? command : new string('?', command.Length));
                var after = new StringBuilder();
                try
                {
                    int c;
                    while ((c = stream.ReadByte()) != -1)
                    {
                        // Each byte becomes one char, so only ASCII text is reproduced exactly.
                        after.Append((char)c);
                        // The count is sent once, at the first '!'. Clearing byteCount keeps a
                        // later '!' such as the one in "Bad!" from sending it again.
                        if (c == '!' && byteCount != null)
                        {
                            write(byteCount);
                            byteCount = null;
                        }
                    }
                }
                catch (IOException)
                {
                }
                return after.ToString();
            }
        });

        [Fact]
        public async Task TheStartsUploadStaysUnsentUntilTheServerConfirmsItsCommandAndByteCount()
        {
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            try
            {
                await Device.StartPointedAt(Device.ClosedPort());
                // One unsent stop status, which the app's start-up upload should try to send.
                await DeliveryPlusDB.SaveItemAsync(new StopStatusUpdate { Company = "XX", ShipDate = DateTime.Today, Route = "R1", StopNumber = 1, StatusUpdateType = "End", StatusUpdateTime = DateTime.Now, StatusUpdateText = "Completed" });
                // Each Device.Restart below connects to this peer; the awaited exchange would
                // block in AcceptTcpClient if the app never connected.
                Settings.InternalPort = ((IPEndPoint)peer.LocalEndpoint).Port;

                // A command echo that does not match: no record goes to that peer.
                var exchange = OneExchange(peer, false, null);
                await Device.Restart();
                // An empty string means the app sent nothing after its command line.
                Assert.Equal(string.Empty, await exchange);
                Assert.Single(await DeliveryPlusDB.GetUnsentStopStatuses());

                // A byte count that does not match: the app answers Bad and keeps the records to send again.
                exchange = OneExchange(peer, true, "1 ");
                await Device.Restart();
                var sent = await exchange;
                Assert.Contains("Completed", sent);
                Assert.EndsWith("Bad!", sent);
                Assert.Single(await DeliveryPlusDB.GetUnsentStopStatuses());
            }
            finally
            {
                peer.Stop();
            }
        }

        [Fact]
        public async Task SendingWithNothingToSendDoesNotCallTheServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                await Device.StartPointedAt(((IPEndPoint)listener.LocalEndpoint).Port);
                // There is nothing unsent, so the command succeeds without queuing any connection
                // at the listener.
                var result = await Run("SendRteData NONE XX " + Today);
                Assert.Equal(ServerCommandStatus.Successfull, result.CommandStatus);
                Assert.False(listener.Pending());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task UnknownAndEmptyDownloadedRecordsAreNotStored()
        {
            await Device.StartPointedAt(Device.ClosedPort());
            // A record type the import does not know and an empty record both give a count of 0
            // stored.
            Assert.Equal(0, await DeliveryPlusDB.AddRecordToDatabase("Unheard", "x\ty"));
            Assert.Equal(0, await DeliveryPlusDB.AddRecordToDatabase("Route", string.Empty));
        }
    }
}
