// Stand-in for MigraDoc (AGPL, not to be used): paragraph format and tab stops as the manual viewer sets
// them; MigraDoc.Rendering.DocumentRenderer applies them when it draws with PDFsharp.
using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    public enum ParagraphAlignment
    {
        Left,
        Right
    }

    public enum TabAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Alignment, font, tab stops and line spacing of a paragraph.
    /// </summary>
    public class ParagraphFormat
    {
        private Font m_font = new Font();

        internal ParagraphFormat()
        {
            TabStops = new TabStops();
        }

        public ParagraphAlignment Alignment { get; set; }

        /// <summary>
        /// The paragraph's font; setting null brings back an empty font (the renderer's defaults).
        /// </summary>
        public Font Font
        {
            get { return m_font; }
            set { m_font = value ?? new Font(); }
        }

        public TabStops TabStops { get; private set; }

        /// <summary>
        /// Smallest distance from one line to the next; an empty unit leaves each line as high as its
        /// largest font.
        /// </summary>
        public Unit LineSpacing { get; set; }

        public void AddTabStop(Unit position, TabAlignment alignment = TabAlignment.Left)
        {
            TabStops.m_lstStops.Add(new TabStop(position, alignment));
        }
    }

    /// <summary>
    /// The tab stops of a paragraph, positions measured from the paragraph's left edge.
    /// </summary>
    public class TabStops
    {
        internal readonly List<TabStop> m_lstStops = new List<TabStop>();

        internal TabStops()
        {
        }

        public void ClearAll()
        {
            m_lstStops.Clear();
        }
    }

    internal class TabStop
    {
        internal readonly Unit m_position;
        internal readonly TabAlignment m_alignment;

        internal TabStop(Unit position, TabAlignment alignment)
        {
            m_position = position;
            m_alignment = alignment;
        }
    }
}
