/*
 * Collects analysis results as a list of SingleAnalyteResult items and computes statistics for
 * each analyte name. Add deep-copies the analyte, or, for a multi-analyte, each sub-analyte
 * together with its combined filter set, and records one item per analyte. Items keeps growing
 * across calls, while LastItemsAdded holds only the latest call's items. Average and
 * StandardDeviation drop non-finite values, clamp negative values to zero and cut outliers using
 * the analyte's AllowedDeviation. ToString and the range warnings then scale these averages for
 * display or for comparison with Min and Max.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;

namespace WelnoRio.Analysis.Analytes
{
  [Serializable]
  public class Results
  {
    /// <summary>
    /// Items holds every result since the last Clear, and names can repeat, one entry per
    /// measurement.
    /// </summary>
    public List<SingleAnalyteResult> Items = new List<SingleAnalyteResult>();
    public List<SingleAnalyteResult> LastItemsAdded = new List<SingleAnalyteResult>();
    public double UserScalingFactor { get; set; } = 1;

    public Results()
    {
    }

    public Results DeepCopy()
    {
      return ObjectCopier.Clone(this);
    }

    public virtual void Add(Analyte analyte, Sequence seq, ParameterSet StartingParameters = null)
    {
      if (analyte == null || seq == null) return;

      // Only the items from this call stay in LastItemsAdded; Items keeps everything added
      // earlier.
      LastItemsAdded.Clear();

      if (analyte is MultiAnalyte)
      {
        MultiAnalyte MA = analyte as MultiAnalyte;

        foreach (Analyte A in MA.AnalyteList.Where(a => a != null))
        {
          Analyte NA = A.DeepCopy();

          // Each sub-analyte copy gets the starting parameters and the multi-analyte's combined
          // filter set for its name. Every item from a multi-analyte also carries the
          // multi-analyte's shared error string.
          NA.FilterSet.Parameters.Add(StartingParameters);
          NA.SetFilterSet(MA.GetFilterSetByName(NA.Name), NA.Name);

          AddSingleAnalyteResult(seq, NA, MA.GetErrorString(""));
        }
      }
      else
      {
        analyte = analyte.DeepCopy();
        AddSingleAnalyteResult(seq, analyte, null);
      }

      // For a multi-analyte, the multi-analyte's metadata, which includes the sub-analyte
      // metadata, is appended once to the caller's sequence.
      seq.Metadata += analyte.GetMetadata();
    }

    private void AddSingleAnalyteResult(Sequence seq, Analyte an, string error)
    {
      var result = new SingleAnalyteResult(an, seq, UserScalingFactor, error);
      Items.Add(result);
      LastItemsAdded.Add(result);
    }

    protected int Count(string strAnalyteName)
    {
      return Items.FindAll(sar => (sar.analyte.Name == strAnalyteName)).Count();
    }

    public List<string> GetAnalyteList()
    {
      return Items.Select(sar => sar.analyte.Name).Distinct().ToList();
    }

    public void Clear()
    {
      Items.Clear();
    }

    private List<double> GetConcentrationList(string strAnalyteName)
    {
      List<SingleAnalyteResult> list = Items.FindAll(sar => (sar.analyte.Name == strAnalyteName) && !sar.AnalysisCancelled);
      var result = list?.Select(s => s.concentration).ToList();

      if (result == null)
      {
        result = new List<double>();
      }

      return result;
    }

    private List<double> RemoveInvalidValues(List<double> list, double StdevCut = Double.PositiveInfinity)
    {
      // The mean and deviation are taken after the non-finite values are removed but before
      // negatives are clamped. With the default infinite cut, nothing is dropped; if the deviation
      // is 0, infinity times 0 is NaN and the comparison is false, so nothing is dropped either.
      if (list == null || list.Count == 0) return list;

      list.RemoveAll(d => double.IsNaN(d));
      list.RemoveAll(d => double.IsInfinity(d));

            // error trap for all NAN handling
            if (list.Count == 0) return list;

      double Stdev = DataAnalysis.StandardDeviation(list);
      double Mean = list.Average();

      for (int i = 0; i < list.Count; i++)
      {
        if (list[i] < 0)
        {
          // A negative value becomes 0 and is kept, never tested as an outlier. Values more than
          // StdevCut deviations from the mean are marked NaN and then removed.
          list[i] = 0;
        }
        else if (Math.Abs(list[i] - Mean) > (StdevCut * Stdev))
        {
          list[i] = double.NaN;
        }
      }

      list.RemoveAll(d => double.IsNaN(d));
      return list;
    }

    public double Average(string strAnalyteName)
    {
      if (this.Count(strAnalyteName) == 0)
        return double.NaN;
      // The cut comes from the first stored item with this name. The infinite fallback applies
      // only if no item matches.
      var allowedDeviation = Items
        .Select(item => item.analyte)
        .Where(an => an.Name == strAnalyteName)
        .FirstOrDefault()
        ?.AllowedDeviation;
            float cut = allowedDeviation ?? float.PositiveInfinity;
            List<double> list = RemoveInvalidValues(GetConcentrationList(strAnalyteName), cut);

      return list.Count > 0 ? list.Average() : double.NaN;
    }

    public double HqiCutAverage(string strAnalyteName, double dCutValue)
    {
      if (this.Count(strAnalyteName) == 0)
        return double.NaN;

      List<double> list = this.GetConcentrationList(strAnalyteName);
      // HQI values are read from each item's filter parameters, in the same order and with the
      // same filter as the concentration list, and parsed as doubles. Only concentrations whose
      // HQI is strictly above the cutoff are averaged.
      List<double> listHqi = Items.FindAll(sar => (sar.analyte.Name == strAnalyteName) && !sar.AnalysisCancelled)
        .Select(sar => sar.analyte.FilterSet.Parameters["HQI"])
        .Select(double.Parse)
        .ToList();

      var filteredList = new List<double>();

      for (int i = 0; i < listHqi.Count; i++)
      {
        if (listHqi[i] > dCutValue)
        {
          filteredList.Add(list[i]);
        }
      }

return filteredList.Count > 0 ? filteredList.Average() : double.NaN;
    }

    public double Scale(string strAnalyteName)
    {
      // The scale of the first matching item's analyte is used; NaN if the name is unknown.
      return Items.Find(sar => sar.analyte.Name == strAnalyteName)?.analyte.Scale() ?? double.NaN;
    }

    public double StandardDeviation(string strAnalyteName)
    {
      // With no items this returns 0, unlike Average, which returns NaN. Values are scaled after
      // outliers are removed.
      if (this.Count(strAnalyteName) == 0)
        return 0;

      // The cut is taken from the first item of the requested analyte.
      float StdevCut = Items.Find(sar => sar.analyte.Name == strAnalyteName).analyte.AllowedDeviation;
      double Scale = this.Scale(strAnalyteName);

      List<double> list = RemoveInvalidValues(GetConcentrationList(strAnalyteName), StdevCut).Select(d => d * Scale).ToList();
      return list.Count > 0 ? DataAnalysis.StandardDeviation(list) : 0;
    }

    public string ToString(bool bWithName = true, int nSigFigs=0, string format = "0")
    {
      // A format such as "HQI0.8" becomes format "HQI" with cutoff 0.8, since the first three
      // characters are dropped before parsing.
      if (Items.Count == 0)
        return "0.0";

      var strBuilder = new StringBuilder();
      List<string> strList = GetAnalyteList();
      double dCutValue = 0;

      // hack to pass the HQI number with anything but "HQI" only
      if (format.Count() > 3 && format.Contains("HQI") && Double.TryParse(format.Remove(0, 3), out dCutValue))
      {
        format = "HQI"; // parse the HQI cutoff value
      }

      if (format == "L") // Last results added
      {
        foreach (var s in LastItemsAdded)
        {
          double scaledConcentration = (s.concentration * s.analyte.Scale());
          // A significant-figure count outside 1 to 14 falls back to the plain double ToString.
          string strValue = nSigFigs <= 0 || nSigFigs >= 15 ? scaledConcentration.ToString() : Formatters.ToStringWithSignificantFigures(scaledConcentration, nSigFigs);
          if (bWithName)
          {
            strBuilder.AppendLine(s.analyte.Name + ": " + strValue);
          }
          else
          {
            strBuilder.AppendLine(strValue);
          }
        }
      }
      else if (format == "HQI") // HQI troubleshooting
      {
        // this bit of code duplicates most of the functionality of the Average function -- just scaling early for the HQI cutoff and
        // ensurring a non NAN minimum for analysis.
        foreach (var analyte in strList)
        {
          var dAvg = HqiCutAverage(analyte, dCutValue);
          string strValue;

          if (Double.IsNaN(dAvg))
          {
            strValue = string.Format("{0}", dAvg);
          }
          else
          {
            dAvg *= this.Scale(analyte); // this is here only to scale the NAN threshold 'cause this code overrides Average calculations and needs the scaling.
            strValue = nSigFigs <= 0 || nSigFigs >= 15 ? dAvg.ToString() : Formatters.ToStringWithSignificantFigures(dAvg, nSigFigs);
          }

          if (bWithName)
          {
            strBuilder.AppendLine(analyte + ": " + strValue);
          }
          else
          {
            strBuilder.AppendLine(strValue);
          }

        }
      }
      else
      {
        foreach (var analyte in strList)
        {
          // Each distinct analyte name gives one line: the scaled average, in the order the names
          // first appear in Items.
          double dAvg = Average(analyte) * Scale(analyte);
                    string strValue = nSigFigs <= 0 || nSigFigs >= 15 ? dAvg.ToString(format) : Formatters.ToStringWithSignificantFigures(dAvg, nSigFigs);

          if (bWithName)
          {
            strBuilder.AppendLine(analyte + ": " + strValue);
          }
          else
          {
            strBuilder.AppendLine(strValue);
          }
        }
      }

      return strBuilder.ToString();
    }

    public string ToString(string strFormat, string strAnalyteName)
    {
      double concentration = this.Average(strAnalyteName);

      // "S" applies the analyte's own scale; any other string is passed to Units.Scale as a unit
      // name. Either way the value is printed with one decimal.
      return strFormat == "S" ? (concentration * this.Scale(strAnalyteName)).ToString("0.0") : (concentration * Units.Scale(strFormat)).ToString("0.0");
    }

    public Results GetSingleAnalyteResults(string strAnalyteName)
    {
      // The new Results shares the matching item objects rather than copying them, and starts with
      // an empty LastItemsAdded.
      var results = new Results();
      results.Items.AddRange(Items.Where(sar => sar.analyte.Name == strAnalyteName));
      results.UserScalingFactor = UserScalingFactor; // save in case we recalculate. Not the same as "Scale()"
      return results;
    }

    public string GetOutOfRangeErrorWarnings()
    {
      List<string> analyteList = GetAnalyteList();
      var builder = new StringBuilder();

      foreach (string analyte in analyteList)
      {
        string message = GetSingleOutOfRangeErrorWarning(analyte);
        if (!string.IsNullOrEmpty(message))
        {
          builder.AppendLine(message);
        }
      }
      return builder.ToString();
    }

    public string GetSingleOutOfRangeErrorWarning(string strAnalyteName)
    {
      var  result = Items.Find(sar => sar.analyte.Name == strAnalyteName);

      Analyte an = result?.analyte;
      if (an == null) return string.Empty;

      // The scaled average is divided by the first matching item's scale, so it is compared with
      // Max and Min on the same basis as the analyte's range. A value above Max is reported before
      // Min is checked.
      double Concentration = this.Average(strAnalyteName) * Scale(strAnalyteName);

      double scale = Items.Find(sar => sar.analyte.Name == strAnalyteName).scale;
      Concentration /= scale; // no user scaling factor

      if (Concentration > an.Max)
      {
        return "WARNING! Value outside analysis range, dilute sample (" + an.Name + ")";
      }
      else if (Concentration < an.Min)
      {
        return "WARNING! Value below analysis range, use a lower range analysis method (" + an.Name + ")";
      }

      return String.Empty;
    }
  }
}
