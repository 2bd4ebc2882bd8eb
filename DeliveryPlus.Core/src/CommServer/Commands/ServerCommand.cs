/*
 * Turns a command text into a runnable command and gives every command one way to talk to the
 * server. Create picks the subclass by the text's first word. ActiveCommandRepository keeps the
 * command under its ID, cancels it through Cancel while IsRunning is set, and records progress in
 * Status and the counts. Subclasses call ExchangeAsync, which opens a connection through Server,
 * sends one command line and returns the server's result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Core.CommServer.Commands
{
    /// <summary>
    /// One command for the server, built from the text that a screen hands to
    /// ActiveCommandRepository.CreateCommand. The verb is the text's first word.
    /// </summary>
    public abstract class ServerCommand
    {
        protected ServerCommand(Guid commandID, string commandText)
        {
            CommandID = commandID;
            CommandText = commandText;
        }

        public Guid CommandID { get; }
        public string CommandText { get; }
        /// <summary>
        /// Splitting on space, TAB or line end makes "Load\t12" and "Load 12" both give "Load". An
        /// empty text gives an empty verb.
        /// </summary>
        public string Verb => CommandText.Split(' ', '\t', '\n')[0];
        public CancellationTokenSource Cancel { get; } = new CancellationTokenSource();
        public CommandResult Status { get; } = new CommandResult(ServerCommandStatus.NotSet, string.Empty, ServerCommandError.NoError);
        public bool IsRunning { get; set; }
        public int RecordCount { get; set; }
        public int ByteCount { get; set; }

        public abstract Task<CommandResult> ExecuteAsync(CancellationToken cancelToken);

        public static ServerCommand Create(Guid commandID, string commandText)
        {
            // The match is exact and case-sensitive, so "load" or a text starting with a space
            // builds an UnknownCommand.
            switch (commandText.Split(' ', '\t', '\n')[0])
            {
                case "SelectRoute":
                    return new SelectRouteCommand(commandID, commandText);
                case "Load":
                    return new LoadCommand(commandID, commandText);
                case "SendRteData":
                    return new SendRteDataCommand(commandID, commandText);
                default:
                    return new UnknownCommand(commandID, commandText);
            }
        }

        /// <summary>
        /// Connects, runs one exchange with the server and closes the connection. The line sent
        /// as the command is the first line of the text with its TABs turned into spaces.
        /// </summary>
        protected async Task<CommandResult> ExchangeAsync(OutgoingData outgoingData, CancellationToken cancelToken)
        {
            var conn = await Server.EstablishNewConnection(CommandID, cancelToken);
            // A missing result, an error or a missing socket each end the exchange here, and any
            // socket that did open is disposed first.
            if (conn.Result == null || conn.Result.ErrorCode != ServerCommandError.NoError || conn.Connection == null)
            {
                conn.Connection?.Dispose();
                return conn.Result ?? new CommandResult(ServerCommandStatus.Failed, "Unable to establish a connection.", ServerCommandError.Failed);
            }
            using (var socket = conn.Connection)
            {
                // For example, "SendRteData\tR1\tC1\tdate\n..." sends "SendRteData R1 C1 date";
                // the text after the first line is not part of this line.
                var line = CommandText.Split('\n')[0].Replace('\t', ' ');
                var result = await Server.DoCommandAsync(CommandID, socket, line, outgoingData, cancelToken);
                socket.Close();
                return result;
            }
        }
    }

    /// <summary>
    /// Fails at once without contacting the server, naming the verb it did not recognize.
    /// </summary>
    public class UnknownCommand : ServerCommand
    {
        public UnknownCommand(Guid commandID, string commandText) : base(commandID, commandText)
        {
        }

        public override Task<CommandResult> ExecuteAsync(CancellationToken cancelToken)
        {
            return Task.FromResult(new CommandResult(ServerCommandStatus.Failed, "Unknown command: " + Verb, ServerCommandError.Failed));
        }
    }
}
