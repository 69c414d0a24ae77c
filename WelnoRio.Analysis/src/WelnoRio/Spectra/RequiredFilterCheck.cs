/*
 * Validates a filter set. Every required filter type must occur, and any Savitsky-Golay or
 * derivative filter needs a wavenumber normalization filter ahead of it. All problems are gathered
 * first and thrown together as one AggregateException carrying the caller's message; a null set
 * passes.
 */
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoRio.Spectra
{
    /// <summary>
    /// Base for the filter set checks. Subclasses hide GetRequiredFiltersList, the message and
    /// CheckFormat with static members marked new, so the type named at the call decides which
    /// list and message are used.
    /// </summary>
    public abstract class RequiredFilterCheck
    {
        /// <summary>
        /// Subclasses declare their own field with new, but the base CheckFormat still reads this
        /// one.
        /// </summary>
        protected static string m_strAggregateExceptionMessage = "RequiredFilterCheck.CheckFormat";

        /// <summary>
        /// Empty, so RequiredFilterCheck.CheckFormat checks only the smoothing rule.
        /// </summary>
        public static List<SpectralFilter> GetRequiredFiltersList()
        {
            return new List<SpectralFilter>();
        }


        /// <summary>
        /// Static members bind at compile time, so this call always uses the base list and message.
        /// </summary>
        public static void CheckFormat(SpectralFilterSet sfs) => CheckFormat(sfs, GetRequiredFiltersList(), m_strAggregateExceptionMessage);

        protected static void CheckFormat(SpectralFilterSet sfs, List<SpectralFilter> requiredFiltersList, string strAggregateExceptionMessage)
        {
            List<Exception> exceptions = new List<Exception>();

            if (sfs != null)
            {
                foreach (SpectralFilter sf in requiredFiltersList)
                {
                    // The type match is exact: a subclass of a required filter's type does not
                    // count.
                    if (!(from p in sfs.SpectralFilterSetList
                          where p.GetType() == sf.GetType()
                          select p).Any())
                    {
                        exceptions.Add(new CheckFormatException("No " + sf.ToString() + " in FilterSet"));
                    }
                }
                SpectralFilter[] normalizeFilters = (from p in sfs.SpectralFilterSetList
                                                     where p.GetType() == typeof(NormalizeWavenumbersSpectralFilter)
                                                     select p).ToArray();
                SpectralFilter[] smoothingFilters = (from p in sfs.SpectralFilterSetList
                                                     where p.GetType() == typeof(SavitskyGolayFilter) || p.GetType() == typeof(DerivativeFilter)
                                                     select p).ToArray();
                // Compares the positions of the first normalize filter and the first smoothing
                // filter. With [SavitskyGolay, NormalizeWavenumbers], the smoothing index 0 is
                // below 1, so an error is added.
                if (smoothingFilters.Count<SpectralFilter>() > 0)
                {
                    if (normalizeFilters.Count<SpectralFilter>() > 0)
                    {
                        int num = sfs.SpectralFilterSetList.IndexOf(normalizeFilters[0]);
                        if (sfs.SpectralFilterSetList.IndexOf(smoothingFilters[0]) < num)
                        {
                            exceptions.Add(new CheckFormatException("Savitsky-Golay filter before wavenumber normalization / rescaling"));
                        }
                    }
                    else
                    {
                        exceptions.Add(new CheckFormatException("Savitsky-Golay filter without wavenumber normalization / rescaling"));
                    }
                }
            }
            if (exceptions.Any())
            {
                throw new AggregateException(strAggregateExceptionMessage, exceptions);
            }
        }

    }
}
