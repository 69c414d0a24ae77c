using System.Windows.Forms;

namespace WelnoRio.UI
{
    /// <summary>
    /// The help window beside the main window for the current analyte.
    /// </summary>
    public class AnalyteHelpDialog : Form
    {
        public AnalyteHelpDialog(int nWidth, int nHeight)
        {
            this.Size = new System.Drawing.Size(nWidth, nHeight);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.ShowInTaskbar = false;
            this.Text = "Analyte Help";
        }
    }
}
