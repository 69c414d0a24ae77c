// Stand-in for MigraDoc (AGPL, not to be used): the document, section and paragraph members the manual
// viewer calls. The paragraphs are laid out and drawn with PDFsharp by MigraDoc.Rendering.DocumentRenderer.
using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// Base of the objects a DocumentRenderer can draw; only paragraphs derive from it here.
    /// </summary>
    public abstract class DocumentObject
    {
        internal DocumentObject()
        {
        }
    }

    /// <summary>
    /// A document: a list of sections.
    /// </summary>
    public class Document
    {
        internal readonly List<Section> m_lstSections = new List<Section>();

        public Section AddSection()
        {
            Section section = new Section(this);
            m_lstSections.Add(section);
            return section;
        }
    }

    /// <summary>
    /// A section of a document: a list of paragraphs.
    /// </summary>
    public class Section
    {
        internal readonly Document m_document;
        internal readonly List<Paragraph> m_lstParagraphs = new List<Paragraph>();

        internal Section(Document document)
        {
            m_document = document;
        }

        public Paragraph AddParagraph()
        {
            Paragraph paragraph = new Paragraph(this);
            m_lstParagraphs.Add(paragraph);
            return paragraph;
        }
    }

    /// <summary>
    /// A paragraph: runs of text, each in the paragraph's font or its own, with line breaks and tabs.
    /// </summary>
    public class Paragraph : DocumentObject
    {
        internal readonly Section m_section;
        internal readonly List<ParagraphElement> m_lstElements = new List<ParagraphElement>();

        internal Paragraph(Section section)
        {
            m_section = section;
            Format = new ParagraphFormat();
        }

        public ParagraphFormat Format { get; private set; }

        /// <summary>
        /// Adds text in the paragraph's font; a line feed in the text starts a new line.
        /// </summary>
        public void AddText(string text)
        {
            m_lstElements.Add(new ParagraphElement(ParagraphElementKind.Text, text ?? "", null));
        }

        /// <summary>
        /// Adds text in the given font; what the font leaves unset comes from the paragraph's font.
        /// </summary>
        public void AddFormattedText(string text, Font font)
        {
            m_lstElements.Add(new ParagraphElement(ParagraphElementKind.Text, text ?? "", font));
        }

        public void AddLineBreak()
        {
            m_lstElements.Add(new ParagraphElement(ParagraphElementKind.LineBreak, null, null));
        }

        /// <summary>
        /// Moves on to the next tab stop of the paragraph format.
        /// </summary>
        public void AddTab()
        {
            m_lstElements.Add(new ParagraphElement(ParagraphElementKind.Tab, null, null));
        }
    }

    internal enum ParagraphElementKind
    {
        Text,
        LineBreak,
        Tab
    }

    internal class ParagraphElement
    {
        internal readonly ParagraphElementKind m_kind;
        internal readonly string m_strText;
        internal readonly Font m_font;

        internal ParagraphElement(ParagraphElementKind kind, string strText, Font font)
        {
            m_kind = kind;
            m_strText = strText;
            m_font = font;
        }
    }
}
