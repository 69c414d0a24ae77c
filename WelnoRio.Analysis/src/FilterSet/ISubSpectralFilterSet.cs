/*
 * Lets a filter expose the filters it contains as one enumerable list.
 */
using System.Collections.Generic;

namespace WelnoRio.Analysis.FilterSet
{
	public interface ISubSpectralFilterSet
	{
		IEnumerable<SpectralFilter> GetSubSpectralFilterList();
	}
}
