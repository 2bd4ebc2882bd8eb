using System;
using System.Threading;
using System.Threading.Tasks;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Core.CommServer.Commands
{
    /// <summary>
    /// "SendRteData NONE XX date" sends the status updates and logs not yet sent; the form with
    /// one "SendRteData&lt;TAB&gt;route&lt;TAB&gt;company&lt;TAB&gt;date" line per route also sends those routes.
    /// With nothing to send the server is not contacted.
    /// </summary>
    public class SendRteDataCommand : ServerCommand
    {
        public SendRteDataCommand(Guid commandID, string commandText) : base(commandID, commandText)
        {
        }

        public override async Task<CommandResult> ExecuteAsync(CancellationToken cancelToken)
        {
            var outgoingData = new OutgoingData();
            var records = await outgoingData.GetOutgoingData(CommandText, cancelToken);
            if (records == 0)
                return new CommandResult(ServerCommandStatus.Successfull, "No data to send.", ServerCommandError.NoError);

            var result = await ExchangeAsync(outgoingData, cancelToken);
            if (result.ErrorCode == ServerCommandError.NoError)
                return new CommandResult(ServerCommandStatus.Successfull, "Sent " + records + " records.", ServerCommandError.NoError);
            return result;
        }
    }
}
