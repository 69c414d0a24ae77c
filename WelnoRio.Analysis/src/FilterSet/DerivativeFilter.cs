/*
 * Sets up a SavitskyGolayFilter for derivatives, by default first order with a cubic polynomial
 * over a five-point window.
 */
using System;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class DerivativeFilter : SavitskyGolayFilter
    {
        public DerivativeFilter() 
        {
            Order = 1;
            Window = 5;
            Polynomial = 3;
        }

        /// <summary>
        /// Keeps the cubic, five-point defaults, so only the derivative order changes.
        /// </summary>
        public DerivativeFilter(int nOrder) : base(nOrder, 3, 5)
        {
        }

        public DerivativeFilter(int nDerivativeOrder, int nPolynomialOrder, int nWindowSize) : 
            base(nDerivativeOrder, nPolynomialOrder, nWindowSize)
        {
        }
    }
}
