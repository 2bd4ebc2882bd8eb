using System.Collections.Generic;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Core.CommServer
{
    /// <summary>
    /// The status, message and error of a server command, and the lines that a download
    /// received (each line one record, without its line end).
    /// </summary>
    public class CommandResult
    {
        private readonly List<string> _data = new List<string>();

        public CommandResult(ServerCommandStatus status, string message, ServerCommandError error)
        {
            CommandStatus = status;
            Message = message;
            ErrorCode = error;
        }

        public ServerCommandStatus CommandStatus { get; set; }
        public string Message { get; set; }
        public ServerCommandError ErrorCode { get; set; }
        public IReadOnlyList<string> Data => _data;

        public void AddData(string[] lines)
        {
            _data.AddRange(lines);
        }
    }

    /// <summary>
    /// The socket that Server.EstablishNewConnection opened (null when none) and the outcome of
    /// the attempt. The command that asked for it closes the socket.
    /// </summary>
    public class ConnectionResult
    {
        public System.Net.Sockets.TcpClient Connection { get; set; }
        public CommandResult Result { get; set; }
    }
}
