/*
 * Loads a text file into the model's keynote table or assembly code table. The radio buttons
 * choose between KeynoteTableLoader's two methods. The path is typed or picked through Browse, and
 * Load passes it, trimmed, to the chosen loader. Load never closes the form, so several files can
 * be loaded in a row; Close or Esc ends the dialog.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// Loads a keynote file or an assembly code file into the model's table; KeynoteTableLoader
    /// reports the outcome.
    /// </summary>
    public class ResourceDialog : Form
    {
        private readonly Document doc;
        /// <summary>
        /// Keynote is the default. Both radio buttons share one panel, so ticking one clears the
        /// other.
        /// </summary>
        private readonly RadioButton rbKeynote = new RadioButton { Name = "rbKeynote", Text = "Keynote file", AutoSize = true, Checked = true };
        private readonly RadioButton rbAssemblyCode = new RadioButton { Name = "rbAssemblyCode", Text = "Assembly code file", AutoSize = true };
        private readonly TextBox txtPath = new TextBox { Name = "txtPath", Width = 300 };
        private readonly Button btnBrowse = new Button { Name = "btnBrowse", Text = "Browse..." };
        private readonly Button btnLoad = new Button { Name = "btnLoad", Text = "Load" };
        private readonly Button btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.Cancel };

        public ResourceDialog(Document doc)
        {
            this.doc = doc;
            Text = "Keynotes and Assembly Codes";
            Width = 360;
            Height = 220;
            StartPosition = FormStartPosition.CenterScreen;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { rbKeynote, rbAssemblyCode, new Label { Text = "File", AutoSize = true }, txtPath, btnBrowse });
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { btnClose, btnLoad });
            Controls.Add(panel);
            Controls.Add(buttons);
            // Close carries DialogResult.Cancel, so Esc or Close ends the dialog, while Load
            // leaves it open.
            CancelButton = btnClose;

            btnBrowse.Click += (sender, e) => Browse();
            btnLoad.Click += (sender, e) => LoadFile();
        }

        private void Browse()
        {
            // The filter offers .txt files first and all files second.
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The chosen path fills the box, where it can still be edited before Load.
                    txtPath.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// The loader checks the file and shows its own messages; the dialog stays open for another file.
        /// </summary>
        private void LoadFile()
        {
            if (rbKeynote.Checked)
            {
                // The trimmed path goes to the loader as it is, even when empty; the loader does
                // the checks.
                KeynoteTableLoader.LoadKeynoteTableFromFile(doc, txtPath.Text.Trim());
            }
            else
            {
                KeynoteTableLoader.LoadAssemblyCodeTableFromFile(doc, txtPath.Text.Trim());
            }
        }
    }
}
