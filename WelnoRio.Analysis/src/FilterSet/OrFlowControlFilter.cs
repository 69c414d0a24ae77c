using WelnoRio.Base;
using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This filter will act as a placeholder for logical OR condition.
    /// This filter will branch a set of filters based on the condition provided.
    /// </summary>
    [Serializable]
    [XmlType("Or")]
    public class OrFlowControlFilter : FlowControlFilter
    {
        [XmlAttribute]
        public string LeftCondition;
        [XmlAttribute]
        public string RightCondition;

        /// <summary>
        /// These filter sets represent the body of the conditional filter container
        /// as they would be child filters found in the Json or Xml
        /// </summary>
        public SpectralFilterSet True, False;

        public OrFlowControlFilter() : base() { }
        public OrFlowControlFilter(Sequence seq) : base()
        {
            input = seq;
        }

        /// <summary>
        /// This implementation of the logical OR filter.
        /// This implementation will execute filters in if either condition is true. In order to make this useful
        /// for conditional parameter sets, there is a designated True and False execution block as children of this filter.
        /// </summary>
        /// <returns></returns>
        protected override bool Execute()
        {
            if (string.IsNullOrEmpty(LeftCondition) || string.IsNullOrEmpty(RightCondition))
            {
                output = input;
                // If either condition is unset, the input passes through and the stage reports
                // failure.
                return false;
            }

            Conditional Left = new Conditional(LeftCondition);
            Conditional Right = new Conditional(RightCondition);

            // The right condition is evaluated only when the left one fails.
            SpectralFilterSet toRun = (Left.Execute(Parameters) || Right.Execute(Parameters)) ? True : False;

            bool retVal;
            // If "False" wasn't specified in the filter context, just output the current
            // state of whatever the filter had before
            if (toRun == null)
            {
                output = input;
                retVal = true;
            }
            else
            {
                toRun.Parameters = Parameters;
                toRun.input = input.DeepCopy();
                retVal = toRun.Process(null);
                output = toRun.output;
                // Cancel from inside the branch is not passed upward here.
                Parameters = toRun.Parameters;
            }
            return retVal;
        }

        public override string ToString()
        {
            return "Or";
        }

        public override string ToPrintableString()
        {
            return ToString() + ": " + LeftCondition + " OR " + RightCondition;
        }
    }
}
