namespace WelnoRio.Analysis.FilterSet
{
	/// <summary>
	/// Lets a filter validate its settings and optionally offer a replacement.
	/// </summary>
	public interface ICheckFormat
	{
		/// <summary>
		/// Checks for format errors. Throws exception.
		/// </summary>
		void CheckFormat();

		/// <summary>
		/// If there's an easy fix for the CheckFormat exception return that here. Return null otherwise
		/// </summary>
		/// <returns>SpectralFilter to replace this one in the array. Throws exception.</returns>
		SpectralFilter FixFormat();
	}
}
