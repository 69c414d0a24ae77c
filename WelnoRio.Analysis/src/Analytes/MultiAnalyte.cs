/*
 * Combines several analytes into one: an optional shared filter set is run once on the input
 * sequence, and each analyte in AnalyteList then analyzes its own copy of the filtered result.
 * Errors, error counts, quality, metadata and text output are gathered from the sub-analytes, and
 * shared filter messages are added where relevant. GetFilterSetByName builds a combined filter set
 * per name: the shared filters first, then that analyte's own filters. Before XML output or
 * saving, each sub-analyte is prepared with HideSerializable and ShowMultiAnalyteList so the base
 * serializer sees it in that state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;

namespace WelnoRio.Analysis.Analytes
{
    [Serializable]
    public class MultiAnalyte : Analyte
    {
        /// <summary>
        /// Each entry is analyzed on its own and gives one value, so the order of this list is the
        /// order of the values from Analyze.
        /// </summary>
        public List<Analyte> AnalyteList { get; set; } = new List<Analyte>();

        #region unused base implementations

        /// <summary>
        /// XmlSerializer calls these ShouldSerialize hooks per property; only the shared filter set
        /// is written, and the single-analyte settings below are left out.
        /// </summary>
        public override bool ShouldSerializeFilterSet() => true;

        public override bool ShouldSerializeSpectra() => false;

        public override bool ShouldSerializeMax() => false;

        public override bool ShouldSerializeMin() => false;

        public override bool ShouldSerializeAllowedDeviation() => false;

        public override bool ShouldSerializeScalingFactor() => false;

        public override bool ShouldSerializeCorrectionFactor() => false;

        /// <summary>
        /// Hidden from property grids and from XML because it is computed from AnalyteList rather
        /// than stored.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public override int Count
        {
            get
            {
                // count independent analytes
                return AnalyteList.Count;
            }
        }


        [Browsable(false)]
        public override double Min { get; set; }

        [Browsable(false)]
        public override double Max { get; set; }

        /// <summary>
        /// These per-analyte settings are hidden here; each sub-analyte carries its own. The
        /// defaults 1, 1 and 100 apply only if code reads them from the multi-analyte itself.
        /// </summary>
        [Browsable(false)]
        public override double CorrectionFactor { get; set; } = 1;

        [Browsable(false)]
        public override double ScalingFactor { get; set; } = 1;

        [Browsable(false)]
        public override float AllowedDeviation { get; set; } = 100;

        #endregion

        /// <summary>
        /// Creates a copy of the sequence and analyzes each analyte of the list, returns the first result of each analyte
        /// </summary>
        /// <param name="seq"></param>
        public override double[] Analyze(Sequence seq)
        {
            // The caller's sequence is never changed: filtering and every analysis work on deep
            // copies.
            m_seq = seq.DeepCopy();
            if (m_sfSet != null)
            {
                // The shared filters read a fresh copy of the input, and their output becomes the
                // working sequence for all sub-analytes.
                m_sfSet.input = seq.DeepCopy();
                m_sfSet.Process(null);
                m_seq = m_sfSet.output.DeepCopy();
            }
            
            double[] results = new double[Count];
            
            for (int i = 0; i < Count; i++)
            {
                if (m_sfSet?.Parameters != null)
                {
                    // Each sub-analyte gets its own deep copy of the shared parameters, so
                    // parameters changed while one analyte runs do not reach the next one.
                    AnalyteList[i].FilterSet.Parameters = m_sfSet.Parameters.DeepCopy();
                }

                // Each analyte gets a new copy of the working sequence, and only the first value
                // of its result is kept. With two analytes, the result is a two-element array.
                results[i] = AnalyteList[i].Analyze(m_seq.DeepCopy())[0];

            }
            return results;
        }

        public override SpectralFilterSet GetFilterSetByName(string name)
        {
            // The result starts from a clone of the shared filter set, so adding filters here
            // never changes FilterSet itself.
            var copy = ObjectCopier.Clone(FilterSet); // start with a copy of the multianalyte filterset

            // see if analyte list is null or empty
            if (AnalyteList == null || AnalyteList.Count() == 0)
            {
                return copy;
            }

            try
            {
                // Every sub-analyte with this name contributes, in list order; null entries are
                // skipped by the null-conditional test.
                var linkedAnalytes = AnalyteList.Where(an => an?.Name == name);

                foreach (var an in linkedAnalytes)
                {

                    foreach (var sf in an.GetFilterSetByName(name).SpectralFilterSetList)
                    {
                        copy.Add(sf.DeepCopy());

                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is only written to the console, and the filters appended before it
                // stay in the returned copy.
                Console.WriteLine(ex.Message);


            }

            return copy;
        }
        public override string[] GetNameArray()
        {
            return AnalyteList.Select(an2 => an2.Name).ToArray();
        }

        public override string GetErrorString(string Name = "")
        {
           // Messages come from the shared filters whose quality check failed; without a shared
           // filter set there are none.
           string[] errString = m_sfSet?.SpectralFilterSetList
                .Where( sf =>  sf is SpectralQualityFilter)
                .Where( sqf => !(sqf as SpectralQualityFilter).m_bValid)
                .Select( sqf => (sqf as SpectralQualityFilter).ErrorMessage ).ToArray() ?? Array.Empty<string>();

            // An analyte's own message is appended only when a name is given. For example, shared
            // messages "A" and "B" plus analyte message "C" are joined as "A; B; C".
            if(!string.IsNullOrEmpty(Name))
            {
                var singleAnalyte = AnalyteList.Find(a => a.Name == Name);
                string singleMsg = singleAnalyte?.GetErrorString(Name);
                if (!string.IsNullOrEmpty(singleMsg))
                {
                    errString = errString.Append(singleMsg).ToArray();
                }
            }

            return string.Join("; ", errString);
        }

        public override int GetErrorCount(string outputFileName = null, bool silent=false, string name = "")
        {
            int ret = 0;
            // With no name, the counts of all sub-analytes are summed. With a name, only the first
            // analyte that matches is asked, and a name with no match counts 0.
            if (string.IsNullOrEmpty(name))
            {
                foreach (var an in AnalyteList)
                {
                    ret += an.GetErrorCount(outputFileName, silent, name);
                }
            }
            else
            {
                var singleAnalyte = AnalyteList.Find(a => a.Name == name);
                ret += singleAnalyte?.GetErrorCount(outputFileName, silent, name) ?? 0;
            }

            return ret;
        }

        public override SequenceMetadata GetMetadata()
        {
            var meta = new SequenceMetadata();
            // The multi-analyte's own identifiers are added under prefixed keys, then each
            // sub-analyte's metadata is merged in.
            meta.AddNonEmpty(key: "multianalyte_version", value: Version);
            meta.AddNonEmpty(key: "multianalyte_UFID", value: UFID);
            meta.AddNonEmpty(key: "multianalyte_UPID", value: UPID);

            foreach (var analyte in AnalyteList)
            {
                meta.Add(analyte.GetMetadata());
            }

            return meta;
        }

        public override Quality GetQuality()
        {
            // The result is FAIL if any sub-analyte reports FAIL; any other quality leaves PASS,
            // as does an empty list.
            Quality quality = Quality.PASS;
            foreach (var analyte in AnalyteList)
            {
                if (analyte.GetQuality() == Quality.FAIL)
                {
                    quality = Quality.FAIL;
                }
            }
            return quality;
        }

        public override string ToString(string format, bool bFailFlags = true)
        {
            StringBuilder builder = new StringBuilder();

            // "R" puts all values on one comma-separated line; any other format puts one analyte
            // per line, each ending in a newline.
            if (format == "R")  // concentration only
            {
                List<string> list = new List<string>();

		        for (int i = 0; i < AnalyteList.Count; i++)
                {
			        list.Add(AnalyteList[i].ToString (format,bFailFlags));
		        }

        		return (String.Join (", ", list.ToArray ()));
            }
            else
            {
                for (int i = 0; i < AnalyteList.Count; i++)
                {
                    builder.AppendLine(AnalyteList[i].ToString(format, bFailFlags));
                }

                return builder.ToString();
            }
        }

        public override string ToXmlString()
        {
            foreach (var an in AnalyteList)
            {
                // This must happen before the base serializer runs so that every sub-analyte is
                // written in its prepared state.
                an.HideSerializable(true);
                an.ShowMultiAnalyteList();
            }
            return base.ToXmlString();
        }

        public override void Save(string strFilename, bool encrypt = false)
        {
            foreach (var an in AnalyteList)
            {
                an.HideSerializable(true);
                an.ShowMultiAnalyteList();
            }
            base.Save(strFilename, encrypt);
        }
    }
}
