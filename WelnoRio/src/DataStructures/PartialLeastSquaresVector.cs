/*
 * Reads numbers out of text, either a file or a string, into m_data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace WelnoRio.DataStructures
{
    [Serializable]
    public class PartialLeastSquaresVector
    {
        public List<double> m_data = new List<double>();

        public void Load(string strFilename)
        {
            string strAll = File.ReadAllText(strFilename);

            Process(strAll);
        }

        public void Process(string text)
        {
            // Splits on spaces, colons, line breaks and square brackets, then keeps the tokens
            // that parse as invariant-culture numbers; "Vector: [1.5 2]" adds 1.5 and 2. Existing
            // data is kept, so repeated calls append.
            foreach (var s in text.Split(' ', ':', '\r', '\n', '[', ']'))
            {
                if ((s != "") && (s != "Vector"))
                {
                    double nVal = 0.0;
                    if (Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture,
                        out nVal) !=
                        false)
                    {
                        m_data.Add(nVal);
                    }
                }
            }
        }
    }
}
