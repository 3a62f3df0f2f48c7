/*
 * A Revit command that builds a multi-category, non-itemized schedule named "Liste der Bauteile"
 * in a project document. Execute uses the same flow as the exportable schedule command: it creates
 * the extended parameters and then the schedule in one transaction group, which becomes a single
 * undo step. GenerateModelBuildingSchedule adds Category and Family and Type first, then the
 * shared parameters it finds, then a Count column. When the Guid11 parameter becomes a column, the
 * schedule is sorted and grouped by it. Because rows are not itemized, elements with equal values
 * in every column collapse into one row, and Count shows how many elements share that row.
 */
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
	[Transaction(TransactionMode.Manual)]
	public class CmdCreateTFMSchedules : IExternalCommand
	{
		 
		public Result Execute(ExternalCommandData commandData, ref string message,
			ElementSet elements)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;
			// Family documents are left unchanged, and the command still reports success.
			if (doc.IsFamilyDocument)
			{                // 当前文档是族
				return Result.Succeeded;
			}

			ViewSchedule viewSchedule = null;
			// Assimilate at the end merges the parameter creation and the schedule transaction
			// into one undo entry.
			using (TransactionGroup transactionGroup = new TransactionGroup(doc,"OBVIVEX.AT Plugin"))
			{
				transactionGroup.Start();
				IfcSharedParameters sharedParameters =new IfcSharedParameters(doc);
				sharedParameters.CreateExtendedParameters();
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





		/// <summary>
		/// The candidate list order is Guid11, 04, 05, 06, 08, 07, 09, 10, and it sets the column
		/// order after the two built-in columns. Parameters whose lookup fails are skipped.
		/// </summary>
		private ViewSchedule GenerateModelBuildingSchedule(Document doc)
		{
			List<ElementId> parameterIdsToAdd = new List<ElementId>();
			// Stays InvalidElementId unless Guid11 resolves; it marks the column to group by.
			ElementId groupParameterId=ElementId.InvalidElementId;
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid11, out ElementId parameterIdRefString))
			{
				parameterIdsToAdd.Add(parameterIdRefString);
				groupParameterId = parameterIdRefString;
			}
			if (CodeTrackerUtils.GetSharedParameterSource(doc,IfcSharedParameters.SharedParameterGuid04, out ElementId parameterIdPriSysClass))parameterIdsToAdd.Add(parameterIdPriSysClass);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid05, out ElementId parameterIdPriSysNo1)) parameterIdsToAdd.Add(parameterIdPriSysNo1);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid06, out ElementId parameterIdPriSysNo2)) parameterIdsToAdd.Add(parameterIdPriSysNo2);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid08, out ElementId parameterIdCompOccNo)) parameterIdsToAdd.Add(parameterIdCompOccNo);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid07, out ElementId parameterIdCompClass)) parameterIdsToAdd.Add(parameterIdCompClass);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid09, out ElementId parameterIdCompTypeNo1)) parameterIdsToAdd.Add(parameterIdCompTypeNo1);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid10, out ElementId parameterIdCompTypeNo2)) parameterIdsToAdd.Add(parameterIdCompTypeNo2);
			ViewSchedule viewModelSchedule = ViewSchedule.CreateSchedule(doc, ElementId.InvalidElementId);
			// Unlike the exportable schedule, this query is not limited to instance fields, so
			// Contains also passes parameters that are schedulable only as type fields.
			var availableParameters = viewModelSchedule.Definition.GetSchedulableFields().Select(x => x.ParameterId);

			// Category and Family and Type are added without checking, so they are always the
			// first two columns.
			var categoryParameter = new ElementId(BuiltInParameter.ELEM_CATEGORY_PARAM);
			viewModelSchedule.Definition.AddField(ScheduleFieldType.Instance, categoryParameter);
			var familyAndTypeParameter = new ElementId(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
			viewModelSchedule.Definition.AddField(ScheduleFieldType.Instance, familyAndTypeParameter);

			ScheduleFieldId groupFieldId = null;
			foreach (ElementId item in parameterIdsToAdd)
			{
				// Each parameter is tried as an instance field first. If AddField throws, it is
				// retried as an element type field, and if that also throws, the parameter is
				// dropped.
				try
				{
					if(!availableParameters.Contains(item)) continue;

					ScheduleField field = viewModelSchedule.Definition.AddField(ScheduleFieldType.Instance, item);
					// Either branch can record the group field, whether Guid11 ended up as an
					// instance column or a type column.
					if (item == groupParameterId) groupFieldId = field.FieldId;
				}
				catch
				{
					try
					{
						ScheduleField field = viewModelSchedule.Definition.AddField(ScheduleFieldType.ElementType, item);
						if (item == groupParameterId) groupFieldId = field.FieldId;
					}
					catch 
					{ }
				}
			}

			try
			{
				// A duplicate view name makes the setter throw; the schedule then keeps Revit's
				// default name.
				viewModelSchedule.Name = "Liste der Bauteile";
			}
			catch
			{ }

			// Added after the loop, so Count is the last column.
			viewModelSchedule.Definition.AddField(ScheduleFieldType.Count);
			// With itemizing off, for example three elements with identical values in all columns
			// show as one row with Count 3.
			viewModelSchedule.Definition.IsItemized = false;

			// groupFieldId stays null when Guid11 was not found or not schedulable; the schedule is then left
			// without grouping.
			if (groupFieldId != null)
			{
				ScheduleSortGroupField sortGroupField = new ScheduleSortGroupField(groupFieldId);
				viewModelSchedule.Definition.AddSortGroupField(sortGroupField);
			}

			return viewModelSchedule;
		}
	}





}
