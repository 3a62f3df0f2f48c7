using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

// WinForms windows are global to the process, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ObvoLia.Tests
{
	/// <summary>Opens the sample model as the host does, and runs commands and forms the way its buttons do.</summary>
	internal class TestModel
	{
		public static readonly string SamplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", "sample.xml");

		public TestModel(string path = null)
		{
			UIApp = new UIApplication(new RevitApplication());
			UIApp.OpenAndActivateDocument(path ?? SamplePath);
			// Each model writes its shared parameter file to its own temp folder.
			Temp = Path.Combine(Path.GetTempPath(), "obvolia-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Temp);
		}

		public UIApplication UIApp { get; }
		public Document Doc => UIApp.ActiveUIDocument.Document;
		public string Temp { get; }

		/// <summary>Runs a command as a ribbon click does; dialogs it opens are recorded and closed.</summary>
		public Result Run(IExternalCommand command, List<string> dialogs = null) => Answer(command, null, dialogs);

		public static void InTransaction(Document doc, Action action)
		{
			using (Transaction t = new Transaction(doc, "test"))
			{
				t.Start();
				action();
				t.Commit();
			}
		}

		/// <summary>Runs a command as a ribbon click does, answering the windows it opens.</summary>
		public Result Answer(IExternalCommand command, Action<Form> answer, List<string> dialogs = null)
		{
			string message = "";
			Result result = Result.Failed;
			Dialogs(() => result = command.Execute(new ExternalCommandData(UIApp), ref message, new ElementSet()), dialogs, answer);
			return result;
		}

		/// <summary>Runs the action; each modal window it opens is recorded ("title: texts") and closed.</summary>
		public static void Dialogs(Action action, List<string> seen = null, Action<Form> answer = null)
		{
			Timer closer = new Timer { Interval = 100 };
			closer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
				{
					seen?.Add(f.Text + ": " + string.Join(" | ", Texts(f)));
					if (answer != null && !(f.GetType().Namespace ?? "").StartsWith("System")) answer(f);
					else f.Close();
				}
			};
			closer.Start();
			try { action(); }
			finally { closer.Stop(); closer.Dispose(); }
		}

		private static IEnumerable<string> Texts(Control c)
		{
			// Mono draws a message box's text itself instead of in a label.
			if (c.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(c) is string text)
				yield return text;
			foreach (Control child in c.Controls)
			{
				if (child.Text.Length > 0) yield return child.Text;
				foreach (string t in Texts(child)) yield return t;
			}
		}
	}
}
