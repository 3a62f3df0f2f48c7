/*
 * Shows and edits three string override parameters of one element: the ones named by
 * IfcSharedParameters.SharedParameterGuid36, SharedParameterGuid37 and SharedParameterGuid38. The
 * constructor fills each box from the element's current value. Save creates the shared parameters
 * when the first is missing, then writes all three trimmed values in one transaction. If any write
 * fails it rolls back and keeps the dialog open.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// The element's manual codes: the override parameters that the tracker reads before anything
    /// else (system, component type, component occurrence). OK writes all three in one
    /// transaction; Cancel writes nothing.
    /// </summary>
    public class SetTFMManualUI : Form
    {
        /// <summary>
        /// The element whose parameters are read and written; its Document supplies the
        /// transaction.
        /// </summary>
        private readonly Element element;
        private readonly TextBox txtRefPriSysOverride = new TextBox { Name = "txtRefPriSysOverride", Width = 240 };
        private readonly TextBox txtRefCompTypeOverride = new TextBox { Name = "txtRefCompTypeOverride", Width = 240 };
        private readonly TextBox txtRefCompInstOverride = new TextBox { Name = "txtRefCompInstOverride", Width = 240 };
        private readonly Button btnOk = new Button { Name = "btnOk", Text = "OK" };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        public SetTFMManualUI(Element element)
        {
            this.element = element;
            // element.Name is read here, so the element must not be null.
            Text = "Manual Codes: " + element.Name;
            Width = 300;
            Height = 260;
            StartPosition = FormStartPosition.CenterScreen;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] {
                new Label { Text = "System (class.no1.no2)", AutoSize = true }, txtRefPriSysOverride,
                new Label { Text = "Component type (class.no1.no2)", AutoSize = true }, txtRefCompTypeOverride,
                new Label { Text = "Component occurrence number", AutoSize = true }, txtRefCompInstOverride });
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            Controls.Add(panel);
            Controls.Add(buttons);
            // Enter triggers OK; Esc triggers Cancel, which closes with Cancel through its
            // DialogResult.
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // The values are read once, when the dialog opens.
            txtRefPriSysOverride.Text = SharedParameterFactory.GetStringParameter(element, IfcSharedParameters.SharedParameterGuid36);
            txtRefCompTypeOverride.Text = SharedParameterFactory.GetStringParameter(element, IfcSharedParameters.SharedParameterGuid37);
            txtRefCompInstOverride.Text = SharedParameterFactory.GetStringParameter(element, IfcSharedParameters.SharedParameterGuid38);
            btnOk.Click += (sender, e) => Save();
        }

        private void Save()
        {
            Document doc = element.Document;
            // The override parameters are made where they are missing, as the tracker makes them.
            if (element.get_Parameter(IfcSharedParameters.SharedParameterGuid36) == null)
            {
                // Called before this dialog's transaction starts, so it runs outside it.
                new IfcSharedParameters(doc).CreateExtendedParameters();
            }
            using (Transaction t = new Transaction(doc, "Set manual codes"))
            {
                t.Start();
                // The non-short-circuit & runs all three writes even after one fails, so written
                // is true only when every write succeeded, and the rollback below undoes any that
                // did succeed.
                bool written = SharedParameterFactory.SetStringParameter(txtRefPriSysOverride.Text.Trim(), element, IfcSharedParameters.SharedParameterGuid36)
                    & SharedParameterFactory.SetStringParameter(txtRefCompTypeOverride.Text.Trim(), element, IfcSharedParameters.SharedParameterGuid37)
                    & SharedParameterFactory.SetStringParameter(txtRefCompInstOverride.Text.Trim(), element, IfcSharedParameters.SharedParameterGuid38);
                if (!written)
                {
                    t.RollBack();
                    MessageBox.Show("The manual codes could not be written.", Text);
                    return;
                }
                t.Commit();
            }
            // OK is set only after the commit, so the caller sees OK only when the codes were
            // stored.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
