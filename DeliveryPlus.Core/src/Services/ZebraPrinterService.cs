/*
 * Talks to a Zebra printer through the LinkOS plugin to test a connection, read printer status,
 * and print a delivery receipt for a stop. The three public entry points each start a thread-pool
 * task and report back only through the caller's delegates: progress and error messages go to the
 * update callback, and the final result goes to the completion callback. Every path starts in
 * OpenPrinterConnection. It builds and opens the connection and queries the printer language to
 * verify it. The caller then uses the open connection and must close it. The receipt is sent as
 * several separate blocks of CPCL commands. Their form heights are computed from the same row
 * counts that lay out the rows. StatusTextColor maps each outcome to the colour used to show it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using LinkOS.Plugin;
using LinkOS.Plugin.Abstractions;
using MvvmCross.UI;

namespace DeliveryPlus.Core.Services
{
    /// <summary>
    /// Process-wide singleton that holds no state of its own, so concurrent calls share nothing
    /// except the printer on the other end.
    /// </summary>
    internal class ZebraPrinterService
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the instance once, on first access to
        /// Current, even when several threads race for it.
        /// </summary>
        private static readonly Lazy<ZebraPrinterService> lazy = new Lazy<ZebraPrinterService>(() => new ZebraPrinterService());

        public static ZebraPrinterService Current { get { return lazy.Value; } }

        /// <summary>
        /// The private constructor means Current is the only way to obtain an instance.
        /// </summary>
        ZebraPrinterService()
        {
        }

        /// <summary>
        /// check the status of the printer, callback 
        /// </summary>
        /// <returns>The printer connection async.</returns>
        public void CheckPrinterConnectionAsync(string address, string settings, PrinterConnTypes connectionType,
            PrinterErrorEvent statusUpdateCallback, PrinterStatusEvent statusCompleteCallback)
        {
            // Returns at once; the check runs on the thread pool and its result reaches
            // statusCompleteCallback on that thread, not on the caller's. With no completion
            // callback, only the update callback reports anything.
            Task.Run(async () =>
            {
                if (statusCompleteCallback != null)
                {
                    statusCompleteCallback(this, await CheckPrinterConnection(address, settings, connectionType, statusUpdateCallback));
                }
                else
                {
                    await CheckPrinterConnection(address, settings, connectionType, statusUpdateCallback);
                }

            });

        }

        /// <summary>
        /// check the status of the printer, callback 
        /// </summary>
        /// <returns>The printer connection async.</returns>
        public void CheckPrinterStatusAsync(string address, string settings, PrinterConnTypes connectionType,
            PrinterErrorEvent statusUpdateCallback, PrinterStatusEvent statusCompleteCallback)
        {
            // Same fire-and-forget shape as CheckPrinterConnectionAsync, but the completion
            // callback receives the detailed printer status instead of a bare connect result.
            Task.Run(async () =>
            {
                if (statusCompleteCallback != null)
                {
                    statusCompleteCallback(this, await CheckPrinterStatus(address, settings, connectionType, statusUpdateCallback));
                }
                else
                {
                    await CheckPrinterStatus(address, settings, connectionType, statusUpdateCallback);
                }

            });

        }

        public void PrintReceiptAsync(Stop stop, object signatureBitmap, string printerAddress, string printerSettings, PrinterConnTypes connectionType,
            PrinterErrorEvent statusUpdateCallback, EventHandler receiptCompleteCallback)
        {
            // PrintReceiptForStop returns no task, so this work item ends at its first await while
            // printing continues; receiptCompleteCallback is the only signal that the receipt is
            // finished.
            Task.Run(() =>
            {
                PrintReceiptForStop(stop, signatureBitmap, printerAddress, printerSettings, connectionType, statusUpdateCallback, receiptCompleteCallback);
            });

        }

        /// <summary>
        /// Returns a connected printer only with ErrorStatus Success; Error results may still carry
        /// an open connection. The caller owns any connection returned and must close it. It
        /// returns null when Open does not throw but IsConnected is false, which is why every
        /// caller checks for null.
        /// </summary>
        private async Task<PrinterOpenStatus> OpenPrinterConnection(string address, string settings, PrinterConnTypes connectionType, PrinterErrorEvent statusUpdateCallback)
        {
            IConnection printerConn = null;
            PrinterOpenStatus retVal = null;
            // An empty address or a NoConnection type is treated as "no printer chosen" rather than as an
            // error, so it is shown in gray.
            if (String.IsNullOrEmpty(address) || connectionType == PrinterConnTypes.NoConnection)
            {
                // No connection is attempted. The status is NoPrinter, but the update callback
                // gets an empty message reported as Success.
                retVal = new PrinterOpenStatus() { StatusText = "No printer selected", ConnectionText = String.Empty, PrinterConnection = null, ErrorStatus = PrinterErrorType.NoPrinter };
                if(statusUpdateCallback != null)
                {
                    statusUpdateCallback(this, retVal.ConnectionText, PrinterErrorType.Success);
                }
            }
            else
            {
                // The progress message and its pause happen only when a callback is present, so
                // callers without one skip the waiting.
                if (statusUpdateCallback != null)
                {
                    statusUpdateCallback(this, "Connecting...Please wait...", PrinterErrorType.Initializing);
                    await Task.Delay(100);
                }

                try
                {
                    // Only IP and Bluetooth build a connection, and settings is used only for IP.
                    // Any other type leaves printerConn null and ends in the "Unable to connect"
                    // branch below.
                    switch (connectionType)
                    {
                        case PrinterConnTypes.IP:
                            // For example, address "<host>" and settings "<port>" build the
                            // connection string "TCP:<host>:<port>".
                            printerConn = ConnectionBuilder.Current.Build("TCP:" + address + ":" + settings);
                            break;
                        case PrinterConnTypes.Bluetooth:
                            printerConn = ConnectionBuilder.Current.Build("BT:" + address);


                            break;
                    }
                }
                catch (Exception e)
                {
                    retVal = new PrinterOpenStatus() { StatusText = "Exception connecting to printer : " + e.Message, ConnectionText = String.Empty, PrinterConnection = null, ErrorStatus = PrinterErrorType.Error };
                    if (statusUpdateCallback != null)
                    {
                        statusUpdateCallback(this, retVal.StatusText, PrinterErrorType.Error);
                    }
                }

                // A non-null retVal here means the builder threw, so no open is attempted.
                if (printerConn != null && retVal == null)
                {
                    try
                    {
                        // If Open throws, the error status keeps the connection object so the
                        // caller can still close it.
                        printerConn.Open();
                    }
                    catch (Exception e)
                    {
                        retVal = new PrinterOpenStatus() { StatusText = "Exception communicating with printer : " + e.Message, ConnectionText = String.Empty, PrinterConnection = printerConn, ErrorStatus = PrinterErrorType.Error };
                        if (statusUpdateCallback != null)
                        {
                            statusUpdateCallback(this, retVal.StatusText, PrinterErrorType.Error);
                        }
                    }

                    // IsConnected is checked even after Open threw; if it still reports connected,
                    // the language result below replaces that error.
                    if (printerConn.IsConnected)
                    {
                        // determine if this is a CPCL or ZPL printer
                        try
                        {

                            // Asking the printer for its control language is the actual round trip
                            // that confirms the printer answers. A failure here is reported as
                            // Error, with the open connection attached.
                            PrinterLanguage currentLanguage = ZebraPrinterFactory.Current.GetInstance(printerConn).PrinterControlLanguage;
                            if (statusUpdateCallback != null)
                            {
                                statusUpdateCallback(this, "Printer Language " + currentLanguage.ToString(), PrinterErrorType.Information);
                                // This one-second pause runs only when progress is being reported.
                                await Task.Delay(1000);
                            }
                            retVal = new PrinterOpenStatus() { ConnectionText = "Connected to " + address, PrinterConnection = printerConn, ErrorStatus = PrinterErrorType.Success, StatusText = String.Empty };
                            if (statusUpdateCallback != null)
                            {
                                statusUpdateCallback(this, retVal.ConnectionText, PrinterErrorType.Success);
                            }
                        }
                        catch (Exception e)
                        {
                            retVal = new PrinterOpenStatus() { StatusText = "Exception Retrieving Printer Language " + e.Message, PrinterConnection = printerConn, ErrorStatus = PrinterErrorType.Error, ConnectionText = String.Empty };
                            if (statusUpdateCallback != null)
                            {
                                statusUpdateCallback(this, retVal.StatusText, PrinterErrorType.Error);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when no connection object was built and no earlier error was
                    // recorded, for example for an unsupported connection type.
                    if (retVal == null)
                    {
                        retVal = new PrinterOpenStatus() { StatusText = "Unable to connected to " + address, ConnectionText = String.Empty, PrinterConnection = null, ErrorStatus = PrinterErrorType.Error };
                        if(statusUpdateCallback != null)
                        {
                            statusUpdateCallback(this, retVal.ConnectionText, PrinterErrorType.Success);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only tests that a connection can be opened and verified; the connection is closed
        /// straight away and the open result is passed on with its colour.
        /// </summary>
        private async Task<CurrentPrinterStatus> CheckPrinterConnection(string address, string settings, PrinterConnTypes connectionType, PrinterErrorEvent statusUpdateCallback)
        {
            CurrentPrinterStatus retVal = null;
            PrinterOpenStatus openStat = await OpenPrinterConnection(address, settings, connectionType, statusUpdateCallback);
            // Null comes from the connected-false case in OpenPrinterConnection and is turned into
            // a red failure.
            if (openStat == null)
            {
                retVal = new CurrentPrinterStatus() { StatusText = "Failed to connect to printer", ConnectionText = String.Empty, TextColor = MvxColors.Red };
                if (statusUpdateCallback != null)
                {
                    statusUpdateCallback(this, retVal.StatusText, PrinterErrorType.Error);
                }
            }
            else
            {
                if (openStat.PrinterConnection != null && openStat.PrinterConnection.IsConnected)
                {
                    openStat.PrinterConnection.Close();
                }

                // The texts pass through unchanged, and StatusTextColor picks the colour from the
                // open outcome. For example, NoPrinter shows "No printer selected" in dark gray.
                retVal = new CurrentPrinterStatus() { StatusText = openStat.StatusText, ConnectionText = openStat.ConnectionText, TextColor = StatusTextColor(openStat.ErrorStatus) };
            }
            return retVal;
        }

        /// <summary>
        /// Sends the receipt in this order: a reset block, then the header form, the
        /// invoice-details form and the payment form, then the signature image and a final beep.
        /// Each is written as one CRLF-joined block. The completion callback runs after both the
        /// failure branch and the print branch.
        /// </summary>
        private async void PrintReceiptForStop(Stop Stop, object signatureBitmap, string printerAddress, string printerSettings, PrinterConnTypes connectionType,
            PrinterErrorEvent statusUpdateCallback, EventHandler receiptPrintComplete)
        {
            PrinterOpenStatus openStat = await OpenPrinterConnection(printerAddress, printerSettings, connectionType, statusUpdateCallback);
            // Only a Success open has a verified connection to print on; any other open result is
            // reported with its own text.
            if (openStat == null || openStat.ErrorStatus != PrinterErrorType.Success)
            {
                statusUpdateCallback?.Invoke(this, openStat == null ? "Failed to connect to printer" : openStat.StatusText, PrinterErrorType.Error);
                // A failed open can still hold a live connection, for example when the language
                // query threw, so it is closed here.
                if (openStat?.PrinterConnection != null && openStat.PrinterConnection.IsConnected)
                {
                    openStat.PrinterConnection.Close();
                }
            }
            else
            {
                if (statusUpdateCallback != null)
                {
                    statusUpdateCallback(this, "Connection Verified, Begin Receipt Print ...", PrinterErrorType.Information);
                    await Task.Delay(100);
                }

                try
                {
                    IZebraPrinter printer = ZebraPrinterFactory.Current.GetInstance(openStat.PrinterConnection);
                    if (printer != null)
                    {
                        statusUpdateCallback?.Invoke(this, "Building Receipt Data ...", PrinterErrorType.Information);
                        // A missing CompanyName control record gives an empty string, so the first
                        // header line prints blank rather than failing.
                        Control companyNameRec = await DeliveryPlusDB.GetControl("CompanyName");
                        string companyName = (companyNameRec == null ? string.Empty : companyNameRec.sValue);
                        List<string> outList = new List<string>();
                        List<string> addrList = new List<string>();
                        // Each document is recalculated before its detail lines are collected, so
                        // the per-document values printed later are read after the recalculation.
                        List<DeliveryDocument> docs = (await DeliveryPlusDB.GetDocumentsForStop(Stop)).ToList<DeliveryDocument>();
                        List<DeliveryDocumentDetail> details = new List<DeliveryDocumentDetail>();

                        if (docs != null)
                        {
                            foreach (DeliveryDocument doc in docs)
                            {
                                await doc.RecalculateDeliveredTotals(false);
                                details.AddRange((await DeliveryPlusDB.GetDetailsForDocument(doc)));
                            }
                        }
                        // An "out" is a line whose delivered count differs from the shipped
                        // quantity rounded up. For example, shipped 2.5 and delivered 3 is not an
                        // out, but shipped 3 and delivered 1 is.
                        List<DeliveryDocumentDetail> outs = details.Where(x => x.QtyDelivered != (int)Math.Ceiling(x.QtyShipped)).ToList<DeliveryDocumentDetail>();
                        // Any line with a nonzero adjustment is a credit request, so the same line
                        // can appear both here and in outs.
                        List<DeliveryDocumentDetail> adjs = details.Where(x => x.AdjustQty != 0).ToList<DeliveryDocumentDetail>();

                        // Total delivered pieces over all lines of all documents, printed on the
                        // DELIVERY TOTAL row.
                        int piecesDelivered = 0;
                        foreach (DeliveryDocumentDetail item in details)
                        {
                            piecesDelivered += item.QtyDelivered;
                        }
                        // Every block is one string of commands joined with CRLF and ending in
                        // CRLF, then written as UTF-8 bytes in a single Write.
                        string eol = "\r\n";
                        int i = 0;
                        int iOffset = 0;
                        statusUpdateCallback?.Invoke(this, "Resetting Printer ...", PrinterErrorType.Information);
                        // The journal and form-feed settings are sent on their own before any
                        // form; the signature step later changes the form-feed setting again.
                        outList.Add("! U1 JOURNAL");
                        outList.Add("! U1 SETFF 10 2");
                        printer.Connection.Write(Encoding.UTF8.GetBytes(string.Join(eol, outList) + eol));
                        outList.Clear();

                        statusUpdateCallback?.Invoke(this, "Printing Receipt Header ...", PrinterErrorType.Information);
                        addrList.Add(Stop.Name);
                        if (!string.IsNullOrEmpty(Stop.Address1))
                        {
                            addrList.Add(Stop.Address1);
                        }
                        if (!string.IsNullOrEmpty(Stop.Address2))
                        {
                            addrList.Add(Stop.Address2);
                        }
                        // The city/state/zip line is always the last address line; Address1 and
                        // Address2 are included only when non-empty.
                        addrList.Add((Stop.City.Trim() + " " + Stop.State.Trim() + " " + Stop.Zip.Trim()));

                        // The form height is derived from the address line count. With name, one
                        // street line and the city line, it is (3 + 3) * 50 + 40 = 340.
                        outList.Add("! 0 200 200 " + ((addrList.Count + 3) * 50 + 40).ToString() + " 1");
                        outList.Add("TEXT 4 0 20 20 " + companyName.ToUpper());
                        outList.Add("TEXT 4 0 20 70 Delivery Confirmation");
                        outList.Add("TEXT 4 0 20 120 Printed @ " + (DateTime.Now.ToLocalTime()).ToString());
                        // A right-justified label column that ends at x 100, printed as multiline
                        // text with 50-dot line spacing.
                        outList.Add("RIGHT 100");
                        outList.Add("ML 50");
                        outList.Add("TEXT 4 0 20 170");
                        outList.Add("For:");
                        // "For:" fills the first row and a lone ":" fills each further row, so the
                        // label column has as many rows as the address column printed at x 120.
                        if (addrList.Count > 1)
                        {
                            for (i = 1; i < addrList.Count; i++)
                            {
                                outList.Add(":");
                            }
                        }
                        outList.Add("ENDML");
                        outList.Add("LEFT");
                        outList.Add("ML 50");
                        outList.Add("TEXT 4 0 120 170");
                        outList.AddRange(addrList);
                        outList.Add("ENDML");
                        outList.Add("FORM");
                        outList.Add("PRINT");
                        printer.Connection.Write(Encoding.UTF8.GetBytes(string.Join(eol, outList) + eol));
                        outList.Clear();

                        statusUpdateCallback?.Invoke(this, "Printing Invoice Details ...", PrinterErrorType.Information);
                        // compute total height for invoice detail
                        iOffset = ((docs.Count + 1) * 50 + 20) +
                            (outs.Count == 0 ? 0 : (outs.Count * 50) + 75) +
                            (adjs.Count == 0 ? 0 : (adjs.Count * 50) + 75);

                        // The height uses the same row steps as the loops below. For example, 2
                        // documents, 1 out and no credits give (3 * 50 + 20) + (1 * 50 + 75) + 0 =
                        // 295. The 75 is the 20-dot gap plus the 55-dot section title.
                        outList.Add("! 0 200 200 " + iOffset.ToString() + " 1");
                        outList.Add("TEXT 4 0 20 20 INVOICE");
                        outList.Add("RIGHT 525");
                        outList.Add("TEXT 4 0 20 20 PCS SHP");
                        outList.Add("RIGHT 790");
                        outList.Add("TEXT 4 0 20 20 EXT");
                        outList.Add("LEFT");
                        // An inverse bar over the column titles. Document rows start at 70, just
                        // below it, and each row advances 50.
                        outList.Add("INVERSE-LINE 20 20 20 68 800");
                        iOffset = 70;
                        foreach (var doc in docs)
                        {
                            outList.Add("LEFT");
                            outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " " + doc.DocumentID);
                            outList.Add("RIGHT 520");
                            outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " " + doc.PiecesShipped.ToString());
                            outList.Add("RIGHT 790");
                            // Documents of type "C", in any case, print "PCKUP" in place of a
                            // currency amount.
                            outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " " + (doc.DocumentType.ToUpper() == "C" ? "PCKUP" : doc.TotalShippedAmount.ToString("C")));
                            iOffset += 50;
                        }

                        // calculations for out & adjs ...
                        DeliveryDocument tmpDoc = null;
                        int tmpQty = 0;
                        double tmpAmt = 0.00;
                        // The section title sits on a 50-dot shaded band, with the pattern
                        // switched back before the text. The 20 gap and 55 step must stay in line
                        // with the 75 added to the form height.
                        if (outs.Count > 0)
                        {
                            iOffset += 20;
                            outList.Add("LEFT");
                            outList.Add("PATTERN 106");
                            outList.Add("LINE 20 " + iOffset.ToString() + " 20 " + (iOffset + 50).ToString() + " 800");
                            outList.Add("PATTERN 100");
                            outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " OUTS");
                            iOffset += 55;
                            foreach (DeliveryDocumentDetail item in outs)
                            {
                                var reason = await DeliveryPlusDB.GetReason(item.Reason);
                                // tmpDoc is looked up only to detect type "C" documents; if none
                                // matches, the amount is printed.
                                tmpDoc = docs.Find(x => x.DocumentID == item.DocumentID);
                                // This is the signed difference rounded up. For example, delivered
                                // 1 and shipped 3 give -2.
                                tmpQty = (int)(Math.Ceiling(item.QtyDelivered - item.QtyShipped));
                                // Per-pound lines multiply price plus tax by the weight difference
                                // instead of the quantity difference. For example, (4.00 + 0.50) *
                                // -2 = -9.00.
                                tmpAmt = (item.Price + item.Tax) * (item.IsPricedPerLB ? item.WeightDelivered - item.WeightShipped : item.QtyDelivered - item.QtyShipped);

                                outList.Add("LEFT");
                                // Doc here
                                outList.Add("TEXT 5 0 20 " + (iOffset + 12).ToString() + " " + item.DocumentID);
                                //item and desc here
                                outList.Add("TEXT 0 2 150 " + iOffset.ToString() + " " + item.Item);
                                outList.Add("TEXT 0 2 210 " + iOffset.ToString() + " " + item.Description);
                                outList.Add("TEXT 0 2 210 " + (iOffset + 25).ToString() + " " + ((reason == null || String.IsNullOrEmpty(reason.Description) ? string.Empty : reason.Description)));
                                //unit here
                                outList.Add("TEXT 5 0 535 " + (iOffset + 20).ToString() + " " + item.Unit);
                                outList.Add("RIGHT 530");
                                //qty here
                                outList.Add("TEXT 4 0 10 " + iOffset.ToString() + " " + tmpQty.ToString());
                                outList.Add("RIGHT 790");
                                outList.Add("TEXT 4 0 10 " + iOffset.ToString() + " " + (tmpDoc != null && tmpDoc.DocumentType.ToUpper() == "C" ? "NA" : tmpAmt.ToString("C")));
                                iOffset += 50;
                            }
                        }
                        // Same layout and spacing as the outs section, but the quantity and amount
                        // come directly from the stored adjustment fields.
                        if (adjs.Count > 0)
                        {
                            iOffset += 20;
                            outList.Add("LEFT");
                            outList.Add("PATTERN 106");
                            outList.Add("LINE 20 " + iOffset.ToString() + " 20 " + (iOffset + 50).ToString() + " 800");
                            outList.Add("PATTERN 100");
                            outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " CREDITS REQUESTED");
                            iOffset += 55;
                            foreach (DeliveryDocumentDetail item in adjs)
                            {
                                var reason = await DeliveryPlusDB.GetReason(item.AdjustReason);
                                outList.Add("LEFT");
                                // Doc here
                                outList.Add("TEXT 5 0 20 " + (iOffset + 12).ToString() + " " + item.DocumentID);
                                //item and desc here
                                outList.Add("TEXT 0 2 150 " + iOffset.ToString() + " " + item.Item);
                                outList.Add("TEXT 0 2 210 " + iOffset.ToString() + " " + item.Description);
                                outList.Add("TEXT 0 2 210 " + (iOffset + 25).ToString() + " " + ((reason == null || String.IsNullOrEmpty(reason.Description) ? string.Empty : reason.Description)));

                                outList.Add("TEXT 5 0 575 " + (iOffset + 12).ToString() + " " + item.Unit);
                                outList.Add("RIGHT 570");
                                //qty here
                                outList.Add("TEXT 4 0 10 " + iOffset.ToString() + " " + item.AdjustQty.ToString());
                                outList.Add("RIGHT 790");
                                outList.Add("TEXT 4 0 10 " + iOffset.ToString() + " " + item.AdjustAmount.ToString("C"));
                                iOffset += 50;
                            }
                        }
                        outList.Add("FORM");
                        outList.Add("PRINT");
                        printer.Connection.Write(Encoding.UTF8.GetBytes(string.Join(eol, outList) + eol));
                        outList.Clear();

                        statusUpdateCallback?.Invoke(this, "Printing Payment Details ...", PrinterErrorType.Information);
                        iOffset = 0;
                        // The payment form height. There is a 70 allowance for the two-line note
                        // when outs or credits exist, plus 120 for the total and received rows.
                        iOffset = ((adjs.Count > 0 || outs.Count > 0) ? 70 : 0);
                        iOffset += 120;
                        int payCount = 0;
                        // These three conditions must match the ones that print payment rows
                        // below, or the form height and the rows drift apart.
                        if (Stop.IsPaymentPosted || Stop.TtlPayment != 0)
                        {
                            payCount = 0;
                            if (Stop.PayCashAmt != 0)
                            {
                                payCount += 1;
                            }
                            if (Stop.PayCheck1Amt != 0 || !String.IsNullOrEmpty(Stop.Check1ID))
                            {
                                payCount += 1;
                            }
                            if (Stop.PayCheck2Amt != 0 || !String.IsNullOrEmpty(Stop.Check2ID))
                            {
                                payCount += 1;
                            }
                            // The first payment row shares the "Received" row, so only the later
                            // rows add height. For example, cash plus one check with outs present
                            // gives 70 + 120 + 50 = 240.
                            iOffset += (Math.Max(0, payCount - 1) * 50);
                        }
                        outList.Add("! 0 200 200 " + iOffset.ToString() + " 1");

                        // From here iOffset is the row cursor inside the payment form, not its
                        // height.
                        iOffset = 0;
                        // The note takes 15 + 20 + 35 = 70 dots, which is the allowance added to
                        // the height above.
                        if (adjs.Count > 0 || outs.Count > 0)
                        {
                            iOffset += 15;
                            outList.Add("LEFT");
                            outList.Add("TEXT 5 0 20 " + iOffset.ToString() + " NOTE: Out/Credit amounts are not final until reviewed and may");
                            iOffset += 20;
                            outList.Add("LEFT");
                            outList.Add("TEXT 5 0 20 " + iOffset.ToString() + "               be subject to adjustments and/or discounts.");

                            iOffset += 35;
                        }
                        outList.Add("LEFT");
                        outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " DELIVERY TOTAL:");
                        outList.Add("RIGHT 560");
                        outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " " + piecesDelivered.ToString());
                        outList.Add("RIGHT 790");
                        // The printed amount is the stop's InvoiceTotal, not a sum of the document
                        // amounts printed earlier.
                        outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " " + Stop.InvoiceTotal.ToString("C"));
                        outList.Add("INVERSE-LINE 20 " + iOffset.ToString() + " 20 " + (iOffset + 50).ToString() + " 800");
                        iOffset += 50;
                        outList.Add("LEFT");
                        // A stop counts as paid when the payment is posted or the total payment is
                        // nonzero.
                        outList.Add("TEXT 4 0 20 " + iOffset.ToString() + " " + ((!Stop.IsPaymentPosted && Stop.TtlPayment == 0) ? "No payment received." : "Received " + Stop.TtlPayment.ToString("C")));
                        // Payment entries are printed at x 400, starting on the "Received" row and
                        // moving down 50 dots per entry. A check prints when its amount is nonzero
                        // or its ID is set.
                        if (Stop.IsPaymentPosted || Stop.TtlPayment != 0)
                        {
                            if (Stop.PayCashAmt != 0)
                            {
                                outList.Add("LEFT");
                                outList.Add("TEXT 4 0 400 " + iOffset.ToString() + " " + Stop.PayCashAmt.ToString("C") + " CASH ");
                                iOffset += 50;
                            }
                            if (Stop.PayCheck1Amt != 0 || !String.IsNullOrEmpty(Stop.Check1ID))
                            {
                                outList.Add("LEFT");
                                outList.Add("TEXT 4 0 400 " + iOffset.ToString() + " " + "CHK-" + (Stop.Check1ID ?? string.Empty).Trim() + ":" + Stop.PayCheck1Amt.ToString("C"));
                                iOffset += 50;
                            }
                            if (Stop.PayCheck2Amt != 0 || !String.IsNullOrEmpty(Stop.Check2ID))
                            {
                                outList.Add("LEFT");
                                outList.Add("TEXT 4 0 400 " + iOffset.ToString() + " " + "CHK-" + (Stop.Check2ID ?? string.Empty).Trim() + ":" + Stop.PayCheck2Amt.ToString("C"));
                                iOffset += 50;
                            }
                        }
                        else
                        {
                            iOffset += 50;
                        }
                        outList.Add("FORM");
                        outList.Add("PRINT");
                        printer.Connection.Write(Encoding.UTF8.GetBytes(string.Join(eol, outList) + eol));
                        outList.Clear();

                        statusUpdateCallback?.Invoke(this, "Printing Signature Data ...", PrinterErrorType.Information);
                        // This pause separates the payment form from the form-feed change and the
                        // image that follow.
                        await Task.Delay(1000);
                        outList.Add("! U1 JOURNAL");
                        // The form-feed setting is changed from the reset value before the image
                        // is sent.
                        outList.Add("! U1 SETFF 100 2");
                        printer.Connection.Write(Encoding.UTF8.GetBytes(string.Join(eol, outList) + eol));
                        outList.Clear();
                        // signatureBitmap is passed as an untyped object straight to the plugin's
                        // PrintImage, outside a CPCL form.
                        printer.PrintImage(signatureBitmap, 50, 0, 400, 100, false);
                        // A five-second wait after sending the image, before the beep block is
                        // written.
                        await Task.Delay(5000);

                        statusUpdateCallback?.Invoke(this, "Finishing Receipt ...", PrinterErrorType.Information);
                        // blip the printer
                        outList.Add("! UTILITIES BEEP 8");
                        outList.Add("PRINT");
                        printer.Connection.Write(Encoding.UTF8.GetBytes(string.Join(eol, outList) + eol));
                        outList.Clear();
                        if (statusUpdateCallback != null)
                        {
                            statusUpdateCallback(this, "Receipt Print Completed", PrinterErrorType.Success);
                        }
                    }
                    else
                    {
                        if (statusUpdateCallback != null)
                        {
                            statusUpdateCallback(this, "Error retrieving printer informtaion.", PrinterErrorType.Error);
                        }
                    }


                }
                catch (Exception e)
                {
                    // Any failure while building or writing the receipt is both reported through
                    // the callback and shown as an alert, and execution then continues to close
                    // the connection.
                    statusUpdateCallback?.Invoke(this, "Error " + e.Message, PrinterErrorType.Error);
                    await App.DisplayAlertAsync("Error", "Error printing receipt : " + e.Message, "OK");
                }

                // The connection is closed after both a completed print and a caught exception.
                if (openStat.PrinterConnection != null && openStat.PrinterConnection.IsConnected)
                {
                    openStat.PrinterConnection.Close();
                }
            }
            // This runs after both the failed-open branch and the print branch, so the caller is
            // signalled either way.
            if (receiptPrintComplete != null)
            {
                receiptPrintComplete(this, new EventArgs());
            }
        }

        /// <summary>
        /// Opens and verifies the connection, then on success reads the printer's current status
        /// into multi-line text. Every other open outcome keeps its own text and colour. The
        /// connection is closed before returning.
        /// </summary>
        private async Task<CurrentPrinterStatus> CheckPrinterStatus(string address, string settings, PrinterConnTypes connectionType, PrinterErrorEvent statusUpdateCallback)
        {
            CurrentPrinterStatus retVal = null;
            PrinterOpenStatus openStat = await OpenPrinterConnection(address, settings, connectionType, statusUpdateCallback);
            if (openStat == null)
            {
                retVal = new CurrentPrinterStatus() { StatusText = "Failed to connect to printer", ConnectionText = String.Empty, TextColor = MvxColors.Red };
                statusUpdateCallback?.Invoke(this, retVal.StatusText, PrinterErrorType.Error);
            }
            else
            {
                if (openStat.ErrorStatus == PrinterErrorType.Success)
                {
                    if (statusUpdateCallback != null)
                    {
                        statusUpdateCallback(this, "Connection Verified, Retrieving Status ...", PrinterErrorType.Information);
                        await Task.Delay(100);
                    }

                    try
                    {
                        string statusText = String.Empty;
                        IZebraPrinter printer = ZebraPrinterFactory.Current.GetInstance(openStat.PrinterConnection);
                        if (printer != null)
                        {
                            // Four parts: ready flag, labels remaining in batch, formats in the
                            // receive buffer, and the plugin's status text. The result is shown in
                            // green.
                            statusText = "Ready to Print: " + Convert.ToString(printer.CurrentStatus.IsReadyToPrint);
                            statusText += Environment.NewLine + "Labels in Batch: " + printer.CurrentStatus.LabelsRemainingInBatch.ToString();
                            statusText += Environment.NewLine + "Labels in Buffer: " + printer.CurrentStatus.NumberOfFormatsInReceiveBuffer.ToString() + Environment.NewLine;
                            statusText += printer.CurrentStatus.Status;
                            retVal = new CurrentPrinterStatus() { ConnectionText = openStat.ConnectionText, StatusText = statusText, TextColor = MvxColors.Green };
                        }
                        else
                        {
                            retVal = new CurrentPrinterStatus() { StatusText = "Error retrieving printer informtaion.", ConnectionText = String.Empty, TextColor = MvxColors.Red };
                            statusUpdateCallback?.Invoke(this, retVal.StatusText, PrinterErrorType.Error);
                        }
                    }
                    catch (Exception e)
                    {

                        retVal = new CurrentPrinterStatus() { StatusText = "Error retrieving status text : " + e.Message, ConnectionText = String.Empty, TextColor = MvxColors.Red };
                        statusUpdateCallback?.Invoke(this, retVal.StatusText, PrinterErrorType.Error);
                    }
                }
                else
                {
                    // Non-success opens, such as NoPrinter or Error, pass their texts through
                    // coloured by StatusTextColor.
                    retVal = new CurrentPrinterStatus() { StatusText = openStat.StatusText, ConnectionText = openStat.ConnectionText, TextColor = StatusTextColor(openStat.ErrorStatus) };
                }

                // Closed here for every non-null open result, including failures that still hold a
                // live connection.
                if (openStat.PrinterConnection != null && openStat.PrinterConnection.IsConnected)
                {
                    openStat.PrinterConnection.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// NoPrinter is dark gray, Error red, Information coral, and Initializing goldenrod.
        /// Success and any unlisted value are green.
        /// </summary>
        public static MvxColor StatusTextColor(PrinterErrorType errType)
        {
            MvxColor retValue = MvxColors.Green;
            switch (errType)
            {
                case PrinterErrorType.NoPrinter:
                    retValue = MvxColors.DarkGray;
                    break;
                case PrinterErrorType.Error:
                    retValue = MvxColors.Red;
                    break;
                case PrinterErrorType.Information:
                    retValue = MvxColors.Coral;
                    break;
                case PrinterErrorType.Initializing:
                    retValue = MvxColors.Goldenrod;
                    break;
                case PrinterErrorType.Success:
                default:
                    retValue = MvxColors.Green;
                    break;
            }
            return retValue;
        }
    }
}
