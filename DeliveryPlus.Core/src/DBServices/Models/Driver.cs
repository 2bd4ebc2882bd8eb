namespace DeliveryPlus.Core.DBServices.Models
{
    using SQLite;

    /// <summary>
    /// Tractor driver's ID number and name
    /// </summary>
    [Table("Driver")]
    public class Driver : IDBModel
    {
        /// <summary>
        /// Starts empty so the key is never null before DriverID is set.
        /// </summary>
        private string driverID = string.Empty;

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
        /// Unique driver ID value
        /// </summary> 
        public string DriverID
        {
            get
            {
                return driverID;
            }
            set
            {
                driverID = value;
                // The key is the driver ID itself, so two records with the same ID share one key.
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Driver's full name
        /// </summary>
        public string DriverName { get; set; }

        /// <summary>
        /// Driver's contact telephone String
        /// </summary>
        public string DriverPhone { get; set; }

        /// <summary>
        /// Constructor for clarity on instantiation
        /// </summary>
        public Driver()
        {
        }

        /// <summary>
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            // The key is the raw DriverID with no prefix or case change, so lookups must match it
            // exactly.
            AlternateKey = DriverID;
        }
    }
}
