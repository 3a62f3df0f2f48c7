/*
 * Exercises the add-in's tool commands against a fresh TestModel: manual code entry, project
 * location, electrical systems, code overrides and resource file loading. Each test drives a
 * command through model.Answer, whose callback fills text boxes and clicks buttons on the form
 * shown. It then reads the written shared parameters back with Value. Several tests then run the
 * tracker through TrackerTests.RunTracker to check that the stored values reach the generated
 * reference string. Message boxes are gathered in a dialogs list so a test can assert on their
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Xunit;

namespace ObvoLia.Tests
{
	public class ToolsTests : IDisposable
	{
		/// <summary>The rule sets are installed as for the tracker tests.</summary>
		public ToolsTests() => new TrackerTests();

		/// <summary>
		/// Closes a tracker window left open by RunTracker, which reuses an existing
		/// CodeUI.Dialog() when there is one, so the next test starts without it.
		/// </summary>
		public void Dispose() => CodeUI.Dialog()?.Close();

		/// <summary>
		/// Gives null when the element lacks the parameter, so tests can assert on an absent value
		/// without a null check.
		/// </summary>
		private static string Value(Element e, Guid guid) => e.get_Parameter(guid)?.AsString();

		/// <summary>
		/// Find searches nested controls too; Single throws if the name matches none or several, so
		/// a renamed control fails the test at once.
		/// </summary>
		private static void Type(Form form, string name, string text) => ((TextBox)form.Controls.Find(name, true).Single()).Text = text;

		/// <summary>Posted, so that a message box it shows runs outside the timer's tick.</summary>
		private static void Click(Form form, string name) => form.BeginInvoke((Action)(() => ((Button)form.Controls.Find(name, true).Single()).PerformClick()));

		/// <summary>The cells of the electrical systems grid, row by row.</summary>
		private static List<string[]> CircuitRows(Form form) =>
			((DataGridView)form.Controls.Find("dgvCircuits", true).Single()).Rows.Cast<DataGridViewRow>()
				.Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToList();

		/// <summary>
		/// Replaces the whole selection, so only the ids given are selected afterwards.
		/// </summary>
		private static void Select(TestModel model, params long[] ids) =>
			model.UIApp.ActiveUIDocument.Selection.SetElementIds(ids.Select(i => new ElementId(i)).ToList());

		[Fact]
		public void ManualCodesAreWrittenOnOkAndTheNextTrackerRunUsesThem()
		{
			TestModel model = new TestModel();
			Element wall = model.Doc.GetElement(new ElementId(1001L));
			Select(model, 1001);
			// Answer returns the command's Result; the callback fills the three override boxes and
			// posts the OK click.
			Assert.Equal(Result.Succeeded, model.Answer(new CmdSetTFMPushTest(), form =>
			{
				Type(form, "txtRefPriSysOverride", "2320.201.202");
				Type(form, "txtRefCompTypeOverride", "EBB");
				Type(form, "txtRefCompInstOverride", "7");
				Click(form, "btnOk");
			}));
			// The system override is stored exactly as typed, dots included.
			Assert.Equal("2320.201.202", Value(wall, IfcSharedParameters.SharedParameterGuid36));
			// This run closes without OK, so the typed "9" must not reach the instance override,
			// which stays "7".
			model.Answer(new CmdSetTFMPushTest(), form => { Type(form, "txtRefCompInstOverride", "9"); form.Close(); });
			Assert.Equal("7", Value(wall, IfcSharedParameters.SharedParameterGuid38));

			// The tracker turns the dotted override into dashes and joins the component type and
			// instance into EBB7.
			TrackerTests.RunTracker(model, "Walls");
			// Only the leading 22 characters, up to ".EBB", are compared.
			Assert.Equal("=2320-201-202:EBB7.EBB", Value(wall, SharedParamUtil.GuidRefString).Substring(0, 22));
			// Wall 1000 was not selected and keeps its rule-derived class 2310, so the override
			// touched wall 1001 alone.
			Assert.Equal("2310", Value(model.Doc.GetElement(new ElementId(1000L)), SharedParamUtil.GuidRefPriSysClass));
		}

		[Fact]
		public void ManualCodesNeedExactlyOneSelectedElement()
		{
			TestModel model = new TestModel();
			List<string> dialogs = new List<string>();
			// The fresh model has no selection, so this first run is refused; the second run has
			// two elements selected.
			model.Answer(new CmdSetTFMPushTest(), form => form.Close(), dialogs);
			Select(model, 1000, 1001);
			model.Answer(new CmdSetTFMPushTest(), form => form.Close(), dialogs);
			// One dialog for each refused run.
			Assert.Equal(2, dialogs.Count);
			Assert.All(dialogs, d => Assert.StartsWith(StringLookup.crr(27653), d));
			// No parameter was bound, so a refused run stops before any shared parameter is
			// created.
			Assert.Equal(0, model.Doc.ParameterBindings.Size);
		}

		[Fact]
		public void TheProjectLocationIsWrittenOnOkAndGivenToEveryElement()
		{
			TestModel model = new TestModel();
			model.Answer(new CmdProjectLocation(), form => { Type(form, "txtLocation", "A1"); Click(form, "btnOk"); });
			// Closing without OK must leave the stored A1 unchanged.
			model.Answer(new CmdProjectLocation(), form => { Type(form, "txtLocation", "B2"); form.Close(); });
			Assert.Equal("A1", Value(model.Doc.ProjectInformation, IfcSharedParameters.SharedParameterGuid01));

			TrackerTests.RunTracker(model, "Walls");
			// The location code goes first with a "+" prefix, ahead of the "=" system part.
			Assert.StartsWith("+A1=2310-", Value(model.Doc.GetElement(new ElementId(1000L)), SharedParamUtil.GuidRefString));
		}

		[Fact]
		public void AnEmptyLocationCodeIsRefused()
		{
			TestModel model = new TestModel();
			List<string> dialogs = new List<string>();
			// If the callback runs again after the refusal, it closes the form instead of
			// retrying.
			bool tried = false;
			model.Answer(new CmdProjectLocation(), form =>
			{
				if (tried) { form.Close(); return; }
				tried = true;
				// A lone space must be refused just like an empty box.
				Type(form, "txtLocation", " ");
				Click(form, "btnOk");
			}, dialogs);
			Assert.Contains(dialogs, d => d.Contains("Enter a location code."));
			// A refused location creates no parameter bindings.
			Assert.Equal(0, model.Doc.ParameterBindings.Size);
		}

		[Fact]
		public void ElectricalSystemsShowsThePanelsCircuitsAndWritesTheirCodes()
		{
			TestModel model = new TestModel();
			List<string[]> rows = null;
			model.Answer(new CmdUpdateElectricalSystems(), form =>
			{
				// The rows are read before OK, while the grid shows the values the command worked
				// out.
				rows = CircuitRows(form);
				Click(form, "btnOk");
			});
			// Circuit 1 gets second number 1 and Circuit 2 gets 2, while class 432, first number
			// 01 and component E0-01 are the same for both circuits.
			Assert.Equal(new[]
			{
				new[] { "Panel 400A", "Circuit 1", "1", "432", "01", "1", "E0-01", "2" },
				new[] { "Panel 400A", "Circuit 2", "2", "432", "01", "2", "E0-01", "1" },
			}, rows);
			// Each circuit and each element it feeds carry the circuit's codes.
			foreach (var (id, no2) in new[] { (1451L, "2"), (1410L, "1"), (1411L, "1"), (1412L, "2") })
			{
				// Circuit 1451 and element 1412 carry second number 2, and elements 1410 and 1411
				// carry 1, so each fed element takes its circuit's number.
				Element e = model.Doc.GetElement(new ElementId(id));
				Assert.Equal(new[] { "432", "01", no2, "E0-01" }, new[] { SharedParamUtil.GuidRefPriSysClass, SharedParamUtil.GuidRefPriSysNo1,
					SharedParamUtil.GuidRefPriSysNo2, SharedParamUtil.GuidRefPriSysComp }.Select(g => Value(e, g)));
			}
		}

		[Fact]
		public void TheElectricalHelpersReadTheCircuitAndItsPanel()
		{
			TestModel model = new TestModel();
			ElectricalSystem circuit = (ElectricalSystem)model.Doc.GetElement(new ElementId(1451L));
			// With an empty key, the number is taken from the circuit itself; the assertion below
			// shows it gives "2".
			ParameterData own = new ParameterData { ParameterKey = "" };
			// The panel's classification gives class 432 and first number 01.
			Assert.True(CodeTrackerUtils.GetBaseEquipmentClassification(circuit.BaseEquipment, out string cls, out string no1));
			Assert.Equal(("432", "01"), (cls, no1));
			// A chosen source parameter that the circuit lacks gives no number.
			Assert.False(CodeTrackerUtils.GetInternalCircuitNumber(circuit, new ParameterData { ParameterKey = Guid.NewGuid().ToString() }, out _));
			Assert.True(CodeTrackerUtils.GetSystemClassification(circuit, own, out string no2) && no2 == "2");
			// A naming scheme other than the three known ones gives no number.
			TestModel.InTransaction(model.Doc, () => circuit.BaseEquipment.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAMING).Set("Standard"));
			// Once the panel's naming is set to "Standard", the same circuit gives no number.
			Assert.False(CodeTrackerUtils.GetSystemClassification(circuit, own, out _));
			// Only the trailing digits are kept: "SA-12" gives "12".
			Assert.Equal("12", CodeTrackerUtils.GetLastDigits("SA-12"));
			// A null wire gives an empty string, not null.
			Assert.Equal("", CodeTrackerUtils.GetWireRefPriSysComp(null, own));
		}

		[Fact]
		public void ACircuitNumberIsCutAfterAPanelNameEndingInADigit()
		{
			// Panel "P1" names its circuits by base and number: "P11" is circuit 1; a value shorter
			// than the panel's name gives no number.
			string sample = File.ReadAllText(TestModel.SamplePath)
				.Replace("name=\"Panel 400A\" category=\"OST_ElectricalEquipment\" type=\"141\"", "name=\"P1\" category=\"OST_ElectricalEquipment\" type=\"141\"")
				.Replace(">Circuit number only<", ">Base and circuit number<")
				.Replace("readonly=\"true\">1<", "readonly=\"true\">P11<");
			// A unique temp file name keeps this edited sample apart from any other test's file.
			string path = Path.Combine(Path.GetTempPath(), "obvolia-tests-" + Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(path, sample);
			TestModel model = new TestModel(path);
			List<string[]> rows = null;
			Assert.Equal(Result.Succeeded, model.Answer(new CmdUpdateElectricalSystems(), form =>
			{
				rows = CircuitRows(form);
				form.Close();
			}));
			// Circuit 1's value "P11" with the panel name "P1" cut off gives 1 in both the number
			// and second-number columns; Circuit 2's value is not rewritten and leaves both empty.
			Assert.Equal(new[] { new[] { "P1", "Circuit 1", "1", "1" }, new[] { "P1", "Circuit 2", "", "" } }, rows.Select(r => new[] { r[0], r[1], r[2], r[5] }));
		}

		[Fact]
		public void ASystemOverrideIsUsedOnlyWithAClassOfTheCodeList()
		{
			TestModel model = new TestModel();
			// Creates the extended shared parameters so the overrides at Guid36 and Guid37 exist
			// on the wall before they are set.
			new IfcSharedParameters(model.Doc).CreateExtendedParameters();
			Element wall = model.Doc.GetElement(new ElementId(1001L));
			CodeStructure item = new CodeStructure(new CodeTrackerStorageEx(), wall);
			TestModel.InTransaction(model.Doc, () => wall.get_Parameter(IfcSharedParameters.SharedParameterGuid36).Set("9999.1"));
			// 9999 is not a class of the code list, so the override is refused.
			Assert.False(CodeTrackerUtils.GetRefPriSysOverride(item));
			// A numeric class stays whole; the numbers follow after dots.
			TestModel.InTransaction(model.Doc, () => wall.get_Parameter(IfcSharedParameters.SharedParameterGuid36).Set("2320.201"));
			Assert.True(CodeTrackerUtils.GetRefPriSysOverride(item));
			Assert.Equal(("2320", "201"), (item.RefPriSysClass, item.RefPriSysNo1));
			// A one-letter component class keeps the number after it, though the letter comes again.
			TestModel.InTransaction(model.Doc, () => wall.get_Parameter(IfcSharedParameters.SharedParameterGuid37).Set("A10A"));
			Assert.True(CodeTrackerUtils.GetRefCompTypeOverride(item));
			Assert.Equal(("A", "10A"), (item.RefCompClass, item.RefCompTypeNo1));
			// A doubled "+" collapses to a single one.
			Assert.Equal("+A1", CodeTrackerUtils.FormatRefPriSysLoc("++A1"));
		}

		/// <summary>Loads each file with the resource dialog, then closes it.</summary>
		private static void LoadResources(TestModel model, List<string> dialogs, params (string Radio, string Path)[] files)
		{
			bool started = false;
			model.Answer(new CmdResourceSelector(), form =>
			{
				// The callback may run more than once, and the flag keeps the load sequence to a
				// single pass.
				if (started) return;
				started = true;
				// Posted, as in Click, so the message boxes raised by each load run outside the
				// callback.
				form.BeginInvoke((Action)(() =>
				{
					foreach (var (radio, path) in files)
					{
						((RadioButton)form.Controls.Find(radio, true).Single()).Checked = true;
						Type(form, "txtPath", path);
						((Button)form.Controls.Find("btnLoad", true).Single()).PerformClick();
					}
					// The form is closed only after every file is loaded, which ends the command.
					form.Close();
				}));
			}, dialogs);
		}

		[Fact]
		public void KeynoteAndAssemblyCodeFilesAreLoadedAndSavedWithTheModel()
		{
			TestModel model = new TestModel();
			string keynotes = Path.Combine(model.Temp, "keynotes.txt"), codes = Path.Combine(model.Temp, "codes.txt");
			File.WriteAllLines(keynotes, new[] { "A\tGeneral", "A10\tConcrete wall\tA" });
			// Fields are tab-separated; the second code line has four fields, while the first has
			// three.
			File.WriteAllLines(codes, new[] { "B\tShell\t1", "B2010\tExterior Walls\t3\t-2000011" });
			List<string> dialogs = new List<string>();
			LoadResources(model, dialogs, ("rbKeynote", keynotes), ("rbAssemblyCode", codes));
			// Each load reports the file name followed by a message, and the message differs
			// between the keynote and assembly code tables.
			Assert.Contains(dialogs, d => d.StartsWith(": keynotes.txt" + StringLookup.crr(225577)));
			Assert.Contains(dialogs, d => d.StartsWith(": codes.txt" + StringLookup.crr(227065)));

			string saved = Path.Combine(model.Temp, "saved.xml");
			// Saving and reopening the model checks that the table file names and entries are
			// stored with the document.
			model.Doc.SaveAs(saved);
			Document reopened = new TestModel(saved).Doc;
			KeynoteTable keynoteTable = KeynoteTable.GetKeynoteTable(reopened);
			AssemblyCodeTable codeTable = AssemblyCodeTable.GetAssemblyCodeTable(reopened);
			Assert.Equal((keynotes, codes), (keynoteTable.FileName, codeTable.FileName));
			// The two-field keynote line gets an empty third field, and "B\tShell\t1" gets an
			// empty fourth, so the entries in each table have equal length.
			Assert.Equal(new[] { "A|General|", "A10|Concrete wall|A" }, keynoteTable.Entries.Select(e => string.Join("|", e)));
			Assert.Equal(new[] { "B|Shell|1|", "B2010|Exterior Walls|3|-2000011" }, codeTable.Entries.Select(e => string.Join("|", e)));
		}

		[Fact]
		public void AMissingFileIsReportedAndLoadsNothing()
		{
			TestModel model = new TestModel();
			string missing = Path.Combine(model.Temp, "missing.txt");
			List<string> dialogs = new List<string>();
			LoadResources(model, dialogs, ("rbKeynote", missing));
			// The report carries the full missing path, and the keynote table stays empty.
			Assert.Contains(dialogs, d => d.StartsWith(": " + StringLookup.crr(225536) + missing));
			Assert.Empty(KeynoteTable.GetKeynoteTable(model.Doc).Entries);
		}
	}
}
