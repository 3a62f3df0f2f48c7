/*
 * A checklist of the model's parameter filters, in name order, whose ticked entries become tracker
 * settings. The constructor ticks the filters whose ids FilterStorageEx already holds. On OK,
 * SaveFilters first stores the ticked ids. It then walks every listed filter: a setting under
 * SettingName is removed when its filter was unticked, and made when a newly ticked filter has
 * none yet. Settings that already exist are left as they are. While new settings are made, the
 * open CodeUI window's CategoryItem is pointed at each one in turn and then put back to the item
 * it showed before.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// Lists the model's filters; the ticked ones are kept as the tracker's filter settings, each a
    /// setting of its own that the open tracker window offers.
    /// </summary>
    public class ElementFilterSelector : Form
    {
        private readonly Document doc;
        private readonly CheckedListBox clbFilters = new CheckedListBox { Name = "clbFilters", Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly Button btnOk = new Button { Name = "btnOk", Text = "OK", Dock = DockStyle.Right };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };

        public ElementFilterSelector(Document doc)
        {
            this.doc = doc;
            Text = "Filters as Settings";
            Width = 360;
            Height = 320;
            StartPosition = FormStartPosition.CenterScreen;
            System.Windows.Forms.Panel buttons = new System.Windows.Forms.Panel { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.Add(btnOk);
            buttons.Controls.Add(btnCancel);
            Controls.Add(clbFilters);
            Controls.Add(buttons);
            CancelButton = btnCancel;

            // The stored ids decide each entry's starting tick, so a filter saved earlier shows
            // ticked again.
            IList<ElementId> stored = FilterStorageEx.Get(doc);
            foreach (Element filter in new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).OrderBy(x => x.Name))
            {
                // The second argument of Add is the checked state.
                clbFilters.Items.Add(new XElementFilterItem(filter), stored.Contains(filter.Id));
            }
            // OK carries no DialogResult, so the form stays open unless SaveFilters reaches its
            // Close.
            btnOk.Click += (sender, e) => SaveFilters();
        }

        /// <summary>
        /// The setting a filter is coded under.
        /// </summary>
        internal static string SettingName(XElementFilterItem item)
        {
            // The key is the prefix followed by the item's Name. The same name always gives the
            // same key, which is how SaveFilters finds a filter's earlier setting.
            return CodeTrackerUtils._FilterPrefix + item.Name;
        }

        private void SaveFilters()
        {
            // With nothing ticked, a message is shown and neither the stored ids nor any setting
            // is touched.
            List<XElementFilterItem> ticked = clbFilters.CheckedItems.Cast<XElementFilterItem>().ToList();
            if (!ticked.Any())
            {
                MessageBox.Show("No filter is ticked.", Text);
                return;
            }
            // The ticked ids replace the stored list before the per-filter settings are brought in
            // line.
            FilterStorageEx.SaveSettings(doc, ticked.Select(x => new ElementId(x.ParameterFilterElementId)).ToList());

            // Dialog() may return null (the code guards with ?.); then the window steps are
            // skipped.
            CodeUI codeUI = CodeUI.Dialog();
            CategoryItem current = codeUI?.CategoryItem;
            foreach (XElementFilterItem item in clbFilters.Items)
            {
                string key = SettingName(item);
                // Passing false only looks the setting up; a null result means the filter has no
                // setting yet.
                bool exists = CodeTrackerStorageEx.GetSettings(doc, key, false) != null;
                if (!ticked.Contains(item))
                {
                    if (exists) CodeTrackerStorageEx.RemoveSettings(doc, key);
                    continue;
                }
                // An existing setting is kept as it is, so its earlier edits survive another save.
                if (exists) continue;
                // A new filter setting starts from the global values.
                CodeTrackerStorageEx settings = CodeTrackerStorageEx.GetSettings(doc, CodeTrackerUtils._Global, true);
                // The setting is named by its own key, and SelectionId carries the filter's
                // element id as an int.
                settings.CategoryItem = new CategoryItem { Name = key, SelectionId = (int)item.ParameterFilterElementId };
                CodeTrackerStorageEx.SaveSettings(doc, key, settings);
                if (codeUI != null) codeUI.CategoryItem = settings.CategoryItem;
            }
            if (codeUI != null) codeUI.CategoryItem = current;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
