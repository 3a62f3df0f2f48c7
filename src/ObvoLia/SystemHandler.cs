/*
 * Collects the member elements of MEP systems and curtain walls in a Revit document, filtering out
 * members flagged for exclusion. The constructor stores the document, the numbering object, the
 * form, the form's settings and a progress dialog. MEP members are read from the duct or pipe
 * network, or, for an electrical system, from its elements minus the base equipment. Curtain-wall
 * members are taken from panel, door and window dependents. A panel hosted by a wall is swapped
 * for that wall, and zero-area elements are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using CommonUtils;
using static ObvoLia.CodeTrackerUtils;
using static ObvoLia.CodeTrackerConfig;
using Autodesk.Revit.UI;
using Document = Autodesk.Revit.DB.Document;

namespace ObvoLia
{
    class SystemHandler
    {
        private CommonUtils.ProgressDialog ProgressDialog;
        private Document Doc { get; set; }
        private TFMVirtualNumbering Numbering { get; set; }
        private CodeTrackerStorageEx Settings { get; set; }
        private NS3451Calculator _NS3451Calculator { get; set; }
        private NS3457Calculator _NS3457Calculator { get; set; }
        private CodeUI Form { get; set; }

        private List<ElementId> ExcludedCategories = new List<ElementId>
        {
            new ElementId(BuiltInCategory.OST_DuctCurves),
            new ElementId(BuiltInCategory.OST_PipeCurves),
            new ElementId(BuiltInCategory.OST_FlexDuctCurves),
            new ElementId(BuiltInCategory.OST_FlexPipeCurves),
            new ElementId(BuiltInCategory.OST_PipeFitting),
            new ElementId(BuiltInCategory.OST_DuctFitting),
        };

        public SystemHandler(Document doc, TFMVirtualNumbering numbering, CodeUI form, CommonUtils.ProgressDialog progressDialog)
        {
            Doc = doc;
            Form = form;
            Settings = Form.Settings;
            ProgressDialog = progressDialog;
            Numbering = numbering;
        }

        /// <summary>
        /// The instance flag decides first. Type flags are read only when the instance lacks
        /// TFMExclude or holds a value other than 1.
        /// </summary>
        private bool IsSystemMemberExcluded(Element e, ElementType et)
        {
            //Element member take precedence
            Parameter p = e.LookupParameter("TFMExclude");
            if (p != null && p.AsInteger() == 1)
                return true;

            //The MEP system members are element type
            if (et == null)
                return false;
            // TFMExcludeType is read only when TFMExcludeSystemMember is absent altogether. So a
            // type with TFMExcludeSystemMember = 0 and TFMExcludeType = 1 is not excluded.
            p = et.LookupParameter("TFMExcludeSystemMember");
            if (p == null)
                p = et.LookupParameter("TFMExcludeType");
            // A type with neither parameter counts as included.
            return p == null ? false : p.AsInteger() == 1;
        }

        /// <summary>
        /// Returns a new list every time, empty for a null system or any system kind other than the
        /// three handled here.
        /// </summary>
        private List<Element> GetMEPMembers(MEPSystem system)
        {
            if (system == null)
                return new List<Element>();

            if (system is MechanicalSystem mech)
                return mech.DuctNetwork.Cast<Element>().ToList();

            if (system is PipingSystem pipe)
                return pipe.PipingNetwork.Cast<Element>().ToList();

            if (system is ElectricalSystem elec)
            {
                // An electrical system with no base equipment yields no members, not its full
                // element set.
                if (system.BaseEquipment == null) return new List<Element>();

                ElementId idBase = system.BaseEquipment.Id;
                // Elements are compared by id, so the base equipment is removed and the other
                // elements stay.
                return elec.Elements.Cast<Element>().Where(elem => elem.Id != idBase).ToList();
            }

            return new List<Element>();
        }

        private List<Element> GetMechanicalMembers(Document doc, MEPSystem system)
        {
            ElementMulticategoryFilter filter = new ElementMulticategoryFilter(new List<BuiltInCategory>
            {
            BuiltInCategory.OST_DuctCurves,
            BuiltInCategory.OST_DuctFitting,
            BuiltInCategory.OST_DuctAccessory,
            BuiltInCategory.OST_DuctTerminal,
            BuiltInCategory.OST_MechanicalEquipment,
            BuiltInCategory.OST_FlexDuctCurves
            });

            List<Element> nonSelectable = new List<Element>();

            FilteredElementCollector allElems =
                new FilteredElementCollector(doc).WhereElementIsNotElementType().WherePasses(filter);

            foreach (Element e in allElems)
            {
            }

            return nonSelectable;
        }

        /// <summary>
        /// Only panel, door and window dependents of the curtain wall element are examined.
        /// </summary>
        private List<Element> GetCurtainMembers(CodeStructure curtainWall)
        {
            ElementMulticategoryFilter filter = new ElementMulticategoryFilter(new List<BuiltInCategory>
            {
            BuiltInCategory.OST_CurtainWallPanels,
            BuiltInCategory.OST_Doors,
            BuiltInCategory.OST_Windows
            });
            var dependentIds = curtainWall.Element.GetDependentElements(filter);

            List<Element> members = new List<Element>();
            foreach (var id in dependentIds)
            {
                Element e = Doc.GetElement(id);
                if (e == null)
                    continue;

                // The shared exclusion check runs before any panel-specific handling.
                if (CodeTrackerUtils.IsExcluded(e))
                    continue;

                if (e is Autodesk.Revit.DB.Panel panel)
                {
                    PanelType type = panel.PanelType;

                    // Panels whose type family is named "Empty System Panel" are skipped before
                    // any host lookup.
                    if (type != null && type.FamilyName == "Empty System Panel")
                        continue;

                    // When the panel has a host, that host replaces the panel as the member. A
                    // host wall is dropped unless its kind is Basic.
                    ElementId hostId = panel.FindHostPanel();
                    if (hostId != ElementId.InvalidElementId)
                    {
                        e = Doc.GetElement(hostId);

                        if (e is Wall wall && (wall.WallType.Kind != WallKind.Basic))
                            continue;
                    }
                }
                else if (e is not FamilyInstance)
                    continue;

                // Elements without a computed area parameter are kept. Elements that have one are
                // kept only when the area is nonzero, so an area of 0.0 drops the element.
                Parameter area = e.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);
                if (area == null || area.AsDouble() != 0)
                    members.Add(e);
            }
           
            return members;
        }
    }
}
