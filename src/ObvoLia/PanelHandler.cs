/*
 * Finds the electrical-equipment family instances in a Revit document that have at least one
 * electrical system assigned. The document is stored at construction, and GetPanelsWithCircuits
 * collects instances, not types, of that category, then keeps those whose MEP model reports
 * assigned systems.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ObvoLia
{
    internal class PanelHandler
    {
         Document Document { get; set; }
        public PanelHandler(Document doc)
        {
            Document = doc;
        }


        public List<FamilyInstance> GetPanelsWithCircuits()
        {
            FilteredElementCollector panels = new FilteredElementCollector(Document)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_ElectricalEquipment)
                .WhereElementIsNotElementType();

            List<FamilyInstance> panelsWithCircuits = new List<FamilyInstance>();


            foreach (Element element in panels)
            {
                if (element is FamilyInstance panel && panel.MEPModel is not null)
                {
                    // Equipment with no assigned systems is skipped, so the list is empty when no
                    // panel has circuits.
                    if (panel.MEPModel is ElectricalEquipment electricalEquipment &&
                        electricalEquipment.GetAssignedElectricalSystems().Any())
                    {
                        panelsWithCircuits.Add(panel);
                    }
                }
            }


            return panelsWithCircuits;

        }


    }
}
