/*
 * A Revit command that opens the data import/export dialog for a project document. It first
 * requires CreateExtendedParameters to succeed; if it does not, the command shows the
 * upgrade-required message and returns Failed without opening the dialog. Execute opens no
 * transaction of its own.
 */
using System.Windows.Forms;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;

using Microsoft.VisualBasic;

using CommonUtils;
using static CommonUtils.ComponentUtils;
using TaxonomyCodeNamespace;
using Category = Autodesk.Revit.DB.Category;
using Timer = System.Threading.Timer;
using System.Threading;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Visual;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using Control = System.Windows.Forms.Control;

namespace ObvoLia
{
	#region command entry
	[Transaction(TransactionMode.Manual)]
	public class CmdDataImporter : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData,
			ref string message, ElementSet elements)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;
			// Family documents are skipped and reported as success.
			if (doc.IsFamilyDocument)
			{                // 当前文档是族
				return Result.Succeeded;
			}

			IfcSharedParameters sharedParameters = new IfcSharedParameters(doc);
			if (!sharedParameters.CreateExtendedParameters())
			{
				TaskDialog.Show(
					AsString.MasterEngDt_MessageBox_UpgraderRequired_Header,
					AsString.MasterEngDt_MessageBox_UpgraderRequired_Content);
				return Result.Failed;
			}

			// The dialog is modal, and the using block disposes it once the user closes it.
			using (DataImportExportUI ui = new DataImportExportUI(doc, true, null))
			{
				ui.ShowDialog();
			}
			return Result.Succeeded;
		}
	}

	#endregion //command entry
}
