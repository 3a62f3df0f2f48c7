/*
 * A dialog that lists ParameterData items in a drop-down, preselects the one whose ParameterKey
 * matches a given parameter, and exposes the user's pick through ParameterItem. Each selection
 * change writes ParameterItem, and the No button clears it to null.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ObvoLia
{
    public partial class ParameterSelector : Form
    {
        public ParameterData ParameterItem;

        private void ParameterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ParameterItem = parameterComboBox.SelectedItem as ParameterData;
        }

        public ParameterSelector(System.Collections.Generic.List<ParameterData> parameterItems, ParameterData selectedParameter)
        {
            InitializeComponent();

            // Binding first fills Items, so the count checks in SelectParameter see the list.
            parameterComboBox.DataSource = parameterItems;

            SelectParameter(parameterComboBox, parameterItems, selectedParameter);
        }
        private void SelectParameter(ComboBox comboBox, System.Collections.Generic.List<ParameterData> items, ParameterData selected)
        {
            // A key that matches nothing selects index 0; an empty list selects nothing.
            if (selected != null && !string.IsNullOrEmpty(selected.ParameterKey) && comboBox.Items.Count > 0)
            {
                // Keys are compared by string equality; with duplicate keys the first match wins.
                var matches = items.Where(item => item.ParameterKey == selected.ParameterKey);
                var index = 0;
                if (matches.Any())
                {
                    index = items.IndexOf(matches.First());
                    index = index < 0 ? 0 : index;
                }

                // Assigning SelectedIndex raises SelectedIndexChanged when the index changes,
                // which stores the item in ParameterItem.
                comboBox.SelectedIndex = index;
                return;
            }

            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
        }
    }
}
