/*
 * A Revit command that starts the code tracker window. It first checks a preview expiry. It then
 * runs ClassificationInit and StorageInitializer inside one transaction group, which is rolled
 * back entirely if initialization fails and assimilated otherwise. ClassificationInit needs the
 * extended shared parameters and both rule sets, component and system. It reads each rule set from
 * document storage and falls back to loading it from file only when storage holds none. Only one
 * tracker window exists at a time: a new one is created and shown modelessly, and an existing one
 * is restored and brought to the front.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;
using System.Security.Cryptography;
using Category = Autodesk.Revit.DB.Category;
using Color = System.Drawing.Color;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using ElementId = Autodesk.Revit.DB.ElementId;
using Path = System.IO.Path;
using static CommonUtils.StorageUtil;
using static CommonUtils.ComponentUtils;
using MessageBox = System.Windows.Forms.MessageBox;
using TaxonomyCodeNamespace;

namespace ObvoLia
{
	#region command entry
	[Transaction(TransactionMode.Manual)]
	public class CmdTracker : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			UIDocument uidoc = commandData.Application.ActiveUIDocument;

			// An expired preview only shows a message and returns Succeeded, without touching the
			// document.
			if (CodeTrackerUtils.PreviewExpired())
			{
				TaskDialog.Show(AsString.MsEB_Header_AutoUpdaterHasExpired, AsString.MsEB_Content_AutoUpdaterHasExpired);
				return Result.Succeeded;
			}

			using (TransactionGroup transactionGroup = new TransactionGroup(uidoc.Document, "Initialize Code Tracker"))
			{
				transactionGroup.Start();
				ClassificationInit classificationInit = new ClassificationInit(uidoc);
				// Without the shared parameters or rule sets the tracker cannot run; Init has
				// already said why.
				if (classificationInit.Init() != Result.Succeeded)
				{
					// Rolling back the whole group also discards the parameter creation and rule
					// transactions that ran before the failure.
					transactionGroup.RollBack();
					return Result.Failed;
				}
				StorageInitializer storage = new StorageInitializer(uidoc.Document);
				storage.InitDefaultStorage();
				transactionGroup.Assimilate();
			}

			// if dialog is visible, activate it
			CodeUI codeUI = CodeUI.Dialog();
			if (codeUI == null)
			{
				JtWindowHandle hWndRevit = new JtWindowHandle(commandData.Application.MainWindowHandle);
				// Passing the UIApplication creates the single tracker instance. Show is modeless,
				// so Revit stays usable while the window is open.
				codeUI = CodeUI.Dialog(commandData.Application);
				codeUI.Show(hWndRevit);
				return Result.Succeeded;
			}
			else
			{
				// A minimized window would not become visible through BringToFront alone, so it is
				// restored first.
				if (codeUI.WindowState == FormWindowState.Minimized)
					codeUI.WindowState = FormWindowState.Normal;
				codeUI.BringToFront();
			}
			return Result.Succeeded;
		}
	}
	#endregion //command entry


	/// <summary>
	/// Prepares a document for the tracker: ensures the shared parameters exist and that both rule
	/// sets are stored in the document.
	/// </summary>
	public class ClassificationInit
	{
		public ClassificationInit(UIDocument uidoc)
		{
			UiDoc = uidoc;
		}

		private UIDocument UiDoc { get; set; }

		/// <summary>
		/// Returns Failed after showing a dialog when the parameters or either rule set cannot be
		/// provided. Rule loading runs in its own transaction, which is rolled back on either rule
		/// failure.
		/// </summary>
		public Result Init()
		{
			IfcSharedParameters sharedParameters = new IfcSharedParameters(UiDoc.Document);
			if (!sharedParameters.CreateExtendedParameters())
			{
				TaskDialog.Show(
					AsString.MasterEngDt_MessageBox_UpgraderRequired_Header,
					AsString.MasterEngDt_MessageBox_UpgraderRequired_Content);
				return Result.Failed;
			}

			using (Transaction trans = new Transaction(UiDoc.Document, "Initialize Rule Sets"))
			{
				trans.Start();
				RuleSetStorageEx ruleSetStorage = new RuleSetStorageEx(UiDoc.Document);

				List<Rule> componentRules = ReadDataFromStringFieldStorage_<List<Rule>>(
					RuleSetStorageEx.ruleSetCompNameEx,
					RuleSetStorageEx.ruleSetCompGuidEx,
					RuleSetStorageEx.ruleSetCompDataName,
					UiDoc.Document, true);
				// A null or empty stored list triggers loading from file. Only when that load also
				// returns false does the method fail and roll back.
				if ((componentRules == null || componentRules.Count == 0) && !ruleSetStorage.LoadFromFileComp(UiDoc.Document))
				{
					TaskDialog.Show(
						AsString.MasterEngDt_MessageBox_UpgraderRequired_Header,
						"The component rule sets could not be loaded.");
					trans.RollBack();
					return Result.Failed;
				}

				List<Rule> systemRules = ReadDataFromStringFieldStorage_<List<Rule>>(
					RuleSetStorageEx.ruleSetSysNameEx,
					RuleSetStorageEx.ruleSetSysGuidEx,
					RuleSetStorageEx.ruleSetSysDataName,
					UiDoc.Document, true);
				// The system rule sets are checked only after the component rule sets have
				// succeeded; a component failure returns before this point.
				if ((systemRules == null || systemRules.Count == 0) && !ruleSetStorage.LoadFromFileSys(UiDoc.Document))
				{
					TaskDialog.Show(
						AsString.MasterEngDt_MessageBox_UpgraderRequired_Header,
						"The system rule sets could not be loaded.");
					trans.RollBack();
					return Result.Failed;
				}

				trans.Commit();
			}
			return Result.Succeeded;
		}
	}
}
