/*
 * Builds the items of an analyte menu from a collection. Names that look up to more than one entry
 * get one parent item, with a drop-down entry for each analyte; every other analyte becomes an
 * item of its own. GetIndex finds a parent already made for a name, so later analytes with that
 * name join it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using WelnoRio.Analysis.Analytes;

namespace WelnoRio.UI.Analytes
{
    public static class AnalyteListCollectionExtension
    {
        public static ToolStripItem[] GetToolStripMenu(this AnalyteListCollection alc, EventHandler analyteToolStripMenuItem_Click , string CurrentSpectrometer)
        {
            var tsic = new ToolStripItem[alc.Count];

            for (int i = 0; i < alc.Count; i++)
            {

                ToolStripMenuItem tsm;
                string name = alc[i].Name;
                var instruments = alc[i].AllowedInstruments;

                // The first analyte of a name creates the parent item and later ones reuse it, so
                // the same parent is stored at each index of that group.
                if (alc[name].Count > 1)
                {
                    int index = GetIndex(tsic, name);

                    tsm = index >= 0 ? tsic[index] as ToolStripMenuItem : new ToolStripMenuItem(name);

                    var tsmi = new ToolStripMenuItem(alc[i].DisplayName, null, analyteToolStripMenuItem_Click);

                    if (Path.GetExtension(alc[i].FileName) == ".xml")
                    {
                        tsmi.ForeColor = Color.DarkSlateBlue;
                    }

                    // This runs after the .xml colouring, so a child allowed on the current
                    // spectrometer shows italic IndianRed even when its file is .xml.
                    if (!string.IsNullOrEmpty(CurrentSpectrometer) && instruments != null && instruments.Contains(CurrentSpectrometer))
                    {
                        var font = tsmi.Font;
                        tsmi.Font = new Font(font.FontFamily, font.Size, FontStyle.Italic);
                        tsmi.ForeColor = Color.IndianRed;
                    }

                    tsm.DropDownItems.Add(tsmi);

                } else
                {
                    tsm = new ToolStripMenuItem(alc[i].DisplayName, null, analyteToolStripMenuItem_Click);
                }

                tsic[i] = tsm;
            }

            return tsic;
        }

        public static int GetIndex(ToolStripItem[] tsic, string name)
        {
            for (int i = 0; i < tsic.Length; ++i)
            {
                // Slots not yet filled are null and ?. skips them; the first match wins.
                if (tsic[i]?.Text == name)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
