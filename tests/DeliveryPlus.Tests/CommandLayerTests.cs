using System;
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
        public async Task UnknownAndEmptyDownloadedRecordsAreNotStored()
        {
            await Device.StartPointedAt(Device.ClosedPort());
            Assert.Equal(0, await DeliveryPlusDB.AddRecordToDatabase("Unheard", "x\ty"));
            Assert.Equal(0, await DeliveryPlusDB.AddRecordToDatabase("Route", string.Empty));
        }
    }
}
