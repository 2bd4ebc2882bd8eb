namespace DeliveryPlus.Core.DBServices.Models
{
    using SQLite;

    /// <summary>
    /// Adjustment reason code
    /// </summary>
    [Table("Reason")]
    public class Reason : IDBModel
    {
        /// <summary>
        /// Starts empty so the key is never null before the code is set.
        /// </summary>
        private string reasonCode = string.Empty;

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
        /// Reason code
        /// </summary>
        public string ReasonCode
        {
            get
            {
                return reasonCode;
            }

            set
            {
                reasonCode = value;
                // The key is the reason code itself; setting the code updates it right away.
                SetAlternateKey();
            }
        }

        #endregion IDBModel Members

        /// <summary>
        /// Verbose description of the code
        /// </summary>
        public string Description { get; set; }

        public Reason()
        {
        }

        /// <summary>
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            AlternateKey = ReasonCode;
        }
        public override string ToString()
        {
            // Code and description are separated by a space only, unlike NoScanReason's " - ".
            return string.Format("{0} {1}", ReasonCode, Description);
        }
    }
}
