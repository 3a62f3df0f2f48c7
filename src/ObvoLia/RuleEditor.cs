/*
 * Two Revit commands that open the same rule editor dialog modally for a project document. The
 * component command uses SourceType.TFMComponentType and the system command uses
 * SourceType.TFMSystem. Family documents are skipped and reported as success.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Controls;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Document = Autodesk.Revit.DB.Document;

using TaxonomyCodeNamespace;
using System.Security.Cryptography;

namespace ObvoLia
{
	#region command entry
	[Transaction(TransactionMode.Manual)]
	public class CmdComponentRulesets : IExternalCommand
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

			// The source type chooses which rule set the editor works on; the form is disposed
			// once it closes.
			using (RuleEditor form = new RuleEditor(doc, SourceType.TFMComponentType))
			{
				form.ShowDialog();
			}

			return Result.Succeeded;
		}




	}


	[Transaction(TransactionMode.Manual)]
	public class CmdSystemRulesets : IExternalCommand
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

			// The same editor as the component command, opened for the system rule set.
			using (RuleEditor form = new RuleEditor(doc, SourceType.TFMSystem))
			{
				form.ShowDialog();
			}

			return Result.Succeeded;
		}

	 
	} 
	#endregion // command entries

}
