/*
 * Runs the app's server commands end to end against the BackOfficeFixture's port. Each test starts
 * the device, triggers commands through the MainViewModel or through scripted taps, and polls with
 * Device.Until or Device.Reach. It then checks the local database, the dialogs seen and the
 * uploads the fixture recorded. The helpers build on each other: MainWithTheDaysRoutes starts and
 * refreshes, and MainWithRouteR1Downloaded waits for both routes and then downloads R1.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeliveryPlus.Core;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.ViewModels;
using Xunit;

namespace DeliveryPlus.Tests
{
    /// <summary>The server jobs through the app's screens, against the back-office stand-in on a free loopback port.</summary>
    public class ServerJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// fixture, and Dispose releases it afterwards.
        /// </summary>
        private readonly BackOfficeFixture _backOffice = new BackOfficeFixture();

        public void Dispose() => _backOffice.Dispose();

        /// <summary>
        /// DeliveryList is grouped, so the rows of every group are flattened into one array for
        /// counting and searching.
        /// </summary>
        private static MainViewModel.DeliveryListItem[] Rows(MainViewModel main) => main.DeliveryList.SelectMany(g => g).ToArray();

        /// <summary>
        /// Starts the device on the fixture's port and expects the main screen on top. Refresh is
        /// fired without waiting for its result, so callers poll the rows. Only the refused-ID test
        /// passes a system ID other than the default.
        /// </summary>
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
            // Both rows must be present first, because Single throws if R1 is missing or listed
            // twice.
            await Device.Until(() => Rows(main).Length == 2);
            Rows(main).Single(r => r.Delivery.Route == "R1").DownloadCommand.Execute(null);
            // The download runs in the background, so the helper returns only once R1's delivery
            // reports IsLoaded.
            await Device.Until(() => Rows(main).Any(r => r.Delivery.Route == "R1" && r.Delivery.IsLoaded));
            return main;
        }

        [Fact]
        public async Task TheMainScreensRefreshListsTheRoutesOfTheDay()
        {
            var main = await MainWithTheDaysRoutes();
            await Device.Until(() => Rows(main).Length == 2);
            // Sorting makes the check independent of the order in which the routes are listed.
            Assert.Equal(new[] { "R1", "R2" }, Rows(main).Select(r => r.Delivery.Route).OrderBy(r => r));
            // A refresh only lists the routes; none is loaded until it is downloaded.
            Assert.All(Rows(main), r => Assert.False(r.Delivery.IsLoaded));
        }

        [Fact]
        public async Task DownloadingARouteStoresItsStopsInvoicesAndLines()
        {
            await MainWithRouteR1Downloaded();
            // The downloaded records are keyed by company "XX", today's date and the route.
            var stops = (await DeliveryPlusDB.GetStopsForDelivery("XX", DateTime.Today, "R1")).ToList();
            Assert.Equal(new[] { 1, 2 }, stops.Select(s => s.StopNumber).OrderBy(n => n));
            Assert.Single(await DeliveryPlusDB.GetDocumentsForStop(stops.Single(s => s.StopNumber == 1)));
            Assert.Equal(2, (await DeliveryPlusDB.GetDetailsForStop("XX", DateTime.Today, "R1", 1)).Count());
            Assert.Single(await DeliveryPlusDB.GetWeightsForDelivery("XX", DateTime.Today, "R1"));
            // Only R1 was downloaded, so R2 has no stops stored.
            Assert.Empty(await DeliveryPlusDB.GetStopsForDelivery("XX", DateTime.Today, "R2"));
            Assert.Equal("Refusé à la livraison", (await DeliveryPlusDB.GetReason("RFS")).Description);
            Assert.True(Device.Dialogs.Saw("Drive safely."));
        }

        [Fact]
        public async Task TheRoutesOfTheDayAreAskedForByTheirUSDateOnAPhoneWithAnotherDateSeparator()
        {
            // The clone is needed because cultures returned by GetCultureInfo are read-only, and
            // setting DateSeparator on one would throw.
            var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.GetCultureInfo("en-US").Clone();
            culture.DateTimeFormat.DateSeparator = "-";
            var before = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
            // Both the default for new threads and the current thread are switched. The finally
            // block restores them, so later tests run under the previous culture.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
            System.Globalization.CultureInfo.CurrentCulture = culture;
            try
            {
                var main = await MainWithTheDaysRoutes();
                // Passes only if the request still returns both routes under the "-" separator.
                await Device.Until(() => Rows(main).Length == 2);
            }
            finally
            {
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = before;
                System.Globalization.CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public async Task ARefusedSystemIDIsShownToTheDriver()
        {
            await MainWithTheDaysRoutes("NOTLISTED");
            await Device.Until(() => Device.Dialogs.Saw("Delivery Retrieval Error: Unable to verify server ID."));
        }

        [Fact]
        public async Task AStartThatSearchesWhileTheServerIsDownShowsMainWithTheError()
        {
            // Nothing listens on ClosedPort. With answerAlerts false the error dialog stays open,
            // so the test can inspect it and answer it itself.
            var start = Device.StartPointedAt(Device.ClosedPort(), before: () => Settings.AutoRetrieveDeliveries = true, answerAlerts: false);
            // Fails unless the start completes within 30 seconds.
            Assert.True(await Task.WhenAny(start, Task.Delay(30000)) == start, "The start waits for the alert");
            // The error dialog is drawn over the main screen, which is already shown behind it.
            var screen = await Device.Reach("-- dialog: Delivery Retrieval Error --");
            Device.Shows("== Delivery Plus ==", screen);
            Device.Phone.Do("choose OK");
            // After OK, the connection error stays in the main screen's message field and no
            // dialog remains.
            Device.Shows("[txtErrMsg] Failed to establish a connection", Device.Phone.Render());
            Assert.DoesNotContain("-- dialog", Device.Phone.Render());
        }

        [Fact]
        public async Task MainsCancelStopsACommandThatTheServerNeverAnswers()
        {
            // Port 0 lets the system pick a free port. The listener never reads or writes on the
            // connection, so every command hangs waiting for a response.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                await Device.StartPointedAt(((IPEndPoint)silent.LocalEndpoint).Port);
                // The stopwatch bounds how long the hung command takes to be cancelled, checked
                // below at 15 seconds.
                var clock = System.Diagnostics.Stopwatch.StartNew();
                await Device.Reach("[btnActivityCancel] (Cancel)", "tap ibtnRefresh");
                // The command's last status stays up while it runs.
                await Device.Reach("[txtErrMsg] Reading Response");
                // The status must still be shown after 2.5 seconds of hanging.
                await Task.Delay(2500);
                Device.Shows("[txtErrMsg] Reading Response", Device.Phone.Render());
                Device.Do("tap btnActivityCancel");
                await Device.Until(() => Device.Dialogs.Saw("Delivery Retrieval Error: Command canceled."), 5);
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(15), "Cancel is taken while the command hangs");

                // Send Deliveries keeps a hanging send's status up as well.
                await DeliveryPlusDB.SaveItemAsync(new Delivery { Company = "XX", Route = "R1", ShipDate = DateTime.Today, IsLoaded = true });
                // A loaded delivery with a completed stop gives the Send Deliveries list exactly
                // one row.
                await DeliveryPlusDB.SaveItemAsync(new Stop { Company = "XX", Route = "R1", ShipDate = DateTime.Today, StopNumber = 1, CurrentStopStatus = StopStatus.DeliveryCompleted });
                // A tab-separated Control record that disables the end-of-day screen.
                await DeliveryPlusDB.AddRecordToDatabase("Control", "DisableEndOfDayScreen\tB\tYes");
                await Device.Reach("[lvSendDeliveries] list of 1", "tap ibtnUpload");
                await Device.Reach("[txtErrMsg] Reading Response", "row lvSendDeliveries 0", "tap btnSendStop");
                await Task.Delay(2500);
                Device.Shows("[txtErrMsg] Reading Response", Device.Phone.Render());
                Device.Do("tap btnActivityCancel");
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                silent.Stop();
            }
        }

        [Fact]
        public async Task TheStartPurgesOldDataAndSendsTheUnsentStopStatuses()
        {
            await MainWithRouteR1Downloaded();
            // This delivery is 30 days old and should be purged at the restart, while today's R1
            // is kept.
            await DeliveryPlusDB.SaveItemAsync(new Delivery { Company = "XX", Route = "R8", ShipDate = DateTime.Today.AddDays(-30), IsLoaded = true });
            var orphan = Path.Combine(App.PhotoDir, "orphan.jpg");
            // An empty photo file with no record behind it, which the start should delete.
            File.WriteAllText(orphan, string.Empty);
            // An unsent status update queued locally, which the restart should upload to the
            // fixture.
            await DeliveryPlusDB.SaveItemAsync(new StopStatusUpdate { Company = "XX", ShipDate = DateTime.Today, Route = "R1", StopNumber = 1, StatusUpdateType = "End", StatusUpdateTime = DateTime.Now, StatusUpdateText = "Completed before the restart" });

            await Device.Restart();

            // Waits for the upload first, since the start's other effects are checked only after
            // it.
            await Device.Until(() => _backOffice.Uploads.Contains("Completed before the restart"));
            Assert.Contains("SendRteData NONE XX", _backOffice.Uploads);
            Assert.False(File.Exists(orphan));
            Assert.Null(await DeliveryPlusDB.GetDelivery("XX", "R8", DateTime.Today.AddDays(-30)));
            Assert.NotNull(await DeliveryPlusDB.GetDelivery("XX", "R1", DateTime.Today));
        }

        [Fact]
        public async Task DeletingARouteIsConfirmedAndRemovesItsRecords()
        {
            await MainWithRouteR1Downloaded();
            // The row for R1 must read as downloaded before the delete is chosen from its menu.
            await Device.Reach("R1 | D1 | Downloaded", "show");
            Device.Do("row lvDeliveries 0", "choose Delete");

            // The delete shows a confirmation first and a result afterwards, and both are checked.
            await Device.Until(() => Device.Dialogs.Saw("Deleted delivery R1 shipping"));
            Assert.True(Device.Dialogs.Saw("Confirm Delete: Are you sure you want to delete delivery R1"));
            Assert.Null(await DeliveryPlusDB.GetDelivery("XX", "R1", DateTime.Today));
            Assert.Empty(await DeliveryPlusDB.GetStopsForDelivery("XX", DateTime.Today, "R1"));
        }
    }
}
