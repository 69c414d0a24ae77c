/*
 * Parses a text model into terms and evaluates it against a Sequence of intensities. Each raw line
 * becomes one MarsElementArray: the number before the first '*' is the term's coefficient, and
 * each later '*'-separated field becomes one MarsElement factor. Calculate adds up all term
 * values, floors the total at 0, and records each term's value in results, which
 * GetIndividualValues hands back. Raw lines arrive through the file constructor or the RawData
 * setter. Calculate and GetWavenumberList parse lazily when no terms exist yet but raw lines do.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using WelnoRio.Base;

namespace WelnoRio.DataStructures
{
    [Serializable]
    public class MARSDataStructure
    {
        /// <summary>
        /// The getter rebuilds the text by putting Environment.NewLine after every stored line, so
        /// non-empty text always ends with a newline. The setter replaces the stored lines with the
        /// value split on '\n' and parses them at once.
        /// </summary>
        public string RawData
        {
            get
            {
                string s = "";
                foreach (string str in m_strRawData)
                {
                    s += str + Environment.NewLine;
                }

                return s;
            }
            set
            {
                var lines = value.Split('\n');
                m_strRawData = lines.ToList();
                ConvertRawText();
            }
        }

        #region data

        /// <summary>
        /// Marked so that XmlSerializer skips it; the terms come back through the RawData setter or
        /// the lazy parse in Calculate.
        /// </summary>
        [XmlIgnore]
        public List<MarsElementArray> m_arrayElementArray = new List<MarsElementArray>();

        private List<string> m_strRawData = new List<string>();

        /// <summary>
        /// Holds one pair per term from the latest Calculate: the wavenumber of the term's first
        /// factor (0 when the term has none) and the term's value.
        /// </summary>
        private List<KeyValuePair<double, double>> results = new List<KeyValuePair<double, double>>();

        #endregion

        #region functions

        public MARSDataStructure() { }

        /// <summary>
        /// Needs a readable file path; the StreamReader throws if the file cannot be opened. All
        /// lines are read first and then parsed in one pass.
        /// </summary>
        public MARSDataStructure(string strFilename)
        {
            LoadString(strFilename);
            ConvertRawText();
        }


        /// <summary>
        /// Appends to the stored lines rather than replacing them.
        /// </summary>
        private void LoadString(string strFilename)
        {
            string strLine;

            StreamReader strReader = new StreamReader(strFilename);
            while ((strLine = strReader.ReadLine()) != null)
            {
                m_strRawData.Add(strLine);
            }
            strReader.Close();
        }

        /// <summary>
        /// A field can have two layouts. The first holds a comma, e.g. "max(0, intensity at
        /// 1218cm-1 - 0.3)": the space tokens after the comma give wavenumber 1218 (token 2, cut at
        /// 'c') and subtractor 0.3 (token 4, cut at ')'). The second has no comma, e.g. "intensity
        /// at 1054cm-1". Any other layout throws DataStructureException.
        /// </summary>
        private void ConvertRawText()
        {
            foreach (string strRaw in m_strRawData)
            {
                string[] strFull = strRaw.Split('*');
                // For a line with no '*', this count is 0, so the line yields a constant term
                // holding only its coefficient.
                int nNum = strFull.Count() - 1; // Get the number of functions

                // Lines whose first field is not an invariant-culture number are skipped without
                // error, so blank or label lines produce no term.
                if (Double.TryParse(strFull[0].Trim(), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out double nArrayCoef) != false)
                {
                    MarsElementArray array = new MarsElementArray();
                    array.m_nCoefficient = nArrayCoef;
                    // Start at 1 because 0 is the coefficient
                    for (int j = 1; j <= nNum; j++)
                    {
                        string[] strArray = strFull[j].Trim().Split(',');

                        if (strArray.Count() > 1) // Most common format
                        {
                            string strLocation = strArray[1].Trim(); // remove leading and trailing spaces

                            string[] strLocationSplit = strLocation.Split(' ');

                            int nSign;

                            double nWavenumber, nSubtractor;

                            // This checks which side of the minus sign the intensity sits on: "0.3
                            // - intensity at 1218cm-1)" has "intensity" at token 2.
                            if (strLocationSplit[2] == "intensity")
                            {
                                // In this form the first number is stored as the subtractor,
                                // with a sign of -1, so MarsElement.Calculate returns max(0,
                                // subtractor - intensity).
                                Double.TryParse(strLocationSplit[4].Split('c')[0], NumberStyles.Float,
                                    CultureInfo.InvariantCulture,
                                    out nWavenumber);
                                // A failed TryParse here or below leaves the value at 0 and does
                                // not stop the parse.
                                Double.TryParse(strLocationSplit[0], NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out nSubtractor);
                                // With sign -1, MarsElement computes -(I - 0.3) = 0.3 - I, so an
                                // intensity of 0.1 gives 0.2.
                                nSign = -1;
                            }
                            else
                            {
                                Double.TryParse(strLocationSplit[2].Split('c')[0], NumberStyles.Float,
                                    CultureInfo.InvariantCulture,
                                    out nWavenumber); // take out the 'cm-1'
                                Double.TryParse(strLocationSplit[4].Split(')')[0], NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out nSubtractor); // take out the parenthesis
                                nSign = 1;
                            }

                            // nWavenumber becomes the element's Wavenumber, used to index the
                            // Sequence.
                            array.m_arrayElements.Add(new MarsElement(nSign, nSubtractor, nWavenumber));
                        }
                        else if (strArray.Count() == 1) // intensity * wn model
                        {

                            string[] strLocationSplit = strArray[0].Trim().Split(' ');

                            // At least three tokens are needed because token 2 holds the
                            // wavenumber.
                            if (strLocationSplit[0] == "intensity" && strLocationSplit.Count() > 2)
                            {
                                Double.TryParse(strLocationSplit[2].Split('c')[0], NumberStyles.Float,
                                    CultureInfo.InvariantCulture,
                                    out var nWavenumber); // take out the 'cm-1'

                                // The subtractor is 0, so the factor is the plain intensity at
                                // nWavenumber, floored at 0.
                                var nSubtractor = 0.0;

                                var nSign = 1;

                                array.m_arrayElements.Add(new MarsElement(nSign, nSubtractor, nWavenumber));
                            }
                            else
                            {
                                throw new DataStructureException("MARS format incorrect " + strArray[0]);
                            }
                        }
                        else
                        {
                            throw new DataStructureException($"MARS format incorrect {strArray}");
                        }

                    }
                    // The term is added even when it has no factors, in which case it contributes
                    // just its coefficient.
                    m_arrayElementArray.Add(array);
                }
            }
        }

        // seq is the arrays of normalized intesities of all of the Wavenumbers specificed by the MARS Model
        // Every index corresponds to the Wavenumber in the same index of the Mars Model
        // Mars Model: note that this is the legacy but preferred multi-function form
        //(0.1154 - 29.52 * Intensity-1218cm-1 * Intensity-1054cm-1) 
        //* (0.7717 + 1.07 * Intensity-652cm-1 * Intensity-1204cm-1)
        //* (0.3181 + 41.86 * Intensity-1218cm-1 * Intensity-1008cm-1)
        public double Calculate(Sequence seq)
        {
            // NaN signals that there is no model at all. If the raw lines parse into no terms, the
            // loop below does nothing and 0 is returned.
            if (m_arrayElementArray.Count == 0)
            {
                if (m_strRawData.Count != 0)
                {
                    ConvertRawText();
                }
                else
                {
                    return Double.NaN;
                }
            }

            // Clearing first makes results reflect only this call.
            results.Clear();

            double nRes = 0.0;
            foreach (var arr in m_arrayElementArray)
            {
                double result = arr.Calculate(seq);
                double wn = arr.m_arrayElements.Count > 0 ? arr.m_arrayElements[0].Wavenumber : 0;

                results.Add(new KeyValuePair<double, double>(wn, result));
                nRes += result;
            }

            // Only the total is floored; individual term values in results can stay negative.
            // Terms of 0.4 and -0.7 give a total of -0.3, which returns 0.
            if (0 > nRes)
            {
                nRes = 0;
            }

            return nRes;
        }

        /// <summary>
        /// Collects every factor's wavenumber once, matched by exact equality, in ascending order.
        /// Terms using 1218/1054, 652/1204 and 1218/1008 give [652, 1008, 1054, 1204, 1218].
        /// </summary>
        public List<double> GetWavenumberList()
        {
            if (m_arrayElementArray.Count == 0)
            {
                if (m_strRawData.Count != 0)
                {
                    ConvertRawText();
                }
            }

            var l1 = new List<double>();

            // Iterate through all the possibly overlapping wavenumber ranges and add the unique ones
            foreach (var arr in m_arrayElementArray)
            {
                foreach (var e in arr.m_arrayElements)
                {
                    if (!l1.Exists(x => x == e.Wavenumber))
                        l1.Add(e.Wavenumber);
                }
            }

            l1.Sort();

            return l1;
        }

        /// <summary>
        /// Returns the internal list itself, so a later Calculate call clears and refills what the
        /// caller holds.
        /// </summary>
        public List<KeyValuePair<double, double>> GetIndividualValues(Sequence seq)
        {
            Calculate(seq); // updates the results
            return results;
        }

        #endregion
    }
}
