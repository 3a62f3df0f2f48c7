// Stand-in of Revit itself (not the real program): reads an .addin manifest, loads the add-in,
// calls its OnStartup, opens a model file, shows the ribbon and runs the commands its buttons name.
//   RevitHost.exe MANIFEST.addin MODEL.xml [--save PATH] [--run "BUTTON TEXT"]... [--exit]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			List<string> files = new List<string>(), runs = new List<string>();
			string savePath = null;
			bool exit = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--run") runs.Add(args[++i]);
				else if (args[i] == "--save") savePath = args[++i];
				else if (args[i] == "--exit") exit = true;
				else files.Add(args[i]);
			}
			if (files.Count != 2)
			{
				Console.Error.WriteLine("usage: RevitHost MANIFEST.addin MODEL.xml [--save PATH] [--run \"BUTTON TEXT\"]... [--exit]");
				return 2;
			}
			Application.EnableVisualStyles();
			Host host = new Host(files[0], files[1], savePath);
			MainWindow window = new MainWindow(host, runs, exit);
			Application.Run(window);
			return host.Failures;
		}
	}

	/// <summary>Revit's part: the add-in, the application and the active document.</summary>
	internal class Host
	{
		private readonly string savePath;
		private readonly IExternalApplication addin;

		public Host(string manifestPath, string modelPath, string savePath)
		{
			this.savePath = savePath;
			// Only the first add-in of type Application is loaded. Revit also loads the other
			// entries of a manifest, commands included.
			XElement addIn = XDocument.Load(manifestPath).Root.Elements("AddIn").First(x => (string)x.Attribute("Type") == "Application");
			string assemblyPath = addIn.Element("Assembly").Value.Trim();
			if (!Path.IsPathRooted(assemblyPath)) assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), assemblyPath);
			// As Revit does, an assembly the add-in asks for by name is taken from the add-in's folder, whatever its version.
			AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
			{
				string path = Path.Combine(Path.GetDirectoryName(assemblyPath), new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(path) ? Assembly.LoadFrom(path) : null;
			};
			Assembly assembly = Assembly.LoadFrom(assemblyPath);
			addin = (IExternalApplication)assembly.CreateInstance(addIn.Element("FullClassName").Value.Trim());

			RevitApplication app = new RevitApplication();
			Controlled = new UIControlledApplication(app);
			Result started = addin.OnStartup(Controlled);
			Console.WriteLine("OnStartup: " + started);
			UIApp = new UIApplication(app);
			UIApp.OpenAndActivateDocument(modelPath);
			Console.WriteLine("Opened " + modelPath);
		}

		public UIControlledApplication Controlled { get; }
		public UIApplication UIApp { get; }
		public int Failures { get; private set; }

		/// <summary>A click: creates the command class the button names, as Revit does, and runs it.</summary>
		public void Click(PushButton button)
		{
			Console.WriteLine("Button: " + button.ItemText);
			string message = "";
			Result result;
			try
			{
				IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
				result = command.Execute(new ExternalCommandData(UIApp), ref message, new ElementSet());
			}
			catch (Exception ex)
			{
				result = Result.Failed;
				message = ex.ToString();
			}
			Console.WriteLine(button.ItemText + ": " + result);
			if (result == Result.Failed)
			{
				Failures++;
				Console.WriteLine("Failed: " + message);
				MessageBox.Show(message, button.ItemText + " failed");
			}
			// A posted command is only named in a message here, whereas Revit would carry it out.
			for (RevitCommandId posted = UIApp.TakePosted(); posted != null; posted = UIApp.TakePosted())
			{
				string text = posted.Command == PostableCommand.Filters ? "Revit's Filters dialog opens now." : posted.Name + " runs now.";
				Console.WriteLine("PostCommand: " + text);
				MessageBox.Show(text, "Revit");
			}
		}

		public void RunExternalEvents() => ExternalEvent.RunPending(UIApp);

		public void Shutdown()
		{
			Document doc = UIApp.ActiveUIDocument.Document;
			// The document is saved without asking, while Revit asks before closing a changed
			// document.
			if (savePath != null) doc.SaveAs(savePath); else doc.Save();
			Console.WriteLine("Saved " + doc.PathName);
			addin.OnShutdown(Controlled);
		}
	}

	/// <summary>The main window: the ribbon with its tabs, panels and buttons.</summary>
	internal class MainWindow : Form
	{
		private readonly Host host;
		private readonly Queue<string> runs;
		private readonly bool exit;
		private readonly List<PushButton> buttons = new List<PushButton>();

		public MainWindow(Host host, IEnumerable<string> runs, bool exit)
		{
			this.host = host;
			this.runs = new Queue<string>(runs);
			this.exit = exit;
			Text = "Revit (stand-in) - " + host.UIApp.ActiveUIDocument.Document.Title;
			Width = 900;
			Height = 260;
			TabControl tabs = new TabControl { Dock = DockStyle.Fill };
			foreach (string tab in host.Controlled.Tabs)
			{
				TabPage page = new TabPage(tab);
				FlowLayoutPanel panels = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
				foreach (RibbonPanel panel in host.Controlled.GetRibbonPanels(tab))
				{
					GroupBox box = new GroupBox { Text = panel.Name, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
					FlowLayoutPanel items = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(4, 18) };
					foreach (PushButton button in panel.GetItems().OfType<PushButton>())
					{
						buttons.Add(button);
						// Enabled is read once, when the window is built, so a later change an
						// add-in makes to a button's Enabled does not show, unlike Revit's ribbon.
						Button b = new Button { Text = button.ItemText, AutoSize = true, Enabled = button.Enabled };
						b.Click += (s, e) => host.Click(button);
						items.Controls.Add(b);
					}
					box.Controls.Add(items);
					panels.Controls.Add(box);
				}
				page.Controls.Add(panels);
				tabs.TabPages.Add(page);
				Console.WriteLine("Tab " + tab + ": " + string.Join(", ", host.Controlled.GetRibbonPanels(tab).Select(p => p.Name + " [" + string.Join(", ", p.GetItems().Select(i => i.ItemText)) + "]")));
			}
			Controls.Add(tabs);
			Application.Idle += (s, e) => host.RunExternalEvents();
			FormClosed += (s, e) => host.Shutdown();
			if (this.runs.Count > 0 || exit) Shown += (s, e) => BeginInvoke(new Action(RunNext));
		}

		/// <summary>--run: clicks the named buttons in order; a dialog they open is shown to stdout
		/// and closed, so that a run needs no person.</summary>
		private void RunNext()
		{
			if (runs.Count == 0)
			{
				if (exit) Close();
				return;
			}
			string text = runs.Dequeue();
			PushButton button = buttons.FirstOrDefault(b => b.ItemText == text);
			if (button == null)
			{
				Console.WriteLine("No button: " + text);
			}
			else
			{
				Timer closer = new Timer { Interval = 300 };
				closer.Tick += (s, e) => CloseDialogs();
				closer.Start();
				host.Click(button);
				closer.Stop();
				host.RunExternalEvents();
			}
			BeginInvoke(new Action(RunNext));
		}

		private void CloseDialogs()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != this && f.Visible && f.Modal).ToList())
			{
				Console.WriteLine("Dialog [" + f.Text + "]: " + string.Join(" | ", Texts(f).Where(t => !string.IsNullOrEmpty(t))));
				f.Close();
			}
		}

		private static IEnumerable<string> Texts(Control c)
		{
			// Mono draws a message box's text itself instead of in a label.
			yield return c.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(c) as string;
			foreach (Control child in c.Controls)
			{
				if (!(child is Button)) yield return child.Text;
				foreach (string t in Texts(child)) yield return t;
			}
		}
	}
}
