/*
 * Two Revit commands for element filters in project documents. SelectFilter opens the plugin's
 * filter selection form modally. ElementFilters opens Revit's built-in Filters dialog by posting
 * the matching command. Both return Succeeded without doing anything for family documents.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using static CommonUtils.CommonUtils;

namespace ObvoLia
{
	#region SelectFilter
	[Transaction(TransactionMode.Manual)]
	public class SelectFilter : IExternalCommand
	{
		public Result Execute(
			ExternalCommandData commandData,
			ref string message,
			ElementSet elements)
		{
			UIApplication uiApp = commandData.Application;

			if (uiApp.ActiveUIDocument.Document.IsFamilyDocument)
			{                // 当前文档是族
				return Result.Succeeded;
			}

			// The form gets the whole UIApplication rather than only the document.
			FilterSelector frm = new FilterSelector(uiApp);
			frm.ShowDialog();

			return Result.Succeeded;
		}
	}
	#endregion


	#region FilterEditor
	[Transaction(TransactionMode.Manual)]
	public class ElementFilters : IExternalCommand
	{
		public Result Execute(
			ExternalCommandData commandData,
			ref string message,
			ElementSet elements)
		{
			UIApplication uiApp = commandData.Application;
			
			if (uiApp.ActiveUIDocument.Document.IsFamilyDocument)
			{
				return Result.Succeeded;
			}
			
			RevitCommandId id_FilterManager = RevitCommandId.LookupPostableCommandId(PostableCommand.Filters);
			// PostCommand only queues the command; Revit runs the Filters dialog after this
			// external command has returned.
			uiApp.PostCommand(id_FilterManager);
			return Result.Succeeded;
		}
	}

	#endregion // FilterEditor

}
