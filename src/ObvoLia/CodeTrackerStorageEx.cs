/*
 * Keeps one set of numbering and coding options per string key inside a Revit document, as XML
 * text stored in a string map field of extensible storage. The static constructor fills in the
 * schema GUID, schema name and map field name once. The static read, enumerate, save and remove
 * methods then pass these same identifiers to StorageUtil, so every entry lands in the same schema
 * and map field. Each instance is a flat bag of public read/write properties with default values,
 * and XmlSerializer turns it into and out of the stored strings.
 */
using Autodesk.Revit.DB;
using CommonUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ObvoLia
{
    /// <summary>
    /// Needs a public parameterless constructor, here the implicit one, because XmlSerializer
    /// creates instances through it when deserializing stored entries.
    /// </summary>
    public class CodeTrackerStorageEx
    {
        /// <summary>
        /// These identifiers are mutable statics shared by every call, so reassigning one after
        /// startup sends all later reads, writes and deletes to a different schema or field.
        /// </summary>
        public static Guid SchemaGuid;
        public static String SchemaName;
        public static String DataStorageName;
        /// <summary>
        /// Readonly, so the static constructor is the only place that assigns it.
        /// </summary>
        public static readonly String RevitBuildVersion;

        /// <summary>
        /// Each backing field is hidden from the debugger so that only the matching public property
        /// shows, and XmlSerializer works on those public properties too.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean includeDependents = false;
        /// <summary>
        /// Defaults to the Uniformat code built-in parameter; the key holds that enum's integer
        /// value as a string, and Instance false marks it as a type-level parameter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ParameterData idRefPriSysClass = new ParameterData
        {
            Name = LabelUtils.GetLabelFor(BuiltInParameter.UNIFORMAT_CODE),
            ParameterKey = ((int)BuiltInParameter.UNIFORMAT_CODE).ToString(),
            Instance = false
        };
        /// <summary>
        /// Holds the _Auto marker name instead of a real parameter name, and has no ParameterKey
        /// set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ParameterData idRefPriSysNo1 = new ParameterData
        {
            Name = CodeTrackerUtils._Auto,
            Instance = true
        };
        /// <summary>
        /// The group-by lists start empty, not null, so a freshly built or default instance can be
        /// enumerated without a null check.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ParameterData> idGroupByRefPriSysNo1X = new List<ParameterData>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean itemizeRefPriSysNo1 = false;
        /// <summary>
        /// Numbering for this field starts at 101 by default, and the matching digits field below
        /// defaults to 3.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 startInRefPriSysNo1 = 101;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ParameterData idRefPriSysNo2 = new ParameterData
        {
            Name = CodeTrackerUtils._Auto,
            Instance = true
        };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ParameterData> idGroupByRefPriSysNo2X = new List<ParameterData>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean itemizeRefPriSysNo2 = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 startInRefPriSysNo2 = 101;
        /// <summary>
        /// Defaults to the _None marker rather than _Auto, unlike the other number fields.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ParameterData idRefPriSysComp = new ParameterData
        {
            Name = CodeTrackerUtils._None,
            Instance = true
        };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ParameterData idRefCompOccNo = new ParameterData
        {
            Name = CodeTrackerUtils._Auto,
            Instance = true
        };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ParameterData> idGroupByRefCompOccNoX = new List<ParameterData>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean itemizeRefCompOccNo = true;
        /// <summary>
        /// This start value defaults to 1, while the other start values default to 101.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 startInRefCompOccNo = 1;
        /// <summary>
        /// The built-in parameter is given by a raw negative integer cast to BuiltInParameter, and
        /// ParameterKey stores that same integer in text form.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ParameterData idRefCompClass = new ParameterData
        {
            Name = LabelUtils.GetLabelFor((BuiltInParameter)(-1140422)),
            ParameterKey = (-1140422).ToString(),
            Instance = false
        };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ParameterData idRefCompTypeNo1 = new ParameterData
        {
            Name = CodeTrackerUtils._Auto,
            Instance = false
        };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ParameterData> idGroupByRefCompTypeNo1X = new List<ParameterData>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean itemizeRefCompTypeNo1 = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 startInRefCompTypeNo1 = 101;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ParameterData idRefCompTypeNo2 = new ParameterData
        {
            Name = CodeTrackerUtils._Auto,
            Instance = true
        };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 startInRefCompTypeNo2 = 101;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ParameterData> idGroupByRefCompTypeNo2X = new List<ParameterData>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean itemizeRefCompTypeNo2 = true;
        /// <summary>
        /// All five digit counts default to 3 and are stored independently of their start values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 digitsRefPriSysNo1 = 3;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 digitsRefPriSysNo2 = 3;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 digitsRefCompOccNo = 3;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 digitsRefCompTypeNo1 = 3;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 digitsRefCompTypeNo2 = 3;
        /// <summary>
        /// The global marker with SelectionId -1 stands for no specific category being selected.
        /// </summary>
        /// <summary>
        /// Id of the phase whose new elements are coded; -1 means every phase.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 phaseId = -1;
        /// <summary>
        /// A new instance starts with the global marker category, which the setter replaces as a
        /// whole object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CategoryItem categoryItem = new CategoryItem
        {
            Name = CodeTrackerUtils._Global,
            SelectionId = -1
        };

        /// <summary>
        /// The setters store whatever they are given without checks, so assigning null to a list or
        /// ParameterData property stores null and serializes it that way.
        /// </summary>
        public Boolean IncludeDependents { get => includeDependents; set => includeDependents = value; }
        public ParameterData IdRefPriSysClass { get => idRefPriSysClass; set => idRefPriSysClass = value; }
        public ParameterData IdRefPriSysNo1 { get => idRefPriSysNo1; set => idRefPriSysNo1 = value; }
        public List<ParameterData> IdGroupByRefPriSysNo1X { get => idGroupByRefPriSysNo1X; set => idGroupByRefPriSysNo1X = value; }
        public Boolean ItemizeRefPriSysNo1 { get => itemizeRefPriSysNo1; set => itemizeRefPriSysNo1 = value; }
        public Int32 StartInRefPriSysNo1 { get => startInRefPriSysNo1; set => startInRefPriSysNo1 = value; }
        public ParameterData IdRefPriSysNo2 { get => idRefPriSysNo2; set => idRefPriSysNo2 = value; }
        public List<ParameterData> IdGroupByRefPriSysNo2X { get => idGroupByRefPriSysNo2X; set => idGroupByRefPriSysNo2X = value; }
        public Boolean ItemizeRefPriSysNo2 { get => itemizeRefPriSysNo2; set => itemizeRefPriSysNo2 = value; }
        public Int32 StartInRefPriSysNo2 { get => startInRefPriSysNo2; set => startInRefPriSysNo2 = value; }
        public ParameterData IdRefPriSysComp { get => idRefPriSysComp; set => idRefPriSysComp = value; }
        public ParameterData IdRefCompOccNo { get => idRefCompOccNo; set => idRefCompOccNo = value; }
        public List<ParameterData> IdGroupByRefCompOccNoX { get => idGroupByRefCompOccNoX; set => idGroupByRefCompOccNoX = value; }
        public Boolean ItemizeRefCompOccNo { get => itemizeRefCompOccNo; set => itemizeRefCompOccNo = value; }
        public Int32 StartInRefCompOccNo { get => startInRefCompOccNo; set => startInRefCompOccNo = value; }
        public ParameterData IdRefCompClass { get => idRefCompClass; set => idRefCompClass = value; }
        public ParameterData IdRefCompTypeNo1 { get => idRefCompTypeNo1; set => idRefCompTypeNo1 = value; }
        public List<ParameterData> IdGroupByRefCompTypeNo1X { get => idGroupByRefCompTypeNo1X; set => idGroupByRefCompTypeNo1X = value; }
        public Boolean ItemizeRefCompTypeNo1 { get => itemizeRefCompTypeNo1; set => itemizeRefCompTypeNo1 = value; }
        public Int32 StartInRefCompTypeNo1 { get => startInRefCompTypeNo1; set => startInRefCompTypeNo1 = value; }
        public ParameterData IdRefCompTypeNo2 { get => idRefCompTypeNo2; set => idRefCompTypeNo2 = value; }
        public Int32 StartInRefCompTypeNo2 { get => startInRefCompTypeNo2; set => startInRefCompTypeNo2 = value; }
        public List<ParameterData> IdGroupByRefCompTypeNo2X { get => idGroupByRefCompTypeNo2X; set => idGroupByRefCompTypeNo2X = value; }
        public Boolean ItemizeRefCompTypeNo2 { get => itemizeRefCompTypeNo2; set => itemizeRefCompTypeNo2 = value; }
        public Int32 DigitsRefPriSysNo1 { get => digitsRefPriSysNo1; set => digitsRefPriSysNo1 = value; }
        public Int32 DigitsRefPriSysNo2 { get => digitsRefPriSysNo2; set => digitsRefPriSysNo2 = value; }
        public Int32 DigitsRefCompOccNo { get => digitsRefCompOccNo; set => digitsRefCompOccNo = value; }
        public Int32 DigitsRefCompTypeNo1 { get => digitsRefCompTypeNo1; set => digitsRefCompTypeNo1 = value; }
        public Int32 DigitsRefCompTypeNo2 { get => digitsRefCompTypeNo2; set => digitsRefCompTypeNo2 = value; }
        public CategoryItem CategoryItem { get => categoryItem; set => categoryItem = value; }
        public Int32 PhaseId { get => phaseId; set => phaseId = value; }

        /// <summary>
        /// Reads the XML entry stored under key and deserializes it through StorageUtil, passing
        /// create on unchanged; the second overload treats a null result as no settings.
        /// </summary>
        public static CodeTrackerStorageEx GetSettings(Document doc, String key, Boolean create)
        {
            return StorageUtil.ReadDataFromDataMapStringStorage_<CodeTrackerStorageEx>(
                name: SchemaName,
                guid: SchemaGuid.ToString(),
                mapFieldName: DataStorageName,
                key: key,
                doc: doc,
                create: create
            );
        }
        /// <summary>
        /// Does the same read as the overload above, but reports through the return value whether a
        /// non-null instance came back.
        /// </summary>
        public static Boolean GetSettings(
            Document doc, String key, Boolean create,
            out CodeTrackerStorageEx settings)
        {
            settings = StorageUtil.ReadDataFromDataMapStringStorage_<CodeTrackerStorageEx>(
                name: SchemaName,
                guid: SchemaGuid.ToString(),
                mapFieldName: DataStorageName,
                key: key,
                doc: doc,
                create: create
            );
            return settings != null;
        }
        /// <summary>
        /// Deserializes every entry in the map into data, keyed by the same string keys used by
        /// SaveSettings and RemoveSettings.
        /// </summary>
        public static Boolean GetAllSettings(
            Document doc,
            out IDictionary<String, CodeTrackerStorageEx> data)
        {
            data = new Dictionary<String, CodeTrackerStorageEx>();

            // Passing create: false asks only for existing storage, so enumerating entries does
            // not add any storage to the document.
            var stored = StorageUtil.ReadDataFromDataMapStringStorage_(
                name: SchemaName,
                guid: SchemaGuid.ToString(),
                mapFieldName: DataStorageName,
                doc: doc,
                create: false
            );

            // With no stored map, the method returns false and data is left as the empty
            // dictionary made above.
            if (stored is null) return false;
            // One serializer is built and reused for every entry, not rebuilt inside the loop.
            XmlSerializer serializer =
                new XmlSerializer(typeof(CodeTrackerStorageEx));

            foreach (var kvp in stored)
            {
                using (StringReader reader = new StringReader(kvp.Value))
                {
                    try
                    {
                        // A throw here or in Add is caught below and returns false right away, so
                        // data keeps the entries added before the failing one and none after it.
                        var settings = (CodeTrackerStorageEx)serializer.Deserialize(reader);
                        data.Add(kvp.Key, settings);
                    }
                    catch { return false; }
                }
            }
            return true;
        }
        /// <summary>
        /// Writes settings under key, replacing or adding that map entry; any exception is
        /// swallowed and reported only as a false return.
        /// </summary>
        public static Boolean SaveSettings(
            Document doc, String key, CodeTrackerStorageEx settings)
        {
            var success = false;
            try
            {
                success = StorageUtil.WriteMapFieldToStorage(
                    name: SchemaName,
                    guid: SchemaGuid.ToString(),
                    mapFieldName: DataStorageName,
                    elementKey: key,
                    dataStorage: settings,
                    doc: doc
                );
            }
            catch { }
            return success;
        }
        /// <summary>
        /// Deletes the entry for key; unlike the other methods, this call passes the GUID and field
        /// name but not the schema name.
        /// </summary>
        public static Boolean RemoveSettings(Document doc, String key)
        {
            var success = false;
            try { success = StorageUtil.DeleteDataMapFieldKey(doc,
                SchemaGuid.ToString(), DataStorageName, key); }
            catch (Exception e)
            {
                // Unlike SaveSettings, a failure here is shown to the user in a message box before
                // false is returned.
                MessageBox.Show(e.Message);
                return false;
            }
            // Without an exception, the result is whatever DeleteDataMapFieldKey returned.
            return success;
        }

        /// <summary>
        /// Runs once, before any static member is first used, so the identifiers are in place
        /// before any read or write. If new Guid throws on the looked-up text, the type fails to
        /// initialize and every later use of it throws.
        /// </summary>
        static CodeTrackerStorageEx()
        {
            SchemaGuid = new Guid(StringLookup.crr(24638));
            SchemaName = StringLookup.crr(25045);
            DataStorageName = StringLookup.crr(25062);
            RevitBuildVersion = StringLookup.crr(24989);
        }
    }
}
