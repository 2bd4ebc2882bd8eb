namespace DeliveryPlus.Core.DBServices.Models
{
    using SQLite;

    /// <summary>
    /// Capture a Customer ID (bar code) for use as a send-to-report of POD images an credit photos
    /// </summary>
    [Table("CustomerSignatureID")]
    public class CustomerSignatureID : IDBModel
    {
        /// <summary>
        /// Both parts start empty so the key is "|" on a fresh instance rather than being built
        /// from nulls.
        /// </summary>
        private string _customer = string.Empty;
        private string _name = string.Empty;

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
            // Called from both setters, so the key is partial until Customer and Name have both
            // been assigned.
            AlternateKey = ToAlternateKey(Customer, Name);
        }

        #endregion IDBModel Members

        /// <summary>
        /// Customer ID
        /// </summary>
        public string Customer
        {
            get
            {
                return _customer;
            }

            set
            {
                _customer = value;
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Recipient's name who will be sent a POD image
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        /// <param name="Customer">Customer ID</param>
        /// <param name="Name">Recipient's Name</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(string Customer, string Name)
        {
            // Example: Customer "C1" and Name "Ann" give "C1|Ann". A "|" inside either part can
            // make two different pairs give the same key.
            return string.Concat(Customer, "|", Name);
        }
    }
}
