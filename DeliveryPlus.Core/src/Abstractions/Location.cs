/*
 * Holds one position fix as plain settable values plus its timestamp; no ranges or units are
 * enforced here.
 */
using System;


namespace DeliveryPlus.Core.Abstractions
{
	public class Location
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public double HorizontalAccuracy { get; set; }
		public double Speed { get; set; }
		public double Direction { get; set; }
		public DateTime Timestamp { get; set; }
	}
}
