using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObvoLia.Tests
{
	public class DuplicateTests
	{
		/// <summary>The walls get these references (RefString); the tracker's parameters are made first.</summary>
		private static TestModel Model(params string[] references)
		{
			TestModel model = new TestModel();
			new IfcSharedParameters(model.Doc).CreateExtendedParameters();
			TestModel.InTransaction(model.Doc, () =>
			{
				for (int i = 0; i < references.Length; i++)
					model.Doc.GetElement(new ElementId(1000L + i)).get_Parameter(SharedParamUtil.GuidRefString).Set(references[i]);
			});
			return model;
		}

		/// <summary>Runs the command: Find with RefString, then all rows chosen; gives the rows (value, id) it listed.</summary>
		private static List<string> FindAndChooseAll(TestModel model, List<string> dialogs)
		{
			List<string> rows = new List<string>();
			model.Answer(new CmdDuplicateTracker(), form =>
			{
				if (form.Tag != null) return;
				form.Tag = "answered";
				// Posted, so that a message it shows runs outside the timer's tick.
				form.BeginInvoke((Action)(() =>
				{
					((Button)form.Controls.Find("btnFind", true).Single()).PerformClick();
					DataGridView grid = (DataGridView)form.Controls.Find("dgvDuplicates", true).Single();
					rows.AddRange(grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + " " + r.Cells[2].Value));
					grid.SelectAll();
					form.Close();
				}));
			}, dialogs);
			return rows;
		}

		[Fact]
		public void TwoElementsWithTheSameReferenceAreListedAndChoosingThemSelectsThem()
		{
			TestModel model = Model("=2310-101:ObvoLia", "=2420-101:ObvoLia", "=2310-101:ObvoLia");
			Assert.Equal(new[] { "=2310-101:ObvoLia 1000", "=2310-101:ObvoLia 1002" }, FindAndChooseAll(model, null));
			Assert.Equal(new long[] { 1000, 1002 }, model.UIApp.ActiveUIDocument.Selection.GetElementIds().Select(x => x.Value).OrderBy(x => x));
		}

		[Fact]
		public void WithAllReferencesUniqueTheCodeSaysSo()
		{
			TestModel model = Model("=2310-101:ObvoLia", "=2420-101:ObvoLia", "=2310-102:ObvoLia");
			List<string> dialogs = new List<string>();
			Assert.Empty(FindAndChooseAll(model, dialogs));
			Assert.Contains(dialogs, d => d.StartsWith("Code Plug-in Tracker: " + Strings.BrowseByData_Error2));
			Assert.Empty(model.UIApp.ActiveUIDocument.Selection.GetElementIds());
		}
	}
}
