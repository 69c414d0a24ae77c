namespace WelnoRio.Analysis
{ 
  /// <summary>
  /// Base for the transforms in WaveletAnalysis. Both hooks do nothing here, so a plain Wavelet
  /// leaves data unchanged. Derived wavelets override filt, and override condition only when they
  /// precondition the ends.
  /// </summary>
  public class Wavelet
    {
        
        /// <summary>
        /// Wavelet filter
        /// Wavelet filtering method: not necessarilly an apporximation to a true wavelet: example Daub4.
        /// The choice of wavelet approximations is determined by each derived version of Wavelet,
        /// which sets the specific filtering coefficients.
        /// </summary>
        /// <param name="a">input <c>a[0..n-1]</c> values</param>
        /// <param name="n">number of wavelet approximations</param>
        /// <param name="isign">sign determining direction of filtering process</param>
        public virtual void filt(ref double[] a, int n, int isign)
        {
        }


        /// <summary>
        /// Preconditioning of the boundary values, applied before the forward
        /// and after the inverse transform. Does nothing unless a derived wavelet overrides it.
        /// </summary>
        /// <param name="a">input <c>a[0..n-1]</c> values</param>
        /// <param name="n">number of values</param>
        /// <param name="isign">sign determining direction of the conditioning</param>
        public virtual void condition(ref double[] a, int n, int isign)
        {
        }
    }

}
