/*
 * Opens a TCP link to a configured server and runs one command exchange over it, reporting each
 * step as a status update in ActiveCommandRepository and as an entry in the DeliveryPlusDB comm
 * log. EstablishNewConnection checks the settings and connectivity, dials the internal address and
 * then the external one, and returns the client inside a ConnectionResult. DoCommandAsync takes
 * that client for the exchange. The exchange sends a SystemID line and a unit-prefixed command
 * line, and the server must echo each one byte for byte. It then either uploads OutgoingData
 * records and checks the server's byte count, or receives newline-separated records until a '!'
 * line. The static TerminateComms flag, kept on a lazily created single instance, and the caller's
 * cancellation token are checked between steps, so a call stops early and usually reports
 * Canceled.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Helpers;
using Plugin.Connectivity;

namespace DeliveryPlus.Core.CommServer
{
    /// <summary>
    /// The private constructor and the Lazy field mean only Current creates an instance. The only
    /// per-instance state is terminateComms; every other member is static.
    /// </summary>
    public sealed class Server
    {
        /// <summary>
        /// Port used for either address when its configured port is zero or negative; for example,
        /// an InternalPort of 0 connects to 1950.
        /// </summary>
        public static readonly int DefaultConnectionPort = 1950;
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even when first reached from
        /// several threads, so every caller shares one terminateComms flag.
        /// </summary>
        private static readonly Lazy<Server> lazy = new Lazy<Server>(() => new Server());
        private bool terminateComms;

        public static Server Current => lazy.Value;

        /// <summary>
        /// Process-wide stop flag, read by both command methods between steps and inside their read
        /// loops. Neither method resets it, so once it is true every later call ends as Canceled
        /// until a caller sets it back to false.
        /// </summary>
        public static bool TerminateComms
        {
            get => Current.terminateComms;
            set => Current.terminateComms = value;
        }

        /// <summary>
        /// True when the connectivity plugin reports any link, cellular included.
        /// EstablishNewConnection consults it only after at least one IP address is configured.
        /// </summary>
        public static bool ConnectionsAvailable => CrossConnectivity.Current.IsConnected;
        private Server()
        {
        }

        /// <summary>
        /// Returns true as soon as one reported connection type is neither Cellular nor Other, for
        /// example a WiFi link. An empty list, or one holding only Cellular and Other, gives false.
        /// The internal address is dialed only when this returns true.
        /// </summary>
        public static bool IsNonCellularAvailable()
        {
            var res = false;
            foreach (var ct in CrossConnectivity.Current.ConnectionTypes)
            {
                if (ct == Plugin.Connectivity.Abstractions.ConnectionType.Cellular) continue;
                if (ct == Plugin.Connectivity.Abstractions.ConnectionType.Other) continue;

                res = true;
                break;
            }

            return res;
        }
        /// <summary>
        /// Null-tolerant check that returns false instead of throwing; any exception from reading
        /// Connected is swallowed and also gives false. It looks only at the client's Connected
        /// flag, not at its stream.
        /// </summary>
        public static bool IsConnected(TcpClient testConnection)
        {
            var retVal = false;
            {
                try
                {
                    retVal = testConnection != null && testConnection.Connected;
                }
                catch
                {
                    // ignored
                }
            }

            return retVal;
        }

        /// <summary>
        /// Stricter than IsConnected: besides Connected, the stream must exist and report both
        /// CanRead and CanWrite. GetStream throws on a client that is not connected, and that
        /// exception, like any other here, is swallowed and yields false.
        /// </summary>
        public static bool IsConnectionUsable(TcpClient testConnection)
        {
            var retVal = false;
            {
                try
                {
                    if ((testConnection != null) && (testConnection.Connected))
                    {
                        var s = testConnection.GetStream();
                        if ((s != null) && (s.CanRead) && (s.CanWrite)) retVal = true;
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return retVal;
        }

        /// <summary>
        /// On success Connection is an open TcpClient ready for DoCommandAsync, and Result is
        /// Successfull with the remote endpoint. On failure Connection is null or a client that
        /// never connected. The default token can never be canceled, so only TerminateComms can
        /// stop a call made without one.
        /// </summary>
        public static async Task<ConnectionResult> EstablishNewConnection(Guid commandID,
            System.Threading.CancellationToken cancelToken = new System.Threading.CancellationToken())
        {
            ConnectionResult connResult = null;

            // currentError records only the setup-check failures. Connect outcomes are written
            // into connResult.Result instead, and the finally block uses currentError to tell the
            // two apart.
            var currentError = ServerCommandError.NoError;
            var errorMessage = string.Empty;

            try
            {
                // The client is created before the setup checks. If a check fails, the finally
                // block replaces connResult with one whose Connection is null.
                connResult = new ConnectionResult {Connection = new TcpClient()};

                // The setup checks do not stop at the first failure. Each failing check overwrites
                // errorMessage, so a missing System ID together with no IP address is reported
                // with the IP message.
                if (string.IsNullOrEmpty(Settings.SystemID))
                {
                    currentError = ServerCommandError.Failed;
                    errorMessage = "You must set the System ID on setup screen.";
                }

                if (string.IsNullOrWhiteSpace(Settings.InternalIP) &&
                    string.IsNullOrWhiteSpace(Settings.ExternalIP))
                {
                    currentError = ServerCommandError.Failed;
                    errorMessage = "You must set up at least one IP Address on setup screen.";
                }
                else
                {
                    // Connectivity is checked only when at least one address is configured, so
                    // with no addresses the IP message is reported even when the device is
                    // offline.
                    if (!ConnectionsAvailable)
                    {
                        currentError = ServerCommandError.Failed;
                        errorMessage = "No internet connection available now.";
                    }
                }

                // Nothing is logged or dialed when a setup check failed or a stop was requested.
                // In that case Result stays null and the finally block builds the returned result.
                if ((currentError == ServerCommandError.NoError) && (!TerminateComms && !cancelToken.IsCancellationRequested))
                {
                    await DeliveryPlusDB.AddToCommLogAsync(commandID, "Server.EstablishNewConnection",
                        "Connection Started");
                    await ActiveCommandRepository.UpdateStatus(commandID, "Initializing connection ...",
                        ServerCommandStatus.Initializing);

                    try
                    {
                        // The internal address is dialed only over a non-cellular link, and its
                        // failure is swallowed so the external address can be tried next. The
                        // token is not passed to ConnectAsync, so a cancel during this connect is
                        // noticed only at the next check.
                        if (!string.IsNullOrEmpty(Settings.InternalIP) && IsNonCellularAvailable())
                        {
                            await ActiveCommandRepository.UpdateStatus(commandID,
                                "Attempting connection to " + Settings.InternalIP + " ...");
                            try
                            {
                                await connResult.Connection.ConnectAsync(Settings.InternalIP,
                                    Settings.InternalPort > 0 ? Settings.InternalPort : DefaultConnectionPort);
                            }
                            catch
                            {
                                // ignored
                            }
                        }

                        // The external address is dialed whenever the internal one was skipped or
                        // did not connect, unless a cancel is pending or ExternalIP is empty.
                        // Unlike the internal attempt, a failure here throws into the catch below.
                        if (!IsConnected(connResult.Connection) && !cancelToken.IsCancellationRequested &&
                            !string.IsNullOrEmpty(Settings.ExternalIP))
                        {
                            await ActiveCommandRepository.UpdateStatus(commandID,
                                "Attempting connection to " + Settings.ExternalIP + " ...");

                            // A client whose connect failed cannot connect again on every
                            // platform, so the external attempt uses a new one.
                            connResult.Connection.Dispose();
                            connResult.Connection = new TcpClient();

                            await connResult.Connection.ConnectAsync(Settings.ExternalIP,
                                Settings.ExternalPort > 0 ? Settings.ExternalPort : DefaultConnectionPort);
                        }

                        // Success needs a readable and writable stream, not only a connected
                        // socket. The message names the remote endpoint the socket reached, which
                        // shows whether the internal or the external address answered.
                        if (IsConnectionUsable(connResult.Connection))
                        {
                            connResult.Result = new CommandResult(ServerCommandStatus.Successfull,
                                "Connected to " + connResult.Connection.Client.RemoteEndPoint,
                                ServerCommandError.NoError);
                            await ActiveCommandRepository.UpdateStatus(commandID, connResult.Result);
                        }
                        else
                        {
                            // Only a client that reports Connected is closed and cleared. One that
                            // never connected stays in connResult.Connection alongside the failed
                            // or canceled Result.
                            if (connResult.Connection != null && IsConnected(connResult.Connection))
                            {
                                connResult.Connection.Close();
                                connResult.Connection.Dispose();
                                connResult.Connection = null;
                            }

                            // Only the caller's token turns a failed connect into Canceled here.
                            // TerminateComms alone gives Failed on this path, because Result is
                            // already set when the finally block runs and its cancel branch needs
                            // a null Result.
                            if (cancelToken.IsCancellationRequested)
                            {
                                connResult.Result = new CommandResult(ServerCommandStatus.Canceled,
                                    "Operation canceled.", ServerCommandError.Canceled);
                            }
                            else
                            {
                                connResult.Result = new CommandResult(ServerCommandStatus.Failed,
                                    "Failed to establish a connection", ServerCommandError.Failed);
                            }

                            await ActiveCommandRepository.UpdateStatus(commandID, connResult.Result);
                        }
                    }
                    catch (Exception eErr)
                    {
                        // An exception from the external connect or from a status update inside
                        // the inner try lands here. The command is marked Failed in the
                        // repository, and a client that did connect is closed and cleared.
                        await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.GetNewConnection",
                            "Exception connecting " + eErr.Message);
                        await ActiveCommandRepository.UpdateStatus(commandID, "Exception:" + eErr.Message,
                            ServerCommandStatus.Failed, ServerCommandError.Failed);
                        if (connResult.Connection != null && IsConnected(connResult.Connection))
                        {
                            connResult.Connection.Close();
                            connResult.Connection.Dispose();
                            connResult.Connection = null;
                        }
                    }
                }
            }
            catch (Exception eErr)
            {
                // Failures outside the inner try, such as an exception while reading the settings
                // or writing the first log entry, end here. They produce a fresh Failed result
                // that carries the exception text and has no connection.
                await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.GetNewConnection",
                    "Exception creating connection " + eErr.Message);

                connResult = new ConnectionResult
                {
                    Connection = null,
                    Result = new CommandResult(ServerCommandStatus.Failed, eErr.Message, ServerCommandError.Failed)
                };
            }
            finally
            {
                // A cancellation that left no result, because a setup check failed or because it
                // came before the connect was tried, returns Canceled.
                if (connResult?.Result == null && (TerminateComms || cancelToken.IsCancellationRequested))
                {
                    connResult = new ConnectionResult
                    {
                        Connection = null,
                        Result = new CommandResult(ServerCommandStatus.Canceled, "Command canceled.",
                            ServerCommandError.Canceled)
                    };
                }
                else if (connResult == null && currentError == ServerCommandError.NoError)
                {
                    connResult = new ConnectionResult
                    {
                        Connection = null,
                        Result = new CommandResult(ServerCommandStatus.Failed, "Unable to establish a connection.",
                            ServerCommandError.Failed)
                    };
                }
                else if (currentError != ServerCommandError.NoError)
                {
                    // A setup-check failure ends here: the message from the last failing check is
                    // returned with a null Connection, replacing the client built at the start of
                    // the try.
                    connResult = new ConnectionResult
                    {
                        Connection = null,
                        Result = new CommandResult(ServerCommandStatus.Failed, errorMessage, currentError)
                    };
                }
            }

            return connResult;
        }

        /// <summary>
        /// Runs one exchange over a socket from EstablishNewConnection: the System ID echo, then
        /// the command echo, then either an upload of outgoingData.ExportData or a download into
        /// the result's data. Each stage runs only while currentError is NoError and no stop is
        /// requested, so the first failure skips every later stage. The returned CommandResult is
        /// also stored as the command's final status.
        /// </summary>
        public static async Task<CommandResult> DoCommandAsync(Guid commandID, TcpClient commandSocket,
            string commandText, OutgoingData outgoingData,
            System.Threading.CancellationToken cancelToken = new System.Threading.CancellationToken())
        {
            // currentStatus starts as Initializing and becomes Successfull only when an upload or
            // download completes. The finally block reads it to decide whether a stop request
            // turns the result into Canceled.
            CommandResult commandResult = null;
            var errorMessage = string.Empty;
            var currentError = ServerCommandError.NoError;
            var currentStatus = ServerCommandStatus.Initializing;
            // Lines of a download are collected here and attached to the result only on the branch
            // that builds it after the record loop.
            var receivedData = new List<string>();
            await ActiveCommandRepository.UpdateStatus(commandID, "Syncing with server ...", ServerCommandStatus.OnGoing);
            try
            {
                // The three pre-checks are exclusive: a null socket takes precedence over an
                // unusable one, which takes precedence over a stop request.
                if (commandSocket == null)
                {
                    currentError = ServerCommandError.Failed;
                    currentStatus = ServerCommandStatus.Failed;
                    errorMessage =
                        "Connection not established.  Use GetNewConnection() before calling this procedure.";
                }
                else if (!IsConnectionUsable(commandSocket))
                {
                    currentError = ServerCommandError.Failed;
                    currentStatus = ServerCommandStatus.Failed;
                    errorMessage = "Invalid connection with server - Possible timeout.";
                }
                else if (TerminateComms || cancelToken.IsCancellationRequested)
                {
                    currentError = ServerCommandError.Canceled;
                    currentStatus = ServerCommandStatus.Canceled;
                    errorMessage = "Communication operation canceled.";
                }

                if (currentError == ServerCommandError.NoError)
                {
                    // offset counts the bytes received in the current stage and is reset before
                    // each one. ttlBytesRead keeps growing across all stages and feeds the
                    // progress counts.
                    var offset = 0;
                    var ttlBytesRead = 0;
                    var ttlBytesSent = 0;
                    var ttlRecsSent = 0;
                    var sentData = false;
                    // serverResponse holds the reply read after the command echo. In upload mode
                    // it is the server's byte count; in download mode it is a two-character
                    // status.
                    var serverResponse = string.Empty;
                    // The command line starts with a 12-character unit prefix: the first 12
                    // characters of UnitID formatted with "N", trimmed, padded back to 12, then a
                    // comma and commandText. A formatted UnitID shorter than 12 characters makes
                    // Substring throw, which the outer catch reports as Failed.
                    var sendText = Settings.UnitID.ToString("N").Substring(0, 12).Trim();
                    sendText = sendText.PadRight(12).Substring(0, 12);
                    sendText = sendText + "," + commandText + "\n";
                    // First line sent. The server must return exactly these bytes before the
                    // command line is sent.
                    var systemIDText = "SystemID," + Settings.SystemID + "\n";


                    var sendBytes = Encoding.UTF8.GetBytes(systemIDText);
                    // rcvBytes is sized to the echo length, so the read loop below stops once the
                    // full echo has arrived and does not read into the data of the next stage.
                    var rcvBytes = new byte[systemIDText.Length];
                    try
                    {
                        // The send timeout allows 25 ms per byte, so a 20-byte line gets 500 ms.
                        if (commandSocket.GetStream().CanTimeout)
                            commandSocket.SendTimeout = sendBytes.Length * 25;

                        await ActiveCommandRepository.UpdateStatus(commandID, "Verifying system ID with server ...");
                        // If the token's cancellation surfaces here as an exception, the catch
                        // below records Failed, but the finally block still reports Canceled
                        // because the token is then set.
                        await commandSocket.GetStream().WriteAsync(sendBytes, 0, sendBytes.Length, cancelToken);
                        await ActiveCommandRepository.UpdateStatus(commandID, "Waiting for data from host.");
                    }
                    catch (Exception eErr)
                    {
                        await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                            "Exception sending systemID to server " + eErr.Message);

                        currentError = ServerCommandError.Failed;
                        currentStatus = ServerCommandStatus.Failed;
                        errorMessage = "Exception sending systemID: " + eErr.Message;
                    }

                    if ((currentError == ServerCommandError.NoError) && (!TerminateComms && !cancelToken.IsCancellationRequested))
                    {
                        try
                        {
                            var tmpStr = commandSocket.GetStream();
                            if (tmpStr != null)
                            {
                                if(tmpStr.CanTimeout)
                                    tmpStr.ReadTimeout = 50;
                                var maxTime = DateTime.Now + TimeSpan.FromMilliseconds(30000);
                                // Async reads ignore ReadTimeout, so a read still waiting at
                                // maxTime is cancelled and the timeout below is reached.
                                var echoTimeout = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
                                echoTimeout.CancelAfter(30000);
                                await ActiveCommandRepository.UpdateStatus(commandID, "Reading Response");
                                
                                    do
                                    {
                                        // A NetworkStream reports CanSeek as false, so this branch
                                        // always reads. The else branch would serve only a
                                        // seekable stream that is empty.
                                        if (!tmpStr.CanSeek || tmpStr.Length > 0)
                                        {
                                            var tInt = 0;
                                            try
                                            {
                                                // Each read asks only for the bytes still missing,
                                                // so partial arrivals accumulate. For example, with
                                                // a 20-byte echo and 8 bytes already read, the next
                                                // read requests at most 12 bytes into rcvBytes
                                                // starting at offset 8.
                                                tInt = await tmpStr.ReadAsync(rcvBytes, offset,
                                                    systemIDText.Length - offset, echoTimeout.Token);
                                            }
                                            catch (OperationCanceledException) when (!cancelToken.IsCancellationRequested)
                                            {
                                            }
                                            // A read ended by echoTimeout is swallowed and leaves
                                            // tInt at 0. A cancel of the caller's token propagates
                                            // to the catch that records Failed. A read returning 0
                                            // adds nothing, and the loop keeps trying until the
                                            // deadline.
                                            if (tInt > 0)
                                            {
                                                offset += tInt;
                                                ttlBytesRead += tInt;
                                            }
                                        }
                                        else
                                        {
                                            ActiveCommandRepository.SetDataCounts(commandID, 0, ttlBytesRead);
                                            await System.Threading.Tasks.Task.Delay(10);
                                        }
                                    } while ((offset < systemIDText.Length) && !TerminateComms &&
                                             !cancelToken.IsCancellationRequested && (DateTime.Now <= maxTime));
                                echoTimeout.Dispose();
                                

                                // A short echo counts as a timeout only when the deadline has
                                // passed. A short echo caused by a stop request is left to the
                                // finally block, which reports Canceled.
                                if (offset < systemIDText.Length && DateTime.Now > maxTime)
                                {
                                    currentError = ServerCommandError.Timeout;
                                    currentStatus = ServerCommandStatus.Failed;
                                    errorMessage = "SystemID confirmation timed out";
                                    await DeliveryPlusDB.AddToCommLogAsync(commandID,
                                        "ServerConnection.DoCommandAsync",
                                        "System ID confirmation timed out");
                                }

                                await ActiveCommandRepository.UpdateStatus(commandID, "Validating ID");

                                // Runs only after a full echo, because a timeout has already set
                                // an error and a stop request fails the loop condition. The first
                                // differing byte sets Failed and ends the loop through its
                                // condition.
                                for (var i = 0;
                                    i < systemIDText.Length && currentError == ServerCommandError.NoError &&
                                    !TerminateComms && !cancelToken.IsCancellationRequested;
                                    ++i)
                                {
                                    if (sendBytes[i] != rcvBytes[i])
                                    {
                                        currentError = ServerCommandError.Failed;
                                        currentStatus = ServerCommandStatus.Failed;
                                        errorMessage = "Unable to verify server ID.";
                                        await DeliveryPlusDB.AddToCommLogAsync(commandID,
                                            "ServerConnection.DoCommandAsync", "ServerID confirmation failed");
                                    }
                                }
                            }
                            else
                            {
                                await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                    "Stream Closed sending SystemID to server");
                                currentError = ServerCommandError.Failed;
                                currentStatus = ServerCommandStatus.Failed;
                                errorMessage = "Stream Closed sending SystemID";
                            }
                        }
                        catch (Exception eErr)
                        {
                            await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                "Exception sending SystemID to server " + eErr.Message);
                            currentError = ServerCommandError.Failed;
                            currentStatus = ServerCommandStatus.Failed;
                            errorMessage = "Exception sending SystemID: " + eErr.Message;
                        }
                    }

                    if ((currentError == ServerCommandError.NoError) && (!TerminateComms && !cancelToken.IsCancellationRequested))
                    {
                        // The command line is echoed the same way as the System ID. rcvBytes is
                        // resized to the command text so the read below stops at its end.
                        sendBytes = Encoding.UTF8.GetBytes(sendText);
                        rcvBytes = new byte[sendText.Length];
                        try
                        {
                            var tmpStr = commandSocket.GetStream();
                            if (tmpStr != null)
                            {
                                if (tmpStr.CanTimeout)
                                    tmpStr.WriteTimeout = sendBytes.Length * 25;

                                await ActiveCommandRepository.UpdateStatus(commandID, "Sending command to server ...");
                                await tmpStr.WriteAsync(sendBytes, 0, sendBytes.Length, cancelToken);
                                await ActiveCommandRepository.UpdateStatus(commandID, "Waiting for data from host.");
                            }
                            else
                            {
                                await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                    "Connection Stream Closed.");
                                currentError = ServerCommandError.Failed;
                                currentStatus = ServerCommandStatus.Failed;
                                errorMessage = "Connection Stream Closed";
                            }
                        }
                        catch (Exception eErr)
                        {
                            await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                "Exception sending comamnd to server " + eErr.Message);
                            currentError = ServerCommandError.Failed;
                            currentStatus = ServerCommandStatus.Failed;
                            errorMessage = "Exception sending command: " + eErr.Message;
                        }
                    }

                    if ((currentError == ServerCommandError.NoError) && (!TerminateComms && !cancelToken.IsCancellationRequested))
                    {
                        try
                        {
                            var tmpStr = commandSocket.GetStream();
                            if (tmpStr != null)
                            {
                                if (tmpStr.CanTimeout)
                                    tmpStr.ReadTimeout = 50;

                                var maxTime = DateTime.Now + TimeSpan.FromMilliseconds(30000);
                                // As for the System ID echo, a read still waiting at maxTime is
                                // cancelled.
                                var echoTimeout = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
                                echoTimeout.CancelAfter(30000);
                                offset = 0;

                                await ActiveCommandRepository.UpdateStatus(commandID, "Reading Command");

                                do
                                {
                                    if (!tmpStr.CanSeek || tmpStr.Length > 0)
                                    {
                                        var tInt = 0;
                                        try
                                        {
                                            tInt = await tmpStr.ReadAsync(rcvBytes, offset, sendText.Length - offset,
                                                echoTimeout.Token);
                                        }
                                        catch (OperationCanceledException) when (!cancelToken.IsCancellationRequested)
                                        {
                                        }
                                        if (tInt > 0)
                                        {
                                            offset += tInt;
                                            ttlBytesRead += tInt;
                                        }
                                    }
                                    else
                                    {
                                        ActiveCommandRepository.SetDataCounts(commandID, 0, ttlBytesRead);
                                        await System.Threading.Tasks.Task.Delay(10);
                                    }
                                } while ((offset < sendText.Length) && (!TerminateComms) &&
                                         (!cancelToken.IsCancellationRequested) && (DateTime.Now <= maxTime));
                                echoTimeout.Dispose();

                                // Same rule as for the System ID echo: only a short echo past the
                                // deadline is a Timeout.
                                if (offset < sendText.Length && DateTime.Now > maxTime)
                                {
                                    currentError = ServerCommandError.Timeout;
                                    currentStatus = ServerCommandStatus.Failed;
                                    errorMessage = "Command confirmation timed out";
                                    await DeliveryPlusDB.AddToCommLogAsync(commandID,
                                        "ServerConnection.DoCommandAsync",
                                        "Command confirmation timed out");
                                }

                                await ActiveCommandRepository.UpdateStatus(commandID, "Validating Command");

                                for (var i = 0;
                                    i < sendText.Length && currentError == ServerCommandError.NoError &&
                                    !TerminateComms && !cancelToken.IsCancellationRequested;
                                    ++i)
                                {
                                    // A mismatch in the command echo stops the exchange before any
                                    // record is uploaded, because the upload also requires
                                    // NoError.
                                    if (sendBytes[i] != rcvBytes[i])
                                    {
                                        currentError = ServerCommandError.Failed;
                                        currentStatus = ServerCommandStatus.Failed;
                                        errorMessage = "Unable to verify owner ID.";
                                        await DeliveryPlusDB.AddToCommLogAsync(commandID,
                                            "ServerConnection.DoCommandAsync", "Command confirmation failed");
                                    }
                                }

                                var outStr = commandSocket.GetStream();
                                if (outStr != null)
                                {
                                    // Records are uploaded only when there is outgoing data and
                                    // the command echo was confirmed. Otherwise the exchange is a
                                    // download and no data is sent here.
                                    if (outgoingData.ExportData.Count > 0 && currentError == ServerCommandError.NoError)
                                    {
                                        await ActiveCommandRepository.UpdateStatus(commandID, "Sending update data ");
                                        // Each record becomes one line. Any '!' is replaced by a
                                        // space, because a lone '!' (0x21) marks the end of the
                                        // upload, and a newline is appended. For example, "AB!C"
                                        // is sent as "AB C\n", 5 bytes counted in ttlBytesSent.
                                        foreach (var line in outgoingData.ExportData)
                                        {
                                            sendBytes = Encoding.UTF8.GetBytes(line.Replace('!', ' ') + "\n");
                                            if (outStr.CanTimeout)
                                                outStr.WriteTimeout = sendBytes.Length * 25;

                                            await outStr.WriteAsync(sendBytes, 0, sendBytes.Length, cancelToken);
                                            ttlBytesSent += sendBytes.Length;
                                            // Progress is updated with the record number and the
                                            // running byte total after every line. A stop request
                                            // ends the loop after the line in progress has been
                                            // written.
                                            ActiveCommandRepository.SetDataCounts(commandID, ++ttlRecsSent, ttlBytesSent);
                                            if (TerminateComms || cancelToken.IsCancellationRequested)
                                                break;
                                        }

                                        // The end marker is counted in ttlBytesSent because the
                                        // server's reply is compared with that total; two records
                                        // "A" and "BC" give 2 + 3 + 1 = 6 bytes. When a stop cut
                                        // the loop short, "!&" is sent instead and its 2 bytes are
                                        // counted.
                                        if (!TerminateComms && !cancelToken.IsCancellationRequested &&
                                            currentError == ServerCommandError.NoError)
                                        {
                                            outStr.WriteByte(0x21);
                                            ttlBytesSent++;
                                        }
                                        else
                                        {
                                            sendBytes = Encoding.UTF8.GetBytes("!&");
                                            await outStr.WriteAsync(sendBytes, 0, sendBytes.Length, cancelToken);
                                            ttlBytesSent += sendBytes.Length;
                                        }
                                        // sentData switches the rest of the exchange to upload
                                        // mode: a short wait for the response, a numeric reply,
                                        // and an OK or Bad confirmation instead of a download.
                                        sentData = true;
                                    }

                                    var responseComplete = false;
                                    // offset now counts reply bytes. It decides completion in
                                    // download mode and is used in the failure test after the
                                    // loop.
                                    offset = 0;

                                    if ((currentError == ServerCommandError.NoError) && (!TerminateComms) &&
                                        (!cancelToken.IsCancellationRequested))
                                    {
                                        ActiveCommandRepository.SetDataCounts(commandID, 0, ttlBytesRead);
                                        // After an upload, the server's byte count is awaited for
                                        // 2 seconds. Otherwise its two-character status gets 60
                                        // seconds.
                                        var tS = sentData
                                            ? TimeSpan.FromMilliseconds(2000)
                                            : TimeSpan.FromMilliseconds(60000);
                                        maxTime = DateTime.Now + tS;

                                        // With a 500 ms ReadTimeout, each synchronous ReadByte
                                        // below gives up with an IOException, which the loop
                                        // treats as "no data yet" rather than as a failure.
                                        if (outStr.CanTimeout)
                                            outStr.ReadTimeout = 500;

                                        await ActiveCommandRepository.UpdateStatus(commandID, "Reading Response");

                                        do
                                        {
                                            var blockingReceive = false;
                                            try
                                            {
                                                var c = outStr.ReadByte();
                                                if (c != -1)
                                                {
                                                    serverResponse += ((char) c);
                                                    offset++;
                                                    ttlBytesRead++;
                                                    // In upload mode a space (32) ends the reply and is
                                                    // kept in serverResponse, for example "6 ".
                                                    // Convert.ToInt32 later accepts this because it
                                                    // allows surrounding white space.
                                                    if (sentData && c == 32)
                                                    {
                                                        responseComplete = true;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // ReadByte returning -1 means the stream has ended.
                                                    // In upload mode this counts as complete once some
                                                    // reply has arrived; otherwise the loop waits 10 ms
                                                    // and tries again until maxTime.
                                                    if (sentData && DateTime.Now <= maxTime &&
                                                        !string.IsNullOrEmpty(serverResponse))
                                                    {
                                                        responseComplete = true;
                                                        break;
                                                    }

                                                    ActiveCommandRepository.SetDataCounts(commandID, 0, ttlBytesRead);
                                                    await System.Threading.Tasks.Task.Delay(10);
                                                }
                                            }
                                            catch (System.IO.IOException)
                                            {
                                                blockingReceive = true;
                                            }

                                            // A ReadTimeout expiry lands here. After an upload, a
                                            // pause with some reply already received is taken as
                                            // the end of the reply.
                                            if (blockingReceive)
                                            {
                                                ActiveCommandRepository.SetDataCounts(commandID, 0, ttlBytesRead);
                                                if (sentData && !string.IsNullOrEmpty(serverResponse))
                                                {
                                                    responseComplete = true;
                                                    break;
                                                }

                                                await System.Threading.Tasks.Task.Delay(10);
                                            }


                                            // In download mode the reply is exactly two
                                            // characters, such as "OK", so the loop stops after
                                            // the second byte and later bytes stay in the stream
                                            // for the record reader.
                                            if (!sentData && offset >= 2)
                                            {
                                                responseComplete = true;
                                                break;
                                            }

                                        } while ((!responseComplete) && (currentError == ServerCommandError.NoError) &&
                                                 (!TerminateComms) && (!cancelToken.IsCancellationRequested) &&
                                                 (DateTime.Now <= maxTime));

                                        await ActiveCommandRepository.UpdateStatus(commandID, "Validating response");
                                        // A reply of fewer than two bytes fails only when the
                                        // deadline has passed. A shorter reply ended by a stop
                                        // request is left to the finally block.
                                        if (offset < 2 && (currentError == ServerCommandError.NoError) && (!TerminateComms) &&
                                            (!cancelToken.IsCancellationRequested) && (DateTime.Now > maxTime))
                                        {
                                            currentError = ServerCommandError.Failed;
                                            currentStatus = ServerCommandStatus.Failed;
                                            errorMessage = "Failed to receive server response.";
                                            await DeliveryPlusDB.AddToCommLogAsync(commandID,
                                                "ServerConnection.DoCommandAsync", "Failed to retrieve server response");
                                        }
                                    }
                                }
                                else
                                {
                                    await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                        "Stream Closed sending command to server");
                                    currentError = ServerCommandError.Failed;
                                    currentStatus = ServerCommandStatus.Failed;
                                    errorMessage = "Stream closed seding command to server";
                                }
                            }
                            else
                            {
                                await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                    "Stream closed sending comamnd to server");
                                currentError = ServerCommandError.Failed;
                                currentStatus = ServerCommandStatus.Failed;
                                errorMessage = "Stream closed sending command to server.";
                            }
                        }
                        catch (Exception eErr)
                        {
                            await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                "Exception sending comamnd to server " + eErr.Message);
                            currentError = ServerCommandError.Failed;
                            currentStatus = ServerCommandStatus.Failed;
                            errorMessage = "Exception sending command: " + eErr.Message;
                        }
                    }

                    if ((currentError == ServerCommandError.NoError) && (!TerminateComms && !cancelToken.IsCancellationRequested))
                    {
                        if (sentData)
                        {
                            var expectedBytes = 0;
                            // The reply is parsed as the byte count the server received. An empty
                            // or non-numeric reply becomes 0, which never matches, since an upload
                            // always sends at least the one-byte end marker.
                            if (!string.IsNullOrEmpty(serverResponse))
                            {
                                try
                                {
                                    expectedBytes = Convert.ToInt32(serverResponse);
                                }
                                catch
                                {
                                    expectedBytes = 0;
                                }
                            }
                            else
                            {
                                expectedBytes = 0;
                            }

                            var confirmed = expectedBytes == ttlBytesSent;
                            // The verdict is written back as "OK" or "Bad", followed by the '!'
                            // marker.
                            var confirmBytes = Encoding.UTF8.GetBytes(!confirmed ? "Bad" : "OK");
                            try
                            {
                                var tmpStr = commandSocket.GetStream();
                                if (tmpStr != null)
                                {
                                    await tmpStr.WriteAsync(confirmBytes, 0, confirmBytes.Length, cancelToken);
                                    tmpStr.WriteByte(0x21);
                                    ActiveCommandRepository.SetDataCounts(commandID, ttlRecsSent, ttlBytesSent);
                                    await ActiveCommandRepository.UpdateStatus(commandID, "Completed Sending Data ...");
                                }
                                else
                                {
                                    await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                        "Stream closed confirming filesize.");
                                }
                            }
                            catch (Exception eErr)
                            {
                                await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                    "Exception confirming filesize:" + eErr.Message);
                            }

                            // Records are updated once the server confirmed the byte count, even if
                            // sending the confirmation failed. Those failures are only logged
                            // above. A count that does not match leaves them to be sent again.
                            if (confirmed)
                            {
                                await outgoingData.UpdateRecords();
                                currentStatus = ServerCommandStatus.Successfull;
                            }
                            else
                            {
                                currentError = ServerCommandError.Failed;
                                currentStatus = ServerCommandStatus.Failed;
                                errorMessage = "Server did not confirm the data sent: " + serverResponse.Trim();
                            }
                            // In upload mode the result is built here. Its message is empty on
                            // success or holds the mismatch text.
                            commandResult = new CommandResult(currentStatus, errorMessage, currentError);
                        }
                        else
                        {
                            // In download mode the two-character reply decides the outcome. "OK"
                            // starts the record download, "PD" and "ND" get their own messages,
                            // and anything else is reported as an invalid command.
                            if (serverResponse != "OK")
                            {
                                errorMessage = serverResponse == "PD"
                                    ? "Database is Down, Please try again later."
                                    : serverResponse == "ND"
                                        ? "No Data To Download. Please try again later."
                                        : "Invalid Command Received: " + serverResponse;
                                await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                    "Server rejected command: " + errorMessage);
                                currentError = ServerCommandError.Failed;
                                currentStatus = ServerCommandStatus.Failed;
                            }
                            else
                            {
                                try
                                {
                                    var recCount = 0;

                                    // A line's bytes are kept until its end and read as UTF-8,
                                    // the encoding of the uploads.
                                    var currentLine = new List<byte>();
                                    var responseComplete = false;

                                    await ActiveCommandRepository.UpdateStatus(commandID, "Receiving Data ...");

                                    // The first record may take up to 120 seconds. After each
                                    // completed line the deadline moves to 10 seconds from then,
                                    // so a steady stream of records can run well past 120 seconds.
                                    var maxTime = DateTime.Now + TimeSpan.FromMilliseconds(120000);

                                    var tmpStr = commandSocket.GetStream();
                                    if (tmpStr != null)
                                    {
                                        // lastRead holds ttlBytesRead at the last pause and feeds
                                        // the 1024-byte pacing rule below.
                                        var lastRead = 0;
                                        do
                                        {
                                            try
                                            {
                                                var c = tmpStr.ReadByte();
                                                if (c != -1)
                                                {
                                                    // Carriage returns are dropped before counting, so
                                                    // CRLF and LF endings give the same record text and
                                                    // ttlBytesRead does not count the CR bytes.
                                                    if (c == 13)
                                                        continue;

                                                    ttlBytesRead++;
                                                    if (c == 10)
                                                    {
                                                        // The completed line is decoded and stored without
                                                        // its newline; an empty line still adds an empty
                                                        // record.
                                                        receivedData.Add(Encoding.UTF8.GetString(currentLine.ToArray()));
                                                        currentLine.Clear();
                                                        recCount++;
                                                        ActiveCommandRepository.SetDataCounts(commandID, recCount,
                                                            ttlBytesRead);
                                                        maxTime = DateTime.Now + TimeSpan.FromMilliseconds(10000);

                                                        // The loop pauses for 10 ms only after more than
                                                        // 1024 bytes since the last pause, or on every 25th
                                                        // record. With records of 30 bytes including the
                                                        // newline, 25 records make 750 bytes, so the first
                                                        // pause comes from the 25th-record rule. continue in
                                                        // a do-while still evaluates the loop condition, so
                                                        // stops and the deadline are checked.
                                                        if (ttlBytesRead - lastRead <= 1024 && recCount % 25 != 0)
                                                            continue;

                                                        lastRead = ttlBytesRead;
                                                        await System.Threading.Tasks.Task.Delay(10);
                                                    }
                                                    else
                                                    {
                                                        // A '!' (33) at the start of a line ends the
                                                        // download. A '!' later in a line is kept as data.
                                                        if (c == 33 && currentLine.Count == 0)
                                                        {
                                                            responseComplete = true;
                                                        }
                                                        else
                                                        {
                                                            currentLine.Add((byte) c);
                                                            offset++;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // End of stream does not end the download. The loop
                                                    // waits 10 ms and retries until the deadline or a
                                                    // stop.
                                                    ActiveCommandRepository.SetDataCounts(commandID, recCount,
                                                        ttlBytesRead);
                                                    await System.Threading.Tasks.Task.Delay(10);
                                                }
                                            }
                                            catch (System.IO.IOException)
                                            {
                                                // A ReadTimeout expiry on the synchronous ReadByte
                                                // is treated as a pause, not as a failure.
                                                ActiveCommandRepository.SetDataCounts(commandID, 0, ttlBytesRead);
                                                await System.Threading.Tasks.Task.Delay(10);
                                            }
                                        } while (!responseComplete && (currentError == ServerCommandError.NoError) &&
                                                 (!TerminateComms) && (!cancelToken.IsCancellationRequested) &&
                                                 (DateTime.Now <= maxTime));
                                    }
                                    else
                                    {
                                        currentStatus = ServerCommandStatus.Failed;
                                        errorMessage = "Stream closed readding record";
                                        await DeliveryPlusDB.AddToCommLogAsync(commandID,
                                            "ServerConnection.DoCommandAsync", "Stream closed reading record");
                                    }

                                    // The record timeout sets only currentStatus and errorMessage;
                                    // currentError stays NoError and no result is built here.
                                    // Unless a stop was requested, the finally block then returns
                                    // its "Command failed to complete." result.
                                    if (!responseComplete && (currentError == ServerCommandError.NoError) &&
                                        (!TerminateComms) && (!cancelToken.IsCancellationRequested) && DateTime.Now > maxTime)
                                    {
                                        currentStatus = ServerCommandStatus.Failed;
                                        errorMessage = "Record read timed out";
                                        await DeliveryPlusDB.AddToCommLogAsync(commandID,
                                            "ServerConnection.DoCommandAsync", "Record read timed out");
                                    }
                                    else
                                    {
                                        // Reached when the '!' marker ended the download, and also
                                        // when a stop request ended the loop, since the timeout
                                        // test above excludes stops.
                                        if (currentError == ServerCommandError.NoError)
                                            currentStatus = ServerCommandStatus.Successfull;

                                        commandResult = new CommandResult(currentStatus, errorMessage, currentError);
                                        if (receivedData.Count > 0)
                                            commandResult.AddData(receivedData.ToArray());
                                    }

                                    ActiveCommandRepository.SetDataCounts(commandID, recCount, ttlBytesRead);
                                    await ActiveCommandRepository.UpdateStatus(commandID,
                                        "Completed Receiving Data ...");
                                }
                                catch (Exception eErr)
                                {
                                    await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                                        "Exception receiving data file " + eErr.Message);
                                    currentError = ServerCommandError.Failed;
                                    currentStatus = ServerCommandStatus.Failed;
                                    errorMessage = "Exception receiving data file: " + eErr.Message;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception eErr)
            {
                // Exceptions not caught by a stage end here with a Failed result that carries the
                // exception text. Examples are the Substring on the unit prefix or the first
                // status update.
                await DeliveryPlusDB.AddToCommLogAsync(commandID, "ServerConnection.DoCommandAsync",
                    "Exception handshaking with server " + eErr.Message);
                commandResult =
                    new CommandResult(ServerCommandStatus.Failed, eErr.Message, ServerCommandError.Failed);
            }
            finally
            {
                // Order of the final result: a stop request overrides everything except
                // Successfull and CompleteWithWarning. Otherwise a missing result becomes a
                // generic failure, and a recorded error replaces any result with one carrying
                // errorMessage and that error.
                if (currentStatus != ServerCommandStatus.CompleteWithWarning &&
                    currentStatus != ServerCommandStatus.Successfull &&
                    (TerminateComms || cancelToken.IsCancellationRequested))
                {
                    commandResult = new CommandResult(ServerCommandStatus.Canceled, "Command canceled.",
                        ServerCommandError.Canceled);
                }
                else if (commandResult == null && currentError == ServerCommandError.NoError)
                {
                    commandResult =
                        new CommandResult(ServerCommandStatus.Failed, "Command failed to complete.",
                            ServerCommandError.Failed);
                }
                else if (currentError != ServerCommandError.NoError)
                {
                    commandResult = new CommandResult(ServerCommandStatus.Failed, errorMessage, currentError);
                }
            }

          // The final result, including any Canceled or generic failure chosen above, is stored as
          // the command's status before it is returned.
          await  ActiveCommandRepository.UpdateStatus(commandID, commandResult);

            return commandResult;
        }
    }
}
