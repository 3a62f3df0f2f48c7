/*
 * Revit external command that checks the active document and current selection, then opens
 * SetTFMManualUI modally for one element. Family documents cancel silently; every later check that
 * fails shows a task dialog and returns Cancelled.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using System.Linq;

namespace ObvoLia
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute, so any model change must start
    /// its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdSetTFMPushTest : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;

            if (doc.IsFamilyDocument)
            {
                return Result.Cancelled;
            }

            var selectedElements = commandData.Application.ActiveUIDocument.Selection.GetElementIds();
            // Both an empty selection and several selected elements take this branch.
            if (selectedElements.Count != 1)
            {
                TaskDialog.Show(StringLookup.crr(27653), StringLookup.crr(29688));
                return Result.Cancelled;
            }
            var selElement = doc.GetElement(selectedElements.ElementAt(0));

            if (!SharedParameterFactory.ElementIsAvailable(selElement, out string reason))
            {
                // The reason from ElementIsAvailable is appended to the message.
                TaskDialog.Show(StringLookup.crr(27653), StringLookup.crr(29568) + reason);
                return Result.Cancelled;
            }
            if(!CodeTrackerUtils.ValidCategories.Contains(selElement.Category.BuiltInCategory))
            {
                TaskDialog.Show(StringLookup.crr(27653), StringLookup.crr(29610));
                return Result.Cancelled;
            }
            using (var setForm = new SetTFMManualUI(selElement))
            {
                // The dialog's result is ignored, so Succeeded is returned however the form is
                // closed.
                setForm.ShowDialog();
            }
            return Result.Succeeded;
        }
    }
}
