/*
 * A notes dialog that collects free text, an optional save-to-database choice and an optional
 * metadata list. Each constructor applies bShowDB to the checkbox, then sets m_bMetadata and calls
 * UpdateMetadataRegion to show or hide the list. The arrow button toggles that region, and
 * GetMetadata copies the list's entries out.
 */
using WelnoRio.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace WelnoRio.UI
{
    public partial class NotesEntryDialog : Form
    {

        /// <summary>
        /// True while the metadata list is shown; call UpdateMetadataRegion after any change so
        /// visibility, height and arrow agree.
        /// </summary>
        bool m_bMetadata;

        public NotesEntryDialog(bool bShowDB = true)
        {
            InitializeComponent();
            m_cbSaveToDatabase.Enabled = bShowDB;
            m_cbSaveToDatabase.Checked = bShowDB;
            m_cbSaveToDatabase.Visible = bShowDB;

            m_bMetadata = false;
            UpdateMetadataRegion();
            m_buttonMetadataDropdown.Enabled = false;
            m_buttonMetadataDropdown.Visible = false;
        }

        public NotesEntryDialog(List<DataStructures.Metadata> meta, bool bShowDB = true)
        {
            InitializeComponent();
            m_cbSaveToDatabase.Enabled = bShowDB;
            m_cbSaveToDatabase.Checked = bShowDB;
            m_cbSaveToDatabase.Visible = bShowDB;

            m_bMetadata = true;
            // An empty list hides the toggle button and starts collapsed, so it can never be
            // expanded.
            if (meta.Count == 0)
            {
                m_buttonMetadataDropdown.Enabled = false;
                m_buttonMetadataDropdown.Visible = false;
                m_bMetadata = false;
            }
            UpdateMetadataRegion();

            m_metaListView.Add(meta);
        }

        private void UpdateMetadataRegion()
        {
            m_metaListView.Visible = m_bMetadata;
            if (m_bMetadata)
            {
                // 400 and 254 equal the designer's maximum and minimum form heights.
                Height = 400;
                m_buttonMetadataDropdown.Text = "▲";
            }
            else
            { 
                Height = 254;
                m_buttonMetadataDropdown.Text = "▼";
            }
        }

        /// <summary>
        /// Pull the metadata from the internal dialog and return it
        /// </summary>
        public SequenceMetadata GetMetadata()
        {
            SequenceMetadata meta = new SequenceMetadata();
            meta.Add(m_metaListView.ToList());
            return meta;
        }

        private void m_buttonMetadataDropdown_Click(object sender, EventArgs e)
        {
            m_bMetadata = !m_bMetadata;
            UpdateMetadataRegion();
        }
    }
}
