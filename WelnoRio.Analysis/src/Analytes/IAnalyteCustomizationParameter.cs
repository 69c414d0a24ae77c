/*
 * Declares the UPID and Name pair that identifies an analyte customization setting; both are
 * written as XML attributes.
 */
using System.Xml.Serialization;


namespace WelnoRio.Analysis.Analytes
{
	public interface IAnalyteCustomizationParameter
	{
		[XmlAttribute]
		string UPID { get; set; }

		[XmlAttribute]
		string Name { get; set; }
	}

}
