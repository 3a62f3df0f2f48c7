/*
 * Opens a modal location dialog for the active Revit project document and reports success on both
 * paths, even when nothing is shown.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace ObvoLia {
    [Transaction(TransactionMode.Manual)]
    public class CmdProjectLocation : IExternalCommand {

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            UIApplication uiApp = commandData.Application;
            Document doc = uiApp.ActiveUIDocument.Document;

            // Family documents return early without opening the dialog.
            if (doc.IsFamilyDocument) {
                return Result.Succeeded;
            }

            // The using block disposes the form after the modal ShowDialog call returns.
            using (InputBoxLocation dialog = new InputBoxLocation(doc)) {
                dialog.ShowDialog();
            }

            return Result.Succeeded;
        }
    }
}
