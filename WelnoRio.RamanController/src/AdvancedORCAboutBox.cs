using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WelnoRio.RamanController {
    /// <summary>
    /// Help > About: the program's name, the version text it is given, its description and
    /// copyright.
    /// </summary>
    public class AdvancedORCAboutBox : Form {
        private Label m_labelProduct;
        private Label m_labelVersion;
        private Label m_labelDescription;
        private Label m_labelCopyright;
        private Button m_buttonOK;

        public AdvancedORCAboutBox(string strVersion) {
            InitializeComponent();
            Assembly assembly = Assembly.GetExecutingAssembly();
            Text = "About " + Application.ProductName;
            m_labelProduct.Text = Application.ProductName;
            m_labelVersion.Text = strVersion;
            // If the assembly lacks either attribute, ?. yields null and that label stays blank.
            m_labelDescription.Text = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
            m_labelCopyright.Text = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }

        private void InitializeComponent() {
            this.m_labelProduct = new Label();
            this.m_labelVersion = new Label();
            this.m_labelDescription = new Label();
            this.m_labelCopyright = new Label();
            this.m_buttonOK = new Button();
            this.SuspendLayout();
            // 
            // m_labelProduct
            // 
            this.m_labelProduct.AutoSize = true;
            this.m_labelProduct.Font = new Font(this.Font, FontStyle.Bold);
            this.m_labelProduct.Location = new Point(12, 12);
            this.m_labelProduct.Name = "m_labelProduct";
            // 
            // m_labelVersion
            // 
            this.m_labelVersion.AutoSize = true;
            this.m_labelVersion.Location = new Point(12, 38);
            this.m_labelVersion.Name = "m_labelVersion";
            // 
            // m_labelDescription
            // 
            this.m_labelDescription.Location = new Point(12, 64);
            this.m_labelDescription.Name = "m_labelDescription";
            this.m_labelDescription.Size = new Size(336, 40);
            // 
            // m_labelCopyright
            // 
            this.m_labelCopyright.AutoSize = true;
            this.m_labelCopyright.Location = new Point(12, 110);
            this.m_labelCopyright.Name = "m_labelCopyright";
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.DialogResult = DialogResult.OK;
            this.m_buttonOK.Location = new Point(273, 136);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new Size(75, 28);
            this.m_buttonOK.Text = "&OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            // 
            // AdvancedORCAboutBox
            // 
            this.AcceptButton = this.m_buttonOK;
            this.CancelButton = this.m_buttonOK;
            this.ClientSize = new Size(360, 176);
            this.Controls.Add(this.m_labelProduct);
            this.Controls.Add(this.m_labelVersion);
            this.Controls.Add(this.m_labelDescription);
            this.Controls.Add(this.m_labelCopyright);
            this.Controls.Add(this.m_buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedORCAboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
