using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using WelnoRio.Base.Manuals;
using WelnoRio.Serialization.Application;
using WelnoRio.Serialization.FileFormats;
using WelnoRio.Serialization.Reports;
using WelnoRio.Spectrometers;
using WelnoRio.Spectrometers.Serialization;
using WelnoRio.UI.Charts;
using WelnoRio.UI.Manuals;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;

namespace WelnoRio.UI
{
	public class BaseControllerForm : Form
	{
		protected static string S_strSpectrometerDataFile = BaseApplicationSettings.SpectrometersFile;
		protected static string S_strProgramDataPath = BaseApplicationSettings.ApplicationSettingsPath;

		protected ApplicationSettings m_appSettings;
		protected ApplicationSettings OrcApplicationSettings { get => m_appSettings; set => m_appSettings = value; }

		protected string m_strCurrentDataPath;
		protected SpectrometerList m_spectrometerList;
		protected string m_strCartridgeNumber;

		protected Analyte m_anCurrentAnalyte = null;
		protected int m_nSelectedAnalyte = 0;

		protected Sequence m_spectralDataSequence = new Sequence();
		protected Results ResultList = new Results();
		protected int m_nDisplaySpectrum = 0;
		protected int m_nEstimatedMilliseconds = 0;

		protected virtual WelnoRio.Spectrometers.Spectrometer spectrometer { get; set; }
		protected WelnoRio.Spectrometers.Spectrometer CurrentSpectrometer { get => spectrometer; set => spectrometer = value; }

		// A field, since the main window reads the count into it with int.TryParse(..., out).
		protected int NumberSpectraToTake = 1;
		protected int m_nSpectraToTake { get => NumberSpectraToTake; set => NumberSpectraToTake = value; }
		protected int m_nStartingSpectraToTake = 1;
		protected bool m_bFocusing = false;
		protected bool IsFocusing { get => m_bFocusing; set => m_bFocusing = value; }
		protected bool m_dbTestFlag = false;

		#region BackgroundWork Member Variables

		protected CancellationTokenSource SpectrometerCancellationTokenSource = new CancellationTokenSource();
		
		/// <summary>
		/// This is a support variable to prevent the buttons from being reset if they're locked.
		/// </summary>
		protected bool m_bLockButtonState = false;
		protected bool _bSwitching = false;
		public bool SwitchingStates
		{
			get
			{
				return _bSwitching;
			}
			set
			{
				_bSwitching = value;
			}
		}

		#endregion
		protected AnalyteHelpDialog m_analyteHelpDialog;

		//Reporting and helpers
		protected string m_strReportFileName;
		protected string m_strUserDataPath => m_appSettings?.UserDataFolder ?? BaseApplicationSettings.DefaultUserDataPath;

		protected virtual bool TakeBackgroundSpectrum
		{
			get
			{
				return CbTakeBackground.Checked;
			}
			set
			{
				CbTakeBackground.Checked = value;
			}
		}

		protected ContaminantMenu AnalyteMenu { get; set; }

		#region Controls

		protected RamanSpectrumChart SpectrumChart;
		protected GroupBox SpectrometerControlGroupBox;
		protected TextBox CtrlIntegrationTime;
		protected CheckBox CbContinuous;
		protected CheckBox CbTakeBackground;
		protected TextBox CtrlSpectraCount;
		protected NumericUpDown UdSequenceCount;
		protected RichTextBox CtrlNotes;
		protected Button ButtonAbort;
		protected Button ButtonTakeData;
		protected Button ButtonFocus;
		protected ToolStripMenuItem MenuContaminant;
		protected ToolStripMenuItem menuExit;
		protected FolderBrowserDialog FolderBrowserDialogMember;
		protected ErrorProvider ErrorProviderMember;
		protected ToolTip ToolTips;
		protected StatusStrip StatusStrip;
		protected ToolStripProgressBar ToolStripProgressBar;
		protected ToolStripStatusLabel ToolStripStatusLabel;
		protected ToolStripStatusLabel ToolStripFileLabel;
		protected System.Windows.Forms.Timer TimerProgress;
		private System.ComponentModel.IContainer components = null;

		#endregion

		public BaseControllerForm()
		{
			InitializeComponent();
		}

		#region Form Hooks

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Settings are written back only when they were loaded. Without settings, the
				// spectrometer list is never saved and the spectrometer is never disconnected.
				if (m_appSettings != null)
				{
					if (m_appSettings.Spectrometer is WelnoRio.Spectrometers.FileSpectrometer)
						m_appSettings.Spectrometer = null;

					if (this.spectrometer is FileSpectrometer)
						this.spectrometer = null;

					if (this.spectrometer != null && this.spectrometer.SerialNumber != null)
					{
						// The spectrometer list is rewritten only when its file already exists. It
						// is never created here.
						if (m_spectrometerList != null && File.Exists(BaseApplicationSettings.SpectrometersFile))
						{
							if (!m_spectrometerList.Exists(this.spectrometer))
							{
								m_spectrometerList.Add(this.spectrometer);
							}

							// Stores the current object under its serial number, replacing any
							// earlier entry, so its changed settings are what gets serialized.
							m_spectrometerList[this.spectrometer.SerialNumber] = this.spectrometer;
							m_spectrometerList.Serialize(BaseApplicationSettings.SpectrometersFile);
						}

						m_appSettings.LastSpectrometer = this.spectrometer.SerialNumber;
						m_appSettings.Spectrometer = this.spectrometer;
						// Disconnects only after the settings capture this spectrometer, so the
						// saved state matches the hardware just released.
						this.spectrometer.Disconnect();
					}

					m_appSettings.Serialize();
				}

				if (SpectrometerCancellationTokenSource != null)
				{
					SpectrometerCancellationTokenSource.Dispose();
				}

				if (components != null)
				{
					components.Dispose();
				}
				// Unhooks the static SystemEvents handler. Without this, the static event keeps
				// the form alive after disposal.
				SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Misc items we need to init
		/// </summary>
		protected void CommonFormLoad()
		{
			if (m_appSettings == null)
			{
				MessageBox.Show(Messages.Error(CommonResources.ApplicationSettingsNotFound));
				// Close does not stop this method, so loading ends here without settings.
				this.Close();
				return;
			}

			this.LoadAndConfigureSpectrometer();

			UdSequenceCount.Minimum = 0;

			this.ButtonTakeData.Select();

			SpectrumChart.Initialize(m_strUserDataPath);
			// After LoadAndConfigureSpectrometer, spectrometer is always non-null. On failure it
			// is replaced by a FileSpectrometer.
			SpectrumChart.SetChartRange(spectrometer.WavenumberStart, spectrometer.WavenumberEnd);
			SpectrumChart.SetupSpectraForORC();
			
			SpectrumChart.RegisterAnalyteChangeEventHandler(AnalyteChange);

			this.m_analyteHelpDialog = new AnalyteHelpDialog(400, this.Height);

			this.AnalyteMenu = new ContaminantMenu(this.MenuContaminant, new EventHandler(this.analyteToolStripMenuItem_Click), new EventHandler(this.refreshContaminantToolStripMenuItem_Click));
			// The analyte menu is filtered by the spectrometer's runtime type name. Switching to
			// FileSpectrometer therefore changes which analytes appear.
			var analyte = this.AnalyteMenu.BuildAnalyteMenuItems(m_appSettings.LastAnalyte, this.spectrometer.GetType().ToString());
			this.SetCurrentAnalyte(analyte);

			SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
		}

		/// <summary>
		/// Load spectrometer
		/// </summary>
		protected virtual bool LoadAndConfigureSpectrometer()
		{
			if (m_appSettings == null)
			{
				return false;
			}

			if (m_appSettings.Spectrometer != null)
			{
				spectrometer = m_appSettings.Spectrometer;
			}
			else
			{
				// we have a spectrometer list
				if (m_appSettings.LastSpectrometer != null && m_spectrometerList != null)
				{
					spectrometer = m_spectrometerList[m_appSettings.LastSpectrometer];
				}
			}

			// A missing spectrometer or one that fails Initialize falls back to FileSpectrometer,
			// and the button is recolored to show that.
			if (spectrometer == null || !spectrometer.Initialize())
			{
				this.ButtonTakeData.BackColor = System.Drawing.Color.DarkRed;
				this.ButtonTakeData.Text = CommonResources.SpectrometerNotPresent;
				this.spectrometer = new FileSpectrometer();

				StringBuilder sb = new StringBuilder();
				sb.AppendLine(String.IsNullOrEmpty(m_appSettings.LastSpectrometer) ? String.Format(CommonResources.SpectrometerNotFound) : String.Format(CommonResources.SpectrometerNotFoundBySerialNumber, m_appSettings.LastSpectrometer));
				sb.AppendLine(CommonResources.SearchForSpectrometerQuestion);


				if (MessageBox.Show(Messages.Error(sb.ToString()), CommonResources.InstrumentErrorDialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					// A spectrometer found here replaces the fallback; the search initializes it.
					this.SearchForSpectrometer();
				}
			}

			// The chosen spectrometer, even the fallback, is stored in settings. Dispose clears
			// the fallback before saving.
			m_appSettings.Spectrometer = spectrometer;

			// Check calibration date and raise dialog
			if (spectrometer.CalibrationSuggested(60 /* days */))
			{
				MessageBox.Show(Messages.Warning(CommonResources.CalibrationOutOfDate));
			}

			// True only when real hardware is in use.
			return !(spectrometer is FileSpectrometer);
		}

		/// <summary>
		/// Default is just to find a matching spectrometer, we may be able to generalize?
		/// </summary>
		private void SearchForSpectrometer()
		{
			Cursor.Current = Cursors.WaitCursor;
			// First see if we know about an available Spectrometers
			var spectrometers = Spectrometer.EnumerateSpectrometers(new List<string>());
			// The empty list passed in means no serial numbers are excluded. Only the first
			// spectrometer found is offered.
			if (spectrometers.Count() == 0)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(CommonResources.NoCompatibleSpectrometersFound);
				sb.AppendLine(" ");
				sb.AppendLine(CommonResources.SettingsOptionsSpectrometerConfig);
				MessageBox.Show(sb.ToString());
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat(CommonResources.SpectrometerSelectFound, spectrometers.Count(), spectrometers.First().SerialNumber);

				if (MessageBox.Show(sb.ToString(), CommonResources.SpectrometerFound, MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					this.spectrometer = spectrometers.First();
					this.spectrometer.Initialize();
					this.ButtonTakeData.BackColor = Control.DefaultBackColor;
					this.ButtonTakeData.Text = CommonResources.StartDataCollection;
				}
				else
				{
					StringBuilder sbMsg = new StringBuilder();
					sbMsg.AppendLine(CommonResources.SettingsOptionsSpectrometerConfig);
					MessageBox.Show(sbMsg.ToString());
				}
			}
			Cursor.Current = Cursors.Default;
		}

		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			if (e.Mode == PowerModes.Suspend)
			{
				// The spectrometer sleeps on suspend. Nothing is done here on resume.
				spectrometer.Sleep();
			}
		}
		#endregion
		#region Button Hooks

		/// <summary>
		/// Default is to just shut down
		/// </summary>
		protected virtual void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Open a file dialog and open what the user chooses
		/// </summary>
		protected virtual void loadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = String.Format("{0}|{1}|{2}|*{3}", BaseResources.WelnoRioXMLFileFilter, BaseResources.SPCExtensionFilter, CommonResources.Reports, BaseResources.ReportFileExtension);
				dlg.InitialDirectory = m_strCurrentDataPath ?? m_strUserDataPath;

				if (dlg.ShowDialog() == DialogResult.OK)
				{
					SpectrumChart.ShowReferenceSpectrum(false);
					OpenFile(dlg.FileName, dlg.SafeFileName);
					// A report path is derived next to the opened file. ResetSpectrometerUI later
					// clears it.
					m_strReportFileName = Path.Combine(Path.GetDirectoryName(dlg.FileName), "report.pdf");
					m_strCurrentDataPath = Path.GetDirectoryName(dlg.FileName);
				}
			}
		}

		/// <summary>
		/// Open the given file. This was needed when we added associations to open from Windows Explorer.
		/// </summary>
		/// <param name="strFileName">The full path name of the file</param>
		protected void OpenFile(string strFileName, string strSafeFileName = "")
		{
			// The extension is lowercased first, so matching is case-insensitive for the file
			// types recognized here.
			string strExtesion = Path.GetExtension(strFileName.ToLower());

			Sequence sp = null;

			if (strExtesion == BaseResources.XmlFileExtension)
			{
				sp = Sequence.Deserialize(strFileName);
			}
			else if (strExtesion == BaseResources.SpcFileExtension)
			{
				sp = GramsSpc.Load(strFileName);
			}
			else if (strExtesion == BaseResources.ReportFileExtension)
			{
				sp = Sequence.FromXml(Report.GetSequenceXml(strFileName));
			}

			if (sp != null)
			{
				// The chart x-values are copied from the loaded sequence's wavenumbers, not from
				// the connected spectrometer.
				spectrometer.m_dblXValues = new List<double>(sp.m_nWavenumbers);
				SpectrumChart.ShowReferenceSpectrum(false);
				CtrlNotes.Text = "";
				m_nDisplaySpectrum = 1;

				// The loaded sequence is cloned, then its spectra are re-added one at a time. Each
				// UpdateDisplayWithData call then adds one result, as during live collection.
				m_spectralDataSequence = ObjectCopier.Clone(sp);

				this.ResultList.Clear();

				m_spectralDataSequence.m_spectraData.Clear();
				for (int i = 0; i < sp.Count; i++)
				{
					m_spectralDataSequence.m_spectraData.Add(sp.m_spectraData[i]);
					UpdateDisplayWithData(m_spectralDataSequence.m_spectraData.Count);
				}

				ProcessResultsList();
				//put the serial number and name to the clipboard for easy e-mail
				Clipboard.SetText(strSafeFileName + Environment.NewLine + CtrlNotes.Text);
				// Loading a file changes the chart range to the file's wavenumber range.
				SpectrumChart.SetChartRange((int)m_spectralDataSequence.m_nWavenumbers.Min(), (int)m_spectralDataSequence.m_nWavenumbers.Max());  //add for range control
				ToolStripFileLabel.Text = String.Format(CommonResources.StatusBarLoadedData, System.IO.Path.GetFileNameWithoutExtension(strFileName));

				SpectrumChart.ShowReferenceSpectrum(true); //This call enables the Reference Spectrum on display.
			}
			else //may be analyte dll
			{
				// Any unrecognized extension, or a load that returned null, is handed to
				// Analyte.Load.
				Analyte.Load(strFileName);
			}
		}

		protected void analyteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = sender as ToolStripMenuItem;
			if (mi == null)
			{
				return;
			}

			this.AnalyteMenu.UncheckAllToolStripMenuItems(mi);

			var analyte = this.AnalyteMenu.SelectAnalyte(mi);

			this.SetCurrentAnalyte(analyte);
		}

		/// <summary>
		/// This method forces a contaminant "rebuild" in that we will look for changes in "the folder". Note that we
		/// could automatically look for (and rebuild) the entire analyte library if it changes. We intentionally don't want the app
		/// to automatically do that in case they are modifying a "customer file" when running an analysis.
		///
		/// That's why there is no re-rebuilds on View->Contaminants and on every file load, since that last item
		/// would really make the system unresponsive.
		/// </summary>
		protected void refreshContaminantToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			Application.DoEvents();
			var analyte = this.AnalyteMenu.BuildAnalyteMenuItems(m_appSettings.LastAnalyte, this.spectrometer.GetType().ToString());

			this.SetCurrentAnalyte(analyte);
			Cursor.Current = Cursors.Default;
		}

		protected virtual void contaminantsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.AnalyteMenu.RebuildContaminantMenu)
			{
				m_anCurrentAnalyte = this.AnalyteMenu.BuildAnalyteMenuItems(ContaminantMenu.GetCurrentSelectedAnalyteDisplayName(MenuContaminant), this.spectrometer.GetType().ToString());

				this.SetCurrentAnalyte(m_anCurrentAnalyte);
			}

			// The flag is cleared whether or not a rebuild happened, so one request causes at most
			// one rebuild.
			this.AnalyteMenu.RebuildContaminantMenu = false;
		}

		protected void setDataCollectionParameters(Analyte a)
		{
			if (a == null)
			{
				return;
			}

			this.TakeBackgroundSpectrum = a.SpectrometerSettings.TakeBackgroundScans;
			this.CtrlIntegrationTime.Text = a.SpectrometerSettings.IntegrationTime.ToString();
			this.CtrlSpectraCount.Text = a.SpectrometerSettings.MinimumSpectra.ToString();
			this.CbContinuous.Checked = a.SpectrometerSettings.Continuous;

			if (this.spectrometer != null)
			{
				// Power is truncated to an integer level.
				this.spectrometer.PowerLevel = (int)a.SpectrometerSettings.Power;
			}
		}

		/// <summary>
		/// Common function to set the current analyte and settings.
		/// </summary>
		protected virtual void SetCurrentAnalyte(Analyte an)
		{
			if (an == null)
			{
				return;
			}

			m_anCurrentAnalyte = an;
			var li = new AnalyteListItem(m_anCurrentAnalyte);
			m_appSettings.LastAnalyte = li.ToString();

			//set data collection parameters
			setDataCollectionParameters(m_anCurrentAnalyte);

			//setup reference spectra on chart
			//dset spectra display
			this.ResultList = new Results();
			List<String> analytes = new List<string>();
			if (an is MultiAnalyte)
			{
				MultiAnalyte ma = an as MultiAnalyte;
				foreach (Analyte single in ma.AnalyteList)
				{
					analytes.Add(single.Name);
				}
			}
			else
			{
				analytes.Add(an.Name);
			}

			SpectrumChart.SetAnalyteAnnotation(analytes.ToArray());
			SpectrumChart.ShowReferenceSpectrum(false);
			var strMenuManuals = CommonResources.MenuManuals;
			if (m_anCurrentAnalyte.Manuals?.Count > 0)
			{
				//Create a new menu item if the find returns nothing.
				var manualItems = MainMenuStrip.Items.Find(strMenuManuals, false);
				// A Manuals menu is reused when one exists and created otherwise.
				var manualMenuItem = manualItems?.Count() != 0
						? manualItems[0] as ToolStripMenuItem
						: new ToolStripMenuItem("&" + strMenuManuals) { Name = strMenuManuals };

				manualMenuItem.DropDownItems.Clear();
				if (manualItems?.Count() == 0)
				{	//Insert as second from last item
					// Inserted before the last two top-level items. The menu strip must already
					// hold at least two items.
					MainMenuStrip.Items.Insert(MainMenuStrip.Items.Count - 2, manualMenuItem);
				}

				foreach (Manual manual in m_anCurrentAnalyte.Manuals)
				{
					var tsmi = new ToolStripMenuItem(manual.Title) { Name = manual.Title };
					tsmi.Click += this.ManualItem_Click;
					manualMenuItem.DropDownItems.Add(tsmi);
				}

			}
			else
			{
				// Analytes without manuals remove any Manuals menu left by an earlier analyte.
				foreach (ToolStripMenuItem manualMenuItem in MainMenuStrip.Items.Find(strMenuManuals, false))
				{
					MainMenuStrip.Items.Remove(manualMenuItem);
				}
			}
		}
		private void ManualItem_Click(object sender, EventArgs e)
		{
			if (sender is ToolStripMenuItem tsmi)
			{
				// Manual items are matched by title, and duplicate titles resolve to the last
				// match.
				Manual manual = this.m_anCurrentAnalyte.Manuals?.FindLast(m => m.Title == tsmi.Name);
				if (manual is null) return;

				manual.Display(m_anCurrentAnalyte.PartNumber, Convert.ToDateTime(m_anCurrentAnalyte.Date), false);
			}
		}

		protected virtual void cbContinuous_CheckedChanged(object sender, EventArgs e)
		{
			m_nSpectraToTake = 1;
			// Changing continuous mode resets the count to 1, both in the field and in the
			// internal counter.
			CtrlSpectraCount.Text = "1";
		}

		protected virtual void buttonAbort_Click(object sender, EventArgs e)
		{
			spectrometer.Abort();
			// Both the device abort and token cancellation are needed. The collection loops check
			// only the token before continuing.
			this.SpectrometerCancellationTokenSource.Cancel();
		}

		#endregion

		#region button and chart state mgmt

		protected void DisableSpectrometerButtons()
		{
			this.ChangeSpectrometerButtonState(false);
		}

		protected void EnableSpectrometerButtons()
		{
			this.ChangeSpectrometerButtonState(true);
		}

		/// <summary>
		/// Disable/turn on controls on dataCollection/focus form
		/// </summary>
		/// <param name="bValue"></param>
		protected void ChangeSpectrometerButtonState(bool bValue)
		{
			// While the state is locked, calls are ignored, including the enable call from
			// ResetSpectrometerUI.
			if (m_bLockButtonState)
			{
				return;
			}

			ButtonTakeData.Enabled = bValue;
			// The abort button is always the opposite of the others, usable only while running.
			ButtonAbort.Enabled = !bValue;
			// Keys (Esc) reach the form only through an enabled control with focus, so a run moves
			// the focus off the disabled Take Data button.
			if (!bValue)
			{
				ButtonAbort.Select();
			}
			// The focus button is touched only for focusable spectrometers. Otherwise its state is
			// left as it is.
			if (spectrometer is IFocusableSpectrometer)
			{
				ButtonFocus.Enabled = bValue;
			}
			CbTakeBackground.Enabled = bValue;
			CtrlSpectraCount.Enabled = bValue;
			UdSequenceCount.Enabled = bValue;
			ToolStripFileLabel.Text = "";
		}

		#endregion

		#region Validations

		protected SpectrometerParameters GetFocusParameters()
		{
			if (m_appSettings == null)
				return SpectrometerParameters.GetDefaultFocusParameters();

			// With no override, the analyte's focus settings are used, falling back to defaults.
			if (!m_appSettings.OverrideAnalyteFocusSettings)
				return GetSpectrometerFocusParametersNotOverriden();
			else
				return m_appSettings.GetProgramFocusParameters();
		}

		private SpectrometerParameters GetSpectrometerFocusParametersNotOverriden()
		{
			if (m_anCurrentAnalyte == null || m_anCurrentAnalyte.FocusSettings == null)
				return SpectrometerParameters.GetDefaultFocusParameters();
			else return m_anCurrentAnalyte.FocusSettings;
		}

		protected virtual void m_ctrlIntTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (spectrometer == null)
			{
				return;
			}

			int nMinTime = spectrometer.MinIntegrationTime;
			int nMaxTime = spectrometer.MaxIntegrationTime;

			String msg = String.Format(CommonResources.ValidationIntegrationTime, nMinTime.ToString(), nMaxTime.ToString());
			DataValidation.Integer(sender, e, nMinTime, nMaxTime, msg, ErrorProviderMember);
		}

		protected virtual void m_ctrlDelayTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			int nMinTime = 0;
			int nMaxTime = 120;

			String msg = String.Format(CommonResources.ValidationDelayTime, nMinTime.ToString(), nMaxTime.ToString());
			DataValidation.Integer(sender, e, nMinTime, nMaxTime, msg, ErrorProviderMember);
		}

		protected virtual int GetDelayTime()
		{
			return 0;
		}

		protected virtual void m_ctrlSpectraCount_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			int nMinCount = 1;
			int nMaxCount = 1000;

			String msg = String.Format(CommonResources.ValidationSpectralCount, nMinCount.ToString(), nMaxCount.ToString());
			DataValidation.Integer(sender, e, nMinCount, nMaxCount, msg, ErrorProviderMember);
		}
		#endregion
		#region Common Data Collection

		/// <summary>
		/// This methods starts the data collection process with the spectrometer. It uses spectrometer.RunSpectrometerTask
		/// to run the paramters that have been set in the form (by a subclass). This executes all of what is required for data collection,
		/// including waiting for the spectrometer to be ready then getting the trigger then collecting the data.
		/// </summary>
		protected virtual async Task<bool> StartDataSpectrometerAsync()
		{
			if (!spectrometer.IsCalibrationValid())
			{
				MessageBox.Show(Messages.Error(CommonResources.CalibrationInvalid));
				// -2 marks a failed run. It makes the later branches see no spectra remaining.
				m_nSpectraToTake = -2;
				return false;
			}

			try
			{
				await spectrometer.RunSpectrometerTask(this.ReportProgress, SpectrometerCancellationTokenSource, TakeBackgroundSpectrum);
			}
			catch (Exception ex)
			{
				// A failed acquisition is reported and ends the run, with the count forced
				// negative so no further spectra are started.
				m_nSpectraToTake = -2;
				MessageBox.Show(Messages.Error(ex.Message));
				ResetSpectrometerUI();
				return false;
			}


			spectrometer.AddDataToSequence(m_spectralDataSequence);
			// Counts this spectrum as taken. ReportProgress and the branches below read the new
			// value.
			m_nSpectraToTake--;

			// Forces an update of the chart, results list, and notes list.
			UpdateDisplayWithData(m_spectralDataSequence.m_spectraData.Count);

			// Cancellation is checked first, so an aborted run never recurses and never reaches
			// SaveData.
			if (SpectrometerCancellationTokenSource.IsCancellationRequested)
			{
				ResetSpectrometerUI();
			}

			//restart spectrometer if in continuous mode
			//or there are more spectra to take
			else if (CbContinuous.Checked ||
				this.m_nSpectraToTake > 0)
			{
				// Enforce the background. Not all background options will start out with a background.
				TakeBackgroundSpectrum = !m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan;

				// Critical for a progress bar of 100 at the end of ORC.
				ReportProgress(0);

				try
				{
					// Each further spectrum is taken by a recursive await. A long or continuous
					// run therefore nests one async frame per spectrum until cancellation or the
					// count runs out.
					await StartDataSpectrometerAsync();
				}
				catch
				{
					// -1 stops further recursion levels from starting more spectra after a
					// failure.
					m_nSpectraToTake = -1;
				}
			}
			else if (m_nSpectraToTake == 0)
			{
				// This ProcessResultsList is located here because we don't do any crazy math on the UI
				// to post-process results.

				// Process results list
				this.ProcessResultsList();

				// For a Cancellation, do nothing - just return to normal state;
				if (!SpectrometerCancellationTokenSource.IsCancellationRequested)
				{
					// Prompt to save data in all cases
					await this.SaveData();
				}

				ResetSpectrometerUI();
			}
			else
			{
				ResetSpectrometerUI();
			}

			return true;
		}

		/// <summary>
		/// This methods starts the focus process with the spectrometer. It uses spectrometer.FocusSpectrometerTask
		/// to run the paramters that have been set in the form. This executes all of what is required for focus,
		/// including waiting for the spectrometer to be ready then getting the trigger then collecting the data.
		/// </summary>
		protected async Task<bool> StartFocusSpectrometerAsync()
		{
			if (!spectrometer.IsCalibrationValid())
			{
				MessageBox.Show(Messages.Error(CommonResources.CalibrationInvalid));
				m_nSpectraToTake = -2;
				return false;
			}

			try
			{
				await spectrometer.FocusSpectrometerTask(this.SpectrometerCancellationTokenSource);
			}
			catch
			{
				m_nSpectraToTake = -2;
			}

			// The focus path never decrements m_nSpectraToTake. Repetition therefore continues
			// only while continuous mode is checked, or the count was already positive when focus
			// began.
			spectrometer.AddDataToSequence(m_spectralDataSequence);

			// Forces an update of the chart, results list, and notes list.
			UpdateDisplayWithData(m_spectralDataSequence.m_spectraData.Count);

			if (SpectrometerCancellationTokenSource.IsCancellationRequested)
			{
				ResetSpectrometerUI();
			}
			else if (CbContinuous.Checked ||
					this.m_nSpectraToTake > 0)
			{
				// Enforce the background. Not all background options will start out with a background.
				TakeBackgroundSpectrum = !m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan;

				try
				{
					await StartFocusSpectrometerAsync();
				}
				catch
				{
					m_nSpectraToTake = -1;
				}
			}
			else
			{
				ResetSpectrometerUI();
			}

			return true;
		}

		/// <summary>
		/// If we need to update the UI in a common way, this is an auxillary method for that.
		/// </summary>
		/// <param name="displayNumber">A new spectra number to display</param>
		/// <param name="concentration">The concentration used for the overlays</param>
		protected virtual void UpdateDisplayWithData(int displayNumber, double concentration = 0.0)
		{
			m_nDisplaySpectrum = displayNumber;

			// Overlays are redrawn during collection only when the setting is on. They use the
			// concentration passed in, 0 by default.
			if (m_appSettings.OverlaySpectrumDuringFocus)
			{
				this.ShowDataVisualizationOverlays(concentration);
			}

			UpdateSpectrumChart();
			UpdateResults();
			UpdateNotes();
		}

		/// <summary>
		/// Changes the UI state due to the spectrometer change to non-running state
		/// </summary>
		protected virtual void ResetSpectrometerUI()
		{
			ToolStripProgressBar.Value = 100;

			EnableSpectrometerButtons();
			// The background option returns to the analyte default. The collection loop may have
			// changed it between spectra.
			TakeBackgroundSpectrum = m_anCurrentAnalyte.SpectrometerSettings.TakeBackgroundScans;
			ButtonTakeData.Select();
			ToolStripFileLabel.Text = "";
			m_strReportFileName = string.Empty;
			m_bFocusing = false;
			TimerProgress.Stop();
		}

		/// <summary>
		/// This method controls the final processing of the resultlist.
		/// </summary>
		protected virtual void ProcessResultsList()
		{
			var averageSummary = ResultList.ToString(true, m_appSettings.SignificantDigits);
			CtrlNotes.AppendText("** Average (" + m_anCurrentAnalyte.Units + "):" + Environment.NewLine);

			CtrlNotes.AppendText(averageSummary);

			var fitSummary = ResultList.ToString(false, m_appSettings.SignificantDigits).Trim();
			// The fit summary is stored on the sequence only when it is a number, so a "NaN" never
			// replaces a value set earlier.
			if (fitSummary != "NaN")
				m_spectralDataSequence.m_strFitConc = fitSummary;

			string strOutOfRange = ResultList.GetOutOfRangeErrorWarnings();

			if (!String.IsNullOrEmpty(strOutOfRange))
			{
				CtrlNotes.AppendText(strOutOfRange);
			}

			CtrlNotes.ScrollToCaret();
         
            string selectedAnalyteKey;
            if (m_anCurrentAnalyte is MultiAnalyte multiAnalyte)
            {
                // m_nSelectedAnalyte must index into AnalyteList. AnalyteChange sets it from
                // FindIndex, which yields -1 when no name matches.
                selectedAnalyteKey = multiAnalyte.AnalyteList[m_nSelectedAnalyte].Name;
            }
            else
            {
                selectedAnalyteKey = m_anCurrentAnalyte.Name;
            }

            // Overlays use the scaled average of the selected analyte, the same value
            // AnalyteChange computes.
            var average = ResultList.Average(selectedAnalyteKey) * ResultList.Scale(selectedAnalyteKey);
			ShowDataVisualizationOverlays(average);
        }

        #endregion

        #region Data Processing

        /// <summary>
        /// Take the given sequence and get the processed data at the displayed spectrometer
        /// Note that for raman we take a background at focus so we don't have to take a background say for 785
        /// Displayed spectra starts at 1
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="nSpectrumNumber"></param>
        /// <returns>A processed sequence</returns>
        public virtual List<double> GetProcessedDataForDisplay(Sequence sequence, int nSpectrumNumber)
        {
            List<double> processedData = new List<double>();

            //This method can be called before the sequence has been collected.
            if (sequence == null || sequence.m_spectraData.Count == 0)
            {
                return null;
            }

            // Only the first spectrum is tested for data. An empty first spectrum returns an empty
            // list, while a null or empty sequence returns null.
            if (sequence.m_spectraData[0].m_sData.Count() > 0)
            {
                // nSpectrumNumber is zero-based here. UpdateSpectrumChart passes the one-based
                // display number minus 1.
                Sequence spectra = sequence.Take(nSpectrumNumber);

                // The as-cast yields null if the set is not a SpectralFilter. Overrides must
                // return a type that casts.
                var filterSet = GetDisplaySpectralFilterSet() as SpectralFilter;
                filterSet.Process(spectra);

                // The last processed spectrum is the one at the requested position.
                Spectrum output = filterSet.output.m_spectraData.Last();
                processedData = output.m_sData;
            }

            return processedData;
        }

        protected virtual SpectralFilterSet GetDisplaySpectralFilterSet()
        {
            SpectralFilterSet filterSet = new SpectralFilterSet();
            filterSet.Add(new BackgroundSubtractionFilter());
            // Savitzky-Golay smoothing runs after background subtraction, so the smoothing applies
            // to the subtracted signal.
            filterSet.Add(new SavitskyGolayFilter(0, 2, 5));
        
            return filterSet;
        }

        public virtual SequenceMetadata GetUIMetadata()
        {
            string analyteVersion = m_anCurrentAnalyte.Version;
            var metadata = new SequenceMetadata();
            metadata.AddNonEmpty("analyte_version", analyteVersion);
            return metadata;
        }

        #endregion

        #region File Output

        /// <summary>
        /// This method is called when the user has collected a "sequence" of data and needs to save the spectras.
        /// </summary>
        /// <returns>True if the user did not cancel this operation, false otherwise</returns>
        public virtual async Task<bool> SaveData()
        {
            m_spectralDataSequence.m_strCartridgeNum = m_strCartridgeNumber;
            m_spectralDataSequence.m_strNotes = CtrlNotes.Text;

            //gather notes for file use
            List<string> strNotes = new List<string>();

            using (var notesDialog = new NotesEntryDialog(m_dbTestFlag))
            {
                notesDialog.ShowDialog();
                
                // Save the user's description
                strNotes.Add("Summary: " + notesDialog.m_ctrlTextBox.Text);
                strNotes.Add(Environment.NewLine);

                if (notesDialog.m_cbSaveToDatabase.Checked)
                {
                    // Save the user's description and experiment notes
                    m_spectralDataSequence.m_strDbNotes = 
                        notesDialog.m_ctrlTextBox.Text + 
                        Environment.NewLine + 
                        CtrlNotes.Text;

                    //changed upload process to asyncronous call
                    await Task.Run(new Action(() => WriteDataToDatabase(m_spectralDataSequence.DeepCopy())));
                }
            }

            strNotes.Add($"Collected with ORC version {Application.ProductVersion} on {spectrometer}");
            // Reads the first spectrum, so the sequence must not be empty when saving.
            strNotes.Add($"Exposure Time: {m_spectralDataSequence.m_spectraData[0].m_nIntegrationTime} ms");
            strNotes.Add("Notes: " + CtrlNotes.Text);
            strNotes.Add("Cartridge: " + m_strCartridgeNumber);
            strNotes.Add("Analyte Version: " + m_anCurrentAnalyte.Version);

            ToolStripFileLabel.Text = CommonResources.StatusBarSavingData;

            string strFname = m_spectralDataSequence.SerializeAll(m_strUserDataPath, strNotes, m_strCartridgeNumber);

            ToolStripFileLabel.Text = String.Format(CommonResources.StatusBarDataSaved, strFname); //use new file naming sequence with unique name

            return true;
        }

        protected virtual void WriteDataToDatabase(Sequence seq)
        {

        }

        #endregion

        #region UI Data Handling

        /// <summary>
        /// This method updates the chart and numeric count object based on the current state of the other controls.
        /// </summary>
        protected virtual void UpdateSpectrumChart()
        {
            if (m_spectralDataSequence.m_spectraData.Count() > 0)
            {
                UdSequenceCount.Maximum = m_spectralDataSequence.m_spectraData.Count();
                // Value must lie within 0..Maximum. m_nDisplaySpectrum is one-based and at most
                // the spectrum count here.
                UdSequenceCount.Value = m_nDisplaySpectrum;

                // Get data only for selected spectrum.
                List<double> spData = GetProcessedDataForDisplay(m_spectralDataSequence, m_nDisplaySpectrum - 1);

                SpectrumChart.UpdateSeries("processed", spData, null, m_spectralDataSequence.m_nWavenumbers);
            }
        }

        /// <summary>
        /// This methods processes the result list and updates that UI based on that result.
        /// </summary>
        protected virtual void UpdateResults()
        {
            if (m_anCurrentAnalyte == null)
            {
                return;
            }

            // While focusing, results are neither added nor shown unless the setting allows it.
            if (m_bFocusing && !m_appSettings.DisplayResultsDuringFocus)
            {
                return;
            }


            // A copy of the analyte is stored with each result, so later changes to the current
            // analyte don't alter past results.
            this.ResultList.Add(m_anCurrentAnalyte.DeepCopy(), m_spectralDataSequence.Last());
        }

        /// <summary>
        /// This method updates the notes. It's called periodically by the timer tick handler as well as a result of other controllers.
        /// </summary>
        protected virtual void UpdateNotes()
        {
            if (m_spectralDataSequence == null || m_anCurrentAnalyte == null)
            {
                return;
            }

            if (m_bFocusing && !m_appSettings.DisplayResultsDuringFocus)
            {
                return;
            }

            // The flags string sets which fields the analyte's ToString writes.
            string flags = m_appSettings.DisplayResultsDuringFocus ? "O" : "ONR";

            foreach (var analyteResult in this.ResultList.LastItemsAdded)
            {
                CtrlNotes.SelectionStart = CtrlNotes.Text.Length;
                // Invalid results are shown in dark red.
                CtrlNotes.SelectionColor = analyteResult.analyte.IsValid() ? System.Drawing.Color.Black : System.Drawing.Color.DarkRed;
                CtrlNotes.AppendText(String.Format("({0}) {1}{2}", m_spectralDataSequence.Count, analyteResult.analyte.ToString(flags, true), Environment.NewLine));
            }

            CtrlNotes.ScrollToCaret();
        }

        #endregion

        #region Events

        protected virtual void numericUpDownSeqCount_ValueChanged(object sender, EventArgs e)
        {
            // Clamps the value to 1..count. With no spectra, the second clamp leaves it at 1.
            if (UdSequenceCount.Value > m_spectralDataSequence.m_spectraData.Count())
            {
                UdSequenceCount.Value = m_spectralDataSequence.m_spectraData.Count();
            }
            if (UdSequenceCount.Value < 1)
            {
                UdSequenceCount.Value = 1;
            }

            m_nDisplaySpectrum = (int)UdSequenceCount.Value;
        }

        protected virtual void numericUpDownSeqCount_MouseClick(object sender, MouseEventArgs e)
        {
            UpdateSpectrumChart();
        }

        protected virtual void chartSpectrum_Click(object sender, EventArgs e)
        {
            UpdateSpectrumChart();
        }

        protected virtual void AnalyteChange(object sender, EventArgs e)
        {
			var analyte = m_anCurrentAnalyte as MultiAnalyte;

			if (analyte is MultiAnalyte)
			{
				string selected = (string)SpectrumChart.m_cbAnalyteAnnotationDropdown.SelectedItem;
				if (string.IsNullOrEmpty(selected))
				{
					return;
				}

				// The index drives the overlays and ProcessResultsList. If no name matches it
				// becomes -1 and Find below returns null.
				m_nSelectedAnalyte = analyte.AnalyteList.FindIndex(a => a.Name == selected);

				var selectedAnalyte = analyte.AnalyteList.Find(a => a.Name == selected);
				var average = ResultList.Average(selectedAnalyte.Name) * ResultList.Scale(selectedAnalyte.Name);

				ShowDataVisualizationOverlays(average);
			}
        }
        protected void ShowDataVisualizationOverlays(double concentration)
        {
            var referenceSpectraDataVisualizationOverlay = new ReferenceSpectraDataVisualizationOverlay(this.SpectrumChart, m_anCurrentAnalyte, m_nSelectedAnalyte, m_nDisplaySpectrum, concentration);
            referenceSpectraDataVisualizationOverlay.Execute(m_spectralDataSequence);

            var pointsOfInterestDataVisualizationOverlay = new PointsOfInterestDataVisualizationOverlay(this.SpectrumChart, m_anCurrentAnalyte, m_nSelectedAnalyte, m_nDisplaySpectrum, concentration);
            pointsOfInterestDataVisualizationOverlay.Execute(m_spectralDataSequence);
        }
        #endregion

        #region Application Code

        protected virtual void MainForm_LocationChanged(object sender, EventArgs e)
        {
        }

        protected virtual void m_timerProgress_Tick(object sender, EventArgs e)
        {
            //N secs per acquisition guess at 100 times per second 1000ms/N

            int nPercentPerTick = 100000 / m_nEstimatedMilliseconds; // This is an artificial incrementation so it should be less than ToolStripProgressBar.Maximum

            // The step is only added while the sum stays under Maximum, so the timer alone never
            // fills the bar. The final 100 is set by ResetSpectrometerUI.
            if ((ToolStripProgressBar.Value + nPercentPerTick) < ToolStripProgressBar.Maximum)
            {
                ToolStripProgressBar.Value += nPercentPerTick;
            }
        }

        protected void ReportProgress(int nValue)
        {
            // we need to take into account that we've taken some spectra
            // If we've taken 2 out of 5 spectra, that's 40% up front.
            int nPreviousSpectraPercent = (100 * (m_nStartingSpectraToTake - m_nSpectraToTake)) / m_nStartingSpectraToTake;
            // The current spectrum's 0..100 progress is scaled to its share of the run. Example:
            // value 50 with 5 spectra adds 10, so the bar shows 50.
            int nInternalPercentage = nValue / m_nStartingSpectraToTake;

            // In continuous mode, or when more spectra remain than the run started with, the bar
            // is held at 0 rather than given a percent that could exceed 100.
            ToolStripProgressBar.Value = ((CbContinuous.Checked || m_nStartingSpectraToTake < m_nSpectraToTake) ? ToolStripProgressBar.Value = 0 : ToolStripProgressBar.Value = nPreviousSpectraPercent + nInternalPercentage);
        }

        protected virtual void BaseControllerForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape cancels only the token. The device is not aborted, so the spectrum in
                // progress still completes.
                this.SpectrometerCancellationTokenSource.Cancel();
            }
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseControllerForm));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "BaseControllerForm";
            this.ResumeLayout(false);
        }

        #endregion

    }
}
