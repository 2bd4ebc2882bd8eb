using System;
using System.IO;
using System.Linq;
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
    /// <summary>The end-of-day and device screens on the host stand-in.</summary>
    public class DaySetupScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so each test gets its own back
        /// office, which Dispose closes again.
        /// </summary>
        private readonly BackOfficeFixture _backOffice = new BackOfficeFixture();

        public void Dispose() => _backOffice.Dispose();

        /// <summary>
        /// Starts the app pointed at the fixture's port, refreshes the route list and downloads the
        /// first row. Waiting for "row 1: R2" first ensures both routes are listed before row 0 is
        /// downloaded.
        /// </summary>
        private async Task MainWithRouteR1()
        {
            await Device.StartPointedAt(_backOffice.Server.Port);
            await Device.Reach("row 1: R2", "tap ibtnRefresh");
            await Device.Reach("R1 | D1 | Downloaded", "tap btnDownload lvDeliveries 0");
        }

        /// <summary>
        /// Marks every stop of today's R1 for "XX" as completed in the database, ending now after
        /// starting five minutes earlier. This skips the delivery screens so the end-of-day path
        /// has a finished route to send. An empty route leaves nothing changed.
        /// </summary>
        private static async Task StopsOfR1Delivered()
        {
            foreach (var stop in await DeliveryPlusDB.GetStopsForDelivery("XX", DateTime.Today, "R1"))
            {
                stop.DeliveryStartTime = DateTime.Now.AddMinutes(-5);
                stop.DeliveryEndTime = DateTime.Now;
                stop.CurrentStopStatus = StopStatus.DeliveryCompleted;
                await DeliveryPlusDB.SaveItemAsync(stop);
            }
        }

        /// <summary>
        /// Returns the text of every file in the device folder's outbox. When no email has been
        /// written yet the folder does not exist, and the method returns an empty array instead of
        /// throwing while a test polls it.
        /// </summary>
        private static string[] Outbox()
        {
            var outbox = Path.Combine(Device.Folder, "outbox");
            return Directory.Exists(outbox) ? Directory.GetFiles(outbox).Select(File.ReadAllText).ToArray() : new string[0];
        }

        [Fact]
        public async Task TheEndOfDayChecklistIsSavedOnlyWithItsSignature()
        {
            await MainWithRouteR1();
            await StopsOfR1Delivered();
            // Sets DisableEndOfDayScreen to No, so that ibtnUpload opens the checklist first; the
            // next test, which has no such record, goes straight to the send list.
            await DeliveryPlusDB.AddRecordToDatabase("Control", "DisableEndOfDayScreen\tB\tNo");
            var screen = await Device.Reach("== End of Day Checklist ==", "tap ibtnUpload");
            Device.Shows("[textView1] 0\n[textView2] $0.00\n", screen);

            // Fills in the checklist but leaves the signature empty, so Done must be refused.
            Device.Do("tap radioButton1", "tap radioButton2", "check llMechanical", "check llAirSystem", "tap btnDone");
            // Device answers the alert with its first button and records it as "title: message",
            // which Saw matches.
            await Device.Until(() => Device.Dialogs.Saw("Signature is required."));
            Device.Shows("== End of Day Checklist ==", Device.Phone.Render());
            // The refused Done saves no daily status record for today.
            Assert.Null(await DeliveryPlusDB.GetDailyStatus(DateTime.Today));

            // Once signed, Done saves the checklist and moves on to the send list with its single
            // route.
            await Device.Reach("[lvSendDeliveries] list of 1", "sign spvSignature", "tap btnDone");
            var record = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);
            // The radioButton1 and radioButton2 taps leave the paperwork not turned in and the
            // vehicle fueled.
            Assert.False(record.IsPaperworkTurnedIn);
            Assert.True(record.IsVehicleFueled);
            Assert.False(string.IsNullOrEmpty(record.SignatureData));

            // The saved checklist goes to the back office with the route.
            await Device.Reach("| Yes", "row lvSendDeliveries 0");
            // Sending the selected route also uploads the saved checklist. Until polls the uploads
            // for up to 10 seconds.
            Device.Do("tap btnSendStop");
            await Device.Until(() => _backOffice.Uploads.Contains("DayEnd"));
        }

        [Fact]
        public async Task SendingTheDaysRoutesReachesTheBackOfficeAndMarksThemSent()
        {
            await MainWithRouteR1();
            await StopsOfR1Delivered();
            // Without the control record, ibtnUpload leads straight to the send list.
            await Device.Reach("[lvSendDeliveries] list of 1", "tap ibtnUpload");
            // Selecting row 0 marks the route "Yes" to send.
            await Device.Reach("| Yes", "row lvSendDeliveries 0");

            await Device.Reach("== Delivery Plus ==", "tap btnSendStop");

            // The upload names the route, "XX" and today's date formatted MM/dd/yyyy under the
            // en-US culture that Device sets.
            await Device.Until(() => _backOffice.Uploads.Contains("SendRteData R1 XX " + DateTime.Today.ToString("MM/dd/yyyy")));
            Assert.Contains(", OK)", _backOffice.Uploads);
            // Until takes a plain Func<bool>, so the lambda blocks on .Result. The route's IsSent
            // flag is set only after the upload.
            await Device.Until(() => DeliveryPlusDB.GetDelivery("XX", "R1", DateTime.Today).Result.IsSent);
        }

        [Fact]
        public async Task TheCommLogIsPurgedOfOldEntriesAndEmailed()
        {
            await Device.Start(Device.AcceptedPrivacyPolicy);
            // Turns on EnableEmailToSupport before the Comm Log screen is opened.
            await DeliveryPlusDB.AddRecordToDatabase("Control", "EnableEmailToSupport\tB\tYes");
            // One entry is ten days old and one is current. The purge must delete exactly one of
            // them, so its cutoff falls between the two.
            await DeliveryPlusDB.SaveItemAsync(new CommLogEntry { CommandID = Guid.NewGuid(), Source = "test", Message = "old", StampDTTM = DateTime.Now.AddDays(-10) });
            await DeliveryPlusDB.SaveItemAsync(new CommLogEntry { CommandID = Guid.NewGuid(), Source = "test", Message = "new", StampDTTM = DateTime.Now });
            await Device.Reach("== Comm Log ==", "tap ibtnCommLog");

            Device.Do("tap btnPurge");
            await Device.Until(() => Device.Dialogs.Saw("Deleted 1 records"));
            var left = (await DeliveryPlusDB.GetAllCommLogEntries()).Select(e => e.Message).ToList();
            Assert.Contains("new", left);
            Assert.DoesNotContain("old", left);

            // btnLog emails the log. The outbox is polled until a message with the log's title
            // appears.
            Device.Do("tap btnLog");
            await Device.Until(() => Outbox().Any(m => m.Contains("Delivery Plus Communications Log")));
            var email = Outbox().First(m => m.Contains("Delivery Plus Communications Log"));
            Assert.Contains("CommLog.xml", email);
            Assert.DoesNotContain("(missing)", email);
        }

        [Fact]
        public async Task TheDatabaseStatisticsListTheTablesAndTheWipeClearsThem()
        {
            await MainWithRouteR1();
            await Device.Reach("== Setup ==", "tap ibtnSettings");
            // The statistics count the rows of each table after the download: 1 delivery and 2
            // stops for R1.
            var screen = await Device.Reach("Delivery | 1 Records", "tap btnView");
            Device.Shows("Stop | 2 Records", screen);

            // Five taps on btnDelete count down to "Tap here 1 more time", and the sixth tap below
            // carries out the wipe.
            await Device.Reach("Tap here 1 more time", "tap btnDelete", "tap btnDelete", "tap btnDelete", "tap btnDelete", "tap btnDelete");
            Device.Do("tap btnDelete");

            await Device.Until(() => Device.Dialogs.Saw("Database Cleared"));
            // The warning alert appears before the wipe and is answered with its first button,
            // like every alert.
            Assert.True(Device.Dialogs.Saw("THIS ACTION WILL RESULT IN ALL DATA BEING LOST."));
            Assert.Empty(await DeliveryPlusDB.GetAllDeliveries());
        }

        [Fact]
        public async Task ABluetoothScannerIsChosenFromTheNearbyDevices()
        {
            var nearby = Path.Combine(Device.Folder, "bluetooth.txt");
            var noEmdk = Path.Combine(Device.Folder, "no-emdk.txt");
            File.WriteAllText(nearby, "AA:BB:CC:DD:EE:01\tRing Scanner\tpaired\nAA:BB:CC:DD:EE:02\tPocket Scanner\n");
            File.WriteAllText(noEmdk, string.Empty);
            try
            {
                await MainWithRouteR1();
                // With no internal scanner found, the app offers the paired Ring Scanner at
                // startup.
                await Device.Until(() => Device.Dialogs.Saw("Scanner Selection: An internal Zebra scanner was not found, but a Bluetooth device named Ring Scanner was found."));
                await Device.Reach("== Setup ==", "tap ibtnSettings");
                await Device.Reach("[button1] (Select Scanner)", "tap bnPrinter");
                // Tapping button1 twice brings up the nearby list, where Pocket Scanner is not yet
                // paired.
                await Device.Reach("row 1: Pocket Scanner | Not Paired", "tap button1", "tap button1");
                // Choosing the row once pairs the device, and choosing it a second time selects it
                // as the scanner.
                await Device.Reach("row 1: Pocket Scanner | Paired", "row mvxListView1 1");
                await Device.Reach("[tvScannerName] Pocket Scanner", "row mvxListView1 1");
                Device.Do("tap btnOK");
                // Waits up to 15 seconds for the name and the connected state to show on the same
                // render.
                await Device.Until(() => Device.Phone.Render() is var screen && screen.Contains("[tvScannerDescription] Pocket Scanner") && screen.Contains("Scanner Connected"), 15);
                Assert.Contains("AA:BB:CC:DD:EE:02\tPocket Scanner\tpaired", File.ReadAllText(nearby));

                await Device.Reach("== Delivery Plus ==", "back", "back");
                await Device.Reach("row 1: 2 | C2 Store", "row lvDeliveries 0", "choose View Stops");
                await Device.Reach("== Deliver Stop ==", "row lvStops 0", "choose Begin Delivery");
                // A scan on Deliver Stop now delivers the line, which shows the chosen scanner's
                // input reaching the app.
                await Device.Reach("[etQtyDelivered] <1>", "scan 111");
            }
            finally
            {
                // Removes no-emdk.txt even when the test fails, since every test of the run shares
                // the device folder.
                File.Delete(noEmdk);
            }
        }

        [Fact]
        public async Task APrinterIsChosenFromTheNearbyPrintersAndTested()
        {
            File.WriteAllText(Path.Combine(Device.Folder, "printers.txt"), "BT\t00:11:22:33:44:55\tTruck Printer\nTCP\t192.0.2.7\n");
            await Device.Start(Device.AcceptedPrivacyPolicy);
            await Device.Reach("== Setup ==", "tap ibtnSettings");
            await Device.Reach("== Device Details ==", "tap bnPrinter");
            await Device.Reach("== Printer Selection ==", "tap bnPrinter");

            // The order of the two printers is not fixed, so the row of Truck Printer is read from
            // the screen.
            var screen = await Device.Reach("row 1: ", "tap button1");
            var truck = "row mvxListView1 " + (screen.Contains("row 0: Truck Printer") ? 0 : 1);
            // Choosing Truck Printer runs its connection test, and the screen then offers "Use
            // This Printer".
            screen = await Device.Reach("(Use This Printer)\n", truck);
            Device.Shows("Connected to 00:11:22:33:44:55", screen);

            // Another printer can't be accepted while its own test runs.
            var selection = Assert.IsType<PrinterSelectionViewModel>(Device.Top);
            // Clicks the IP printer's command directly on the view model while the Bluetooth test
            // state is still shown.
            selection.PrinterList.Single(p => p.PrinterConnectionType == PrinterConnTypes.IP).ClickedCommand.Execute(null);
            Assert.False(selection.IsValidPrinterSelected);
            await Device.Reach("Connected to 192.0.2.7");
            // Choosing Truck Printer again, then btnTest, accepts it and returns to Device
            // Details.
            await Device.Reach("Connected to 00:11:22:33:44:55", truck);
            await Device.Reach("== Device Details ==", "tap btnTest");

            // The accepted printer is kept in Settings as its address and connection type.
            Assert.Equal("00:11:22:33:44:55", Settings.PrinterConnectionAddress);
            Assert.Equal(PrinterConnTypes.Bluetooth, Settings.PrinterConnectionType);
        }

        [Fact]
        public async Task TheAboutScreenShowsTheAppsVersion()
        {
            await Device.Start(Device.AcceptedPrivacyPolicy);
            await Device.Reach("== Setup ==", "tap ibtnSettings");

            var screen = await Device.Reach("== About ==", "tap bntAbout");

            // The version matches "1.0", the PrivacyPolicyVersion that AcceptedPrivacyPolicy
            // stores.
            Device.Shows("[txtStatus] 1.0", screen);
        }

        [Fact]
        public async Task DiagnosticsAreSavedAndEmailedFromTheOptionsMenu()
        {
            await MainWithRouteR1();
            // Waits until the options menu lists action_diag, so the item exists before it is
            // chosen.
            await Device.Reach("action_diag", "show");

            Device.Do("menu action_diag");

            await Device.Until(() => Outbox().Any(m => m.Contains("Delivery Plus Diagnostic Log")));
            var email = Outbox().First(m => m.Contains("Delivery Plus Diagnostic Log"));
            Assert.Contains("POD_Diag.txt", email);
            Assert.Contains("DiagScreen.jpg", email);
            Assert.DoesNotContain("(missing)", email);
            // The question alert was answered with its first button, which led to the email being
            // sent.
            Assert.True(Device.Dialogs.Saw("Would you like to send diagnostic app data?"));
        }

        [Fact]
        public async Task TheDeviceDetailsScanTestShowsTheLastBarcode()
        {
            await Device.Start(Device.AcceptedPrivacyPolicy);
            await Device.Reach("== Setup ==", "tap ibtnSettings");
            await Device.Reach("== Device Details ==", "tap bnPrinter");

            // The scanned text appears in etLastBarcode on Device Details.
            await Device.Reach("[etLastBarcode] <TEST123>", "scan TEST123");
        }
    }
}
