/*
 * Checks the extensible-storage helpers against the sample model. They cover the code tracker
 * settings saved under a key, the global settings, the presets written by StorageInitializer, the
 * saved filter ids and LocalStorageEx's values per element. Each test opens its own TestModel, so
 * nothing written in one test is present in the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Xunit;

namespace ObvoLia.Tests
{
	public class StorageTests
	{
		[Fact]
		public void SettingsSavedForAKeyAreReadBackAndListed()
		{
			TestModel model = new TestModel();
			CodeTrackerStorageEx settings = new CodeTrackerStorageEx
			{
				StartInRefPriSysNo1 = 7,
				DigitsRefCompOccNo = 2,
				IdGroupByRefPriSysNo1X = new List<ParameterData> { new ParameterData { Name = "Mark", ParameterKey = "-1001203", Instance = true } },
				CategoryItem = new CategoryItem { Name = "Walls", SelectionId = (int)BuiltInCategory.OST_Walls },
			};
			Assert.True(CodeTrackerStorageEx.SaveSettings(model.Doc, "Walls", settings));
			// A global entry is saved as well, so listing all settings yields two keys.
			Assert.True(CodeTrackerStorageEx.SaveSettings(model.Doc, CodeTrackerUtils._Global, new CodeTrackerStorageEx()));

			CodeTrackerStorageEx read = CodeTrackerStorageEx.GetSettings(model.Doc, "Walls", false);
			Assert.Equal(7, read.StartInRefPriSysNo1);
			Assert.Equal(2, read.DigitsRefCompOccNo);
			Assert.Equal("-1001203", read.IdGroupByRefPriSysNo1X.Single().ParameterKey);
			Assert.Equal((int)BuiltInCategory.OST_Walls, read.CategoryItem.SelectionId);
			Assert.True(CodeTrackerStorageEx.GetAllSettings(model.Doc, out IDictionary<string, CodeTrackerStorageEx> all));
			// The keys are sorted first, so the comparison does not depend on the order of
			// storage.
			Assert.Equal(new[] { CodeTrackerUtils._Global, "Walls" }, all.Keys.OrderBy(k => k));

			Assert.True(CodeTrackerStorageEx.RemoveSettings(model.Doc, "Walls"));
			Assert.Null(CodeTrackerStorageEx.GetSettings(model.Doc, "Walls", false));
		}

		[Fact]
		public void ReadingMissingSettingsLeavesTheModelUnchanged()
		{
			TestModel model = new TestModel();
			Assert.Null(CodeTrackerStorageEx.GetSettings(model.Doc, "Walls", false));
			Assert.False(CodeTrackerStorageEx.GetAllSettings(model.Doc, out _));
			// UpdateIfcName reads false although nothing is stored for the model.
			Assert.False(GlobalSettingsEx.GetSettings(model.Doc, true).UpdateIfcName);
			Assert.Empty(FilterStorageEx.Get(model.Doc));
			// None of the reads above left a DataStorage element in the model.
			Assert.Empty(new FilteredElementCollector(model.Doc).OfClass(typeof(DataStorage)));
		}

		[Fact]
		public void StorageInitializerWritesTheGlobalDefaultsOnceAndThePresetsOfTheModelsCategories()
		{
			TestModel model = new TestModel();
			new StorageInitializer(model.Doc).InitDefaultStorage();
			CodeTrackerStorageEx global = CodeTrackerStorageEx.GetSettings(model.Doc, CodeTrackerUtils._Global, false);
			// The global default groups component type numbers by a single parameter.
			Assert.Equal("-1002050", global.IdGroupByRefCompTypeNo1X.Single().ParameterKey);
			Assert.True(CodeTrackerStorageEx.GetAllSettings(model.Doc, out IDictionary<string, CodeTrackerStorageEx> all));
			// The sample has walls and electrical circuits, but no stairs, ramps, cable trays or curtain systems.
			Assert.Contains(CodeTrackerUtils._CurtainWalls, all.Keys);
			// A circuit preset is written, marked by a custom circuit category rather than a
			// built-in one.
			Assert.Contains(all.Values, s => s.CategoryItem.IsCustomCircuitCategory && s.IdRefPriSysNo2.ParameterKey == "-1140103");
			Assert.DoesNotContain(all.Values, s => s.CategoryItem.SelectionId == (int)BuiltInCategory.OST_Stairs);

			// A grouping the user chose is kept by a later start.
			global.IdGroupByRefCompTypeNo1X = new List<ParameterData>();
			CodeTrackerStorageEx.SaveSettings(model.Doc, CodeTrackerUtils._Global, global);
			// This time only the constructor runs.
			new StorageInitializer(model.Doc);
			// The emptied grouping is still there afterwards, so the user's global settings are
			// kept.
			Assert.Empty(CodeTrackerStorageEx.GetSettings(model.Doc, CodeTrackerUtils._Global, false).IdGroupByRefCompTypeNo1X);
		}

		[Fact]
		public void FilterSettingsKeepTheTickedFilters()
		{
			TestModel model = new TestModel();
			// InvalidElementId is dropped, and only 2000 is kept.
			FilterStorageEx.SaveSettings(model.Doc, new List<ElementId> { new ElementId(2000L), ElementId.InvalidElementId });
			Assert.Equal(new long[] { 2000 }, FilterStorageEx.Get(model.Doc).Select(x => x.Value));
			FilterStorageEx.SaveSettings(model.Doc, new List<ElementId> { new ElementId(2001L) });
			// The second save replaces the list instead of adding to it.
			Assert.Equal(new long[] { 2001 }, FilterStorageEx.Get(model.Doc).Select(x => x.Value));
			// Both saves use a single DataStorage element.
			Assert.Single(new FilteredElementCollector(model.Doc).OfClass(typeof(DataStorage)));
		}

		[Fact]
		public void LocalStorageValuesBelongToTheElementThatWroteThem()
		{
			TestModel model = new TestModel();
			LocalStorageEx storage = new LocalStorageEx();
			Element wall = model.Doc.GetElement(new ElementId(1000L));
			// Set is called inside a transaction, opened here for it.
			TestModel.InTransaction(model.Doc, () => storage.Set(wall, StringLookup.crr(74559), "101"));
			Assert.True(storage.Get(wall, StringLookup.crr(74559), out string value));
			Assert.Equal("101", value);
			// A key that was never set on this element reads as false.
			Assert.False(storage.Get(wall, StringLookup.crr(74548), out _));
			// An entity carried onto another element does not count as its data.
			Element other = model.Doc.GetElement(new ElementId(1001L));
			TestModel.InTransaction(model.Doc, () => other.SetEntity(wall.GetEntity(Schema.Lookup(new Guid(StringLookup.crr(73864))))));
			Assert.False(storage.Get(other, StringLookup.crr(74559), out _));
			// Writing one value there starts the element's own entry, without the carried values.
			TestModel.InTransaction(model.Doc, () => storage.Set(other, StringLookup.crr(74548), "102"));
			Assert.True(storage.Get(other, StringLookup.crr(74548), out _));
			// After this first own write, only the newly set key is found; the copied wall value
			// is not.
			Assert.False(storage.Get(other, StringLookup.crr(74559), out _));
		}
	}
}
