/*
 * Builds a tab-separated text export from the local DeliveryPlusDB in answer to a command that
 * starts with "SendRteData", and afterwards marks the exported records as sent. GetOutgoingData
 * appends section headers and tab-joined records to ExportData, covering unsent stop statuses, an
 * optional day-end record, route, stop, document, scan and signature data for each requested
 * route, and unsent GPS and drive logs. As it goes, it remembers the status updates, stops,
 * deliveries and logs it wrote in the Included lists. UpdateRecords then walks those lists and
 * saves each item with its sent flag set, so it should only follow a GetOutgoingData that returned
 * a non-zero count. The lists are cleared only on failure, zero records or cancellation, so a
 * later successful call on the same instance adds to them.
 */
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DeliveryPlus.Core.CommServer
{
    /// <summary>
    /// Carries the export lines and the records behind them from GetOutgoingData to UpdateRecords
    /// on the same instance.
    /// </summary>
    public class OutgoingData
    {
        /// <summary>
        /// Records written into ExportData that UpdateRecords marks as sent. Deliveries and stops
        /// are re-read from the database at that point, and these lists are cleared whenever
        /// GetOutgoingData returns 0 or throws.
        /// </summary>
        protected List<StopStatusUpdate> IncludedUpdates { get; private set; }
        protected List<GPSLog> IncludedGPSLog { get; private set; }
        protected List<DriveLog> IncludedDriveLog { get; private set; }
        protected List<Delivery> IncludedDeliveries { get; private set; }
        protected List<Stop> IncludedStops { get; private set; }

        /// <summary>
        /// Output lines in send order. Each line is either a section header such as "Route",
        /// "Stop\t2" or "GPSLog", or one tab-joined record belonging to the header above it.
        /// </summary>
        public List<string> ExportData { get; private set; }

        /// <summary>
        /// Every list starts empty, so both methods can run and add to them without null checks.
        /// </summary>
        public OutgoingData()
        {
            IncludedUpdates = new List<StopStatusUpdate>();
            IncludedDeliveries = new List<Delivery>();
            IncludedDriveLog = new List<DriveLog>();
            IncludedGPSLog = new List<GPSLog>();
            IncludedStops = new List<Stop>();
            ExportData = new List<string>();
        }

        /// <summary>
        /// Returns the number of data records written, not the number of lines. Headers,
        /// DeliveryLocationLabel lines and CreditNote lines are not counted, and a day-end or
        /// signature record split over several lines counts once. A command not starting with
        /// "SendRteData" produces nothing and returns 0.
        /// </summary>
        internal async Task<int> GetOutgoingData(string command, CancellationToken cancelToken = new CancellationToken())
        {
            // Drives the final decision: a count of 0 discards everything built, including the
            // unit header line added first.
            int recordCount = 0;
            try
            {
                if (command.StartsWith("SendRteData"))
                {
                    // Each newline-separated line of the command is later read as a route request,
                    // and the tab fields of the first line are also read here.
                    var commands = command.Split('\n');
                    var tmpCmd = commands[0].Split('\t');
                    // The third tab field of the first line, or empty when it has fewer than three
                    // fields. It goes into the header exactly as received.
                    var rteCasing = tmpCmd.Length > 2 ? tmpCmd[2] : string.Empty;
                    // First line of every export: eight tab fields, with today's date written in
                    // the US culture's MM/dd/yyyy pattern.
                    ExportData.Add(string.Join("\t", Settings.UnitID, string.Empty, Settings.Driver,
                                                                                    string.Empty, rteCasing, DateTime.Today.ToString("MM/dd/yyyy", App.USCultureFormat), "0", Settings.UnitID));

                    // Every unsent status update is considered. A DayStart update whose ship date
                    // has no DailyStatus is neither written nor added to IncludedUpdates, so it
                    // stays unsent and is offered again on the next send.
                    foreach (StopStatusUpdate stopStatus in await DeliveryPlusDB.GetUnsentStopStatuses())
                    {
                        // DayStart updates are exported as the day's inspection record rather than
                        // as a stop status line.
                        if (stopStatus.StatusUpdateType == "DayStart")
                        {
                            DailyStatus dailyStatus = await DeliveryPlusDB.GetDailyStatus(stopStatus.ShipDate);
                            if (dailyStatus != null)
                            {
                                ExportData.Add("DayStart");
                                // Each check is "X" when OK and "P" otherwise, and a null comment
                                // becomes an empty field. Only OtherComment has its
                                // Environment.NewLine sequences replaced with "~".
                                ExportData.Add(string.Join("\t", stopStatus.ShipDate.ToString("MM/dd/yyyy", App.USCultureFormat),
                                                                dailyStatus.IsAirSystemOK ? "X" : "P",
                                                                dailyStatus.AirSystemComment == null ? string.Empty : dailyStatus.AirSystemComment,
                                                                dailyStatus.IsGlassBodyOK ? "X" : "P",
                                                                dailyStatus.GlassBodyComment == null ? string.Empty : dailyStatus.GlassBodyComment,
                                                                dailyStatus.IsMechanicalOK ? "X" : "P",
                                                                dailyStatus.MechanicalComment == null ? string.Empty : dailyStatus.MechanicalComment,
                                                                dailyStatus.IsRefrigerationOK ? "X" : "P",
                                                                dailyStatus.RefrigerationComment == null ? string.Empty : dailyStatus.RefrigerationComment,
                                                                dailyStatus.IsTractorTiresOK ? "X" : "P",
                                                                dailyStatus.TractorTiresComment == null ? string.Empty : dailyStatus.TractorTiresComment,
                                                                dailyStatus.IsTrailerLightsOK ? "X" : "P",
                                                                dailyStatus.TrailerLightsComment == null ? string.Empty : dailyStatus.TrailerLightsComment,
                                                                dailyStatus.IsTrailerTiresOK ? "X" : "P",
                                                                dailyStatus.TrailerTiresComment == null ? string.Empty : dailyStatus.TrailerTiresComment,
                                                                dailyStatus.OtherComment == null ? string.Empty : dailyStatus.OtherComment.Replace(Environment.NewLine, "~")));
                                // The update is tracked so UpdateRecords can set IsSent on it
                                // after the send.
                                IncludedUpdates.Add(stopStatus);
                                recordCount++;
                            }
                        }
                        else
                        {
                            // Each non-DayStart update gets its own "StopStatus\t2" header,
                            // followed by a nine-field record.
                            ExportData.Add(string.Join("\t", "StopStatus", "2"));
                            // The update time uses yyyyMMddHHmmss, so 14:05:09 on some day ends in
                            // "140509".
                            ExportData.Add(string.Join("\t", stopStatus.StopNumber, stopStatus.Route, stopStatus.ShipDate.ToString("MM/dd/yyyy", App.USCultureFormat),
                                                stopStatus.StatusUpdateType, stopStatus.StatusUpdateTime.ToString("yyyyMMddHHmmss"), stopStatus.StatusUpdateText,
                                                stopStatus.Invoice, stopStatus.LineNumber, stopStatus.Notes));
                            IncludedUpdates.Add(stopStatus);
                            recordCount++;
                        }

                        // The token is checked after the record is added, so the current update is
                        // kept and the remaining ones are skipped. The cleanup at the end then
                        // discards everything anyway.
                        if (cancelToken.IsCancellationRequested) break;
                    }

                    // Day-end and route data are built only when the command carries more than the
                    // bare keyword.
                    if (!cancelToken.IsCancellationRequested)
                    {
                        // True when the first line has a second tab field or there is more than
                        // one line. A lone "SendRteData" exports only status updates and logs.
                        if (tmpCmd.Length > 1 || commands.Length > 1)
                        {
                            Control ctrl = null;
                            DailyStatus dayStat = null;
                            try
                            {
                                // Errors reading the control row or today's DailyStatus are
                                // swallowed, which leaves nulls and skips the day-end block.
                                ctrl = await DeliveryPlusDB.GetControl("DisableEndOfDayScreen");
                                dayStat = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);
                            }
                            catch { }
                            // Day-end data is sent only when the "DisableEndOfDayScreen" control
                            // row exists with bValue false and today's DailyStatus exists.
                            if (ctrl != null && !ctrl.bValue && dayStat != null)
                            {
                                if (!cancelToken.IsCancellationRequested)
                                {
                                    ExportData.Add("DayEnd\t2");
                                }
                                // Each tab-separated piece of the stored signature is appended
                                // below as its own field.
                                var signatures = string.IsNullOrEmpty(dayStat.SignatureData) ? null : dayStat.SignatureData.Split('\t');
                                // Day-end record: fueled and signed are "Y"/"N", paperwork is "T"
                                // when turned in and "S" otherwise, and the money and check values
                                // use their default ToString formatting.
                                string signams = string.Join("\t", dayStat.Date.ToString("MM/dd/yyyy", App.USCultureFormat),
                                                                       dayStat.IsVehicleFueled ? "Y" : "N",
                                                                       dayStat.IsReportSigned ? "Y" : "N",
                                                                       dayStat.CashCollected.ToString(),
                                                                       dayStat.IsPaperworkTurnedIn ? "T" : "S",
                                                                       dayStat.ChecksCollected.ToString(),
                                                                       dayStat.CheckAmtCollected.ToString());
                                // Pieces are added until the next one would push the line past
                                // 4000 characters. The line is then flushed, and a new one starts
                                // with the date and "Continue". For example, a 3990-character line
                                // and a 20-character piece give 4010, so the line is flushed and
                                // the piece starts the continuation line. A single piece over 4000
                                // characters still goes on one line.
                                if (signatures != null) foreach (string sig in signatures)
                                    {
                                        if (!string.IsNullOrEmpty(signams) && (signams.Length + sig.Length > 4000))
                                        {
                                            ExportData.Add(signams);
                                            signams = dayStat.Date.ToString("MM/dd/yyyy", App.USCultureFormat) + "\tContinue";
                                        }
                                        signams += "\t" + sig;
                                    }
                                ExportData.Add(signams);
                                // The whole day-end record counts as one, however many lines it
                                // took.
                                recordCount++;
                            }
                            // Every command line, the first included, is a route request: tab
                            // field 1 is the route, field 2 the company and field 3 the ship date.
                            // A missing field becomes empty or today.
                            foreach (var cmd in commands)
                            {
                                var cmds = cmd.Split('\t');
                                var dlvRoute = cmds.Length > 1 ? cmds[1] : string.Empty;
                                var dlvCompany = cmds.Length > 2 ? cmds[2] : string.Empty;
                                var shipDate = DateTime.Today;
                                // A date that cannot be parsed with the US culture falls back to
                                // today instead of failing the export.
                                if (cmds.Length > 3) try { shipDate = Convert.ToDateTime(cmds[3], App.USCultureFormat.DateTimeFormat); } catch { shipDate = DateTime.Today; }
                                // A line with no matching delivery is skipped and adds nothing to
                                // IncludedDeliveries.
                                Delivery dlv = await DeliveryPlusDB.GetDelivery(dlvCompany, dlvRoute, shipDate);
                                if (dlv != null && !cancelToken.IsCancellationRequested)
                                {
                                    ExportData.Add("Route");
                                    // Route record: route, ship date, company, and "1" or "0" for
                                    // the delivery's current IsSent flag.
                                    ExportData.Add(string.Join("\t", dlv.Route, dlv.ShipDate.ToString("MM/dd/yyyy", App.USCultureFormat), dlv.Company, dlv.IsSent ? "1" : "0"));
                                    recordCount++;
                                    // The stop list is read once and reused by every section
                                    // below, so all sections describe the same set of stops.
                                    var stops = (await DeliveryPlusDB.GetStopsForDelivery(dlv.Company, dlv.ShipDate, dlv.Route)).ToList();

                                    foreach (Stop stop in stops)
                                    {
                                        if (cancelToken.IsCancellationRequested) break;

                                        // Every stop that has left Undelivered gets a Start record,
                                        // and completed stops also get an End record. These are
                                        // rebuilt from the stop's times on each send and are never
                                        // marked as sent.
                                        if (stop.CurrentStopStatus != StopStatus.Undelivered)
                                        {
                                            ExportData.Add("StopStatus");
                                            ExportData.Add(string.Join("\t", stop.StopNumber, stop.Route, stop.ShipDate.ToString("MM/dd/yyyy", App.USCultureFormat), "Start",
                                                                  stop.DeliveryStartTime.ToString("yyyyMMddHHmmss"), "Delivery started at " + stop.DeliveryStartTime.ToString(),
                                                                  string.Empty, "0"));
                                            recordCount++;
                                        }

                                        if (stop.CurrentStopStatus == StopStatus.DeliveryCompleted)
                                        {
                                            ExportData.Add("StopStatus");
                                            ExportData.Add(string.Join("\t", stop.StopNumber, stop.Route, stop.ShipDate.ToString("MM/dd/yyyy", App.USCultureFormat), "End",
                                                                  stop.DeliveryEndTime.ToString("yyyyMMddHHmmss"), "Delivery completed at " + stop.DeliveryEndTime.ToString(),
                                                                  string.Empty, "0"));
                                            recordCount++;
                                        }
                                    }
                                    // This header is written even when no stop on the route is
                                    // completed.
                                    ExportData.Add("Stop\t2");
                                    // Only completed stops go into the stop, label, invoice-line,
                                    // scan and signature sections. Stops in other states appear
                                    // only through their Start record above.
                                    foreach (Stop stop in stops.Where(x => x.CurrentStopStatus == StopStatus.DeliveryCompleted))
                                    {
                                        if (cancelToken.IsCancellationRequested) break;

                                        // Builds a tab-separated list of the stop's document IDs.
                                        // The leading tab is cut off afterwards, so IDs A and B
                                        // give "\tA\tB" and then "A\tB".
                                        var invList = string.Empty;
                                        foreach (var doc in await DeliveryPlusDB.GetDocumentsForStop(stop))
                                        {
                                            invList += "\t" + doc.DocumentID;
                                        }
                                        if (!string.IsNullOrEmpty(invList)) invList = invList.Substring(1);

                                        // Stop record. Money values use "N2", which follows the
                                        // current culture; under a US culture 1234.5 becomes
                                        // "1,234.50". The sixth field is always "0.0".
                                        ExportData.Add(string.Join("\t", stop.StopNumber, stop.Route,
                                                                    string.IsNullOrEmpty(stop.Customer) ? string.Empty : stop.Customer, string.Empty,
                                                                    stop.TtlPayment.ToString("N2"), "0.0",
                                                                    stop.DeliveryStartTime.ToString("yyyyMMddHHmmss"), stop.DeliveryEndTime.ToString("yyyyMMddHHmmss"),
                                                                    stop.PayCashAmt.ToString("N2"), string.IsNullOrEmpty(stop.Check1ID) ? string.Empty : stop.Check1ID,
                                                                    stop.PayCheck1Amt.ToString("N2"), string.IsNullOrEmpty(stop.Check2ID) ? string.Empty : stop.Check2ID,
                                                                    stop.PayCheck2Amt.ToString("N2"), invList));
                                        // Tracked so UpdateRecords can set IsSent and SentDTTM on
                                        // the stored stop.
                                        IncludedStops.Add(stop);
                                        recordCount++;
                                    }

                                    if (!cancelToken.IsCancellationRequested)
                                    {
                                        // Labels for all completed stops are gathered first, so
                                        // the "DeliveryLocationLabel" header is written only when
                                        // at least one label exists. These label lines are not
                                        // counted.
                                        List<DeliveryLocationLabel> locationLabels = new List<DeliveryLocationLabel>();
                                        foreach (var stop in stops.Where(x => x.CurrentStopStatus == StopStatus.DeliveryCompleted))
                                        {
                                            locationLabels.AddRange(await DeliveryPlusDB.GetDeliveryLocationLabelsForStop(stop));
                                        }
                                        if (locationLabels.Count > 0)
                                        {
                                            ExportData.Add("DeliveryLocationLabel");
                                            foreach (var label in locationLabels)
                                            {
                                                ExportData.Add(string.Join("\t", label.Route, label.StopNumber.ToString(), label.ShipDate.ToString("MM/dd/yyyy", App.USCultureFormat),
                                                                                        label.LabelID, label.IsScanned ? "1" : "0", label.ScanDTTM.ToString("yyyyMMddHHmmss"),
                                                                                        label.OverrideReason, label.OverrideDTTM.ToString("yyyyMMddHHmmss")));
                                            }
                                        }
                                    }

                                    // The header is skipped on cancellation, but the loop below
                                    // still starts. Any lines it adds are discarded by the cleanup
                                    // at the end.
                                    if (!cancelToken.IsCancellationRequested) ExportData.Add("InvLine\t2");
                                    foreach (Stop stop in stops.Where(x => x.CurrentStopStatus == StopStatus.DeliveryCompleted))
                                    {
                                        var documents = await DeliveryPlusDB.GetDocumentsForStop(stop);
                                        foreach (DeliveryDocument doc in documents)
                                        {
                                            // One line per document of a completed stop, with
                                            // "1"/"0" for scanned and the no-scan reason or empty.
                                            ExportData.Add(string.Join("\t", "InvScanConfirmed", doc.DocumentID, doc.IsScanned ? "1" : "0", string.IsNullOrEmpty(doc.NoScanReason) ? string.Empty : doc.NoScanReason));
                                            recordCount++;

                                            foreach (DeliveryDocumentDetail dtl in await DeliveryPlusDB.GetDetailsForDocument(doc))
                                            {
                                                if (cancelToken.IsCancellationRequested) break;

                                                // Per detail line, each weight entry appends "D" or
                                                // "O" and its shipped weight, and the delivered and
                                                // outstanding counts are tallied. For example, two
                                                // delivered entries and one outstanding entry give
                                                // counts 2 and 1 and three pairs.
                                                var wtList = string.Empty;
                                                var wtDlvCnt = 0;
                                                var wtOutCnt = 0;
                                                var scanCnt = 0;
                                                foreach (var wt in await DeliveryPlusDB.GetWeightsForDocumentDetails(dtl))
                                                {
                                                    wtList += "\t" + (wt.IsDelivered ? "D" : "O") + "\t" + wt.WeightShip;
                                                    if (wt.IsDelivered) wtDlvCnt++; else wtOutCnt++;
                                                }
                                                // Only scan events with an empty ScanResult are
                                                // counted. A non-zero count forces a NoScanLine
                                                // record below.
                                                foreach (var scan in (await DeliveryPlusDB.GetScanEventsForDocumentDetail(dtl.Company, dtl.ShipDate, dtl.Route, dtl.StopNumber, dtl.DocumentID, dtl.LineNumber)).ToList())
                                                {
                                                    if (string.IsNullOrEmpty(scan.ScanResult)) scanCnt++;
                                                }
                                                // Invoice-line record: document, line, item, unit,
                                                // stocked flag, last scan time, quantities, reason,
                                                // weights, then the two weight counts and the weight
                                                // pairs.
                                                ExportData.Add(string.Join("\t", doc.DocumentID, dtl.LineNumber, dtl.Item, dtl.Unit,
                                                                                        dtl.IsStocked ? "1" : "0", dtl.LastScanTime.ToString("yyyyMMddHHmmss"),
                                                                                        dtl.QtyShipped, dtl.QtyDelivered,
                                                                                        string.IsNullOrEmpty(dtl.Reason) ? string.Empty : dtl.Reason,
                                                                                        dtl.WeightShipped, dtl.WeightDelivered, wtDlvCnt.ToString(), wtOutCnt.ToString(), wtList));
                                                recordCount++;
                                                // Written only when the line has a credit note, and
                                                // not counted as a record.
                                                if (!string.IsNullOrEmpty(dtl.CreditNote)) ExportData.Add(string.Join("\t", "CreditNote", dtl.DocumentID, dtl.LineNumber, dtl.CreditNote));
                                                // Written when the line has a no-scan reason or at
                                                // least one scan event with an empty result.
                                                if (!string.IsNullOrEmpty(dtl.NoScanReason) || scanCnt > 0)
                                                {
                                                    ExportData.Add(string.Join("\t", "NoScanLine", dtl.DocumentID, dtl.LineNumber, scanCnt.ToString(), string.IsNullOrEmpty(dtl.NoScanReason) ? string.Empty : dtl.NoScanReason));
                                                    recordCount++;
                                                }
                                                // A price adjustment is sent only when amount and
                                                // quantity are both positive and the adjustment is
                                                // not an out-type adjustment.
                                                if (dtl.AdjustAmount > 0 && dtl.AdjustQty > 0 && !dtl.IsAdjustmentTypeOut)
                                                {
                                                    ExportData.Add(string.Join("\t", "PriceAdj", dtl.DocumentID, dtl.LineNumber, dtl.AdjustQty, dtl.AdjustAmount, dtl.AdjustWeight, string.IsNullOrEmpty(dtl.AdjustReason) ? string.Empty : dtl.AdjustReason));
                                                    recordCount++;
                                                }
                                            }
                                            // The document and stop loops check the token after
                                            // their inner work, so cancellation ends all three
                                            // nested loops.
                                            if (cancelToken.IsCancellationRequested) break;
                                        }
                                        if (cancelToken.IsCancellationRequested) break;
                                    }

                                    // Scan events are read per completed stop; each becomes one
                                    // record under this single header.
                                    if (!cancelToken.IsCancellationRequested) ExportData.Add("ScanEvent\t2");
                                    foreach (Stop stop in stops.Where(x => x.CurrentStopStatus == StopStatus.DeliveryCompleted))
                                    {
                                        var evts = await DeliveryPlusDB.GetScanEventsForStop(stop);
                                        foreach (ScanEvent evt in evts)
                                        {
                                            if (cancelToken.IsCancellationRequested) break;

                                            // The scan date in yyyyMMddHHmmss is joined directly
                                            // to ScanID with no separator between them.
                                            ExportData.Add(string.Join("\t", evt.Route, evt.StopNumber, evt.ShipDate.ToString("MM/dd/yyyy", App.USCultureFormat),
                                                                                    string.IsNullOrEmpty(evt.DocumentID) ? string.Empty : evt.DocumentID,
                                                                                    evt.LineNumber, evt.ScanDate.ToString("yyyyMMddHHmmss") + evt.ScanID.ToString(),
                                                                                    string.IsNullOrEmpty(evt.ScanData) ? string.Empty : evt.ScanData,
                                                                                    string.IsNullOrEmpty(evt.ScanResult) ? string.Empty : evt.ScanResult, evt.BarcodeID.ToString("N")));
                                            recordCount++;
                                        }
                                        if (cancelToken.IsCancellationRequested) break;
                                    }

                                    // Signatures use the same 4000-character splitting as the
                                    // day-end record, but a continuation line starts with only
                                    // "Continue", without the stop fields.
                                    if (!cancelToken.IsCancellationRequested) ExportData.Add("Signature");
                                    foreach (Stop stop in stops.Where(x => x.CurrentStopStatus == StopStatus.DeliveryCompleted))
                                    {
                                        foreach (var sign in await DeliveryPlusDB.GetSignaturesForStop(stop))
                                        {
                                            // Each signature's data is split on tabs and the
                                            // pieces are appended after the stop number, route and
                                            // customer.
                                            var signams = sign.SignatureData.Split('\t');
                                            var signam = string.Join("\t", stop.StopNumber, stop.Route, string.IsNullOrEmpty(stop.Customer) ? string.Empty : stop.Customer);
                                            foreach (string sig in signams)
                                            {
                                                if (!string.IsNullOrEmpty(signam) && signam.Length + sig.Length > 4000)
                                                {
                                                    ExportData.Add(signam);
                                                    signam = "Continue";
                                                }

                                                signam += "\t" + sig;
                                            }
                                            ExportData.Add(signam);
                                            recordCount++;
                                            // Each signature is followed by a Name line with '!'
                                            // replaced by a space. The signature and its Name line
                                            // count as two records.
                                            ExportData.Add(string.Join("\t", "Name", string.IsNullOrEmpty(sign.Name) ? string.Empty : sign.Name.Replace('!', ' '),
                                                                                    sign.StampDTTM.ToString("yyyyMMddHHmmss")));
                                            recordCount++;
                                            if (cancelToken.IsCancellationRequested) break;
                                        }
                                        if (cancelToken.IsCancellationRequested) break;
                                    }

                                    // The delivery is tracked only after all of its sections are
                                    // built. UpdateRecords then decides from its stops whether it
                                    // is fully or partly sent.
                                    IncludedDeliveries.Add(dlv);
                                }
                            }
                        }
                    }
                    if (!cancelToken.IsCancellationRequested)
                    {
                        // All unsent GPS logs are sent, whatever routes were requested. A
                        // cancellation mid-loop keeps the logs already added, but the cleanup
                        // discards them.
                        List<GPSLog> gpsLogs = new List<GPSLog>(); gpsLogs.AddRange(await DeliveryPlusDB.GetUnsentGPSLogs());
                        if (gpsLogs.Count > 0)
                        {
                            ExportData.Add("GPSLog");
                            foreach (GPSLog log in gpsLogs)
                            {
                                ExportData.Add(string.Join("\t", log.Driver, log.LogID.ToString("N"), log.StampDTTM.ToString("yyyyMMddHHmmss"), log.Lon, log.Lat, log.Speed));
                                IncludedGPSLog.Add(log);
                                recordCount++;
                                if (cancelToken.IsCancellationRequested) break;
                            }
                        }
                    }
                    if (!cancelToken.IsCancellationRequested)
                    {
                        // Unsent drive logs follow the same pattern as the GPS logs, with odometer
                        // and log type instead of position.
                        List<DriveLog> drvLogs = new List<DriveLog>(); drvLogs.AddRange(await DeliveryPlusDB.GetUnsentDriveLogs());
                        if (drvLogs.Count > 0)
                        {
                            ExportData.Add("DriveLog");
                            foreach (DriveLog log in drvLogs)
                            {
                                ExportData.Add(string.Join("\t", log.Driver, log.LogID.ToString("N"), log.Odometer, log.LogType, log.StampDTTM.ToString("yyyyMMddHHmmss")));
                                IncludedDriveLog.Add(log);
                                recordCount++;
                                if (cancelToken.IsCancellationRequested) break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On any exception, everything built so far is dropped so that a following
                // UpdateRecords marks nothing sent, and the exception is rethrown to the caller.
                recordCount = 0;
                ExportData.Clear();
                IncludedUpdates.Clear();
                IncludedDeliveries.Clear();
                IncludedDriveLog.Clear();
                IncludedGPSLog.Clear();
                IncludedStops.Clear();
                throw;
            }
            // A cancelled or empty export is thrown away as a whole, so the caller never receives
            // a partial file and UpdateRecords has nothing to mark.
            if (recordCount == 0 || cancelToken.IsCancellationRequested)
            {
                ExportData.Clear();
                IncludedUpdates.Clear();
                IncludedDeliveries.Clear();
                IncludedDriveLog.Clear();
                IncludedGPSLog.Clear();
                IncludedStops.Clear();
                recordCount = 0;
            }
            return recordCount;
        }

        /// <summary>
        /// Marks what the last GetOutgoingData collected as sent, in the order status updates, GPS
        /// logs, drive logs, stops, deliveries. Cancellation stops the groups not yet started, and
        /// items already saved stay saved. The stop and delivery loops do not check the token per
        /// item.
        /// </summary>
        public async Task UpdateRecords(CancellationToken cancelToken = new CancellationToken())
        {
            // Each item is the object read during export, so its other fields are saved as they
            // were at that time along with IsSent.
            foreach (var item in IncludedUpdates)
            {
                item.IsSent = true;
                await DeliveryPlusDB.SaveItemAsync(item, false);
                if (cancelToken.IsCancellationRequested) break;
            }
            if (!cancelToken.IsCancellationRequested)
            {
                foreach (var item in IncludedGPSLog)
                {
                    item.IsSent = true;
                    await DeliveryPlusDB.SaveItemAsync(item, false);
                    if (cancelToken.IsCancellationRequested) break;
                }
            }
            if (!cancelToken.IsCancellationRequested)
            {
                foreach (var item in IncludedDriveLog)
                {
                    item.IsSent = true;
                    await DeliveryPlusDB.SaveItemAsync(item, false);
                    if (cancelToken.IsCancellationRequested) break;
                }
            }
            if (!cancelToken.IsCancellationRequested)
            {
                // A failure on one stop is swallowed so the remaining stops and the deliveries are
                // still updated.
                foreach (var stop in IncludedStops)
                {
                    try
                    {
                        // The stop is read again, so only the sent flag and time change on the row
                        // as it is stored now, rather than saving the copy taken at export.
                        var currStop = await DeliveryPlusDB.GetStop(stop.Company, stop.ShipDate, stop.Route, stop.StopNumber);
                        if (currStop != null)
                        {
                            currStop.IsSent = true;
                            // SentDTTM is local time at the moment of marking, not the time the
                            // export was built.
                            currStop.SentDTTM = DateTime.Now;
                            await DeliveryPlusDB.SaveItemAsync(currStop, false);
                        }
                    }
                    catch { }
                }
            }
            if (!cancelToken.IsCancellationRequested)
            {
                foreach (var delivery in IncludedDeliveries)
                {
                    try
                    {
                        // The delivery and its stops are read again here, so the sent state
                        // reflects the stops at marking time, and any error for one delivery is
                        // swallowed.
                        var currDlv = await DeliveryPlusDB.GetDelivery(delivery.Company, delivery.Route, delivery.ShipDate);
                        // FindIndex returns -1 only when every stop on the route is
                        // DeliveryCompleted. That is the only case in which the delivery is marked
                        // sent. Otherwise it is PartialSent, but SentDate is still set to now.
                        var unsent = (await DeliveryPlusDB.GetStopsForDelivery(delivery.Company, delivery.ShipDate, delivery.Route)).ToList().FindIndex(x => x.CurrentStopStatus != StopStatus.DeliveryCompleted);
                        currDlv.IsSent = unsent < 0;
                        currDlv.DeliveryStatus = unsent < 0 ? DeliveryStatus.Sent : DeliveryStatus.PartialSent;
                        currDlv.SentDate = DateTime.Now;
                        await DeliveryPlusDB.SaveItemAsync(currDlv, false);
                    }
                    catch { }
                }
            }
        }
    }
}
