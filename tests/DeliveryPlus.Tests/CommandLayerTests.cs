using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeliveryPlus.Core.CommServer;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Helpers;
using Xunit;

namespace DeliveryPlus.Tests
{
    /// <summary>The command layer that every server job runs through, and the record import of downloads.</summary>
    public class CommandLayerTests
    {
        private static readonly string Today = DateTime.Today.ToString("MM/dd/yyyy");

        private static Task<CommandResult> Run(string command)
            => ActiveCommandRepository.RunCommand(ActiveCommandRepository.CreateCommand(command));

        [Fact]
        public async Task ACommandThatCannotStartReportsItsError()
        {
            await Device.StartPointedAt(Device.ClosedPort(), string.Empty);
            var result = await Run("SelectRoute NONE XX " + Today);
            Assert.Equal(ServerCommandError.Failed, result.ErrorCode);
            Assert.Equal("You must set the System ID on setup screen.", result.Message);

            result = await Run("Unheard NONE XX " + Today);
            Assert.Equal(ServerCommandStatus.Failed, result.CommandStatus);
        }

        [Fact]
        public async Task ACancelStopsTheRunningCommandButNotTheNextOne()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                await Device.StartPointedAt(((IPEndPoint)silent.LocalEndpoint).Port);
                var running = false;
                Action<object, bool> watch = (s, on) => running |= on;
                ActiveCommandRepository.CommStatusChanged += watch;
                var first = Run("SelectRoute NONE XX " + Today);
                await Device.Until(() => running && silent.Pending());
                await Task.Delay(200);
                ActiveCommandRepository.CancelAllCommands();
                var canceled = await first;
                ActiveCommandRepository.CommStatusChanged -= watch;
                Assert.Equal(ServerCommandError.Canceled, canceled.ErrorCode);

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
        public async Task SendingWithNothingToSendDoesNotCallTheServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                await Device.StartPointedAt(((IPEndPoint)listener.LocalEndpoint).Port);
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
        public async Task DownloadedRecordsAreStoredUnderTheirRouteAndStop()
        {
            await Device.StartPointedAt(Device.ClosedPort());
            var date = DateTime.Today;
            Assert.Equal(1, await DeliveryPlusDB.AddRecordToDatabase("Route", string.Join("\t", "R7", "DEL", "D1", "T9", "", "2", "XX", Today)));
            var route = await DeliveryPlusDB.GetDelivery("XX", "R7", date);
            Assert.False(route.IsLoaded);
            Assert.False(route.IsDownloading);

            await DeliveryPlusDB.AddRecordToDatabase("LoadRoute", string.Join("\t", "2", "R7", "DEL", "", "XX", Today, "D1", "T9"));
            Assert.True((await DeliveryPlusDB.GetDelivery("XX", "R7", date)).IsDownloading);

            var stop = new string[28];
            for (var i = 0; i < stop.Length; i++) stop[i] = string.Empty;
            stop[0] = "3"; stop[9] = "R7"; stop[10] = "C100"; stop[11] = "Corner Cafe"; stop[20] = "Inv55"; stop[24] = Today; stop[27] = "XX";
            Assert.Equal(2, await DeliveryPlusDB.AddRecordToDatabase("Stop", string.Join("\t", stop)));

            var line = new[] { "1", "2.50", "0", "1", "1", "4", "0", "A1001", "0123456789", "ITEM1", "CS", "Apples", "Brand", "12", "C" };
            await DeliveryPlusDB.AddRecordToDatabase("InvLine.Inv55", string.Join("\t", line));
            var details = (await DeliveryPlusDB.GetDetailsForStop("XX", date, "R7", 3)).ToList();
            Assert.Single(details);
            Assert.Equal("A1001", details[0].DocumentID);

            Assert.Equal(0, await DeliveryPlusDB.AddRecordToDatabase("Unheard", "x\ty"));
            Assert.Equal(0, await DeliveryPlusDB.AddRecordToDatabase("Route", string.Empty));
        }
    }
}
