namespace WelnoRio.Analysis.Calibration
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Xml.Serialization;
  using WelnoRio.Base;
  using WelnoRio.Analysis.FilterSet;

  /*
   * Calibration class that includes calibration algorithm
   *
   * There are a few different things that Hardware calibration can be
   * calibration can be
   * 1. fit algorithm -- polynomial, quadratic etc.
   * 2. peak finding algorithm -- what function to call on EACH standard point to find its 'location'
   * 3. number of points
   * 4. polynomial coefficients -- the actual calibration data
   *
   */
  [Serializable]
  public class HardwareCalibration
  {
    /// <summary>
    /// Defaults to the four-point polystyrene standard and the quadratic peak fit, so a new
    /// instance can calibrate without further setup.
    /// </summary>
    public HardwareCalibration()
     {
      SetCalibrationStandard(new PolystyreneFourPoint());
      m_peakFunction = PeakLocationByPolynomialFit;
    }

    public HardwareCalibration(CalibrationStandard cal)
    {
      SetCalibrationStandard(cal);
      m_peakFunction = PeakLocationByPolynomialFit;
    }

    /// <summary>
    /// Replaces the point buffer with zeros sized to the standard, so any measured points set
    /// before this call are lost.
    /// </summary>
    public void SetCalibrationStandard(CalibrationStandard cal)
    {
      m_calStandard = cal;
      m_dblCalibrationPoints = new double[cal.NumberOfPoints];
    }

    [XmlIgnore]
    public Type CalibrationType
    {
      get
      {
        return m_calStandard?.GetType();
      }
    }

    /// <summary>
    /// Calibration values for serialization
    /// </summary>
    /// <return></return>
    [XmlText]
    public string Calibration
    {
      // Writes each point with one decimal and a trailing comma, e.g. {1001.23, 1602.5} gives
      // "1001.2,1602.5,". Precision beyond 0.1 is lost on a save and reload.
      get
      {
        string strCal = "";
        foreach (var f in m_dblCalibrationPoints)
        {
          strCal += f.ToString("0.0", CultureInfo.InvariantCulture) + ",";
        }
        return strCal;
      }
      set
      {
        // Splits on spaces and commas, so the trailing comma from the getter yields an empty last
        // entry that is never read.
        var doubles = value.Split(new[] { ' ', ',' });
        // A string with fewer entries than the current standard's points is ignored whole, leaving
        // the old points in place.
        if (doubles.Length < m_dblCalibrationPoints.Count()) return;
        for (int i = 0; i < m_dblCalibrationPoints.Count(); i++)
        {
          // An entry that fails to parse is stored as 0, because TryParse writes 0 to the out
          // argument on failure.
          Double.TryParse(doubles[i], NumberStyles.Float, CultureInfo.InvariantCulture, out m_dblCalibrationPoints[i]);
        }
      }
    }

    public double Temperature { get; set; } = 21;

    /// <summary>
    /// Calibration polynomial, indexed from 0.
    /// </summary>
    [XmlIgnore]
    private double[] m_dblCalibrationPolynomial = new double[3];
    [XmlIgnore]
    public double[] CalibrationPolynomial
    {
      get { return m_dblCalibrationPolynomial; }
      set { m_dblCalibrationPolynomial = value; }
    }

    [XmlIgnore]
    public CalibrationStandard m_calStandard = new PolystyreneFourPoint();
    [XmlIgnore]
    public double[] m_dblCalibrationPoints = new double[4]; // There are 4 calibration points by default
    [XmlIgnore]
    public double[] CalibrationPeakLocations
    {
      get { return m_calStandard.m_dblCalibrationPeakLocations; }
    }

    [XmlIgnore]
    public int[] PeakWidths
    {
      get { return m_calStandard.m_nPeakWidths; }
    }

    [XmlIgnore]
    public string Name
    {
      get { return m_calStandard.Name; }
    }

    [XmlIgnore]
    public CompressedSpectrum ReferenceSpectrum
    {
      get
      {
        return CompressedSpectrum.FromXml(m_calStandard.m_xmlReferenceSpectrum);
      }
    }

    [XmlIgnore]
    public int Points
    {
      get
      {
        return m_calStandard.NumberOfPoints;
      }
    }

    [XmlIgnore]
    public PeakDetectionFunction m_peakFunction;
    public delegate double PeakDetectionFunction(ref double[] y, double nEstimatedPixel, int nHalfWidth, out double[] nData);

    /// <summary>
    /// Convert from the pixel to wavenumbers using this calibration.
    /// </summary>
    /// <param name="px"></param>
    /// <returns>
    /// </returns>
    public virtual double PixelToWavenumber(double px)
    {
      if (m_calStandard == null) m_calStandard = new PolystyreneFourPoint();
        double fWavenumber = 0;
      if (m_dblCalibrationPolynomial.Length == 3)
      {
        fWavenumber = m_dblCalibrationPolynomial[0] + m_dblCalibrationPolynomial[1] * px + m_dblCalibrationPolynomial[2] * px * px;
      }
      else
      {
        for (var j = 0; j < m_dblCalibrationPolynomial.Length; j++)
        {
          fWavenumber += m_dblCalibrationPolynomial[j] * Math.Pow(px, j);
        }
      }

      return Math.Round(fWavenumber, 2);
    }

    /// <summary>
    /// Convert from wavenumbers to the pixel using this calibration.
    /// </summary>
    /// <param name="wn"></param>
    /// <returns></returns>

    public int WavenumberToPixel(double wn)
    {
      if (m_dblCalibrationPolynomial == null) return 0;
      var c = m_dblCalibrationPolynomial[2];
      var b = m_dblCalibrationPolynomial[1];
      var a = m_dblCalibrationPolynomial[0];
      return (int)Math.Round((-b + Math.Sqrt(b * b - 4 * c * (a - wn))) / (2 * c), 0);
    }

    /// <summary>
    /// Calibrate the object by fitting a second order polynomial from the calibration points to the standard's peak locations
    /// </summary>
    /// <returns></returns>
    public bool Calibrate()
    {
      if (m_dblCalibrationPoints == null) return false;

      Fitting.PolynomialFits.PolynomialFit(m_dblCalibrationPoints.ToList(), m_calStandard.m_dblCalibrationPeakLocations.ToList(), 2, out m_dblCalibrationPolynomial, 15d);
      return true;
    }

    /// <summary>
    /// Return if the calibration has an error
    /// and the maximum found error.
    /// </summary>
    /// <param name="dblCalibrationPeakValues"></param>
    /// <param name="maxError"></param>
    /// <param name="nPeakNumber"></param>
    /// <returns></returns>
    public bool HasCalibrationError(double[] dblCalibrationPeakValues, out double maxError, out int nPeakNumber)
    {
      nPeakNumber = -1;
      maxError = double.NaN;
      if (dblCalibrationPeakValues.Count() != m_calStandard.NumberOfPoints) return false;
      var theErrors = new List<double>();
      for (var i = 0; i < m_calStandard.NumberOfPoints; i++)
      {
        double px = dblCalibrationPeakValues[i];
        // Uses only the first three coefficients, matching the quadratic fit from Calibrate.
        double fWavenumber = m_dblCalibrationPolynomial[0] + m_dblCalibrationPolynomial[1] * px + m_dblCalibrationPolynomial[2] * px * px;
        theErrors.Add(Math.Abs(fWavenumber - m_calStandard.m_dblCalibrationPeakLocations[i]));
      }
      double max = maxError = theErrors.Max();
      nPeakNumber = theErrors.FindIndex(d => d == max);
      return (maxError > m_calStandard.MaximumAllowedCalibrationError);
    }

    /// <summary>
    /// Predict calibration values for previously collected spectrum using the same Cal standard.
    /// Throws if the pixel spacing does not match the calibration standard.
    /// </summary>
    /// <param name="seq"></param>
    /// <param name="dblCalibrationPixelSpacing"></param>
    public double[] PredictCalibration(Sequence seq, double[] dblCalibrationPixelSpacing)
    {
      var dblPredictedPoints = new double[m_calStandard.NumberOfPoints];
      if (dblCalibrationPixelSpacing.Count() != m_calStandard.NumberOfPoints)
        throw new ArgumentOutOfRangeException("Pixel spacing data does not match calibration standard");
      var spectrum = seq.m_spectraData.First();

      // Ignore the ends when looking for the maximum peak.
      int margin = 50;
      double max = spectrum.m_sData.GetRange(margin, spectrum.m_sData.Count - margin * 2).Max();
      int vMax = spectrum.m_sData.FindIndex(margin, spectrum.m_sData.Count - margin * 2, d => d == max);
      double estimatedValue = vMax; // the pixel index of the max peak.

      var seqData = spectrum.m_sData.ToArray();
      for (int i = 0; i < m_calStandard.NumberOfPoints; i++)
      {
        int pixel_guess = (int)(estimatedValue + dblCalibrationPixelSpacing[i]);
        // Clamping to [5, count-5] keeps the ten-sample window from index guess-5 inside the data.
        pixel_guess = pixel_guess < 5 ? 5 : pixel_guess;
        pixel_guess = pixel_guess > (seq.m_nWavenumbers.Count - 5) ? (seq.m_nWavenumbers.Count - 5) : pixel_guess;
        int pixel_observed_distorted = spectrum.m_sData.FindIndex(pixel_guess - 5, 10, d => d == spectrum.m_sData.GetRange(pixel_guess - 5, 10).Max());

        // Half-width 5 fits 11 samples centred on the snapped position.
        dblPredictedPoints[i] = m_peakFunction.Invoke(ref seqData, pixel_observed_distorted, 5, out _);
      }
      return dblPredictedPoints;
    }

    /// <summary>
    /// Any write failure is swallowed, so the caller cannot tell whether the file was written.
    /// </summary>
    public virtual void Serialize(string filename)
    {
      try
      {
        var serializer = new XmlSerializer(this.GetType());
        TextWriter textWriter = new StreamWriter(filename);
        serializer.Serialize(textWriter, this);
        textWriter.Close();
      }
      catch (Exception)
      {
        return;
      }
    }

    ///
    /// Function definitions
    ///

    /// <summary>
    /// This is peak finding algorithm #1
    /// </summary>
    /// <param name="y"></param>
    /// <param name="pixel"></param>
    /// <param name="nHalfWidth"></param>
    /// <param name="nPolynomialData"></param>
    /// <returns></returns>
    private double PeakLocationByPolynomialFit(ref double[] y, double pixel, int nHalfWidth, out double[] nPolynomialData)
    {
      nPolynomialData = null;
      if (double.IsNaN(pixel) || pixel < 0 || pixel > y.Count()) return double.NaN;
      if (nHalfWidth < 0 || nHalfWidth > y.Count() / 2 - 1) return double.NaN;
      var dblXForPoly = new double[nHalfWidth * 2 + 1];
      var dblYForPoly = new double[nHalfWidth * 2 + 1];
      if ((-nHalfWidth + pixel) < 0 || (nHalfWidth + pixel) > y.Length - 1) return 0;

      /// Create x and y subarrays around AND centered at our estimated position,
      for (int i = -nHalfWidth; i <= nHalfWidth; i++)
      {
        dblXForPoly[i + nHalfWidth] = i + pixel;
        // The sample index truncates the pixel while x keeps the fraction, so the fitted x values
        // are offset by that fraction.
        dblYForPoly[i + nHalfWidth] = y[i + (int)pixel];
      }

      Fitting.PolynomialFits.PolynomialFit(dblXForPoly.ToList(), dblYForPoly.ToList(), 2, out var poly, 15d);
      nPolynomialData = poly;
      return -poly[1] / (2 * poly[2]);
    }

    private double PeakLocationByVoigtFit(ref double[] y, double pixel, int nHalfWidth, out double[] nParameterData)
    {
      nParameterData = null;
      if (double.IsNaN(pixel) || pixel < 0 || pixel > y.Count()) return double.NaN;
      if (nHalfWidth < 0 || nHalfWidth > y.Count() / 2 - 1) return double.NaN;
      var dblXForPoly = new double[nHalfWidth * 2 + 1];
      var dblYForPoly = new double[nHalfWidth * 2 + 1];
      /// Create x and y subarrays around AND centered at our estimated position,
      for (int i = -nHalfWidth; i <= nHalfWidth; i++)
      {
        dblXForPoly[i + nHalfWidth] = i + pixel;
        dblYForPoly[i + nHalfWidth] = y[i + (int)pixel];
      }
      var v = new Fitting.NonlinearFits();
      var vg = new Fitting.Voigt(dblYForPoly[nHalfWidth], dblXForPoly[nHalfWidth], (double)nHalfWidth);
      v.Add(vg);
      v.Execute(dblXForPoly, dblYForPoly, 10);
      nParameterData = new double[v[0].ParameterCount];
      v[0].CopyTo(ref nParameterData);
      return v[0]._Center;

    }

    /// <summary>
    /// Hit quality index between the calibration reference spectrum
    /// and the given spectrum.
    /// </summary>
    /// <param name="seq"></param>
    /// <returns></returns>
    /// 

    private double GetReferenceHQI(Sequence seq)
    {
      SpectralFilterSet refSpectrum = new SpectralFilterSet(ReferenceSpectrum.GetSequence().DeepCopy());
      refSpectrum.Add(new BackgroundSubtractionFilter());
      refSpectrum.Add(new NormalizeWavenumbersSpectralFilter(500, 1700));
      refSpectrum.Add(new DerivativeFilter(1, 3, 15));
      refSpectrum.Process(null);

      SpectralFilterSet liveSpectrum = new SpectralFilterSet(seq);
      liveSpectrum.Add(new BackgroundSubtractionFilter());
      liveSpectrum.Add(new NormalizeWavenumbersSpectralFilter(500, 1700));
      liveSpectrum.Add(new DerivativeFilter(1, 3, 15));
      liveSpectrum.Process(null);
      return LibraryAnalysis.HitQualityIndex.HQI(refSpectrum.output.m_spectraData[0], liveSpectrum.output.m_spectraData[0]);

    }

    public bool HasHqiError(Sequence seq, out double hqi)
    {
      // Returns true when the match falls below the standard's required minimum.
      hqi = GetReferenceHQI(seq);
      return hqi < m_calStandard.RequiredMinimumHitQualityIndex;
    }
  }
}
