using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// A note in a filter chain; passes the sequence on unchanged.
    /// </summary>
    [Serializable]
    public class CommentFilter : SpectralFilter
    {
        [XmlText]
        public string Comment { get; set; }

        public CommentFilter()
        {
            input = null;
        }

        protected override bool Execute()
        {
            return true;
        }

        public override string ToPrintableString()
        {
            return "Comment: " + Comment;
        }
    }
}
