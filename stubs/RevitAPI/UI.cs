// Stand-in of the Revit API (RevitAPIUI.dll): commands, the ribbon, documents in the UI, selection,
// task dialogs and external events. The host stand-in (stubs/RevitHost) drives them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Manual = 1, ReadOnly = 2 }

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { Mode = mode; }
		public TransactionMode Mode { get; }
	}

	public enum RegenerationOption { Manual = 1 }

	[AttributeUsage(AttributeTargets.Class)]
	public class RegenerationAttribute : Attribute
	{
		public RegenerationAttribute(RegenerationOption option) { }
	}
}

namespace Autodesk.Revit.UI
{
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application) { Application = application; }
		public UIApplication Application { get; }
	}

	public class UIApplication
	{
		internal readonly Queue<RevitCommandId> Posted = new Queue<RevitCommandId>();

		public UIApplication(ApplicationServices.Application application) { Application = application; }

		public ApplicationServices.Application Application { get; }
		public UIDocument ActiveUIDocument { get; internal set; }
		/// <summary>
		/// This stays zero, unlike Revit, which gives the handle of its main window.
		/// </summary>
		public IntPtr MainWindowHandle { get; internal set; } = IntPtr.Zero;

		public UIDocument OpenAndActivateDocument(string path)
		{
			ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(path));
			return ActiveUIDocument;
		}

		/// <summary>Revit runs a posted command after the current command returns.</summary>
		public void PostCommand(RevitCommandId commandId) => Posted.Enqueue(commandId);

		internal RevitCommandId TakePosted() => Posted.Count > 0 ? Posted.Dequeue() : null;
	}

	public class UIDocument
	{
		public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(); }
		public Document Document { get; }
		public Selection.Selection Selection { get; }
		/// <summary>
		/// Both views are always null here, unlike Revit, which gives the document's active view.
		/// </summary>
		public View ActiveView => null;
		public View ActiveGraphicalView => null;
	}

	/// <summary>
	/// Only one of Revit's postable commands exists here.
	/// </summary>
	public enum PostableCommand { Filters = 33025 }

	public class RevitCommandId
	{
		private RevitCommandId(PostableCommand command) { Command = command; Name = "ID_" + command.ToString().ToUpperInvariant(); }
		internal PostableCommand Command { get; }
		public string Name { get; }
		public int Id => (int)Command;
		public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId(postableCommand);
	}

	public static class TaskDialog
	{
		/// <summary>Shows the title and text in a message box, as Revit does, and also writes them to standard output.</summary>
		public static TaskDialogResult Show(string title, string mainInstruction)
		{
			Console.WriteLine("TaskDialog [" + title + "]: " + mainInstruction);
			System.Windows.Forms.MessageBox.Show(mainInstruction, title);
			return TaskDialogResult.Close;
		}
	}

	public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Yes = 6, No = 7, Close = 8 }

	public enum ExternalEventRequest { Accepted = 0, Pending = 1, Denied = 2, TimedOut = 3 }

	public interface IExternalEventHandler
	{
		void Execute(UIApplication app);
		string GetName();
	}

	/// <summary>A request from a modeless window: Revit calls the handler when it is idle, on its own thread.</summary>
	public class ExternalEvent : IDisposable
	{
		private static readonly List<ExternalEvent> Raised = new List<ExternalEvent>();
		private readonly IExternalEventHandler handler;

		private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

		public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

		public ExternalEventRequest Raise()
		{
			lock (Raised)
			{
				if (Raised.Contains(this)) return ExternalEventRequest.Pending;
				Raised.Add(this);
			}
			return ExternalEventRequest.Accepted;
		}

		/// <summary>Called by the host when it is idle: runs every raised request once.</summary>
		internal static int RunPending(UIApplication app)
		{
			List<ExternalEvent> now;
			lock (Raised) { now = Raised.ToList(); Raised.Clear(); }
			foreach (ExternalEvent e in now) e.handler.Execute(app);
			return now.Count;
		}

		public void Dispose() { lock (Raised) Raised.Remove(this); }
	}

	public class UIControlledApplication
	{
		internal readonly List<(string Tab, RibbonPanel Panel)> Panels = new List<(string, RibbonPanel)>();
		internal readonly List<string> Tabs = new List<string>();

		public UIControlledApplication(ApplicationServices.Application application) { ControlledApplication = application; }

		public ApplicationServices.Application ControlledApplication { get; }

		public void CreateRibbonTab(string tabName)
		{
			if (Tabs.Contains(tabName)) throw new Exceptions.ArgumentException("A tab with this name already exists.");
			Tabs.Add(tabName);
		}

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			if (!Tabs.Contains(tabName)) throw new Exceptions.ArgumentException("The tab does not exist.");
			RibbonPanel panel = new RibbonPanel(panelName);
			Panels.Add((tabName, panel));
			return panel;
		}

		public List<RibbonPanel> GetRibbonPanels(string tabName) => Panels.Where(p => p.Tab == tabName).Select(p => p.Panel).ToList();
	}

	public class RibbonPanel
	{
		internal readonly List<RibbonItem> Items = new List<RibbonItem>();
		internal RibbonPanel(string name) { Name = name; }
		public string Name { get; }
		/// <summary>
		/// Setting the title does nothing here, unlike Revit, which changes the title the panel
		/// shows.
		/// </summary>
		public string Title { get => Name; set { } }

		public RibbonItem AddItem(RibbonItemData itemData)
		{
			if (Items.Any(i => i.Name == itemData.Name)) throw new Exceptions.ArgumentException("An item with this name already exists in the panel.");
			RibbonItem item = itemData is PushButtonData pbd ? new PushButton(pbd) : new RibbonItem(itemData);
			Items.Add(item);
			return item;
		}

		public IList<RibbonItem> GetItems() => Items.ToList();
	}

	public abstract class RibbonItemData
	{
		protected RibbonItemData(string name) { Name = name; }
		public string Name { get; }
		public string Text { get; set; }
		public string ToolTip { get; set; }
	}

	public class PushButtonData : RibbonItemData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
		{ Text = text; AssemblyName = assemblyName; ClassName = className; }
		public string AssemblyName { get; set; }
		public string ClassName { get; set; }
	}

	public class RibbonItem
	{
		internal RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; ToolTip = data.ToolTip; }
		public string Name { get; }
		public string ItemText { get; set; }
		public string ToolTip { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Visible { get; set; } = true;
	}

	public class PushButton : RibbonItem
	{
		internal PushButton(PushButtonData data) : base(data) { AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
		public string AssemblyName { get; }
		public string ClassName { get; }
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public class Selection
	{
		private List<ElementId> ids = new List<ElementId>();
		public ICollection<ElementId> GetElementIds() => ids.ToList();
		public void SetElementIds(ICollection<ElementId> elementIds) => ids = elementIds.ToList();
	}
}
