/*
 * Tests the code tracker: the command's expiry stop, the codes and numbers its window gives to
 * walls, keeping or resetting numbers across runs, locked numbers from a source parameter,
 * exclusions, and marking of unknown codes. The constructor copies the shipped component and
 * system rule files to their default rule set paths before each test, and ToolsTests reuses it for
 * the same purpose. RunTracker repeats the command's initialisation inside a transaction group. It
 * then picks a category in the shared CodeUI window and runs it, executing the pending external
 * event so values are written before it returns.
 */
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
			// Overwrite is on, so a file left by an earlier test is replaced.
			foreach (var (type, file) in new[] { (SourceType.TFMComponentType, "components.xml"), (SourceType.TFMSystem, "systems.xml") })
			{
				string path = CodeTrackerUtils.GetDefaultRulesetPath(type);
				// The rule set folder may not exist yet.
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rules", file), path, true);
			}
		}

		public void Dispose() => CodeUI.Dialog()?.Close();

		/// <summary>What CmdTracker does behind its expiry check, then a Run of the window for the category.</summary>
		internal static CodeUI RunTracker(TestModel model, string category, bool resetAll = false, List<string> dialogs = null)
		{
			Document doc = model.Doc;
			// Assimilate merges the init and storage steps into a single transaction.
			using (TransactionGroup group = new TransactionGroup(doc, "Initialize Code Tracker"))
			{
				group.Start();
				Assert.Equal(Result.Succeeded, new ClassificationInit(model.UIApp.ActiveUIDocument).Init());
				new StorageInitializer(doc).InitDefaultStorage();
				group.Assimilate();
			}
			// Reuses an open window, so repeated runs in one test act on the same form.
			CodeUI form = CodeUI.Dialog() ?? CodeUI.Dialog(model.UIApp);
			form.Show();
			ComboBox categories = (ComboBox)form.Controls.Find("cbCategoryItem", true).Single();
			// Single throws unless exactly one category has that name.
			categories.SelectedItem = categories.Items.Cast<CategoryItem>().Single(c => c.Name == category);
			((CheckBox)form.Controls.Find("chkResetAll", true).Single()).Checked = resetAll;
			TestModel.Dialogs(() =>
			{
				((Button)form.Controls.Find("btnRun", true).Single()).PerformClick();
				// The Run click queues its work as an external event; RunPending executes it here
				// so the model is updated before the asserts.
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
			// The command returns Succeeded yet shows a single dialog, opens no window and binds
			// no parameters, so it stops before initialisation.
			Assert.Equal(Result.Succeeded, model.Run(new CmdTracker(), dialogs));
			Assert.Single(dialogs);
			Assert.Null(CodeUI.Dialog());
			Assert.Equal(0, model.Doc.ParameterBindings.Size);
		}

		private static List<string[]> Rows(CodeUI form) =>
			form.dataGridView1.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToList();

		[Fact]
		public void TheWindowsRunCodesAndNumbersTheCategorysElementsInTheModel()
		{
			TestModel model = new TestModel();
			CodeUI form = RunTracker(model, "Walls");
			// The system rules give the exterior and interior wall codes; each wall gets its numbers.
			Assert.Equal(new[]
			{
				new[] { "2310", "101", "101", "001", "EBA", "101", "101" },
				new[] { "2310", "101", "102", "002", "EBA", "101", "102" },
				new[] { "2420", "101", "103", "003", "EBA", "101", "103" },
			}, Rows(form).Select(r => r.Skip(2).ToArray()));

			string saved = Path.Combine(model.Temp, "coded.xml");
			model.Doc.SaveAs(saved);
			Element wall = new TestModel(saved).Doc.GetElement(new ElementId(1001L));
			Assert.Equal("2310", Value(wall, SharedParamUtil.GuidRefPriSysClass));
			Assert.Equal("102", Value(wall, SharedParamUtil.GuidRefPriSysNo2));
			Assert.Equal("EBA", Value(wall, SharedParamUtil.GuidRefCompClass));
			// After "=" come the class and numbers joined by dashes, then ":" with the component
			// class and instance number 002, then "." with the component class and its two
			// numbers.
			Assert.Equal("=2310-101-102:EBA002.EBA-101-102", Value(wall, SharedParamUtil.GuidRefString));
		}

		[Fact]
		public void ASecondRunKeepsTheNumbersAndResetAllGivesThemAgain()
		{
			TestModel model = new TestModel();
			RunTracker(model, "Walls").Close();
			// With wall 1001 deleted, the second run keeps 101 and 103 instead of closing the gap.
			TestModel.InTransaction(model.Doc, () => model.Doc.Delete(new ElementId(1001L)));
			CodeUI form = RunTracker(model, "Walls");
			Assert.Equal(new[] { "101", "103" }, Rows(form).Select(r => r[4]));
			// resetAll numbers again from 101, so wall 1002 moves from 103 to 102 and the new
			// value is written to the model.
			form = RunTracker(model, "Walls", resetAll: true);
			Assert.Equal(new[] { "101", "102" }, Rows(form).Select(r => r[4]));
			Assert.Equal("102", Value(model.Doc.GetElement(new ElementId(1002L)), SharedParamUtil.GuidRefPriSysNo2));
		}

		[Fact]
		public void NumbersFromASourceParameterAreLockedAndKept()
		{
			TestModel model = new TestModel();
			RunTracker(model, "Walls").Close();
			CodeTrackerStorageEx global = CodeTrackerStorageEx.GetSettings(model.Doc, CodeTrackerUtils._Global, false);
			// Makes the Mark parameter the global source of second numbers; wall 1002's mark is
			// then set to W17.
			global.IdRefPriSysNo2 = CodeTrackerUtils.GetBuiltInData(BuiltInParameter.ALL_MODEL_MARK, true, SpecTypeId.String.Text);
			CodeTrackerStorageEx.SaveSettings(model.Doc, CodeTrackerUtils._Global, global);
			TestModel.InTransaction(model.Doc, () => model.Doc.GetElement(new ElementId(1002L)).get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set("W17"));
			CodeUI form = RunTracker(model, "Walls");
			// The marks W1, W2, W17 give the trailing digits as locked second numbers.
			Assert.Equal(new[] { "1", "2", "17" }, Rows(form).Select(r => r[4]));
			Assert.Equal("17", Value(model.Doc.GetElement(new ElementId(1002L)), SharedParamUtil.GuidRefPriSysNo2));
		}

		[Fact]
		public void AnExcludedElementIsLeftOutAndItsCodesCleared()
		{
			TestModel model = new TestModel();
			RunTracker(model, "Walls").Close();
			Element wall = model.Doc.GetElement(new ElementId(1001L));
			Assert.Equal("2310", Value(wall, SharedParamUtil.GuidRefPriSysClass));
			// Ticks the Exclude flag on wall 1001.
			TestModel.InTransaction(model.Doc, () => wall.get_Parameter(SharedParamUtil.GuidExclude).Set(1));
			CodeUI form = RunTracker(model, "Walls");
			// The excluded wall leaves the grid, and its class and reference string are emptied
			// rather than kept.
			Assert.Equal(2, Rows(form).Count);
			Assert.Equal("", Value(wall, SharedParamUtil.GuidRefPriSysClass));
			Assert.Equal("", Value(wall, SharedParamUtil.GuidRefString));
			// Read as a source, the Yes/No flag gives its ticked state.
			ParameterData exclude = new ParameterData { ParameterKey = SharedParamUtil.GuidExclude.ToString(), Instance = true };
			Assert.True(CodeTrackerUtils.GetParameterDataValue(wall, exclude, out string ticked) && ticked == "pYes");
			Assert.True(CodeTrackerUtils.GetParameterDataValue(model.Doc.GetElement(new ElementId(1000L)), exclude, out string unticked) && unticked == "pNo");

			// On a type, only the marker "666" excludes its elements; another value does not.
			Element interior = model.Doc.GetElement(new ElementId(101L));
			TestModel.InTransaction(model.Doc, () => interior.get_Parameter(IfcSharedParameters.SharedParameterGuid23).Set("1000"));
			// Two rows remain because wall 1001 is still excluded; the value 1000 on the interior
			// type excludes none of its walls.
			Assert.Equal(2, Rows(RunTracker(model, "Walls")).Count);
			TestModel.InTransaction(model.Doc, () => interior.get_Parameter(IfcSharedParameters.SharedParameterGuid23).Set("666"));
			// With 666, the interior type's wall drops out as well, leaving one row.
			Assert.Single(Rows(RunTracker(model, "Walls")));
		}

		[Fact]
		public void ACodeThatIsNotInTheCodeListIsMarked()
		{
			TestModel model = new TestModel();
			// Stores a rule mapping interior walls to class 9999, which the code list lacks.
			CommonUtils.StorageUtil.WriteStringFieldToStorage(RuleSetStorageEx.ruleSetSysNameEx, RuleSetStorageEx.ruleSetSysGuidEx, RuleSetStorageEx.ruleSetSysDataName,
				new List<Rule> { new Rule { Categories = new List<int> { (int)BuiltInCategory.OST_Walls }, Match = "Interior", Code = "9999" } }, model.Doc);
			CodeUI form = RunTracker(model, "Walls");
			DataGridViewRow row = form.dataGridView1.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["cRefPriSysClass"].Value == "9999");
			// Only the unknown class is shaded PaleVioletRed; the first row's class, from the
			// shipped rules, is not.
			Assert.Equal(System.Drawing.Color.PaleVioletRed, row.Cells["cRefPriSysClass"].Style.BackColor);
			Assert.NotEqual(System.Drawing.Color.PaleVioletRed, form.dataGridView1.Rows[0].Cells["cRefPriSysClass"].Style.BackColor);
		}
	}
}
