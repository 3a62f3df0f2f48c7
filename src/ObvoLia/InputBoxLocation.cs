/*
 * Edits the project's location code, held in a shared string parameter on Project Information. The
 * constructor fills the box from that parameter. On OK, Save trims the text and rejects it when
 * empty. It makes the shared parameters when Project Information lacks this one, then writes the
 * value inside its own transaction. A failed write rolls back and keeps the dialog open.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// The project's location code (RefPriSysLoc on Project Information), which the calculators
    /// give every element. OK writes it in a transaction; Cancel writes nothing.
    /// </summary>
    public class InputBoxLocation : Form
    {
        private readonly Document doc;
        private readonly TextBox txtLocation = new TextBox { Name = "txtLocation", Width = 240 };
        private readonly Button btnOk = new Button { Name = "btnOk", Text = "OK" };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        public InputBoxLocation(Document doc)
        {
            this.doc = doc;
            Text = "Project Location";
            Width = 300;
            Height = 150;
            StartPosition = FormStartPosition.CenterScreen;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { new Label { Text = "Location code", AutoSize = true }, txtLocation });
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            Controls.Add(panel);
            Controls.Add(buttons);
            // Enter in the text box clicks OK and runs Save; Esc clicks Cancel.
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // Shows the value already stored, so OK without edits writes it back unchanged.
            txtLocation.Text = SharedParameterFactory.GetStringParameter(doc.ProjectInformation, IfcSharedParameters.SharedParameterGuid01);
            btnOk.Click += (sender, e) => Save();
        }

        private void Save()
        {
            // Trimming means a code of only spaces counts as empty and is refused.
            string location = txtLocation.Text.Trim();
            if (location.Length == 0)
            {
                MessageBox.Show("Enter a location code.", Text);
                return;
            }
            // The parameter is made where it is missing, as the tracker makes it.
            if (doc.ProjectInformation.get_Parameter(IfcSharedParameters.SharedParameterGuid01) == null)
            {
                // This runs before the transaction below is started.
                new IfcSharedParameters(doc).CreateExtendedParameters();
            }
            // Revit only lets a parameter change inside a started transaction.
            using (Transaction t = new Transaction(doc, "Set project location"))
            {
                t.Start();
                if (!SharedParameterFactory.SetStringParameter(location, doc.ProjectInformation, IfcSharedParameters.SharedParameterGuid01))
                {
                    // On a failed write the transaction is undone and the dialog stays open for
                    // another try.
                    t.RollBack();
                    MessageBox.Show("The location code could not be written.", Text);
                    return;
                }
                t.Commit();
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
