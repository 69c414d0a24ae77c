namespace WelnoRio.UI
{
    partial class NotesEntryDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotesEntryDialog));
            this.m_ctrlTextBox = new System.Windows.Forms.RichTextBox();
            this.m_buttonOK = new System.Windows.Forms.Button();
            this.m_cbSaveToDatabase = new System.Windows.Forms.CheckBox();
            this.m_buttonMetadataDropdown = new System.Windows.Forms.Button();
            this.m_metaListView = new WelnoRio.UI.MetadataListView();
            this.SuspendLayout();
            // 
            // m_ctrlTextBox
            // 
            this.m_ctrlTextBox.Location = new System.Drawing.Point(12, 12);
            this.m_ctrlTextBox.Name = "m_ctrlTextBox";
            this.m_ctrlTextBox.Size = new System.Drawing.Size(256, 151);
            this.m_ctrlTextBox.TabIndex = 0;
            this.m_ctrlTextBox.Text = "";
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonOK.Location = new System.Drawing.Point(12, 172);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(111, 32);
            this.m_buttonOK.TabIndex = 2;
            this.m_buttonOK.Text = "&OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            // 
            // m_cbSaveToDatabase
            // 
            this.m_cbSaveToDatabase.AutoSize = true;
            this.m_cbSaveToDatabase.Checked = true;
            this.m_cbSaveToDatabase.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbSaveToDatabase.Location = new System.Drawing.Point(129, 183);
            this.m_cbSaveToDatabase.Name = "m_cbSaveToDatabase";
            this.m_cbSaveToDatabase.Size = new System.Drawing.Size(116, 17);
            this.m_cbSaveToDatabase.TabIndex = 4;
            this.m_cbSaveToDatabase.Text = "Save To Database";
            this.m_cbSaveToDatabase.UseVisualStyleBackColor = true;
            // 
            // m_buttonMetadataDropdown
            // 
            this.m_buttonMetadataDropdown.BackColor = System.Drawing.Color.Transparent;
            this.m_buttonMetadataDropdown.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.m_buttonMetadataDropdown.FlatAppearance.BorderSize = 0;
            this.m_buttonMetadataDropdown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonMetadataDropdown.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_buttonMetadataDropdown.Location = new System.Drawing.Point(255, 177);
            this.m_buttonMetadataDropdown.Margin = new System.Windows.Forms.Padding(0);
            this.m_buttonMetadataDropdown.Name = "m_buttonMetadataDropdown";
            this.m_buttonMetadataDropdown.Size = new System.Drawing.Size(20, 20);
            this.m_buttonMetadataDropdown.TabIndex = 6;
            this.m_buttonMetadataDropdown.Text = "▼";
            this.m_buttonMetadataDropdown.UseVisualStyleBackColor = false;
            this.m_buttonMetadataDropdown.Click += new System.EventHandler(this.m_buttonMetadataDropdown_Click);
            // 
            // m_metaListView
            // 
            this.m_metaListView.Location = new System.Drawing.Point(12, 210);
            this.m_metaListView.Name = "m_metaListView";
            this.m_metaListView.Size = new System.Drawing.Size(259, 140);
            this.m_metaListView.TabIndex = 5;
            this.m_metaListView.UseCompatibleStateImageBehavior = false;
            // 
            // NotesEntryDialog
            // 
            this.AcceptButton = this.m_buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(283, 362);
            this.Controls.Add(this.m_buttonMetadataDropdown);
            this.Controls.Add(this.m_metaListView);
            this.Controls.Add(this.m_cbSaveToDatabase);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_ctrlTextBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(299, 400);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(299, 254);
            this.Name = "NotesEntryDialog";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Additional Notes";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_buttonOK;
        public System.Windows.Forms.RichTextBox m_ctrlTextBox;
        public System.Windows.Forms.CheckBox m_cbSaveToDatabase;
        private MetadataListView m_metaListView;
        private System.Windows.Forms.Button m_buttonMetadataDropdown;
    }
}
