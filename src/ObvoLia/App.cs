/*
 * Registers the add-in's ribbon when Revit starts. OnStartup creates one tab, then six panels
 * under it, and gives each panel a push button per command class through AddButton.
 */
using System;
using Autodesk.Revit.UI;

namespace ObvoLia
{
	/// <summary>
	/// The add-in's start: Revit calls OnStartup, which builds the ObvoLia ribbon tab with one
	/// button per command.
	/// </summary>
	public class App : IExternalApplication
	{
		public const string TabName = "ObvoLia";

		public Result OnStartup(UIControlledApplication application)
		{
			// The tab has to exist before the CreateRibbonPanel calls below, which name it.
			application.CreateRibbonTab(TabName);

			// Each panel shows its buttons in the order of the AddButton calls that follow it.
			RibbonPanel tracker = application.CreateRibbonPanel(TabName, "Code Tracker");
			AddButton(tracker, typeof(CmdTracker), "Code Tracker");
			AddButton(tracker, typeof(CndSourceSettings), "Source Settings");
			AddButton(tracker, typeof(CndAddFilterAsSettings), "Filters as Settings");
			AddButton(tracker, typeof(ObjectNaming), "Object Naming");

			RibbonPanel rules = application.CreateRibbonPanel(TabName, "Rule Sets");
			AddButton(rules, typeof(CmdComponentRulesets), "Component Rules");
			AddButton(rules, typeof(CmdSystemRulesets), "System Rules");
			AddButton(rules, typeof(CmdImportRuleUI), "Import Rules");

			RibbonPanel schedules = application.CreateRibbonPanel(TabName, "Schedules");
			AddButton(schedules, typeof(CmdCreateTFMSchedules), "Component Schedule");
			AddButton(schedules, typeof(CmdCreateExportableTFMSchedule), "Exportable Schedule");

			RibbonPanel data = application.CreateRibbonPanel(TabName, "Data");
			AddButton(data, typeof(CmdDataImporter), "Data Import/Export");
			AddButton(data, typeof(CmdDuplicateTracker), "Duplicates");

			RibbonPanel tools = application.CreateRibbonPanel(TabName, "Tools");
			AddButton(tools, typeof(SelectFilter), "Select Filter");
			AddButton(tools, typeof(ElementFilters), "Element Filters");
			AddButton(tools, typeof(CmdRLOM), "Help");

			RibbonPanel project = application.CreateRibbonPanel(TabName, "Project");
			AddButton(project, typeof(CmdSetTFMPushTest), "Manual Codes");
			AddButton(project, typeof(CmdProjectLocation), "Project Location");
			AddButton(project, typeof(CmdUpdateElectricalSystems), "Electrical Systems");
			AddButton(project, typeof(CmdResourceSelector), "Keynotes");
			return Result.Succeeded;
		}

		/// <summary>
		/// Startup holds nothing that needs releasing, so shutdown only reports success.
		/// </summary>
		public Result OnShutdown(UIControlledApplication application)
		{
			return Result.Succeeded;
		}

		private static void AddButton(RibbonPanel panel, Type commandType, string text)
		{
			// The button's internal name is the command class's short name. When the button is
			// pressed, Revit loads this assembly from its path and creates the class by its full
			// name.
			panel.AddItem(new PushButtonData(commandType.Name, text, typeof(App).Assembly.Location, commandType.FullName));
		}
	}
}
