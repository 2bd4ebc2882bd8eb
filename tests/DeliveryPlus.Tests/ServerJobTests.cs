using System;
using System.Linq;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.ViewModels;
using Xunit;

namespace DeliveryPlus.Tests
{
    /// <summary>The server jobs through the app's screens, against the back-office stand-in on a free loopback port.</summary>
    public class ServerJobTests : IDisposable
    {
        private readonly BackOfficeFixture _backOffice = new BackOfficeFixture();

        public void Dispose() => _backOffice.Dispose();

        private static MainViewModel.DeliveryListItem[] Rows(MainViewModel main) => main.DeliveryList.SelectMany(g => g).ToArray();

        private async Task<MainViewModel> MainWithTheDaysRoutes(string systemID = "DPTEST")
        {
            await Device.StartPointedAt(_backOffice.Server.Port, systemID);
            var main = Assert.IsType<MainViewModel>(Device.Top);
            main.RefreshDeliveriesCommand.Execute(null);
            return main;
        }

        private async Task<MainViewModel> MainWithRouteR1Downloaded()
        {
            var main = await MainWithTheDaysRoutes();
            await Device.Until(() => Rows(main).Length == 2);
            Rows(main).Single(r => r.Delivery.Route == "R1").DownloadCommand.Execute(null);
            await Device.Until(() => Rows(main).Any(r => r.Delivery.Route == "R1" && r.Delivery.IsLoaded));
            return main;
        }

        [Fact]
        public async Task TheMainScreensRefreshListsTheRoutesOfTheDay()
        {
            var main = await MainWithTheDaysRoutes();
            await Device.Until(() => Rows(main).Length == 2);
            Assert.Equal(new[] { "R1", "R2" }, Rows(main).Select(r => r.Delivery.Route).OrderBy(r => r));
            Assert.All(Rows(main), r => Assert.False(r.Delivery.IsLoaded));
        }

        [Fact]
        public async Task DownloadingARouteStoresItsStopsInvoicesAndLines()
        {
            await MainWithRouteR1Downloaded();
            var stops = (await DeliveryPlusDB.GetStopsForDelivery("XX", DateTime.Today, "R1")).ToList();
            Assert.Equal(new[] { 1, 2 }, stops.Select(s => s.StopNumber).OrderBy(n => n));
            Assert.Single(await DeliveryPlusDB.GetDocumentsForStop(stops.Single(s => s.StopNumber == 1)));
            Assert.Equal(2, (await DeliveryPlusDB.GetDetailsForStop("XX", DateTime.Today, "R1", 1)).Count());
            Assert.Single(await DeliveryPlusDB.GetWeightsForDelivery("XX", DateTime.Today, "R1"));
            Assert.Empty(await DeliveryPlusDB.GetStopsForDelivery("XX", DateTime.Today, "R2"));
            Assert.True(Device.Dialogs.Saw("Drive safely."));
        }

        [Fact]
        public async Task ARefusedSystemIDIsShownToTheDriver()
        {
            await MainWithTheDaysRoutes("NOTLISTED");
            await Device.Until(() => Device.Dialogs.Saw("Delivery Retrieval Error: Unable to verify server ID."));
        }

        [Fact]
        public async Task AServerThatIsNotThereIsShownToTheDriver()
        {
            await Device.StartPointedAt(Device.ClosedPort());
            var main = Assert.IsType<MainViewModel>(Device.Top);
            main.RefreshDeliveriesCommand.Execute(null);
            await Device.Until(() => Device.Dialogs.Saw("Delivery Retrieval Error: Failed to establish a connection"));
        }
    }
}
