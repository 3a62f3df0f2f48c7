/*
 * Revit external command that first checks CodeUI.Dialog(): on null it shows a warning box and
 * stops, otherwise it opens the ElementFilterSelector dialog modally on the active document.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JaldaZa.ArcPackage;
using System.Windows.Forms;
using CommonUtils;
using Autodesk.Revit.UI.Selection;
using CommonUtils.Ui;
using CommonUtils.Util;
using JaldaZa.Revit.GUI.ModalForms;

namespace ObvoLia
{
    [Transaction(TransactionMode.Manual)]
    public class CndAddFilterAsSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (CodeUI.Dialog() is null)
            {
                MessageBox.Show("扩展程序tab的联机选项没有激活！");
                // Succeeded is returned even on this early exit, so Revit does not report the
                // command as failed or cancelled.
                return Result.Succeeded;
            }
            using (var dialog = new ElementFilterSelector(commandData.Application.ActiveUIDocument.Document))
            {
                dialog.ShowDialog();

            }
            return Result.Succeeded;
        }

    }
}
