using WelnoRio.Base;
using System;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This quality filter is intended to be used after preconditions have been met and results
    /// in a usuable sequence.
    /// </summary>
    [Serializable]
    public class ErrorMessageQualityFilter : SpectralQualityFilter, ICheckFormat
    {
        /// <summary>
        /// Message is the configured text. ErrorMessage, which is not serialized, is what gets
        /// reported at run time.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Message;

        public override bool ShouldSerializeErrorMessage()
        {
            return false;
        }

        public ErrorMessageQualityFilter() : base() { }

        public ErrorMessageQualityFilter(Sequence seq) : base()
        {
            input = seq?.DeepCopy();
        }

        /// <summary>
        /// Always fails. It is meant to be reached only on a branch that should stop with a
        /// message.
        /// </summary>
        protected override bool Execute()
        {
            ErrorMessage = Message ?? "Unknown error detected";
            output = input?.DeepCopy();
            m_bValid = false;
            return false;
        }

        public override void CheckFormat()
        {
            if (string.IsNullOrEmpty(Message))
                throw new CheckFormatException("Message error string is required");
        }
    }
}
