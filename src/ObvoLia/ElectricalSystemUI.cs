using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace ObvoLia
{
    /// <summary>
    /// The panels with their circuits and the system codes the electrical helpers give them: class
    /// and first number from the panel, second number from the circuit number, system component
    /// from the circuit type. Update writes them on each circuit and on the elements it feeds.
    /// </summary>
    public class ElectricalSystemUI : Form
    {
        private readonly Document doc;
        private readonly DataGridView dgvCircuits = new DataGridView
        {
            Name = "dgvCircuits", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect
        };
        private readonly Button btnOk = new Button { Name = "btnOk", Text = "Update" };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        /// <summary>
        /// No parameter chosen: the circuit's own number and the fixed electrical codes.
        /// </summary>
        private static readonly ParameterData NoParameter = new ParameterData { Name = CodeTrackerUtils._None, ParameterKey = string.Empty, Instance = true };

        /// <summary>
        /// Per circuit: RefPriSysClass, RefPriSysNo1, RefPriSysNo2, RefPriSysComp.
        /// </summary>
        private readonly Dictionary<ElectricalSystem, string[]> codes = new Dictionary<ElectricalSystem, string[]>();

        public ElectricalSystemUI(Document doc)
        {
            this.doc = doc;
            Text = "Electrical Systems";
            Width = 720;
            Height = 360;
            StartPosition = FormStartPosition.CenterScreen;
            foreach (string column in new[] { "Panel", "Circuit", "Circuit Number", "RefPriSysClass", "RefPriSysNo1", "RefPriSysNo2", "RefPriSysComp", "Elements" })
            {
                dgvCircuits.Columns.Add(column.Replace(" ", ""), column);
            }
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            Controls.Add(dgvCircuits);
            Controls.Add(buttons);
            CancelButton = btnCancel;

            foreach (FamilyInstance panel in new PanelHandler(doc).GetPanelsWithCircuits())
            {
                CodeTrackerUtils.GetBaseEquipmentClassification(panel, out string refPriSysClass, out string refPriSysNo1);
                foreach (ElectricalSystem circuit in ((ElectricalEquipment)panel.MEPModel).GetAssignedElectricalSystems().OrderBy(c => c.Id.Value))
                {
                    CodeTrackerUtils.GetInternalCircuitNumber(circuit, NoParameter, out string circuitNumber);
                    CodeTrackerUtils.GetSystemClassification(circuit, NoParameter, out string refPriSysNo2);
                    codes[circuit] = new[] { refPriSysClass, refPriSysNo1, refPriSysNo2, CodeTrackerUtils.GetWireRefPriSysComp(circuit, NoParameter) };
                    dgvCircuits.Rows.Add(new object[] { panel.Name, circuit.Name, circuitNumber }.Concat(codes[circuit]).Concat(new object[] { circuit.Elements.Size.ToString() }).ToArray());
                }
            }
            btnOk.Click += (sender, e) => UpdateSystems();
        }

        private void UpdateSystems()
        {
            if (codes.Count == 0)
            {
                Close();
                return;
            }
            // The code parameters are made where they are missing, as the tracker makes them.
            if (codes.Keys.First().get_Parameter(SharedParamUtil.GuidRefPriSysNo2) == null)
            {
                new IfcSharedParameters(doc).CreateExtendedParameters();
            }
            // Each element a circuit feeds takes the codes of its circuit.
            List<CodeStructure> members = codes.Keys.SelectMany(c => c.Elements.Cast<Element>()).GroupBy(e => e.Id).Select(g => new CodeStructure(new CodeTrackerStorageEx(), g.First())).ToList();
            CodeTrackerUtils.PopulateMEPSystems(doc, members, false, false);
            using (Transaction t = new Transaction(doc, "Update electrical systems"))
            {
                t.Start();
                foreach (KeyValuePair<ElectricalSystem, string[]> circuit in codes)
                {
                    SetCodes(circuit.Key, circuit.Value);
                }
                foreach (CodeStructure member in members)
                {
                    ElectricalSystem circuit = member.MEPSystems.OfType<ElectricalSystem>().FirstOrDefault(codes.ContainsKey);
                    if (circuit != null) SetCodes(member.Element, codes[circuit]);
                }
                t.Commit();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Writes the codes that were found; an empty one leaves the parameter as it is.
        /// </summary>
        private static void SetCodes(Element element, string[] values)
        {
            System.Guid[] guids = { SharedParamUtil.GuidRefPriSysClass, SharedParamUtil.GuidRefPriSysNo1, SharedParamUtil.GuidRefPriSysNo2, SharedParamUtil.GuidRefPriSysComp };
            for (int i = 0; i < guids.Length; i++)
            {
                if (!string.IsNullOrEmpty(values[i])) CodeTrackerUtils.SetParameterString(element, guids[i], values[i]);
            }
        }
    }
}
