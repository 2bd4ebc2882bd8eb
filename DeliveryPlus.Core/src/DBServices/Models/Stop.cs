/*
 * Describes the SQLite row for one delivery stop: its address, piece counts, invoice totals,
 * status times and collected payments. Company, route, ship date and stop number form an indexed
 * alternate key that each of their setters rebuilds. The key extends the parent delivery's key
 * with the stop number. Signing, payment and sent fields raise PropertyChanged only when their
 * value changes, and a change to any payment amount also announces TtlPayment so bound totals
 * refresh. Properties marked Ignore are computed for display and are not stored as columns.
 */
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using SQLite;
using System;
using System.ComponentModel;
using System.Linq;

namespace DeliveryPlus.Core.DBServices.Models
{
    [Table("Stop")]
    public class Stop : IDBModel, INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Indexed]
        public string AlternateKey { get; set; }

        /// <summary>
        /// Each key part's setter calls SetAlternateKey, so the key matches the latest values
        /// whatever order they are assigned in. Until all four parts are set, the key holds the
        /// defaults of the parts not yet assigned.
        /// </summary>
        private string company = string.Empty;
        public string Company { get { return company; } set { company = value; SetAlternateKey(); } }
        private string route = string.Empty;
        public string Route { get { return route; } set { route = value; SetAlternateKey(); } }
        private DateTime shipDate = DateTime.MinValue;
        public DateTime ShipDate { get { return shipDate; } set { shipDate = value; SetAlternateKey(); } }
        private int stopNumber;
        public int StopNumber { get { return stopNumber; } set { stopNumber = value; SetAlternateKey(); } }
        /// <summary>
        /// Backing array for the four area piece counts: Area1Pieces to Area4Pieces read and write
        /// slots 0 to 3, and AreaPieces exposes this same array instance.
        /// </summary>
        private int[] areaPieces = new int[4];
        public int Area1Pieces { get { return areaPieces[0]; } set { areaPieces[0] = value; } }
        public int Area2Pieces { get { return areaPieces[1]; } set { areaPieces[1] = value; } }
        public int Area3Pieces { get { return areaPieces[2]; } set { areaPieces[2] = value; } }
        public int Area4Pieces { get { return areaPieces[3]; } set { areaPieces[3] = value; } }

        public string Customer { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string Terms { get; set; }
        public string Instructions { get; set; }
        public string PhoneInfo { get; set; }
        public int TotalPieces { get; set; }
        public int CODInvoiceCount { get; set; }
        public int PickupCount { get; set; }
        public double InvoiceTotal { get; set; }

        public StopStatus CurrentStopStatus { get; set; }
        public DateTime DeliveryStartTime { get; set; }
        public DateTime DeliveryEndTime { get; set; }

        private bool isSigned;
        /// <summary>
        /// The setter compares before storing, so listeners get an event only on a real change.
        /// </summary>
        public bool IsSigned { get { return isSigned; } set { if (this.isSigned != value) { isSigned = value; this.OnPropertyChanged("IsSigned"); } } }
        private bool isPaymentPosted;
        public bool IsPaymentPosted { get { return isPaymentPosted; } set { if (isPaymentPosted != value) { isPaymentPosted = value; OnPropertyChanged("IsPaymentPosted"); } } }

        public Guid SignatureID { get; set; }

        private double payCashAmt;
        /// <summary>
        /// The payment setters compare before storing; OnPropertyChanged then also raises
        /// TtlPayment for these three names.
        /// </summary>
        public double PayCashAmt { get { return payCashAmt; } set { if (payCashAmt != value) { payCashAmt = value; OnPropertyChanged("PayCashAmt"); } } }
        private double payCheck1Amt;
        public double PayCheck1Amt { get { return payCheck1Amt; } set { if (payCheck1Amt != value) { payCheck1Amt = value; OnPropertyChanged("PayCheck1Amt"); } } }
        private double payCheck2Amt;
        public double PayCheck2Amt { get { return payCheck2Amt; } set { if (payCheck2Amt != value) { payCheck2Amt = value; OnPropertyChanged("PayCheck2Amt"); } } }
        private string check1ID = string.Empty;
        public string Check1ID { get { return check1ID; } set { if (check1ID != value) { check1ID = value; OnPropertyChanged("Check1ID"); } } }
        private string check2ID = string.Empty;
        public string Check2ID { get { return check2ID; } set { if (check2ID != value) { check2ID = value; OnPropertyChanged("Check2ID"); } } }
        
        public string PayInvoiceList { get; set; }

        private bool _isSent = false;
        public bool IsSent { get { return _isSent; } set { if (_isSent != value) { _isSent = value; OnPropertyChanged("IsSent"); } } }

        private DateTime _sentDTTM = DateTime.MinValue;
        public DateTime SentDTTM { get { return _sentDTTM; } set { if (_sentDTTM != value) { _sentDTTM = value; OnPropertyChanged("SentDTTM"); } } }

        #region *** Ignored Properties ***
        // ------------------------------------------------------------------------
        // Ignored Properties
        // ------------------------------------------------------------------------
        [Ignore]
        public string FormattedAddress
        {
            get
            {
                // Builds up to three lines: Address1, then Address2 if it is not blank or
                // whitespace, then "City State, Zip". For example, "A1", an empty Address2, "C",
                // "S" and "Z" give "A1", a newline, then "C S, Z".
                string strRetVal = string.Format("{0} {1}, {2}", this.City, this.State, this.Zip);
                if (!string.IsNullOrWhiteSpace(this.Address2))
                    strRetVal = string.Join(Environment.NewLine, new string[] { this.Address2, strRetVal });
                return string.Join(Environment.NewLine, new string[] { this.Address1, strRetVal });
            }
        }
        [Ignore]
        public string DeliveryStatusStr
        {
            get
            {
                switch (this.CurrentStopStatus)
                {
                    case StopStatus.Undelivered: return "U";
                    case StopStatus.DeliveryStarted: return "I";
                    case StopStatus.DeliveryCompleted: return "X";
                    default: return "X";
                }
            }
        }
        /// <summary>
        /// Not a column. The constructor sets it to the same array behind Area1Pieces to
        /// Area4Pieces, so writes through either are shared.
        /// </summary>
        [Ignore]
        public int[] AreaPieces { get; private set; }

        [Ignore]
        public double TtlPayment { get { return this.PayCashAmt + payCheck1Amt + payCheck2Amt; } }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            // The recursive call for TtlPayment stops after one level because that name is not one
            // of the three payment names.
            if (propertyName == "PayCashAmt" || propertyName == "PayCheck1Amt" || propertyName == "PayCheck2Amt")
                this.OnPropertyChanged("TtlPayment");
        }

        public Stop()
        {
            // The IsSigned and IsPaymentPosted assignments below raise no events, because both
            // values are already false and the setters skip unchanged values.
            this.AreaPieces = this.areaPieces;
            this.IsSigned = false;
            this.IsPaymentPosted = false;
            this.DeliveryStartTime = DateTime.MinValue;
            this.DeliveryEndTime = DateTime.MinValue;
            this.CurrentStopStatus = StopStatus.Undelivered;
        }

        public void SetAlternateKey()
        {
            this.AlternateKey = ToAlternateKey(this.Company, this.ShipDate, this.Route, this.StopNumber);
        }

        public static string ToAlternateKey(
            string company, DateTime shipDate, string route, int stopNumber)
        {
            // Appends "|" and the stop number to the delivery key built from company, ship date
            // and route; stop 7 gives that key followed by "|7".
            return Delivery.ToAlternateKey(company, shipDate, route) + "|" + stopNumber.ToString();
        }
    }
}
