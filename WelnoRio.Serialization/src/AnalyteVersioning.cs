/*
 * Computes the next three-part version string and re-files an analyte XML file. CopyCheckRename
 * first frees the "<name>.old.xml" name by moving any file already there to a numbered backup. It
 * then moves the input file onto that name and loads the analyte from it. It counts the analyte's
 * errors unless told not to, and saves the analyte again in the same folder under its own name and
 * version.
 */
using WelnoRio.Analysis.Analytes;
using System;
using System.IO;

namespace WelnoRio.Serialization
{
    public class AnalyteVersioning
    {
        /// <summary>
        /// nLevel 1 bumps the major part, 2 the minor part and 3 the build part, zeroing the parts
        /// below. Example: "1.4.7" at level 2 gives "1.5.0". A two-part "1.4" has Build -1, so
        /// level 3 gives "1.4.0". A fourth part is dropped from the result.
        /// </summary>
        public static string GetNextVersionNumber(string version, int nLevel)
        {
            // Null or empty input returns the first version before nLevel is checked, so a bad
            // level is not reported in that case.
            if (string.IsNullOrEmpty(version))
            {
                return "1.0.0";
            }
            int nMaxLevel = 3;
            if (nLevel < 1 || nLevel > nMaxLevel) { throw new ArgumentOutOfRangeException(String.Format("Version level must be 1-{0}", nMaxLevel)); }
            Version v = new Version(version);
            int nMajor = v.Major;
            int nMinor = v.Minor;
            int nBuild = v.Build;

            switch(nLevel)
            {
                case 1:
                    nMajor++;
                    nMinor = 0; nBuild = 0;
                    break;
                case 2:
                    nMinor++;
                    nBuild = 0; break;
                case 3:
                    nBuild++; break;
            }
            return new Version(nMajor, nMinor, nBuild).ToString();
        }

        public static int CopyCheckRename(string currentFileName, out string finalFileName, bool bIgnoreErrors = false)
        {
            //Backup file first
            string strOriginalName = Path.Combine(Path.GetDirectoryName(currentFileName), Path.GetFileNameWithoutExtension(currentFileName) + ".old.xml");
            string strBackupName = strOriginalName;
            int nSuffix = 0;
            // Tries ".old.xml", then ".old.xml.0", ".old.xml.1" and so on until it finds a name
            // that is free.
            while (File.Exists(strBackupName))
            {
                strBackupName = strOriginalName + string.Format(".{0}", nSuffix++);
            }
            if (File.Exists(strOriginalName))
            {
                File.Move(strOriginalName, strBackupName);
            }
            File.Move(currentFileName, strOriginalName);
            Analyte analyte = Analyte.Load(strOriginalName);
            if (analyte is WelnoRio.Analysis.Analytes.MultiAnalyte)
            {
                Console.WriteLine("Multianalyte, ignoring errors");
                bIgnoreErrors = true;
            }
            // A MultiAnalyte or a set bIgnoreErrors reports 0 without calling GetErrorCount.
            int v = bIgnoreErrors ? 0 : analyte.GetErrorCount(strOriginalName, false);
            string strPath = Path.GetDirectoryName(currentFileName);
            string strFilename = string.Format(analyte.Name + " " + analyte.Version + ".xml");
            finalFileName = Path.Combine(strPath, strFilename);
            analyte.Save(finalFileName, false);
            return v;
        }

    }
}
