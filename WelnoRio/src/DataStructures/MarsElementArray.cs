/*
 * MarsElement is one hinge factor: max(0, sign × (intensity − subtractor)). MarsElementArray
 * multiplies its coefficient by the factor of each element, taking the intensity from the Sequence
 * indexed by the element's Wavenumber.
 */
using System;
using System.Collections.Generic;
using WelnoRio.Base;

namespace WelnoRio.DataStructures
{
    [Serializable]
    public class MarsElement
    {
        #region data

        protected int m_nSign = 1;
        protected double m_nSubtractor; // Value to subtract from the intensity

        public double Wavenumber { get; set; }

        #endregion

        public MarsElement()
        {
            // With sign 0, Calculate yields zero for any intensity.
            m_nSign = 0;
        }

        public MarsElement(int nSign, double nSub, double nWn)
        {
            m_nSign = nSign;
            m_nSubtractor = nSub;
            Wavenumber = nWn;
        }

        /// <summary>
        /// For sign 1 and subtractor 0.3, an intensity of 0.5 gives 0.2 and an intensity of 0.1
        /// gives 0.
        /// </summary>
        public double Calculate(double nIntensity)
        {
            var d = m_nSign * (nIntensity - m_nSubtractor);
            return (d < 0) ? 0.0 : d;
        }
    }

    [Serializable]
    public class MarsElementArray
    {
        #region data

        public double m_nCoefficient;
        public List<MarsElement> m_arrayElements = new List<MarsElement>();

        #endregion


        #region functions

        public MarsElementArray() { }

        /// <summary>
        /// An empty element list returns the bare coefficient. A single factor of zero makes the
        /// whole product zero.
        /// </summary>
        public double Calculate(Sequence seq)
        {
            double d = m_nCoefficient;

            foreach (var element in m_arrayElements)
                d *= element.Calculate(seq[element.Wavenumber]);

            return d;
        }

        #endregion
    }
}
