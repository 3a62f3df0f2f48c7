/*
 * A Revit command that opens the rule set import dialog for the active document. The dialog is
 * modal and owned by the Revit main window. Unlike most other commands here, it does not reject
 * family documents.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;

using Document = Autodesk.Revit.DB.Document;
using TaxonomyCodeNamespace;
using static CommonUtils.CommonUtils;
using static CommonUtils.StorageUtil;


namespace ObvoLia
{
	#region command entry
	[Transaction(TransactionMode.Manual)]
	public class CmdImportRuleUI : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData,
			ref string message, ElementSet elements)
		{
			// Wrapping Revit's main window handle as an IWin32Window lets ShowDialog use Revit as
			// the owner window, so the dialog stays in front of Revit.
			JtWindowHandle hWndRevit
				= new JtWindowHandle(commandData.Application.MainWindowHandle);
			 
			// 如果需要弹出UI窗口不同摸态、摸态需要调用不同得Show()方法
			using (RuleSetImporter ui = new RuleSetImporter(commandData.Application.ActiveUIDocument.Document))
			{
				ui.ShowDialog(hWndRevit);
			}
			return Result.Succeeded;
		}
	}
	  
	#endregion //command entry
}
