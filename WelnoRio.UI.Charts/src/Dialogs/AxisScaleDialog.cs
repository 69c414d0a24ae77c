/*
 * Lets the user enter a minimum and maximum axis limit as whole numbers. The caller assigns m_nMin
 * and m_nMax before showing the dialog, the Load handler copies them into two text boxes, and the
 * OK button's Click handler parses both boxes back into those fields. The caller reads the fields
 * after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoRio.UI.Dialogs
{
    public class AxisScaleDialog : Form
    {
        /// <summary>
        /// Defaults shown unless the caller sets them; after OK both hold whole numbers.
        /// </summary>
        public double m_nMin = 300;
        public double m_nMax = 2000;

        public int m_nSpectrometerMin = 0;
        public int m_nSpectrometerMax = 0;

        private IContainer components = null;
        private GroupBox groupBox1;
        private Label label2;
        private Label label1;
        private TextBox m_ctrlXMax;
        private TextBox m_ctrlXMin;
        private Button buttonOK;

        public AxisScaleDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load runs when the dialog is shown, so values the caller assigns to m_nMin and m_nMax
        /// beforehand appear in the boxes.
        /// </summary>
        private void AxisScaleDialog_Load(object sender, EventArgs e)
        {
            // A fractional value such as 12.5 shows as "12.5" and, if left unedited, is stored as
            // 0 on OK.
            m_ctrlXMax.Text = m_nMax.ToString();
            m_ctrlXMin.Text = m_nMin.ToString();
        }

        /// <summary>
        /// Text int.TryParse rejects, such as "12.5" or an empty box, leaves the out value at 0, so
        /// that limit is stored as zero.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            int nMax;
            int.TryParse(m_ctrlXMax.Text, out nMax);

            int nMin;
            int.TryParse(m_ctrlXMin.Text, out nMin);

            m_nMax = nMax;
            m_nMin = nMin;
        }

        private void m_ctrlXMin_Validating(object sender, CancelEventArgs e)
        {
            ValidateScale(sender);
        }

        private void m_ctrlXMax_Validating(object sender, CancelEventArgs e)
        {
            ValidateScale(sender);
        }

        /// <summary>
        /// True only when the sender is a TextBox whose text int.TryParse accepts.
        /// </summary>
        private bool ValidateScale(object sender)
        {
            // The as cast yields null for any sender that is not a TextBox, giving false instead
            // of throwing.
            TextBox ctrl = sender as TextBox;
            if (ctrl == null)
                return false;

            int nPos = 0;

            return int.TryParse(ctrl.Text, out nPos);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // base.Dispose releases the controls added to the form, while components holds any
            // other designer-owned parts.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting DialogResult.OK on the button closes the dialog with OK after its Click handler
        /// runs. AcceptButton lets Enter press that button.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AxisScaleDialog));
            this.groupBox1 = new GroupBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.m_ctrlXMax = new TextBox();
            this.m_ctrlXMin = new TextBox();
            this.buttonOK = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.m_ctrlXMax);
            this.groupBox1.Controls.Add(this.m_ctrlXMin);
            this.groupBox1.Location = new Point(24, 38);
            this.groupBox1.Margin = new Padding(6, 6, 6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(6, 6, 6, 6);
            this.groupBox1.Size = new Size(326, 156);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Axis Range";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(22, 92);
            this.label2.Margin = new Padding(6, 0, 6, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(104, 25);
            this.label2.TabIndex = 3;
            this.label2.Text = "Maximum";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(22, 42);
            this.label1.Margin = new Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(98, 25);
            this.label1.TabIndex = 2;
            this.label1.Text = "Minimum";
            // 
            // m_ctrlXMax
            // 
            this.m_ctrlXMax.Location = new Point(138, 87);
            this.m_ctrlXMax.Margin = new Padding(6, 6, 6, 6);
            this.m_ctrlXMax.Name = "m_ctrlXMax";
            this.m_ctrlXMax.Size = new Size(118, 31);
            this.m_ctrlXMax.TabIndex = 1;
            this.m_ctrlXMax.Validating += new CancelEventHandler(this.m_ctrlXMax_Validating);
            // 
            // m_ctrlXMin
            // 
            this.m_ctrlXMin.Location = new Point(138, 37);
            this.m_ctrlXMin.Margin = new Padding(6, 6, 6, 6);
            this.m_ctrlXMin.Name = "m_ctrlXMin";
            this.m_ctrlXMin.Size = new Size(118, 31);
            this.m_ctrlXMin.TabIndex = 0;
            this.m_ctrlXMin.Validating += new CancelEventHandler(this.m_ctrlXMin_Validating);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(24, 215);
            this.buttonOK.Margin = new Padding(6, 6, 6, 6);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(326, 60);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // AxisScaleDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(12F, 25F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(395, 298);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBox1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(6, 6, 6, 6);
            this.Name = "AxisScaleDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Axis Scales";
            this.Load += new EventHandler(this.AxisScaleDialog_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
