using WelnoRio.Base;
using WelnoRio.DataStructures;
using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This calculation filter attempts to restore a sequence from the parameter set
    /// as the output sequence of this stage.
    /// This ignores the overriden output in the other calc filters
    /// </summary>
    [Serializable]
    public class RestoreSequenceCalculationFilter : CalculationFilter
    {
        [XmlAttribute]
        public new string Name;

        protected override bool Execute()
        {
            // A missing key or null parameters fails the stage, and output is left unset.
            string seqString = Parameters?[Name];

            if (string.IsNullOrEmpty(seqString))
                return false;

            // The restored sequence replaces the chain's data from this stage on.
            output = Sequence.FromXml(seqString);
            return true;
        }
    }
}
