/*
 * Writes an object of type T to an XML file with XmlSerializer, and reads one back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace WelnoRio.Helpers
{
    /// <summary>
    /// Errors are written to the console and logged at Info level; Deserialize then returns the
    /// default value, and Serialize returns false.
    /// </summary>
    public static class XmlFileSerialization
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates or overwrites the file.
        /// </summary>
        public static bool Serialize<T>(this T input, string filename)
        {
            try
            {
                TextWriter textWriter = new StreamWriter(filename);
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(textWriter, input);

                textWriter.Close();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                log.Info(e.Message);
                return false;
            }
        }


        public static T Deserialize<T>(string filename)
        {
            // A missing file returns the default without logging anything.
            if (!File.Exists(filename))
            {
                return default;
            }

            var ret = default(T);

            try
            {
                var deserializer = new XmlSerializer(typeof(T));
                using TextReader textReader = new StreamReader(filename);
                // DTD processing is prohibited and no resolver is set, so the reader fetches no
                // external entities.
                var xmlReader = XmlReader.Create(textReader,
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                ret = (T) deserializer.Deserialize(xmlReader);
                textReader.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // The inner exception's message is logged as well, since XmlSerializer usually
                // wraps the actual parse error.
                log.Info($"{e.Message} ({e.InnerException?.Message ?? string.Empty})");
                ret = default;
            }

            return ret;
        }
    }
}
