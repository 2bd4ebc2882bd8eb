/*
 * Event arguments that gather one DiagnosticData entry per screen: handlers append with
 * AddDiagnosticData, and the raiser checks IsDataAvailable and reads the entries back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeliveryPlus.Core.Abstractions
{
	public class DiagnosticDataListEventArgs : EventArgs
	{
		readonly List<DiagnosticData> _diagnosticDataList = new List<DiagnosticData>();

		public bool IsDataAvailable
		{
			get
			{
				return _diagnosticDataList.Count > 0;
			}
		}

		public void AddDiagnosticData(DiagnosticData ScreenDiagnosticData)
		{
			_diagnosticDataList.Add(ScreenDiagnosticData);
		}

		public IEnumerable<DiagnosticData> GetAllDiagnosticData()
		{
			// ToArray copies the list, so adding entries later neither changes nor breaks
			// enumeration of a result already returned.
			return _diagnosticDataList.ToArray(); // create copy and return enumerator as snapshot
		}
	}
}
