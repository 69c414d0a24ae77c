/*
 * Collects one line of text and an optional set of metadata rows. Callers set m_strTitle,
 * m_strHeader and m_strEditBox before showing the dialog. OnLoad copies them into the form,
 * keeping the designer text wherever a field is null. OK validates the entry and, only if it
 * passes, writes it back to m_strEditBox and closes with OK; Cancel closes without touching it.
 * The ▼/▲ button toggles the metadata panel and resizes the form to fit it.
 */
using System;
using System.Windows.Forms;
using WelnoRio.Base;

namespace WelnoRio.UI
{
    /// <summary>
    /// Asks for one line of information (the cartridge serial number) and, in a region opened by
    /// the ▼ button, the user's metadata. OK refuses an empty entry or one longer than the
    /// maximum length.
    /// </summary>
    public class InformationEntryDialogBox : Form
    {
        public string m_strTitle;
        public string m_strHeader;
        public string m_strEditBox;

        protected TextBox m_ctrlEntryBox;
        private Label m_labelHeader;
        private Button m_buttonOK;
        private Button m_buttonCancel;
        private Button m_buttonMetadataDropdown;
        private MetadataListViewPanel m_panelMetadata;
        private ErrorProvider m_errorProvider;

        /// <summary>
        /// This stays int.MaxValue with the parameterless constructor, so only the empty check
        /// applies there.
        /// </summary>
        private readonly int m_nMaxLength = int.MaxValue;
        private readonly string m_strTooLongMessage;
        private bool m_bMetadata;

        public InformationEntryDialogBox()
        {
            InitializeComponent();
            UpdateMetadataRegion();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist before the metadata list
        /// is filled.
        /// </summary>
        public InformationEntryDialogBox(int nMaxLength, string strTooLongMessage, SequenceMetadata metadata) : this()
        {
            m_nMaxLength = nMaxLength;
            m_strTooLongMessage = strTooLongMessage;
            if (metadata != null)
                m_panelMetadata.m_lvMetadata.Add(metadata.Items);
        }

        public virtual bool MetadataDropdownButtonVisible
        {
            get => m_buttonMetadataDropdown.Visible;
            set => m_buttonMetadataDropdown.Visible = value;
        }

        /// <summary>
        /// The metadata entries with a key, as the list holds them.
        /// </summary>
        public SequenceMetadata GetMetadata()
        {
            SequenceMetadata meta = new SequenceMetadata();
            meta.Add(m_panelMetadata.m_lvMetadata.ToList());
            return meta;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Text = m_strTitle ?? Text;
            m_labelHeader.Text = m_strHeader ?? m_labelHeader.Text;
            m_ctrlEntryBox.Text = m_strEditBox ?? "";
        }

        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            string strEntry = m_ctrlEntryBox.Text;
            if (string.IsNullOrWhiteSpace(strEntry))
            {
                m_errorProvider.SetError(m_ctrlEntryBox, CommonResources.EnterSerialNumber);
                return;
            }
            // An entry of exactly m_nMaxLength characters is rejected too. With a maximum of 10, a
            // 10-character entry fails and only entries of up to 9 characters pass.
            if (strEntry.Length >= m_nMaxLength)
            {
                m_errorProvider.SetError(m_ctrlEntryBox, m_strTooLongMessage);
                return;
            }

            // Clears any error icon left by an earlier failed attempt before closing.
            m_errorProvider.SetError(m_ctrlEntryBox, "");
            m_strEditBox = strEntry;
            DialogResult = DialogResult.OK;
        }

        private void m_buttonMetadataDropdown_Click(object sender, EventArgs e)
        {
            m_bMetadata = !m_bMetadata;
            UpdateMetadataRegion();
        }

        private void UpdateMetadataRegion()
        {
            m_panelMetadata.Visible = m_bMetadata;
            m_buttonMetadataDropdown.Text = m_bMetadata ? "▲" : "▼";
            // A client height of 110 fits the entry row and buttons. A height of 290 adds room for
            // the panel, which sits at y 108 and is 176 high.
            ClientSize = new System.Drawing.Size(ClientSize.Width, m_bMetadata ? 290 : 110);
        }

        private void InitializeComponent()
        {
            this.m_labelHeader = new Label();
            this.m_ctrlEntryBox = new TextBox();
            this.m_buttonOK = new Button();
            this.m_buttonCancel = new Button();
            this.m_buttonMetadataDropdown = new Button();
            this.m_panelMetadata = new MetadataListViewPanel();
            this.m_errorProvider = new ErrorProvider();
            this.SuspendLayout();
            // 
            // m_labelHeader
            // 
            this.m_labelHeader.AutoSize = true;
            this.m_labelHeader.Location = new System.Drawing.Point(12, 12);
            this.m_labelHeader.Name = "m_labelHeader";
            this.m_labelHeader.TabIndex = 0;
            // 
            // m_ctrlEntryBox
            // 
            this.m_ctrlEntryBox.Location = new System.Drawing.Point(12, 36);
            this.m_ctrlEntryBox.Name = "m_ctrlEntryBox";
            this.m_ctrlEntryBox.Size = new System.Drawing.Size(260, 20);
            this.m_ctrlEntryBox.TabIndex = 1;
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Location = new System.Drawing.Point(12, 72);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(100, 28);
            this.m_buttonOK.TabIndex = 2;
            this.m_buttonOK.Text = "&OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Click += new EventHandler(this.m_buttonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.DialogResult = DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(118, 72);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(100, 28);
            this.m_buttonCancel.TabIndex = 3;
            this.m_buttonCancel.Text = "&Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_buttonMetadataDropdown
            // 
            this.m_buttonMetadataDropdown.FlatAppearance.BorderSize = 0;
            this.m_buttonMetadataDropdown.FlatStyle = FlatStyle.Flat;
            this.m_buttonMetadataDropdown.Location = new System.Drawing.Point(252, 76);
            this.m_buttonMetadataDropdown.Name = "m_buttonMetadataDropdown";
            this.m_buttonMetadataDropdown.Size = new System.Drawing.Size(20, 20);
            this.m_buttonMetadataDropdown.TabIndex = 4;
            this.m_buttonMetadataDropdown.Click += new EventHandler(this.m_buttonMetadataDropdown_Click);
            // 
            // m_panelMetadata
            // 
            this.m_panelMetadata.Location = new System.Drawing.Point(0, 108);
            this.m_panelMetadata.Name = "m_panelMetadata";
            this.m_panelMetadata.Size = new System.Drawing.Size(284, 176);
            this.m_panelMetadata.TabIndex = 5;
            // 
            // InformationEntryDialogBox
            // 
            this.AcceptButton = this.m_buttonOK;
            this.CancelButton = this.m_buttonCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 110);
            this.Controls.Add(this.m_panelMetadata);
            this.Controls.Add(this.m_buttonMetadataDropdown);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_ctrlEntryBox);
            this.Controls.Add(this.m_labelHeader);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InformationEntryDialogBox";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
