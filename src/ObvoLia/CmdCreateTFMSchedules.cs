using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;
using static CommonUtils.StorageUtil;


namespace ObvoLia
{
	/// <summary>
	/// Builds a grouped, non-itemized multi-category schedule of coded components with counts.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class CmdCreateTFMSchedules : IExternalCommand
	{
		 
		public Result Execute(ExternalCommandData commandData, ref string message,
			ElementSet elements)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;
			if (doc.IsFamilyDocument)
			{                // 当前文档是族
				return Result.Succeeded;
			}

			ViewSchedule viewSchedule = null;
			using (TransactionGroup transactionGroup = new TransactionGroup(doc,"OBVIVEX.AT Plugin"))
			{
				transactionGroup.Start();
				IfcSharedParameters storageInitializer =new IfcSharedParameters(doc);
				// The result is ignored here; parameters that are missing are just left out of the
				// field list below.
				storageInitializer.CreateExtendedParameters();
				using (Transaction trans = new Transaction(doc, "Create Model Schedule"))
				{
					trans.Start();
					viewSchedule = GenerateModelBuildingSchedule(doc);
					trans.Commit();
				}

                transactionGroup.Assimilate();

            }

            if (viewSchedule != null)
			{
				TaskDialog.Show("Created Schedule", "Click OK to open created schedule: "+viewSchedule.Name+ "\n");
			}
			else
			{
				TaskDialog.Show("Created Schedule", "Something went wrong");
			}


			return Result.Succeeded;
		}





		private ViewSchedule GenerateModelBuildingSchedule(Document doc)
		{
			List<ElementId> parameterIdsToAdd = new List<ElementId>();
			ElementId itemParameterId=ElementId.InvalidElementId;
			// Guid11 is the grouping field; its id is kept to find its schedule field later.
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid11, out ElementId parameterIdItem))
			{
				parameterIdsToAdd.Add(parameterIdItem);
				itemParameterId = parameterIdItem;
			}
			if (CodeTrackerUtils.GetSharedParameterSource(doc,IfcSharedParameters.SharedParameterGuid04, out ElementId parameterId))parameterIdsToAdd.Add(parameterId);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid05, out ElementId parameterIdBaumethode)) parameterIdsToAdd.Add(parameterIdBaumethode);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid06, out ElementId parameterIdMaterialKennwert)) parameterIdsToAdd.Add(parameterIdMaterialKennwert);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid08, out ElementId parameterIdMaterial)) parameterIdsToAdd.Add(parameterIdMaterial);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid07, out ElementId parameterIdEinheit)) parameterIdsToAdd.Add(parameterIdEinheit);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid09, out ElementId parameterIdMenge)) parameterIdsToAdd.Add(parameterIdMenge);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid10, out ElementId parameterIdZusatz)) parameterIdsToAdd.Add(parameterIdZusatz);
			// InvalidElementId as the category gives a multi-category schedule.
			ViewSchedule viewModelSchedule = ViewSchedule.CreateSchedule(doc, ElementId.InvalidElementId);
			// The query is lazy and is evaluated against the definition again on each Contains.
			var avaliableParameters = viewModelSchedule.Definition.GetSchedulableFields().Select(x => x.ParameterId);

			var parameterToHide = new ElementId(BuiltInParameter.ELEM_CATEGORY_PARAM);
			// Category and family/type are added first, so they lead the column order.
			viewModelSchedule.Definition.AddField(ScheduleFieldType.Instance, parameterToHide);
			var parameterToHide2 = new ElementId(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
			viewModelSchedule.Definition.AddField(ScheduleFieldType.Instance, parameterToHide2);

			ScheduleFieldId sf = null;
			foreach (ElementId item in parameterIdsToAdd)
			{
				try
				{
					// Parameters not schedulable in this schedule are skipped, not forced.
					if(!avaliableParameters.Contains(item)) continue;

					ScheduleField x = viewModelSchedule.Definition.AddField(ScheduleFieldType.Instance, item);
					if (item == itemParameterId) sf = x.FieldId;
				}
				catch
				{
					// An instance field failure is retried as a type field; if that fails too the
					// parameter is dropped silently.
					try
					{
						ScheduleField x = viewModelSchedule.Definition.AddField(ScheduleFieldType.ElementType, item);
						if (item == itemParameterId) sf = x.FieldId;
					}
					catch 
					{ }
				}
			}

			try
			{
				// Setting Name throws when the name is already taken; the default name is then
				// kept.
				viewModelSchedule.Name = "Liste der Bauteile";
			}
			catch
			{ }

			viewModelSchedule.Definition.AddField(ScheduleFieldType.Count);
			// With itemizing off, rows collapse per sort/group value and the count field gives
			// each group's size.
			viewModelSchedule.Definition.IsItemized = false;

			// sf stays null when Guid11 was not found or not schedulable; the schedule is then left
			// without grouping.
			if (sf != null)
			{
				ScheduleSortGroupField schedulesegment = new ScheduleSortGroupField(sf);
				viewModelSchedule.Definition.AddSortGroupField(schedulesegment);
			}

			return viewModelSchedule;
		}
	}





}
