/*
 * Export and import each make their own ScheduleSyncer. Export makes a new one on every click and
 * lets it go when done. Read makes one and keeps it in syncer, so Apply writes through the same
 * instance that filled the grid. Apply stays disabled until a Read whose ImportCsv call succeeds,
 * and a later failed Read disables it again. Export writes to a temporary path first, then copies
 * that file over the chosen one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// Exchanges the codes with a data file through ScheduleSyncer. Export writes a schedule's
    /// rows to a file; import reads a file, shows its rows matched to the model's elements, and
    /// Apply writes them to the elements. The constructor's import flag opens the import page (else
    /// the export page); its path fills that page's file box (null lets the user choose).
    /// </summary>
    public class DataImportExportUI : Form
    {
        private readonly Document doc;
        private readonly TabControl tabs = new TabControl { Name = "tabs", Dock = DockStyle.Fill };
        private readonly ComboBox cbSchedules = new ComboBox { Name = "cbSchedules", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        private readonly TextBox txtExportPath = new TextBox { Name = "txtExportPath", Dock = DockStyle.Fill };
        private readonly Button btnExport = new Button { Name = "btnExport", Text = "Export...", Dock = DockStyle.Right };
        private readonly TextBox txtImportPath = new TextBox { Name = "txtImportPath", Dock = DockStyle.Fill };
        private readonly Button btnRead = new Button { Name = "btnRead", Text = "Read...", Dock = DockStyle.Right };
        private readonly DataGridView dgvRows = new DataGridView { Name = "dgvRows", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        private readonly Button btnApply = new Button { Name = "btnApply", Text = "Apply", Dock = DockStyle.Right, Enabled = false };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
        /// <summary>
        /// Only Read sets this and only Apply uses it. It is null until the first Read, which is
        /// why btnApply starts disabled.
        /// </summary>
        private ScheduleSyncer syncer;

        public DataImportExportUI(Document doc, bool import, string path)
        {
            this.doc = doc;
            Text = "Data Import/Export";
            Width = 720;
            Height = 420;
            StartPosition = FormStartPosition.CenterScreen;

            TabPage export = new TabPage("Export") { Name = "tabExport" };
            export.Controls.Add(Row(txtExportPath, btnExport));
            export.Controls.Add(cbSchedules);
            TabPage importPage = new TabPage("Import") { Name = "tabImport" };
            importPage.Controls.Add(dgvRows);
            importPage.Controls.Add(Row(txtImportPath, btnRead));
            tabs.TabPages.Add(export);
            tabs.TabPages.Add(importPage);
            // The flag only picks the starting page; both tabs stay reachable. The path fills only
            // that page's box, and an empty box makes Export or Read ask for a file.
            tabs.SelectedTab = import ? importPage : export;
            (import ? txtImportPath : txtExportPath).Text = path ?? "";

            System.Windows.Forms.Panel buttons = new System.Windows.Forms.Panel { Dock = DockStyle.Bottom, Height = 32 };
            // Right-docked controls added later dock first, so Cancel sits at the right edge and
            // Apply to its left.
            buttons.Controls.Add(btnApply);
            buttons.Controls.Add(btnCancel);
            // WinForms lays out docking from the last added control, so adding the bottom panel
            // after the filled tabs keeps the tabs from covering it.
            Controls.Add(tabs);
            Controls.Add(buttons);
            CancelButton = btnCancel;

            // Templates are left out. If no schedule remains, both FirstOrDefault calls give null,
            // nothing is selected, and Export stops with its message.
            List<ViewSchedule> schedules = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
                .Where(x => !x.IsTemplate).OrderBy(x => x.Name).ToList();
            cbSchedules.Items.AddRange(schedules.ToArray());
            // The Base Components schedule is the one made for the export.
            cbSchedules.SelectedItem = schedules.FirstOrDefault(x => x.Name == "Base Components") ?? schedules.FirstOrDefault();

            btnExport.Click += (sender, e) => Export();
            btnRead.Click += (sender, e) => Read();
            btnApply.Click += (sender, e) => Apply();
        }

        private static System.Windows.Forms.Panel Row(TextBox box, Button button)
        {
            System.Windows.Forms.Panel row = new System.Windows.Forms.Panel { Dock = DockStyle.Top, Height = 26 };
            row.Controls.Add(box);
            row.Controls.Add(button);
            return row;
        }

        private void Export()
        {
            // A null SelectedItem fails the type pattern, so this one check covers a model without
            // schedules.
            if (!(cbSchedules.SelectedItem is ViewSchedule schedule))
            {
                MessageBox.Show("The model has no schedule.", Text);
                return;
            }
            // Only an empty box opens the save dialog, with a default name taken from the
            // schedule. A typed path is used as it is, and the copy below overwrites any file
            // already there.
            if (txtExportPath.Text.Length == 0)
            {
                using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*", FileName = schedule.Name + ".txt" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    txtExportPath.Text = dialog.FileName;
                }
            }
            ScheduleSyncer exporter = new ScheduleSyncer(doc);
            // A false result stops the export before any file is made.
            if (!exporter.CollectScheduleFields(schedule, out Dictionary<ElementId, string> parameterIds))
            {
                MessageBox.Show("The schedule has columns that are not code parameters.", Text);
                return;
            }
            // A failed export ends here with no message of its own. The temporary file is deleted
            // only after the copy succeeds.
            if (!exporter.ExportScheduleCsv(schedule, parameterIds, out string tempPath)) return;
            File.Copy(tempPath, txtExportPath.Text, true);
            File.Delete(tempPath);
            MessageBox.Show("Exported to " + txtExportPath.Text, Text);
        }

        private void Read()
        {
            // Unlike Export, any path that names no existing file, including an empty box, opens
            // the file dialog.
            if (!File.Exists(txtImportPath.Text))
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    txtImportPath.Text = dialog.FileName;
                }
            }
            syncer = new ScheduleSyncer(doc);
            // Apply's Enabled state holds the import result. Success fills the grid from the
            // header keys and structures; failure clears rows left from an earlier Read.
            btnApply.Enabled = syncer.ImportCsv(txtImportPath.Text, out string[] headerKeys, out List<CodeStructure> structures);
            if (btnApply.Enabled) syncer.FillGrid(dgvRows, headerKeys.ToList(), structures);
            else dgvRows.Rows.Clear();
        }

        private void Apply()
        {
            // Writes what the grid holds, using the syncer from the last successful Read, and then
            // closes the window with OK.
            syncer.WriteToElements(dgvRows);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
