/*
 * Lists the entries of a LibraryMatching in the order MatchingSpectra yields them, numbered from
 * 1, with each entry's HQI attribute text shown as stored. The window title carries the matching's
 * name.
 */
using System.Windows.Forms;
using WelnoRio.Analysis.LibraryAnalysis;

namespace WelnoRio.RamanController {
    /// <summary>
    /// Library > Analyze: the library entries ranked by their hit quality index against the
    /// displayed spectrum, best match first.
    /// </summary>
    public class LibraryMatchingResultsDialog : Form {
        private ListView m_lvResults;
        private Button m_buttonOK;

        public LibraryMatchingResultsDialog(LibraryMatching matching) {
            InitializeComponent();
            Text = "Library matching: " + matching.Name;
            int nRank = 1;
            foreach (var cs in matching.MatchingSpectra) {
                // nRank++ returns the current rank and then advances it, so the first row is 1.
                m_lvResults.Items.Add(new ListViewItem(new[] { (nRank++).ToString(), cs.Name, cs.Attributes["HQI"] }));
            }
        }

        private void InitializeComponent() {
            this.m_lvResults = new ListView();
            this.m_buttonOK = new Button();
            this.SuspendLayout();
            // 
            // m_lvResults
            // 
            this.m_lvResults.Columns.Add("#", 40);
            this.m_lvResults.Columns.Add("Spectrum", 260);
            this.m_lvResults.Columns.Add("HQI", 80);
            this.m_lvResults.FullRowSelect = true;
            this.m_lvResults.GridLines = true;
            this.m_lvResults.Location = new System.Drawing.Point(12, 12);
            this.m_lvResults.Name = "m_lvResults";
            this.m_lvResults.Size = new System.Drawing.Size(400, 260);
            this.m_lvResults.View = View.Details;
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.DialogResult = DialogResult.OK;
            this.m_buttonOK.Location = new System.Drawing.Point(337, 282);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(75, 28);
            this.m_buttonOK.Text = "&OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            // 
            // LibraryMatchingResultsDialog
            // 
            this.AcceptButton = this.m_buttonOK;
            this.ClientSize = new System.Drawing.Size(424, 322);
            this.Controls.Add(this.m_lvResults);
            this.Controls.Add(this.m_buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LibraryMatchingResultsDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
