/*
 * Holds a flat list of analyte customization settings and looks one up by its UPID and Name pair.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;



namespace WelnoRio.Analysis.Analytes
{
	[Serializable]
	public class AnalyteCustomizationParameters
	{
		public List<AnalyteCustomizationParameterBase> Parameters = new List<AnalyteCustomizationParameterBase>();

		private AnalyteCustomizationParameters()
		{

		}

		public void Add(AnalyteCustomizationParameterBase customization)
		{
			Parameters.Add(customization);
		}

		public IAnalyteCustomizationParameter Find(string UPID, string Name)
		{
			// Returns the first entry whose UPID and Name both equal the arguments, or null if
			// none does, so a later duplicate pair is never returned.
			return Parameters.Find(delegate (AnalyteCustomizationParameterBase ac) { return (ac.UPID == UPID && ac.Name == Name); });
		}
	}



}
