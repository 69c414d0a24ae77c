/*
 * Lets a property grid edit a value by picking from a fixed list of strings. The base editor
 * copies the allowed values and loads them into a combo box that accepts only list entries. When
 * editing starts, it shows that box as a drop-down and returns the picked text if it is allowed,
 * otherwise the incoming value. The subclass supplies a fixed set of unit names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace WelnoRio.UI.UiUtil
{
    public class DropDownListEditor : UITypeEditor
    {
        private IWindowsFormsEditorService editorService;
        private string[] m_strAllowedValues;
        private ComboBox picker = new ComboBox();

        public DropDownListEditor(string[] strAllowedValues)
        {
            m_strAllowedValues = new string[strAllowedValues.Count()];
            strAllowedValues.CopyTo(m_strAllowedValues, 0);
            picker.Items.AddRange(strAllowedValues);
            picker.DropDownStyle = ComboBoxStyle.DropDownList;
        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // With a null provider, a service found on an earlier call is reused.
            if (provider != null)
            {
                editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }
            if (editorService != null)
            {
                // A null value leaves no entry selected.
                picker.Text = value == null ? string.Empty : value.ToString();
                // This call blocks until the drop-down closes, so picker.Text then holds the
                // user's choice.
                editorService.DropDownControl(picker);
                // Text outside the allowed list returns the incoming value unchanged.
                if (m_strAllowedValues.Contains(picker.Text))
                    value = picker.Text;
            }
            return value;
        }

    }

    public class UnitsDropDownListEditor : DropDownListEditor
    {
        /// <summary>
        /// "percent" and "%" are separate entries, so each is returned as written.
        /// </summary>
        public UnitsDropDownListEditor() : base(new string[] { "ppth", "ppm", "ppb", "percent", "%", "%-wt" }) { }
    }

}
