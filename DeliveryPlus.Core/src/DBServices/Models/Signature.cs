/*
 * Describes the SQLite row for a captured signature, keyed by an auto-increment ID and an indexed
 * text key derived from its GUID.
 */
using DeliveryPlus.Core.DBServices.Models;
using SQLite;
using System;

namespace DeliveryPlus.Core.DBServices.Models
{
	[Table("Signature")]
	public class Signature : IDBModel
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
        [Indexed]
		public string AlternateKey { get; set; }

        private Guid _signatureGuid = Guid.Empty;
        /// <summary>
        /// Assigning SignatureID at once rewrites AlternateKey, so the two stay in step whenever
        /// the GUID is set through this property.
        /// </summary>
        public Guid SignatureID { get { return _signatureGuid; } set { _signatureGuid = value; SetAlternateKey(); } }

        public string Company { get; set; }
        public string Route { get; set; }
        public DateTime ShipDate { get; set; }
        public int StopNumber { get; set; }
        
        public string SignatureData { get; set; }
        public string Name { get; set; }

        public DateTime StampDTTM { get; set; }

		public void SetAlternateKey()
		{
			this.AlternateKey = ToAlternateKey(this.SignatureID);
		}

		public static string ToAlternateKey(Guid SignatureID)
		{
			// An empty GUID gives an empty key rather than a string of zeros.
			if (SignatureID != Guid.Empty)
			{
				return SignatureID.ToString();
			}
			return string.Empty;
		}
    }
}
