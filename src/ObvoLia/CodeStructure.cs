using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// One tracked element (or system) with its type, settings and classification codes. The eight
    /// basic reference codes come from BasicClassificationOLD.
    /// </summary>
    public class CodeStructure : BasicClassificationOLD
    {
        private CodeStructure system;
        private List<CodeStructure> members;

        /// <summary>
        /// Family and type name and excluded flag are read once here; the type may be null.
        /// </summary>
        public CodeStructure(CodeTrackerStorageEx settings, Element element, ElementType elementType = null)
        {
            Settings = settings;
            Element = element;
            ElementType = elementType;
            IdType = elementType?.Id ?? ElementId.InvalidElementId;
            FamilyAndType = CodeTrackerUtils.GetFamilyAndType(this);
            IsExcluded = CodeTrackerUtils.IsExcluded(this, out _);
        }

        public CodeTrackerStorageEx Settings { get; set; }
        public Element Element { get; set; }
        public ElementType ElementType { get; set; }
        public ElementId IdType { get; set; }
        public string FamilyAndType { get; set; }
        public Material SignificantMaterial { get; set; }
        public List<MEPSystem> MEPSystems { get; set; } = new List<MEPSystem>();
        public ParameterStatus ParameterStatus { get; set; } = new ParameterStatus();

        /// <summary>
        /// The system this item belongs to; the item itself until set.
        /// </summary>
        public CodeStructure System { get => system ?? this; set => system = value; }
        /// <summary>
        /// The members of this item when it is a system; empty until set.
        /// </summary>
        public List<CodeStructure> Members { get => members ?? (members = new List<CodeStructure>()); set => members = value; }
        public bool IsSystem { get; set; }
        public bool IsMember { get; set; }
        public bool IsExcluded { get; set; }
        public bool Invalid { get; set; }
        public bool HasConnectors { get; set; }

        public bool SystemIsOverriden { get; set; }
        public bool ComponentTypeIsOverriden { get; set; }
        public bool ComponentInstIsOverriden { get; set; }

        public string RefPriSysComp { get; set; }
        public string RefPriSysLocPA { get; set; }
        public string RefPriSysClassPA { get; set; }
        public string RefPriSysCompPA { get; set; }
        public string RefCompClass2b { get; set; }
        public string RefComplex { get; set; }
        public string PostRefString { get; set; }
        public string UINumber { get; set; }

        /// <summary>
        /// The id (IFC GUID) a data file gives the element under.
        /// </summary>
        public string SortId { get; set; }

        /// <summary>
        /// The combined reference strings, made from the codes and numbers as they are now.
        /// </summary>
        public string RefString => CodeTrackerUtils.CreateRefString(this);
        public string RefPriSysOcc => CodeTrackerUtils.CreateRefPriSysOcc(this);
        public string RefCompOcc => CodeTrackerUtils.CreateRefCompOcc(this);
        public string RefCompType => CodeTrackerUtils.RefCompType(this);

        /// <summary>
        /// The classes as the grid shows them: a member shows its system's class.
        /// </summary>
        public string RefPriSysVisible => System.RefPriSysClass;
        public string RefCompClassVisible => RefCompClass;

        /// <summary>
        /// Grouping keys of the numbering (dictionary keys, so never null).
        /// </summary>
        public string GroupRefPriSysNo1 { get; set; } = string.Empty;
        public string GroupRefPriSysNo2 { get; set; } = string.Empty;
        public string GroupRefCompOccNo { get; set; } = string.Empty;
        public string GroupRefCompTypeNo1 { get; set; } = string.Empty;
        public string GroupRefCompTypeNo2 { get; set; } = string.Empty;

        /// <summary>
        /// The names the grouping is set under; the same values as the Group... keys.
        /// </summary>
        public string GroupByRefPriSysNo1 { get => GroupRefPriSysNo1; set => GroupRefPriSysNo1 = value; }
        public string GroupByRefPriSysNo2 { get => GroupRefPriSysNo2; set => GroupRefPriSysNo2 = value; }
        public string GroupByRefCompOccNo { get => GroupRefCompOccNo; set => GroupRefCompOccNo = value; }
        public string GroupByRefCompTypeNo1 { get => GroupRefCompTypeNo1; set => GroupRefCompTypeNo1 = value; }
        public string GroupByRefCompTypeNo2 { get => GroupRefCompTypeNo2; set => GroupRefCompTypeNo2 = value; }
    }
}
