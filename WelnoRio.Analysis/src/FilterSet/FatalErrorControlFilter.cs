using WelnoRio.DataStructures;
using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{

	/// <summary>
	/// This filter breaks processing and stores the fatal error in the parameter set for future analysis.
	/// </summary>
	[Serializable]
	public class FatalErrorControlFilter : FlowControlFilter
	{
        [XmlAttribute]
		public string Message { get; set; }

        public FatalErrorControlFilter() : base() { }

		protected override bool Execute()
		{
			// Cancel stops the rest of the chain. The false return marks this stage as failed,
			// while the message is kept for later inspection.
			Cancel = true;
			output = input;
			// A null Message is still added under this key.
			Parameters.Add(new Parameter("FatalErrorMessage", Message));
			return false;
		}
	}
}
