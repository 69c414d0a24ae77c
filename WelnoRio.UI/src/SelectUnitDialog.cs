/*
 * Dialog that lets the user choose a unit of a given type from a drop-down list; Unit is preset
 * with the caller's current value and is replaced on close only when an item is selected.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WelnoRio.Base;
using WelnoRio.Helpers;

namespace WelnoRio.UI
{
    public partial class SelectUnitDialog : Form
    {
        string UnitsType { get; set; }

        public string Unit { get; set; }

        public SelectUnitDialog(string current, string type = "Concentration")
        {
            InitializeComponent();
            this.Unit = current;
            UnitsType = type;
            labelUnitsType.Text = type;
        }

        private void SelectUnitDialog_Load(object sender, EventArgs e)
        {
            // The list is filled on Load, after the constructor has stored the type, then the
            // current unit is preselected by its text.
            m_comboBoxAvailableUnits.Items.AddRange(Units.GetAvailableUnits(UnitsType).ToArray());
            m_comboBoxAvailableUnits.Text = Unit;
        }

        private void SelectUnitDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, not only OK; with no selection the unit passed in stays
            // unchanged.
            if (m_comboBoxAvailableUnits.SelectedItem != null)
            {
                this.Unit = m_comboBoxAvailableUnits.SelectedItem.ToString();
            }
        }
    }
}
