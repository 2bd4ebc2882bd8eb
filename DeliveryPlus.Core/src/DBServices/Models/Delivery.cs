namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using System.Threading.Tasks;
    using Enums;
    using SQLite;

    /// <summary>
    /// Details of a delivery's status via a ICI document
    /// </summary>
    [Table("Delivery")]
    public class Delivery : IDBModel, IComparable
    {
        /// <summary>
        /// Key parts start empty, not null, so the setters can build a key before every part is
        /// assigned.
        /// </summary>
        private string route = string.Empty;
        private string company = string.Empty;
        private DateTime shipDate = DateTime.MinValue;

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
        /// Sender code of the delivery
        /// </summary>
        public string Company
        {
            get
            {
                return company;
            }

            set
            {
                company = value;
                // Each key part's setter rebuilds the whole key, so AlternateKey always matches
                // Company, ShipDate and Route.
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Actual usually numeric route code of the delivery
        /// </summary>
        public string Route
        {
            get
            {
                return route;
            }
            set
            {
                route = value;
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Ship date of the delivery
        /// </summary>
        public DateTime ShipDate
        {
            get
            {
                return shipDate;
            }
            set
            {
                shipDate = value;
                SetAlternateKey();
            }
        }

        #endregion IDBModel Members

        /// <summary>
        /// Number of locations on the delivery
        /// </summary>
        public int NumStops { get; set; }

        /// <summary>
        /// Receiver's code of the delivery
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Truck number of the delivery's tractor according to the transportation system
        /// </summary>
        public string Truck { get; set; }

        /// <summary>
        /// Name of the delivery's driver
        /// </summary>
        public string Driver { get; set; }

        /// <summary>
        /// Whether or not all the stop and document detail information has been properly loaded
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Whether or not the delivery has been taken off the truck at delivery completion
        /// </summary>
        public bool IsSent { get; set; }

        /// <summary>
        /// Whether or not the delivery is in the download by delivery log
        /// </summary>
        public bool IsDownloading { get; set; }

        /// <summary>
        /// Date & time stamp recording when the delivery was taken off the vehicle
        /// </summary>
        public DateTime SentDate { get; set; }

        /// <summary>
        /// Status of the delivery's delivery process
        /// </summary>
        public DeliveryStatus DeliveryStatus { get; set; }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        public void SetAlternateKey()
        {
            AlternateKey = ToAlternateKey(Company, ShipDate, Route);
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        /// <param name="company">Company</param>
        /// <param name="shipDate">Date</param>
        /// <param name="route">Route</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(string company, DateTime shipDate, string route)
        {
            // Order is company, ship date, route, joined by "|"; the stop, document, detail and
            // label keys all start with these same parts, so changing this format breaks lookups
            // across those tables.
            return string.Concat(company, "|", Converters.DateToKeyValue(shipDate), "|", route);
        }

        public Delivery()
        {
            // Setting through the properties also fills AlternateKey, so a new Delivery has a key
            // without any further call.
            Company = string.Empty;
            Route = string.Empty;
            ShipDate = DateTime.MinValue;
            Location = string.Empty;
            Truck = string.Empty;
            Driver = string.Empty;
            IsSent = false;
            SentDate = DateTime.MinValue;
        }

        public async Task SetDeliveryStatus()
        {
            // Placeholder is the default; each branch below overwrites it.
            DeliveryStatus = DeliveryStatus.Placeholder;

            // Sent outranks everything else; a SentDate with IsSent false means sending began but
            // did not finish.
            if (IsSent)
            {
                DeliveryStatus = DeliveryStatus.Sent;
            }
            else if (SentDate != DateTime.MinValue)
            {
                DeliveryStatus = DeliveryStatus.PartialSent;
            }
            else if (IsLoaded)
            {
                bool stopStarted = false;
                bool allCompleted = true;
                bool stopSent = false;

                // Stops are read from the database, so this needs the key fields to match the
                // stored stop rows.
                foreach (Stop s in await DeliveryPlusDB.GetStopsForDelivery(Company, ShipDate, Route))
                {
                    if (s.DeliveryStartTime != DateTime.MinValue)
                        stopStarted = true;

                    // With no stops, allCompleted stays true and stopStarted false, so the result
                    // is Downloaded.
                    if (s.DeliveryEndTime == DateTime.MinValue)
                        allCompleted = false;

                    if (s.IsSent)
                        stopSent = true;
                }

                // Order: no stop started gives Downloaded; otherwise any stop sent gives PartialSent,
                // all ended gives DeliveryComplete, else InProcess.
                DeliveryStatus = stopStarted ? stopSent ? DeliveryStatus.PartialSent : allCompleted ? DeliveryStatus.DeliveryComplete : DeliveryStatus.InProcess : DeliveryStatus.Downloaded;
            }
            else
            {
                DeliveryStatus = DeliveryStatus.Placeholder;
            }
        }

        public int CompareTo(object obj)
        {
            // Deliveries are ordered by their alternate keys.
            return AlternateKey.CompareTo((obj as Delivery)?.AlternateKey);
        }
    }
}
