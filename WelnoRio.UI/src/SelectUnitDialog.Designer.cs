namespace WelnoRio.UI
{
    partial class SelectUnitDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectUnitDialog));
            this.m_comboBoxAvailableUnits = new System.Windows.Forms.ComboBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelUnitsType = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_comboBoxAvailableUnits
            // 
            this.m_comboBoxAvailableUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxAvailableUnits.FormattingEnabled = true;
            this.m_comboBoxAvailableUnits.Location = new System.Drawing.Point(250, 39);
            this.m_comboBoxAvailableUnits.Name = "m_comboBoxAvailableUnits";
            this.m_comboBoxAvailableUnits.Size = new System.Drawing.Size(374, 33);
            this.m_comboBoxAvailableUnits.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(443, 100);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(181, 87);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // labelUnitsType
            // 
            this.labelUnitsType.AutoSize = true;
            this.labelUnitsType.Location = new System.Drawing.Point(24, 42);
            this.labelUnitsType.Name = "labelUnitsType";
            this.labelUnitsType.Size = new System.Drawing.Size(70, 25);
            this.labelUnitsType.TabIndex = 2;
            this.labelUnitsType.Text = "label1";
            this.labelUnitsType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SelectUnitDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(646, 213);
            this.Controls.Add(this.labelUnitsType);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.m_comboBoxAvailableUnits);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SelectUnitDialog";
            this.Text = "Select Units";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectUnitDialog_FormClosing);
            this.Load += new System.EventHandler(this.SelectUnitDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox m_comboBoxAvailableUnits;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelUnitsType;
    }
}
