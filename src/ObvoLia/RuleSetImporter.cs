/*
 * Reads a rule-set XML file chosen by path and stores it in the Revit document as either the
 * component or the system rules. Browse only fills the path box. Import deserialises the file, and
 * on any failure it shows a message and leaves the dialog open so another file can be tried.
 * Otherwise it saves through RuleSetStorageEx inside its own transaction, rolling back when the
 * save reports false. The radio buttons choose which stored set is replaced.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// Imports a rule-set file (XML of List&lt;Rule&gt;) as the document's component or system
    /// rules, replacing the stored set. A file that does not parse changes nothing.
    /// </summary>
    public class RuleSetImporter : Form
    {
        /// <summary>
        /// The document the rules are saved into; Import's transaction is opened on it.
        /// </summary>
        private readonly Document doc;
        private readonly TextBox txtPath = new TextBox { Name = "txtPath", Width = 300 };
        private readonly Button btnBrowse = new Button { Name = "btnBrowse", Text = "Browse...", AutoSize = true };
        /// <summary>
        /// Checked by default, so the component set is the target unless the user picks the system
        /// set; both radio buttons sit in one panel, which makes them exclusive.
        /// </summary>
        private readonly RadioButton rbComponent = new RadioButton { Name = "rbComponent", Text = "Component rules (NS 3457)", AutoSize = true, Checked = true };
        private readonly RadioButton rbSystem = new RadioButton { Name = "rbSystem", Text = "System rules (NS 3451)", AutoSize = true };
        private readonly Button btnImport = new Button { Name = "btnImport", Text = "Import" };
        /// <summary>
        /// Because it is also the form's CancelButton, a click or Esc closes the form with Cancel
        /// without any handler.
        /// </summary>
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        public RuleSetImporter(Document doc)
        {
            this.doc = doc;
            Text = "Import Rule Set";
            Width = 440;
            Height = 220;
            StartPosition = FormStartPosition.CenterScreen;
            FlowLayoutPanel file = new FlowLayoutPanel { AutoSize = true };
            file.Controls.AddRange(new Control[] { txtPath, btnBrowse });
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { new Label { Text = "Rule set file", AutoSize = true }, file, rbComponent, rbSystem });
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            // RightToLeft flow places Cancel, added first, at the right edge, with Import to its
            // left.
            buttons.Controls.AddRange(new Control[] { btnCancel, btnImport });
            Controls.Add(panel);
            Controls.Add(buttons);
            CancelButton = btnCancel;

            btnBrowse.Click += (sender, e) => Browse();
            btnImport.Click += (sender, e) => Import();
        }

        /// <summary>
        /// Shows over Revit's window; Revit's handle is no window of this process under Mono.
        /// </summary>
        public new DialogResult ShowDialog(IWin32Window owner)
        {
            // A null owner or one with a zero handle cannot parent the dialog, so it is shown with
            // no owner.
            return owner == null || owner.Handle == IntPtr.Zero ? ShowDialog() : base.ShowDialog(owner);
        }

        private void Browse()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Rule sets (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                // Passing this makes the file dialog modal to the importer; a cancelled dialog
                // leaves the path as it was.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtPath.Text = dialog.FileName;
                }
            }
        }

        private void Import()
        {
            bool read;
            string error;
            List<Rule> rules;
            try
            {
                // Trim drops stray spaces around a pasted path; a false return leaves its message
                // in error.
                read = CodeTrackerUtils.Deserialize<List<Rule>>(txtPath.Text.Trim(), out error, out rules);
            }
            catch (Exception ex)
            {
                // A missing or unreadable file throws before Deserialize reads it.
                MessageBox.Show(ex.Message, Text);
                return;
            }
            // A null list is refused even when the read reports success.
            if (!read || rules == null)
            {
                MessageBox.Show(error, Text);
                return;
            }

            // When the component button is not checked, the system set is chosen.
            SourceType sourceType = rbComponent.Checked ? SourceType.TFMComponentType : SourceType.TFMSystem;
            using (Transaction transaction = new Transaction(doc, "Import Rule Set"))
            {
                // The write happens inside this transaction, so a false result can be rolled back
                // and the stored set stays as it was.
                transaction.Start();
                if (!new RuleSetStorageEx(doc).SaveRuleSet(doc, sourceType, rules))
                {
                    transaction.RollBack();
                    MessageBox.Show("The rule set could not be saved in the model.", Text);
                    return;
                }
                transaction.Commit();
            }
            // OK is set only after a successful commit, so the caller's ShowDialog returns OK only
            // when the rules were stored.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
