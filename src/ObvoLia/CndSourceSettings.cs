/*
 * A Revit command that opens the source settings dialog. It refuses to run while the code tracker
 * window is open. It requires CreateExtendedParameters to succeed and returns Failed otherwise.
 * Default storage initialization and any changes made through the dialog run inside one
 * transaction group, so they become a single undo step.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;
using CommonUtils;
using static CommonUtils.CommonUtils;

namespace ObvoLia
{
	#region command entry
	[Transaction(TransactionMode.Manual)]
	public class CndSourceSettings : IExternalCommand
	{
		public Result Execute(
			ExternalCommandData commandData,
			ref string message,
			ElementSet elements)
		{
			// CodeUI.Dialog() without arguments returns the existing tracker window, or null when
			// none exists; the tracker command uses it the same way.
			bool trackerOpen = CodeUI.Dialog() != null;
			if (trackerOpen)
			{
				MessageBox.Show(AsString.CndSourceSettings_Message_CodeTracker);
				// Closing the tracker first is left to the user; the command ends without changing
				// anything.
				return Result.Succeeded;
			}

			Document doc = commandData.Application.ActiveUIDocument.Document;
			IfcSharedParameters sharedParameters = new IfcSharedParameters(doc);
			if (!sharedParameters.CreateExtendedParameters())
			{
				TaskDialog.Show(
					AsString.MasterEngDt_MessageBox_UpgraderRequired_Header,
					AsString.MasterEngDt_MessageBox_UpgraderRequired_Content);
				return Result.Failed;
			}

			using (TransactionGroup tg = new TransactionGroup(commandData.Application.ActiveUIDocument.Document
				, AsString.CndSourceSettings_TransactionGroupName))
			{
				tg.Start();
				StorageInitializer storage = new StorageInitializer(doc);
				// Runs before the dialog opens, so default storage is in place when the dialog
				// reads the settings.
				storage.InitDefaultStorage();
				using (SourceHandler settingsDialog = new SourceHandler(doc))
				{
					settingsDialog.ShowDialog();
				}
				tg.Assimilate();
			}
			return Result.Succeeded;
		}
	}
	 
	#endregion //command entry
}
