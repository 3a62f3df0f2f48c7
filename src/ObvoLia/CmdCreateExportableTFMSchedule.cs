/*
 * A Revit command that builds an itemized multi-category schedule named "Base Components" in a
 * project document, with the IFC GUID and the shared parameters it can find as columns. Execute
 * calls CreateExtendedParameters and GenerateModelBuildingSchedule inside one transaction group,
 * so both become a single undo step. GenerateModelBuildingSchedule must run inside an open
 * transaction because it creates a view. It adds a field only when the parameter is schedulable as
 * an instance field. When the Guid04 field is added, it also attaches a NotEqual filter on that
 * field.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;

using System.Collections.Generic;
using System.Linq;
using Path = System.IO.Path;
using Document = Autodesk.Revit.DB.Document;

using TaxonomyCodeNamespace;
using Autodesk.Revit.DB.Structure;
using CommonUtils;
using System.Windows.Threading;
using System.Security.Cryptography;
using Autodesk.Revit.DB.Visual;
using static CommonUtils.ComponentUtils;
using Transaction = Autodesk.Revit.DB.Transaction;
using Autodesk.Revit.DB.Electrical;
using static CommonUtils.StorageUtil;

 




namespace ObvoLia
{
	[Transaction(TransactionMode.Manual)]
	public class CmdCreateExportableTFMSchedule : IExternalCommand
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
			// The group collects the parameter creation and the schedule transaction. Assimilate
			// merges them into one undo entry named after the group.
			using (TransactionGroup transactionGroup = new TransactionGroup(doc, "OBVIVEX.AT Plugin"))
			{
				transactionGroup.Start();
				IfcSharedParameters sharedParameters = new IfcSharedParameters(doc);
				sharedParameters.CreateExtendedParameters();
				using (Transaction trans = new Transaction(doc, "Create Model Schedule"))
				{
					trans.Start();
					// CreateSchedule and AddField change the document, so they need this
					// transaction to be started.
					viewSchedule = GenerateModelBuildingSchedule(doc);
					trans.Commit();
				}

				transactionGroup.Assimilate();
			}


			// Only this outcome decides the dialog text; in both branches the command returns
			// Succeeded.
			if (viewSchedule != null)
			{
				TaskDialog.Show("Created Schedule", "Click OK to open created schedule: " + viewSchedule.Name + "\n");
			}
			else
			{
				TaskDialog.Show("Created Schedule", "Something went wrong");
			}


			return Result.Succeeded;
		}





		/// <summary>
		/// Columns follow the list order: IFC GUID first, then Guid01, 04, 05, 06, 08, 07, 09, 10.
		/// Guid08 comes before Guid07. Each lookup that returns false is skipped, so a document
		/// with none of the shared parameters gets a schedule with the GUID column only.
		/// </summary>
		private ViewSchedule GenerateModelBuildingSchedule(Document doc)
		{
			List<ElementId> parameterIdsToAdd = new List<ElementId>();
			parameterIdsToAdd.Add(new ElementId(BuiltInParameter.IFC_GUID));


			// Stays InvalidElementId unless Guid04 resolves, so the field match further down
			// cannot succeed without it.
			ElementId filterParameterId = ElementId.InvalidElementId;
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid01, out ElementId parameterIdPriSysLoc)) parameterIdsToAdd.Add(parameterIdPriSysLoc);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid04, out ElementId parameterIdPriSysClass))
			{
				parameterIdsToAdd.Add(parameterIdPriSysClass);
				filterParameterId = parameterIdPriSysClass;
			}
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid05, out ElementId parameterIdPriSysNo1)) parameterIdsToAdd.Add(parameterIdPriSysNo1);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid06, out ElementId parameterIdPriSysNo2)) parameterIdsToAdd.Add(parameterIdPriSysNo2);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid08, out ElementId parameterIdCompOccNo)) parameterIdsToAdd.Add(parameterIdCompOccNo);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid07, out ElementId parameterIdCompClass)) parameterIdsToAdd.Add(parameterIdCompClass);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid09, out ElementId parameterIdCompTypeNo1)) parameterIdsToAdd.Add(parameterIdCompTypeNo1);
			if (CodeTrackerUtils.GetSharedParameterSource(doc, IfcSharedParameters.SharedParameterGuid10, out ElementId parameterIdCompTypeNo2)) parameterIdsToAdd.Add(parameterIdCompTypeNo2);
			// Passing InvalidElementId as the category makes a multi-category schedule.
			ViewSchedule viewModelSchedule = ViewSchedule.CreateSchedule(doc, ElementId.InvalidElementId);
			// This query is lazy, so every Contains call in the loop enumerates the schedulable
			// fields again. It keeps only instance fields.
			var availableParameters = viewModelSchedule.Definition.GetSchedulableFields().Where(x => x.FieldType == ScheduleFieldType.Instance).Select(x => x.ParameterId);

			ScheduleFieldId filterFieldId=null;
			foreach (ElementId item in parameterIdsToAdd)
			{

				// Unlike the other schedule, there is no fallback to type fields; a parameter
				// that is not schedulable as an instance field is left out.
				if (!availableParameters.Contains(item)) continue;
				ScheduleField schedulefield = viewModelSchedule.Definition.AddField(ScheduleFieldType.Instance, item);
				 
				// Records the field id of the Guid04 column so the filter can refer to it.
				if(item== filterParameterId) filterFieldId = schedulefield.FieldId;
			}

			// The filter is NotEqual with no value set and depends on Guid04 being present; the
			// field id stays null otherwise, and the filter is then not added.
			ScheduleFilter sf = new ScheduleFilter
			{
				FilterType = ScheduleFilterType.NotEqual,
				FieldId = filterFieldId
			};

			try
			{
				// Revit rejects a view name that is already in use. When this command runs a
				// second time, the setter throws and the schedule keeps its default name.
				viewModelSchedule.Name = "Base Components";
			}
			catch
			{ }

			// Itemized means each element gets its own row rather than being merged with identical
			// rows.
			viewModelSchedule.Definition.IsItemized = true;
			if (filterFieldId != null) viewModelSchedule.Definition.AddFilter(sf);
			return viewModelSchedule;
		}
	}
}
