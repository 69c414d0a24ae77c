using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using WelnoRio.DataStructures;

namespace WelnoRio.UI
{
    public class MetadataListView : ListView
    {
        private IContainer components;

        public MetadataListView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Adds a single entry into the list view
        /// </summary>
        /// <param name="meta"></param>
        /// <returns></returns>
        public ListViewItem Add(Metadata meta)
        {
            // Each row has three subitems: key, value and the literal "X" used as the delete cell
            // by the panel.
            ListViewItem oItem = new ListViewItem(new string[] { meta.Key,meta.Value, "X" });
            Items.Add(oItem);
            return oItem;
        }

        /// <summary>
        /// Convenience method to accept a list
        /// </summary>
        /// <param name="meta"></param>
        public void Add(List<Metadata> meta)
        {
            // Rows are appended in list order; entries with blank keys are still shown but are
            // dropped by ToList.
            foreach(Metadata m in meta)
            {
                this.Add(m);
            }
        }

        public void RemoveAt(int n)
        {
            Items.RemoveAt(n);
        }

        /// <summary>
        /// Returns a key / value pair from the ListView, or null if the key is blank
        /// </summary>
        /// <param name="nRow"></param>
        /// <returns></returns>
        public Metadata Get(int nRow)
        {
            // Only the key and value are read back; the remaining Metadata fields are always ""
            // and 0, whatever was originally added.
            Metadata oMeta = null;
            string strTarget;
            string strValue;
            strTarget = Items[nRow].SubItems[0].Text;
            strValue = Items[nRow].SubItems[1].Text;
            // Whitespace-only keys count as blank, so rows added blank by a click are skipped
            // unless a key was entered.
            if (!String.IsNullOrWhiteSpace(strTarget))
            {
                oMeta = new Metadata(strTarget, strValue, "", 0);
            }
            return oMeta;
        }

        /// <summary>
        /// Returns a list of the metadata entries with a non-blank key
        /// </summary>
        /// <returns></returns>
        public List<Metadata> ToList()
        {
            List<Metadata> meta = new List<Metadata>();
            // Result order follows row order; blank-key rows are skipped, so list indices need not
            // match row indices.
            for (int nRow = 0; nRow < Items.Count; nRow++)
            {
                Metadata oMeta = Get(nRow);
                if (oMeta != null)
                {
                    meta.Add(oMeta);
                }
            }
            return meta;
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
