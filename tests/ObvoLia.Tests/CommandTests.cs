/*
 * Runs external commands through TestModel and checks what they leave behind: the posted Revit
 * command, the selection, the message text and the schedules. SelectFilter is driven through its
 * open form, whose controls are found by name. The other commands record their messages in a list
 * passed to Run. The last test runs four commands on a family document, and each must return
 * Succeeded while posting, showing and creating nothing.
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
	public class CommandTests
	{
		[Fact]
		public void ElementFiltersPostsRevitsFiltersDialog()
		{
			TestModel model = new TestModel();
			Assert.Equal(Result.Succeeded, model.Run(new ElementFilters()));
			// TakePosted hands back the command that the run posted, and its Id is cast to
			// PostableCommand for the comparison.
			Assert.Equal(PostableCommand.Filters, (PostableCommand)model.UIApp.TakePosted().Id);
		}

		[Fact]
		public void SelectFilterSelectsTheChosenFiltersElements()
		{
			TestModel model = new TestModel();
			List<string> listed = null;
			bool stayedOpen = false;
			// The callback runs while the form is open; the null argument means its messages are
			// not recorded.
			TestModel.Dialogs(() => model.Run(new SelectFilter()), null, form =>
			{
				ListBox list = (ListBox)form.Controls.Find("lbFilters", true).Single();
				Button ok = (Button)form.Controls.Find("btnOk", true).Single();
				listed = list.Items.Cast<object>().Select(x => x.ToString()).ToList();
				// OK with nothing chosen does nothing.
				ok.PerformClick();
				// The first OK must leave the form visible and the selection empty.
				stayedOpen = form.Visible && model.UIApp.ActiveUIDocument.Selection.GetElementIds().Count == 0;
				// Index 1 is "Exterior walls W1" in the listed order, and choosing it must select
				// wall 1000 alone.
				list.SelectedIndex = 1;
				ok.PerformClick();
			});
			Assert.Equal(new[] { "All doors and windows", "Exterior walls W1" }, listed);
			Assert.True(stayedOpen);
			Assert.Equal(new long[] { 1000 }, model.UIApp.ActiveUIDocument.Selection.GetElementIds().Select(x => x.Value));
		}

		[Fact]
		public void SelectFilterWithoutRulesTakesEveryElementOfItsCategories()
		{
			TestModel model = new TestModel();
			ParameterFilterElement pfe = (ParameterFilterElement)model.Doc.GetElement(new ElementId(2001L));
			// The ids are sorted because the collector's order is not fixed; all four elements of
			// the filter's categories are expected.
			Assert.Equal(new long[] { 1100, 1101, 1200, 1201 }, CodeTrackerUtils.GetElementsByFilter(pfe).Select(x => x.Id.Value).OrderBy(x => x));
		}

		[Fact]
		public void CmdRLOMShowsFileNotFoundWithThePath()
		{
			TestModel model = new TestModel();
			List<string> dialogs = new List<string>();
			// When AppFolder is null, the help file is looked for directly under the Personal
			// folder.
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), CodeTrackerUtils.AppFolder ?? "") + @"\RevitLookup.chm";
			Assert.Equal(Result.Succeeded, model.Run(new CmdRLOM(), dialogs));
			// StartsWith allows text after the path in the message.
			Assert.StartsWith("File Not Found: " + path, dialogs.Single());
		}

		[Fact]
		public void CommandsSkipFamilyDocuments()
		{
			string family = Path.Combine(Path.GetTempPath(), "obvolia-family-" + Guid.NewGuid().ToString("N") + ".xml");
			// family="true" makes TestModel load the model as a family document.
			File.WriteAllText(family, "<Model title=\"Family\" family=\"true\"><Element id=\"1\" class=\"FamilySymbol\" name=\"Type 1\" category=\"OST_Doors\" /></Model>");
			TestModel model = new TestModel(family);
			List<string> dialogs = new List<string>();
			foreach (IExternalCommand command in new IExternalCommand[] { new SelectFilter(), new ElementFilters(), new CmdCreateTFMSchedules(), new CmdCreateExportableTFMSchedule() })
				Assert.Equal(Result.Succeeded, model.Run(command, dialogs));
			Assert.Empty(dialogs);
			Assert.Null(model.UIApp.TakePosted());
			// No ViewSchedule exists afterwards, so neither schedule command created one.
			Assert.Empty(new FilteredElementCollector(model.Doc).OfClass(typeof(ViewSchedule)));
		}
	}
}
