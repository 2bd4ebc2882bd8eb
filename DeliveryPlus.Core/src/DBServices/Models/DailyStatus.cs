namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using DeliveryPlus.Core;
    using SQLite;

    /// <summary>
    /// The state of the delivery driver's tractor
    /// </summary>
    public class DailyStatus : IDBModel
    {
        /// <summary>
        /// Date of the daily status
        /// </summary>
        private DateTime date = DateTime.MinValue;

        #region IDBModel Members

        /// <summary>
        /// The unique (locally) primary DB key for the database entry. This is a sequentialy set by the database entry insertion.
        /// </summary>
        [PrimaryKey, AutoIncrement]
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
            // The key depends only on the date, so there is one record per date key; a second
            // record for the same day gets a duplicate key.
            AlternateKey = ToAlternateKey(Date);
        }

        #endregion IDBModel Members

        /// <summary>
        /// Date
        /// </summary>
        public DateTime Date
        {
            get
            {
                return date;
            }

            set
            {
                date = value;
                // Assigning Date is the only thing that refreshes the key; the table has no other
                // key field.
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Status of Trailer Tires
        /// </summary>
        public bool IsTrailerTiresOK { get; set; }

        /// <summary>
        /// Status of Tractor Tires
        /// </summary>
        public bool IsTractorTiresOK { get; set; }

        /// <summary>
        /// Status of Trailer Lights
        /// </summary>
        public bool IsTrailerLightsOK { get; set; }

        /// <summary>
        /// Status of refigeration unit
        /// </summary>
        public bool IsRefrigerationOK { get; set; }

        /// <summary>
        /// Status of air system
        /// </summary>
        public bool IsAirSystemOK { get; set; }

        /// <summary>
        /// Status of the glass and body
        /// </summary>
        public bool IsGlassBodyOK { get; set; }

        /// <summary>
        /// Status of the mechanical system
        /// </summary>
        public bool IsMechanicalOK { get; set; }

        /// <summary>
        /// Comments on the trailer tires
        /// </summary>
        public string TrailerTiresComment { get; set; }

        /// <summary>
        /// Comments on the tractor tires
        /// </summary>
        public string TractorTiresComment { get; set; }

        /// <summary>
        /// Comments on the trailer lights
        /// </summary>
        public string TrailerLightsComment { get; set; }

        /// <summary>
        /// Comments on the refrigeration unit
        /// </summary>
        public string RefrigerationComment { get; set; }

        /// <summary>
        /// Comments on the air system
        /// </summary>
        public string AirSystemComment { get; set; }

        /// <summary>
        /// Comments on the glass and body
        /// </summary>
        public string GlassBodyComment { get; set; }

        /// <summary>
        /// Comments on the mechanical system and wheels
        /// </summary>
        public string MechanicalComment { get; set; }

        /// <summary>
        /// Comments about Other
        /// </summary>
        public string OtherComment { get; set; }

        /// <summary>
        /// Whether or not the vehicle is fueled
        /// </summary>
        public bool IsVehicleFueled { get; set; }

        /// <summary>
        /// Signed Daily Report
        /// </summary>
        public bool IsReportSigned { get; set; }

        /// <summary>
        /// Whether or not paperwork was turned in
        /// </summary>
        public bool IsPaperworkTurnedIn { get; set; }

        /// <summary>
        /// Amount of cash collected on the trip
        /// </summary>
        public double CashCollected { get; set; }

        /// <summary>
        /// Number of checks collected on the trip
        /// </summary>
        public int ChecksCollected { get; set; }

        /// <summary>
        /// Amount of the checks collected
        /// </summary>
        public double CheckAmtCollected { get; set; }

        /// <summary>
        /// Base64 representation of the signature drawn in the driver's app
        /// </summary>
        public string SignatureData { get; set; }

        /// <summary>
        /// Timestamp recording the time the signature was submitted
        /// </summary>
        public DateTime SignatureTime { get; set; }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        /// <param name="date">Date</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(DateTime date)
        {
            // The key format is whatever Converters.DateToKeyValue produces, so lookups must build
            // keys through this method and not by formatting the date another way.
            return Converters.DateToKeyValue(date);
        }
    }
}
