namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using SQLite;

    /// <summary>
    /// These are transmitted when the driver closes the stop, only when all scan data complete
    /// </summary>
    [Table("ScanEvent")]
    public class ScanEvent : IDBModel
    {
        /// <summary>
        /// Unlike the log classes, nothing here assigns a new Guid; until ScanID is set, the key
        /// comes from the empty Guid.
        /// </summary>
        private Guid scanID = Guid.Empty;

        #region IDBModel Members

        /// <summary>
        /// The unique (locally) primary DB key for the database entry. This is a sequentialy set by the database entry insertion.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// An alternate (usually) programmatically defined key
        /// </summary>
        [Indexed]
        public string AlternateKey { get; set; }

        #endregion IDBModel Members

        /// <summary>
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            // "N" gives 32 hex digits with no hyphens, the same format as the log keys.
            AlternateKey = ScanID.ToString("N");
        }

        /// <summary>
        /// Whether or not it has been sent to the corporate archives
        /// </summary>
        [Indexed]
        public bool IsSent { get; set; }

        /// <summary>
        /// Timestamp for the event
        /// </summary>
        public DateTime ScanDate { get; set; }

        /// <summary>
        /// Sender code of the delivery
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Date of the delivery
        /// </summary>
        public DateTime ShipDate { get; set; }

        /// <summary>
        /// Actual, usually numeric, route code of the delivery
        /// </summary>
        public string Route { get; set; }

        /// <summary>
        /// Stop number
        /// </summary>
        public int StopNumber { get; set; }

        /// <summary>
        /// DocumentID
        /// </summary>
        public string DocumentID { get; set; }

        /// <summary>
        /// Item number
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// The actual barcode data scanned in 
        /// </summary>
        public string ScanData { get; set; }

        /// <summary>
        /// Status of the scan when it was attempted
        /// </summary>
        public string ScanResult { get; set; }

        /// <summary>
        /// Identifier for the scan
        /// </summary>
        public Guid BarcodeID { get; set; }

        /// <summary>
        /// Unique identifier to segregate the packet from other system transmit events" 
        /// </summary>
        public Guid ScanID
        {
            get
            {
                return scanID;
            }
            set
            {
                scanID = value;
                // Setting ScanID is the only thing that updates the key.
                SetAlternateKey();
            }
        }
    }
}
