using WelnoRio.DataStructures;
using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This calculation filter stores the input sequence in the parameter set for later inspection
    /// </summary>
    [Serializable]
    public class StoreSequenceCalculationFilter : CalculationFilter
    {
        [XmlAttribute]
        public new string Name;

        protected override bool Execute()
        {
            if (string.IsNullOrEmpty(Name))
                return false;

            // Stores the sequence as XML so that RestoreSequenceCalculationFilter can reload it by
            // the same Name.
            Parameters.Add(new Parameter(Name, input.ToXml()));
            return true;
        }
    }
}
