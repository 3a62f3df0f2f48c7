/*
 * A Revit command that opens a .chm help file located in a subfolder of the user's Documents
 * folder, using the application registered for that file type.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;


namespace ObvoLia
{

	[Transaction(TransactionMode.Manual)]
	public class CmdRLOM : IExternalCommand
	{
		public Result Execute(
			ExternalCommandData commandData,
			ref string message,
			ElementSet elements)
		{
			string appFolder = System.Environment.GetFolderPath(
				Environment.SpecialFolder.Personal);

			appFolder = Path.Combine(appFolder,
				CodeTrackerUtils.AppFolder);

			// The path is built with a literal backslash rather than Path.Combine, so it assumes
			// Windows separators.
			string path = appFolder + @"\RevitLookup.chm";

			// When the file is missing, the command shows the full path it looked for and still
			// returns Succeeded.
			if (!File.Exists(path))
			{
				MessageBox.Show(path, "File Not Found");
				return Result.Succeeded;
			}

			// The shell starts the program associated with .chm files, and the command returns
			// without waiting for it.
			System.Diagnostics.Process.Start(path);

			return Result.Succeeded;

		}
	}
}
