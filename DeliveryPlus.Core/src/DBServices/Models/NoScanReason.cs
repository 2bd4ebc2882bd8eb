namespace DeliveryPlus.Core.DBServices.Models
{
    using SQLite;

    /// <summary>
    /// Adjustment reason code
    /// </summary>
    [Table("NoScanReason")]
    public class NoScanReason : IDBModel
    {
        /// <summary>
        /// Starts empty so the key is never null before the code is set.
        /// </summary>
        private string noScanReason = string.Empty;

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

        /// <summary>
        /// NoScanReasonCode
        /// </summary>
        public string NoScanReasonCode
        {
            get
            {
                return noScanReason;
            }

            set
            {
                noScanReason = value;
                // The key is the code itself, so codes must be unique to be found by key.
                SetAlternateKey();
            }
        }

        #endregion IDBModel Members

        /// <summary>
        /// Verbose description of the no-scan code
        /// </summary>
        public string Description { get; set; }

        public NoScanReason()
        {
        }

        /// <summary>
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            AlternateKey = NoScanReasonCode;
        }
        public override string ToString()
        {
            // Example: code "DM" with description "Damaged" shows "DM - Damaged".
            return string.Format("{0} - {1}", NoScanReasonCode, Description);
        }
    }
}
