using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Form = System.Windows.Forms.Form;

namespace ObvoLia
{
    /// <summary>
    /// Edits the stored Code Tracker settings (CodeTrackerStorageEx): choose Global, a stored preset
    /// or a category, set where its codes and numbers come from, its numbering and its phase, and
    /// Save. Saving for a category that has no setting of its own makes one under the category's
    /// name (the key TFMCore looks up), starting from Global's values. Cancel writes nothing.
    /// </summary>
    public class SourceHandler : Form
    {
        /// <summary>
        /// The source parameters, each with the markers the tracker compares it with.
        /// </summary>
        private static readonly (string Property, string[] Markers)[] Sources =
        {
            (nameof(CodeTrackerStorageEx.IdRefPriSysComp), new[] { CodeTrackerUtils._None }),
            (nameof(CodeTrackerStorageEx.IdRefPriSysClass), new string[0]),
            (nameof(CodeTrackerStorageEx.IdRefPriSysNo1), new[] { CodeTrackerUtils._Auto, CodeTrackerUtils._None, CodeTrackerUtils._SubDivision }),
            (nameof(CodeTrackerStorageEx.IdRefPriSysNo2), new[] { CodeTrackerUtils._Auto, CodeTrackerUtils._None, CodeTrackerUtils._SubDivision }),
            (nameof(CodeTrackerStorageEx.IdRefCompClass), new string[0]),
            (nameof(CodeTrackerStorageEx.IdRefCompOccNo), new[] { CodeTrackerUtils._Auto, CodeTrackerUtils._None }),
            (nameof(CodeTrackerStorageEx.IdRefCompTypeNo1), new[] { CodeTrackerUtils._Auto, CodeTrackerUtils._None, CodeTrackerUtils._SubDivision }),
            (nameof(CodeTrackerStorageEx.IdRefCompTypeNo2), new[] { CodeTrackerUtils._Auto, CodeTrackerUtils._None, CodeTrackerUtils._SubDivision }),
        };

        /// <summary>
        /// The numbered parts; each has the settings Itemize*, StartIn*, Digits* and IdGroupBy*X.
        /// </summary>
        private static readonly string[] Parts = { "RefPriSysNo1", "RefPriSysNo2", "RefCompOccNo", "RefCompTypeNo1", "RefCompTypeNo2" };

        private readonly Document doc;
        /// <summary>
        /// The editing controls by the setting property they show; each is named by a prefix and
        /// that property (btnIdRefPriSysNo2, chkItemizeRefPriSysNo1, nudStartInRefCompOccNo,
        /// lbIdGroupByRefPriSysNo1X, chkIncludeDependents).
        /// </summary>
        private readonly Dictionary<string, Control> fields = new Dictionary<string, Control>();
        /// <summary>
        /// Phase ids in the order of cbPhaseId; -1 is every phase.
        /// </summary>
        private readonly List<int> phaseIds = new List<int>();
        /// <summary>
        /// The setting being edited (read from storage) and the key it is saved under.
        /// </summary>
        private CodeTrackerStorageEx settings;
        private string key;

        internal readonly ComboBox cbSetting = new ComboBox { Name = "cbSetting", DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        internal readonly ComboBox cbPhaseId = new ComboBox { Name = "cbPhaseId", DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        internal readonly Button btnSave = new Button { Name = "btnSave", Text = "Save" };
        internal readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        public SourceHandler(Document doc)
        {
            this.doc = doc;
            Name = "SourceHandler";
            Text = "Source settings";
            ClientSize = new System.Drawing.Size(820, 680);
            StartPosition = FormStartPosition.CenterScreen;
            CancelButton = btnCancel;

            BuildLayout();

            phaseIds.Add(-1);
            cbPhaseId.Items.Add("<All>");
            foreach (Phase phase in new FilteredElementCollector(doc).OfClass(typeof(Phase)).Cast<Phase>())
            {
                phaseIds.Add(phase.Id.IntegerValue);
                cbPhaseId.Items.Add(phase.Name);
            }

            foreach (CategoryItem item in GetSettingItems())
            {
                cbSetting.Items.Add(item);
            }
            cbSetting.SelectedIndexChanged += (sender, e) => LoadSetting(cbSetting.SelectedItem as CategoryItem);
            CodeTrackerUtils.SetCategoryIndex(cbSetting, new CategoryItem { Name = CodeTrackerUtils._Global });

            btnSave.Click += (sender, e) => Save();
            btnCancel.Click += (sender, e) => Close();
        }

        /// <summary>
        /// Global, the stored presets by their key, then the valid categories that have no setting
        /// of the same name.
        /// </summary>
        private List<CategoryItem> GetSettingItems()
        {
            var items = new List<CategoryItem> { new CategoryItem { Name = CodeTrackerUtils._Global, SelectionId = -1 } };
            if (CodeTrackerStorageEx.GetAllSettings(doc, out var stored))
            {
                foreach (var kvp in stored.Where(t => t.Key != CodeTrackerUtils._Global).OrderBy(t => t.Key))
                {
                    items.Add(new CategoryItem { Name = kvp.Key, SelectionId = kvp.Value.CategoryItem?.SelectionId ?? -1 });
                }
            }
            var categories = CodeTrackerUtils.ValidCategories
                .Where(bic => !CodeTrackerUtils.ExcludedInDropDowns.Contains(new ElementId(bic)))
                .Select(bic => new CategoryItem { Name = LabelUtils.GetLabelFor(bic), SelectionId = (int)bic })
                .OrderBy(c => c.Name);
            foreach (CategoryItem category in categories)
            {
                if (!items.Any(t => t.Name == category.Name))
                {
                    items.Add(category);
                }
            }
            return items;
        }

        /// <summary>
        /// Reads the chosen setting; a category without a setting of its own starts from a copy of
        /// Global's values with the category as its CategoryItem.
        /// </summary>
        private void LoadSetting(CategoryItem item)
        {
            if (item == null)
            {
                return;
            }
            key = item.Name;
            settings = CodeTrackerStorageEx.GetSettings(doc, key, false);
            if (settings == null)
            {
                settings = CodeTrackerStorageEx.GetSettings(doc, CodeTrackerUtils._Global, false) ?? new CodeTrackerStorageEx();
                if (key != CodeTrackerUtils._Global)
                {
                    settings.CategoryItem = item;
                }
            }
            foreach (var field in fields)
            {
                object value = Property(field.Key).GetValue(settings);
                switch (field.Value)
                {
                    case Button button:
                        button.Text = (value as ParameterData)?.Name ?? "";
                        break;
                    case CheckBox check:
                        check.Checked = (bool)value;
                        break;
                    case NumericUpDown number:
                        number.Value = Math.Max(number.Minimum, Math.Min(number.Maximum, (int)value));
                        break;
                    case ListBox list:
                        ShowList(list, value as List<ParameterData>);
                        break;
                }
            }
            int phase = phaseIds.IndexOf(settings.PhaseId);
            cbPhaseId.SelectedIndex = phase < 0 ? 0 : phase;
        }

        /// <summary>
        /// Sources and group-by lists are set on the setting when chosen; the other fields are
        /// read here. Closes with OK when the setting is written.
        /// </summary>
        private void Save()
        {
            if (settings == null)
            {
                return;
            }
            foreach (var field in fields)
            {
                if (field.Value is CheckBox check)
                {
                    Property(field.Key).SetValue(settings, check.Checked);
                }
                else if (field.Value is NumericUpDown number)
                {
                    Property(field.Key).SetValue(settings, (int)number.Value);
                }
            }
            settings.PhaseId = phaseIds[Math.Max(0, cbPhaseId.SelectedIndex)];
            if (!CodeTrackerStorageEx.SaveSettings(doc, key, settings))
            {
                MessageBox.Show("The setting could not be saved.", Text);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The parameters of the setting's categories (or filter); a setting with no SelectionId
        /// of its own, as cable trays and conduits, lists those of the categories GetCategories
        /// gives it, and Global the general list.
        /// </summary>
        private List<ParameterData> ListParameters()
        {
            int id = settings.CategoryItem?.SelectionId ?? -1;
            if (id == -1 && CodeTrackerUtils.GetCategories(doc, settings, out List<BuiltInCategory> bics))
            {
                return CodeTrackerUtils.GetParameters(doc, bics);
            }
            return CodeTrackerUtils.GetParameters(doc, id);
        }

        /// <summary>
        /// Opens the ParameterSelector; null when the user chose nothing or there is nothing to
        /// choose (a message says so).
        /// </summary>
        private static ParameterData Choose(List<ParameterData> items, ParameterData selected, string title)
        {
            if (items.Count == 0)
            {
                MessageBox.Show("The setting's categories have no parameters to choose from.", title);
                return null;
            }
            using (var selector = new ParameterSelector(items, selected) { Text = title })
            {
                return selector.ShowDialog() == DialogResult.OK ? selector.ParameterItem : null;
            }
        }

        /// <summary>
        /// A source's markers come first, the current one at the top, then the parameters.
        /// </summary>
        private void PickSource(string property, string[] markers)
        {
            PropertyInfo info = Property(property);
            var current = info.GetValue(settings) as ParameterData;
            List<ParameterData> items = markers
                .OrderBy(m => m != current?.Name)
                .Select(m => new ParameterData { Name = m, Instance = true })
                .Concat(ListParameters())
                .ToList();
            ParameterData chosen = Choose(items, current, property);
            if (chosen != null)
            {
                info.SetValue(settings, chosen);
                fields[property].Text = chosen.Name;
            }
        }

        private void AddGroupBy(string property)
        {
            var list = Property(property).GetValue(settings) as List<ParameterData> ?? new List<ParameterData>();
            ParameterData chosen = Choose(ListParameters(), null, property);
            if (chosen != null && !list.Any(p => p.ParameterKey == chosen.ParameterKey))
            {
                list.Add(chosen);
            }
            Property(property).SetValue(settings, list);
            ShowList((ListBox)fields[property], list);
        }

        private void ClearGroupBy(string property)
        {
            Property(property).SetValue(settings, new List<ParameterData>());
            ShowList((ListBox)fields[property], null);
        }

        private static void ShowList(ListBox list, List<ParameterData> items)
        {
            list.Items.Clear();
            foreach (ParameterData item in items ?? new List<ParameterData>())
            {
                list.Items.Add(item);
            }
        }

        private static PropertyInfo Property(string name) => typeof(CodeTrackerStorageEx).GetProperty(name);

        private void BuildLayout()
        {
            var sources = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
            foreach (var (property, markers) in Sources)
            {
                var button = new Button { Name = "btn" + property, Width = 300, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
                button.Click += (sender, e) => PickSource(property, markers);
                string part = property.Substring(2);
                CodeTrackerUtils.SetTooltip(button, markers.Length == 0
                    ? $"The parameter {part} is read from."
                    : $"The parameter {part} is read from, or {string.Join(", ", markers)}.");
                fields[property] = button;
                sources.Controls.Add(new Label { Text = part, AutoSize = true, Anchor = AnchorStyles.Left });
                sources.Controls.Add(button);
            }

            var numbers = new TableLayoutPanel { ColumnCount = 7, AutoSize = true };
            foreach (string header in new[] { "", "Itemize", "Start in", "Digits", "Group by", "", "" })
            {
                numbers.Controls.Add(new Label { Text = header, AutoSize = true });
            }
            foreach (string part in Parts)
            {
                string itemize = "Itemize" + part, startIn = "StartIn" + part, digits = "Digits" + part, groupBy = "IdGroupBy" + part + "X";
                fields[itemize] = new CheckBox { Name = "chk" + itemize, AutoSize = true, Anchor = AnchorStyles.None };
                fields[startIn] = new NumericUpDown { Name = "nud" + startIn, Minimum = 0, Maximum = 999999, Width = 80 };
                fields[digits] = new NumericUpDown { Name = "nud" + digits, Minimum = 1, Maximum = 9, Width = 50 };
                fields[groupBy] = new ListBox { Name = "lb" + groupBy, Width = 220, Height = 44 };
                var add = new Button { Name = "btnAdd" + groupBy, Text = "Add..." };
                add.Click += (sender, e) => AddGroupBy(groupBy);
                var clear = new Button { Name = "btnClear" + groupBy, Text = "Clear" };
                clear.Click += (sender, e) => ClearGroupBy(groupBy);
                numbers.Controls.Add(new Label { Text = part, AutoSize = true, Anchor = AnchorStyles.Left });
                numbers.Controls.AddRange(new[] { fields[itemize], fields[startIn], fields[digits], fields[groupBy], add, clear });
            }

            var chkIncludeDependents = new CheckBox { Name = "chkIncludeDependents", Text = "Include dependents", AutoSize = true };
            fields[nameof(CodeTrackerStorageEx.IncludeDependents)] = chkIncludeDependents;

            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            layout.Controls.Add(Row(new Label { Text = "Setting", AutoSize = true }, cbSetting));
            layout.Controls.Add(new Label { Text = "Sources", AutoSize = true });
            layout.Controls.Add(sources);
            layout.Controls.Add(new Label { Text = "Numbering", AutoSize = true });
            layout.Controls.Add(numbers);
            layout.Controls.Add(Row(chkIncludeDependents, new Label { Text = "Phase", AutoSize = true }, cbPhaseId));
            layout.Controls.Add(Row(btnSave, btnCancel));
            Controls.Add(layout);
        }

        private static FlowLayoutPanel Row(params Control[] controls)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            row.Controls.AddRange(controls);
            return row;
        }
    }
}
