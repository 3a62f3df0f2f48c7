/*
 * Checks how classification codes are chosen for elements of the default TestModel and, in one
 * test, of a model written to a temporary XML file. Each test wraps an element in a CodeStructure
 * through Item. It then either asks Rule.Evaluate for a code, or runs the NS3451 and NS3457
 * calculators in BuiltInOnly mode and reads the system and component classes they set on the item.
 * The calculators are given only the item's own category.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Xunit;

namespace ObvoLia.Tests
{
	public class ClassificationTests
	{
		private static CodeStructure Item(Document doc, long id)
		{
			// Item needs an id that exists in the model; for a missing element, e is null and the
			// next line throws.
			Element e = doc.GetElement(new ElementId(id));
			// The type is null when the element's type id does not resolve to an ElementType,
			// because of the as cast.
			return new CodeStructure(new CodeTrackerStorageEx(), e, doc.GetElement(e.GetTypeId()) as ElementType);
		}

		[Fact]
		public void TheFirstRuleOfTheElementsCategoryThatMatchesGivesTheCode()
		{
			TestModel model = new TestModel();
			// Rules are tried in list order. Wall 1000 expects 2310, the code of the first walls
			// rule, even though the door rule comes first.
			var rules = new List<Rule>
			{
				new Rule { Categories = new List<int> { (int)BuiltInCategory.OST_Doors }, Match = "Exterior", Code = "2340" },
				new Rule { Categories = new List<int> { (int)BuiltInCategory.OST_Walls }, Match = "exterior", Code = "2310" },
				new Rule { Categories = new List<int> { (int)BuiltInCategory.OST_Walls }, Match = "300", Code = "2320" },
			};
			Assert.True(Rule.Evaluate(rules, Item(model.Doc, 1000), out string code));
			Assert.Equal("2310", code);
			// Element 1002 matches none of the three rules, so Evaluate returns false and the code
			// is discarded.
			Assert.False(Rule.Evaluate(rules, Item(model.Doc, 1002), out _));
			// Text alone (a material name) is matched without categories.
			Assert.True(Rule.Evaluate(rules, "Wall 300 concrete", out code));
			// "Wall 300 concrete" contains "300" but not "exterior", so the third rule gives 2320.
			Assert.Equal("2320", code);
		}

		[Theory]
		[InlineData(1300L, "2510", "ADA")]
		[InlineData(1200L, "2440", "DVZ")]
		[InlineData(1501L, null, "SQZ")]
		[InlineData(1100L, "2440", "")]
		public void BuiltInDetectionClassifiesByCategoryAndType(long id, string system, string component)
		{
			TestModel model = new TestModel();
			CodeStructure item = Item(model.Doc, id);
			// The category's id value is cast back to BuiltInCategory, which holds for built-in
			// categories such as the ones the model uses.
			var categories = new List<BuiltInCategory> { (BuiltInCategory)item.Element.Category.Id.Value };
			new NS3451Calculator(model.Doc, item.Settings, categories, ClassificationMode.BuiltInOnly).DetectRefPriSysClass(item);
			new NS3457Calculator(model.Doc, item.Settings, new GlobalSettingsEx(), categories, ClassificationMode.BuiltInOnly).DetectRefCompClass(item);
			// An empty system class is compared as null, so the 1501 case passes whether the
			// calculator leaves the class null or empty.
			Assert.Equal(system, string.IsNullOrEmpty(item.RefPriSysClass) ? null : item.RefPriSysClass);
			// The component class is compared as it stands, so the 1100 case must give an empty
			// string.
			Assert.Equal(component, item.RefCompClass);
			// Built from category ids, the calculator reads the global settings from the model.
			CodeStructure byIds = Item(model.Doc, id);
			// This constructor takes category ElementIds and no GlobalSettingsEx, and it must
			// reach the same component class as the first run.
			new NS3457Calculator(model.Doc, byIds.Settings, new List<ElementId> { byIds.Element.Category.Id }, ClassificationMode.BuiltInOnly).DetectRefCompClass(byIds);
			Assert.Equal(component, byIds.RefCompClass);
		}

		[Theory]
		[InlineData("OST_ElectricalFixtures", "Høyspent skinne", "KSE")]
		[InlineData("OST_ElectricalFixtures", "Lavspent skinne", "KSF")]
		[InlineData("OST_ElectricalFixtures", "Optisk detektor", "RZA")]
		[InlineData("OST_ElectricalFixtures", "Jordingsbryter", "QEA")]
		[InlineData("OST_Furniture", "Tørkeskap", "GTZ")]
		[InlineData("OST_Casework", "Kjøleskap", "FKZ")]
		public void BuiltInDetectionTakesTheMostSpecificNameKeyword(string category, string typeName, string component)
		{
			// A fresh GUID in the name gives each run its own model file.
			string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "obvolia-names-" + System.Guid.NewGuid().ToString("N") + ".xml");
			// Both the FamilySymbol (id 100) and its instance (id 1000) carry typeName, so the
			// name keyword is the only text that detection can tell the cases apart by.
			System.IO.File.WriteAllText(path, "<Model title=\"Names\" family=\"false\"><Element id=\"100\" class=\"FamilySymbol\" name=\"" + typeName
				+ "\" category=\"" + category + "\" family=\"Family\" /><Element id=\"1000\" class=\"FamilyInstance\" name=\"" + typeName + "\" category=\"" + category + "\" type=\"100\" /></Model>");
			TestModel model = new TestModel(path);
			CodeStructure item = Item(model.Doc, 1000);
			var categories = new List<BuiltInCategory> { (BuiltInCategory)item.Element.Category.Id.Value };
			new NS3457Calculator(model.Doc, item.Settings, new GlobalSettingsEx(), categories, ClassificationMode.BuiltInOnly).DetectRefCompClass(item);
			// Both "skinne" names are electrical fixtures but expect KSE and KSF, so the words
			// beside the shared one decide the code.
			Assert.Equal(component, item.RefCompClass);
		}
	}
}
