/*
 * Drives the rule set editor, the import window and Rule.Evaluate against the sample model, and
 * checks which classification codes the tracker shows afterwards. Each test opens a fresh
 * TestModel. The constructor and Dispose reinstall the shipped rule files through TrackerTests,
 * and Dispose also closes a tracker window if one was left open. TestModel.Answer calls the answer
 * callbacks from its timer, so each callback clicks its button with BeginInvoke, and Once makes it
 * answer a given form only once. Stored and ReadFile read the rules back from the document and
 * from disk, and Describe flattens them to strings for comparison.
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
	public class RuleSetTests : IDisposable
	{
		/// <summary>The shipped rule sets are installed as for the tracker tests.</summary>
		public RuleSetTests() => new TrackerTests();

		/// <summary>Saves in the editor overwrite the rule files: the shipped ones are put back.</summary>
		public void Dispose()
		{
			// Dialog() is called without an application, and the null check covers the case where
			// no tracker window is open.
			CodeUI.Dialog()?.Close();
			new TrackerTests();
		}

		/// <summary>
		/// The categories as the integers that Rule.Categories holds; the editor's category column
		/// takes them as text, several separated by a comma.
		/// </summary>
		private const int Walls = (int)BuiltInCategory.OST_Walls;
		private const int Doors = (int)BuiltInCategory.OST_Doors;

		/// <summary>
		/// Find searches nested containers too. Single throws unless exactly one control has that
		/// name.
		/// </summary>
		private static DataGridView Grid(Form form) => (DataGridView)form.Controls.Find("dgvRules", true).Single();

		private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

		/// <summary>Posted, so that a message it shows runs outside the timer's tick.</summary>
		private static void Click(Form form, string button) => form.BeginInvoke((Action)(() => Find<Button>(form, button).PerformClick()));

		/// <summary>Answers a form once; should it stay open after the answer, it is closed (cancelled).</summary>
		private static Action<Form> Once(Action<Form> answer)
		{
			// This flag is shared by every call of the returned callback. The timer calls the
			// callback on each tick while the form is modal and visible, so later ticks close the
			// form instead of answering again.
			bool answered = false;
			return form =>
			{
				if (answered) { form.Close(); return; }
				answered = true;
				answer(form);
			};
		}

		/// <summary>
		/// Returns one entry per grid row in display order, read from the named column.
		/// </summary>
		private static List<string> Column(CodeUI form, string column) =>
			form.dataGridView1.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[column].Value).ToList();

		/// <summary>
		/// A rule becomes "categories|match|code". Walls and doors with match interior and code
		/// 2410 give "&lt;walls&gt;,&lt;doors&gt;|interior|2410", and a rule without Match gives an
		/// empty middle field, as in "&lt;walls&gt;||2330".
		/// </summary>
		private static List<string> Describe(IEnumerable<Rule> rules) =>
			rules.Select(r => string.Join(",", r.Categories) + "|" + r.Match + "|" + r.Code).ToList();

		/// <summary>
		/// The cast selects the GetComponentRuleSet overload that takes a category list, and null
		/// is passed there.
		/// </summary>
		private static List<Rule> Stored(Document doc, SourceType type) => type == SourceType.TFMComponentType
			? new RuleSetStorageEx(doc).GetComponentRuleSet(doc, (List<BuiltInCategory>)null)
			: new RuleSetStorageEx(doc).GetSystemRuleSet(doc, null);

		private static List<Rule> ReadFile(string path)
		{
			// If the file is not a readable rule list, the deserializer's error text becomes the
			// assertion message.
			Assert.True(CodeTrackerUtils.Deserialize<List<Rule>>(path, out string error, out List<Rule> rules), error);
			return rules;
		}

		[Fact]
		public void RulesMadeInTheEditorDecideTheTrackersCodes()
		{
			TestModel model = new TestModel();
			// With the shipped system rules, the three walls get 2310, 2310 and 2420.
			Assert.Equal(new[] { "2310", "2310", "2420" }, Column(RunTracker(model, "Walls"), "cRefPriSysClass"));
			CodeUI.Dialog().Close();

			// The rows are captured before any edit, so the assertion further down sees the rules
			// as the editor loaded them.
			List<string> shown = null;
			Assert.Equal(Result.Succeeded, model.Answer(new CmdSystemRulesets(), Once(form =>
			{
				DataGridView grid = Grid(form);
				// The trailing new-row placeholder is left out, and each row becomes its cell
				// values joined with '|'.
				shown = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToList();
				// One rule changed, one deleted and one added: two rules.
				grid.Rows[0].Cells["cCode"].Value = "2320";
				grid.Rows.RemoveAt(1);
				// Match is typed in lower case and is stored that way. The interior wall still
				// gets 2410 on the later run, so Interior and interior match alike.
				grid.Rows.Add(Walls + ", " + Doors, "interior", "2410");
				Click(form, "btnSave");
			})));

			// Before the edit, the editor listed the two shipped system rules: Exterior 2310 and
			// Interior 2420.
			Assert.Equal(new[] { Walls + "|Exterior|2310", Walls + "|Interior|2420" }, shown);
			List<string> expected = new List<string> { Walls + "|Exterior|2320", Walls + "," + Doors + "|interior|2410" };
			Assert.Equal(expected, Describe(Stored(model.Doc, SourceType.TFMSystem)));
			// Save writes the same rules to the document's storage and to the default system rule
			// file.
			Assert.Equal(expected, Describe(ReadFile(CodeTrackerUtils.GetDefaultRulesetPath(SourceType.TFMSystem))));
			// The component rules are not touched.
			Assert.Equal(new[] { Doors + "|Single-Flush|DIZ" }, Describe(Stored(model.Doc, SourceType.TFMComponentType)));

			// The next tracker run uses the edited rules: 2310 becomes 2320, and the interior wall
			// moves from 2420 to 2410 through the walls-and-doors rule.
			Assert.Equal(new[] { "2320", "2320", "2410" }, Column(RunTracker(model, "Walls"), "cRefPriSysClass"));
			// The tracker also writes the code into element 1000's shared parameter, not only into
			// the grid.
			Assert.Equal("2320", model.Doc.GetElement(new ElementId(1000L)).get_Parameter(SharedParamUtil.GuidRefPriSysClass).AsString());
		}

		[Fact]
		public void AnEmptyCodeIsShownAndTheEditorWritesNothing()
		{
			TestModel model = new TestModel();
			RunTracker(model, "Walls").Close();
			string path = CodeTrackerUtils.GetDefaultRulesetPath(SourceType.TFMComponentType);
			// The file's text before the editor opens, so any write to the file would show in the
			// comparison below.
			string file = File.ReadAllText(path);
			List<string> dialogs = new List<string>();
			Assert.Equal(Result.Succeeded, model.Answer(new CmdComponentRulesets(), Once(form =>
			{
				// A code of a single space counts as no code. After the one shipped door rule,
				// this row is rule 2, hence "Rule 2" in the message.
				Grid(form).Rows.Add(Walls.ToString(), "Exterior", " ");
				Click(form, "btnSave");
			}), dialogs));

			// The save is refused with a message naming the rule; the stored rules and the file
			// stay as they were.
			Assert.Contains(dialogs, d => d.Contains("Rule 2 has no code."));
			Assert.Equal(new[] { Doors + "|Single-Flush|DIZ" }, Describe(Stored(model.Doc, SourceType.TFMComponentType)));
			Assert.Equal(file, File.ReadAllText(path));
		}

		[Fact]
		public void ImportedRulesGiveAnotherModelTheSameCodes()
		{
			// Two component rules made and saved in the first model; Save also writes the rule file,
			// which is kept as the export.
			TestModel first = new TestModel();
			Assert.Equal(Result.Succeeded, first.Answer(new CmdComponentRulesets(), Once(form =>
			{
				// The Exterior rule comes first and gives EBB. The rule with an empty Match then
				// covers the remaining wall, which is why the codes read EBB, EBB, EHA.
				Grid(form).Rows.Add(Walls.ToString(), "Exterior", "EBB");
				Grid(form).Rows.Add(Walls.ToString(), "", "EHA");
				Click(form, "btnSave");
			})));
			string export = Path.Combine(first.Temp, "exported.xml");
			// The copy is made before the shipped files are reinstalled, because reinstalling
			// writes to the default path again.
			File.Copy(CodeTrackerUtils.GetDefaultRulesetPath(SourceType.TFMComponentType), export);
			List<string> codes = Column(RunTracker(first, "Walls"), "cRefCompClass");
			CodeUI.Dialog().Close();
			Assert.Equal(new[] { "EBB", "EBB", "EHA" }, codes);

			// The shipped file is back, so only the import can give the second model these rules.
			new TrackerTests();
			TestModel second = new TestModel();
			Assert.Equal(Result.Succeeded, second.Answer(new CmdImportRuleUI(), Once(form =>
			{
				Find<TextBox>(form, "txtPath").Text = export;
				// The radio button picks which rule set the file is imported as, here the
				// component set.
				Find<RadioButton>(form, "rbComponent").Checked = true;
				Click(form, "btnImport");
			})));

			// The second model now stores exactly the component rules the first model saved.
			Assert.Equal(Describe(Stored(first.Doc, SourceType.TFMComponentType)), Describe(Stored(second.Doc, SourceType.TFMComponentType)));
			// Importing the component set leaves the second model without any stored system rules.
			Assert.Empty(Stored(second.Doc, SourceType.TFMSystem));
			Assert.Equal(codes, Column(RunTracker(second, "Walls"), "cRefCompClass"));
		}

		[Fact]
		public void SystemRulesAreImportedAsTheSystemRuleSet()
		{
			TestModel model = new TestModel();
			RunTracker(model, "Walls").Close();
			string file = Path.Combine(model.Temp, "systems.xml");
			// A rule with a category and a code but no Match, written straight to a file rather
			// than through the editor.
			CodeTrackerUtils.SaveXML(new List<Rule> { new Rule { Categories = new List<int> { Walls }, Code = "2330" } }, file);
			Assert.Equal(Result.Succeeded, model.Answer(new CmdImportRuleUI(), Once(form =>
			{
				Find<TextBox>(form, "txtPath").Text = file;
				Find<RadioButton>(form, "rbSystem").Checked = true;
				Click(form, "btnImport");
			})));

			// The import replaces the two shipped system rules instead of adding to them.
			Assert.Equal(new[] { Walls + "||2330" }, Describe(Stored(model.Doc, SourceType.TFMSystem)));
			Assert.Equal(new[] { Doors + "|Single-Flush|DIZ" }, Describe(Stored(model.Doc, SourceType.TFMComponentType)));
			// Having no Match, the single rule gives 2330 to all three walls.
			Assert.Equal(new[] { "2330", "2330", "2330" }, Column(RunTracker(model, "Walls"), "cRefPriSysClass"));
		}

		[Fact]
		public void AFileThatIsNoRuleSetShowsTheErrorAndImportsNothing()
		{
			TestModel model = new TestModel();
			RunTracker(model, "Walls").Close();
			List<string> dialogs = new List<string>();
			Assert.Equal(Result.Succeeded, model.Answer(new CmdImportRuleUI(), Once(form =>
			{
				// A model file is XML, but no list of rules.
				Find<TextBox>(form, "txtPath").Text = TestModel.SamplePath;
				Click(form, "btnImport");
			}), dialogs));

			// Running the same deserializer directly gives the error text that the import dialog
			// is expected to contain.
			CodeTrackerUtils.Deserialize<List<Rule>>(TestModel.SamplePath, out string error, out _);
			Assert.NotEmpty(error);
			// Only the start of the error, at most 40 characters, is searched for; Math.Min keeps
			// Substring in range when the error is shorter.
			Assert.Contains(dialogs, d => d.Contains(error.Substring(0, Math.Min(40, error.Length))));
			// Both stored rule sets are still the shipped ones.
			Assert.Equal(new[] { Doors + "|Single-Flush|DIZ" }, Describe(Stored(model.Doc, SourceType.TFMComponentType)));
			Assert.Equal(new[] { Walls + "|Exterior|2310", Walls + "|Interior|2420" }, Describe(Stored(model.Doc, SourceType.TFMSystem)));
		}

		/// <summary>
		/// Runs the tracker for one category and returns its window, which callers read and then
		/// close.
		/// </summary>
		private static CodeUI RunTracker(TestModel model, string category) => TrackerTests.RunTracker(model, category);

		/// <summary>
		/// Pairs an element with its type, as the tracker does, for Rule.Evaluate. If the element
		/// has no type, the as cast yields null for the type.
		/// </summary>
		private static CodeStructure Item(Document doc, long id)
		{
			Element e = doc.GetElement(new ElementId(id));
			return new CodeStructure(new CodeTrackerStorageEx(), e, doc.GetElement(e.GetTypeId()) as ElementType);
		}

		[Fact]
		public void ARuleWithoutMatchGivesItsCodeToEveryElementOfItsCategories()
		{
			TestModel model = new TestModel();
			var rules = new List<Rule>
			{
				// Neither Match nor Categories: never matches. Without Code: skipped.
				new Rule { Code = "9000" },
				null,
				new Rule { Categories = new List<int> { Walls }, Match = "Interior", Code = " " },
				new Rule { Categories = new List<int> { Walls }, Match = " ", Code = " 2330 " },
			};
			// Element 1002 gets 2330 from the fourth rule. The null entry and the rule with a
			// blank code are passed over, the blank Match applies the rule to any wall, and " 2330
			// " is trimmed.
			Assert.True(Rule.Evaluate(rules, Item(model.Doc, 1002), out string code));
			Assert.Equal("2330", code);
			// Element 1100 is not a wall, so no rule applies; the result is false and the code is
			// set to empty, not null.
			Assert.False(Rule.Evaluate(rules, Item(model.Doc, 1100), out code));
			Assert.Equal(string.Empty, code);
		}

		[Fact]
		public void ARuleWithoutCategoriesMatchesAnyCategoryAndACategoryRuleNeedsAKnownCategory()
		{
			TestModel model = new TestModel();
			var rules = new List<Rule>
			{
				new Rule { Categories = new List<int> { Walls }, Match = "Level", Code = "2310" },
				new Rule { Match = "LEVEL 1", Code = "2110" },
				new Rule { Match = "single-flush", Code = "2340" },
			};
			// A level has no category: only the rule without categories applies.
			CodeStructure level = new CodeStructure(new CodeTrackerStorageEx(), model.Doc.GetElement(new ElementId(10L)));
			// The walls rule is skipped because a level has no category. Only "LEVEL 1" is left,
			// and it matches without regard to case.
			Assert.True(Rule.Evaluate(rules, level, out string code));
			Assert.Equal("2110", code);
			// For element 1100, the lower-case "single-flush" rule gives the code.
			Assert.True(Rule.Evaluate(rules, Item(model.Doc, 1100), out code));
			Assert.Equal("2340", code);
		}

		[Fact]
		public void AnItemWithoutInstanceIsMatchedByItsTypesCategory()
		{
			TestModel model = new TestModel();
			var rules = new List<Rule>
			{
				new Rule { Categories = new List<int> { Doors }, Match = "Exterior", Code = "2340" },
				new Rule { Categories = new List<int> { Walls }, Match = "Exterior", Code = "2310" },
			};
			// An item with only type 100 is judged by the type's category. The walls rule, though
			// listed second, gives 2310, and the doors rule is passed over.
			CodeStructure type = new CodeStructure(new CodeTrackerStorageEx(), null, (ElementType)model.Doc.GetElement(new ElementId(100L)));
			Assert.True(Rule.Evaluate(rules, type, out string code));
			Assert.Equal("2310", code);
		}

		[Fact]
		public void NothingToEvaluateGivesNoCode()
		{
			TestModel model = new TestModel();
			var rules = new List<Rule> { new Rule { Match = "Exterior", Code = "2310" } };
			// A null rule list, a null item, and null or empty text each return false, with the
			// code set to the empty string.
			Assert.False(Rule.Evaluate(null, Item(model.Doc, 1000), out string code));
			Assert.Equal(string.Empty, code);
			Assert.False(Rule.Evaluate(rules, (CodeStructure)null, out code));
			Assert.False(Rule.Evaluate(null, "Exterior", out code));
			Assert.False(Rule.Evaluate(rules, "", out code));
			Assert.False(Rule.Evaluate(rules, (string)null, out code));
			Assert.Equal(string.Empty, code);
		}

		[Fact]
		public void TextIsMatchedOnlyByRulesWithMatchAndCode()
		{
			var rules = new List<Rule>
			{
				new Rule { Categories = new List<int> { Walls }, Code = "EHA" },
				new Rule { Match = "CONCRETE", Code = "" },
				null,
				new Rule { Categories = new List<int> { Doors }, Match = "concrete", Code = " EBB " },
			};
			// Categories are not checked against text: the door rule gives the code.
			Assert.True(Rule.Evaluate(rules, "CAST CONCRETE 200", out string code));
			// Matching finds "concrete" inside "CAST CONCRETE 200" regardless of case. The rule
			// without Match and the rule with an empty Code are skipped, and " EBB " is trimmed.
			Assert.Equal("EBB", code);
			// No rule's Match occurs in "Timber", so the result is false and the code is empty.
			Assert.False(Rule.Evaluate(rules, "Timber", out code));
			Assert.Equal(string.Empty, code);
		}
	}
}
