/*
 * A list of the model's parameter filters, in name order. OK replaces the active document's
 * selection with the elements CodeTrackerUtils.GetElementsByFilter returns for the chosen filter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObvoLia
{
	/// <summary>
	/// Lists the model's filters; OK makes the chosen filter's elements the current selection.
	/// </summary>
	public class FilterSelector : Form
	{
		private readonly UIApplication uiApp;
		private readonly ListBox lbFilters = new ListBox { Name = "lbFilters", Dock = DockStyle.Fill };
		private readonly Button btnOk = new Button { Name = "btnOk", Text = "OK", Dock = DockStyle.Right };
		private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };

		public FilterSelector(UIApplication uiApp)
		{
			this.uiApp = uiApp;
			Text = "Select Filter";
			Width = 360;
			Height = 320;
			StartPosition = FormStartPosition.CenterScreen;
			System.Windows.Forms.Panel buttons = new System.Windows.Forms.Panel { Dock = DockStyle.Bottom, Height = 32 };
			buttons.Controls.Add(btnOk);
			buttons.Controls.Add(btnCancel);
			Controls.Add(lbFilters);
			Controls.Add(buttons);
			CancelButton = btnCancel;

			Document doc = uiApp.ActiveUIDocument.Document;
			foreach (Element filter in new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).OrderBy(x => x.Name))
			{
				lbFilters.Items.Add(new XElementFilterItem(filter));
			}
			// OK has no DialogResult of its own, so only SelectFilterElements closes the form.
			btnOk.Click += (sender, e) => SelectFilterElements();
		}

		private void SelectFilterElements()
		{
			// With no list entry chosen, OK does nothing and the dialog stays open.
			if (!(lbFilters.SelectedItem is XElementFilterItem item)) return;
			Document doc = uiApp.ActiveUIDocument.Document;
			// The item keeps only the filter's id as a number; the element is looked up again in
			// the active document.
			ParameterFilterElement filter = doc.GetElement(new ElementId(item.ParameterFilterElementId)) as ParameterFilterElement;
			List<ElementId> ids = CodeTrackerUtils.GetElementsByFilter(filter).Select(x => x.Id).ToList();
			// SetElementIds replaces the whole current selection rather than adding to it.
			uiApp.ActiveUIDocument.Selection.SetElementIds(ids);
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
