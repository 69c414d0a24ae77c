/*
 * Holds one spectrum entry for display: the raw sequence, two processed forms of it, and the color
 * and name it is shown with.
 */
using WelnoRio.Base;
using System.Drawing;

namespace WelnoRio.UI.Charts
{
    public class SequenceDisplayListItem
    {
        public Sequence RawSequence { get; set; }

        public Sequence BasicProcessedSequence { get; set; }

        public Sequence FullyProcessedSequence { get; set; }

        public Color Color { get; set; }

        public string DisplayName { get; set; }
    }
}
