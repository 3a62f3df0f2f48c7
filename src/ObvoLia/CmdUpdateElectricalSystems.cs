/*
 * Revit external command that takes the active document and shows the ElectricalSystemUI dialog
 * modally, returning Succeeded once it closes whatever the user did in it.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObvoLia
{
    [Transaction(TransactionMode.Manual)]
    public class CmdUpdateElectricalSystems : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Get the active document.
            var doc = commandData.Application.ActiveUIDocument.Document;

            using (var dialog = new ElectricalSystemUI(doc))
            {
                dialog.ShowDialog();

            }
            return Result.Succeeded;
        }
    }
}
