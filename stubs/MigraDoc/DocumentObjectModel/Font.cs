// Stand-in for MigraDoc (AGPL, not to be used): font, colour and unit values as the manual viewer uses
// them; MigraDoc.Rendering.DocumentRenderer turns them into PDFsharp fonts and brushes.
namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// A font description; properties left unset are taken from the enclosing paragraph's font.
    /// </summary>
    public class Font
    {
        private string m_strName;
        private Unit? m_size;
        private Color? m_color;

        internal Font()
        {
        }

        public Font(string name, Unit size)
        {
            m_strName = name;
            m_size = size;
        }

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public Unit Size
        {
            get { return m_size ?? new Unit(); }
            set { m_size = value; }
        }

        public Color Color
        {
            get { return m_color ?? new Color(); }
            set { m_color = value; }
        }

        /// <summary>
        /// A font with this font's set properties and the parent's for the others.
        /// </summary>
        internal Font Over(Font parent)
        {
            Font font = new Font();
            font.m_strName = m_strName ?? parent.m_strName;
            font.m_size = m_size ?? parent.m_size;
            font.m_color = m_color ?? parent.m_color;
            return font;
        }
    }

    /// <summary>
    /// An opaque RGB colour.
    /// </summary>
    public struct Color
    {
        internal readonly byte m_r;
        internal readonly byte m_g;
        internal readonly byte m_b;

        public Color(byte r, byte g, byte b)
        {
            m_r = r;
            m_g = g;
            m_b = b;
        }
    }

    public static class Colors
    {
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Gray = new Color(128, 128, 128);
        public static readonly Color White = new Color(255, 255, 255);
    }

    /// <summary>
    /// A length, kept in points (1/72 inch); a plain number is taken as points.
    /// </summary>
    public struct Unit
    {
        private readonly double m_dblPoint;

        private Unit(double dblPoint)
        {
            m_dblPoint = dblPoint;
        }

        internal double Point
        {
            get { return m_dblPoint; }
        }

        public static Unit FromInch(double inch)
        {
            return new Unit(inch * 72);
        }

        public static implicit operator Unit(double point)
        {
            return new Unit(point);
        }
    }
}
