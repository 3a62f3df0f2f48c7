/*
 * Checks two settings commands through their effect on the tracker. CndAddFilterAsSettings turns
 * each ticked view filter into a tracker setting keyed by _FilterPrefix plus the filter's name.
 * Running the tracker on that setting then codes the filter's elements, and a run on their
 * category leaves them out. The command needs an open tracker window and a ticked filter.
 * ObjectNaming stores flags in GlobalSettingsEx that make a later tracker run write the IFC
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObvoLia.Tests
{
	public class FilterAndNamingTests : System.IDisposable
	{
		/// <summary>The rule sets are installed as for the tracker tests.</summary>
		public FilterAndNamingTests() => new TrackerTests();

		public void Dispose() => CodeUI.Dialog()?.Close();

		private static CodeUI RunTracker(TestModel model, string category) => TrackerTests.RunTracker(model, category);

		/// <summary>
		/// Ticks exactly the named filters and unticks the others; with no names, every box ends
		/// unticked.
		/// </summary>
		private static void Tick(Form form, params string[] names)
		{
			CheckedListBox list = (CheckedListBox)form.Controls.Find("clbFilters", true).Single();
			for (int i = 0; i < list.Items.Count; i++)
				list.SetItemChecked(i, names.Contains(list.Items[i].ToString()));
			// Posted, so that a message it shows runs outside the timer's tick.
			form.BeginInvoke((System.Action)(() => ((Button)form.Controls.Find("btnOk", true).Single()).PerformClick()));
		}

		[Fact]
		public void ATickedFilterBecomesATrackerSettingOfItsOwn()
		{
			TestModel model = new TestModel();
			CodeUI tracker = RunTracker(model, "Walls");
			Assert.Equal(Result.Succeeded, model.Answer(new CndAddFilterAsSettings(), form => Tick(form, "Exterior walls W1")));

			// Only filter element 2000 is stored as a filter setting.
			Assert.Equal(new long[] { 2000 }, FilterStorageEx.Get(model.Doc).Select(x => x.Value));
			string key = CodeTrackerUtils._FilterPrefix + "Exterior walls W1";
			// The new setting selects by the filter's element id.
			Assert.Equal(2000, CodeTrackerStorageEx.GetSettings(model.Doc, key, false).CategoryItem.SelectionId);
			Assert.Contains(((ComboBox)tracker.Controls.Find("cbCategoryItem", true).Single()).Items.Cast<CategoryItem>(), c => c.Name == key);

			// The filter's wall is coded under its own setting and left out of the walls.
			Assert.Equal(new[] { "W1" }, Marks(RunTracker(model, key), model.Doc));
			// W1 now belongs to the filter's setting, so a walls run codes only W2 and W3.
			Assert.Equal(new[] { "W2", "W3" }, Marks(RunTracker(model, "Walls"), model.Doc));
		}

		[Fact]
		public void FiltersAsSettingsNeedsTheTrackerWindowAndATickedFilter()
		{
			TestModel model = new TestModel();
			List<string> dialogs = new List<string>();
			// Without a tracker window, the command shows one message and still returns Succeeded.
			Assert.Equal(Result.Succeeded, model.Run(new CndAddFilterAsSettings(), dialogs));
			Assert.Single(dialogs);
			RunTracker(model, "Walls");
			dialogs.Clear();
			bool ticked = false;
			model.Answer(new CndAddFilterAsSettings(), form =>
			{
				// The first showing of the selector presses OK with nothing ticked; a later
				// showing is closed instead.
				if (form is ElementFilterSelector && !ticked) { ticked = true; Tick(form); }
				else if (form is ElementFilterSelector) form.Close();
			}, dialogs);
			Assert.Contains(dialogs, d => d.Contains("No filter is ticked."));
			Assert.Empty(FilterStorageEx.Get(model.Doc));
		}

		/// <summary>
		/// Marks are sorted, so the comparison does not depend on row order.
		/// </summary>
		private static IEnumerable<string> Marks(CodeUI form, Document doc) =>
			form.dataGridView1.Rows.Cast<DataGridViewRow>().Select(r => ((CodeStructure)r.Tag).Element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString()).OrderBy(m => m);

		[Fact]
		public void ObjectNamingFlagsMakeTheTrackerWriteTheIfcParameters()
		{
			TestModel model = new TestModel();
			model.Answer(new ObjectNaming(), form =>
			{
				((CheckBox)form.Controls.Find("chkUpdateIfcName", true).Single()).Checked = true;
				((CheckBox)form.Controls.Find("chkUpdateIfcReference", true).Single()).Checked = true;
				((Button)form.Controls.Find("btnOk", true).Single()).PerformClick();
			});
			GlobalSettingsEx settings = GlobalSettingsEx.GetSettings(model.Doc, true);
			// The layer flag stays off because its box was never ticked.
			Assert.True(settings.UpdateIfcName && settings.UpdateIfcReference && !settings.UpdateIfcLayer);

			RunTracker(model, "Walls");
			Element wall = model.Doc.GetElement(new ElementId(1001L));
			// The IFC reference must equal the RefString, and the IFC name must equal the
			// element's family and type.
			Assert.Equal(wall.get_Parameter(SharedParamUtil.GuidRefString).AsString(), wall.get_Parameter(SharedParamUtil.GuidIfcReference).AsString());
			Assert.Equal(CodeTrackerUtils.GetFamilyAndType(new CodeStructure(new CodeTrackerStorageEx(), wall, (ElementType)model.Doc.GetElement(wall.GetTypeId()))),
				wall.get_Parameter(SharedParamUtil.GuidIfcName).AsString());
			// With the layer flag off, the wall has no IFC presentation layer parameter at all.
			Assert.Null(wall.get_Parameter(SharedParamUtil.GuidIfcPresentationLayer));
		}
	}
}
