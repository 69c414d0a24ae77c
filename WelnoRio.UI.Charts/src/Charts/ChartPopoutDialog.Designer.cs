namespace WelnoRio.UI.Charts
{
    public class ChartPopoutDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /**
         *   PROPERTIES
         */
        private PopoutableChart DisplayChart { get; set; }

        /// <summary>
        /// Constructor for the <see cref="ChartPopoutDialog"/> class.
        /// </summary>
        public ChartPopoutDialog(PopoutableChart chart)
        {
            InitializeComponent();
            DisplayChart = chart;
            DisplayChart.Parent = this;
            DisplayChart.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add(DisplayChart);
            Text = chart.PopoutTitle;
            IPopoutableChart pChart = DisplayChart as IPopoutableChart;
            if (pChart != null)
            {
                // If the chart is a popoutable chart, get the button
                // Disabled buttons do not allow "click" events, which might have caused confusion/errors otherwise
                pChart.PopoutButton.Reposition();
                pChart.PopoutButton.Enabled = false;
                pChart.PopoutButton.Visible = false;
            }
        }

        private void ChartPopoutDialog_Load(object sender, System.EventArgs e)
        {
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
        }

        private void ChartPopoutDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Re-enable their buttons
            IPopoutableChart pChart = DisplayChart as IPopoutableChart;
            if (pChart != null)
            {
                pChart.PopoutButton.Enabled = true;
                pChart.PopoutButton.Visible = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // ChartPopoutDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1894, 1314);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ChartPopoutDialog";
            this.Text = "ChartPopoutDialog";
            this.TopMost = true;
            this.FormClosing += ChartPopoutDialog_FormClosing;
            this.Load += ChartPopoutDialog_Load;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
