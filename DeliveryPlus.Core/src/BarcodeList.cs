/*
 * Keeps a process-wide queue of scanned barcodes, each tagged with a new Guid and holding
 * upper-cased data, which App.ProcessBarcode fills and callers claim and remove by id. Every
 * access to the shared list runs under one static lock, so scans arriving on different threads can
 * add, claim and remove items without corrupting the list. An item is claimed through
 * StartProcessingBarcode, which sets IsProcessing once. Items not yet claimed are what
 * GetUnprocessedBarcodeIds and GetNextUnprocessedBarcode report. Each method swallows its
 * exceptions and returns an empty, null or false result instead.
 */
using System;
using System.Collections.Generic;

namespace DeliveryPlus.Core
{
    class BarcodeList
    {
        #region Private members

        // Use the Lazy class to create a singleton instance
        private static readonly Lazy<BarcodeList> lazy = new Lazy<BarcodeList>(() => new BarcodeList());

        // List of barcode scans.
        private readonly List<BarcodeListItem> barcodeItems = new List<BarcodeListItem>();

        /// <summary>
        /// Singleton instance for the barcode list.
        /// </summary>
        static BarcodeList Current
        {
            get { return lazy.Value; }
        }

        // lock variable to use when processing
        private static readonly object lockerObject = new object();

        #endregion

        #region Public functions

        // The total count of barcodes not yet processed
        internal static int UnprocessedBarcodeCount
        {
            // Builds the full id list on each read, so the count is a snapshot that can be stale
            // by the time it is used.
            get
            {
                return GetUnprocessedBarcodeIds().Count;
            }
        }

        internal static void ClearAllBarcodes()
        {
            try
            {
                lock (lockerObject)
                {
                    Current.barcodeItems.Clear();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Adds the given barcode scan data to list at the end and returns a unique id to identify it
        /// </summary>
        /// <param name="barcodeData"></param>
        /// <returns></returns>
        internal static Guid AddBarcodeToList(string barcodeData)
        {
            // Null input makes the item constructor throw on ToUpper. The exception is caught,
            // barcodeListItem stays null, and Guid.Empty is returned, so callers should treat
            // Guid.Empty as not queued.
            BarcodeListItem barcodeListItem = null;
            try
            {
                lock (lockerObject)
                {
                    barcodeListItem = new BarcodeListItem(barcodeData);
                    Current.barcodeItems.Add(barcodeListItem);
                }

            }
            catch
            {

            }
            if(barcodeListItem != null)
            {
                return barcodeListItem.BarcodeId;
            }
            return Guid.Empty;
        }

        internal static BarcodeListItem GetBarcodeItem(Guid barcodeId)
        {
            BarcodeListItem retVal = null;
            try
            {
                lock (lockerObject)
                {
                    // Returns the first item with that id, or null when none matches.
                    retVal = Current.barcodeItems.Find(x => x.BarcodeId == barcodeId);
                }
            }
            catch
            {

            }
            return retVal;
        }

        internal static bool StartProcessingBarcode(Guid barcodeId, out BarcodeListItem barcodeItem)
        {
            barcodeItem = null;
            var retVal = false;

            try
            {
                lock (lockerObject)
                {
                    // GetBarcodeItem takes the same lock again. Monitor locks are reentrant on the
                    // same thread, so this does not deadlock. The check and the set happen under
                    // one hold, so two callers cannot both claim one item.
                    barcodeItem = GetBarcodeItem(barcodeId);
                    if (barcodeItem != null && !barcodeItem.IsProcessing)
                    {
                        retVal = true;
                        barcodeItem.IsProcessing = true;
                    }
                    else
                    {
                        // An unknown id or an item that is already claimed returns false with a
                        // null item.
                        barcodeItem = null;
                    }
                }
            }
            catch
            {

            }
            return retVal;
        }

        internal static List<Guid> GetUnprocessedBarcodeIds()
        {
            // Temp list to hold the list of unprocessed barcode ids.
            List<Guid> unprocessedBarcodeList = new List<Guid>();
            try
            {
                lock (lockerObject)
                {
                    // The ids are copied out under the lock, so callers can iterate the returned
                    // list while other threads change the queue.
                    var unprocessedBarcodeIds = Current.barcodeItems.FindAll(x => !x.IsProcessing);
                    foreach (var item in unprocessedBarcodeIds)
                    {
                        unprocessedBarcodeList.Add(item.BarcodeId);
                    }
                }
            }
            catch
            {

            }
            return unprocessedBarcodeList;
        }

        internal static void RemoveBarcodeItem(Guid barcodeId)
        {
            try
            {
                lock (lockerObject)
                {
                    // An unknown id is a no-op.
                    var item = Current.barcodeItems.Find(x => x.BarcodeId == barcodeId);
                    if (item != null)
                    {
                        Current.barcodeItems.Remove(item);
                    }
                }
            }
            catch
            {

            }
        }

        internal static BarcodeListItem GetNextUnprocessedBarcode()
        {
            BarcodeListItem item = null;
            try
            {
                lock (lockerObject)
                {
                    // List order is insertion order, so this is the oldest unclaimed scan.
                    item = Current.barcodeItems.Find(x => !x.IsProcessing);
                }
            }
            catch
            {

            }
            return item;
        }
        #endregion
    }

    class BarcodeListItem
    {
        public string BarcodeData { get; private set; }
        public Guid BarcodeId { get; private set; }

        // Boolean to indicate if the scan data is currently getting processed or not. 
        public bool IsProcessing { get; internal set; }
        internal BarcodeListItem(string barcodeData)
        {
            // The parameterless ToUpper uses the current culture. For example, a scan of "ab12" is
            // stored as "AB12".
            this.BarcodeData = barcodeData.ToUpper();
            // A fresh Guid per scan means the same barcode scanned twice becomes two separate
            // entries.
            BarcodeId = Guid.NewGuid();
            IsProcessing = false;
        }
    }
}
