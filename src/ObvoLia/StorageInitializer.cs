/*
 * Seeds default code tracking settings in a Revit document. The constructor collects the category
 * id of each placed element in a fixed set of categories. In its own transaction it then fetches
 * the global settings with the true flag and adds a default type-number grouping only when the
 * earlier false-flag lookup returned null, then saves them. InitDefaultStorage opens a second
 * transaction, loads every stored configuration by name, and runs one initializer per element
 * family. Each initializer returns false when the model holds none of its categories; otherwise it
 * saves a default configuration only under a key that is not yet stored, so existing entries are
 * left as they are.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ObvoLia
{
    public class StorageInitializer
    {
        /// <summary>
        /// Document used by every method; set once in the constructor through _Doc and read
        /// directly everywhere else.
        /// </summary>
        private Document _doc;

        /// <summary>
        /// Holds one category id per matching element instance, so an id repeats for each element.
        /// It is assigned a deferred LINQ query, so each Contains call in the initializers re-runs
        /// the collector against the document's current contents.
        /// </summary>
        private IEnumerable<ElementId> Categories { get; set; } = new List<ElementId>();

        /// <summary>
        /// Does write work at construction: it reads the document and commits a transaction, so the
        /// document must be open for modification when a StorageInitializer is created.
        /// </summary>
        public StorageInitializer(Document doc)
        {
            _Doc = doc;

            // Only instances of these categories end up in Categories, so an initializer's
            // Contains check can pass only for a category listed here.
            var categories = new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_ElectricalCircuit,
                BuiltInCategory.OST_Walls,
                BuiltInCategory.OST_ElectricalEquipment,
                BuiltInCategory.OST_Doors,
                BuiltInCategory.OST_Windows,
                BuiltInCategory.OST_PipingSystem,
                BuiltInCategory.OST_DuctSystem,
                BuiltInCategory.OST_CableTray,
                BuiltInCategory.OST_Conduit,
                BuiltInCategory.OST_Stairs,
                BuiltInCategory.OST_Ramps,
                BuiltInCategory.OST_CurtaSystem,
            };

            // Matches an element if it belongs to any one of the listed categories.
            var categoryFilter = new ElementMulticategoryFilter(categories);

            // WhereElementIsNotElementType drops family and system types, so only placed instances
            // contribute ids.
            Categories = new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .WherePasses(categoryFilter)
                .Select(x => x.Category.Id);

            // Read before the transaction opens, so it reflects whether global settings were
            // already stored before the true-flag call below.
            bool configured = CodeTrackerStorageEx.GetSettings(_doc, CodeTrackerUtils._Global, false) != null;

            using (Transaction trans = new Transaction(_doc, "Initialize Default code tracking values"))
            {
                // Start is needed before SaveSettings can change the document.
                trans.Start();

                CodeTrackerStorageEx settingsData = CodeTrackerStorageEx.GetSettings(_doc, CodeTrackerUtils._Global, true);

                // The default grouping is written only on first setup, so a grouping already
                // chosen for the global settings is kept.
                if (!configured)
                {
                    // Groups type number 1 by the element type parameter. Name holds the localized
                    // label for display, ParameterKey holds the BuiltInParameter integer as a
                    // string, and Instance false marks it as a type parameter.
                    settingsData.IdGroupByRefCompTypeNo1X = new List<ParameterData>
                    {
                        new ParameterData
                        {
                            Name = LabelUtils.GetLabelFor(BuiltInParameter.ELEM_TYPE_PARAM),
                            ParameterKey = ((int)BuiltInParameter.ELEM_TYPE_PARAM).ToString(),
                            Instance = false,
                        }
                    };
                }

                // Runs whether or not the settings were configured, so existing global settings
                // are saved back as GetSettings returned them.
                CodeTrackerStorageEx.SaveSettings(_doc, CodeTrackerUtils._Global, settingsData);

                // If anything throws before this line, disposing the uncommitted transaction at
                // the end of the using block rolls back its changes.
                trans.Commit();
            }
        }

        /// <summary>
        /// Used only by the constructor to assign _doc; all other code reads the field directly.
        /// </summary>
        private Document _Doc
        {
            get { return _doc; }
            set { _doc = value; }
        }

        /// <summary>
        /// Writes every missing default configuration inside one transaction, so all of them are
        /// committed together or none are. It relies on Categories, which the constructor has
        /// already set up.
        /// </summary>
        public void InitDefaultStorage()
        {
            IDictionary<string, CodeTrackerStorageEx> codeConfigs = new Dictionary<string, CodeTrackerStorageEx>();

            using (Transaction trans = new Transaction(_doc, "Initialize Default code tracking values"))
            {
                TransactionStatus status = trans.Start();

                // The out value replaces the empty dictionary created above. SaveSettings calls
                // made later in this transaction do not add to it, so each initializer sees only
                // what was stored before the transaction began.
                CodeTrackerStorageEx.GetAllSettings(_doc, out codeConfigs);

                InitCableTrayConduitConfig(codeConfigs);

                InitCurtainwallConfig(codeConfigs);
                InitCurtainConfig(codeConfigs);
                InitStairsConfig(codeConfigs);
                InitRampConfig(codeConfigs);

                InitElectricalCircuitConfig(codeConfigs);

                trans.Commit();
            }
        }

        /// <summary>
        /// Curtain walls are gated on the general Walls category, so any wall instance enables this
        /// entry. The method returns true whenever walls exist, whether or not it wrote anything.
        /// </summary>
        private bool InitCurtainwallConfig(IDictionary<string, CodeTrackerStorageEx> codeConfigs)
        {
            var cat = new ElementId(BuiltInCategory.OST_Walls);
            if (!Categories.Contains(cat))
            {
                return false;
            }

            // An existing curtain wall configuration is never overwritten.
            if (!codeConfigs.ContainsKey(CodeTrackerUtils._CurtainWalls))
            {
                // IsCurtainCategory marks this entry apart from a plain Walls selection, since
                // both use the same SelectionId.
                var curtainCategory = new CategoryItem
                {
                    SelectionId = (int)BuiltInCategory.OST_Walls,
                    IsCurtainCategory = true,
                    Name = CodeTrackerUtils._CurtainWalls,
                };

                // Every numbering slot is _Auto except the primary system component, which is
                // _None. All itemize flags are true except type number 1, and every group-by list
                // starts empty.
                var data = new CodeTrackerStorageEx
                {
                    IncludeDependents = true,
                    IdRefPriSysNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefPriSysNo1X = new List<ParameterData>(),
                    ItemizeRefPriSysNo1 = true,

                    IdRefPriSysNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefPriSysNo2X = new List<ParameterData>(),
                    ItemizeRefPriSysNo2 = true,

                    IdRefPriSysComp = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },

                    IdRefCompOccNo = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompOccNoX = new List<ParameterData>(),
                    ItemizeRefCompOccNo = true,

                    IdRefCompTypeNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompTypeNo1X = new List<ParameterData>(),
                    ItemizeRefCompTypeNo1 = false,

                    IdRefCompTypeNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompTypeNo2X = new List<ParameterData>(),
                    ItemizeRefCompTypeNo2 = true,

                    CategoryItem = curtainCategory
                };

                // Stored under _CurtainWalls, which is the same key that the ContainsKey check
                // above tests.
                CodeTrackerStorageEx.SaveSettings(_doc, CodeTrackerUtils._CurtainWalls, data);
            }

            return true;
        }

        /// <summary>
        /// Same template as the curtain wall configuration but for curtain systems, and keyed by a
        /// label rather than a fixed constant.
        /// </summary>
        private bool InitCurtainConfig(IDictionary<string, CodeTrackerStorageEx> codeConfigs)
        {
            var cat = new ElementId(BuiltInCategory.OST_CurtaSystem);
            if (!Categories.Contains(cat))
            {
                return false;
            }

            // LabelUtils returns text in the running Revit language, so this key, and whether an
            // existing entry is found, depends on that language.
            var key = LabelUtils.GetLabelFor(BuiltInCategory.OST_CurtaSystem);

            if (!codeConfigs.ContainsKey(key))
            {
                var curtainCategory = new CategoryItem
                {
                    SelectionId = (int)BuiltInCategory.OST_CurtaSystem,
                    IsCurtainCategory = true,
                    Name = key,
                };
                
                var data = new CodeTrackerStorageEx
                {
                    IncludeDependents = true,

                    IdRefPriSysNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefPriSysNo1X = new List<ParameterData>(),
                    ItemizeRefPriSysNo1 = true,

                    IdRefPriSysNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefPriSysNo2X = new List<ParameterData>(),
                    ItemizeRefPriSysNo2 = true,

                    IdRefPriSysComp = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },

                    IdRefCompOccNo = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompOccNoX = new List<ParameterData>(),
                    ItemizeRefCompOccNo = true,

                    IdRefCompTypeNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompTypeNo1X = new List<ParameterData>(),
                    ItemizeRefCompTypeNo1 = false,

                    IdRefCompTypeNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompTypeNo2X = new List<ParameterData>(),
                    ItemizeRefCompTypeNo2 = true,

                    CategoryItem = curtainCategory
                };

                CodeTrackerStorageEx.SaveSettings(_doc, key, data);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the model has no stair instances; otherwise it ensures a "Stairs"
        /// configuration exists.
        /// </summary>
        private bool InitStairsConfig(IDictionary<string, CodeTrackerStorageEx> codeConfigs)
        {
            var cat = new ElementId(BuiltInCategory.OST_Stairs);
            if (!Categories.Contains(cat))
            {
                return false;
            }

            // typeof(Stairs).Name yields "Stairs", a key that does not change with the UI
            // language, unlike the ramp key.
            var key = typeof(Stairs).Name;

            if (!codeConfigs.ContainsKey(key))
            {
                // cat.IntegerValue equals (int)BuiltInCategory.OST_Stairs. No curtain or circuit
                // flag is set, so this is a plain category entry.
                var stairsCategory = new CategoryItem
                {
                    SelectionId = cat.IntegerValue,
                    Name = key,
                };
                // A type-level IFC type GUID parameter, used below so that type number 1 groups
                // stair types by that GUID.
                var groupParameter = new ParameterData
                {
                    Name = LabelUtils.GetLabelFor(BuiltInParameter.IFC_TYPE_GUID),
                    ParameterKey = ((int)BuiltInParameter.IFC_TYPE_GUID).ToString(),
                    Instance = false,
                };

                // Differs from the curtain template: secondary system number 2 and type number 2
                // are _None, and type number 1 is grouped by groupParameter.
                var data = new CodeTrackerStorageEx
                {
                    IncludeDependents = true,

                    IdRefPriSysNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefPriSysNo1X = new List<ParameterData>(),
                    ItemizeRefPriSysNo1 = true,

                    IdRefPriSysNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },
                    IdGroupByRefPriSysNo2X = new List<ParameterData>(),
                    ItemizeRefPriSysNo2 = true,

                    IdRefPriSysComp = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },

                    IdRefCompOccNo = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompOccNoX = new List<ParameterData>(),
                    ItemizeRefCompOccNo = true,

                    IdRefCompTypeNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompTypeNo1X = new List<ParameterData> { groupParameter },
                    ItemizeRefCompTypeNo1 = false,

                    IdRefCompTypeNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },
                    IdGroupByRefCompTypeNo2X = new List<ParameterData>(),
                    ItemizeRefCompTypeNo2 = true,

                    CategoryItem = stairsCategory
                };

                CodeTrackerStorageEx.SaveSettings(_doc, key, data);
            }

            return true;
        }

        /// <summary>
        /// Mirrors the stairs configuration, but the key comes from the localized Ramps label.
        /// </summary>
        private bool InitRampConfig(IDictionary<string, CodeTrackerStorageEx> codeConfigs)
        {
            var cat = new ElementId(BuiltInCategory.OST_Ramps);
            if (!Categories.Contains(cat))
            {
                return false;
            }

            // As with curtain systems, this key changes with the Revit UI language.
            var key = LabelUtils.GetLabelFor(BuiltInCategory.OST_Ramps);

            if (!codeConfigs.ContainsKey(key))
            {
                var rampCategory = new CategoryItem
                {
                    SelectionId = cat.IntegerValue,
                    Name = key,
                };
                var groupParameter = new ParameterData
                {
                    Name = LabelUtils.GetLabelFor(BuiltInParameter.IFC_TYPE_GUID),
                    ParameterKey = ((int)BuiltInParameter.IFC_TYPE_GUID).ToString(),
                    Instance = false,
                };

                // IncludeDependents is not set here, unlike stairs and curtain entries, so it
                // keeps CodeTrackerStorageEx's default.
                var data = new CodeTrackerStorageEx
                {
                    IdRefPriSysNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefPriSysNo1X = new List<ParameterData>(),
                    ItemizeRefPriSysNo1 = true,

                    IdRefPriSysNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },
                    IdGroupByRefPriSysNo2X = new List<ParameterData>(),
                    ItemizeRefPriSysNo2 = true,

                    IdRefPriSysComp = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },

                    IdRefCompOccNo = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompOccNoX = new List<ParameterData>(),
                    ItemizeRefCompOccNo = true,

                    IdRefCompTypeNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    IdGroupByRefCompTypeNo1X = new List<ParameterData> { groupParameter },
                    ItemizeRefCompTypeNo1 = false,

                    IdRefCompTypeNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },
                    IdGroupByRefCompTypeNo2X = new List<ParameterData>(),
                    ItemizeRefCompTypeNo2 = true,

                    CategoryItem = rampCategory
                };

                CodeTrackerStorageEx.SaveSettings(_doc, key, data);
            }

            return true;
        }

        /// <summary>
        /// Creates one configuration per electrical system type instead of one per category, so
        /// each circuit system type gets its own entry.
        /// </summary>
        private bool InitElectricalCircuitConfig(IDictionary<string, CodeTrackerStorageEx> codeConfigs)
        {
            var cat = new ElementId(BuiltInCategory.OST_ElectricalCircuit);
            if (!Categories.Contains(cat))
            {
                return false;
            }

            // Enum.GetValues returns every declared value, so a type added to ElectricalSystemType
            // would get an entry without any change here.
            IEnumerable<ElectricalSystemType> systemTypes = Enum.GetValues(typeof(ElectricalSystemType)).Cast<ElectricalSystemType>();
            var prefix = typeof(ElectricalSystem).Name;

            foreach (ElectricalSystemType systemType in systemTypes)
            {
                // These three values are skipped and get no configuration.
                if (systemType == (ElectricalSystemType)31
                    || systemType == (ElectricalSystemType)30
                    || systemType == ElectricalSystemType.UndefinedSystemType)
                {
                    continue;
                }

                // The key is the class name "ElectricalSystem", then the string StringLookup.crr
                // returns, then the enum name. For PowerCircuit that gives "ElectricalSystem" +
                // separator + "PowerCircuit".
                var key = prefix + StringLookup.crr(24897) + systemType.ToString();

                // Checked per system type, so missing types are filled in while types that already
                // have a configuration stay unchanged.
                if (!codeConfigs.ContainsKey(key))
                {
                    // IsCustomCircuitCategory sets these entries apart from one another and from
                    // other uses of the circuit category, since all share the same SelectionId.
                    var circuitCategory = new CategoryItem
                    {
                        SelectionId = (int)BuiltInCategory.OST_ElectricalCircuit,
                        IsCustomCircuitCategory = true,
                        Name = key,
                    };

                    // The class slot reads the parameter whose raw id is -1140104. Number 1 uses
                    // _SubDivision and number 2 reads the circuit number. No component numbering,
                    // group-by lists or itemize flags are set, so those keep their defaults.
                    var data = new CodeTrackerStorageEx
                    {
                        IdRefPriSysClass = new ParameterData
                        {
                            Name = LabelUtils.GetLabelFor((BuiltInParameter)(-1140104)),
                            ParameterKey = (-1140104).ToString(),
                            Instance = true,
                        },

                        IdRefPriSysNo1 = new ParameterData
                        {
                            Name = CodeTrackerUtils._SubDivision,
                            Instance = true,
                        },

                        IdRefPriSysNo2 = new ParameterData
                        {
                            Name = LabelUtils.GetLabelFor(BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER),
                            ParameterKey = ((int)BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER).ToString(),
                            Instance = true,
                        },

                        IdRefPriSysComp = new ParameterData
                        {
                            Name = CodeTrackerUtils._None,
                            Instance = true,
                        },

                        CategoryItem = circuitCategory
                    };

                    CodeTrackerStorageEx.SaveSettings(_doc, key, data);
                }
            }

            return true;
        }

        /// <summary>
        /// One shared configuration covers both cable trays and conduits.
        /// </summary>
        private bool InitCableTrayConduitConfig(IDictionary<string, CodeTrackerStorageEx> codeConfigs)
        {
            var cableTray = new ElementId(BuiltInCategory.OST_CableTray);
            var conduit = new ElementId(BuiltInCategory.OST_Conduit);
            // Returns false only when neither category has instances; either one alone is enough
            // to continue.
            if (!Categories.Contains(cableTray) && !Categories.Contains(conduit))
            {
                return false;
            }

            // Keyed by the class name "CableTrayConduitBase", which does not change with the UI
            // language.
            var key = typeof(CableTrayConduitBase).Name;

            if (!codeConfigs.ContainsKey(key))
            {
                // SelectionId is -1 rather than a category id because the entry spans two
                // categories. IsCableTrayConduitCategory marks that combined selection.
                var cableTrayConduitCategory = new CategoryItem
                {
                    SelectionId = -1,
                    IsCableTrayConduitCategory = true,
                    Name = key,
                };

                // Both class slots read raw parameter ids. The system class is an instance
                // parameter and the component class is a type parameter (Instance false). Only
                // number 2 in each group is set to itemize.
                var data = new CodeTrackerStorageEx
                {
                    IdRefPriSysClass = new ParameterData
                    {
                        Name = LabelUtils.GetLabelFor((BuiltInParameter)(-1140128)),
                        ParameterKey = (-1140128).ToString(),
                        Instance = true,
                    },

                    IdRefPriSysNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },

                    IdRefPriSysNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    ItemizeRefPriSysNo2 = true,

                    IdRefPriSysComp = new ParameterData
                    {
                        Name = CodeTrackerUtils._None,
                        Instance = true,
                    },

                    IdRefCompClass = new ParameterData
                    {
                        Name = LabelUtils.GetLabelFor((BuiltInParameter)(-1140422)),
                        ParameterKey = (-1140422).ToString(),
                        Instance = false,
                    },

                    IdRefCompTypeNo1 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },

                    IdRefCompTypeNo2 = new ParameterData
                    {
                        Name = CodeTrackerUtils._Auto,
                        Instance = true,
                    },
                    ItemizeRefCompTypeNo2 = true,

                    CategoryItem = cableTrayConduitCategory
                };

                // Saved under the same key that the ContainsKey check above tests, so a second run
                // of InitDefaultStorage leaves this entry alone.
                CodeTrackerStorageEx.SaveSettings(_doc, key, data);
            }

            return true;
        }
    }
}
