/*
 * Checks the two schedule commands against the sample model. It covers which shared parameters
 * they bind and to what, which fields, grouping and filter the schedules get, and what a second
 * run or a saved and reopened model holds. Shared parameters are known by their GUIDs in
 * IfcSharedParameters and compared through SharedId, which looks up the element id the document
 * gave each one. Each test builds its own TestModel, so the schedules of one test never appear in
 * another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObvoLia.Tests
{
	public class ScheduleTests
	{
		/// <summary>
		/// Turns a shared parameter GUID into its element id in this document, the id that schedule
		/// fields carry. Lookup returns null for a GUID the document lacks, so this throws if the
		/// command made no such parameter.
		/// </summary>
		private static ElementId SharedId(Document doc, Guid guid) => SharedParameterElement.Lookup(doc, guid).Id;

		[Fact]
		public void CmdCreateTFMSchedulesMakesParametersAndTheGroupedCountedSchedule()
		{
			TestModel model = new TestModel();
			List<string> dialogs = new List<string>();
			Assert.Equal(Result.Succeeded, model.Run(new CmdCreateTFMSchedules(), dialogs));
			// Exactly one message is recorded, and it names the new schedule.
			Assert.StartsWith("Created Schedule: Click OK to open created schedule: Liste der Bauteile", dialogs.Single());

			Document doc = model.Doc;
			// A single run leaves 22 bindings. The second-run test expects the same 22, so a rerun
			// adds none.
			Assert.Equal(22, doc.ParameterBindings.Size);
			// A shared parameter bound to the walls appears, empty, on every wall; project information gets the location code.
			Element wall = doc.GetElement(new ElementId(1000L));
			Assert.Equal("", wall.get_Parameter(IfcSharedParameters.SharedParameterGuid11).AsString());
			Assert.NotNull(doc.ProjectInformation.get_Parameter(IfcSharedParameters.SharedParameterGuid01));
			// Guid11 is not bound to project information, so get_Parameter returns null there.
			Assert.Null(doc.ProjectInformation.get_Parameter(IfcSharedParameters.SharedParameterGuid11));

			ViewSchedule schedule = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single();
			ScheduleDefinition def = schedule.Definition;
			// The expected fields are category, then family and type, then these eight shared
			// parameters in this order (08 before 07), then the count field. The count field has
			// no parameter and so reports InvalidElementId.
			Guid[] guids = { IfcSharedParameters.SharedParameterGuid11, IfcSharedParameters.SharedParameterGuid04, IfcSharedParameters.SharedParameterGuid05,
				IfcSharedParameters.SharedParameterGuid06, IfcSharedParameters.SharedParameterGuid08, IfcSharedParameters.SharedParameterGuid07,
				IfcSharedParameters.SharedParameterGuid09, IfcSharedParameters.SharedParameterGuid10 };
			var expected = new[] { new ElementId(BuiltInParameter.ELEM_CATEGORY_PARAM), new ElementId(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM) }
				.Concat(guids.Select(g => SharedId(doc, g))).Concat(new[] { ElementId.InvalidElementId });
			Assert.Equal(expected, Enumerable.Range(0, def.GetFieldCount()).Select(i => def.GetField(i).ParameterId));
			// The last field is the count, and since the schedule is not itemized, each row stands
			// for a group of equal values.
			Assert.Equal(ScheduleFieldType.Count, def.GetField(def.GetFieldCount() - 1).FieldType);
			Assert.False(def.IsItemized);
			// The first sort/group field is Guid11, so the rows are grouped by that code.
			Assert.Equal(SharedId(doc, IfcSharedParameters.SharedParameterGuid11), def.GetField(def.GetSortGroupField(0).FieldId).ParameterId);
		}

		[Fact]
		public void ASecondRunFindsTheParametersBoundAndKeepsTheTakenName()
		{
			TestModel model = new TestModel();
			model.Run(new CmdCreateTFMSchedules());
			// The ids of the shared parameter elements after the first run; the second run must
			// reuse exactly these.
			List<long> parameterIds = new FilteredElementCollector(model.Doc).OfClass(typeof(SharedParameterElement)).Select(x => x.Id.Value).ToList();
			List<string> dialogs = new List<string>();
			Assert.Equal(Result.Succeeded, model.Run(new CmdCreateTFMSchedules(), dialogs));
			Assert.Equal(parameterIds, new FilteredElementCollector(model.Doc).OfClass(typeof(SharedParameterElement)).Select(x => x.Id.Value).ToList());
			Assert.Equal(22, model.Doc.ParameterBindings.Size);
			// The first schedule already has the first name, so the second one is called
			// "Multi-Category Schedule".
			Assert.StartsWith("Created Schedule: Click OK to open created schedule: Multi-Category Schedule", dialogs.Single());
		}

		[Fact]
		public void CmdCreateExportableTFMScheduleMakesTheItemizedFilteredSchedule()
		{
			TestModel model = new TestModel();
			Assert.Equal(Result.Succeeded, model.Run(new CmdCreateExportableTFMSchedule()));
			Document doc = model.Doc;
			ViewSchedule schedule = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single();
			// "Base Components" has nine fields in all, beginning with the IFC GUID and then
			// Guid01.
			Assert.Equal("Base Components", schedule.Name);
			ScheduleDefinition def = schedule.Definition;
			Assert.True(def.IsItemized);
			Assert.Equal(new ElementId(BuiltInParameter.IFC_GUID), def.GetField(0).ParameterId);
			Assert.Equal(SharedId(doc, IfcSharedParameters.SharedParameterGuid01), def.GetField(1).ParameterId);
			Assert.Equal(9, def.GetFieldCount());
			ScheduleFilter filter = def.GetFilter(0);
			// The first filter compares the Guid04 field with NotEqual.
			Assert.Equal(ScheduleFilterType.NotEqual, filter.FilterType);
			Assert.Equal(SharedId(doc, IfcSharedParameters.SharedParameterGuid04), def.GetField(filter.FieldId).ParameterId);
		}

		[Fact]
		public void CodeParametersBoundToTypesLeaveTheSchedulesWithoutTheirInstanceFields()
		{
			// The grouping parameter (11) and the filter's parameter (04) bound to the types of the categories the command
			// binds, as another tool may bind them; the commands keep such a binding.
			TestModel model = new TestModel();
			model.Run(new CmdCreateTFMSchedules());
			Document doc = model.Doc;
			TestModel.InTransaction(doc, () =>
			{
				foreach (Guid guid in new[] { IfcSharedParameters.SharedParameterGuid11, IfcSharedParameters.SharedParameterGuid04 })
				{
					Definition definition = SharedParameterElement.Lookup(doc, guid).GetDefinition();
					// Rebinds each definition as a type binding over the same categories, which
					// are read from its current binding.
					doc.ParameterBindings.ReInsert(definition, doc.Application.Create.NewTypeBinding(((ElementBinding)doc.ParameterBindings.get_Item(definition)).Categories));
				}
			});
			// Both commands still succeed after the binding change, and the type bindings stay in
			// place.
			Assert.Equal(Result.Succeeded, model.Run(new CmdCreateTFMSchedules()));
			Assert.Equal(Result.Succeeded, model.Run(new CmdCreateExportableTFMSchedule()));
			// Single throws unless exactly one schedule carries that name.
			ViewSchedule Schedule(string name) => new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single(v => v.Name == name);

			// The grouped schedule groups by Guid11 as a type field.
			ScheduleDefinition grouped = Schedule("Multi-Category Schedule").Definition;
			ScheduleField group = grouped.GetField(grouped.GetSortGroupField(0).FieldId);
			Assert.Equal(SharedId(doc, IfcSharedParameters.SharedParameterGuid11), group.ParameterId);
			Assert.Equal(ScheduleFieldType.ElementType, group.FieldType);
			// The exportable schedule takes instance fields only, so it lacks Guid04 and its filter.
			ScheduleDefinition exportable = Schedule("Base Components").Definition;
			// Eight fields, one fewer than the nine of the unchanged case, because Guid04 is no
			// longer an instance parameter.
			Assert.Equal(8, exportable.GetFieldCount());
			Assert.DoesNotContain(SharedId(doc, IfcSharedParameters.SharedParameterGuid04), Enumerable.Range(0, 8).Select(i => exportable.GetField(i).ParameterId));
		}

		[Fact]
		public void TheSavedModelHoldsParametersBindingsAndSchedules()
		{
			TestModel model = new TestModel();
			model.Run(new CmdCreateTFMSchedules());
			// The value is set on wall 1000 only, so wall 1001 can show the empty default after
			// reopening.
			TestModel.InTransaction(model.Doc, () => model.Doc.GetElement(new ElementId(1000L)).get_Parameter(IfcSharedParameters.SharedParameterGuid11).Set("=231.001"));
			string saved = Path.Combine(model.Temp, "saved.xml");
			// The model is saved into this test's own temp folder, and the second TestModel opens
			// that file.
			model.Doc.SaveAs(saved);

			TestModel reopened = new TestModel(saved);
			Assert.Equal(22, reopened.Doc.ParameterBindings.Size);
			Assert.Equal("=231.001", reopened.Doc.GetElement(new ElementId(1000L)).get_Parameter(IfcSharedParameters.SharedParameterGuid11).AsString());
			Assert.Equal("", reopened.Doc.GetElement(new ElementId(1001L)).get_Parameter(IfcSharedParameters.SharedParameterGuid11).AsString());
			ViewSchedule schedule = new FilteredElementCollector(reopened.Doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single();
			Assert.Equal("Liste der Bauteile", schedule.Name);
			// Eleven fields, as in the first test: category, family and type, eight shared
			// parameters and the count.
			Assert.Equal(11, schedule.Definition.GetFieldCount());
		}
	}
}
