/*
 * Tests how SharedParameterFactory.CreateParameterSetup binds shared parameters in the default
 * model. The first test shows an existing binding following the requested categories, widening and
 * then being replaced. The second shows a parameter file whose entry disagrees with the request
 * being refused with nothing bound. The third shows a parameter of another data type under the
 * same GUID being replaced. Each test makes a fresh GUID and builds its file name from it, so no
 * two tests share a parameter file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace ObvoLia.Tests
{
	public class ParameterSetupTests
	{
		/// <summary>
		/// Without a type, the property is a text parameter; every property goes in the IFC group.
		/// </summary>
		private static SharedProperty Property(string name, Guid guid, List<ElementId> categories, ForgeTypeId type = null) =>
			new SharedProperty(name, type ?? SpecTypeId.String.Text, GroupTypeId.Ifc, guid, categories);

		private static List<ElementId> Categories(params BuiltInCategory[] bics) => bics.Select(b => new ElementId(b)).ToList();

		[Fact]
		public void AnExistingBindingFollowsTheRequestedCategories()
		{
			TestModel model = new TestModel();
			Guid guid = Guid.NewGuid();
			string file = "obvolia-" + guid.ToString("N");
			SharedParameterFactory factory = new SharedParameterFactory();
			Element wall = model.Doc.GetElement(new ElementId(1000L)), door = model.Doc.GetElement(new ElementId(1100L)), window = model.Doc.GetElement(new ElementId(1200L));
			// Bound to walls only, so the wall has the parameter and the door does not.
			Assert.True(factory.CreateParameterSetup(model.Doc, new List<SharedProperty> { Property("Code A", guid, Categories(BuiltInCategory.OST_Walls)) }, file));
			Assert.NotNull(wall.get_Parameter(guid));
			Assert.Null(door.get_Parameter(guid));

			// The request adds the doors: the binding is widened to them.
			Assert.True(factory.CreateParameterSetup(model.Doc, new List<SharedProperty> { Property("Code A", guid, Categories(BuiltInCategory.OST_Walls, BuiltInCategory.OST_Doors)) }, file));
			Assert.NotNull(door.get_Parameter(guid));

			// A bound category is not requested any more: the binding is replaced by the requested one.
			Assert.True(factory.CreateParameterSetup(model.Doc, new List<SharedProperty> { Property("Code A", guid, Categories(BuiltInCategory.OST_Windows)) }, file));
			Assert.Null(wall.get_Parameter(guid));
			Assert.NotNull(window.get_Parameter(guid));
			// Replacing the binding leaves a single SharedParameterElement rather than adding a
			// second one.
			Assert.Single(new FilteredElementCollector(model.Doc).OfClass(typeof(SharedParameterElement)));
		}

		[Fact]
		public void AParameterFileThatDisagreesIsRefusedAndNothingIsBound()
		{
			TestModel model = new TestModel();
			Guid guid = Guid.NewGuid();
			string file = "obvolia-" + guid.ToString("N");
			// The temp file is a tab-separated shared parameter file with one group and a "Code A"
			// entry under the same GUID, but typed INTEGER where the request asks for text.
			File.WriteAllLines(Path.Combine(Path.GetTempPath(), file + ".txt"), new[]
			{
				"*GROUP\tID\tNAME", "GROUP\t1\tObvoLia",
				"*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE",
				"PARAM\t" + guid + "\tCode A\tINTEGER\t\t1\t1\t\t1\t0",
			});
			List<string> dialogs = new List<string>();
			bool created = true;
			TestModel.Dialogs(() => created = new SharedParameterFactory().CreateParameterSetup(model.Doc,
				new List<SharedProperty> { Property("Code A", guid, Categories(BuiltInCategory.OST_Walls)) }, file), dialogs);
			Assert.False(created);
			Assert.Single(dialogs, d => d.StartsWith("Shared parameter file: The existing parameter file is not valid"));
			// The refusal leaves no binding at all in the document.
			Assert.Equal(0, model.Doc.ParameterBindings.Size);
			Assert.Empty(new FilteredElementCollector(model.Doc).OfClass(typeof(SharedParameterElement)));
		}

		[Fact]
		public void AParameterOfAnotherTypeIsReplacedUnderItsGuid()
		{
			TestModel model = new TestModel();
			Guid guid = Guid.NewGuid();
			SharedParameterFactory factory = new SharedParameterFactory();
			// The first call makes an integer parameter; the second asks for text under the same
			// GUID with a new file name.
			factory.CreateParameterSetup(model.Doc, new List<SharedProperty> { Property("Flag", guid, Categories(BuiltInCategory.OST_Walls), SpecTypeId.Int.Integer) }, "obvolia-" + guid.ToString("N"));
			long old = SharedParameterElement.Lookup(model.Doc, guid).Id.Value;
			Assert.True(factory.CreateParameterSetup(model.Doc, new List<SharedProperty> { Property("Flag", guid, Categories(BuiltInCategory.OST_Walls)) }, "obvolia-" + Guid.NewGuid().ToString("N")));
			SharedParameterElement now = SharedParameterElement.Lookup(model.Doc, guid);
			// A new element id shows the old parameter element was removed and a new one was made.
			Assert.NotEqual(old, now.Id.Value);
			Assert.Equal(StorageType.String, model.Doc.GetElement(new ElementId(1000L)).get_Parameter(guid).StorageType);
		}
	}
}
