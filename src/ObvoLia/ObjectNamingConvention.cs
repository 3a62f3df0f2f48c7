/*
 * Edits the project's GlobalSettingsEx. The flags choose which IFC parameters a tracker run
 * writes, alongside the door fire-rating source parameter and the global element filter with its
 * exclusive flag. The constructor copies the settings into the controls and lists the model's
 * parameter filters after a leading none entry. PickDoorFireRating writes its choice into the
 * settings object as soon as it is made. Save copies the remaining controls into the same object
 * and makes the IFC shared parameters the ticked flags need. It then stores the settings. A failed
 * store keeps the dialog open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObvoLia
{
    /// <summary>
    /// The project's naming settings (GlobalSettingsEx): which IFC parameters a tracker run
    /// writes, the door fire-rating source and the global element filter.
    /// </summary>
    public class ObjectNamingConvention : Form
    {
        private readonly Document doc;
        private readonly GlobalSettingsEx settings;
        private readonly CheckBox chkUpdateIfcName = new CheckBox { Name = "chkUpdateIfcName", Text = "Write IFC name", AutoSize = true };
        private readonly CheckBox chkUpdateIfcReference = new CheckBox { Name = "chkUpdateIfcReference", Text = "Write IFC reference", AutoSize = true };
        private readonly CheckBox chkUpdateIfcClassification = new CheckBox { Name = "chkUpdateIfcClassification", Text = "Write IFC classification", AutoSize = true };
        private readonly CheckBox chkUpdateIfcLayer = new CheckBox { Name = "chkUpdateIfcLayer", Text = "Write IFC presentation layer", AutoSize = true };
        private readonly Button btnIdDoorFireRating = new Button { Name = "btnIdDoorFireRating", AutoSize = true };
        private readonly ComboBox cbElementFilter = new ComboBox { Name = "cbElementFilter", DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
        private readonly CheckBox chkFilterIsExclusive = new CheckBox { Name = "chkFilterIsExclusive", Text = "Filter is exclusive", AutoSize = true };
        private readonly Button btnOk = new Button { Name = "btnOk", Text = "OK" };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        public ObjectNamingConvention(UIDocument uidoc)
        {
            doc = uidoc.Document;
            settings = GlobalSettingsEx.GetSettings(doc, true);
            Text = "Object Naming";
            Width = 380;
            Height = 340;
            StartPosition = FormStartPosition.CenterScreen;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { chkUpdateIfcName, chkUpdateIfcReference, chkUpdateIfcClassification, chkUpdateIfcLayer,
                new Label { Text = "Door fire rating", AutoSize = true }, btnIdDoorFireRating,
                new Label { Text = "Element filter", AutoSize = true }, cbElementFilter, chkFilterIsExclusive });
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            Controls.Add(panel);
            Controls.Add(buttons);
            // No AcceptButton is set, so Enter does not run Save.
            CancelButton = btnCancel;

            chkUpdateIfcName.Checked = settings.UpdateIfcName;
            chkUpdateIfcReference.Checked = settings.UpdateIfcReference;
            chkUpdateIfcClassification.Checked = settings.UpdateIfcClassification;
            chkUpdateIfcLayer.Checked = settings.UpdateIfcLayer;
            chkFilterIsExclusive.Checked = settings.FilterIsExclusive;
            btnIdDoorFireRating.Text = settings.IdDoorFireRating.Name;
            // The none entry always comes first, so the fallback below can pick index 0.
            cbElementFilter.Items.Add(new XElementFilterItem(CodeTrackerUtils._None));
            foreach (Element filter in new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).OrderBy(x => x.Name))
            {
                cbElementFilter.Items.Add(new XElementFilterItem(filter));
            }
            // The stored filter id picks its entry. When no entry has that id, for example because
            // the filter has since been deleted, the first entry (none) is selected.
            cbElementFilter.SelectedItem = cbElementFilter.Items.Cast<XElementFilterItem>().FirstOrDefault(x => x.ParameterFilterElementId == settings.IdElementFilter) ?? cbElementFilter.Items[0];

            btnIdDoorFireRating.Click += (sender, e) => PickDoorFireRating();
            // OK has no DialogResult, so only a successful Save closes the form.
            btnOk.Click += (sender, e) => Save();
        }

        /// <summary>
        /// Shows over Revit's window; Revit's handle is no window of this process under Mono.
        /// </summary>
        public new DialogResult ShowDialog(IWin32Window owner)
        {
            // A null owner or one with a zero handle falls back to the parentless ShowDialog.
            // Because this method hides the base one with new, only calls made through an
            // ObjectNamingConvention reference reach it.
            return owner == null || owner.Handle == System.IntPtr.Zero ? ShowDialog() : base.ShowDialog(owner);
        }

        private void PickDoorFireRating()
        {
            // The auto entry comes first and has no ParameterKey, so its NotSet is true. Instance
            // is true.
            List<ParameterData> parameters = new List<ParameterData> { new ParameterData { Name = CodeTrackerUtils._Auto, Instance = true } };
            // The door category's parameters follow the auto entry.
            parameters.AddRange(CodeTrackerUtils.GetParameters(doc, BuiltInCategory.OST_Doors));
            using (ParameterSelector selector = new ParameterSelector(parameters, settings.IdDoorFireRating))
            {
                // Only OK with a chosen parameter changes the setting; Cancel keeps the earlier
                // source and button text.
                if (selector.ShowDialog(this) == DialogResult.OK && selector.ParameterItem != null)
                {
                    settings.IdDoorFireRating = selector.ParameterItem;
                    btnIdDoorFireRating.Text = selector.ParameterItem.Name;
                }
            }
        }

        private void Save()
        {
            settings.UpdateIfcName = chkUpdateIfcName.Checked;
            settings.UpdateIfcReference = chkUpdateIfcReference.Checked;
            settings.UpdateIfcClassification = chkUpdateIfcClassification.Checked;
            settings.UpdateIfcLayer = chkUpdateIfcLayer.Checked;
            settings.FilterIsExclusive = chkFilterIsExclusive.Checked;
            XElementFilterItem filter = (XElementFilterItem)cbElementFilter.SelectedItem;
            // An id of 0 is stored as -1; any other id is cast to int.
            settings.IdElementFilter = filter.ParameterFilterElementId == 0 ? -1 : (int)filter.ParameterFilterElementId;

            // The IFC parameters the flags ask for are made where they are missing.
            IfcSharedParameters parameters = new IfcSharedParameters(doc);
            // Each ticked flag adds one shared property: reference adds 05, name adds 07,
            // classification adds 08 and layer adds 09. With only name and layer ticked, the list
            // is [07, 09]. With no flag ticked it stays empty.
            List<SharedProperty> wanted = new List<SharedProperty>();
            if (settings.UpdateIfcReference) wanted.Add(parameters.ParameterProperty05);
            if (settings.UpdateIfcName) wanted.Add(parameters.ParameterProperty07);
            if (settings.UpdateIfcClassification) wanted.Add(parameters.ParameterProperty08);
            if (settings.UpdateIfcLayer) wanted.Add(parameters.ParameterProperty09);
            parameters.CreateParametersFor(wanted);

            // The parameters above are made before the settings are stored.
            if (!GlobalSettingsEx.SetSettings(settings, doc))
            {
                MessageBox.Show("The naming settings could not be saved.", Text);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
