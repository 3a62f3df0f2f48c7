using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObvoLia.Tests
{
	public class TrackerTests : IDisposable
	{
		/// <summary>Installs the shipped rule sets where ClassificationInit reads them.</summary>
		public TrackerTests()
		{
			foreach (var (type, file) in new[] { (SourceType.TFMComponentType, "components.xml"), (SourceType.TFMSystem, "systems.xml") })
			{
				string path = CodeTrackerUtils.GetDefaultRulesetPath(type);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rules", file), path, true);
			}
		}

		public void Dispose() => CodeUI.Dialog()?.Close();

		/// <summary>What CmdTracker does behind its expiry check, then a Run of the window for the category.</summary>
		private static CodeUI RunTracker(TestModel model, string category, bool resetAll = false, List<string> dialogs = null)
		{
			Document doc = model.Doc;
			using (TransactionGroup group = new TransactionGroup(doc, "Initialize Code Tracker"))
			{
				group.Start();
				Assert.Equal(Result.Succeeded, new ClassificationInit(model.UIApp.ActiveUIDocument).Init());
				new StorageInitializer(doc).InitDefaultStorage();
				group.Assimilate();
			}
			CodeUI form = CodeUI.Dialog() ?? CodeUI.Dialog(model.UIApp);
			form.Show();
			ComboBox categories = (ComboBox)form.Controls.Find("cbCategoryItem", true).Single();
			categories.SelectedItem = categories.Items.Cast<CategoryItem>().Single(c => c.Name == category);
			((CheckBox)form.Controls.Find("chkResetAll", true).Single()).Checked = resetAll;
			TestModel.Dialogs(() =>
			{
				((Button)form.Controls.Find("btnRun", true).Single()).PerformClick();
				ExternalEvent.RunPending(model.UIApp);
			}, dialogs);
			return form;
		}

		private static string Value(Element e, Guid guid) => e.get_Parameter(guid)?.AsString();

		[Fact]
		public void CmdTrackerStopsAtTheExpiryCheck()
		{
			TestModel model = new TestModel();
			List<string> dialogs = new List<string>();
			Assert.Equal(Result.Succeeded, model.Run(new CmdTracker(), dialogs));
			Assert.Single(dialogs);
			Assert.Null(CodeUI.Dialog());
			Assert.Equal(0, model.Doc.ParameterBindings.Size);
		}

		[Fact]
		public void TheWindowsRunCodesAndNumbersTheCategorysElements()
		{
			TestModel model = new TestModel();
			CodeUI form = RunTracker(model, "Walls");
			DataGridView grid = (DataGridView)form.Controls.Find("dataGridView1", true).Single();
			List<string[]> rows = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToList();
			Assert.Equal(3, rows.Count);

			Document doc = model.Doc;
			foreach (long id in new long[] { 1000, 1001, 1002 })
			{
				Element wall = doc.GetElement(new ElementId(id));
				Assert.False(string.IsNullOrEmpty(Value(wall, SharedParamUtil.GuidRefPriSysClass)));
				Assert.Contains(rows, r => r[1] == Value(wall, SharedParamUtil.GuidRefString));
			}
			File.WriteAllLines("/tmp/tracker-rows.txt", rows.Select(r => string.Join(" | ", r)));
		}
	}
}
