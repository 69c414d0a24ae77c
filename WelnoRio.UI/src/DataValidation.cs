using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using WelnoRio.Base;

namespace WelnoRio.UI
{
    public static class DataValidation
    {
        /// <summary>
        /// Validating-event handler for a TextBox: cancels the event and sets the error when the
        /// text is not an integer in min..max inclusive. Senders that are not TextBoxes are
        /// ignored.
        /// </summary>
        public static void Integer(object sender, CancelEventArgs e, int min, int max, string errorMsg, ErrorProvider errorProvider)
        {
            if (sender is TextBox objControl)
            {
                // errorMsg is a format string that gets {0} = min and {1} = max.
                string strError = string.Format(errorMsg, min, max);
                try
                {
                    // Only FormatException and OverflowException are caught, so null text would
                    // throw ArgumentNullException and escape the handler.
                    var num = int.Parse(objControl.Text);
                    if ((num < min) || (num > max))
                    {
                        e.Cancel = true;
                        errorProvider?.SetError(objControl, strError);
                    }
                    else
                    {
                        // Clear removes errors from every control on this provider, not just this
                        // one.
                        errorProvider?.Clear();
                    }
                }
                catch (System.Exception ex) when (ex is System.FormatException || ex is System.OverflowException)
                {
                    e.Cancel = true;
                    errorProvider?.SetError(objControl, strError);
                }
            }
        }

        public static string ReplaceNonPathCharacters(string str, string ch = "_") => string.Join(ch, str.Split(System.IO.Path.GetInvalidPathChars()));
        /// <summary>
        /// A null input comes back as null; each run between invalid characters is joined with ch,
        /// so every invalid character becomes one ch.
        /// </summary>
        public static string ReplaceNonFileNameCharacters(string str, string ch = "_") => str == null ? str : string.Join(ch, str.Split(System.IO.Path.GetInvalidFileNameChars()));

        /// <summary>
        /// Check to see if a serial number string will be too long based on available length of {yyyy-mm-dd}_{hh-mm-ss}-#N#-{yyyy-mm-dd}-{hh-mm-ss}.xml,
        /// where N =# of digits in S1 and S2.
        /// </summary>
        /// <param name="strCartridgeNumber"></param>
        /// <param name="strDataPath"></param>
        /// <returns>truth of correctness</returns>
        public static bool IsValidCartridgeNameStringLength(string strCartridgeNumber, string strDataPath) => strCartridgeNumber.Length < GetValidCartridgeNameStringLength(strDataPath);
        /// <summary>
        /// Half of what a 256-character path leaves after the data folder, a sample date/time name
        /// used twice and the extension, because the cartridge number appears twice in the file
        /// name. The value can be zero or negative for a long folder path.
        /// </summary>
        public static int GetValidCartridgeNameStringLength(string strDataPath)
        {
            // The timestamp length depends on the current culture's date and time formats, so the
            // result can change between cultures.
            string strFilename = "() " + System.DateTime.Now.ToString(BaseResources.DateFormat) + " -- " + System.DateTime.Now.ToString(BaseResources.TimeFormat);
            string strPath = Path.Combine(strDataPath, strFilename, strFilename, BaseResources.XmlFileExtension);

            return (256 - strPath.Length) / 2;
        }

        /// <summary>
        /// Parses a passed cartridge string for the pre-specified replacement strings using the dictionary.
        /// </summary>
        /// <param name="strCartridgeNumber"></param>
        /// <param name="dictReplace"></param>
        /// <returns></returns>
        public static string ParseCartridgeString(string strCartridgeNumber, Dictionary<string, string> dictReplace)
        {
            // This function parses the passed string for things in the dictionary
            if ((!string.IsNullOrEmpty(strCartridgeNumber)) && (dictReplace != null))
            {
                foreach (var kvp in dictReplace)
                {
                    // Keys are matched wrapped in braces, so key "S1" replaces "{S1}".
                    // Replacements run in dictionary order, so a value that holds another key's
                    // placeholder may be replaced again.
                    var strToReplace = string.Format("{{{0}}}", kvp.Key);
                    strCartridgeNumber = strCartridgeNumber.Replace(strToReplace, kvp.Value);
                }
            }
            return strCartridgeNumber;
        }

    }
}
