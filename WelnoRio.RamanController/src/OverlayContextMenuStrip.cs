using System.Windows.Forms;

namespace WelnoRio.RamanController {
    /// <summary>
    /// The menu of an overlay's toolbar button; m_strName is the overlay it acts on.
    /// </summary>
    public class OverlayContextMenuStrip : ContextMenuStrip {
        public string m_strName;

        public void Add(ToolStripItem item) {
            Items.Add(item);
        }
    }
}
