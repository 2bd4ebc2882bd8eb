namespace DeliveryPlus.Core.DBServices.Models
{
    using SQLite;

    /// <summary>
    /// Store a global control parameter value accessed as an AppSettingsProperty
    /// </summary>
    [Table("Control")]
    public class Control : IDBModel
    {
        /// <summary>
        /// Starts empty rather than null so the key built from it is never null before ControlID is
        /// first set.
        /// </summary>
        private string controlID = string.Empty;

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
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            AlternateKey = ControlID;
        }

        #endregion IDBModel Members

        /// <summary>
        /// Unique ControlID - for config control change messages
        /// </summary>
        public string ControlID
        {
            get
            {
                return controlID;
            }

            set
            {
                controlID = value;
                // The key is rebuilt on every set, so AlternateKey always follows ControlID;
                // changing ControlID after insert changes the key the row is found by.
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Int value of control
        /// </summary>
        public int iValue { get; set; }

        /// <summary>
        /// String value of control
        /// </summary>
        public string sValue { get; set; }

        /// <summary>
        /// Boolean value of control
        /// </summary>
        public bool bValue { get; set; }

        /// <summary>
        /// Float value of control
        /// </summary>
        public double fValue { get; set; }
    }
}
