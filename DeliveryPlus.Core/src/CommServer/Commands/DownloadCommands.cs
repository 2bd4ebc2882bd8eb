using System;
using System.Threading;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Core.CommServer.Commands
{
    /// <summary>
    /// A download: the server answers lines "RecordType&lt;TAB&gt;data", which are stored in the order
    /// they came, because a record may use the company of the route record before it.
    /// </summary>
    public abstract class DownloadCommand : ServerCommand
    {
        protected DownloadCommand(Guid commandID, string commandText) : base(commandID, commandText)
        {
        }

        public override async Task<CommandResult> ExecuteAsync(CancellationToken cancelToken)
        {
            var result = await ExchangeAsync(new OutgoingData(), cancelToken);
            if (result.ErrorCode != ServerCommandError.NoError)
                return result;

            await ActiveCommandRepository.UpdateStatus(CommandID, "Storing data ...");
            var stored = 0;
            foreach (var line in result.Data)
            {
                if (cancelToken.IsCancellationRequested)
                    return new CommandResult(ServerCommandStatus.Canceled, "Command canceled.", ServerCommandError.Canceled);
                var tab = line.IndexOf('\t');
                if (tab <= 0)
                    continue;
                stored += await DeliveryPlusDB.AddRecordToDatabase(line.Substring(0, tab), line.Substring(tab + 1));
                ActiveCommandRepository.SetDataCounts(CommandID, stored, ByteCount);
            }
            await AfterImport();
            return new CommandResult(ServerCommandStatus.Successfull, "Received " + stored + " records.", ServerCommandError.NoError);
        }

        protected virtual Task AfterImport() => Task.CompletedTask;
    }

    /// <summary>"SelectRoute NONE XX MM/dd/yyyy": the routes of the day, as Delivery rows not yet loaded.</summary>
    public class SelectRouteCommand : DownloadCommand
    {
        public SelectRouteCommand(Guid commandID, string commandText) : base(commandID, commandText)
        {
        }

        /// <summary>Past routes that were never downloaded are dropped once the new list is in.</summary>
        protected override Task AfterImport() => DeliveryPlusDB.PurgeStaleDeliveries();
    }

    /// <summary>"Load route company MM/dd/yyyy": the route's stops, invoices, lines and reference data.</summary>
    public class LoadCommand : DownloadCommand
    {
        public LoadCommand(Guid commandID, string commandText) : base(commandID, commandText)
        {
        }
    }
}
