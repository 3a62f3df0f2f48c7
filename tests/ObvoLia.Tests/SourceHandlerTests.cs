/*
 * Drives the source settings command through its windows, then checks what it stores for each
 * category and how the tracker numbers the walls afterwards. MarkForWallsThen returns one callback
 * that TestModel's timer calls for every modal window. A step counter shared by its calls sets the
 * order: choose Walls and open the parameter selector, pick Mark there, then click Save or Cancel
 * once the button reads Mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObvoLia.Tests
{
	public class SourceHandlerTests : IDisposable
	{
		/// <summary>The rule sets are installed as for the tracker tests.</summary>
		public SourceHandlerTests() => new TrackerTests();

		/// <summary>
		/// Closes the tracker window a test opened, because the source settings command will not
		/// run while one is open.
		/// </summary>
		public void Dispose() => CodeUI.Dialog()?.Close();

		/// <summary>
		/// Chooses Walls, picks Mark for its RefPriSysNo2 in the ParameterSelector, then clicks the
		/// given button. The pick is posted, so that the selector runs outside the timer's tick.
		/// </summary>
		private static Action<Form> MarkForWallsThen(string button)
		{
			// 0 means Walls is still to be chosen; 1 waits for Mark to appear on the button; 2
			// means done, so later ticks leave the window alone.
			int step = 0;
			return form =>
			{
				if (form is ParameterSelector selector)
				{
					ComboBox list = (ComboBox)selector.Controls.Find("comboBox1", true).Single();
					list.SelectedItem = list.Items.Cast<ParameterData>().Single(p => p.Name == "Mark");
					((Button)selector.Controls.Find("button1", true).Single()).PerformClick();
				}
				else if (form is SourceHandler handler && step == 0)
				{
					step = 1;
					ComboBox settings = (ComboBox)handler.Controls.Find("cbSetting", true).Single();
					settings.SelectedItem = settings.Items.Cast<CategoryItem>().Single(c => c.Name == "Walls");
					handler.BeginInvoke((Action)(() => ((Button)handler.Controls.Find("btnIdRefPriSysNo2", true).Single()).PerformClick()));
				}
				else if (form is SourceHandler done && step == 1 && done.Controls.Find("btnIdRefPriSysNo2", true).Single().Text == "Mark")
				{
					// The final click comes only after the selector has closed and its pick shows
					// as the button text.
					step = 2;
					((Button)done.Controls.Find(button, true).Single()).PerformClick();
				}
			};
		}

		[Fact]
		public void ASourceSavedForWallsMakesTheirSettingAndTheTrackerNumbersByIt()
		{
			TestModel model = new TestModel();
			Assert.Equal(Result.Succeeded, model.Answer(new CndSourceSettings(), MarkForWallsThen("btnSave")));

			CodeTrackerStorageEx walls = CodeTrackerStorageEx.GetSettings(model.Doc, "Walls", false);
			// The key is the built-in parameter's integer value written as text.
			Assert.Equal(((int)BuiltInParameter.ALL_MODEL_MARK).ToString(), walls.IdRefPriSysNo2.ParameterKey);
			Assert.Equal((int)BuiltInCategory.OST_Walls, walls.CategoryItem.SelectionId);
			// Saving the walls setting leaves the global RefPriSysNo2 on automatic.
			Assert.Equal(CodeTrackerUtils._Auto, CodeTrackerStorageEx.GetSettings(model.Doc, CodeTrackerUtils._Global, false).IdRefPriSysNo2.Name);

			// The marks W1, W2, W3 give the second numbers.
			CodeUI form = TrackerTests.RunTracker(model, "Walls");
			Assert.Equal("Walls", form.lbSettingsName.Text);
			Assert.Equal(new[] { "1", "2", "3" }, form.dataGridView1.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["cRefPriSysNo2"].Value));
		}

		[Fact]
		public void CancelWritesNothing()
		{
			TestModel model = new TestModel();
			Assert.Equal(Result.Succeeded, model.Answer(new CndSourceSettings(), MarkForWallsThen("btnCancel")));
			// After Cancel, no walls setting exists.
			Assert.Null(CodeTrackerStorageEx.GetSettings(model.Doc, "Walls", false));
			Assert.Equal(CodeTrackerUtils._Auto, CodeTrackerStorageEx.GetSettings(model.Doc, CodeTrackerUtils._Global, false).IdRefPriSysNo2.Name);
		}

		[Fact]
		public void TheCommandRefusesWhileTheTrackerWindowIsOpen()
		{
			TestModel model = new TestModel();
			// A modeless tracker window, open for this application while the command runs.
			CodeUI.Dialog(model.UIApp).Show();
			List<string> seen = new List<string>();
			Assert.Equal(Result.Succeeded, model.Run(new CndSourceSettings(), seen));
			Assert.Contains(AsString.CndSourceSettings_Message_CodeTracker, seen.Single());
			// The command stops before writing anything, so not even the global setting is
			// created.
			Assert.Null(CodeTrackerStorageEx.GetSettings(model.Doc, CodeTrackerUtils._Global, false));
		}
	}
}
