/*
 * Declares the source and quality enumerations and the analyte contract, which analyzes a sequence
 * into an array of values, directly or as a task, and reports quality, metadata and error text.
 */
using WelnoRio.DataStructures;
using System.Threading.Tasks;
using WelnoRio.Base;

using Xml = System.Xml.Serialization;

namespace WelnoRio.Analysis.Analytes
{
    /// <summary>
    /// The XmlEnum names set the text the XML serializer writes and reads for each member.
    /// </summary>
    public enum SourceType
    {
        [Xml.XmlEnum(Name = "WELNORIO")]
        WELNORIO,

        [Xml.XmlEnum(Name = "CUSTOMER")]
        CUSTOMER
    }

    public enum Quality
    {
        PASS,
        MARGINAL,
        FAIL,
    }

    interface IAnalyteArithmetic
    {
        double[] Analyze(Sequence seq);
        System.Threading.Tasks.Task<double[]> AnalyzeAsync(Sequence seq);
        Quality GetQuality();
        SequenceMetadata GetMetadata();

        string GetErrorString(string Name="");
        string ToString();
        string ToString(string format, bool bFailFlags = true);
    }
}
