/*
 * Find asks CmdDuplicateTracker for elements that share a value of the parameter picked in the
 * combo box. It adds one grid row per element and keeps the element's id in the row's Tag.
 * SelectionChanged turns the selected rows' ids into the Revit selection, so picking rows in the
 * grid selects those elements in the model. Find works on the active document each time it runs,
 * so a second Find reflects any edits made in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObvoLia
{
    /// <summary>
    /// Lists the elements whose value of a chosen reference parameter is not unique, grouped by
    /// value; choosing rows selects their elements in the model.
    /// </summary>
    public class DuplicateTrackerUI : Form
    {
        private readonly UIApplication uiapp;
        private readonly ComboBox cbParameter = new ComboBox { Name = "cbParameter", Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Key" };
        private readonly Button btnFind = new Button { Name = "btnFind", Text = "Find", Dock = DockStyle.Right };
        private readonly DataGridView dgvDuplicates = new DataGridView
        {
            Name = "dgvDuplicates", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect, RowHeadersVisible = false
        };
        private readonly Button btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };

        public DuplicateTrackerUI(UIApplication uiapp)
        {
            this.uiapp = uiapp;
            Text = "Duplicate Tracker";
            Width = 560;
            Height = 400;
            StartPosition = FormStartPosition.CenterScreen;

            System.Windows.Forms.Panel top = new System.Windows.Forms.Panel { Dock = DockStyle.Top, Height = 26 };
            top.Controls.Add(cbParameter);
            top.Controls.Add(btnFind);
            System.Windows.Forms.Panel buttons = new System.Windows.Forms.Panel { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.Add(btnClose);
            Controls.Add(dgvDuplicates);
            Controls.Add(top);
            Controls.Add(buttons);
            CancelButton = btnClose;

            // The reference the tracker writes: the one parameter whose values carry Strings.PluginName.
            cbParameter.Items.Add(new KeyValuePair<string, Guid>("RefString", SharedParamUtil.GuidRefString));
            // The list has one entry, so index 0 always picks RefString. Find casts SelectedItem
            // back to KeyValuePair<string, Guid> to get the GUID, and DisplayMember "Key" shows
            // the name.
            cbParameter.SelectedIndex = 0;
            dgvDuplicates.Columns.Add("cValue", "Value");
            dgvDuplicates.Columns.Add("cElement", "Element");
            dgvDuplicates.Columns.Add("cId", "Id");

            btnFind.Click += (sender, e) => Find();
            dgvDuplicates.SelectionChanged += SelectElements;
            // Closing empties the grid, which must not empty the selection.
            FormClosed += (sender, e) => dgvDuplicates.SelectionChanged -= SelectElements;
        }

        private void SelectElements(object sender, EventArgs e)
        {
            // OfType drops rows whose Tag is not an ElementId. With no row selected the list is
            // empty, which clears the model selection.
            uiapp.ActiveUIDocument.Selection.SetElementIds(dgvDuplicates.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Tag).OfType<ElementId>().ToList());
        }

        private void Find()
        {
            // Clearing first means that when TryGetDuplicates fails, the grid is left empty
            // instead of showing rows from an earlier search.
            dgvDuplicates.Rows.Clear();
            Guid guid = ((KeyValuePair<string, Guid>)cbParameter.SelectedItem).Value;
            if (!new CmdDuplicateTracker().TryGetDuplicates(uiapp.ActiveUIDocument.Document, guid, out IEnumerable<DuplicateItem> duplicates)) return;
            // Sorting by value, then by id, keeps each group of equal values together in a fixed
            // order.
            foreach (DuplicateItem item in duplicates.OrderBy(x => x.Value).ThenBy(x => x.Element.Id.Value))
            {
                // Rows.Add returns the new row's index. That index is used to store the id in Tag,
                // where SelectElements reads it.
                int i = dgvDuplicates.Rows.Add(item.Value, item.Element.Name, item.Element.Id.Value);
                dgvDuplicates.Rows[i].Tag = item.Element.Id;
            }
            // The search ends with no row selected. Any SelectionChanged this raises passes an
            // empty list, so the model selection changes only when the user picks rows.
            dgvDuplicates.ClearSelection();
        }
    }
}
