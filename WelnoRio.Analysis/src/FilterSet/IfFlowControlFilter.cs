using WelnoRio.Base;
using WelnoRio.DataStructures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This filter will act as a placeholder for conditional logic.
    /// This filter will branch a set of filters based on the condition provided.
    /// </summary>
    [Serializable]
    [XmlType("If")]
    public class IfFlowControlFilter : FlowControlFilter
    {
        /// <summary>
        /// Two bracketed parameter names around an operator. For example, "[a] &lt; [b]" compares
        /// the values of a and b.
        /// </summary>
        [XmlAttribute]
        public string Condition;

        /// <summary>
        /// These filter sets represent the body of the conditional filter container
        /// as they would be child filters found in the Json or Xml
        /// </summary>
        public SpectralFilterSet True, False;

        public IfFlowControlFilter() : base() { }
        public IfFlowControlFilter(Sequence seq) : base()
        {
            input = seq;
        }

        /// <summary>
        /// This implementation parallels that of the old OndaSetParser. This was promoted into the
        /// more general filter framework to support arbitrary values set by calculation and other
        /// filters
        /// </summary>
        /// <returns></returns>
        protected override bool Execute()
        {
            bool retVal = false;
            //if the condition is not even set in the json or xml, then default to pass through
            if (string.IsNullOrEmpty(Condition))
            {
                output = input;
                // An unset condition passes the input through but reports failure.
                return retVal;
            }

			Conditional cond = new Conditional(Condition);

            // Any failure to parse or to read an operand selects the False branch.
            SpectralFilterSet toRun = cond.Execute(this.Parameters) ? True : False;

            // If "False" wasn't specified in the filter context, just output the current
            // state of whatever the filter had before
            if (toRun == null)
            {
                // A missing branch counts as success, with the data unchanged.
                output = input;
                retVal = true;
            }
            else
            {
                // The branch shares this parameter set, so values it adds are visible after the
                // branch.
                toRun.Parameters = Parameters;
                // The branch works on a copy, so its changes reach the chain only through output.
                toRun.input = input.DeepCopy();
                retVal = toRun.Process(null);
                output = toRun.output;
                Parameters = toRun.Parameters;
                // Unlike And and Or, a cancel from inside the branch, such as a fatal error, is
                // passed upward.
                Cancel = toRun.Cancel;
            }

            return retVal;
        }

        public override string ToPrintableString()
        {
            return "If: " + Condition;
        }

 	}

	/// <summary>
	/// This class implements a LESS THAN comparison on the conditionals
	/// </summary>
	internal class Conditional
	{
		private string Parseable;

        /// <summary>
        /// This constructor requires parameter parseable and sets the conditonal
        /// to that expression.
        /// </summary>
        /// <param name="parse"></param>
		public Conditional(string parse)
		{
			Parseable = parse;
		}

        /// <summary>
        /// This implementation of the generic conditional parser does not support logical operators like AND or OR.
        /// Such logic maybe supported in derivative classes.
        /// </summary>
        /// <param name="Left"></param>
        /// <param name="Op"></param>
        /// <param name="Right"></param>
        /// <returns></returns>
		public virtual bool Parse(out string Left, out string Op, out string Right)
		{
			Left = Op = Right = string.Empty;
			//basic sanity checks
			if (string.IsNullOrEmpty(Parseable))
				return false;

			//grab any square brackets in the order that they show up
			Regex expr = new Regex(@"\[([^]]*)\]", RegexOptions.IgnoreCase);
			MatchCollection captures = expr.Matches(Parseable);
			// Exactly two bracketed names are required. A third, or nested brackets, makes the
			// parse fail.
			if (captures.Count != 2)
				return false;

			Left = captures[0].Value.Trim(new char[] { '[', ']' });
			Right = captures[1].Value.Trim(new char[] { '[', ']' });

			//clean the conditional string out -- the squares no longer should exist in the expression
			List<string> miniTokens = Parseable.Trim(' ').Split(new char[] { ']', '[' }).ToList<string>();
			miniTokens.RemoveAll(s => string.IsNullOrWhiteSpace(s));
			
			//there should be three mini tokens left
			if (miniTokens.Count != 3)
				return false;

			Op = miniTokens[1].Trim(' ', ' ');
			return true;
		}

        /// <summary>
        /// This method will parse the conditional and check to see if the condition is true with domain
        /// specific or general parameters
        /// </summary>
        /// <param name="Parameters"></param>
        /// <returns></returns>
		public virtual bool Execute(ParameterSet Parameters)
		{
			//sanitize the input from (potentially long) conditionals
			if (!Parse(out string Left, out string Op, out string Right))
				return false;

			//The assumption at this point is that the left and right operands are floating parameters in a parameter set
			string LeftOperand = Parameters[Left];
			string RightOperand = Parameters[Right];

			//sanity check on the operands
			if (string.IsNullOrEmpty(LeftOperand) || string.IsNullOrEmpty(RightOperand))
				return false;

			//let's check to make it's actually a string with the expected format
			if (!double.TryParse(LeftOperand, out double left_val))
				return false;
			if (!double.TryParse(RightOperand, out double right_val))
				return false;

			bool result = false;
			switch (Op)
			{
				case "LT":
				case "<":
					result = left_val < right_val;
					break;
				case "<=":
				case "LTE":
					result = left_val <= right_val;
					break;
				case "GT":
				case ">":
					result = left_val > right_val;
					break;
				case ">=":
				case "GTE":
					result = left_val >= right_val;
					break;
				case "EQ":
				case "=":
					// Exact floating-point equality.
					result = left_val == right_val;
					break;
				// Unknown operators evaluate to false, which selects False.
				default:
					result = false;
					break;
			}
			return result;
		}
	}
}
