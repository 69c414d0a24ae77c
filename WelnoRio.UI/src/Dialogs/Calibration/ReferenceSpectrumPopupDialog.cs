using System.Drawing;
using System.Windows.Forms;

namespace WelnoRio.UI.Dialogs.Calibration
{
    /// <summary>
    /// A borderless window beside the calibration dialog showing the standard's reference
    /// spectrum picture.
    /// </summary>
    public class ReferenceSpectrumPopupDialog : Form
    {
        private readonly PictureBox m_pictureReference = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };

        public ReferenceSpectrumPopupDialog(Image image)
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Controls.Add(m_pictureReference);
            SetImage(image);
        }

        /// <summary>
        /// Shows the image at its own size.
        /// </summary>
        public void SetImage(Image image)
        {
            m_pictureReference.Image = image;
            if (image != null)
                this.ClientSize = image.Size;
        }
    }
}
