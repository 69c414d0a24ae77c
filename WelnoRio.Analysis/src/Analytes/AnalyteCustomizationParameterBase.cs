using System.Xml.Serialization;

using WelnoRio.Base;

namespace WelnoRio.Analysis.Analytes
{
	/// <summary>
	/// UPID and Name together identify a setting; Find matches on both. The settings below are
	/// listed so that XmlSerializer writes and reads them in a list of this class.
	/// </summary>
	[XmlInclude(typeof(DensityCustomization))]
	[XmlInclude(typeof(UnitCustomization))]
	[XmlInclude(typeof(SpectralBackgroundCustomization))]
	public class AnalyteCustomizationParameterBase : IAnalyteCustomizationParameter
	{
		[XmlAttribute]
		public string UPID { get; set; }

		[XmlAttribute]
		public string Name { get; set; }
	}


	public class DensityCustomization : AnalyteCustomizationParameterBase
	{
		public DensityCustomization() : base()
		{

		}

		/// <summary>
		/// Stored as an XML attribute; defaults to 0 when absent.
		/// </summary>
		[XmlAttribute]
		public double Density { get; set; }


	}
	public class UnitCustomization : AnalyteCustomizationParameterBase
	{
		public UnitCustomization() : base()
		{

		}

		[XmlAttribute]
		public string Units { get; set; }
	}

	public class SpectralBackgroundCustomization : AnalyteCustomizationParameterBase
	{
		public SpectralBackgroundCustomization() : base()
		{

		}

		/// <summary>
		/// Serialized as a child element, unlike the attribute-based settings.
		/// </summary>
		public WelnoRio.Base.CompressedSpectrum Spectrum { get; set; }

	}



}
