namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using SQLite;

    /// <summary>
    /// Link a UID with a specific delivery stop
    /// </summary>
    [Table("IDToStopLink")]
    class IDToStopLink : IDBModel
    {
        /// <summary>
        /// Starts empty so the key is never null before IDCode is set.
        /// </summary>
        private string iDCode = string.Empty;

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
        /// Combine Route & StopNo and save it here for the SQL query find
        /// </summary>
        public string IDCode
        {
            get
            {
                return iDCode;
            }

            set
            {
                iDCode = value;
                // Only IDCode feeds the key; Company, Route, ShipDate and StopNumber can change
                // without touching it.
                SetAlternateKey();
            }
        }

        #endregion IDBModel Members

        /// <summary>
        /// Sender Code
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Route
        /// </summary>
        public string Route { get; set; }

        /// <summary>
        /// Ship Date
        /// </summary>
        public DateTime ShipDate { get; set; }

        /// <summary>
        /// Stop Number
        /// </summary>
        public int StopNumber { get; set; }

        public IDToStopLink()
        {
            // Assigned through the setter so the key is set (to empty) at construction.
            IDCode = string.Empty;
            Company = string.Empty;
            Route = string.Empty;
            ShipDate = DateTime.MinValue;
            StopNumber = 0;
        }

        /// <summary>
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            // The key is IDCode verbatim, so whoever sets IDCode decides how it is built and keeps
            // it unique.
            AlternateKey = IDCode;
        }
    }
}
