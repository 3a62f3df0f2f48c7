using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObvoLia.Tests
{
	public class DuplicateTests : IDisposable
	{
		/// <summary>The rule sets are installed as for the tracker tests.</summary>
		public DuplicateTests() => new TrackerTests();

		public void Dispose() => CodeUI.Dialog()?.Close();

		/// <summary>The tracker codes the walls and the model is saved; with copy, wall 1000 is copied as 1003 in the saved file, as Revit copies an element.</summary>
		private static TestModel CodedModel(bool copy)
		{
			TestModel model = new TestModel();
			TrackerTests.RunTracker(model, "Walls").Close();
			string saved = Path.Combine(model.Temp, "coded.xml");
			model.Doc.SaveAs(saved);
			if (copy)
			{
				XDocument file = XDocument.Load(saved);
				XElement wall = file.Root.Elements("Element").Single(e => (string)e.Attribute("id") == "1000");
				XElement copied = new XElement(wall);
				copied.SetAttributeValue("id", "1003");
				wall.AddAfterSelf(copied);
				file.Save(saved);
			}
			return new TestModel(saved);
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
		public void AnElementAndItsCopyAreListedAndChoosingThemSelectsThem()
		{
			TestModel model = CodedModel(copy: true);
			Assert.Equal(new[] { "=2310-101-101:EBA001.EBA-101-101 1000", "=2310-101-101:EBA001.EBA-101-101 1003" }, FindAndChooseAll(model, null));
			Assert.Equal(new long[] { 1000, 1003 }, model.UIApp.ActiveUIDocument.Selection.GetElementIds().Select(x => x.Value).OrderBy(x => x));
		}

		/// <summary>The doors, windows and floors were never coded: their empty references are no duplicates.</summary>
		[Fact]
		public void WithAllReferencesUniqueTheCodeSaysSo()
		{
			TestModel model = CodedModel(copy: false);
			List<string> dialogs = new List<string>();
			Assert.Empty(FindAndChooseAll(model, dialogs));
			Assert.Contains(dialogs, d => d.StartsWith("Code Plug-in Tracker: " + Strings.BrowseByData_Error2));
			Assert.Empty(model.UIApp.ActiveUIDocument.Selection.GetElementIds());
		}
	}
}
