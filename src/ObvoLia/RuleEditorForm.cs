/*
 * Shows the stored component or system rules in a grid with one row per Rule. Each row holds its
 * category ids joined by commas, its Match and its Code. Save rebuilds the list from the rows and
 * stops at the first row that has no code or a category that is no number. It saves the rules into
 * the model inside a transaction and then writes them to the default rule file. When the file
 * write fails, the transaction is rolled back, so the model and the file are either both updated
 * or neither.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// Edits the document's component or system rule set: one grid row a Rule, its categories
    /// as comma-separated category ids. Save stores the set in the model and in the default rule
    /// file; Cancel changes nothing.
    /// </summary>
    public class RuleEditor : Form
    {
        private readonly Document doc;
        private readonly SourceType sourceType;
        private readonly DataGridView dgvRules = new DataGridView { Name = "dgvRules", Dock = DockStyle.Fill, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly Button btnSave = new Button { Name = "btnSave", Text = "Save", Dock = DockStyle.Right };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };

        public RuleEditor(Document doc, SourceType sourceType)
        {
            this.doc = doc;
            this.sourceType = sourceType;
            // Any source type other than the component type gets the system title and rules.
            Text = sourceType == SourceType.TFMComponentType ? "Component Rules (NS 3457)" : "System Rules (NS 3451)";
            Width = 560;
            Height = 400;
            StartPosition = FormStartPosition.CenterScreen;
            dgvRules.Columns.Add("cCategories", "Category ids");
            dgvRules.Columns.Add("cMatch", "Match");
            dgvRules.Columns.Add("cCode", "Code");
            System.Windows.Forms.Panel buttons = new System.Windows.Forms.Panel { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.Add(btnSave);
            buttons.Controls.Add(btnCancel);
            Controls.Add(dgvRules);
            Controls.Add(buttons);
            CancelButton = btnCancel;

            // All stored rules of the type: no category list means no filtering.
            RuleSetStorageEx storage = new RuleSetStorageEx(doc);
            // The null is cast so the call resolves to the overload taking a BuiltInCategory list;
            // a null list returns the rules of every category.
            List<Rule> rules = sourceType == SourceType.TFMComponentType
                ? storage.GetComponentRuleSet(doc, (List<BuiltInCategory>)null)
                : storage.GetSystemRuleSet(doc, null);
            foreach (Rule rule in rules)
            {
                // Ids [12, 34] show as "12, 34", which Save's split on commas, semicolons and
                // spaces reads back as 12 and 34.
                dgvRules.Rows.Add(string.Join(", ", rule.Categories ?? new List<int>()), rule.Match, rule.Code);
            }
            btnSave.Click += (sender, e) => Save();
        }

        /// <summary>
        /// A row without a code, or with a category that is no number, is shown and nothing is
        /// written.
        /// </summary>
        private void Save()
        {
            // Commits a cell still being edited, so its typed value is read below.
            dgvRules.EndEdit();
            List<Rule> rules = new List<Rule>();
            foreach (DataGridViewRow row in dgvRules.Rows)
            {
                // Skips the grid's empty row for new entries.
                if (row.IsNewRow)
                {
                    continue;
                }
                // Convert.ToString turns an empty cell's null into an empty string, so blank cells
                // need no null check.
                string match = Convert.ToString(row.Cells["cMatch"].Value);
                string code = Convert.ToString(row.Cells["cCode"].Value);
                if (string.IsNullOrWhiteSpace(code))
                {
                    MessageBox.Show("Rule " + (row.Index + 1) + " has no code.", Text);
                    return;
                }
                List<int> categories = new List<int>();
                // "12; 34" gives [12, 34], while "12 x" stops at "x". A blank cell gives an empty
                // list, which Rule.AppliesTo treats as every category.
                foreach (string part in Convert.ToString(row.Cells["cCategories"].Value).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!int.TryParse(part, out int id))
                    {
                        MessageBox.Show("Rule " + (row.Index + 1) + ": \"" + part + "\" is not a category id.", Text);
                        return;
                    }
                    categories.Add(id);
                }
                // A blank Match is stored as null. Code is trimmed but Match is kept as typed.
                rules.Add(new Rule { Categories = categories, Match = string.IsNullOrWhiteSpace(match) ? null : match, Code = code.Trim() });
            }

            // The path is worked out before the transaction starts.
            string path = CodeTrackerUtils.GetDefaultRulesetPath(sourceType);
            using (Transaction transaction = new Transaction(doc, "Save Rule Set"))
            {
                transaction.Start();
                // A failed model save rolls back and writes no file.
                if (!new RuleSetStorageEx(doc).SaveRuleSet(doc, sourceType, rules))
                {
                    transaction.RollBack();
                    MessageBox.Show("The rule set could not be saved in the model.", Text);
                    return;
                }
                try
                {
                    // CreateDirectory makes the folder when it is missing and does nothing when it
                    // already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    CodeTrackerUtils.SaveXML(rules, path);
                }
                catch (Exception ex)
                {
                    // Rolling back undoes the model save, so a failed file write leaves the model
                    // unchanged too.
                    transaction.RollBack();
                    MessageBox.Show("The rule file could not be written: " + ex.Message, Text);
                    return;
                }
                // The model change is committed only once both the model and the file have been
                // written.
                transaction.Commit();
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
