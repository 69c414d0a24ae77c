using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SpectralFilterSet : SpectralFilter
    {
        #region Class Members

        protected List<SpectralFilter> m_sfSet = new List<SpectralFilter>();
        public List<SpectralFilter> SpectralFilterSetList
        {
            get { return m_sfSet; }
            set { m_sfSet = value; }
        }

        [XmlIgnore]
        public List<SpectralFilter> DisplaySpectralFilterSetList
        {
            get
            {
                // Only children flagged Display are listed; quality filters never serialize that
                // flag.
                return SpectralFilterSetList.Where(sf => sf.Display).ToList();
            }
        }

        //! Serializers 
        public virtual bool ShouldSerializeDisplay()
        {
            return false;
        }

        public virtual bool ShouldSerializeActive()
        {
            return false;
        }
        #endregion

        #region Constructors

        public SpectralFilterSet()
        {
            input = null;
        }

        public SpectralFilterSet(Sequence nInput)
        {
            input = nInput.DeepCopy();
        }
        #endregion

        #region SpectralFilter methods

        protected override bool Execute()
        {
            //! confirm that there are filters to process
            int nFilterCount = m_sfSet.Count();
            if (nFilterCount == 0)
                return true;

            // The first child shares this set's ParameterSet object, so its additions reach the
            // caller too.
            m_sfSet[0].input = input;   //! Pass the sequence to the first filter
            m_sfSet[0].Parameters = Parameters;
            for (int i = 0; i < nFilterCount - 1; i++)  //! Connect all the remainder of sets to each other
            {
                m_sfSet[i].Process();
                // Cancel is copied forward, so once a filter cancels, every later filter's Process
                // returns false without running.
                m_sfSet[i + 1].Cancel = m_sfSet[i].Cancel;
                m_sfSet[i + 1].input = m_sfSet[i].output;
                // Each filter receives the parameters collected so far, so later filters can read
                // values such as HQI or Quality.
                m_sfSet[i + 1].Parameters.Add(m_sfSet[i].Parameters);
            }
            int nLastFilter = nFilterCount - 1; //! process the last filter and put to the output
            m_sfSet[nLastFilter].Process();

            if (m_sfSet[nLastFilter].Cancel)
                Cancel = true;

            output = m_sfSet[nLastFilter].output;
            if (nLastFilter > 0 && m_sfSet[nLastFilter - 1].Parameters != null)
                m_sfSet[nLastFilter].Parameters.Add(m_sfSet[nLastFilter - 1].Parameters);   //! should this be HERE? are the filters not doing so?

            // The set's parameters become those of the last child, which has collected everything
            // from earlier steps.
            Parameters = m_sfSet.Last().Parameters;   //! send the final parameters getting passed in sequence back out

            return true;
        }

        protected override async Task<bool> ExecuteAsync()
        {
            //! confirm that there are filters to process
            int nNumFilters = m_sfSet.Count();
            if (nNumFilters == 0)
                return true;

            m_sfSet[0].input = input;   //! Pass the sequence to the first filter
            m_sfSet[0].Parameters = Parameters;
            for (int i = 0; i < nNumFilters - 1; i++)  //! Connect all the remainder of sets to each other
            {
                // As in Execute, Cancel is copied forward to the next filter.
                await m_sfSet[i].ProcessAsync();
                m_sfSet[i + 1].Cancel = m_sfSet[i].Cancel;
                m_sfSet[i + 1].input = m_sfSet[i].output;
                m_sfSet[i + 1].Parameters.Add(m_sfSet[i].Parameters);
            }
            int nLastFilter = nNumFilters - 1; //! process the last filter and put to the output
            // The last filter runs synchronously here.
            m_sfSet[nLastFilter].Process();
            if (m_sfSet[nLastFilter].Cancel)
                Cancel = true;
            output = m_sfSet[nLastFilter].output;
            if (nLastFilter > 0 && m_sfSet[nLastFilter - 1].Parameters != null)
                m_sfSet[nLastFilter].Parameters.Add(m_sfSet[nLastFilter - 1].Parameters);   //! should this be HERE? are the filters not doing so?
            Parameters = m_sfSet.Last().Parameters;   //! send the final parameters getting passed in sequence back out

            return true;
        }
        #endregion

        #region Advanced collection methods

        //! Appends new filter to end of chain
        public int Add(SpectralFilter sf)
        {
            m_sfSet.Add(sf);
            return m_sfSet.Count();
        }

        public SpectralFilter this[int n]
        {
            get
            {
                return m_sfSet[n];
            }
        }


        //! Number of filters in the chain
        public int Count()
        {
            return SpectralFilterSetList.Count;
        }

        //! Creates a copy of itself, but devoid of any parameters from it's children
        public SpectralFilterSet CleanCopy()
        {
            // New instances are made with parameterless constructors, so properties, names and
            // parameters of the children are not copied.
            SpectralFilterSet outputSet = new SpectralFilterSet();

            foreach (SpectralFilter sf in SpectralFilterSetList)
            {
                Type t = sf.GetType();
                outputSet.Add((SpectralFilter)Activator.CreateInstance(t));
            }
            return outputSet;
        }

        #endregion

        #region Format Implementation

        public override void CheckFormat()
        {
            List<Exception> exList = new List<Exception>();

            //! Check for no filters exist
            if (Count() == 0)
                exList.Add(new CheckFormatException("No spectral filters defined"));

            //! Process each filter
            foreach (SpectralFilter sf in SpectralFilterSetList)
            {
                try
                {
                    sf.CheckFormat();
                }
                catch (Exception x)
                {
                    exList.Add(x);
                }
            }

            //! Throw an exception if there were any filter problems
            if (exList.Count > 0)
            {
                // Every child is checked before throwing, so a single exception reports all
                // problems at once.
                throw new AggregateException("SpectralFilterSet.CheckFormat errors", exList);
            }
        }

        //! Intentionally leaving out any kind of "FixFormat" as we assume the filters
        //  set should be saved correct, and that would break it.
        #endregion
    }
}
