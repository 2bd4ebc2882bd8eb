/*
 * Wraps one SQLite database file in a lazily built, process-wide instance whose static methods
 * create the schema and read, save, cascade-delete, purge and bulk-load delivery records. The
 * first use of any static member runs the constructor. It resolves a file-path service from
 * MvvmCross, opens the shared async connection and creates the tables. Generic helpers map an
 * alternate key to the integer ID, so saving a known record updates it. AddRecordToDatabase parses
 * tab-separated lines: Route and LoadRoute set a shared company ID, and Stop lines save link codes
 * that later document, weight, label and line records use to find their stop, so that order
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using DeliveryPlus.Core.Services;
using DeliveryPlus.Core.DBServices.Models;

namespace DeliveryPlus.Core.DBServices
{
    /// <summary>
    /// This class is a wrapper of the SQLiteAsyncConnection which uses a 
    /// platform specific part of this assembly to access the file system
    /// (using the IFileService interface).
    /// 
    /// It has methods for creating the tables, loading, saving and deleting
    /// records.
    /// 
    /// This wrapping is done to make it easier to use the core functionality 
    /// to assist in the conversion to other data repository in the future.  
    /// Without this, there would be many direct references directly to the
    /// SQLiteConnection class and its methods. For instance, if we change the data
    /// to a different access type on the back end, we would have to be able to handle
    /// the types from SQLite.NET.
    /// 
    /// Using this class, you should only have to change the internals of this class 
    /// in order to make the change in the data at the back end.
    /// 
    /// </summary>
    public sealed class DeliveryPlusDB
    {
        /// <summary>
        /// Full path of the database file. The constructor fills it in from the platform file
        /// service, and DatabaseFilename exposes it.
        /// </summary>
        private readonly string dbPath = string.Empty;
        /// <summary>
        /// Single async connection shared by every query and write in this class. The second
        /// constructor argument tells SQLite.NET to store DateTime values as ticks, and the
        /// table-creation connection passes the same value, so both agree on the column format.
        /// </summary>
        private readonly SQLiteAsyncConnection dbConnection;
        /// <summary>
        /// Company ID taken from the most recent Route or LoadRoute load line. It is static and
        /// shared by all calls, and only building the instance resets it to empty.
        /// AddRecordToDatabase falls back to it for Stop, document, weight, label and line records
        /// that carry no company of their own and have no resolvable link.
        /// </summary>
        private static string LastCompanyIDLoaded { get; set; }

        #region Singleton object pattern
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode runs the private constructor once, on
        /// the first read of Current. If that constructor throws, Lazy caches the exception and
        /// rethrows it on every later read.
        /// </summary>
        private static readonly Lazy<DeliveryPlusDB> lazy = new Lazy<DeliveryPlusDB>(() => new DeliveryPlusDB());

        /// <summary>
        /// File name only; the platform file service turns it into a full local path.
        /// </summary>
        private static readonly string dbFilename = "DelPlusDB.db3";

        // make this class follow the Singleton object pattern,
        //  sort of since its an object, not a primitive value type
        private static DeliveryPlusDB Current { get { return lazy.Value; } }

        #endregion
        #region Database stuff

        /// <summary>
        /// Reading this forces the instance to be built, and with it the table creation, if that
        /// has not happened yet.
        /// </summary>
        public static string DatabaseFilename
        {
            get { return Current.dbPath; }
        }
        /// <summary>
        /// Internal, so code elsewhere in the assembly can reach the shared connection. Like every
        /// static member here, its first use triggers the constructor.
        /// </summary>
        internal static SQLiteAsyncConnection Connection
        {
            get { return Current.dbConnection; }
        }
        /// <summary>
        /// Runs once, through the Lazy field. An IFileService must be registered in the MvvmCross
        /// IoC container before first use. Any resolve failure is swallowed and leaves the helper
        /// null, and the constructor then throws InvalidOperationException instead of opening a
        /// database.
        /// </summary>
        private DeliveryPlusDB()
        {
            LastCompanyIDLoaded = String.Empty;
            IFileService fileHelper = null;
            try
            {
                fileHelper = MvvmCross.Mvx.IoCProvider.Resolve<IFileService>();
            }
            catch { }
            if (fileHelper != null)
            {
                dbPath = fileHelper.GetLocalFilePath(dbFilename);
                // The long-lived async connection is opened before the tables exist. Callers can
                // only reach it through Current after this constructor returns, and by then the
                // synchronous block below has created the schema.
                dbConnection = new SQLiteAsyncConnection(dbPath, true);

                // A separate synchronous connection lets the constructor create the schema without
                // awaiting. The using block disposes it once every table is in place.
                using (var conn = new SQLiteConnection(dbPath, true))
                {
                    // CreateTable creates a table from the model's mapped properties when it does
                    // not exist and adds newly mapped columns to an existing one, so calling it at
                    // every start keeps older database files usable. A model type added later
                    // needs a line here and one in ClearAllTables.
                    conn.CreateTable<CommLogEntry>();
                    conn.CreateTable<Control>();
                    conn.CreateTable<DailyStatus>();
                    conn.CreateTable<Delivery>();
                    conn.CreateTable<DeliveryDocument>();
                    conn.CreateTable<DeliveryDocumentDetail>();
                    conn.CreateTable<DriveLog>();
                    conn.CreateTable<Driver>();
                    conn.CreateTable<GPSLog>();
                    conn.CreateTable<IDToStopLink>();
                    conn.CreateTable<LabelDetail>();
                    conn.CreateTable<NoScanReason>();
                    conn.CreateTable<Reason>();
                    conn.CreateTable<ShipType>();
                    conn.CreateTable<Stop>();
                    conn.CreateTable<StopStatusUpdate>();
                    conn.CreateTable<Weight>();
                    conn.CreateTable<ScanEvent>();
                    conn.CreateTable<Signature>();
                    conn.CreateTable<CustomerSignatureID>();
                    conn.CreateTable<Message>();
                    conn.CreateTable<DeliveryLocationLabel>();
                    conn.Close();
                }
            }
            else
                throw new InvalidOperationException("You must register an IFileHelper Service for this executable with Mvx.RegisterType<>.");
        }
        /// <summary>
        /// Returns a count of the number of records deleted as the result of the
        /// clear operation.
        /// </summary>
        /// <returns></returns>
        public static async Task<int> ClearAllTables()
        {
            // Running total of the per-table counts returned by ClearTable.
            var recordCount = 0;
            try
            {
                // Tables are cleared one after another, in the same order they were created. An
                // exception from any table stops the sequence there and is swallowed. The returned
                // total then covers only the tables finished before it, and later tables keep
                // their rows.
                recordCount += await ClearTable<CommLogEntry>();
                recordCount += await ClearTable<Control>();
                recordCount += await ClearTable<DailyStatus>();
                recordCount += await ClearTable<Delivery>();
                recordCount += await ClearTable<DeliveryDocument>();
                recordCount += await ClearTable<DeliveryDocumentDetail>();
                recordCount += await ClearTable<DriveLog>();
                recordCount += await ClearTable<Driver>();
                recordCount += await ClearTable<GPSLog>();
                recordCount += await ClearTable<IDToStopLink>();
                recordCount += await ClearTable<LabelDetail>();
                recordCount += await ClearTable<NoScanReason>();
                recordCount += await ClearTable<Reason>();
                recordCount += await ClearTable<ShipType>();
                recordCount += await ClearTable<Stop>();
                recordCount += await ClearTable<StopStatusUpdate>();
                recordCount += await ClearTable<Weight>();
                recordCount += await ClearTable<ScanEvent>();
                recordCount += await ClearTable<Signature>();
                recordCount += await ClearTable<CustomerSignatureID>();
                recordCount += await ClearTable<Message>();
                recordCount += await ClearTable<DeliveryLocationLabel>();
            }
            catch (Exception) { }
            return recordCount;
        }
        
        /// <summary>
        /// Returns a count of the number of records deleted as the result of the
        /// clear operation.
        /// </summary>
        /// <returns></returns>
        public static async Task<int> ClearTable<T>() where T : class, IDBModel, new()
        {
            // Deletes every row of T one at a time and sums the counts DeleteAsync reports. For
            // the two reason tables it then saves one new, empty instance.
            var recordsDeleted = 0;
            // GetItemsAsync returns an empty list if the read fails, so a table that cannot be
            // read is reported as zero deletions rather than raising an error.
            var items = await GetItemsAsync<T>();
            foreach (var item in items)
                recordsDeleted += await DeliveryPlusDB.Connection.DeleteAsync(item);

            // A default instance serves both as the runtime type check below and as the row to
            // insert.
            var deleteThisItem = new T();

            // insert some records for a few tables
            if (deleteThisItem is Reason || deleteThisItem is NoScanReason)
            {
                // allowBlankAltKey lets SaveItemAsync look up the new row's key even if it is
                // blank, instead of skipping the lookup. A nonzero save result adds one to the
                // count, so clearing a Reason table holding 5 rows returns 6.
                if (await SaveItemAsync(deleteThisItem, true) != 0)
                    recordsDeleted++;
            }

            return recordsDeleted;
        }
        #region generic methods
        /// <summary>
        /// Reads every row of T into a list, ordered by AlternateKey when sortByAltKey is true and
        /// in whatever order SQLite returns them otherwise. Any exception during the query is
        /// swallowed and an empty list comes back. Callers therefore never get null, but they
        /// cannot tell a failed read from an empty table.
        /// </summary>
        private static async Task<IEnumerable<T>> GetItemsAsync<T>(bool sortByAltKey = false) where T : class, IDBModel, new()
        {
            var theList = new List<T>();
            try
            {
                // SQLite.NET translates the OrderBy lambda into an ORDER BY on the AlternateKey
                // column, so the sorting happens in the database.
                var theItems = sortByAltKey ? await Connection.Table<T>().OrderBy(x => x.AlternateKey).ToListAsync() : await Connection.Table<T>().ToListAsync();
                if (theItems != null)
                    theList = theItems;
            }
            catch (Exception) { }
            return theList;
        }
        /// <summary>
        /// Two-step fetch: the alternate key is first mapped to an integer ID. An ID of zero,
        /// meaning no match or a blank key that was not allowed, yields null without a second
        /// query.
        /// </summary>
        private static async Task<T> GetItemAsync<T>(string alternateKey, bool allowBlankAltKey = false) where T : class, IDBModel, new()
        {
            var theKey = await LookupPrimaryKeyFromAltKey<T>(alternateKey, allowBlankAltKey);
            return (theKey > 0) ? await GetItemAsync<T>(theKey) : null;
        }
        /// <summary>
        /// Fetches by the ID column; FirstOrDefaultAsync gives null when no row has that ID.
        /// </summary>
        private static async Task<T> GetItemAsync<T>(long iD) where T : class, IDBModel, new()
        {
            return await Current.dbConnection.Table<T>().Where(x => x.ID == iD).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Returns the ID of the first row whose AlternateKey equals altKey exactly, or 0 when none
        /// matches. Null, empty or whitespace keys return 0 without a query unless allowBlankKey is
        /// true, so a blank key is not matched unless asked for. The code throughout treats 0 as
        /// meaning no row.
        /// </summary>
        private async static Task<int> LookupPrimaryKeyFromAltKey<T>(string altKey, bool allowBlankKey) where T : class, IDBModel, new()
        {
            if (!String.IsNullOrWhiteSpace(altKey) || allowBlankKey)
            {
                var theItem = await Current.dbConnection.Table<T>().Where(x => x.AlternateKey == altKey).FirstOrDefaultAsync();
                return (theItem != null) ? theItem.ID : 0;
            }
            return 0;
        }
        /// <summary>
        /// Convenience overload that reads the key from the item; SaveItemAsync uses it after the
        /// key has been set.
        /// </summary>
        private static async Task<int> LookupPrimaryKeyFromAltKey<T>(T item, bool allowBlankKey) where T : class, IDBModel, new()
        {
            return await LookupPrimaryKeyFromAltKey<T>(item.AlternateKey, allowBlankKey);
        }
        /// <summary>
        /// Upserts by alternate key. After SetAlternateKey runs, a row already holding that key
        /// lends its ID to the item, so the call becomes an update. Otherwise an item already
        /// carrying a nonzero ID is updated and one with ID 0 is inserted. The result is the ID on
        /// update but InsertAsync's row count on insert; callers here only test it against zero.
        /// </summary>
        public static async Task<int> SaveItemAsync<T>(T item, bool allowBlankAltKey = false) where T : class, IDBModel, new()
        {
            item.SetAlternateKey();
            // With a blank key and allowBlankAltKey false, the lookup returns 0, so the item's own
            // ID decides between update and insert.
            var testItem = await LookupPrimaryKeyFromAltKey<T>(item, allowBlankAltKey);
            if (testItem != 0)
            {
                item.ID = testItem;
            }
            // UpdateAsync matches by primary key. Its result is not checked, so the item's ID is
            // returned even if no row was changed.
            if (item.ID != 0)
            {
                await Current.dbConnection.UpdateAsync(item);
                return item.ID;
            }
            // Insert path: SQLite.NET fills an auto-increment key on the item, if the model
            // declares one, and returns the number of rows added.
            return await Current.dbConnection.InsertAsync(item);
        }
        /// <summary>
        /// Builds a bare instance carrying only the ID, because DeleteAsync removes a row by
        /// primary key and needs no other field. The result is the number of rows removed, which is
        /// 0 if the ID no longer exists.
        /// </summary>
        private static async Task<int> DeleteItemAsync<T>(int id) where T : class, IDBModel, new()
        {
            return await DeliveryPlusDB.Connection.DeleteAsync(new T { ID = id });
        }
        #endregion
        #region specific methods
        /// <summary>
        /// Lists the database's tables by name from sqlite_master, optionally with a row count for
        /// each, and drops SQLite's own internal tables.
        /// </summary>
        public static async Task<IEnumerable<DatabaseTables>> GetAllTables(bool loadRecordCounts = false)
        {
            IEnumerable<DatabaseTables> retVal = null;
            try
            {
                // The alias maps the name column onto DatabaseTables.TableName.
                retVal = await DeliveryPlusDB.Connection.QueryAsync<DatabaseTables>("SELECT name AS TableName FROM sqlite_master where type='table' ORDER BY name ");
                if (loadRecordCounts)
                {
                    foreach(var aTable in retVal)
                    {
                        // The table name is wrapped in double quotes with any embedded quote
                        // doubled, which is the SQLite rule for quoted identifiers, because a
                        // table name cannot be passed as a query parameter. For example, a name
                        // written a"b is sent as "a""b".
                        var theTotal = await DeliveryPlusDB.Connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM \"" + aTable.TableName.Replace("\"", "\"\"") + "\"");
                        aTable.RecordCount = theTotal;
                    }
                }
            } 
            catch (Exception) {}
            // If the query or a count fails, the exception is dropped and whatever was already
            // read is still returned; a null result becomes an empty list. The uppercase prefix
            // test removes names such as sqlite_sequence. The filter is deferred, so it runs when
            // the caller enumerates the result.
            return (from x in retVal ?? new List<DatabaseTables>() where !x.TableName.ToUpper().StartsWith("SQLITE_") select x);
        }
        public static async Task<IEnumerable<Delivery>> GetAllDeliveries()
        {
            // Deliveries come back sorted by alternate key, and each one's status is computed
            // before the list is returned.
            var deliveries = await GetItemsAsync<Delivery>(true);
            // Statuses are set one delivery at a time. ConfigureAwait(false) lets the loop resume
            // on any thread, so the rest of this method need not run on the caller's context.
            foreach (var aDelivery in deliveries)
                await aDelivery.SetDeliveryStatus().ConfigureAwait(false);
            return deliveries;
        }
        /// <summary>
        /// This and the following wrappers call GetItemsAsync with alternate-key sorting, and like
        /// it they return an empty list when the read fails.
        /// </summary>
        public static async Task<IEnumerable<DeliveryDocumentDetail>> GetAllDeliveryDocumentDetails()
        {
            return await GetItemsAsync<DeliveryDocumentDetail>(true);
        }
        public static async Task<IEnumerable<Reason>> GetAllReasons()
        {
            return await GetItemsAsync<Reason>(true);
        }
        public static async Task<IEnumerable<NoScanReason>> GetAllNoScanReasons()
        {
            return await GetItemsAsync<NoScanReason>(true);
        }

        /// <summary>
        /// Removes every Signature row whose alternate key is built from the given ID and returns
        /// how many were removed. DeleteStop calls it for a stop's own signature.
        /// </summary>
        public static async Task<int> DeleteSignature(Guid SignatureID)
        {
            int delCnt = 0;
            var testKey = Signature.ToAlternateKey(SignatureID);
            var signature = await Current.dbConnection.Table<Signature>().Where(x => x.AlternateKey == testKey).ToListAsync();
            foreach (var sign in signature)
                delCnt += await Current.dbConnection.DeleteAsync(sign);   // should only delete 1
            return delCnt;
        }
        /// <summary>
        /// Deletes rows whose parent no longer exists and returns the total removed. Link,
        /// location-label, label, weight and stop rows are kept only if a Delivery with the same
        /// company, route and ship date exists. Orphan stops go through DeleteStop, which removes
        /// their dependent rows too. Signatures, documents and details are then checked in memory
        /// against lists read earlier in this method.
        /// </summary>
        public static async Task<int> PurgeOrphanedRecords()
        {
            var recordsPurged = 0;
            // purge IDToStopLink first
            IEnumerable<IDToStopLink> links = await GetItemsAsync<IDToStopLink>(true);
            foreach (var link in links)
            {
                // GetDelivery matches on the delivery alternate key built from company, ship date
                // and route. A row counts as orphaned when that key finds nothing, for instance
                // after PurgeStaleDeliveries removed its delivery.
                var testDelivery = await GetDelivery(link.Company, link.Route, link.ShipDate);
                if (testDelivery == null)
                    recordsPurged += await DeleteItemAsync<IDToStopLink>(link.ID);
            }

            IEnumerable<DeliveryLocationLabel> dls = await GetItemsAsync<DeliveryLocationLabel>(true);
            foreach (var label in dls)
            {
                var testDelivery = await GetDelivery(label.Company, label.Route, label.ShipDate);
                if (testDelivery == null)
                    recordsPurged += await DeleteItemAsync<DeliveryLocationLabel>(label.ID);
            }
            
            IEnumerable<LabelDetail> labels = await GetItemsAsync<LabelDetail>(true);
            foreach (var label in labels)
            {
                var testDelivery = await GetDelivery(label.Company, label.Route, label.ShipDate);
                if (testDelivery == null)
                    recordsPurged += await DeleteItemAsync<LabelDetail>(label.ID);
            }

            IEnumerable<Weight> weights = await GetItemsAsync<Weight>(true);
            foreach (var weight in weights)
            {
                var testDelivery = await GetDelivery(weight.Company, weight.Route, weight.ShipDate);
                if (testDelivery == null)
                    recordsPurged += await DeleteItemAsync<Weight>(weight.ID);
            }

            IEnumerable<Stop> stops = await GetItemsAsync<Stop>(true);
            foreach (var stop in stops)
            {
                var testDelivery = await GetDelivery(stop.Company, stop.Route, stop.ShipDate);
                // DeleteStop also removes the stop's documents, details, weights, scan events,
                // location labels and signature, and all of those rows count toward the total.
                if (testDelivery == null)
                    recordsPurged += await DeleteStop(stop);
            }

            IEnumerable<Signature> signatures = await GetItemsAsync<Signature>(true);
            foreach (var sig in signatures)
            {
                // stops is the list read before the stop pass, so a signature still counts as in
                // use if its stop was deleted just above. The match is on SignatureID only.
                var testSig = stops.Where(x => x.SignatureID == sig.SignatureID).FirstOrDefault();
                if (testSig == null)
                    recordsPurged += await DeleteItemAsync<Signature>(sig.ID);
            }

             IEnumerable<DeliveryDocument> documents = await GetItemsAsync<DeliveryDocument>(true);
            // find the corresponding Stop for each document and delete the documents without one
            foreach (var document in documents)
            {
                // A document survives when the stop list read before the purge holds a stop with
                // the same company, route, stop number and calendar ship date. The time of day on
                // either ShipDate is ignored.
                var testStop = (from x in stops
                                where x.Company == document.Company && 
                                x.ShipDate.Date == document.ShipDate.Date && 
                                x.Route == document.Route && 
                                x.StopNumber == document.StopNumber
                                select x).Count();
                    // DeleteDeliveryDocument also removes the document's details and their
                    // weights.
                    if (testStop == 0)
                        recordsPurged += await DeleteDeliveryDocument(document);
            }
            // delete the details without a matching document
            IEnumerable<DeliveryDocumentDetail> details = await GetItemsAsync<DeliveryDocumentDetail>(true);
            // details is read after the document pass, so details already removed along with their
            // documents are not in it.
            foreach (var detail in details)
            {
                // A detail needs a document with the same company, route, stop number, document ID
                // and calendar ship date in the document list read before that pass.
                var testDocument = (from x in documents
                                    where x.Company == detail.Company && 
                                        x.ShipDate.Date == detail.ShipDate.Date && 
                                        x.Route == detail.Route &&
                                        x.StopNumber == detail.StopNumber && 
                                        x.DocumentID == detail.DocumentID
                                    select x).Count();
                if (testDocument == 0)
                    recordsPurged += await DeleteItemAsync<DeliveryDocumentDetail>(detail.ID);
            }


            return recordsPurged;
        }

        /// <summary>
        /// Finds stops by key prefix rather than by columns: the delivery's alternate key plus a
        /// trailing pipe. If the delivery key were K, keys K|1 and K|2 match but K1|3 does not,
        /// because it only shares leading text with K.
        /// </summary>
        public static async Task<IEnumerable<Stop>> GetStopsForDelivery(string company, DateTime shipDate, string route)
        {
            var searchText = Delivery.ToAlternateKey(company, shipDate, route) + "|";
            // ConfigureAwait(false) lets the continuation run on any thread rather than the
            // caller's context.
            return await Current.dbConnection.Table<Stop>().Where(x => x.AlternateKey.StartsWith(searchText)).ToListAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// Messages of one type, ordered by MessageSequence; the type must match exactly.
        /// </summary>
        public static async Task<IEnumerable<Message>> GetMessagesOfType(string type)
        {
            return await Current.dbConnection.Table<Message>().Where(x => x.MessageType == type).OrderBy(y => y.MessageSequence).ToListAsync();
        }
        /// <summary>
        /// Uses the same prefix scheme as GetStopsForDelivery, applied to Weight keys.
        /// </summary>
        public static async Task<IEnumerable<Weight>> GetWeightsForDelivery(string company, DateTime shipDate, string route)
        {
            var searchText = Delivery.ToAlternateKey(company, shipDate, route) + "|";
            return await Current.dbConnection.Table<Weight>().Where(x => x.AlternateKey.StartsWith(searchText)).ToListAsync();
        }
        /// <summary>
        /// Finds labels for a company and date whose alternate key begins with the key built from
        /// the scanned barcode. It then keeps only labels whose LabelID is at most one character
        /// longer than the barcode. For a 10-character barcode, LabelIDs of 10 or 11 characters
        /// stay and a 12-character one is dropped.
        /// </summary>
        public static async Task<IEnumerable<LabelDetail>> GetBarcodeBeginsForDate(string barcode, string company, DateTime shipDate)
        {
            var searchText = LabelDetail.ToAlternateKey(company, shipDate, barcode);
            List<LabelDetail> tmpList = new List<LabelDetail>();
            foreach(var aLabel in await Current.dbConnection.Table<LabelDetail>().Where(x => x.AlternateKey.StartsWith(searchText)).ToListAsync())
            {
                if (aLabel.LabelID.Length <= barcode.Length + 1)
                    tmpList.Add(aLabel);
            }
            return tmpList;
        }
        public static async Task<IEnumerable<LabelDetail>> GetLabelsForDelivery(string company, DateTime shipDate, string route)
        {
            // Building the LabelDetail key with an empty barcode gives the prefix shared by that
            // company and date. Route is not one of that key's inputs, so it is filtered as a
            // separate column.
            var searchText = LabelDetail.ToAlternateKey(company, shipDate, string.Empty);
            return await Current.dbConnection.Table<LabelDetail>().Where(x => x.AlternateKey.StartsWith(searchText) && x.Route == route).ToListAsync();
        }
        /// <summary>
        /// Documents of one stop, found by matching the stop's alternate key plus a trailing pipe
        /// as a prefix of each DeliveryDocument key.
        /// </summary>
        public static async Task<IEnumerable<DeliveryDocument>> GetDocumentsForStop(string company, DateTime shipDate, string route, int stopNumber)
        {
            var searchText = Stop.ToAlternateKey(company, shipDate, route, stopNumber) + "|";
            return await Current.dbConnection.Table<DeliveryDocument>().Where(x => x.AlternateKey.StartsWith(searchText)).ToListAsync();
        }
        /// <summary>
        /// Overload that takes the key fields from a Stop; DeleteStop uses it.
        /// </summary>
        public static async Task<IEnumerable<DeliveryDocument>> GetDocumentsForStop(Stop stop)
        {
            return await GetDocumentsForStop(stop.Company, stop.ShipDate, stop.Route, stop.StopNumber);
        }
        /// <summary>
        /// Company, route and stop number are filtered in the query, and the ship date afterwards
        /// in memory. A signature whose ShipDate falls on the stop's calendar day matches whatever
        /// its time of day.
        /// </summary>
        public static async Task<IEnumerable<Signature>> GetSignaturesForStop(Stop stop)
        {
            var stopSigIDs = await Current.dbConnection.Table<Signature>().Where(x => x.Company == stop.Company && x.Route == stop.Route && x.StopNumber == stop.StopNumber).ToListAsync();
            return stopSigIDs.Where(x => x.ShipDate.Date == stop.ShipDate.Date);
        }
        /// <summary>
        /// Same two-stage filter as GetSignaturesForStop: columns in SQL, then the calendar date in
        /// memory.
        /// </summary>
        public static async Task<IEnumerable<ScanEvent>> GetScanEventsForStop(string company, DateTime shipDate, string route, int stopNumber)
        {
            var eventStopLog = await Current.dbConnection.Table<ScanEvent>().Where(x => x.Company == company && x.Route == route && x.StopNumber == stopNumber).ToListAsync();
            return eventStopLog.Where(x => x.ShipDate.Date == shipDate.Date);
        }
        public static async Task<IEnumerable<DeliveryLocationLabel>> GetDeliveryLocationLabelsForStop(Stop stop)
        {
            return await GetDeliveryLocationLabelsForStop(stop.Company, stop.ShipDate, stop.Route, stop.StopNumber);
        }
        /// <summary>
        /// Location labels for a stop, filtered the same way: columns in the query, then the
        /// calendar ship date in memory.
        /// </summary>
        public static async Task<IEnumerable<DeliveryLocationLabel>> GetDeliveryLocationLabelsForStop(string company, DateTime shipDate, string route, int stopNumber)
        {
            var stopDelLabels = await Current.dbConnection.Table<DeliveryLocationLabel>().Where(x => x.Company == company && x.Route == route && x.StopNumber == stopNumber).ToListAsync();
            return stopDelLabels.Where(x => x.ShipDate.Date == shipDate.Date);
        }
        /// <summary>
        /// Exact-key lookup of one location label; null when none matches.
        /// </summary>
        public static async Task<DeliveryLocationLabel> GetDeliveryLabel(string company, string route, DateTime shipDate, int stopNumber, string labelID)
        {
            var testDeliveryID = DeliveryLocationLabel.ToAlternateKey(company, shipDate, route, stopNumber, labelID);
            return await Current.dbConnection.Table<DeliveryLocationLabel>().Where(x => x.AlternateKey == testDeliveryID).FirstOrDefaultAsync();
        }
        public static async Task<IEnumerable<ScanEvent>> GetScanEventsForStop(Stop stop)
        {
            return await GetScanEventsForStop(stop.Company, stop.ShipDate, stop.Route, stop.StopNumber);
        }
        /// <summary>
        /// Scan events for one document line. Every column except the date is filtered in SQL, and
        /// the date is then compared by calendar day.
        /// </summary>
        public static async Task<IEnumerable<ScanEvent>> GetScanEventsForDocumentDetail(string company, DateTime shipDate, string route, int stopNumber, string documentID, int lineNumber)
        {
            var searchEvents = await Current.dbConnection.Table<ScanEvent>().Where(x => x.Company == company && x.Route == route && x.StopNumber == stopNumber && x.DocumentID == documentID && x.LineNumber == lineNumber).ToListAsync();
            return searchEvents.Where(x => x.ShipDate.Date == shipDate.Date);
        }
        /// <summary>
        /// Details of one document, found by the document key plus a pipe as a prefix.
        /// DeleteDeliveryDocument uses this to find what to delete with the document.
        /// </summary>
        public static async Task<IEnumerable<DeliveryDocumentDetail>> GetDetailsForDocument(DeliveryDocument document)
        {
            var searchText = DeliveryDocument.ToAlternateKey(document.Company, document.ShipDate, document.Route, document.StopNumber, document.DocumentID) + "|";
            return await Current.dbConnection.Table<DeliveryDocumentDetail>().Where(x => x.AlternateKey.StartsWith(searchText)).ToListAsync();
        }
        /// <summary>
        /// Uses the stop key as the prefix, so it returns the details of every document on that
        /// stop.
        /// </summary>
        public static async Task<IEnumerable<DeliveryDocumentDetail>> GetDetailsForStop(string company, DateTime shipDate, string route, int stopNumber)
        {
            var searchText = Stop.ToAlternateKey(company, shipDate, route, stopNumber) + "|";
            return await Current.dbConnection.Table<DeliveryDocumentDetail>().Where(x => x.AlternateKey.StartsWith(searchText)).ToListAsync();
        }
        /// <summary>
        /// Weights of one document line by key prefix. The overload below does the same from a
        /// detail record and is the one DeleteDeliveryDocument calls.
        /// </summary>
        public static async Task<IEnumerable<Weight>> GetWeightsForDocumentDetails(string Company, DateTime ShipDate, string Route, int StopNumber, string DocumentID, int LineNumber)
        {
            string searchText = DeliveryDocumentDetail.ToAlternateKey(Company, ShipDate, Route, StopNumber, DocumentID, LineNumber) + "|";
            return await Current.dbConnection.Table<Weight>().Where(x => x.AlternateKey.StartsWith(searchText)).ToListAsync();

        }
        public static async Task<IEnumerable<Weight>> GetWeightsForDocumentDetails(DeliveryDocumentDetail detail)
        {
            string searchText = DeliveryDocumentDetail.ToAlternateKey(detail.Company, detail.ShipDate, detail.Route, detail.StopNumber, detail.DocumentID, detail.LineNumber) + "|";
            return await Current.dbConnection.Table<Weight>().Where(x => x.AlternateKey.StartsWith(searchText)).ToListAsync();

        }
        /// <summary>
        /// Exact-key lookup. The argument order here is company, route, shipDate, while the key
        /// builder takes company, shipDate, route. Returns null when no delivery exists, which
        /// PurgeOrphanedRecords treats as orphaned.
        /// </summary>
        public static async Task<Delivery> GetDelivery(string company, string route, DateTime shipDate)
        {
            var testDeliveryID = Delivery.ToAlternateKey(company, shipDate, route);
            return await Current.dbConnection.Table<Delivery>().Where(x => x.AlternateKey == testDeliveryID).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Exact-key lookup of one stop. The Stop load line uses the null result to decide between
        /// creating and updating.
        /// </summary>
        public static async Task<Stop> GetStop(string company, DateTime shipDate, string route, int stopNumber)
        {
            var testDeliveryID = Stop.ToAlternateKey(company, shipDate, route, stopNumber);
            return await Current.dbConnection.Table<Stop>().Where(x => x.AlternateKey == testDeliveryID).FirstOrDefaultAsync();
        }
        public static async Task<Control> GetControl(string controlID)
        {
            // Both sides are uppercased in the comparison, so the control ID matches regardless of
            // letter case.
            return await Current.dbConnection.Table<Control>().Where(x => x.AlternateKey.ToUpper() == controlID.ToUpper()).FirstOrDefaultAsync();
        }
        /// <summary>
        /// These whole-table reads go straight to the connection, unsorted. Unlike GetItemsAsync,
        /// they let query exceptions reach the caller.
        /// </summary>
        public static async Task<IEnumerable<Control>> GetAllControls()
        {
            return await Current.dbConnection.Table<Control>().ToListAsync();
        }
        public static async Task<IEnumerable<LabelDetail>> GetAllBarcodes()
        {
            return await Current.dbConnection.Table<LabelDetail>().ToListAsync();
        }

        public static async Task<IEnumerable<Message>> GetAllMessages()
        {
            return await Current.dbConnection.Table<Message>().ToListAsync();
        }
        /// <summary>
        /// Exact match on the Customer column, returned as a List.
        /// </summary>
        public static async Task<List<CustomerSignatureID>> GetSignatureNamesforCustomer(string Customer)
        {
            return await Current.dbConnection.Table<CustomerSignatureID>().Where(x => x.Customer == Customer).ToListAsync();
        }
        /// <summary>
        /// Exact-key lookup of a signature by the key built from its Guid; null when none exists.
        /// </summary>
        public static async Task<Signature> GetSignature(Guid SignatureID)
        {
            var testKey = Signature.ToAlternateKey(SignatureID);
            return await Current.dbConnection.Table<Signature>().Where(x => x.AlternateKey == testKey).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Key built from customer and name; null when that pair has no saved row.
        /// </summary>
        public static async Task<CustomerSignatureID> GetCustomerSignatureID(string Customer, string Name)
        {
            var testCustName = CustomerSignatureID.ToAlternateKey(Customer, Name);
            return await Current.dbConnection.Table<CustomerSignatureID>().Where(x => x.AlternateKey == testCustName).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Exact-key lookup of one document; null when it does not exist.
        /// </summary>
        public static async Task<DeliveryDocument> GetDeliveryDocument(string company, DateTime shipDate, string route, int stopNumber, string documentID)
        {
            var testDocumentID = DeliveryDocument.ToAlternateKey(company, shipDate, route, stopNumber, documentID);
            return await Current.dbConnection.Table<DeliveryDocument>().Where(x => x.AlternateKey == testDocumentID).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Exact-key lookup of one document line by its full key, line number included.
        /// </summary>
        public static async Task<DeliveryDocumentDetail> GetDeliveryDocumentDetail(string company, DateTime shipDate, string route, int stopNumber, string documentID, int lineNumber)
        {
            var testDocumentID = DeliveryDocumentDetail.ToAlternateKey(company, shipDate, route, stopNumber, documentID, lineNumber);
            return await Current.dbConnection.Table<DeliveryDocumentDetail>().Where(x => x.AlternateKey == testDocumentID).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Ship types are keyed by area number alone.
        /// </summary>
        public static async Task<ShipType> GetShipTypeForArea(int areaNumber)
        {
            var tesArea = ShipType.ToAlternateKey(areaNumber);
            return await Current.dbConnection.Table<ShipType>().Where(x => x.AlternateKey == tesArea).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Appends one log entry stamped with local time and returns InsertAsync's result. It
        /// returns -1 when anything throws, including the instance failing to build, so logging
        /// never raises an error to the caller.
        /// </summary>
        public static async Task<int> AddToCommLogAsync(Guid commandID, string source, string message)
        {
            try
            {
                CommLogEntry newEntry = new CommLogEntry
                {
                    Source = source,
                    CommandID = commandID,
                    Message = message,
                    StampDTTM = DateTime.Now
                };
                return await DeliveryPlusDB.Connection.InsertAsync(newEntry);
            }
            catch { return -1; }
        }
        /// <summary>
        /// Deletes bottom-up: each detail's weights, then the detail, then the document, and sums
        /// the rows removed. Details are found by the document key prefix, so a detail whose key
        /// does not start with it stays.
        /// </summary>
        public static async Task<int> DeleteDeliveryDocument(DeliveryDocument document)
        {
            var recordsDeleted = 0;
            // must also delete the associated details
            var testDetails = await GetDetailsForDocument(document);
            foreach (var detail in testDetails)
            {
                var testDetailWeights = await GetWeightsForDocumentDetails(detail);
                foreach (var wt in testDetailWeights)
                    recordsDeleted += await DeleteItemAsync<Weight>(wt.ID);

                recordsDeleted += await DeleteItemAsync<DeliveryDocumentDetail>(detail.ID);
            }
            recordsDeleted += await DeleteItemAsync<DeliveryDocument>(document.ID);
            return recordsDeleted;
        }
        /// <summary>
        /// Deletes a stop with its documents (including their details and weights), its signature,
        /// its scan events and its location labels, then the stop row itself. Returns the total
        /// number of rows removed.
        /// </summary>
        public static async Task<int> DeleteStop(Stop stop)
        {
            var recordsDeleted = 0;
            // must also delete the stops invoice, details, and any scan events to prevent reporting issues later
            var testDisplayDocuments = await GetDocumentsForStop(stop);
            foreach (var displayDocument in testDisplayDocuments)
            {
                // must also delete the associated details
                recordsDeleted += await DeleteDeliveryDocument(displayDocument);
            }
            // Guid.Empty marks a stop with no signature, so no lookup is made for it.
            if (stop.SignatureID != Guid.Empty)
            {
                recordsDeleted += await DeleteSignature(stop.SignatureID);
            }
            // Scan events and location labels are matched by company, route, stop number and
            // calendar ship date rather than by key prefix.
            var testScanEvents = await GetScanEventsForStop(stop);
            foreach (var scanEvent in testScanEvents)
                recordsDeleted += await DeleteItemAsync<ScanEvent>(scanEvent.ID);

            // get the delivery locations and delete
            var testLocations = await GetDeliveryLocationLabelsForStop(stop);
            foreach (var locationLabel in testLocations)
                recordsDeleted += await DeleteItemAsync<DeliveryLocationLabel>(locationLabel.ID);

            // The stop row itself is removed last.
            recordsDeleted += await DeleteItemAsync<Stop>(stop.ID);
            return recordsDeleted;
        }
        /// <summary>
        /// Deletes every stop of the delivery through DeleteStop, then its label details, then the
        /// delivery row. Returns the rows removed across all of them.
        /// </summary>
        public static async Task<int> DeleteDelivery(Delivery delivery)
        {
            var recordsDeleted = 0;
            // must also delete the stops
            var testStops = await GetStopsForDelivery(delivery.Company, delivery.ShipDate, delivery.Route);
            foreach(var stop in testStops)
            {
                // delete everything under each stop, invoices, details etc.
                recordsDeleted += await DeleteStop(stop);
            }
            // must also delete the labels
            var testLabels = await GetLabelsForDelivery(delivery.Company, delivery.ShipDate, delivery.Route);
            // Labels are matched on company, date and route through GetLabelsForDelivery.
            foreach (var label in testLabels)
                recordsDeleted += await DeleteItemAsync<LabelDetail>(label.ID);
            recordsDeleted += await DeleteItemAsync<Delivery>(delivery.ID);
            return recordsDeleted;
        }
        /// <summary>
        /// allowBlankAltKey is true, so an empty or whitespace code is still looked up instead of
        /// returning null at once.
        /// </summary>
        public static async Task<Reason> GetReason(string reason)
        {
            return await GetItemAsync<Reason>(reason, true);
        }
        /// <summary>
        /// Same blank-key rule as GetReason.
        /// </summary>
        public static async Task<NoScanReason> GetNoScanReason(string noScanReason)
        {
            return await GetItemAsync<NoScanReason>(noScanReason, true);
        }
        /// <summary>
        /// Drivers sorted by alternate key; an empty list if the read fails.
        /// </summary>
        public static async Task<IEnumerable<Driver>> GetAllDrivers()
        {
            return await GetItemsAsync<Driver>(true);
        }
        /// <summary>
        /// Counts rows with SQL COUNT; unlike GetItemsAsync, errors are not caught.
        /// </summary>
        public static async Task<int> RecordCount<T>() where T : class, IDBModel, new()
        {
            return await DeliveryPlusDB.Connection.Table<T>().CountAsync();
        }
        /// <summary>
        /// Deletes log entries stamped before midnight olderThanDays days ago and returns how many
        /// went. With olderThanDays 7, an entry from eight days ago is deleted whatever its time,
        /// while one from seven days ago is kept. Any exception is swallowed, and the count reached
        /// so far is returned.
        /// </summary>
        public static async Task<int> PurgeCommLogEntries(int olderThanDays)
        {
            int deleteCount = 0;
            try
            {
                // Zero or negative values delete nothing.
                if (olderThanDays > 0)
                {
                    var timeBefore = DateTime.Today.AddDays(-olderThanDays);
                    var oldLogs = await DeliveryPlusDB.Connection.Table<CommLogEntry>().Where(x => x.StampDTTM < timeBefore).ToListAsync();
                    if (oldLogs != null)
                    {
                        foreach (var aLog in oldLogs)
                            deleteCount += await DeleteItemAsync<CommLogEntry>(aLog.ID);
                    }
                }
            }
            catch (Exception)
            {
            }
            return deleteCount;
        }
        /// <summary>
        /// Removes Delivery rows that are neither loaded nor downloading and whose ship date is
        /// before today's midnight, and returns how many were removed. Only the Delivery row goes;
        /// its stops, labels and the rest are left for PurgeOrphanedRecords, which removes rows
        /// whose delivery is missing.
        /// </summary>
        public static async Task<int> PurgeStaleDeliveries()
        {
            var deleteCount = 0;
            var deliveriesNotDone = await DeliveryPlusDB.Connection.Table<Delivery>().Where(x => x.IsLoaded == false && x.IsDownloading == false).ToListAsync();
            foreach (var aDelivery in deliveriesNotDone)
            {
                if (aDelivery.ShipDate < DateTime.Today)
                    deleteCount += await DeleteItemAsync<Delivery>(aDelivery.ID);
            }
            return deleteCount;
        }
        /// <summary>
        /// All log entries in storage order; an empty list if the read fails.
        /// </summary>
        public static async Task<IEnumerable<CommLogEntry>> GetAllCommLogEntries()
        {
            return await GetItemsAsync<CommLogEntry>();
        }
        /// <summary>
        /// Looks up the day's status by the key built from the date; null when that day has no row.
        /// </summary>
        public static async Task<DailyStatus> GetDailyStatus(DateTime date)
        {
            return await GetItemAsync<DailyStatus>(DailyStatus.ToAlternateKey (date));
        }
        /// <summary>
        /// Status updates whose IsSent flag is false. The drive and GPS log methods below follow
        /// the same pattern.
        /// </summary>
        public static async Task<IEnumerable<StopStatusUpdate>> GetUnsentStopStatuses()
        {
            return await Current.dbConnection.Table<StopStatusUpdate>().Where(x => x.IsSent == false).ToListAsync();
        }
        #endregion
        public static async Task<IEnumerable<DriveLog>> GetUnsentDriveLogs()
        {
            return await Current.dbConnection.Table<DriveLog>().Where(x => x.IsSent == false).ToListAsync();
        }
        public static async Task<IEnumerable<GPSLog>> GetUnsentGPSLogs()
        {
            return await Current.dbConnection.Table<GPSLog>().Where(x => x.IsSent == false).ToListAsync();
        }
        /// <summary>
        /// The recordData should be a list of strings, separated by TABs (for easier spreadsheet handling) to
        /// relate the field values for the record type that is begin loaded (recordType)
        /// 
        /// valid values for recordType are:  
        /// Control - fields are: ControlID, DataType, DataValue
        ///     - populate the control fields appropriately; DataType should be B for Boolean ("Yes" is true), I for Integer, 
        ///       D for Double, and S for anything else; DataValue should be represented exactly as it would appear
        ///       using .ToString() method.
        /// Driver - fields are: DriverID, DriverName, DriverPhone
        ///     - populate the driver information 
        /// Route - fields are: RouteID, Location, DriverID, TruckID, (unused), NumStops, CompanyID, ShipDate
        ///     - populate the Delivery record by marking its NumStops
        /// LoadRoute - fields are: NumStops, RouteID, Location, (unused), CompanyID, ShipDate, DriverID, TruckNumber
        ///     - populate the Delivery record by marking its NumStops and flag it as downloading
        /// Stop - fields are: StopNumber, Area1Pieces, Area2Pieces, Area3Pieces, TotalPieces, (unused), CODInvoiceCount, 
        ///                    PickupCount, InvoiceTotal, RouteID, Customer, Name, Address1, Address2, City, State, Zip,
        ///                    Phone, Terms, Instructions, three link IDs, PhoneInfo, ShipDate, Area4Pieces, (unused), CompanyID
        ///     - populate the Stop record associated with the route the Stop is on
        /// DeliveryDocument (or Invoice) - fields are: StopNumber, ShippedMerchAmount, ShippedTaxAmount, Area1Pieces, Area2Pieces, 
        ///                                Area3Pieces, IsCOD(1 or 0), LineCount, RouteID, CustomerID, DocumentID, Terms, DocumentType,
        ///                                Instructions, ShipDate, TotalPieces, link ID, Area4Pieces, CompanyID
        ///     - populate the invoice information
        /// Weight - fields are: LineNumber, WeightShipped, DocumentID, WeightNumber, link ID
        ///     - populate a weight record associated with a given invoice detail line (DeliveryDocumentDetail record)
        /// InvLine.[link ID] - where the link ID must match a link loaded with a stop previously; the fields to 
        ///                     load here are: LineNumber, Price, Tax, PriceFactor, IsStocked, QtyShipped, WeightShipped, 
        ///                            DocumentID, Barcode, Item, Unit, Description, Brand, Pack, PieceType
        ///     - populate the invoice detail lines associated with a given invoice (DeliveryDocument record)
        /// PickLabelDetail - fields are: LabelID, DocumentID, LineNumber, Qty-Pick, Qty-Scan, link ID
        ///     - populates a label record associated with a given invoice line
        ///     - used for Pallets, Totes, Barcodes printed for invoice lines and other similar situations
        /// Reason / NoScanReason - fields are: ReasonCode, Description
        /// ShipType - fields are: InternalPosition, DisplayPosition, ShortDescription, Description
        /// Message - fields are Message Type, sequence number within type, and the message text
        /// DeliveryLocationLabel - fields are LabelID, Begins Delivery (1 or 0), Required At End (1 or 0), link ID
        /// 
        /// </summary>
        /// <param name="recordType"></param>
        /// <param name="recordData"></param>
        /// <returns></returns>
        public static async Task<int> AddRecordToDatabase(string recordType, string recordData)
        {
            // Counts every row saved by this call. One line can add more than one row, such as a
            // Stop line that also saves its link codes.
            var recordsAdded = 0;
            // tmpInt, tmpDT and the other locals are reused for different roles within a case. In
            // the document case, for example, tmpInt holds the stop number and then total pieces,
            // so the order of assignments matters.
            var tmpInt = 0;
            // Starts at DateTime.MinValue on each call. Route, LoadRoute and Stop lines without a
            // date field keep that value as the ship date.
            var tmpDT = DateTime.MinValue;
            {
                // A null or empty line adds nothing and returns 0.
                if (!string.IsNullOrEmpty(recordData))
                {
                    // Fields are split on tabs with no trimming, so positions are fixed and an
                    // empty field between two tabs still takes its slot. Split yields at least one
                    // element, which is why field 0 is read without a length check.
                    var fieldsInp = recordData.Split('\t');
                    Delivery delivery;
                    Stop stop;
                    IDToStopLink stopLink;
                    Weight weight;
                    LabelDetail labelDetail;
                    DeliveryDocument invoice;
                    DeliveryDocumentDetail displayDetail;
                    Control control;
                    Driver driver;
                    ShipType shipType;
                    string tmpStr, companyID;
                    int tmpLine;
                    int iPos;
                    // The switch on recordType is case-sensitive. An unknown type falls into
                    // default, which handles only InvLine lines and otherwise adds nothing.
                    switch (recordType)
                    {
                        // Route fields: 0 route, 1 location, 2 driver, 3 truck, 5 stop count, 6
                        // company, 7 ship date. Example: a six-field line XX, DEL, DG68, 2137, 29,
                        // 13 gives route XX with 13 stops. Field 4 (29) is not read, the company
                        // is empty because there is no field 6, and the ship date stays
                        // DateTime.MinValue.
                        case "Route":
                            if (fieldsInp.Length > 5)
                            {
                                // XX	DEL	DG68	2137	29	13 - fields when loading a route 
                                // RouteID  Location (DEL or MRCH) DriverID TruckID ... NumStops CompanyID DeliveryDate
                                try
                                {
                                    // Convert.ToInt32 parses with the current culture. Any parse
                                    // failure, including an empty field, gives 0 stops.
                                    tmpInt = Convert.ToInt32(fieldsInp[5]);
                                }
                                catch
                                {
                                    tmpInt = 0;
                                }
                            }
                            // Dates are parsed with the US format from App.USCultureFormat. A
                            // present but unparsable date becomes today, while a missing one stays
                            // MinValue.
                            if (fieldsInp.Length > 7)
                            {
                                try
                                {
                                    // this date is MM/dd/yyyy format from the load file when comm. came from the Motorola Linkups
                                    tmpDT = DateTime.Parse(fieldsInp[7], App.USCultureFormat.DateTimeFormat );
                                }
                                catch
                                {
                                    tmpDT = DateTime.Today;
                                }
                            }
                            // The existing delivery is found by company, route and date; if none
                            // exists, a new one starts with all flags false. Either way the fields
                            // below are overwritten, so reloading a route updates it in place and
                            // keeps its flags.
                            delivery = await GetDelivery(fieldsInp.Length > 6 ? fieldsInp[6] : string.Empty, fieldsInp[0], tmpDT);
                            if (delivery == null)
                            {
                                delivery = new Delivery
                                {
                                    Company = fieldsInp.Length > 6 ? fieldsInp[6] : string.Empty,
                                    Route = fieldsInp[0],
                                    ShipDate = tmpDT,
                                    SentDate = DateTime.MinValue,
                                    IsLoaded = false,
                                    IsDownloading = false,
                                    IsSent = false
                                };
                            }
                            if (delivery != null)
                            {
                                delivery.NumStops = tmpInt;
                                delivery.Location = fieldsInp.Length > 1 ? fieldsInp[1] : string.Empty;
                                delivery.Company = fieldsInp.Length > 6 ? fieldsInp[6] : string.Empty;
                                delivery.Driver = fieldsInp.Length > 2 ? fieldsInp[2] : string.Empty;
                                delivery.Truck = fieldsInp.Length > 3 ? fieldsInp[3] : string.Empty;
                                // Every Route line replaces the shared company ID, with an empty
                                // string if the line has none, and later lines in the same load
                                // use it.
                                LastCompanyIDLoaded = delivery.Company;

                                // SaveItemAsync finds the row by alternate key, so a repeated line
                                // updates the delivery rather than duplicating it.
                                if (await SaveItemAsync(delivery) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // LoadRoute fields: 0 stop count, 1 route (XXX when missing), 2 location,
                        // 4 company, 5 ship date, 6 driver, 7 truck; field 3 is not read.
                        case "LoadRoute":
                            try
                            {
                                // NumStops	RouteID	Location	(unused)	CompanyID	ShipDate	DriverID	TruckNumber
                                tmpInt = Convert.ToInt32(fieldsInp[0]);
                            }
                            catch
                            {
                                tmpInt = 0;
                            }
                            if (fieldsInp.Length > 5)
                            {
                                try
                                {
                                    // this date is MM/dd/YYYY from the load file when comm. came from the Motorola Linkups
                                    tmpDT = DateTime.Parse(fieldsInp[5], App.USCultureFormat.DateTimeFormat);
                                }
                                catch
                                {
                                    tmpDT = DateTime.Today;
                                }
                            }
                            delivery = await GetDelivery(fieldsInp.Length > 4 ? fieldsInp[4] : string.Empty, fieldsInp.Length > 1 ? fieldsInp[1] : "XXX", tmpDT);
                            if (delivery == null)
                            {
                                delivery = new Delivery
                                {
                                    Company = fieldsInp.Length > 4 ? fieldsInp[4] : string.Empty,
                                    Route = fieldsInp.Length > 1 ? fieldsInp[1] : "XXX",
                                    ShipDate = tmpDT,
                                    SentDate = DateTime.MinValue,
                                    IsSent = false,
                                    IsDownloading = false,
                                    IsLoaded = false
                                };
                            }
                            if (delivery != null)
                            {
                                // this one has a little extra
                                delivery.NumStops = tmpInt;
                                delivery.Location = fieldsInp.Length > 2 ? fieldsInp[2] : string.Empty;
                                delivery.Company = fieldsInp.Length > 4 ? fieldsInp[4] : string.Empty;
                                delivery.Driver = fieldsInp.Length > 6 ? fieldsInp[6] : string.Empty;
                                delivery.Truck = fieldsInp.Length > 7 ? fieldsInp[7] : string.Empty;
                                // Unlike a Route line, this marks the delivery as downloading,
                                // which also keeps PurgeStaleDeliveries from removing it while the
                                // flag stays set.
                                delivery.IsDownloading = true;
                                LastCompanyIDLoaded = delivery.Company;
                                if (await SaveItemAsync(delivery) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // Stop fields: 0 stop number, 1-4 area and total pieces, 6 COD count, 7
                        // pickup count, 8 invoice total, 9 route, 10-19 customer, address, phone,
                        // terms and instructions, 20-22 link codes, 23 phone info, 24 ship date,
                        // 25 area 4 pieces, 27 company.
                        case "Stop":
                            try
                            {
                                // The stop number goes through Convert.ToInt16, so a value above
                                // 32767, such as 40000, overflows and becomes stop 0, like any
                                // unparsable value.
                                tmpInt = Convert.ToInt16(fieldsInp[0]);
                            }
                            catch
                            {
                                tmpInt = 0;
                            }

                            // With fewer than 25 fields the ship date stays MinValue, and the stop
                            // is keyed to that date.
                            if (fieldsInp.Length > 24)
                            {
                                try
                                {
                                    // this date is MM/dd/YYYY from the load file when comm. came from the Motorola Linkups
                                    tmpDT = DateTime.Parse(fieldsInp[24], App.USCultureFormat.DateTimeFormat);
                                }
                                catch
                                {
                                    tmpDT = DateTime.Today;
                                }
                            }
                            // older version does not include company ID for the stop record, use the last ID set in the code  
                            companyID = (fieldsInp.Length > 27 && !String.IsNullOrWhiteSpace(fieldsInp[27])) ? fieldsInp[27] : LastCompanyIDLoaded;
                            // Route defaults to XXX when fewer than 10 fields arrive. The stop is
                            // looked up by company, date, route and number before a new one is
                            // created.
                            stop = await GetStop(companyID, tmpDT, fieldsInp.Length > 9 ? fieldsInp[9] : "XXX", tmpInt);
                            if (stop == null)
                            {
                                stop = new Stop
                                {
                                    Company = companyID,
                                    Route = fieldsInp.Length > 9 ? fieldsInp[9] : "XXX",
                                    ShipDate = tmpDT,
                                    StopNumber = tmpInt,
                                    DeliveryEndTime = DateTime.MinValue,
                                    DeliveryStartTime = DateTime.MinValue,
                                };
                            }
                            if (stop != null)
                            {
                                // Each count follows the same pattern: a missing field or a parse
                                // failure sets 0. Re-sending a shorter line therefore clears these
                                // values on an existing stop.
                                if (fieldsInp.Length > 1)
                                {
                                    try
                                    {
                                        stop.Area1Pieces = Convert.ToInt32(fieldsInp[1]);
                                    }
                                    catch
                                    {
                                        stop.Area1Pieces = 0;
                                    }
                                }
                                else
                                    stop.Area1Pieces = 0;
                                if (fieldsInp.Length > 2)
                                {
                                    try
                                    {
                                        stop.Area2Pieces = Convert.ToInt32(fieldsInp[2]);
                                    }
                                    catch
                                    {
                                        stop.Area2Pieces = 0;
                                    }
                                }
                                else
                                    stop.Area2Pieces = 0;
                                if (fieldsInp.Length > 3)
                                {
                                    try
                                    {
                                        stop.Area3Pieces = Convert.ToInt32(fieldsInp[3]);
                                    }
                                    catch
                                    {
                                        stop.Area3Pieces = 0;
                                    }
                                }
                                else
                                    stop.Area3Pieces = 0;
                                if (fieldsInp.Length > 4)
                                {
                                    try
                                    {
                                        stop.TotalPieces = Convert.ToInt32(fieldsInp[4]);
                                    }
                                    catch
                                    {
                                        stop.TotalPieces = 0;
                                    }
                                }
                                else
                                    stop.TotalPieces = 0;
                                // Area 4 comes from field 25 when it is present and parses;
                                // otherwise it is the remainder of the total. Example: total 20
                                // with areas 5, 6 and 4 gives 5 area-4 pieces. If the three areas
                                // exceed the total, the result is negative.
                                if (fieldsInp.Length > 25 && !string.IsNullOrEmpty(fieldsInp[25]))
                                {
                                    try
                                    {
                                        stop.Area4Pieces = Convert.ToInt32(fieldsInp[25]);
                                    }
                                    catch
                                    {
                                        // fall back to the remainder of the total pieces
                                        stop.Area4Pieces = stop.TotalPieces - stop.Area1Pieces - stop.Area2Pieces - stop.Area3Pieces;
                                    }
                                }
                                else
                                    stop.Area4Pieces = stop.TotalPieces - stop.Area1Pieces - stop.Area2Pieces - stop.Area3Pieces;
                                if (fieldsInp.Length > 6)
                                {
                                    try
                                    {
                                        stop.CODInvoiceCount = Convert.ToInt32(fieldsInp[6]);
                                    }
                                    catch
                                    {
                                        stop.CODInvoiceCount = 0;
                                    }
                                }
                                else
                                    stop.CODInvoiceCount = 0;
                                if (fieldsInp.Length > 7)
                                {
                                    try
                                    {
                                        stop.PickupCount = Convert.ToInt32(fieldsInp[7]);
                                    }
                                    catch
                                    {
                                        stop.PickupCount = 0;
                                    }
                                }
                                else
                                    stop.PickupCount = 0;
                                if (fieldsInp.Length > 8)
                                {
                                    try
                                    {
                                        stop.InvoiceTotal = Convert.ToDouble(fieldsInp[8]);
                                    }
                                    catch
                                    {
                                        stop.InvoiceTotal = 0;
                                    }
                                }
                                else
                                    stop.InvoiceTotal = 0;
                                stop.Customer = fieldsInp.Length > 10 ? fieldsInp[10] : string.Empty;
                                stop.Name = fieldsInp.Length > 11 ? fieldsInp[11] : string.Empty;
                                stop.Address1 = fieldsInp.Length > 12 ? fieldsInp[12] : string.Empty;
                                stop.Address2 = fieldsInp.Length > 13 ? fieldsInp[13] : string.Empty;
                                stop.City = fieldsInp.Length > 14 ? fieldsInp[14] : string.Empty;
                                stop.State = fieldsInp.Length > 15 ? fieldsInp[15] : string.Empty;
                                stop.Zip = fieldsInp.Length > 16 ? fieldsInp[16] : string.Empty;
                                stop.Phone = fieldsInp.Length > 17 ? fieldsInp[17] : string.Empty;
                                stop.Terms = fieldsInp.Length > 18 ? fieldsInp[18] : string.Empty;
                                stop.Instructions = fieldsInp.Length > 19 ? fieldsInp[19] : string.Empty;
                                // Field 23 is copied unless it is the literal PLACEHOLDER, in
                                // which case PhoneInfo is cleared.
                                stop.PhoneInfo = (fieldsInp.Length > 23 && fieldsInp[23] != "PLACEHOLDER") ?
                                    fieldsInp[23] : string.Empty;

                                // 20 through 22 are IDs that link later records to this stop
                                for (iPos = 20; iPos < 23; iPos++)
                                {
                                    // Each of fields 20 to 22 that is present and non-empty
                                    // becomes an uppercased link code pointing at this stop.
                                    tmpStr = (fieldsInp.Length > iPos ? fieldsInp[iPos] : string.Empty).ToUpper();
                                    if (!string.IsNullOrEmpty(tmpStr))
                                    {
                                        // An existing link with this code is reused and repointed,
                                        // so when the same code arrives on a later stop the link
                                        // follows the latest one.
                                        var testLink = await GetItemAsync<IDToStopLink>(tmpStr);
                                        if (testLink == null)
                                            testLink = new IDToStopLink { IDCode = tmpStr };
                                        if (testLink != null)
                                        {
                                            testLink.Company = stop.Company;
                                            testLink.Route = stop.Route;
                                            testLink.ShipDate = stop.ShipDate;
                                            testLink.StopNumber = stop.StopNumber;
                                            // Each saved link counts toward the total, so one Stop
                                            // line can add up to four rows.
                                            if (await SaveItemAsync(testLink) != 0)
                                                recordsAdded++;
                                        }
                                    }
                                }

                                // The stop is saved after its links. Documents, weights, labels
                                // and lines loaded later reach their stop through these links.
                                if (await SaveItemAsync(stop) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // DeliveryDocument and Invoice share one format: 0 stop number, 1
                        // merchandise amount, 2 tax, 3-5 area pieces, 6 COD flag, 7 line count, 8
                        // route, 9 customer, 10 document ID, 11 terms, 12 type, 13 instructions,
                        // 14 ship date, 15 total pieces, 16 link code, 17 area 4 pieces, 18
                        // company.
                        case "DeliveryDocument":
                        case "Invoice":
                            // The link code in field 16 is uppercased so it matches the form in
                            // which Stop lines saved it.
                            if (fieldsInp.Length > 16 && !String.IsNullOrWhiteSpace(fieldsInp[16]))
                                stopLink = await GetItemAsync<IDToStopLink>(fieldsInp[16].ToUpper());
                            else
                                stopLink = null;
                            // the company ID included or not for the invoice also optional sometimes
                            if (stopLink != null)
                            {
                                // When a link is found, the linked stop supplies company, route,
                                // ship date and stop number, overriding those fields on the line.
                                companyID = stopLink.Company;
                                tmpStr = stopLink.Route;
                                tmpDT = stopLink.ShipDate;
                                tmpInt = stopLink.StopNumber;
                            }
                            else
                            {
                                // Without a link, the stop identity comes from the line itself,
                                // and the company falls back to the shared ID from the last route
                                // loaded.
                                companyID = (fieldsInp.Length > 18 && !String.IsNullOrWhiteSpace(fieldsInp[18])) ? fieldsInp[18] : LastCompanyIDLoaded;
                                tmpStr = fieldsInp.Length > 8 ? fieldsInp[8] : "XXX";
                                // A missing date field gives today's date. This differs from the
                                // Route and Stop cases, where a missing date stays MinValue.
                                if (fieldsInp.Length > 14)
                                {
                                    try
                                    {
                                        // Like the other dates in this method, this one is
                                        // parsed as a US date. If it fails to parse, the date
                                        // becomes MinValue instead of today.
                                        tmpDT = Convert.ToDateTime(fieldsInp[14], App.USCultureFormat.DateTimeFormat);
                                    }
                                    catch
                                    {
                                        tmpDT = DateTime.MinValue;
                                    }
                                }
                                else
                                    tmpDT = DateTime.Today;
                                // The stop number is read only in this fallback; field 0 is
                                // ignored when a link is found.
                                try
                                {
                                    tmpInt = Convert.ToInt32(fieldsInp[0]);
                                }
                                catch
                                {
                                    tmpInt = 0;
                                }
                            }
                            // The existing document is found by a key of company, date, route,
                            // stop number and document ID. An existing document keeps its key
                            // fields; only the values below are replaced.
                            invoice = await GetItemAsync<DeliveryDocument>(DeliveryDocument.ToAlternateKey(companyID, tmpDT, tmpStr, tmpInt, fieldsInp.Length > 10 ? fieldsInp[10] : string.Empty));
                            if (invoice == null)
                            {
                                invoice = new DeliveryDocument
                                {
                                    Company = companyID,
                                    Route = tmpStr,
                                    ShipDate = tmpDT,
                                    StopNumber = tmpInt,
                                    DocumentID = fieldsInp.Length > 10 ? fieldsInp[10] : string.Empty
                                };
                            }
                            if (invoice != null)
                            {
                                if (fieldsInp.Length > 1)
                                {
                                    try
                                    {
                                        invoice.ShippedMerchAmount = Convert.ToDouble(fieldsInp[1]);
                                    }
                                    catch
                                    {
                                        invoice.ShippedMerchAmount = 0;
                                    }
                                }
                                else
                                    invoice.ShippedMerchAmount = 0;
                                if (fieldsInp.Length > 2)
                                {
                                    try
                                    {
                                        invoice.ShippedTaxAmount = Convert.ToDouble(fieldsInp[2]);
                                    }
                                    catch
                                    {
                                        invoice.ShippedTaxAmount = 0;
                                    }
                                }
                                else
                                    invoice.ShippedTaxAmount = 0;
                                if (fieldsInp.Length > 3)
                                {
                                    try
                                    {
                                        invoice.Area1Pieces = Convert.ToInt32(fieldsInp[3]);
                                    }
                                    catch
                                    {
                                        invoice.Area1Pieces = 0;
                                    }
                                }
                                else
                                    invoice.Area1Pieces = 0;
                                if (fieldsInp.Length > 4)
                                {
                                    try
                                    {
                                        invoice.Area2Pieces = Convert.ToInt32(fieldsInp[4]);
                                    }
                                    catch
                                    {
                                        invoice.Area2Pieces = 0;
                                    }
                                }
                                else
                                    invoice.Area2Pieces = 0;
                                if (fieldsInp.Length > 5)
                                {
                                    try
                                    {
                                        invoice.Area3Pieces = Convert.ToInt32(fieldsInp[5]);
                                    }
                                    catch
                                    {
                                        invoice.Area3Pieces = 0;
                                    }
                                }
                                else
                                    invoice.Area3Pieces = 0;
                                // COD is true only when field 6 trims to exactly 1.
                                invoice.IsCOD = (fieldsInp.Length > 6 && fieldsInp[6].Trim() == "1");
                                if (fieldsInp.Length > 7)
                                {
                                    try
                                    {
                                        invoice.LineCount = Convert.ToInt32(fieldsInp[7]);
                                    }
                                    catch
                                    {
                                        invoice.LineCount = 0;
                                    }
                                }
                                else
                                    invoice.LineCount = 0;
                                // Customer, terms and document type are stored uppercased;
                                // instructions keep their case.
                                invoice.Customer = fieldsInp.Length > 9 ? fieldsInp[9].ToUpper() : string.Empty;
                                invoice.Terms = fieldsInp.Length > 11 ? fieldsInp[11].ToUpper() : string.Empty;
                                invoice.DocumentType = fieldsInp.Length > 12 ? fieldsInp[12].ToUpper() : string.Empty;
                                invoice.Instructions = fieldsInp.Length > 13 ? fieldsInp[13] : string.Empty;
                                // tmpInt is reused here for total pieces. The stop number it held
                                // was already used for the lookup and for any new document above,
                                // so this step must stay after them.
                                if (fieldsInp.Length > 15)
                                {
                                    try
                                    {
                                        tmpInt = Convert.ToInt32(fieldsInp[15]);
                                    }
                                    catch
                                    {
                                        tmpInt = 0;
                                    }
                                }
                                else tmpInt = 0;
                                // Area 4 falls back to total minus areas 1 to 3, the same rule as
                                // for stops.
                                if (fieldsInp.Length > 17 && !string.IsNullOrEmpty(fieldsInp[17]))
                                {
                                    try
                                    {
                                        invoice.Area4Pieces = Convert.ToInt32(fieldsInp[17]);
                                    }
                                    catch
                                    {
                                        // fall back to the remainder of the total pieces
                                        invoice.Area4Pieces = tmpInt - invoice.Area1Pieces - invoice.Area2Pieces - invoice.Area3Pieces;
                                    }
                                }
                                else
                                    invoice.Area4Pieces = tmpInt - invoice.Area1Pieces - invoice.Area2Pieces - invoice.Area3Pieces;
                                // RecalculateDeliveredTotals runs before the save, so whatever it
                                // sets on the document is stored with it.
                                await invoice.RecalculateDeliveredTotals(false);
                                if (await SaveItemAsync(invoice) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // Reason: field 0 is the code, uppercased and used as the key; field 1 is
                        // the description. A repeated code updates its description.
                        case "Reason":
                            // Reason	ReasonDescription
                            // 4	NO MONEY, NO CHECKS
                            var testReason = await GetItemAsync<Reason>(fieldsInp[0].ToUpper());
                            if (testReason == null)
                            {
                                testReason = new Reason { ReasonCode = fieldsInp[0].ToUpper() };
                            }
                            if (testReason != null)
                            {
                                testReason.Description = fieldsInp.Length > 1 ? fieldsInp[1] : string.Empty;
                                if (await SaveItemAsync(testReason) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // NoScanReason follows the same pattern as Reason: uppercased code as key,
                        // description from field 1.
                        case "NoScanReason":
                            // No Scan Reason	ReasonDescription
                            // XYZ	NO LINES SCANNED
                            var testNoScanReason = await GetItemAsync<NoScanReason>(fieldsInp[0].ToUpper());
                            if (testNoScanReason == null)
                            {
                                testNoScanReason = new NoScanReason { NoScanReasonCode = fieldsInp[0].ToUpper() };
                            }
                            if (testNoScanReason != null)
                            {
                                testNoScanReason.Description = (fieldsInp.Length > 1 ? fieldsInp[1] : string.Empty);
                                if (await SaveItemAsync(testNoScanReason) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // Weight fields: 0 line number, 1 weight, 2 document ID, 3 weight number,
                        // 4 link code. Without a link, the stop defaults to route XXX, today's
                        // date and stop 0 under the fallback company.
                        case "Weight":
                            if (fieldsInp.Length > 4 && !String.IsNullOrWhiteSpace(fieldsInp[4]))
                                stopLink = await GetItemAsync<IDToStopLink>(fieldsInp[4].ToUpper());
                            else
                                stopLink = null;
                            // the company ID included or not for the invoice also optional sometimes
                            if (stopLink != null)
                            {
                                companyID = stopLink.Company;
                                tmpStr = stopLink.Route;
                                tmpDT = stopLink.ShipDate;
                                tmpInt = stopLink.StopNumber;
                            }
                            else
                            {
                                // Field 18 is checked for the company as in the other record
                                // types, but a Weight line needs 19 fields for it to apply.
                                companyID = (fieldsInp.Length > 18 && !String.IsNullOrWhiteSpace(fieldsInp[18])) ? fieldsInp[18] : LastCompanyIDLoaded;
                                tmpStr = "XXX";
                                tmpDT = DateTime.Today;
                                tmpInt = 0;
                            }
                            // The weight number from field 3 defaults to 0 when missing or
                            // invalid.
                            var tmpWtNo = 0;

                            try
                            {
                                tmpLine = Convert.ToInt32(fieldsInp[0]);
                            }
                            catch
                            {
                                tmpLine = 0;
                            }
                            if (fieldsInp.Length > 3)
                            {
                                try
                                {
                                    tmpWtNo = Convert.ToInt32(fieldsInp[3]);
                                }
                                catch
                                {
                                    tmpWtNo = 0;
                                }
                            }
                            // This key builder takes route before ship date. Line number and
                            // weight number complete the key, so each weight on a line is a
                            // separate row.
                            weight = await GetItemAsync<Weight>(Weight.ToAlternateKey(companyID, tmpStr, tmpDT, tmpInt, fieldsInp.Length > 2 ? fieldsInp[2] : string.Empty, tmpLine, tmpWtNo));
                            if (weight == null)
                            {
                                weight = new Weight
                                {
                                    Company = companyID,
                                    Route = tmpStr,
                                    ShipDate = tmpDT,
                                    StopNumber = tmpInt,
                                    DocumentID = fieldsInp.Length > 2 ? fieldsInp[2] : string.Empty,
                                    LineNumber = tmpLine,
                                    WeightNumber = tmpWtNo
                                };
                            }
                            if (weight != null)
                            {
                                // There is no else branch here, so a line without field 1 leaves
                                // an existing weight's value as it was.
                                if (fieldsInp.Length > 1)
                                {
                                    try
                                    {
                                        weight.WeightShip = Convert.ToDouble(fieldsInp[1]);
                                    }
                                    catch
                                    {
                                        weight.WeightShip = 0;
                                    }
                                }
                                if (await SaveItemAsync(weight) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // PickLabelDetail fields: 0 label ID, 1 document ID, 2 line number, 3
                        // picked quantity, 4 scanned quantity, 5 link code.
                        case "PickLabelDetail":
                            // new version with label detail detail -- A122001288|D24ACC1246|1|1
                            if (fieldsInp.Length > 5 && !String.IsNullOrWhiteSpace(fieldsInp[5]))
                                stopLink = await GetItemAsync<IDToStopLink>(fieldsInp[5].ToUpper());
                            else
                                stopLink = null;
                            // the company ID included or not for the invoice also optional sometimes
                            if (stopLink != null)
                            {
                                // The linked stop supplies company, route, date and stop number;
                                // otherwise the same fallback as Weight applies.
                                companyID = stopLink.Company;
                                tmpStr = stopLink.Route;
                                tmpDT = stopLink.ShipDate;
                                tmpInt = stopLink.StopNumber;
                            }
                            else
                            {
                                companyID = (fieldsInp.Length > 18 && !String.IsNullOrWhiteSpace(fieldsInp[18])) ? fieldsInp[18] : LastCompanyIDLoaded;
                                tmpStr = "XXX";
                                tmpDT = DateTime.Today;
                                tmpInt = 0;
                            }
                            // Labels are keyed by company, date and label ID only. Route and stop
                            // are not part of the lookup, so one row exists per label ID for a
                            // company and date.
                            labelDetail = await GetItemAsync<LabelDetail>(LabelDetail.ToAlternateKey(companyID, tmpDT, fieldsInp[0]));
                            if (labelDetail == null)
                            {
                                labelDetail = new LabelDetail
                                {
                                    Company = companyID,
                                    ShipDate = tmpDT,
                                    LabelID = fieldsInp[0].ToUpper(),
                                    QtyDelivered = 0
                                };
                            }
                            if (labelDetail != null)
                            {
                                // Route, date and stop number are overwritten on every load, so a
                                // label moves to whichever stop its latest line links to.
                                labelDetail.Route = tmpStr;
                                labelDetail.ShipDate = tmpDT;
                                labelDetail.StopNumber = tmpInt;
                                labelDetail.DocumentID = fieldsInp.Length > 1 ? fieldsInp[1] : string.Empty;
                                // Fields 2 to 4 are read without length checks. On a short line
                                // the index exception is caught as well, giving 0.
                                try
                                {
                                    labelDetail.LineNumber = Convert.ToInt32(fieldsInp[2]);
                                }
                                catch
                                {
                                    labelDetail.LineNumber = 0;
                                }
                                try
                                {
                                    labelDetail.QtyPick = Convert.ToDouble(fieldsInp[3]);
                                }
                                catch
                                {
                                    labelDetail.QtyPick = 0;
                                }
                                try
                                {
                                    labelDetail.QtyScan = Convert.ToDouble(fieldsInp[4]);
                                }
                                catch
                                {
                                    labelDetail.QtyScan = 0;
                                }
                                if (await SaveItemAsync(labelDetail) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // Control fields: 0 ID (uppercased key), 1 type letter, 2 value. A line
                        // with fewer than three fields changes nothing and adds nothing.
                        case "Control":
                            control = await GetItemAsync<Control>(fieldsInp[0].ToUpper());
                            if (control == null)
                            {
                                control = new Control { ControlID = fieldsInp[0].ToUpper() };
                            }
                            if (control != null && fieldsInp.Length > 2)
                            {
                                if (fieldsInp[1].ToUpper() == "B")
                                {
                                    // Only Yes in that exact case, after trimming, counts as true;
                                    // yes or YES give false.
                                    control.bValue = fieldsInp[2].Trim() == "Yes";
                                }
                                else if (fieldsInp[1].ToUpper() == "I")
                                {
                                    try
                                    {
                                        control.iValue = Convert.ToInt32(fieldsInp[2]);
                                    }
                                    catch
                                    {
                                        control.iValue = 0;
                                    }
                                }
                                else if (fieldsInp[1].ToUpper() == "D")
                                {
                                    try
                                    {
                                        control.fValue = Convert.ToDouble(fieldsInp[2]);
                                    }
                                    catch
                                    {
                                        control.fValue = 0;
                                    }
                                }
                                else
                                    control.sValue = fieldsInp[2].Trim();
                                if (await SaveItemAsync(control) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // Driver fields: 0 ID (uppercased key), 1 name, 2 phone; missing fields
                        // become empty.
                        case "Driver":
                            // DriverID	DriverName	DriverPhone
                            driver = await GetItemAsync<Driver>(fieldsInp[0].ToUpper());
                            if (driver == null)
                            {
                                driver = new Driver { DriverID = fieldsInp[0].ToUpper() };
                            }
                            if (driver != null)
                            {
                                driver.DriverName = fieldsInp.Length > 1 ? fieldsInp[1] : string.Empty;
                                driver.DriverPhone = fieldsInp.Length > 2 ? fieldsInp[2] : string.Empty;
                                if (await SaveItemAsync(driver) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // ShipType fields: 0 internal position used as the key, 1 display
                        // position, 2 short description, 3 description. An unparsable position
                        // becomes 0.
                        case "ShipType":
                            // EA	0	EA	Each
                            try
                            {
                                tmpInt = Convert.ToInt32(fieldsInp[0]);
                            }
                            catch
                            {
                                tmpInt = 0;
                            }
                            shipType = await GetItemAsync<ShipType>(ShipType.ToAlternateKey(tmpInt));
                            if (shipType == null)
                            {
                                shipType = new ShipType
                                {
                                    InternalPosition = tmpInt
                                };
                            }
                            // At least three fields are needed for a save; shorter lines add
                            // nothing.
                            if (shipType != null && fieldsInp.Length > 2)
                            {
                                try
                                {
                                    shipType.DisplayPosition = Convert.ToInt32(fieldsInp[1]);
                                }
                                catch
                                {
                                    shipType.DisplayPosition = 0;
                                }
                                shipType.ShortDescription = fieldsInp.Length > 2 ? fieldsInp[2] : string.Empty;
                                shipType.Description = fieldsInp.Length > 3 ? fieldsInp[3] : string.Empty;
                                if (await SaveItemAsync(shipType) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // Message fields: 0 type, 1 sequence, 2 text. Type and sequence form the
                        // key, so sending the same pair again replaces the text.
                        case "Message":
                            // MessageType	Sequence	Text
                            //  Load/add it / update it
                            Message message = null;
                            if (fieldsInp.Length > 1)
                            {

                                try
                                {
                                    tmpInt = Convert.ToInt32(fieldsInp[1]);
                                }
                                catch
                                {
                                    // An unparsable sequence defaults to 1, not 0, so that line
                                    // lands on sequence 1 of its type.
                                    tmpInt = 1;
                                }
                                message = await GetItemAsync<Message>(Message.ToAlternateKey (fieldsInp[0], tmpInt));
                                if (message == null)
                                {
                                    message = new Message
                                    {
                                        MessageType = fieldsInp[0],
                                        MessageSequence = tmpInt
                                    };
                                }
                            }
                            // Without a text field nothing is saved, even for a new message.
                            if (message != null && fieldsInp.Length > 2)
                            {
                                message.MessageText = fieldsInp[2];
                                if (await SaveItemAsync(message) != 0)
                                    recordsAdded++;
                            }
                            break;
                        // DeliveryLocationLabel fields: 0 label ID, 1 begins-delivery flag, 2
                        // required-at-end flag, 3 link code.
                        case "DeliveryLocationLabel":
                            if (fieldsInp.Length > 3 && !String.IsNullOrWhiteSpace(fieldsInp[3]))
                                stopLink = await GetItemAsync<IDToStopLink>(fieldsInp[3].ToUpper());
                            else
                                stopLink = null;
                            // the company ID included or not for the invoice also optional sometimes
                            if (stopLink != null)
                            {
                                companyID = stopLink.Company;
                                tmpStr = stopLink.Route;
                                tmpDT = stopLink.ShipDate;
                                tmpInt = stopLink.StopNumber;
                            }
                            else
                            {
                                // Without a link, only the shared company ID is used; no field 18
                                // is read here.
                                companyID = LastCompanyIDLoaded;
                                tmpStr = "XXX";
                                tmpDT = DateTime.Today;
                                tmpInt = 0;
                            }
                            // The key includes route and stop, so the same label ID on two stops
                            // gives two rows.
                            var dl = await GetItemAsync<DeliveryLocationLabel>(DeliveryLocationLabel.ToAlternateKey(companyID, tmpDT, tmpStr, tmpInt, fieldsInp[0]));
                            if (dl == null)
                            {
                                dl = new DeliveryLocationLabel
                                {
                                    Company = companyID,
                                    ShipDate = tmpDT,
                                    StopNumber = tmpInt,
                                    LabelID = fieldsInp[0].ToUpper()
                                };
                            }
                            if (dl != null)
                            {
                                dl.Route = tmpStr;
                                dl.ShipDate = tmpDT;
                                dl.StopNumber = tmpInt;
                                // Both flags are true only for the exact text 1.
                                dl.BeginsDelivery = fieldsInp.Length > 1 && fieldsInp[1] == "1";
                                dl.RequiredAtEnd = fieldsInp.Length > 2 && fieldsInp[2] == "1";
                                if (await SaveItemAsync(dl) != 0)
                                    recordsAdded++;
                            }
                            break;
                        default:
                            // InvLine records carry their link code in the record type itself. The
                            // prefix test requires the text after InvLine. to begin with Inv, so
                            // other InvLine types add nothing. Example: InvLine.InvA12 yields the
                            // code INVA12 after uppercasing.
                            if (recordType.StartsWith("InvLine.Inv"))
                            {
                                // InvLine.[link ID]
                                if (recordType.Length > 8)
                                {
                                    // Substring(8) drops the eight characters of InvLine. and
                                    // keeps the link code, including its Inv prefix.
                                    tmpStr = recordType.Substring(8);
                                }
                                else
                                {
                                    tmpStr = string.Empty;
                                }
                                stopLink = await GetItemAsync<IDToStopLink>(tmpStr.ToUpper());
                                if (stopLink != null)
                                {
                                    companyID = stopLink.Company;
                                    tmpStr = stopLink.Route;
                                    tmpDT = stopLink.ShipDate;
                                    tmpInt = stopLink.StopNumber;
                                }
                                else
                                {
                                    // Fallback identity: company from field 18 or the shared ID,
                                    // route XXX, today's date and stop 0.
                                    companyID = (fieldsInp.Length > 18 && !String.IsNullOrWhiteSpace(fieldsInp[18])) ? fieldsInp[18] : LastCompanyIDLoaded;
                                    tmpStr = "XXX";
                                    tmpDT = DateTime.Today;
                                    tmpInt = 0;
                                }
                                try
                                {
                                    tmpLine = Convert.ToInt32(fieldsInp[0]);
                                }
                                catch
                                {
                                    tmpLine = 0;
                                }

                                // The line is keyed by stop identity, document ID (field 7) and
                                // line number (field 0). A new line starts with nothing delivered
                                // or scanned, and those counters are left untouched on an existing
                                // line.
                                displayDetail = await GetItemAsync<DeliveryDocumentDetail>(
                                    DeliveryDocumentDetail.ToAlternateKey(companyID, tmpDT, tmpStr, tmpInt, fieldsInp.Length > 7 ? fieldsInp[7] : string.Empty, tmpLine));
                                if (displayDetail == null)
                                {
                                    displayDetail = new DeliveryDocumentDetail
                                    {
                                        Company = companyID,
                                        Route = tmpStr,
                                        ShipDate = tmpDT,
                                        StopNumber = tmpInt,
                                        DocumentID = fieldsInp.Length > 7 ? fieldsInp[7] : string.Empty,
                                        LineNumber = tmpLine,
                                        QtyDelivered = 0,
                                        QtyScannedForDelivery = 0
                                    };
                                }
                                if (displayDetail != null)
                                {
                                    if (fieldsInp.Length > 1)
                                    {
                                        try
                                        {
                                            displayDetail.Price = Convert.ToDouble(fieldsInp[1]);
                                        }
                                        catch
                                        {
                                            displayDetail.Price = 0;
                                        }
                                    }
                                    else displayDetail.Price = 0;
                                    if (fieldsInp.Length > 2)
                                    {
                                        try
                                        {
                                            displayDetail.Tax = Convert.ToDouble(fieldsInp[2]);
                                        }
                                        catch
                                        {
                                            displayDetail.Tax = 0;
                                        }
                                    }
                                    else displayDetail.Tax = 0;
                                    // The price factor defaults to 1 when it is missing or does
                                    // not parse.
                                    if (fieldsInp.Length > 3)
                                    {
                                        try
                                        {
                                            displayDetail.PriceFactor = Convert.ToDouble(fieldsInp[3]);
                                        }
                                        catch
                                        {
                                            displayDetail.PriceFactor = 1;
                                        }
                                    }
                                    else displayDetail.PriceFactor = 1;
                                    // Any factor other than 1 marks the line IsPricedPerLB: 2.5
                                    // gives true and 1 gives false. A missing factor is set to 1
                                    // above and so gives false.
                                    displayDetail.IsPricedPerLB = displayDetail.PriceFactor != 1;
                                    // IsStocked is true only when field 4 trims to 1.
                                    displayDetail.IsStocked = fieldsInp.Length > 4 && fieldsInp[4].Trim() == "1";
                                    if (fieldsInp.Length > 5)
                                    {
                                        try
                                        {
                                            displayDetail.QtyShipped = Convert.ToDouble(fieldsInp[5]);
                                        }
                                        catch
                                        {
                                            displayDetail.QtyShipped = 0;
                                        }
                                    }
                                    else displayDetail.QtyShipped = 0;
                                    if (fieldsInp.Length > 6)
                                    {
                                        try
                                        {
                                            displayDetail.WeightShipped = Convert.ToDouble(fieldsInp[6]);
                                        }
                                        catch
                                        {
                                            displayDetail.WeightShipped = 0;
                                        }
                                    }
                                    else displayDetail.WeightShipped = 0;
                                    // Text fields 8 to 14 are copied as received, and become empty
                                    // when missing.
                                    displayDetail.Barcode = fieldsInp.Length > 8 ? fieldsInp[8] : string.Empty;
                                    displayDetail.Item = fieldsInp.Length > 9 ? fieldsInp[9] : string.Empty;
                                    displayDetail.Unit = fieldsInp.Length > 10 ? fieldsInp[10] : string.Empty;
                                    displayDetail.Description = fieldsInp.Length > 11 ? fieldsInp[11] : string.Empty;
                                    displayDetail.Brand = fieldsInp.Length > 12 ? fieldsInp[12] : string.Empty;
                                    displayDetail.Pack = fieldsInp.Length > 13 ? fieldsInp[13] : string.Empty;
                                    displayDetail.PieceType = fieldsInp.Length > 14 ? fieldsInp[14] : string.Empty;
                                    if (await SaveItemAsync(displayDetail) != 0)
                                        recordsAdded++;
                                }
                            }
                            break;
                    }
                }
            }
            // Total rows saved for this line, counting any link rows saved by a Stop line.
            return recordsAdded;
        }
        #endregion
    }
}
