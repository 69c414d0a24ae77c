using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.Calibration
{
	/// <summary>
	/// Stores an intensity compensation array for each UPID (quantalyte) the spectrometer supports
	/// </summary>
	[Serializable]
	public class SpectrometerIntensityReferenceSet
	{
		/// <summary>
		/// Identifies the spectrometer; Get matches it by exact string comparison.
		/// </summary>
		[XmlAttribute]
		public String SerialNumber { get; set; }

		/// <summary>
		/// Each entry holds the compensation for one UPID on this spectrometer.
		/// </summary>
		[XmlElement("Entry")]
		public List<IntensityCompensationArray> Items { get; set; } = new List<IntensityCompensationArray>();

		public SpectrometerIntensityReferenceSet()
		{
		}

		public SpectrometerIntensityReferenceSet(String serialNumber)
		{
			SerialNumber = serialNumber;
		}
	}
}
