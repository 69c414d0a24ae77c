using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.ComponentModel;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlInclude(typeof(SubtractionFilter))]
    [XmlInclude(typeof(WavenumberAdjustingSpectralFilter))]
    [XmlInclude(typeof(CalculationFilter))]
    [XmlInclude(typeof(SpectralQualityFilter))]
    [XmlInclude(typeof(FlowControlFilter))]
    [XmlInclude(typeof(SavitskyGolayFilter))]
    [XmlInclude(typeof(ScalingFilter))]
    [XmlInclude(typeof(SpectrometerResponseFunctionSpectralFilter))]
    [XmlInclude(typeof(AveragingSpectralFilter))]
    [XmlInclude(typeof(MovingAverageSpectralFilter))]
    [XmlInclude(typeof(DespikeSpectralFilter))]
    [XmlInclude(typeof(PeakReplaceSpectralFilter))]
    [XmlInclude(typeof(PolynomialPeakReplaceSpectralFilter))]
    [XmlInclude(typeof(CommentFilter))]
    [XmlInclude(typeof(AbsorptionSpectralFilter))]
    public abstract class SpectralFilter : ICheckFormat, ISpectralFilterVisualization
    {
        #region Class Members

        [XmlIgnore]
        public bool Cancel;

        [XmlIgnore]
        public Sequence input;    //! filter input

        protected bool m_bActive = true;

        [XmlAttribute]
        public virtual bool Display { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool Active
        {
            get { return m_bActive; }
            set { m_bActive = value; }
        }

        [XmlIgnore]
        public Sequence output = new Sequence();    //! filter output

        public ParameterSet Parameters = new ParameterSet(); //! filter parameter list

        #endregion

        #region Constructors

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        public SpectralFilter()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Generic filter processing function. Handles inactive or null sequences,
        /// and then moves on to run the derived class' Execute function. This function
        /// should be the only function called directly on SpectralFilters (not Execute).
        /// </summary>
        public bool Process(Sequence seq = null)
        {
            // A sequence passed in is copied, so the caller's data is not changed.
            if (seq != null)    //! direct inputs were added as parameter methods
                input = seq.DeepCopy();

            if (input == null)
                return false;

            // output starts as a copy of input, so an inactive or pass-through filter returns its
            // input unchanged.
            output = input.DeepCopy();
            if (!Active)      //! test and pass through if inactive
                return true;

            // Cancel is checked after output is set, so a cancelled filter still hands its input
            // on.
            if(Cancel)
                return false;

            return Execute();
        }

        public async Task<bool> ProcessAsync()
        {
            // Unlike Process, this neither takes a sequence nor checks Cancel.
            if (input == null)
                return false;

            output = input.DeepCopy();
            if (!Active)      //! test and pass through if inactive
                return true;

            return await ExecuteAsync();
        }

        /// <summary>
        /// Generic function for encapsulating filters (within an assembly or dll) in asynchronous manner
        /// Devs need to override this function as/when needed
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<bool> ExecuteAsync()
        {
            return await Task.Run(() => Execute());
        }

        protected abstract bool Execute();

        /// <summary>
        /// Resets the filter's stored information.
        /// </summary>
        public void Reset()
        {
            // Clears stored output and parameters; input is kept.
            output = new Sequence();
            Parameters = new ParameterSet();
        }

        #endregion

        #region Format Implementation

        //! Does nothing, should be overridden to check against required-ness of this filter
        public virtual void CheckFormat()
        {
        }

        //! Does nothing, should be overridden if needed
        public virtual SpectralFilter FixFormat()
        {
            return null;
        }

        #endregion

        #region Overrides and Serializers

        public override string ToString()
        {
            return GetType().Name;
        }

        public bool ShouldSerializeParameters()
        {
            // An empty ParameterSet is left out of the XML.
            return Parameters != null && (Parameters.Any());
        }

        public virtual string ToPrintableString()
        {
            return ToString();
        }
        #endregion

        public virtual SpectralFilter DeepCopy()
        {
            // Deep copy through ObjectCopier; derived types must stay serializable for this to
            // work.
            return ObjectCopier.Clone(this);
        }
    }
}
