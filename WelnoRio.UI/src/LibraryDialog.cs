/*
 * A dialog for building a spectral library by moving spectrum names between two list boxes. Load
 * Folder fills the left list from the folder's .xml files and records the folder in
 * m_strUserDataPath. Load Library replaces m_lib and fills the right list with its entry names.
 * Add and Remove move the selected names between the lists. Save builds a new library from the
 * right list: a name found in m_lib is taken from m_lib, and any other name is read from the
 * recorded folder, so names from a folder need Load Folder to have run first in the same dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelnoRio.Base;
using WelnoRio.Serialization.Application;

namespace WelnoRio.UI
{
    /// <summary>
    /// Holds two lists of spectrum names: the left holds what a folder load found, the right what a
    /// loaded library holds or what was moved there.
    /// </summary>
    public class LibraryDialog : Form
    {
        /// <summary>
        /// Starts empty, so until a library is loaded every name in the right list is read from the
        /// folder on save.
        /// </summary>
        WelnoRio.Analysis.LibraryAnalysis.Library m_lib = new WelnoRio.Analysis.LibraryAnalysis.Library();
        
        public string m_strLibraryPath;
        /// <summary>
        /// Set by Load Folder and null before it. Save joins it with each name plus ".xml" to find
        /// the file again.
        /// </summary>
        public string m_strUserDataPath;

        private IContainer components = null;
        private ListBox m_lbAvailableSpectra;
        private ListBox m_lbCurrentSpectra;
        private Button buttonAdd;
        private Button buttonRemove;
        private Button buttonLoadLibrary;
        private Button buttonSaveLibrary;
        private Button buttonClose;
        private Label label1;
        private Label label2;
        private Button buttonLoadFolder;

        /// <summary>
        /// InitializeComponent runs first so the list boxes exist before any handler can fire.
        /// </summary>
        public LibraryDialog(string strLibraryPath)
        {
            InitializeComponent();
            m_strLibraryPath = strLibraryPath;
        }

        /// <summary>
        /// Close is both AcceptButton and CancelButton and carries DialogResult.OK, so Enter and
        /// Escape also close with OK.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void buttonLoadLibrary_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();

            fileDlg.InitialDirectory = WelnoRio.Serialization.Application.BaseApplicationSettings.UserLibraryPath;
            fileDlg.DefaultExt = "xmllib";
            fileDlg.Filter = "Library File|*.xmllib";
            fileDlg.Title = "Load a spectral library";

            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                // Only the library list is cleared; the available list keeps its names.
                m_lbCurrentSpectra.Items.Clear();
                // The loaded library replaces m_lib, and Save looks names up in it later.
                m_lib = WelnoRio.Analysis.LibraryAnalysis.Library.Load(fileDlg.FileName);

                foreach (string name in m_lib.Items.Select(s => s.Name))
                {
                    m_lbCurrentSpectra.Items.Add(name);
                }
            }
        }

        private void buttonSaveLibrary_Click(object sender, EventArgs e)
        {
            SaveFileDialog fileDlg = new SaveFileDialog();

            fileDlg.DefaultExt = "xmllib";
            fileDlg.Filter = "Library File|*.xmllib";
            fileDlg.Title = "Save a spectral library";
            fileDlg.InitialDirectory = WelnoRio.Serialization.Application.BaseApplicationSettings.UserLibraryPath;
            fileDlg.AddExtension = true;

            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                // Entries of a loaded library are kept; the others are read from the loaded folder.
                var lib = new WelnoRio.Analysis.LibraryAnalysis.Library();
                foreach (string name in m_lbCurrentSpectra.Items)
                {
                    // FindIndex gives -1 when the name is not in the loaded library. Example: if
                    // the library holds A and B and the right list holds B and C, B is found at
                    // index 1 and taken from m_lib, while C is read from C.xml in the folder.
                    int n = m_lib.Items.FindIndex(s => s.Name == name);
                    lib.Add(n >= 0 ? m_lib.Take(n) : Sequence.Deserialize(Path.Combine(m_strUserDataPath, name + ".xml")), name);
                }
                // When Save returns false only a message is shown. The dialog stays open and the
                // list is unchanged.
                if (!lib.Save(fileDlg.FileName))
                {
                    MessageBox.Show("ERROR: library not saved to " + fileDlg.FileName);
                }
            }
        }

        private void buttonLoadFolder_Click(object sender, EventArgs e)
        {
 
            FolderBrowserDialog fileDlg = new FolderBrowserDialog();

            fileDlg.ShowNewFolderButton = false;
            // The browser starts at the same library setting used by the load and save dialogs.
            fileDlg.SelectedPath = WelnoRio.Serialization.Application.BaseApplicationSettings.UserLibraryPath;

            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                m_strUserDataPath = fileDlg.SelectedPath;
                m_lbAvailableSpectra.Items.Clear();

                // Only the top folder is searched. A three-letter extension pattern also matches
                // longer extensions, so .xmllib files in the folder reach Sequence.Deserialize
                // too.
                String[] spectra = Directory.GetFiles(fileDlg.SelectedPath, "*.xml");

                foreach (String fileName in spectra)
                {
                    Sequence seq = Sequence.Deserialize(fileName);

                    // Files that deserialize to null are skipped. The list holds file names
                    // without extension, not paths.
                    if (seq != null)
                    {
                        int spec_size = seq.m_spectraData[0].m_sData.Count;
                        // Storing the bare name lets Save rebuild the path by adding ".xml" back.
                        m_lbAvailableSpectra.Items.Add(Path.GetFileNameWithoutExtension(fileName));
                    }
                }
            }



        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
		
            // Always take item 0: removing it from Items also drops it from SelectedItems, so the
            // loop ends once the selection is empty. A duplicate is still removed from this list,
            // with one message for each.
            while(m_lbAvailableSpectra.SelectedItems.Count > 0)
            {
                if(! m_lbCurrentSpectra.Items.Contains(m_lbAvailableSpectra.SelectedItems[0]))
                {
                    m_lbCurrentSpectra.Items.Add(m_lbAvailableSpectra.SelectedItems[0]);
                }
                else
                {
                    MessageBox.Show("ERROR: duplicate spectrum detected");
                }
                // Removing the item from Items also removes it from SelectedItems, so each pass
                // shrinks the selection by one.
                m_lbAvailableSpectra.Items.Remove(m_lbAvailableSpectra.SelectedItems[0]);
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // Mirrors buttonAdd_Click in the other direction.
            while(m_lbCurrentSpectra.SelectedItems.Count > 0)
            {
                if(! m_lbAvailableSpectra.Items.Contains(m_lbCurrentSpectra.SelectedItems[0]))
                {
                    m_lbAvailableSpectra.Items.Add(m_lbCurrentSpectra.SelectedItems[0]);
                }
                else
                {
                    MessageBox.Show("ERROR: duplicate spectrum detected");
                }
                m_lbCurrentSpectra.Items.Remove(m_lbCurrentSpectra.SelectedItems[0]);
            }
        }

        /// <summary>
        /// InitializeComponent never assigns components, so in practice only base.Dispose does work
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both lists use MultiExtended selection, which is why Add and Remove loop over several
        /// selected names. The minimum and maximum sizes are equal, so the window cannot be
        /// resized, and the icon comes from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LibraryDialog));
            this.m_lbAvailableSpectra = new ListBox();
            this.m_lbCurrentSpectra = new ListBox();
            this.buttonAdd = new Button();
            this.buttonRemove = new Button();
            this.buttonLoadLibrary = new Button();
            this.buttonSaveLibrary = new Button();
            this.buttonClose = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.buttonLoadFolder = new Button();
            this.SuspendLayout();
            // 
            // m_lbAvailableSpectra
            // 
            this.m_lbAvailableSpectra.FormattingEnabled = true;
            this.m_lbAvailableSpectra.Location = new Point(14, 39);
            this.m_lbAvailableSpectra.Name = "m_lbAvailableSpectra";
            this.m_lbAvailableSpectra.SelectionMode = SelectionMode.MultiExtended;
            this.m_lbAvailableSpectra.Size = new Size(218, 290);
            this.m_lbAvailableSpectra.TabIndex = 0;
            // 
            // m_lbCurrentSpectra
            // 
            this.m_lbCurrentSpectra.FormattingEnabled = true;
            this.m_lbCurrentSpectra.Location = new Point(284, 39);
            this.m_lbCurrentSpectra.Name = "m_lbCurrentSpectra";
            this.m_lbCurrentSpectra.SelectionMode = SelectionMode.MultiExtended;
            this.m_lbCurrentSpectra.Size = new Size(218, 290);
            this.m_lbCurrentSpectra.TabIndex = 1;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new Point(238, 148);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(40, 37);
            this.buttonAdd.TabIndex = 2;
            this.buttonAdd.Text = ">>";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new Point(238, 191);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new Size(40, 37);
            this.buttonRemove.TabIndex = 3;
            this.buttonRemove.Text = "<<";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            // 
            // buttonLoadLibrary
            // 
            this.buttonLoadLibrary.Location = new Point(125, 349);
            this.buttonLoadLibrary.Name = "buttonLoadLibrary";
            this.buttonLoadLibrary.Size = new Size(104, 44);
            this.buttonLoadLibrary.TabIndex = 4;
            this.buttonLoadLibrary.Text = "Load Library";
            this.buttonLoadLibrary.UseVisualStyleBackColor = true;
            this.buttonLoadLibrary.Click += new EventHandler(this.buttonLoadLibrary_Click);
            // 
            // buttonSaveLibrary
            // 
            this.buttonSaveLibrary.Location = new Point(284, 349);
            this.buttonSaveLibrary.Name = "buttonSaveLibrary";
            this.buttonSaveLibrary.Size = new Size(104, 44);
            this.buttonSaveLibrary.TabIndex = 5;
            this.buttonSaveLibrary.Text = "Save Library";
            this.buttonSaveLibrary.UseVisualStyleBackColor = true;
            this.buttonSaveLibrary.Click += new EventHandler(this.buttonSaveLibrary_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.OK;
            this.buttonClose.Location = new Point(398, 349);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(104, 44);
            this.buttonClose.TabIndex = 6;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Size = new Size(132, 16);
            this.label1.TabIndex = 7;
            this.label1.Text = "Available Spectra";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(281, 18);
            this.label2.Name = "label2";
            this.label2.Size = new Size(114, 16);
            this.label2.TabIndex = 8;
            this.label2.Text = "Library Spectra";
            // 
            // buttonLoadFolder
            // 
            this.buttonLoadFolder.Location = new Point(15, 349);
            this.buttonLoadFolder.Name = "buttonLoadFolder";
            this.buttonLoadFolder.Size = new Size(104, 44);
            this.buttonLoadFolder.TabIndex = 9;
            this.buttonLoadFolder.Text = "Load Folder";
            this.buttonLoadFolder.UseVisualStyleBackColor = true;
            this.buttonLoadFolder.Click += new EventHandler(this.buttonLoadFolder_Click);
            // 
            // LibraryDialog
            // 
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(523, 405);
            this.Controls.Add(this.buttonLoadFolder);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSaveLibrary);
            this.Controls.Add(this.buttonLoadLibrary);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.m_lbCurrentSpectra);
            this.Controls.Add(this.m_lbAvailableSpectra);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new Size(539, 443);
            this.MinimumSize = new Size(539, 443);
            this.Name = "LibraryDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Library Edit Dialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
