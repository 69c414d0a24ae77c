/*
 * Entry dialog that adds a drop-down list of mass and volume unit names beside the inherited entry
 * box and reports the chosen name through Unit, with the metadata drop-down button kept hidden.
 */
using System.Linq;
using System.Windows.Forms;
using WelnoRio.Helpers;

namespace WelnoRio.UI
{
    /// <summary>
    /// An information entry dialog for units of quantity.
    /// </summary>
    public class QuantityUnitsEntryDialog : InformationEntryDialogBox
    {
        #region Fields  (2) 

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox m_cbUnits;

        #endregion Fields 
        #region Constructors (1) 

        public QuantityUnitsEntryDialog()
        {
            this.InitializeComponent();
            MetadataDropdownButtonVisible = false;

            // Mass units are listed before volume units; as a DropDownList, Unit is one of these
            // names or empty until one is chosen.
            this.m_cbUnits.Items.AddRange(Units.Mass.Keys.ToArray());
            this.m_cbUnits.Items.AddRange(Units.Volume.Keys.ToArray());
        }

        #endregion Constructors 
        #region Properties  (2) 

        /// <summary>
        /// The getter reports false and the setter passes false to the base whatever it is given,
        /// so the true assigned in InitializeComponent still leaves the button hidden.
        /// </summary>
        public override bool MetadataDropdownButtonVisible
        {
            get => false;
            set
            {
                base.MetadataDropdownButtonVisible = false;
            }
        }

        public string Unit => m_cbUnits.Text;

        #endregion Properties 
        #region Methods (2) 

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
            this.m_cbUnits = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_ctrlEntryBox
            // 
            this.m_ctrlEntryBox.Size = new System.Drawing.Size(438, 35);
            // 
            // m_cbUnits
            // 
            this.m_cbUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbUnits.FormattingEnabled = true;
            this.m_cbUnits.Location = new System.Drawing.Point(488, 109);
            this.m_cbUnits.Name = "m_cbUnits";
            this.m_cbUnits.Size = new System.Drawing.Size(182, 37);
            this.m_cbUnits.TabIndex = 8;
            // 
            // QuantityUnitsEntryDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(14F, 29F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(711, 258);
            this.Controls.Add(this.m_cbUnits);
            MetadataDropdownButtonVisible = true;
            this.Name = "QuantityUnitsEntryDialog";
            this.Text = "QuantityUnitsEntryDialog";
            this.Controls.SetChildIndex(this.m_ctrlEntryBox, 0);
            this.Controls.SetChildIndex(this.m_cbUnits, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Methods 
    }
}
