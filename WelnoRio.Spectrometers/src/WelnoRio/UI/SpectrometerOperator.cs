/*
 * Runs a series of spectrometer acquisitions and reports them to the user interface through
 * delegates. The constructor takes the spectrometer and the results and save callbacks.
 * ConfigureOperation sets the analyte, UI callbacks and a fresh cancellation source, SetParameters
 * sets the count and modes, and Data must be assigned before StartDataSpectrometerAsync runs. Each
 * successful round adds to Data and then recurses until the count runs out, cancellation is
 * requested or a round fails.
 */
using WelnoRio.Analysis.Analytes;
using WelnoRio.Spectrometers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelnoRio.UI
{
    public class SpectrometerOperator
    {
        /// <summary>
        /// Created by ConfigureOperation, so that call must come before StartDataSpectrometerAsync.
        /// </summary>
        private CancellationTokenSource OperationCancellationToken;
        private Spectrometer Spectrometer { get; set; }
        private int SpectraToTake { get; set; }
        private bool TakeBackground { get; set; }
        /// <summary>
        /// When true, a background is taken only on the first round of a series.
        /// </summary>
        private bool OneBackground { get; set; } = true;
        private bool Continuous { get; set; }
        /// <summary>
        /// Receives every successful round, and its spectrum count is passed to the display; it
        /// must be set before starting.
        /// </summary>
        public Base.Sequence Data { get; set; }
        private Analyte CurrentAnalyte { get; set; }

        public SpectrometerOperator(Spectrometer s, UserInterfaceDelegate results, UserInterfaceDelegateAsync data)
        {
            Spectrometer = s;

            ProcessResultsList = results;
            SaveData = data;
        }

        public void ConfigureOperation(Analyte an, UserInterfaceDelegate resetUI, UpdateDataDisplay update, Action<int> progress)
        {
            CurrentAnalyte = an;

            ResetSpectrometerUI = resetUI;

            UpdateDisplayWithData = update;

            ReportProgress = progress;

            OperationCancellationToken = new CancellationTokenSource();
        }

        public void SetParameters(int nSpectraToTake, bool background, bool continuous, bool one)
        {
            SpectraToTake = nSpectraToTake;
            TakeBackground = background;
            Continuous = continuous;
            OneBackground = one;
        }

        public delegate void UpdateDataDisplay(int SpectrumNumber, double concentration = 0.0);

        public delegate void UserInterfaceDelegate();

        public delegate Task<bool> UserInterfaceDelegateAsync();

        private UserInterfaceDelegate ResetSpectrometerUI;
        private UserInterfaceDelegate ProcessResultsList;
        private UserInterfaceDelegateAsync SaveData;
        private UpdateDataDisplay UpdateDisplayWithData;
        private Action<int> ReportProgress;

        public virtual async Task<bool> StartDataSpectrometerAsync()
        {
            // Checked at the start of every round, including the recursive ones.
            if (!Spectrometer.IsCalibrationValid())
                throw new InvalidCalibrationException();

            try
            {
                await Spectrometer.RunSpectrometerTask(ReportProgress, OperationCancellationToken, TakeBackground);
            }
            catch
            {
                // A failed round forces the count negative and ends the series, even when
                // Continuous is set: nothing is added to Data, the UI is reset and false is
                // returned.
                SpectraToTake = -2;
                ResetSpectrometerUI();
                return false;
            }

            // Runs only when the round succeeded, so the spectrometer's data is added to Data.
            Spectrometer.AddDataToSequence(Data);
            // Example: a count of 3 gives rounds at 3, 2 and 1; after the third it is 0 and the
            // series ends with the results branch.
            --SpectraToTake;

            // Reports the total number of spectra in Data, not the count remaining.
            UpdateDisplayWithData(Data.m_spectraData.Count);

            // Cancellation takes precedence, so results and save are skipped.
            if (OperationCancellationToken.IsCancellationRequested)
                ResetSpectrometerUI();
            else if (Continuous || SpectraToTake > 0)
            {
                // Rounds after the first take a background only when OneBackground is false.
                TakeBackground = !OneBackground;

                ReportProgress(0);

                try
                {
                    return await StartDataSpectrometerAsync();
                }
                catch
                {
                    // An exception escaping the nested round ends the series here, and true is
                    // still returned.
                    SpectraToTake = -1;
                }
            }
            else if (SpectraToTake == 0)
            {
                ProcessResultsList();

                // The save callback's result is awaited but not checked.
                await SaveData();

                ResetSpectrometerUI();
            }
            else
                ResetSpectrometerUI();

            return true;
        }
    }
}
