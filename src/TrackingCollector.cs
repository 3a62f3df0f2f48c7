using System;
using System.Linq;
using System.Collections.Generic;

using ObvoLia;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using CommonUtils;

/// <summary>
/// Helper class used for processing all codes.
/// </summary>
class TrackingCollector
{

    #region Properties

    #region Objects

    /// <summary>
    /// The active document
    /// </summary>
    private Document _doc
    {
        get;
        set;
    }

    /// <summary>
    /// The reference number assigner
    /// </summary>
    private RefNumberAssigner _numberAssigner
    {
        get;
        set;
    }

    /// <summary>
    /// The current collection of all existing storages
    /// </summary>
    private CodeTrackerStorageEx _storage
    {
        get;
        set;
    }

    /// <summary>
    /// The code item queries
    /// </summary>
    private CodeItemQueries _itemQueries
    {
        get;
        set;
    }

    /// <summary>
    /// The second code item queries
    /// </summary>
    private CodeItemQueries2 _itemQueries2
    {
        get;
        set;
    }

    /// <summary>
    /// The UI form
    /// </summary>
    private CodeUI _ui
    {
        get;
        set;
    }

    #endregion

    #region Others

    /// <summary>
    /// A list of excepted categories
    /// </summary>
    private List<ElementId> _catExceptions = new List<ElementId>() 
    { 
        new ElementId(BuiltInCategory.OST_DuctCurves),
        new ElementId(BuiltInCategory.OST_PipeCurves),
        new ElementId(BuiltInCategory.OST_FlexDuctCurves),
        new ElementId(BuiltInCategory.OST_FlexPipeCurves),
        new ElementId(BuiltInCategory.OST_PipeFitting),
        new ElementId(BuiltInCategory.OST_DuctFitting)
    };

    /// <summary>
    /// The Progress dialog
    /// </summary>
    private ProgressDialog _dialog = null;

    #endregion

    #endregion


    /// <summary>
    /// Default constructor
    /// </summary>
    /// <param name="doc">The active document</param>
    /// <param name="numberAssigner">The reference number assigner</param>
    /// <param name="ui">The UI form</param>
    public TrackingCollector(Document doc, RefNumberAssigner numberAssigner, CodeUI ui, ProgressDialog dialog)
    {
        _doc = doc;
        _ui = ui;
        _storage = ui.Settings;
        _dialog = dialog;

        _numberAssigner = numberAssigner;
    }

    /// <summary>
    /// Check whether an element is excluded.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    private Boolean IsExcluded(Element element, ElementType type)
    {
        // An element-level flag equal to 1 excludes the element whatever its type says.
        Parameter elementFlag = element.LookupParameter(StringLookup.crr(215185));
        if (elementFlag != null && elementFlag.AsInteger() == 1) return true;

        if (type == null) return false;

        // The first type parameter name takes precedence; the second is only read when the first
        // is absent.
        Parameter typeFlag = type.LookupParameter(StringLookup.crr(196770));

        if (typeFlag == null)
        {
            typeFlag = type.LookupParameter(StringLookup.crr(215294));
        }

        if (typeFlag == null) return false;
        return typeFlag.AsInteger() == 1;
    }

    /// <summary>
    /// Get the elements from the MEP system.
    /// </summary>
    /// <param name="system"></param>
    /// <returns></returns>
    private List<Element> GetMEPSystemElements(MEPSystem system)
    {
        // A null system gives an empty list, not an exception.
        if (system == null) return new List<Element>();

        // Special Case 1: Duct System
        MechanicalSystem msystem = system as MechanicalSystem;
        if(msystem != null)
        {
            // Duct and piping networks are returned whole, base equipment included.
            return msystem.DuctNetwork.Cast<Element>().Select(e => e).ToList();
        }

        // Special Case 2: Piping System
        PipingSystem psystem = system as PipingSystem;
        if (psystem != null)
        {
            return psystem.PipingNetwork.Cast<Element>().Select(e => e).ToList();
        }

        // Special Case 3: Electrical System
        ElectricalSystem esystem = system as ElectricalSystem;
        if (esystem != null)
        {
            // A circuit without a panel yields nothing, since no panel id exists to filter
            // against.
            if (system.BaseEquipment == null) return new List<Element>();
            var eid = system.BaseEquipment.Id;

            // The panel feeding the circuit is left out, so only the circuit members are returned.
            List<Element> elements = esystem.Elements.Cast<Element>().Where(e => e.Id != eid).ToList();
            return elements;
        }

        //Fail Case: 
        return new List<Element>();
    }

    /// <summary>
    /// Compute the element whose code should be computed from the parent system.
    /// </summary>
    /// <param name="system"></param>
    /// <returns></returns>
    private List<Element> GetMEPSystemElements(Document doc, MEPSystem sys)
    {
        // These categories all belong to duct networks.
        ElementMulticategoryFilter filter = new ElementMulticategoryFilter(new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_DuctAccessory,
                BuiltInCategory.OST_DuctCurves,
                BuiltInCategory.OST_DuctFitting,
                BuiltInCategory.OST_DuctTerminal,
                BuiltInCategory.OST_FlexDuctCurves,
                BuiltInCategory.OST_MechanicalEquipment
            });

        List<Element> elements = new List<Element>();
        foreach (Element elem in new FilteredElementCollector(doc).WhereElementIsNotElementType().WherePasses(filter))
        {

        }

        return elements;
    }

    /// <summary>
    /// Compute all element whose code should be computed from structure
    /// </summary>
    /// <param name="s">selected structure</param>
    /// <returns></returns>
    private List<Element> GetDependentElements(CodeStructure s)
    {
        // Only windows, doors and generic models that depend on the structure are gathered.
        ElementMulticategoryFilter filter = new ElementMulticategoryFilter(new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_Windows,
                BuiltInCategory.OST_Doors,
                BuiltInCategory.OST_GenericModel
            });

        var eids = s.Element.GetDependentElements(filter);
        List<Element> elements = new List<Element>();
        foreach (var eid in eids)
        {
            Element elem = _doc.GetElement(eid);
            if (elem == null) continue;

            // Exclusion is tested on the element as found, before a panel is swapped for its host.
            if (CodeTrackerUtils.IsExcluded(elem)) continue;

            Panel panel = elem as Panel;
            if (panel != null)
            {
                PanelType type = panel.PanelType;
                // Pattern-based curtain panels are always skipped.
                if (type != null && type.FamilyName == "Curtain Panel Pattern Based") continue;

                ElementId hid = panel.FindHostPanel();
                // A panel with a host is replaced by that host; if the host is a wall, only basic
                // walls are kept.
                if (hid != ElementId.InvalidElementId)
                {
                    elem = _doc.GetElement(hid);
                    Wall wall = elem as Wall;
                    if (wall != null)
                    {
                        if (wall.WallType.Kind != WallKind.Basic) continue;
                    }
                }
            }
            else
            {
                // Non-panels must be family instances; other dependents are skipped.
                if (!(elem is FamilyInstance)) continue;
            }

            Parameter param = elem.get_Parameter(BuiltInParameter.DOOR_HEIGHT);

            // A zero height is taken as an element with no opening and is skipped; a missing
            // height parameter keeps the element.
            if (param != null && param.AsDouble() == 0.0) continue;
            elements.Add(elem);
        }
        
        return elements;
    }
}
