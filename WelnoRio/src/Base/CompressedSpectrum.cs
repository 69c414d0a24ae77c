using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WelnoRio.Base
{
    /// <summary>
    /// One spectrum as a list of (wavenumber, value) points, with string attributes. In XML the
    /// attributes are written as XML attributes and the points as the element text
    /// ("wn,d wn,d ..."). Known attributes: Name, Concentration, Range ("low,high" wavenumbers),
    /// QualityLevels ("green,yellow" HQI levels) and PointsOfInterest ("wn,wn,...").
    /// </summary>
    [Serializable]
    public class CompressedSpectrum : IXmlSerializable
    {
        protected Dictionary<string, string> m_strAttributes = new Dictionary<string, string>();

        public Dictionary<string, string> Attributes
        {
            get { return m_strAttributes; }
            set { m_strAttributes = value; }
        }

        public List<SpectrumPoint> Data { get; set; } = new List<SpectrumPoint>();

        public virtual string Name
        {
            get { return GetAttribute("Name"); }
        }

        public CompressedSpectrum()
        {
        }

        /// <summary>
        /// Takes spectrum n of the sequence (the last one for -1) and the sequence target as Name.
        /// </summary>
        public CompressedSpectrum(Sequence seq, int n = -1)
        {
            var spectrum = n == -1 ? seq.m_spectraData.Last() : seq.m_spectraData[n];
            for (int i = 0; i < spectrum.m_sData.Count; i++)
            {
                Data.Add(new SpectrumPoint(seq.m_nWavenumbers[i], spectrum.m_sData[i]));
            }

            if (!string.IsNullOrEmpty(seq.m_strTarget))
            {
                Attributes["Name"] = seq.m_strTarget;
            }
        }

        private string GetAttribute(string strKey)
        {
            if (m_strAttributes != null && m_strAttributes.TryGetValue(strKey, out var strValue))
            {
                return strValue;
            }
            return null;
        }

        private List<double> GetAttributeValues(string strKey)
        {
            var strValue = GetAttribute(strKey);
            if (string.IsNullOrWhiteSpace(strValue))
            {
                return new List<double>();
            }
            return strValue.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>
        /// The concentration the spectrum was taken at, or NaN when it has none.
        /// </summary>
        public double Concentration
        {
            get
            {
                var values = GetAttributeValues("Concentration");
                return values.Count > 0 ? values[0] : double.NaN;
            }
        }

        /// <summary>
        /// The wavenumber range to compare over: the Range attribute, else the whole spectrum.
        /// </summary>
        public List<double> GetRange()
        {
            var range = GetAttributeValues("Range");
            if (range.Count < 2 && Data.Count > 0)
            {
                range = new List<double> { Data.First().wn, Data.Last().wn };
            }
            return range;
        }

        /// <summary>
        /// The green and yellow HQI levels: the QualityLevels attribute, else 0.95 and 0.9.
        /// </summary>
        public List<double> GetQualityLevels()
        {
            var levels = GetAttributeValues("QualityLevels");
            return levels.Count < 2 ? new List<double> { 0.95, 0.9 } : levels;
        }

        public List<double> GetPointsOfInterest()
        {
            return GetAttributeValues("PointsOfInterest");
        }

        public Spectrum GetSpectrum()
        {
            var spectrum = new Spectrum();
            spectrum.m_sData = Data.Select(p => p.d).ToList();
            spectrum.m_sBkg = Enumerable.Repeat(0.0, Data.Count).ToList();
            return spectrum;
        }

        /// <summary>
        /// A one-spectrum sequence with a zero background, targeted at Name.
        /// </summary>
        public Sequence GetSequence()
        {
            var seq = new Sequence();
            seq.m_strTarget = Name;
            seq.m_nWavenumbers = Data.Select(p => p.wn).ToList();
            seq.m_spectraData.Add(GetSpectrum());
            seq.m_spectraBackground = new Spectrum { m_sData = Enumerable.Repeat(0.0, Data.Count).ToList() };
            return seq;
        }

        /// <summary>
        /// The points as text, "wn,d" pairs separated by spaces.
        /// </summary>
        public override string ToString()
        {
            return string.Join(" ", Data.Select(p => string.Format(CultureInfo.InvariantCulture, "{0},{1}", p.wn, p.d)));
        }

        public string ToXml(bool bXmlDeclaration = true)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var writer = XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = !bXmlDeclaration }))
                {
                    writer.WriteStartElement(GetType().Name);
                    WriteXml(writer);
                    writer.WriteEndElement();
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Reads a spectrum written by ToXml (whatever its element name); null when the text is
        /// not such XML.
        /// </summary>
        public static CompressedSpectrum FromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }

            try
            {
                var cs = new CompressedSpectrum();
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    reader.MoveToContent();
                    cs.ReadXml(reader);
                }
                return cs;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            m_strAttributes = new Dictionary<string, string>();
            Data = new List<SpectrumPoint>();

            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    m_strAttributes[reader.Name] = reader.Value;
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            foreach (var strPoint in reader.ReadElementContentAsString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                var sp = SpectrumPoint.Parse(strPoint);
                if (sp != null)
                {
                    Data.Add(sp);
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            if (m_strAttributes != null)
            {
                foreach (var sa in m_strAttributes)
                {
                    writer.WriteAttributeString(sa.Key, sa.Value);
                }
            }

            writer.WriteString(ToString());
        }
    }

    public static class CompressedSpectrumExtensions
    {
        /// <summary>
        /// The spectrum whose Concentration is nearest the given one; spectra without a
        /// concentration come last. Null for an empty list.
        /// </summary>
        public static CompressedSpectrum ClosestSpectrumByConcentration(this List<CompressedSpectrum> spectra, double dblConcentration)
        {
            return spectra?.OrderBy(cs => double.IsNaN(cs.Concentration) ? double.MaxValue : Math.Abs(cs.Concentration - dblConcentration))
                .FirstOrDefault();
        }
    }
}
