/*
 * Describes a reagent by name, part number and four integer wavenumber bounds. It turns those
 * bounds into the scaling filter for its peak and into two baseline points. The parameterless
 * constructor supplies a default reagent, and the other constructor sets every field.
 */
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using WelnoRio.Analysis.Fitting;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.Linq;

namespace WelnoRio.Analysis
{
    public class Reagent
    {
        // A name for what it is, e.g., MEA-Triazine
        protected string m_strName;

        public string Name 
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        // Product/catalogue number for permanent reference
        protected string m_strPartNumber;

        public string PartNumber
        {
            get { return m_strPartNumber; }
            set { m_strPartNumber = value; }
        }

        /// <summary>
        /// Excluded from XML serialization, and the setter does nothing. A null part number formats
        /// as empty, so the default constructor yields "MEA-triazine Reagent ()".
        /// </summary>
        [XmlIgnore]
        public string DisplayName
        {
            get { return String.Format("{0} ({1})", Name, PartNumber); }
            set { }
        }
        // W-R integers in wavenumbers used to generate the ScalingFilter
        // and compute the baseline
        protected int m_nLeft;
        protected int m_nCenterLeft;
        protected int m_nCenterRight;
        protected int m_nRight;

        /// <summary>
        /// The order is left, center-left, center-right, right. The getter returns a fresh array,
        /// so editing it changes nothing. The setter silently ignores an array whose length is not
        /// 4.
        /// </summary>
        public int[] Properties
        {
            get { return new int[] {m_nLeft, m_nCenterLeft, m_nCenterRight, m_nRight }; }
            set
            {
                if(value.Count() != 4)
                {
                    return;
                }

                m_nLeft = value[0];
                m_nCenterLeft = value[1];
                m_nCenterRight = value[2];
                m_nRight = value[3];
            }
        }

        // Defaults
        public Reagent()
        {
            m_strName = "MEA-triazine Reagent";
            m_nLeft = 1590;
            m_nCenterLeft = 1595;
            m_nCenterRight = 1610;
            m_nRight = 1618;
        }

        public Reagent(string name, string number, int left, int center_left, int center_right, int right)
        {
            m_strName = name;
            m_strPartNumber = number;
            m_nLeft = left;
            m_nCenterLeft = center_left;
            m_nCenterRight = center_right;
            m_nRight = right;
        }

        /// <summary>
        /// Determines the filter used to isolate the reagent peak.
        /// </summary>
        /// <returns></returns>
        public ScalingFilter GetScalingFilter()
        {
            // Only the two center bounds feed the filter.
            return new ScalingFilter(m_nCenterLeft, m_nCenterRight, "MAX");
        }

        /// <summary>
        /// Determines the baseline to subtract.
        /// </summary>
        /// <returns></returns>
        public List<double> GetBaselinePoints()
        {
            // The outer bounds, left then right, converted to doubles.
            return new List<double>()
            {
                m_nLeft, m_nRight,
            };
        }
    }
}
