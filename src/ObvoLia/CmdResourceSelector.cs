/*
 * A Revit command that opens the resource dialog as a modal window for a project document. Family
 * documents are skipped and reported as success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;

using System.Windows.Controls;



using Document = Autodesk.Revit.DB.Document;

namespace ObvoLia
{
	#region command entry
	[Transaction(TransactionMode.Manual)]
	public class CmdResourceSelector : IExternalCommand
	{

		public Result Execute(
			ExternalCommandData commandData,
			ref string message,
			ElementSet elements)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;

			if (doc.IsFamilyDocument)
			{                // 当前文档是族
				return Result.Succeeded;
			}

			// The using block disposes the form after ShowDialog returns.
			using (ResourceDialog form = new ResourceDialog(doc))
			{
				form.ShowDialog();
			}
			
			return Result.Succeeded;
		}
	} 
	#endregion //command entry

}
