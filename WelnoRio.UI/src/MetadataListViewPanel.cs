/*
 * Hosts a MetadataListView with Key, Value and X columns and edits its rows in place by laying
 * editor controls over a cell. A mouse-up on the list picks the row under the pointer, or appends
 * a blank row when there is none, and keeps that row in m_lvItem. The column that was hit decides
 * the action: the key column opens a combo box seeded with the standard keys, the value column
 * opens a text box, and the X column deletes the row. The editors' handlers later write back into
 * m_lvItem, so a row has to be chosen before they run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using WelnoRio.DataStructures;

namespace WelnoRio.UI
{
    public class MetadataListViewPanel : Panel
    {
        /// <summary>
        /// Suggested key names, copied into the combo box once in the constructor, so later changes
        /// to this list do not show up in the combo.
        /// </summary>
        public List<string> m_strStandardKeys = new List<string>();
        /// <summary>
        /// Row being edited, shared by every editor handler; the constructor sets it to an empty
        /// item so a write-back before any click has a target rather than null.
        /// </summary>
        public System.Windows.Forms.ListViewItem m_lvItem;
        public System.Windows.Forms.ComboBox m_cbListViewCombo;
        public System.Windows.Forms.TextBox m_tbValue;
        public MetadataListView m_lvMetadata;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;

        public MetadataListViewPanel()
        {
            m_lvItem = new ListViewItem();
            
            // standard metadata keys
            m_strStandardKeys = new List<string>(
            new string[] { 
                    "reagent",
                    "target"
                });


            // Both editors start hidden and are moved over a cell and shown only by
            // m_lvMetadata_MouseUp.
            m_tbValue = new System.Windows.Forms.TextBox();
            m_tbValue.Location = new System.Drawing.Point(15, 81);
            m_tbValue.Name = "m_tbValue";
            m_tbValue.Size = new System.Drawing.Size(121, 21);
            m_tbValue.TabIndex = 4;
            m_tbValue.Visible = false;
            m_tbValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_tbValue_KeyPress);
            m_tbValue.Leave += new System.EventHandler(this.m_tbValue_Leave);

            m_cbListViewCombo = new System.Windows.Forms.ComboBox();
            m_cbListViewCombo.FormattingEnabled = true;
            m_cbListViewCombo.Location = new System.Drawing.Point(15, 101);
            m_cbListViewCombo.Name = "m_cbListViewCombo";
            m_cbListViewCombo.Size = new System.Drawing.Size(121, 21);
            m_cbListViewCombo.TabIndex = 3;
            m_cbListViewCombo.Visible = false;
            m_cbListViewCombo.SelectedValueChanged += new System.EventHandler(this.m_cbListViewCombo_SelectedValueChanged);
            m_cbListViewCombo.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_cbListViewCombo_KeyPress);
            m_cbListViewCombo.Leave += new System.EventHandler(this.m_cbListViewCombo_Leave);

            m_cbListViewCombo.Items.AddRange(m_strStandardKeys.ToArray());

            // Column order matters: MouseUp treats index 0 as the key, 1 as the value and 2 as the
            // delete column, matching the three sub-items MetadataListView.Add creates.
            columnHeader1 = new ColumnHeader();
            columnHeader1.Text = "Key";
            columnHeader1.Width = 80;

            columnHeader2 = new ColumnHeader();
            columnHeader2.Text = "Value";
            columnHeader2.Width = 172;

            columnHeader3 = new ColumnHeader();
            columnHeader3.Text = "X";
            columnHeader3.Width = 20;

            m_lvMetadata = new MetadataListView();


            m_lvMetadata.Columns.AddRange(
                new ColumnHeader[] {
                    columnHeader1,
                    columnHeader2,
                    columnHeader3
                });

            m_lvMetadata.FullRowSelect = true;
            m_lvMetadata.GridLines = true;
            m_lvMetadata.Location = new System.Drawing.Point(3, 3);
            m_lvMetadata.MultiSelect = false;
            m_lvMetadata.Name = "m_lvMetadata";
            m_lvMetadata.Size = new System.Drawing.Size(272, 162);
            m_lvMetadata.TabIndex = 3;
            m_lvMetadata.UseCompatibleStateImageBehavior = false;
            m_lvMetadata.View = System.Windows.Forms.View.Details;
            m_lvMetadata.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_lvMetadata_MouseUp);
            m_lvMetadata.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.m_lvMetadata_ColumnWidthChanged);

            this.Controls.Add(m_cbListViewCombo);
            this.Controls.Add(m_lvMetadata);
            this.Controls.Add(m_tbValue);

        }

        /// <summary>
        /// Losing focus commits the combo text into the item's Text, which for a ListViewItem is
        /// its first sub-item, that is, the key.
        /// </summary>
        private void m_cbListViewCombo_Leave(object sender, EventArgs e)
        {
            m_lvItem.Text = m_cbListViewCombo.Text;
            m_cbListViewCombo.Visible = false;
        }

        /// <summary>
        /// Picking an entry from the drop-down commits the key at once and hides the combo.
        /// </summary>
        private void m_cbListViewCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            m_lvItem.SubItems[0].Text = m_cbListViewCombo.Text;
            m_cbListViewCombo.Visible = false;
        }
        private void m_cbListViewCombo_KeyPress(object sender, KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                // Escape puts the row's current key back into the combo before hiding it, so the
                // typed text is dropped and any later write-back from the combo stores the old
                // key.
                case (char)27://Esc 
                    m_cbListViewCombo.Text = m_lvItem.SubItems[0].Text;
                    m_cbListViewCombo.Visible = false;
                    break;
                // Enter only hides the combo; the key itself is written by the Leave or
                // SelectedValueChanged handler.
                case (char)13://Enter
                    m_cbListViewCombo.Visible = false;
                    break;
            }
        }

        private void m_lvMetadata_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
       
        }

        private void m_lvMetadata_MouseUp(object sender, MouseEventArgs e)
        {
            // A click below the last row finds no item, so a blank row is appended and edited
            // instead; its key is empty, so ToList skips it until a key is entered.
            m_lvItem = m_lvMetadata.GetItemAt(e.X, e.Y);
            if (m_lvItem == null)
            {
                Metadata meta = new Metadata("", "", "", 0);
                m_lvItem = m_lvMetadata.Add(meta);
            }
            if (m_lvItem != null)
            {
                Rectangle rc = m_lvItem.Bounds;
                ListViewHitTestInfo hit = m_lvMetadata.HitTest(e.X, e.Y);
                // Stays 0 when the hit test finds no sub-item, so such clicks open the key editor.
                int nCol = 0;
                if( hit != null)
                {
                    if (hit.Item != null)
                    {
                        if (hit.SubItem != null)
                        {
                            nCol = hit.Item.SubItems.IndexOf(hit.SubItem);
                        }
                    }
                }
                // The X column deletes the row outright, with no confirmation.
                if (nCol == 2)
                {
                    m_lvMetadata.Items.Remove(m_lvItem);
                    return;
                }


                // rc holds the whole row's bounds, so rc.Left is negative when the list is
                // scrolled sideways; if the chosen column's right edge lies left of the visible
                // area, there is nothing to edit.
                if (rc.Left + m_lvMetadata.Columns[nCol].Width < 0)
                {
                    return;
                }

                if (rc.Left < 0)
                {
                    // Worked example: rc.Left = -30 and an 80-pixel column give 50, which fits the
                    // 272-pixel list, so the editor is 50 wide at X = 2 and covers only the
                    // visible part of the column.
                    if (rc.Left + m_lvMetadata.Columns[nCol].Width > m_lvMetadata.Width)
                    {
                        rc.Width = m_lvMetadata.Width;
                        rc.X = 0;
                    }
                    else
                    {
                        rc.Width = m_lvMetadata.Columns[nCol].Width + rc.Left;
                        rc.X = 2;
                    }

                }
                else if (m_lvMetadata.Columns[nCol].Width > m_lvMetadata.Width)
                {
                    // Column wider than the list: the editor is clipped to the list width and
                    // keeps the row's X.
                    rc.Width = m_lvMetadata.Width;
                }
                else
                {
                    // Usual case: the editor is as wide as the column and inset 2 pixels from the
                    // list's left edge.
                    rc.Width = m_lvMetadata.Columns[nCol].Width;
                    rc.X = 2;
                }

                // Shifts from list coordinates to panel coordinates, since the editors are
                // children of the panel, not of the list.
                rc.Y += m_lvMetadata.Top;
                if (nCol == 0)  // key column uses combo edit
                {
                    rc.X += m_lvMetadata.Left;
                    m_cbListViewCombo.Bounds = rc;
                    m_cbListViewCombo.Text = m_lvItem.SubItems[nCol].Text;
                    m_cbListViewCombo.Visible = true;
                    m_cbListViewCombo.BringToFront();
                    m_cbListViewCombo.Focus();
                }
                if (nCol == 1) // value column uses textbox edit
                {
                    // The value editor moves right past the key column's width plus 4 pixels; with
                    // rc.X = 2 and an 80-pixel key column it lands at 86.
                    rc.X += m_lvMetadata.Columns[nCol - 1].Width + 2 * 2;
                    m_tbValue.Bounds = rc;
                    m_tbValue.Text = m_lvItem.SubItems[nCol].Text;
                    m_tbValue.Visible = true;
                    m_tbValue.BringToFront();
                    m_tbValue.Focus();
                }
            }
        }
        private void m_tbValue_Leave(object sender, System.EventArgs e)
        {
            // Leaving the text box writes its text into the value sub-item of m_lvItem.
            m_lvItem.SubItems[1].Text = m_tbValue.Text;
            m_tbValue.Visible = false;
        }

        private void m_tbValue_KeyPress(object sender, KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                // Escape restores the stored value into the box before hiding it, so a write-back
                // on Leave stores the unchanged value.
                case (char)27://Esc 
                    m_tbValue.Text = m_lvItem.SubItems[1].Text;
                    m_tbValue.Visible = false;
                    break;
                // Enter just hides the box; the value is committed by m_tbValue_Leave.
                case (char)13://Enter
                    m_tbValue.Visible = false;
                    break;
            }
        }





    }
}
