using System.Linq;
using System.Windows.Forms;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Helpers;

namespace WelnoRio.UI
{
    /// <summary>
    /// The results grid of the main window: a column per analyte, a row per measured spectrum and
    /// a final row with the averages, each in the analyte's units with the set significant digits.
    /// </summary>
    public class ResultsView : UserControl
    {
        private DataGridView m_gridResults;
        private string[] m_strAnalyteNames = new string[0];
        private int m_nSignificantDigits = 2;

        public ResultsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One column per analyte name; the rows are cleared.
        /// </summary>
        public void SetAnalyte(Analyte an)
        {
            m_strAnalyteNames = an?.GetNameArray() ?? new string[0];
            m_gridResults.Rows.Clear();
            m_gridResults.Columns.Clear();
            m_gridResults.Columns.Add("spectrum", "#");
            foreach (var strName in m_strAnalyteNames)
            {
                string strUnits = (an as MultiAnalyte)?.AnalyteList.FirstOrDefault(a => a.Name == strName)?.Units ?? an.Units;
                m_gridResults.Columns.Add(strName, strName + " (" + strUnits + ")");
            }
        }

        public void SetSignificantDigits(int nDigits)
        {
            m_nSignificantDigits = nDigits;
        }

        public void ClearRows()
        {
            m_gridResults.Rows.Clear();
        }

        /// <summary>
        /// A row for the results added last: the scaled concentration, or the error of a failed
        /// analysis.
        /// </summary>
        public void AddResultLineItem(Results results)
        {
            var cells = m_strAnalyteNames.Select(strName =>
            {
                var result = results.LastItemsAdded.FirstOrDefault(r => r.analyte.Name == strName);
                if (result == null)
                    return "";
                return string.IsNullOrEmpty(result.error) ? Format(result.concentration * result.analyte.Scale()) : result.error;
            });
            m_gridResults.Rows.Add(new object[] { (m_gridResults.Rows.Count + 1).ToString() }.Concat(cells).ToArray());
        }

        /// <summary>
        /// The row of averages over all results.
        /// </summary>
        public void AddFinalResult(Results results)
        {
            var cells = m_strAnalyteNames.Select(strName => Format(results.Average(strName) * results.Scale(strName)));
            m_gridResults.Rows.Add(new object[] { CommonResources.Average }.Concat(cells).ToArray());
        }

        private string Format(double dblValue)
        {
            return double.IsNaN(dblValue) ? "-" : dblValue.ToStringWithSignificantFigures(m_nSignificantDigits);
        }

        private void InitializeComponent()
        {
            this.m_gridResults = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridResults)).BeginInit();
            this.SuspendLayout();
            // 
            // m_gridResults
            // 
            this.m_gridResults.AllowUserToAddRows = false;
            this.m_gridResults.AllowUserToDeleteRows = false;
            this.m_gridResults.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.m_gridResults.BackgroundColor = System.Drawing.SystemColors.Window;
            this.m_gridResults.Dock = DockStyle.Fill;
            this.m_gridResults.Name = "m_gridResults";
            this.m_gridResults.ReadOnly = true;
            this.m_gridResults.RowHeadersVisible = false;
            // 
            // ResultsView
            // 
            this.Controls.Add(this.m_gridResults);
            this.Name = "ResultsView";
            ((System.ComponentModel.ISupportInitialize)(this.m_gridResults)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
