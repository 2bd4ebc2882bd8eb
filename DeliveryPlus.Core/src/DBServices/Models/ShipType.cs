namespace DeliveryPlus.Core.DBServices.Models
{
    using SQLite;
    using DeliveryPlus.Core;

    /// <summary>
    /// Description for the ShipType code
    /// </summary>
    [Table("ShipType")]
    public class ShipType : IDBModel
    {
        /// <summary>
        /// Starts at 0, so the key is "0" until InternalPosition is set.
        /// </summary>
        private int internalPosition = 0;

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
        /// Actual position on each lot
        /// </summary>
        public int InternalPosition 
        {
            get
            {
                return internalPosition;
            }
            set
            {
                internalPosition = value;
                // The key follows InternalPosition, not DisplayPosition, so reordering the screen
                // list leaves keys unchanged.
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Position on the screen list
        /// </summary>
        public int DisplayPosition { get; set; }
        
        /// <summary>
        /// Description of the category
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Four letter abbr
        /// </summary>
        public string ShortDescription { get; set; }

        public ShipType()
        {
        }

        /// <summary>
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            // Only the internal position makes up the key.
            AlternateKey = ToAlternateKey(InternalPosition);
        }

        /// <summary>
        /// Pack internal position into the Alternate key value
        /// </summary>
        /// <param name="internalPos">Internal (ordered by cooler settings) type position</param>
        /// <returns>String key portion</returns>
        public static string ToAlternateKey(int internalPos)
        {
            // Plain decimal text with no padding, so as strings "10" sorts before "2".
            return string.Concat(internalPos);
        }
    }
}
