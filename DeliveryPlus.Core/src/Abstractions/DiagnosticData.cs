using System.Collections.Generic;

namespace DeliveryPlus.Core.Abstractions
{
	public class DiagnosticData
	{
		// What screen was being viewed when diagnostic data was collected
		public string ScreenName { get; set; }

		// Text of diagnostic data
		public List<string> DiagnosticText { get; private set; }

		/// <summary>
		/// The list is created here and its setter is private, so DiagnosticText is never null and
		/// callers add lines to it rather than replacing it.
		/// </summary>
		public DiagnosticData()
		{
			DiagnosticText = new List<string>();
		}
	}
}
