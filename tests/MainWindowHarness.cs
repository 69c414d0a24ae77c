using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WelnoRio.RamanController;
using WelnoRio.Serialization.Application;
using WelnoRio.Spectrometers;

// The tests share one settings folder, the simulated USB unit and the forms' UI thread: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WelnoRio.Tests
{
    /// <summary>
    /// Opens the program's main window as Program.Main does, on settings prepared in the scratch
    /// settings folder, with the simulated USB unit (stubs/WinUSB) as the spectrometer; answers the
    /// window's modal dialogs.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        /// <summary>
        /// The simulated unit's axis (100 + 3.9 p - 0.0006 p^2 cm-1) at the standard's peaks.
        /// </summary>
        internal static string UsbUnitCalibration => string.Join(",", new[] { 620.9, 1001.4, 1450.5, 1602.3 }
            .Select(wn => ((3.9 - Math.Sqrt(3.9 * 3.9 - 4 * 0.0006 * (wn - 100))) / (2 * 0.0006)).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)));

        internal readonly AdvancedORCForm Form;

        /// <summary>
        /// Writes TheORC.xml (a calibrated USB unit, the Water analyte installed and chosen) and
        /// the spectrum the unit measures: a peak at 1000 cm-1 on a flat background.
        /// </summary>
        internal static ApplicationSettings PrepareSettings(Action<ApplicationSettings> configure = null)
        {
            var settings = new ApplicationSettings();
            settings.PrepareFileSystem();
            string strAnalyte = Path.Combine(ApplicationSettings.AnalytesPath, "water.xml");
            File.WriteAllText(strAnalyte, AnalysisTests.AnalyteXml);
            settings.LastAnalyte = "Water [1.0.0]";
            settings.Spectrometer = new Hamamatsu_C13560 { Calibration = UsbUnitCalibration, CalibrationTime = DateTime.Now };
            configure?.Invoke(settings);
            settings.Serialize();

            string strSpectrum = Path.Combine(ApplicationSettings.ApplicationSettingsPath, "input-spectrum.csv");
            File.WriteAllLines(strSpectrum, Enumerable.Range(0, 1700).Select(i => 300 + i)
                .Select(wn => $"{wn},{200 + 3000 * Math.Exp(-Math.Pow((wn - 1000) / 8.0, 2) / 2)}"));
            Environment.SetEnvironmentVariable("WINUSB_STUB_SPECTRUM", strSpectrum);
            return ApplicationSettings.Deserialize();
        }

        /// <summary>
        /// Creates and shows the main window on the settings (read from TheORC.xml when none are
        /// given), as Program.Main does.
        /// </summary>
        internal MainWindow(ApplicationSettings settings = null)
        {
            WelnoRio.Serialization.Reports.ReportFontResolver.Install();
            Form = new AdvancedORCForm(settings ?? ApplicationSettings.Deserialize());
            Form.Show();
            Pump(300);
        }

        internal T Get<T>(string strField)
        {
            for (var type = Form.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(strField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(Form);
                var property = type.GetProperty(strField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (property != null)
                    return (T)property.GetValue(Form);
            }
            throw new MissingMemberException(Form.GetType().Name, strField);
        }

        internal object Call(string strMethod, params object[] args)
        {
            for (var type = Form.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (method != null)
                    return method.Invoke(Form, args);
            }
            throw new MissingMemberException(Form.GetType().Name, strMethod);
        }

        /// <summary>
        /// Clicks the menu item or button held in the window's field.
        /// </summary>
        internal void Click(string strField)
        {
            var item = Get<object>(strField);
            if (item is ToolStripItem tsi)
                tsi.PerformClick();
            else
                ((Button)item).PerformClick();
            Pump(100);
        }

        /// <summary>
        /// Runs the window's message loop for a while.
        /// </summary>
        internal static void Pump(int nMilliseconds)
        {
            var sw = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (sw.ElapsedMilliseconds < nMilliseconds);
        }

        internal static bool WaitFor(Func<bool> condition, int nMilliseconds = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > nMilliseconds)
                    return false;
                Pump(50);
            }
            return true;
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            Pump(100);
        }
    }

    /// <summary>
    /// Answers modal windows (message boxes, dialogs) while it lives: a timer on the UI thread,
    /// which runs inside their modal loops, hands each new one to the answer function (once) and
    /// keeps the text of message boxes.
    /// </summary>
    internal sealed class DialogAnswers : IDisposable
    {
        private readonly System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer { Interval = 100 };
        private readonly HashSet<Form> m_answered = new HashSet<Form>();
        internal readonly List<string> Messages = new List<string>();

        /// <summary>
        /// The answer returns true when it has dealt with the window.
        /// </summary>
        internal DialogAnswers(Func<Form, bool> answer)
        {
            m_timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !m_answered.Contains(f)).ToList())
                {
                    if (IsMessageBox(form))
                        Messages.Add(MessageText(form));
                    if (answer(form))
                        m_answered.Add(form);
                }
            };
            m_timer.Start();
        }

        internal static bool IsMessageBox(Form form) => form.GetType().FullName.Contains("MessageBox");

        internal static string MessageText(Form form)
        {
            var field = form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .FirstOrDefault(f => f.FieldType == typeof(string) && f.Name.Contains("text"));
            return field?.GetValue(form) as string ?? form.Text;
        }

        /// <summary>
        /// Clicks the button of the window whose text (without '&amp;') is the one given.
        /// </summary>
        internal static bool Press(Form form, string strButton)
        {
            var button = AllControls(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == strButton);
            if (button == null)
                return false;
            button.PerformClick();
            return true;
        }

        /// <summary>
        /// Answers an open or save file dialog with the path: Mono shows it as a form whose owner
        /// is the FileDialog; the path is typed as the file name and Open or Save pressed. False
        /// for any other window.
        /// </summary>
        internal static bool ChooseFile(Form form, string strPath)
        {
            const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
            if (!(form.GetType().GetField("owner", Private)?.GetValue(form) is FileDialog dialog))
                return false;
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(dialog)).Text = strPath;
            ((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(dialog)).PerformClick();
            return true;
        }

        internal static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in AllControls(c))
                    yield return child;
            }
        }

        public void Dispose()
        {
            m_timer.Stop();
            m_timer.Dispose();
        }
    }
}
