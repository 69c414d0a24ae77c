/*
 * A ListBox whose Add stores each Metadata as its ToString text, so the items hold strings, not
 * the Metadata objects. Dispose releases the components container only when one is present.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelnoRio.DataStructures;

namespace WelnoRio.UI
{
    public class MetadataListBox : ListBox
    {
        private IContainer components;

        public MetadataListBox()
        {
            this.InitializeComponent();
        }

        public int Add(Metadata meta)
        {
            return Items.Add(meta.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MetadataListBox
            // 
            this.Name = "MetadataListBox";
            this.Size = new System.Drawing.Size(379, 236);
            this.ResumeLayout(false);

        }
    }
}
