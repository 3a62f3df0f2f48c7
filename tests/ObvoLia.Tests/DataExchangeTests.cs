/*
 * Tests the export and import of codification rows between a coded model and a delimited text
 * file. CodedModel codes the walls, creates the exportable schedule and sets IFC GUIDs "IFC1000"
 * to "IFC1002", which key the rows. One test drives CmdDataImporter's form through export, an edit
 * of two cells, a read with Cancel, a read with Apply, and a save and reload. The other tests call
 * ScheduleSyncer directly, through Import or the schedule export, to check header checks, column
 * mapping, row matching and grid colouring.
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
	public class DataExchangeTests : IDisposable
	{
		/// <summary>The rule sets are installed as for the tracker tests.</summary>
		public DataExchangeTests() => new TrackerTests();

		/// <summary>
		/// When no tracker window is open, the null-conditional skips Close, so each test starts
		/// without one left over.
		/// </summary>
		public void Dispose() => CodeUI.Dialog()?.Close();

		// The file's column separator, the first heading and the headings of the parameters (ParameterNames: id, 01, 02, 04, 05, 06, 08, 07, 09, 10).
		private static readonly string Sep = StringLookup.crr(29812), Marker = StringLookup.crr(30259);
		private static string Heading(int i) => IfcSharedParameters.ParameterNames[i];
		/// <summary>
		/// Heading(1) and Heading(2) get no field: index 1 is used inline and index 2 is never read
		/// here.
		/// </summary>
		private static readonly string Id = Heading(0), Class = Heading(3), No1 = Heading(4), No2 = Heading(5), OccNo = Heading(6), CompClass = Heading(7), TypeNo1 = Heading(8), TypeNo2 = Heading(9);

		private static void Post(Form form, Action<Form> action)
		{
			// Posted once, so that the messages it shows run outside the timer's tick.
			if (form.Tag == null) { form.Tag = "answered"; form.BeginInvoke(action, form); }
		}

		/// <summary>
		/// Single throws when no control, or more than one, has the name, so a renamed control
		/// fails the test at once.
		/// </summary>
		private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

		/// <summary>The tracker codes the walls; each wall gets an IFC GUID, the key of the file's rows.</summary>
		private static TestModel CodedModel()
		{
			TestModel model = new TestModel();
			// The tracker window returned by the run is closed once the walls are coded.
			TrackerTests.RunTracker(model, "Walls").Close();
			model.Run(new CmdCreateExportableTFMSchedule());
			TestModel.InTransaction(model.Doc, () =>
			{
				// Parameters can only be set inside a transaction, hence InTransaction.
				foreach (long id in new[] { 1000L, 1001L, 1002L }) model.Doc.GetElement(new ElementId(id)).get_Parameter(BuiltInParameter.IFC_GUID).Set("IFC" + id);
			});
			return model;
		}

		/// <summary>
		/// Throws when the element lacks the parameter, since AsString is called on the result.
		/// </summary>
		private static string Value(Element e, Guid guid) => e.get_Parameter(guid).AsString();

		[Fact]
		public void AnExportedFileWithTwoRowsChangedChangesTheirElements()
		{
			TestModel model = CodedModel();
			string file = Path.Combine(model.Temp, "codes.txt");
			model.Answer(new CmdDataImporter(), form => Post(form, f =>
			{
				Find<TextBox>(f, "txtExportPath").Text = file;
				Find<TabControl>(f, "tabs").SelectedIndex = 0;
				Find<Button>(f, "btnExport").PerformClick();
				f.Close();
			}));
			// StringSplitOptions.None keeps empty cells, so cell indexes stay aligned with the
			// headings.
			List<string[]> lines = File.ReadAllLines(file).Select(l => l.Split(new[] { Sep }, StringSplitOptions.None)).ToList();
			// Cells line up with headings by index: the marker heads the column of IFC GUIDs, so
			// cell 7 is the component class (07) and cell 5 is parameter 06.
			Assert.Equal(new[] { Marker, LabelUtils.GetLabelFor(BuiltInParameter.IFC_GUID), Heading(1), Class, No1, No2, OccNo, CompClass, TypeNo1, TypeNo2 }, lines[0]);
			Assert.Equal(new[] { "IFC1000", "IFC1001", "IFC1002" }, lines.Skip(1).Select(l => l[0]));
			// Row 1 is wall 1000, whose component class goes from EBA to EBB; row 3 is wall 1002,
			// whose 06 number becomes 104.
			lines[1][7] = "EBB";
			lines[3][5] = "104";
			File.WriteAllLines(file, lines.Select(l => string.Join(Sep, l)));

			// Cancel writes nothing; Apply writes the rows in one transaction.
			List<int> shown = new List<int>();
			// Fills the path, reads the file into the grid, records how many rows it shows, then
			// presses the given button.
			Action<Form, string> import = (f, button) =>
			{
				Find<TextBox>(f, "txtImportPath").Text = file;
				Find<Button>(f, "btnRead").PerformClick();
				shown.Add(Find<DataGridView>(f, "dgvRows").Rows.Count);
				Find<Button>(f, button).PerformClick();
			};
			model.Answer(new CmdDataImporter(), form => Post(form, f => import(f, "btnCancel")));
			// After Cancel, wall 1000 still has EBA.
			Assert.Equal("EBA", Value(model.Doc.GetElement(new ElementId(1000L)), IfcSharedParameters.SharedParameterGuid07));
			List<string> dialogs = new List<string>();
			model.Answer(new CmdDataImporter(), form => Post(form, f => import(f, "btnApply")), dialogs);
			// Exactly one message carries the count 3, one for each row of the file.
			Assert.Single(dialogs, d => d.StartsWith(StringLookup.crr(30364) + ": 3" + StringLookup.crr(29752)));
			// Both reads, the cancelled one and the applied one, showed all three rows.
			Assert.Equal(new[] { 3, 3 }, shown);

			string saved = Path.Combine(model.Temp, "saved.xml");
			model.Doc.SaveAs(saved);
			// Reloading from the saved file proves the values were stored in the document, not
			// only held by the command.
			Document doc = new TestModel(saved).Doc;
			// Only the two edited cells changed: walls 1001 and 1002 keep EBA, and walls 1000 and
			// 1001 keep 06 numbers 101 and 102.
			Assert.Equal(new[] { "EBB", "EBA", "EBA" }, new[] { 1000L, 1001L, 1002L }.Select(id => Value(doc.GetElement(new ElementId(id)), IfcSharedParameters.SharedParameterGuid07)));
			Assert.Equal(new[] { "101", "102", "104" }, new[] { 1000L, 1001L, 1002L }.Select(id => Value(doc.GetElement(new ElementId(id)), IfcSharedParameters.SharedParameterGuid06)));
		}

		[Fact]
		public void TheScheduleExportWritesTheHeadingsAndTheFilteredRows()
		{
			TestModel model = CodedModel();
			ViewSchedule schedule = new FilteredElementCollector(model.Doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single();
			Assert.True(new ScheduleSyncer(model.Doc).ExportScheduleToTemp(schedule, out string file));
			// Only the coded walls pass the schedule's filter (a system class that is not empty).
			string[] lines = File.ReadAllLines(file);
			// Unlike the importer's export, this file starts with the IFC GUID label and has no
			// marker heading.
			Assert.Equal(string.Join(Sep, LabelUtils.GetLabelFor(BuiltInParameter.IFC_GUID), Heading(1), Class, No1, No2, OccNo, CompClass, TypeNo1, TypeNo2), lines[0]);
			Assert.Equal(new[] { "IFC1000", "IFC1001", "IFC1002" }, lines.Skip(1).Select(l => l.Split(new[] { Sep }, StringSplitOptions.None)[0]));
		}

		/// <summary>Reads a file of these rows (cells joined by the separator) as the import does; its messages are recorded.</summary>
		private static bool Import(TestModel model, List<string> dialogs, out string[] keys, out List<CodeStructure> rows, params string[][] lines)
		{
			string file = Path.Combine(model.Temp, Guid.NewGuid() + ".txt");
			File.WriteAllLines(file, lines.Select(l => string.Join(Sep, l)));
			string[] k = null;
			List<CodeStructure> r = null;
			bool result = false;
			// Out parameters cannot be assigned inside a lambda, so locals carry the results out;
			// Dialogs records the messages that ImportCsv shows.
			TestModel.Dialogs(() => result = new ScheduleSyncer(model.Doc).ImportCsv(file, out k, out r), dialogs);
			keys = k;
			rows = r;
			return result;
		}

		[Fact]
		public void AFileIsReadOnlyWithTheMarkerAsItsFirstHeading()
		{
			TestModel model = CodedModel();
			List<string> dialogs = new List<string>();
			// With the parameter id heading first instead of the marker, the file is refused and
			// one message is shown.
			Assert.False(Import(model, dialogs, out _, out _, new[] { Id, Class }, new[] { "IFC1000", "2310" }));
			Assert.Contains("File seems not corresponding to LandeTro specifications.", dialogs.Single());
			Assert.True(Import(model, dialogs, out string[] keys, out _, new[] { Marker, Class }, new[] { "IFC1000", "2310" }));
			// Keys name what each column was read into: the marker column becomes Id and the class
			// column becomes RefPriSysClass.
			Assert.Equal(new[] { Id, "RefPriSysClass" }, keys);
		}

		[Fact]
		public void ColumnsAreKnownByTheParameterNamesAndRowsMatchedByIfcGuid()
		{
			TestModel model = CodedModel();
			// "IFC9999" matches no element's IFC GUID, and "Comment" is no parameter heading.
			Assert.True(Import(model, null, out string[] keys, out List<CodeStructure> rows,
				new[] { Marker, Class.ToUpper(), CompClass, "Comment" }, new[] { "IFC1001", "2310", "EBA", "x" }, new[] { "IFC9999", "2420", "EBB", "y" }));
			// An unknown heading is dropped; a known one is read under its property, whatever its case.
			Assert.Equal(new[] { Id, "RefPriSysClass", "RefCompClass" }, keys);
			Assert.Equal(1001L, rows[0].Element.Id.Value);
			Assert.Equal(new[] { "IFC1001", "2310", "EBA" }, new[] { rows[0].SortId, rows[0].RefPriSysClass, rows[0].RefCompClass });
			// The unmatched row is still returned, with a null Element.
			Assert.Null(rows[1].Element);

			DataGridView grid = new DataGridView();
			new ScheduleSyncer(model.Doc).FillGrid(grid, keys.ToList(), rows);
			Assert.Equal(new[] { "IFC9999", "2420", "EBB" }, grid.Rows[1].Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value));
			// FillGrid colours the key cell of a row without an element PaleVioletRed; a matched
			// row is left uncoloured.
			Assert.Equal(System.Drawing.Color.PaleVioletRed, grid.Rows[1].Cells[0].Style.BackColor);
			Assert.NotEqual(System.Drawing.Color.PaleVioletRed, grid.Rows[0].Cells[0].Style.BackColor);
			// An unknown column before and between known ones shifts no value.
			Assert.True(Import(model, null, out keys, out rows, new[] { Marker, "Comment", Class, "Note", CompClass }, new[] { "IFC1001", "x", "2310", "y", "EBA" }));
			Assert.Equal(new[] { "2310", "EBA" }, new[] { rows[0].RefPriSysClass, rows[0].RefCompClass });
		}

		[Fact]
		public void ANumberColumnNeedsTheColumnsItDependsOn()
		{
			TestModel model = CodedModel();
			// Each set lacks a column it depends on: 06 without 05, 05 without the class, the
			// second type number without the first, the first type number without the component
			// class, and the occurrence number alone.
			foreach (string[] headings in new[] { new[] { Class, No2 }, new[] { No1 }, new[] { CompClass, TypeNo2 }, new[] { TypeNo1 }, new[] { OccNo } })
			{
				List<string> dialogs = new List<string>();
				// A file with only a header line is enough to be refused.
				Assert.False(Import(model, dialogs, out _, out _, new[] { Marker }.Concat(headings).ToArray()));
				Assert.StartsWith("Get codification data - Header: The file seems not be valid.", dialogs.Single());
			}
			// With every column present, the same header-only file is accepted.
			Assert.True(Import(model, null, out _, out _, new[] { Marker, Class, No1, No2, CompClass, TypeNo1, TypeNo2, OccNo }));
		}

		[Fact]
		public void AVariesCellLeavesItsFieldEmpty()
		{
			TestModel model = CodedModel();
			// The class cell holds the lookup string that the test name calls a varies cell.
			Assert.True(Import(model, null, out _, out List<CodeStructure> rows, new[] { Marker, Class, No1 }, new[] { "IFC1000", StringLookup.crr(30161), "101" }));
			// The varies cell is read as null rather than kept as text, while the number beside it
			// is still read.
			Assert.Null(rows[0].RefPriSysClass);
			Assert.Equal("101", rows[0].RefPriSysNo1);
		}
	}
}
