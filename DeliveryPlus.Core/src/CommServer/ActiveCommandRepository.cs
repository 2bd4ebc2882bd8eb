using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DeliveryPlus.Core.CommServer.Commands;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Core.CommServer
{
    /// <summary>
    /// Keeps the server commands that screens create, runs them one at a time, and tells every
    /// listening screen how they go: progress messages, record and byte counts, the final
    /// result, and whether a command is running.
    /// </summary>
    public static class ActiveCommandRepository
    {
        private static readonly ConcurrentDictionary<Guid, ServerCommand> _commands = new ConcurrentDictionary<Guid, ServerCommand>();
        private static readonly SemaphoreSlim _oneAtATime = new SemaphoreSlim(1, 1);

        public static event Action<object, CommandResult> ConnectionStatusUpdate;
        public static event Action<object, CommandResult> CommandComplete;
        public static event Action<object, bool> CommStatusChanged;
        public static event Action<object, int, int> ByteCountUpdate;

        /// <summary>
        /// Registers the command under a new ID without running it. An unknown verb still gets an
        /// ID, whose run fails.
        /// </summary>
        public static Guid CreateCommand(string command)
        {
            var commandID = Guid.NewGuid();
            _commands[commandID] = ServerCommand.Create(commandID, command ?? string.Empty);
            return commandID;
        }

        /// <summary>
        /// Runs the command and returns its final result, never null. CommStatusChanged(true) is
        /// raised before the command can be cancelled, so a screen that clears its cancel flag
        /// when the activity starts does not stop the command it is starting. The final result
        /// is published, then CommandComplete, then CommStatusChanged(false).
        /// </summary>
        public static async Task<CommandResult> RunCommand(Guid commandID)
        {
            if (!_commands.TryGetValue(commandID, out var command))
                return new CommandResult(ServerCommandStatus.Failed, "Unknown command.", ServerCommandError.Failed);

            await _oneAtATime.WaitAsync();
            CommandResult result;
            try
            {
                CommStatusChanged?.Invoke(null, true);
                command.IsRunning = true;
                try
                {
                    result = await command.ExecuteAsync(command.Cancel.Token);
                }
                catch (Exception e)
                {
                    result = new CommandResult(ServerCommandStatus.Failed, e.Message, ServerCommandError.Failed);
                }
                command.IsRunning = false;
                await UpdateStatus(commandID, result);
                CommandComplete?.Invoke(null, result);
                CommStatusChanged?.Invoke(null, false);
            }
            finally
            {
                _commands.TryRemove(commandID, out _);
                _oneAtATime.Release();
            }
            return result;
        }

        /// <summary>Cancels the commands that are running now; commands started later run.</summary>
        public static void CancelAllCommands()
        {
            foreach (var command in _commands.Values)
            {
                if (command.IsRunning)
                    command.Cancel.Cancel();
            }
        }

        /// <summary>
        /// Records the command's progress and tells the screens. A status or error left out keeps
        /// the command's current one.
        /// </summary>
        public static async Task UpdateStatus(Guid commandID, string message,
            ServerCommandStatus status = ServerCommandStatus.NotSet, ServerCommandError error = ServerCommandError.NotSet)
        {
            var current = _commands.TryGetValue(commandID, out var command) ? command.Status
                : new CommandResult(ServerCommandStatus.OnGoing, string.Empty, ServerCommandError.NoError);
            if (status != ServerCommandStatus.NotSet)
                current.CommandStatus = status;
            if (error != ServerCommandError.NotSet)
                current.ErrorCode = error;
            current.Message = message;
            await Publish(commandID, new CommandResult(current.CommandStatus, message, current.ErrorCode), command?.Verb);
        }

        public static async Task UpdateStatus(Guid commandID, CommandResult result)
        {
            if (_commands.TryGetValue(commandID, out var command))
            {
                command.Status.CommandStatus = result.CommandStatus;
                command.Status.ErrorCode = result.ErrorCode;
                command.Status.Message = result.Message;
            }
            await Publish(commandID, result, command?.Verb);
        }

        private static async Task Publish(Guid commandID, CommandResult result, string source)
        {
            if (App.EnableDetailedCommLog)
                await DeliveryPlusDB.AddToCommLogAsync(commandID, source ?? "ActiveCommandRepository", result.Message);
            ConnectionStatusUpdate?.Invoke(null, result);
        }

        /// <summary>Called for every byte moved, so it only raises ByteCountUpdate when a count changes.</summary>
        public static void SetDataCounts(Guid commandID, int recordCount, int byteCount)
        {
            if (_commands.TryGetValue(commandID, out var command))
            {
                if (command.RecordCount == recordCount && command.ByteCount == byteCount)
                    return;
                command.RecordCount = recordCount;
                command.ByteCount = byteCount;
            }
            ByteCountUpdate?.Invoke(null, recordCount, byteCount);
        }
    }
}
