using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeliveryPlus.Core;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Helpers;
using Xunit;

namespace DeliveryPlus.Tests
{
    /// <summary>The delivery screens on the host stand-in, from a downloaded route to a delivered stop.</summary>
    public class DeliveryScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test has its own back
        /// office, closed by Dispose.
        /// </summary>
        private readonly BackOfficeFixture _backOffice = new BackOfficeFixture();

        public void Dispose() => _backOffice.Dispose();

        /// <summary>Route R1 downloaded from the back office onto Main; before runs first, after the start.</summary>
        private async Task MainWithRouteR1(Func<Task> before = null)
        {
            await Device.StartPointedAt(_backOffice.Server.Port);
            if (before != null)
                await before();
            // The wait for "row 1: R2" ensures the refresh has listed both routes before row 0 is
            // downloaded.
            await Device.Reach("row 1: R2", "tap ibtnRefresh");
            await Device.Reach("R1 | D1 | Downloaded", "tap btnDownload lvDeliveries 0");
        }

        /// <summary>Route R1 downloaded from the back office and its stop list open.</summary>
        private async Task<string> StopList()
        {
            // Selecting row 0 reveals View Stops. The final wait is for the second stop's row, so
            // the returned screen lists both stops.
            await MainWithRouteR1();
            await Device.Reach("[btnView] (View Stops)", "row lvDeliveries 0");
            return await Device.Reach("row 1: 2 | C2 Store", "choose View Stops");
        }

        /// <summary>
        /// Opens Deliver Stop for stop 1, the first row of lvStops. The button id is used exactly
        /// as the app spells it.
        /// </summary>
        private async Task<string> DeliveringStopOne()
        {
            await StopList();
            await Device.Reach("[btnBeginDeliery]", "row lvStops 0");
            return await Device.Reach("== Deliver Stop ==", "choose Begin Delivery");
        }

        /// <summary>
        /// The control record is written after the stop list opens but before Begin Delivery, so
        /// Deliver Stop opens asking for a location label, which shows as "(Override Location)".
        /// </summary>
        private async Task DeliveringStopOneWithItsLocationLabelRequired()
        {
            await StopList();
            await DeliveryPlusDB.AddRecordToDatabase("Control", "LocationLabelRequired\tB\tYes");
            await Device.Reach("[btnBeginDeliery]", "row lvStops 0");
            await Device.Reach("(Override Location)", "choose Begin Delivery");
        }

        /// <summary>
        /// Scans 111 and then 112, one for each of stop 1's lines. Each scan is waited for on the
        /// screen before the next, so the two scans do not overlap.
        /// </summary>
        private static async Task BothLinesScanned()
        {
            await Device.Reach("[etQtyDelivered] <1>", "scan 111");
            await Device.Reach("[tvItemDescr] Item 2\n", "scan 112");
        }

        /// <summary>
        /// Stop 1 of today's R1 for "XX", read from the database each time it is called.
        /// </summary>
        private static Task<Stop> StopOne() => DeliveryPlusDB.GetStop("XX", DateTime.Today, "R1", 1);

        /// <summary>
        /// A line of document D11 on stop 1, by line number.
        /// </summary>
        private static Task<DeliveryDocumentDetail> Line(int lineNumber) => DeliveryPlusDB.GetDeliveryDocumentDetail("XX", DateTime.Today, "R1", 1, "D11", lineNumber);

        [Fact]
        public async Task TheStartOfDayInspectionIsSavedAndSent()
        {
            // The control record is written after launch, so LoadControlFlags reloads the flags;
            // otherwise the inspection would not open when View Stops is chosen.
            await MainWithRouteR1(async () =>
            {
                await DeliveryPlusDB.AddRecordToDatabase("Control", "DisableStartOfDayScreen\tB\tNo");
                await DeliveryPlus.Core.App.LoadControlFlags();
            });
            await Device.Reach("[btnView] (View Stops)", "row lvDeliveries 0");
            // With the start-of-day screen enabled, View Stops opens the inspection before the
            // stop list.
            await Device.Reach("[llAirSystem] [ ] Air System", "choose View Stops");

            await Device.Reach("== View Stops ==", "check llAirSystem", "type etAirSystemComment Hose checked", "type etNotes Low air pressure", "tap btnOK");
            var status = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);
            // Only llAirSystem was checked, so tractor tires stay false, and the etNotes text is
            // stored as OtherComment.
            Assert.True(status.IsAirSystemOK);
            Assert.False(status.IsTractorTiresOK);
            Assert.Equal("Low air pressure", status.OtherComment);
            // The inspection is uploaded as DayStart and carries the air system comment typed on
            // the screen.
            await Device.Until(() => _backOffice.Uploads.Contains("DayStart"));
            Assert.Contains("Hose checked", _backOffice.Uploads);
        }

        [Fact]
        public async Task TheStopListShowsTheDownloadedRoutesStops()
        {
            var screen = await StopList();

            Device.Shows("== View Stops ==", screen);
            // Both stops share the same address, and a freshly downloaded stop reads Undelivered.
            Device.Shows("row 0: 1 | C1 Store | Undelivered | 1 Main St", screen);
            Device.Shows("row 1: 2 | C2 Store | Undelivered | 1 Main St", screen);
        }

        [Fact]
        public async Task ScanningDeliversTheStopsLinesAndRefusesAnotherStopsBarcode()
        {
            await DeliveringStopOne();

            // The first scan of 111 delivers one unit of Item 1, raising the area's delivered
            // total to 1 of the 2 shipped.
            var screen = await Device.Reach("[tvAreaTtlDlv] 1\n", "scan 111");
            Device.Shows("[tvItemDescr] Item 1\n", screen);
            Device.Shows("[tvAreaTtlShip] 2\n", screen);
            Device.Shows("[etQtyDelivered] <1>", screen);
            screen = await Device.Reach("[tvAreaTtlDlv] 2\n", "scan 112");
            Device.Shows("[tvItemDescr] Item 2\n", screen);
            Device.Shows("[etQtyDelivered] <1>", screen);

            // LBL121 belongs to another stop. It is refused with an alert, and the current line
            // and quantity stay as they were.
            Device.Do("scan LBL121");
            await Device.Until(() => Device.Dialogs.Saw("Scanned Barcode is from different stop."));
            screen = Device.Phone.Render();
            Device.Shows("[tvItemDescr] Item 2\n", screen);
            Device.Shows("[etQtyDelivered] <1>", screen);
        }

        [Fact]
        public async Task ChoosingCatchWeightsRecordsTheWeightsDelivered()
        {
            await DeliveringStopOne();
            await Device.Reach("[tvItemDescr] Item 2\n", "scan 112");
            // Item 2 has one catch weight of 10.5, listed already checked.
            await Device.Reach("row 0: [x] 10.5", "tap btnWeights");

            // Unchecking that weight leaves 0 of the 1 expected, so Done is refused; the alert
            // text is matched as the app spells it.
            Device.Do("tap checkBox1 lvWeights 0", "tap btnDone");
            await Device.Until(() => Device.Dialogs.Saw("Excpected 1 weights, but 0 selected."));

            // Checking the weight again shows the selection, and Done accepts it.
            await Device.Reach("1/10.5# selected", "tap checkBox1 lvWeights 0", "tap btnDone");
            // Single also asserts that R1 holds exactly one weight record.
            var weight = (await DeliveryPlusDB.GetWeightsForDelivery("XX", DateTime.Today, "R1")).Single();
            Assert.True(weight.IsDelivered);
        }

        [Fact]
        public async Task APriceAdjustmentSendsItsCreditEmailWithThePhoto()
        {
            await DeliveringStopOne();
            // The credit form opens with editText4 prefilled with the credit email address.
            await Device.Reach("[editText4] <credits@backoffice.test>", "tap btnPartialCredit");
            // Types a price of 1.25 and a quantity of 1, then opens the reason drop-down, which
            // shows as a dialog.
            await Device.Reach("-- dialog", "type editText1 1.25", "type editText2 1", "tap mvxSpinner1");
            // Chooses the reason, turns on switch1, takes a photo with imageButton1 and sends with
            // button1.
            Device.Do("choose DMG Damaged", "check switch1", "tap imageButton1", "tap button1");

            var outbox = Path.Combine(Device.Folder, "outbox");
            // Returns the first outbox file mentioning the credit address, or null while there is
            // none or the outbox folder does not exist yet.
            Func<string> email = () => Directory.Exists(outbox) ? Directory.GetFiles(outbox).Select(File.ReadAllText).FirstOrDefault(f => f.Contains("credits@backoffice.test")) : null;
            await Device.Until(() => email() != null);
            Assert.Contains("Reason: DMG - Damaged", email());
            Assert.Contains("CRD11-1.jpg", email());
            Assert.DoesNotContain("(missing)", email());
            // The line's IsAdjustmentEmailSent flag is written after the email, so it is polled as
            // well.
            await Device.Until(() => Line(1).Result.IsAdjustmentEmailSent);

            // Save after the email keeps the adjustment, and a later + on Deliver Stop does too.
            await Device.Reach("[tvPartialMsg] Adjust 1 @ $1.25", "tap btnDone");
            // The + tap saves the line again, and the asserts below check that the adjustment, the
            // flag and the photo survive it.
            await Device.Reach("[etQtyDelivered] <1>", "tap ibtnPlus");
            var line = await Line(1);
            Assert.Equal(1.25, line.AdjustAmount);
            Assert.True(line.IsAdjustmentEmailSent);
            Assert.EndsWith("CRD11-1.jpg", line.PhotoFilename);
        }

        [Fact]
        public async Task APhotoTakenAloneIsSavedOnTheAdjustedLine()
        {
            await DeliveringStopOne();
            await Device.Reach("[editText4] <credits@backoffice.test>", "tap btnPartialCredit");
            await Device.Reach("-- dialog", "type editText1 1.25", "type editText2 1", "tap mvxSpinner1");
            // Saves the adjustment with no photo and no email.
            await Device.Reach("[tvPartialMsg] Adjust 1 @ $1.25", "choose DMG Damaged", "tap btnDone");

            // Reopening the credit form shows the saved amount.
            await Device.Reach("[editText1] <1.25>", "tap btnPartialCredit");
            // A photo taken on its own is named after the line, just like one sent with an email.
            await Device.Reach("CRD11-1.jpg", "tap imageButton1");
            await Device.Reach("== Deliver Stop ==", "tap btnDone");
            Assert.EndsWith("CRD11-1.jpg", (await Line(1)).PhotoFilename);
        }

        [Fact]
        public async Task APickupLinesCreditNoteIsSavedBeforeItsReasonIsChosen()
        {
            // Stop 2, the second row of lvStops, is the stop with the pickup line.
            await StopList();
            await Device.Reach("[btnBeginDeliery]", "row lvStops 1");
            await Device.Reach("== Deliver Stop ==", "choose Begin Delivery");
            // Done leads to the outs list, where a Crate line appears.
            var screen = await Device.Reach("Crate |", "tap btnDone");
            // The rows have no fixed order, so the regex takes the number of the row whose header
            // line is directly followed by the "Crate |" line.
            var row = System.Text.RegularExpressions.Regex.Match(screen, @"row (\d+): [^\n]*\nCrate \|").Groups[1].Value;

            Device.Do("type editTextCreditNote elvOutList " + row + " Crate left at the dock");
            await Device.Until(() => DeliveryPlusDB.GetDeliveryDocumentDetail("XX", DateTime.Today, "R1", 2, "P12", 1).Result.CreditNote == "Crate left at the dock");
        }

        [Fact]
        public async Task AShortLineIsResolvedWithAReason()
        {
            await DeliveringStopOne();
            await Device.Reach("[etQtyDelivered] <1>", "scan 111");
            await Device.Reach("== Outs ==", "tap btnDone");
            // Next stays disabled until the short line has a reason.
            await Device.Reach("[btnDone] (Next) (disabled)");

            await Device.Reach("-- dialog", "tap mvxSpinner2");
            // Chooses SHT, closes the dialog with button2 and types a note on row 0. Next then
            // becomes enabled.
            var screen = await Device.Reach("[btnDone] (Next)\n", "choose SHT Short shipped", "tap button2", "type editTextCreditNote elvOutList 0 Two cases short");
            // The row shows Item 2, the short quantity of 1 and the chosen reason.
            Device.Shows("Item 2 | 1 | SHT Short shipped |", screen);
            await Device.Reach("== Sign Stop ==", "tap btnDone");

            Assert.Equal("SHT", (await Line(2)).Reason);
            await Device.Reach("== View Stops ==", "type txtName Pat Doe", "sign spvSignature", "tap btnDone");
            // The upload carries the reason, document, line and note, separated by tabs.
            await Device.Until(() => _backOffice.Uploads.Contains("Short shipped\tD11\t2\tTwo cases short"));
        }

        [Fact]
        public async Task TheInvoiceScanIsConfirmedBeforeSigning()
        {
            await DeliveringStopOne();
            // The record is added after Deliver Stop has opened, yet it still applies when Done is
            // tapped.
            await DeliveryPlusDB.AddRecordToDatabase("Control", "RequireInvoiceScan\tB\tYes");
            await BothLinesScanned();
            await Device.Reach("== Confirm Invoice Scan ==", "tap btnDone");
            // Next stays disabled until the invoice has a reason for its missing scan.
            await Device.Reach("[btnDone] (Next) (disabled)");

            await Device.Reach("-- dialog", "tap mvxSpinner1 lvInv 0");
            await Device.Reach("== Sign Stop ==", "choose NOLBL - Label missing", "tap btnDone");

            // The chosen reason is stored as the document's NoScanReason.
            Assert.Equal("NOLBL", (await DeliveryPlusDB.GetDeliveryDocument("XX", DateTime.Today, "R1", 1, "D11")).NoScanReason);
        }

        [Fact]
        public async Task SigningSavesTheSignatureAndCompletesTheStop()
        {
            await DeliveringStopOne();
            await BothLinesScanned();
            await Device.Reach("== Sign Stop ==", "tap btnDone");

            // A name without a signature is refused, and Sign Stop stays open.
            Device.Do("type txtName Pat Doe", "tap btnDone");
            await Device.Until(() => Device.Dialogs.Saw("Signature is required."));
            Device.Shows("== Sign Stop ==", Device.Phone.Render());

            await Device.Reach("== View Stops ==", "sign spvSignature", "tap btnDone");
            var stop = await StopOne();
            Assert.Equal(StopStatus.DeliveryCompleted, stop.CurrentStopStatus);
            // The signature is a separate record, reached through the stop's SignatureID.
            var signature = await DeliveryPlusDB.GetSignature(stop.SignatureID);
            Assert.Equal("Pat Doe", signature.Name);
            Assert.Contains(",", signature.SignatureData);
            // The stop's completion is uploaded; the tab-delimited End marks it.
            await Device.Until(() => _backOffice.Uploads.Contains("\tEnd\t"));

            // Reopened, Sign Stop shows the saved signature, so Save needs no new one.
            Device.Dialogs.Clear();
            await Device.Reach("row 0: 1 | C1 Store | DeliveryCompleted", "show");
            await Device.Reach("[txtName] <Pat Doe>", "row lvStops 0", "choose Sign Stop");
            await Device.Reach("== View Stops ==", "tap btnDone");
            Assert.False(Device.Dialogs.Saw("Signature is required."));

            // A stop that holds its signature but is not marked signed keeps that signature when saved.
            stop = await StopOne();
            // Clears IsSigned directly in the database, while the signature record stays.
            stop.IsSigned = false;
            await DeliveryPlusDB.SaveItemAsync(stop);
            await Device.Reach("== Delivery Plus ==", "back");
            await Device.Reach("row 0: 1 | C1 Store", "row lvDeliveries 0", "choose View Stops");
            await Device.Reach("[txtName] <Pat Doe>", "row lvStops 0", "choose Sign Stop");
            await Device.Reach("== View Stops ==", "tap btnDone");
            stop = await StopOne();
            // Saving Sign Stop with the signature it shows marks the stop as signed again and
            // keeps its signature record.
            Assert.True(stop.IsSigned);
            Assert.NotNull(await DeliveryPlusDB.GetSignature(stop.SignatureID));
        }

        [Fact]
        public async Task APaymentIsCollectedAndANegativeAmountRefused()
        {
            await DeliveringStopOne();
            await BothLinesScanned();
            await Device.Reach("== Sign Stop ==", "tap btnDone");
            // The payment screen lists the invoice as not yet paid.
            await Device.Reach("| [ ] Paid", "tap btnMakePayment");

            // A negative cash amount is refused with an alert, even with the invoice ticked.
            Device.Do("type etCashAmt -5", "tap checkBox1 lvInv 0", "tap btnDone");
            await Device.Until(() => Device.Dialogs.Saw("Payment amounts must be positive."));
            Device.Shows("== Collect Payment ==", Device.Phone.Render());

            // The invoice tick from the refused attempt stays, so only the amount is typed again.
            await Device.Reach("== Sign Stop ==", "type etCashAmt 21.00", "tap btnDone");
            var stop = await StopOne();
            Assert.True(stop.IsPaymentPosted);
            Assert.Equal(21.00, stop.TtlPayment);
        }

        [Fact]
        public async Task TheReceiptIsPrintedWithTheSignature()
        {
            File.WriteAllText(Path.Combine(Device.Folder, "printers.txt"), "BT\t00:11:22:33:44:55\tTruck Printer\nTCP\t192.0.2.7\n");
            await DeliveringStopOne();
            await BothLinesScanned();
            await Device.Reach("== Sign Stop ==", "tap btnDone");
            // No printer has been chosen yet, so Print opens Printer Selection first.
            await Device.Reach("== Printer Selection ==", "type txtName Pat Doe", "sign spvSignature", "tap btnPrint");
            // Waits for the second row, so both printers are listed before Truck Printer's row is
            // worked out.
            var screen = await Device.Reach("row 1: ");
            Device.Shows("192.0.2.7", screen);
            await Device.Reach("(Use This Printer)\n", "row mvxListView1 " + (screen.Contains("row 0: Truck Printer") ? 0 : 1));
            // btnTest accepts the printer and moves on to Print Receipt.
            await Device.Reach("== Print Receipt ==", "tap btnTest");

            Device.Do("tap btnPrint");

            var printed = Path.Combine(Device.Folder, "printers", "BT_00_11_22_33_44_55.prn");
            // Waits up to 30 seconds for BEEP in the printer's output file.
            await Device.Until(() => File.Exists(printed) && File.ReadAllText(printed).Contains("BEEP"), 30);
            var receipt = File.ReadAllText(printed);
            Assert.Contains("Delivery Confirmation", receipt);
            Assert.Contains("D11", receipt);
            // The signature is printed as a scaled image.
            Assert.Contains("[image 480x160 at 50,0 scaled 400x100]", receipt);
        }

        [Fact]
        public async Task AReceiptIsNotSentToAPrinterOutOfReach()
        {
            await DeliveringStopOne();
            await BothLinesScanned();
            Settings.PrinterConnectionType = PrinterConnTypes.Bluetooth;
            Settings.PrinterConnectionAddress = "00:11:22:33:44:66";
            await Device.Reach("== Sign Stop ==", "tap btnDone");
            await Device.Reach("== Print Receipt ==", "type txtName Pat Doe", "sign spvSignature", "tap btnPrint");

            Device.Do("tap btnPrint");

            // Waits up to 15 seconds for the connection error and for the print button to be back.
            await Device.Until(() => Device.Phone.Render() is var screen && screen.Contains("Could not connect to printer 00:11:22:33:44:66") && screen.Contains("[btnPrint]"), 15);
            // The printer was not reached, so no verified connection is shown and no printing
            // alert is raised.
            Assert.DoesNotContain("Connection Verified", Device.Phone.Render());
            Assert.False(Device.Dialogs.Saw("Error printing receipt"));
        }

        [Fact]
        public async Task AStartedRouteIsDownloadedAgainOnlyAfterAYes()
        {
            await DeliveringStopOne();
            // Two backs return to the main screen, where the route now reads In Process.
            await Device.Reach("R1 | D1 | In Process", "back", "back");
            Device.Do("row lvDeliveries 0", "choose Download");

            // The warning for a started route is answered with its first button; only its
            // appearance is checked.
            await Device.Until(() => Device.Dialogs.Saw("Delivery has started. Download may destroy delivery information.  Download it anyway?"));
        }

        [Fact]
        public async Task TheMapShowsTheStopsAtTheirGeocodedPositionsAroundTheGpsPosition()
        {
            var geocodes = Path.Combine(Device.Folder, "geocodes.txt");
            var position = Path.Combine(Device.Folder, "position.txt");
            File.WriteAllText(geocodes, "1 Main St,Springfield\t39.80\t-89.64\n");
            File.WriteAllText(position, "39.79,-89.63");
            try
            {
                await MainWithRouteR1();
                // The map header shows the GPS position in tvAddress and tvDescription.
                var screen = await Device.Reach("[tvAddress] 39.79\n[tvDescription] -89.63\n", "row lvDeliveries 0", "choose Map");

                Device.Shows("row 0: C1 Store | 1 Main St,Springfield", screen);
                // Stop 1 is placed at its geocoded position, and 39.80 renders as 39.8.
                Device.Shows("| 39.8 | -89.64 | Undelivered", screen);
                Device.Shows("row 1: C2 Store", screen);
            }
            finally
            {
                File.Delete(geocodes);
                File.Delete(position);
            }
        }

        [Fact]
        public async Task AProductScanIsRefusedUntilTheLocationLabelIsScanned()
        {
            await DeliveringStopOneWithItsLocationLabelRequired();

            // A product scanned before the location label is refused, and the quantity stays 0.
            Device.Do("scan 111");
            await Device.Until(() => Device.Dialogs.Saw("Not Location Barcode"));
            Device.Shows("[etQtyDelivered] <0>", Device.Phone.Render());

            // The LOC11 label scan unlocks the product scan.
            await Device.Reach("[etQtyDelivered] <1>", "scan LOC11", "scan 111");
        }

        [Fact]
        public async Task TheLocationLabelCanBeOverridden()
        {
            await DeliveringStopOneWithItsLocationLabelRequired();

            // btnOK asks to override the location scan. Device answers with the first button,
            // which lets the next product scan through.
            Device.Do("tap btnOK");
            await Device.Until(() => Device.Dialogs.Saw("Override Scan: Are you sure you want to override the location scan?"));
            await Device.Reach("[etQtyDelivered] <1>", "scan 111");
        }

        [Fact]
        public async Task TheOptionsMenuTurnsTheScannerAndVoiceOffAndOn()
        {
            await DeliveringStopOne();
            // The scanner toggle shows BarcodeOff in the menu item.
            await Device.Reach("action_scanner (Scanner, BarcodeOff)", "menu action_scanner");
            // Do returns only after the scan is taken, so the unchanged quantity is read straight
            // away.
            Device.Do("scan 111");
            Device.Shows("[etQtyDelivered] <0>", Device.Phone.Render());
            // A second toggle turns the scanner back on, and 111 is delivered.
            await Device.Reach("[etQtyDelivered] <1>", "menu action_scanner", "scan 111");

            await Device.Reach("action_voice (Voice, MicrophoneOn)", "menu action_voice");
            // Each use of action_voice switches the microphone, first on and then off.
            await Device.Reach("action_voice (Voice, MicrophoneOff)", "menu action_voice");
        }

        [Fact]
        public async Task WordsSaidOnDeliverStopAreHeardAndTheAppKeepsListening()
        {
            await DeliveringStopOne();
            await Device.Reach("action_voice (Voice, MicrophoneOn)", "menu action_voice");

            // Say returning true is taken as the phrase having been heard.
            Assert.True(AndroidStub.Speech.Say("deliver one"));
            // Polls until a second phrase is also accepted, which shows that listening resumed
            // after the first.
            await Device.Until(() => AndroidStub.Speech.Say("deliver two"));
            Assert.True(Device.Dialogs.Saw("Listening for Voice Deliveries"));
        }
    }
}
