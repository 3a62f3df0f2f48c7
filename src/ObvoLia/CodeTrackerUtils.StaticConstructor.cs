/*
 * Builds, once, the shared lookup data of CodeTrackerUtils. This covers text values fetched from
 * StringLookup by integer key, lists of Revit categories held as ElementId or as BuiltInCategory,
 * and a map from MEP system classification to the Revit system class that carries it. It also sets
 * two fallback parameter descriptions, a list of parameter names and lists of element type
 * classes. The static constructor fills the fields top to bottom before any static member is used,
 * and no step reads another field of this class. If any step throws, the runtime reports a
 * TypeInitializationException and the class stays unusable for the rest of the application domain.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        /// With an explicit static constructor, C# does not mark the type beforefieldinit.
        /// Initialization therefore happens exactly at the first access to a static member or the
        /// first call of a static method, and never earlier.
        /// </summary>
        static CodeTrackerUtils()
        {
            // Each text field holds whatever StringLookup.crr returns for its integer key,
            // resolved once here. Every later read sees that same string, so changing a key here
            // changes the text for every user of the field.
            _Auto = StringLookup.crr(25976);
            _None = StringLookup.crr(25969);
            _SubDivision = StringLookup.crr(25974);
            _UseMapping = StringLookup.crr(25860);
            _ElementName = StringLookup.crr(25875);
            _Default = StringLookup.crr(25902);
            _LocationElem = StringLookup.crr(25894);
            _LocationProject = StringLookup.crr(25909);
            _CurtainWalls = StringLookup.crr(27354);
            _Global = StringLookup.crr(27368);
            // AppFolder is stored exactly as the lookup returns it. Nothing is combined with a
            // base directory, trimmed or checked for existence at this point.
            AppFolder = StringLookup.crr(27363);
            // The three prefix values are kept as returned, with no trimming or case change. Any
            // ordinal comparison against them sees exactly the lookup text.
            _NamePrefix = StringLookup.crr(27389);
            _FilterPrefix = StringLookup.crr(27275);
            _ElectricalSystemPrefix = StringLookup.crr(27290);
            // The category values are wrapped in ElementId. Revit's ElementId compares by its
            // integer value, so a Contains test finds a match for any ElementId with the same
            // value, not only these instances.
            excludedCategoryIds = new List<ElementId>()
            {
                new ElementId((BuiltInCategory)(-2008107)),
                new ElementId((BuiltInCategory)(-2003200)),
                new ElementId((BuiltInCategory)(-2002000)),
                new ElementId((BuiltInCategory)(-2000171)),
                new ElementId((BuiltInCategory)(-2001268))
            };
            // The code page is kept as a plain integer identifier, not as an Encoding object, so
            // no encoding is created or validated during type initialization.
            codePage = 1252;
            // Maps each listed MEP system classification to the System.Type of the Revit system
            // class. Electrical covers 8 classifications, mechanical 3 and piping 9. Keys must
            // stay unique: a repeated key in this initializer makes Add throw, which fails the
            // whole static constructor. Reading an unlisted classification through the indexer
            // throws KeyNotFoundException, while TryGetValue returns false instead.
            MEPSystemClassifications = new Dictionary<MEPSystemClassification, Type>()
            {
                {
                    (MEPSystemClassification)6, typeof(ElectricalSystem)
                },
                {
                    (MEPSystemClassification)5, typeof(ElectricalSystem)
                },
                {
                    (MEPSystemClassification)13, typeof(ElectricalSystem)
                },
                {
                    (MEPSystemClassification)10, typeof(ElectricalSystem)
                },
                {
                    (MEPSystemClassification)14, typeof(ElectricalSystem)
                },
                {
                    (MEPSystemClassification)12, typeof(ElectricalSystem)
                },
                {
                    (MEPSystemClassification)9, typeof(ElectricalSystem)
                },
                {
                    (MEPSystemClassification)11, typeof(ElectricalSystem)
                },
                {
                    (MEPSystemClassification)1, typeof(MechanicalSystem)
                },
                {
                    (MEPSystemClassification)2, typeof(MechanicalSystem)
                },
                {
                    (MEPSystemClassification)3, typeof(MechanicalSystem)
                },
                {
                    (MEPSystemClassification)20, typeof(PipingSystem)
                },
                {
                    (MEPSystemClassification)19, typeof(PipingSystem)
                },
                {
                    (MEPSystemClassification)24, typeof(PipingSystem)
                },
                {
                    (MEPSystemClassification)23, typeof(PipingSystem)
                },
                {
                    (MEPSystemClassification)25, typeof(PipingSystem)
                },
                {
                    (MEPSystemClassification)8, typeof(PipingSystem)
                },
                {
                    (MEPSystemClassification)7, typeof(PipingSystem)
                },
                {
                    (MEPSystemClassification)16, typeof(PipingSystem)
                },
                {
                    (MEPSystemClassification)17, typeof(PipingSystem)
                }
            }
    ;
            // The parameter key is the GUID's ToString() form, which is 32 lower-case hex digits
            // grouped 8-4-4-4-12 with hyphens. Any string match against ParameterKey has to use
            // that same format. The description asks for an instance parameter of the text spec.
            FallbackPriSysData = new ParameterData()
            {
                ParameterKey = IfcSharedParameters.SharedParameterGuid04.ToString(),
                Instance = true,
                ParameterType = SpecTypeId.String.Text
            };
            // Same shape as the previous fallback description; the two differ only in which GUID
            // they take from IfcSharedParameters.
            FallbackCompData = new ParameterData()
            {
                ParameterKey = IfcSharedParameters.SharedParameterGuid07.ToString(),
                Instance = true,
                ParameterType = SpecTypeId.String.Text
            }
    ;
            // The entries are enum member names produced by ToString(), for example
            // "RBS_ELEC_CIRCUIT_NUMBER", so lookups must compare against names, not numeric ids.
            // For a cast integer, ToString() yields the member name when the value is defined in
            // the enum and the bare number as text when it is not.
            ReadOnlySystemParameters = new List<string>()
            {
                ((BuiltInParameter)(-1140324)).ToString(),
                BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER.ToString(),
                BuiltInParameter.RBS_ELEC_PANEL_NAME.ToString()
            }
    ;
            // The string is taken from the lookup once and held as is; nothing here splits it into
            // separate characters.
            illegalChars = StringLookup.crr(27286);
            // Holding System.Type values means a membership test with an object's GetType()
            // matches only these exact classes, not classes derived from them.
            CompoundStructuralTypes = new List<Type>()
            {
                typeof(FloorType),
                typeof(WallType)
            }
    ;
            // Kept apart from the structural list, so a caller can branch on which of the two
            // lists a type's class appears in.
            CompoundNonStructuralTypes = new List<Type>()
            {
                typeof(CeilingType),
                typeof(RoofType),
                typeof(BuildingPadType)
            }
    ;
            // Held as ElementId, so it compares directly with a category's Id.
            NoMEPNameCategories = new List<ElementId>()
            {
                new ElementId(BuiltInCategory.OST_LightingFixtures),
                new ElementId(BuiltInCategory.OST_ElectricalEquipment),
                new ElementId(BuiltInCategory.OST_MechanicalEquipment)
            }
    ;
            // Held as BuiltInCategory, not ElementId, so a caller holding an ElementId must
            // compare through its integer value cast to the enum. The two list shapes in this file
            // are not interchangeable.
            CabletrayConduitCategories = new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_Conduit,
                BuiltInCategory.OST_ConduitFitting,
                BuiltInCategory.OST_CableTray,
                BuiltInCategory.OST_CableTrayFitting
            }
    ;
            // A List keeps repeated entries. A Contains test is unaffected by a repeat, but a loop
            // over the list visits a repeated value once per occurrence.
            DependentCategories = new List<BuiltInCategory>()
            {
                (BuiltInCategory)(-2000920),
                (BuiltInCategory)(-2000126),
                (BuiltInCategory)(-2000919),
                (BuiltInCategory)(-2000126),
                (BuiltInCategory)(-2000123),
                (BuiltInCategory)(-2000170),
                (BuiltInCategory)(-2000023),
                (BuiltInCategory)(-2000014),
                (BuiltInCategory)(-2000011)
            }
    ;
            // Enum form, like the other BuiltInCategory lists, for comparison against category
            // enum values.
            SystemDependentCategories = new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_Doors,
                BuiltInCategory.OST_Windows,
                BuiltInCategory.OST_Walls
            }
    ;
            // Three system categories in BuiltInCategory form; a Contains test over them compares
            // enum values.
            SystemCategories = new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_ElectricalCircuit,
                BuiltInCategory.OST_DuctSystem,
                BuiltInCategory.OST_PipingSystem
            }
    ;
            // Contains on this List is a linear scan, so each test may walk every entry before
            // returning false. Named members and cast integers both produce BuiltInCategory
            // values, so either spelling compares equal when the numbers match.
            ValidCategories = new List<BuiltInCategory>()
            {
                (BuiltInCategory)(-2006202),
                (BuiltInCategory)(-2006203),
                (BuiltInCategory)(-2006204),
                (BuiltInCategory)(-2006205),
                (BuiltInCategory)(-2009003),
                (BuiltInCategory)(-2001055),
                (BuiltInCategory)(-2006130),
                (BuiltInCategory)(-2006134),
                (BuiltInCategory)(-2006138),
                (BuiltInCategory)(-2006133),
                (BuiltInCategory)(-2006135),
                (BuiltInCategory)(-2006136),
                (BuiltInCategory)(-2006241),
                (BuiltInCategory)(-2006245),
                (BuiltInCategory)(-2006246),
                (BuiltInCategory)(-2006248),
                (BuiltInCategory)(-2006137),
                (BuiltInCategory)(-2006131),
                (BuiltInCategory)(-2006132),
                (BuiltInCategory)(-2001263),
                (BuiltInCategory)(-2008130),
                (BuiltInCategory)(-2008126),
                (BuiltInCategory)(-2001000),
                (BuiltInCategory)(-2000038),
                (BuiltInCategory)(-2000100),
                (BuiltInCategory)(-2008081),
                (BuiltInCategory)(-2008132),
                (BuiltInCategory)(-2008128),
                (BuiltInCategory)(-2000181),
                (BuiltInCategory)(-2009060),
                (BuiltInCategory)(-2000340),
                (BuiltInCategory)(-2000171),
                (BuiltInCategory)(-2000170),
                (BuiltInCategory)(-2008083),
                (BuiltInCategory)(-2000023),
                (BuiltInCategory)(-2008016),
                (BuiltInCategory)(-2008000),
                (BuiltInCategory)(-2008010),
                (BuiltInCategory)(-2008124),
                (BuiltInCategory)(-2008015),
                (BuiltInCategory)(-2008123),
                (BuiltInCategory)(-2008013),
                (BuiltInCategory)(-2001392),
                (BuiltInCategory)(-2008037),
                (BuiltInCategory)(-2001040),
                (BuiltInCategory)(-2001060),
                (BuiltInCategory)(-2001026),
                (BuiltInCategory)(-2001370),
                (BuiltInCategory)(-2006271),
                (BuiltInCategory)(-2009017),
                (BuiltInCategory)(-2009016),
                (BuiltInCategory)(-2009027),
                (BuiltInCategory)(-2008212),
                (BuiltInCategory)(-2008193),
                (BuiltInCategory)(-2008198),
                (BuiltInCategory)(-2008220),
                (BuiltInCategory)(-2008203),
                (BuiltInCategory)(-2008208),
                (BuiltInCategory)(-2008221),
                (BuiltInCategory)(-2001390),
                (BuiltInCategory)(-2008085),
                (BuiltInCategory)(-2001049),
                (BuiltInCategory)(-2008020),
                (BuiltInCategory)(-2008050),
                (BuiltInCategory)(-2000032),
                (BuiltInCategory)(-2001043),
                (BuiltInCategory)(-2000080),
                (BuiltInCategory)(-2001100),
                (BuiltInCategory)(-2000151),
                (BuiltInCategory)(-2001391),
                (BuiltInCategory)(-2001036),
                (BuiltInCategory)(-2008087),
                (BuiltInCategory)(-2001120),
                (BuiltInCategory)(-2001008),
                (BuiltInCategory)(-2001021),
                (BuiltInCategory)(-2001023),
                (BuiltInCategory)(-2001009),
                (BuiltInCategory)(-2003413),
                (BuiltInCategory)(-2003403),
                (BuiltInCategory)(-2003415),
                (BuiltInCategory)(-2003412),
                (BuiltInCategory)(-2003416),
                (BuiltInCategory)(-2003411),
                (BuiltInCategory)(-2001140),
                (BuiltInCategory)(-2000985),
                (BuiltInCategory)(-2001046),
                (BuiltInCategory)(-2008077),
                (BuiltInCategory)(-2001180),
                (BuiltInCategory)(-2000269),
                (BuiltInCategory)(-2009009),
                (BuiltInCategory)(-2006219),
                (BuiltInCategory)(-2006221),
                (BuiltInCategory)(-2006225),
                (BuiltInCategory)(-2006229),
                (BuiltInCategory)(-2008055),
                (BuiltInCategory)(-2008044),
                (BuiltInCategory)(-2008049),
                (BuiltInCategory)(-2008043),
                (BuiltInCategory)(-2008122),
                (BuiltInCategory)(-2008160),
                (BuiltInCategory)(-2008161),
                (BuiltInCategory)(-2001360),
                (BuiltInCategory)(-2001160),
                (BuiltInCategory)(-2000947),
                (BuiltInCategory)(-2000948),
                (BuiltInCategory)(-2000949),
                (BuiltInCategory)(-2000946),
                (BuiltInCategory)(-2000180),
                (BuiltInCategory)(-2009000),
                (BuiltInCategory)(-2001220),
                (BuiltInCategory)(-2001393),
                (BuiltInCategory)(-2000035),
                (BuiltInCategory)(-2008079),
                (BuiltInCategory)(-2001058),
                (BuiltInCategory)(-2001260),
                (BuiltInCategory)(-2001350),
                (BuiltInCategory)(-2008099),
                (BuiltInCategory)(-2000120),
                (BuiltInCategory)(-2000920),
                (BuiltInCategory)(-2000126),
                (BuiltInCategory)(-2000919),
                (BuiltInCategory)(-2009039),
                (BuiltInCategory)(-2009041),
                (BuiltInCategory)(-2009045),
                (BuiltInCategory)(-2009047),
                (BuiltInCategory)(-2009042),
                (BuiltInCategory)(-2009038),
                (BuiltInCategory)(-2009044),
                (BuiltInCategory)(-2009046),
                (BuiltInCategory)(-2009030),
                (BuiltInCategory)(-2001330),
                (BuiltInCategory)(-2001300),
                (BuiltInCategory)(-2001320),
                (BuiltInCategory)(-2001327),
                (BuiltInCategory)(-2001354),
                (BuiltInCategory)(-2006274),
                (BuiltInCategory)(-2001336),
                (BuiltInCategory)(-2008101),
                (BuiltInCategory)(-2008075),
                (BuiltInCategory)(-2001039),
                (BuiltInCategory)(-2001340),
                (BuiltInCategory)(-2001052),
                (BuiltInCategory)(-2006263),
                (BuiltInCategory)(-2006265),
                (BuiltInCategory)(-2006261),
                (BuiltInCategory)(-2000011),
                (BuiltInCategory)(-2000014),
                (BuiltInCategory)(-2008039),
                (BuiltInCategory)(-2001010)
            }
    ;
            // These lists are independent, and one category can sit in several of them. For
            // example, the value -2008122 appears in ValidCategories, ExcludedCategories and
            // ExcludedInDropDowns, so the outcome for such a category depends on which list a
            // caller checks first.
            ExcludedCategories = new List<ElementId>()
            {
                new ElementId((BuiltInCategory)(-2000908)),
                new ElementId((BuiltInCategory)(-2003200)),
                new ElementId((BuiltInCategory)(-2001352)),
                new ElementId((BuiltInCategory)(-2000996)),
                new ElementId((BuiltInCategory)(-2000700)),
                new ElementId((BuiltInCategory)(-2003101)),
                new ElementId((BuiltInCategory)(-2008107)),
                new ElementId((BuiltInCategory)(-2003100)),
                new ElementId((BuiltInCategory)(-2000170)),
                new ElementId((BuiltInCategory)(-2000930)),
                new ElementId((BuiltInCategory)(-2002000)),
                new ElementId((BuiltInCategory)(-2008063)),
                new ElementId((BuiltInCategory)(-2008070)),
                new ElementId((BuiltInCategory)(-2008123)),
                new ElementId((BuiltInCategory)(-2008122)),
                new ElementId((BuiltInCategory)(-2000911)),
                new ElementId((BuiltInCategory)(-2003417)),
                new ElementId((BuiltInCategory)(-2003414)),
                new ElementId((BuiltInCategory)(-2000160)),
                new ElementId((BuiltInCategory)(-2003600)),
                new ElementId((BuiltInCategory)(-2008185)),
                new ElementId((BuiltInCategory)(-2003418)),
                new ElementId((BuiltInCategory)(-2003400)),
                new ElementId((BuiltInCategory)(-2000833)),
                new ElementId((BuiltInCategory)(-2009037)),
                new ElementId((BuiltInCategory)(-2001268)),
                new ElementId((BuiltInCategory)(-2001265)),
                new ElementId((BuiltInCategory)(-2009013)),
                new ElementId((BuiltInCategory)(-2001339)),
                new ElementId((BuiltInCategory)(-2000240))
            }
    ;
            // Shares many entries with ExcludedCategories but is a separate list. Editing one does
            // not change the other, and a Contains test here is unaffected by values listed more
            // than once.
            UnSupportedZoneCategories = new List<ElementId>()
            {
                new ElementId((BuiltInCategory)(-2001352)),
                new ElementId((BuiltInCategory)(-2000996)),
                new ElementId((BuiltInCategory)(-2000700)),
                new ElementId((BuiltInCategory)(-2003101)),
                new ElementId((BuiltInCategory)(-2008107)),
                new ElementId((BuiltInCategory)(-2003100)),
                new ElementId((BuiltInCategory)(-2000930)),
                new ElementId((BuiltInCategory)(-2002000)),
                new ElementId((BuiltInCategory)(-2008063)),
                new ElementId((BuiltInCategory)(-2008070)),
                new ElementId((BuiltInCategory)(-2008123)),
                new ElementId((BuiltInCategory)(-2008122)),
                new ElementId((BuiltInCategory)(-2003417)),
                new ElementId((BuiltInCategory)(-2003414)),
                new ElementId((BuiltInCategory)(-2000160)),
                new ElementId((BuiltInCategory)(-2003600)),
                new ElementId((BuiltInCategory)(-2008185)),
                new ElementId((BuiltInCategory)(-2003418)),
                new ElementId((BuiltInCategory)(-2000833)),
                new ElementId((BuiltInCategory)(-2000938)),
                new ElementId((BuiltInCategory)(-2009037)),
                new ElementId((BuiltInCategory)(-2001268)),
                new ElementId((BuiltInCategory)(-2001265)),
                new ElementId((BuiltInCategory)(-2009013)),
                new ElementId((BuiltInCategory)(-2001339)),
                new ElementId((BuiltInCategory)(-2000240)),
                new ElementId((BuiltInCategory)(-2001276)),
                new ElementId((BuiltInCategory)(-2001271)),
                new ElementId((BuiltInCategory)(-2001276)),
                new ElementId((BuiltInCategory)(-2000045)),
                new ElementId((BuiltInCategory)(-2000321)),
                new ElementId((BuiltInCategory)(-2000173)),
                new ElementId((BuiltInCategory)(-2000320)),
                new ElementId((BuiltInCategory)(-2000079)),
                new ElementId((BuiltInCategory)(-2000977)),
                new ElementId((BuiltInCategory)(-2000051)),
                new ElementId((BuiltInCategory)(-2000045)),
                new ElementId((BuiltInCategory)(-2000066)),
                new ElementId((BuiltInCategory)(-2000171))
            }
    ;
            // The last list filled; once this assignment completes, type initialization is done
            // and every field above is visible to callers.
            ExcludedInDropDowns = new List<ElementId>()
            {
                new ElementId((BuiltInCategory)(-2008037)),
                new ElementId((BuiltInCategory)(-2008015)),
                new ElementId((BuiltInCategory)(-2008043)),
                new ElementId((BuiltInCategory)(-2008101)),
                new ElementId((BuiltInCategory)(-2008063)),
                new ElementId((BuiltInCategory)(-2008070)),
                new ElementId((BuiltInCategory)(-2008123)),
                new ElementId((BuiltInCategory)(-2008122))
            }
    ;
        }
    }
}
