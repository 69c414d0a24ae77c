/*
 * Holds one spectrum as two parallel lists, wavenumbers and point values, that share each index.
 * It can be rebuilt from a UTF-8 text blob or a DataTable. It can also produce its own text form
 * and a SQL insert statement. Wavenumbers must have at least as many entries as the spectral data
 * for ToString and Insert to work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using WelnoRio.DataStructures;

namespace WelnoRio.Base
{
    public class SpectrumPointArray : IDatabaseSerialization<SpectrumPointArray>
    {
        private List<double> m_sData;
        private List<double> m_nWavenumbers;

        public SpectrumPointArray()
        {
            m_sData = new List<double>();
            m_nWavenumbers = new List<double>();
        }

        /// <summary>
        /// Stores the given lists as they are, so later changes by the caller show up here.
        /// </summary>
        public SpectrumPointArray(List<double> s, List<double> wn)
        {
            m_sData = s;
            m_nWavenumbers = wn;
        }

        /// <summary>
        /// Reads the text form that ToString writes (one "wn,d" point per line), as stored in a
        /// database blob.
        /// </summary>
        public SpectrumPointArray(byte[] buffer) : this()
        {
            // A null buffer gives an empty spectrum, and lines that SpectrumPoint.Parse rejects
            // with null are skipped.
            foreach (var strLine in Encoding.UTF8.GetString(buffer ?? new byte[0]).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var sp = SpectrumPoint.Parse(strLine);
                if (sp != null)
                {
                    m_nWavenumbers.Add(sp.wn);
                    m_sData.Add(sp.d);
                }
            }
        }

        public int SpectrumId { get; set; }

        public override string ToString()
        {
            // Pairs each value with the wavenumber at the same index, one point per line with no
            // trailing newline.
            return string.Join("\n", m_sData.Select((d, i) => new SpectrumPoint(m_nWavenumbers[i], d).ToString()));
        }

        public List<double> Wavenumbers
        {
            get { return m_nWavenumbers; }
        }

        public List<double> SpectralData
        {
            get { return m_sData; }
        }

        public string TableName { get { return "results_spectrumpoint"; } }
        public string IDColumnName { get { return "spectrum_id"; } }

        public string Insert(int nSpectrumID)
        {
            // Builds a single multi-row INSERT. Invariant culture keeps '.' as the decimal
            // separator, so ID 7 with points (400, 0.5) and (401, 0.6) gives "VALUES ('7', '400',
            // '0.5'),('7', '401', '0.6');".
            string q = String.Format($"INSERT INTO {TableName} ({IDColumnName}, wn, pointval) VALUES ");
            for (int i = 0; i < m_sData.Count; i++)
            {
                q += String.Format($"('{nSpectrumID}', '{m_nWavenumbers[i].ToString(CultureInfo.InvariantCulture)}', '{m_sData[i].ToString(CultureInfo.InvariantCulture)}'),");
            }
            q = q.TrimEnd(',');
            q += ";";
            return q;


        }

        /// <summary>
        /// Can be called only through the interface. A null or empty table returns null, pointval
        /// is read as Int32 and wn as float, and both are widened to double.
        /// </summary>
        SpectrumPointArray IDatabaseSerialization<SpectrumPointArray>.Select(System.Data.DataTable table)
        {
            SpectrumPointArray retval = new SpectrumPointArray();
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            retval.m_sData = (from r in table.AsEnumerable() select r.Field<Int32>("pointval")).ToList().ConvertAll<double>(x => x);
            // Without a wn column the wavenumber list stays empty. SpectrumId is never set here.
            if(table.Columns.Contains("wn"))
                retval.m_nWavenumbers = (from r in table.AsEnumerable() select r.Field<float>("wn")).ToList().ConvertAll<double>(x => x);
            return retval;
        }
    }

}
