using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This filter will act as a placeholder for conditional logic.
    /// This filter will branch a set of filters based on the condition provided.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(IfFlowControlFilter))]
    [XmlInclude(typeof(OrFlowControlFilter))]
    [XmlInclude(typeof(AndFlowControlFilter))]
    [XmlInclude(typeof(FatalErrorControlFilter))]
	public abstract class FlowControlFilter : SpectralFilter
	{
        /// <summary>
        /// Flow control filters never show Display in the XML.
        /// </summary>
        [XmlIgnore]
        public override bool Display { get; set; }
	}
}
