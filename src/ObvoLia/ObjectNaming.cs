/*
 * A Revit command that opens the object naming convention dialog for the active UI document. The
 * dialog is modal and owned by the Revit main window. It does not reject family documents.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;


using TaxonomyCodeNamespace;
using static CommonUtils.StorageUtil;

 
namespace ObvoLia
{ 
	[Transaction(TransactionMode.Manual)]
	public class ObjectNaming : IExternalCommand
	{
		public Result Execute(
			ExternalCommandData commandData,
			ref string message,
			ElementSet elements)
		{
			// Using Revit's main window handle as the owner keeps the dialog in front of Revit
			// while it is open.
			JtWindowHandle hWndRevit = new JtWindowHandle(commandData.Application.MainWindowHandle);

			// 如果需要弹出UI窗口不同摸态、摸态需要调用不同得Show()方法
			using (ObjectNamingConvention f = new ObjectNamingConvention(commandData.Application.ActiveUIDocument))
			{
				f.ShowDialog(hWndRevit);
			}

			return Result.Succeeded;
		}
	}
}
