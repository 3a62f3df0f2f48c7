/*
 * Defines the shared parameters the add-in creates in a project and registers them through
 * SharedParameterFactory. GUID properties give each parameter its identity, mostly from
 * IfcSharedParameters and a few from fixed literals. SharedProperty fields pair each GUID with a
 * spec type, the Ifc group and a description. The constructor must run first, because it stores
 * the document and builds the category lists in static properties that the Init methods read. Each
 * Init method rejects a missing or family document, gives every property it passes its own copy of
 * a category list, and calls CreateParameterSetup once under a newly generated setup name.
 */
extern alias trans;

using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using trans::System.Diagnostics;
using Point = System.Drawing.Point;
using Autodesk.Revit.DB.ExtensibleStorage;
using ObvoLia.Source.Properties;
using ObvoLia;

namespace ObvoLia
{
	class SharedParamUtil
	{
		/// <summary>
		/// Each GUID getter below runs on every access. Most forward to a numbered member of
		/// IfcSharedParameters, so the value a parameter is bound to is decided there, not in this
		/// class.
		/// </summary>
		public static System.Guid GuidRefPriSysLoc
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid01;
			}
		}
		public static System.Guid GuidRefPriSysComp
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid02;
			}
		}
		public static System.Guid GuidRefSysCompOcc
		{
			get
			{
				// Unlike its neighbours, this getter and the other literal-based ones below parse
				// a fixed string on each get. Every call yields an equal Guid, so comparisons by
				// value still hold.
				return new System.Guid("8FEB3613-688B-4DA1-B205-357C0730FE6E");
			}
		}

		public static System.Guid GuidRefPriSysClass
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid04;
			}
		}
		public static System.Guid GuidRefPriSysNo1
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid05;
			}
		}
		public static System.Guid GuidRefPriSysNo2
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid06;
			}
		}
		public static System.Guid GuidRefCompClass
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid07;
			}
		}
		public static System.Guid GuidRefCompOccNo
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid08;
			}
		}
        public static System.Guid GuidRefCompTypeNo1
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid09;
			}
		}
		public static System.Guid GuidRefCompTypeNo2
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid10;
			}
		}
		public static System.Guid GuidRefString
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid11;
			}
		}
		public static System.Guid GuidRefPriSysOcc
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid12;
			}
		}
		public static System.Guid GuidRefCompOcc
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid13;
			}
		}
		public static System.Guid GuidRefCompType
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid14; 
			}
		}
		public static System.Guid GuidRefStringHist1
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid15;
			}
		}
        public static System.Guid GuidRefStringHist2
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid16;
			}
		}

        public static System.Guid GuidRefCompClass2b
        {
            get
            {
                return new System.Guid("6D7B0F19-4C76-4CBD-9234-6AF1417CEDF9");
            }
        }

        public static Guid GuidExcludeType
        {
            get
            {
                return IfcSharedParameters.SharedParameterGuid18;
            }
        }
		public static Guid GuidExclude
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid19;
			}
		}
        public static Guid GuidConstructedStatus
        {
            get
            {
                return new Guid("A95EF3F0-BCC6-481A-8549-1231C41C9E7E");
            }
        }
        public static Guid GuidDesignedStatus
        {
            get
            {
                return new Guid("0BEA8825-A20A-4758-8B97-FD1723C553CD");
            }
        }

        public static Guid GuidMMI
        {
            get
            {
                return new System.Guid("7de5e30f-589b-456e-b1cf-fd855c9a5b6f");
            }
        }

        public static Guid GuidDuplicateOwnedBy
        {
            get
            {
                return IfcSharedParameters.SharedParameterGuid23;
            }
        }

        public static Guid GuidOperationalStatus
        {
            get
            {
                return new System.Guid("872E2D9D-3361-4EF3-AE02-97E58E6DED7E");
            }
        }

        public static Guid GuidIfcTag
        {
            get
            {
                return IfcSharedParameters.SharedParameterGuid25;
            }
        }

        public static Guid GuidIfcReference
        {
            get
            {
                return IfcSharedParameters.SharedParameterGuid26;
            }
        }
        public static Guid GuidIfcNameType
        {
            get
            {
                return IfcSharedParameters.SharedParameterGuid27;
            }
        }
 
        public static Guid GuidElementName
        {
            get
            {
                return new System.Guid("51409312-6BDB-4DBF-B9BA-6EAB0183BE05");
            }
        }
        public static Guid GuidIfcName
		{
            get
            {
                return IfcSharedParameters.SharedParameterGuid29;
            }
        }
        public static Guid GuidIfcPresentationLayer
		{
            get
            {
                return IfcSharedParameters.SharedParameterGuid30;
            }
        }
        public static Guid GuidIfcClassification
        {
            get
            {
                return IfcSharedParameters.SharedParameterGuid31;
            }
        }
        public static Guid GuidRefComplex
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid32;
			}
		}
		public static Guid GuidRefCompLocBfac
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid33;
			}
		}
		public static Guid GuidRefCompLocHor
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid34;
			}
		}
		public static Guid GuidRefCompLocVer
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid35;
			}
		}
		public static Guid GuidRefPriSysOverride
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid36;
			}
		}
		public static Guid GuidRefCompTypeOverride
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid37;
			}
		}
		public static Guid GuidRefCompInstOverride
		{
			get
			{
				return IfcSharedParameters.SharedParameterGuid38;
			}
		}

		/// <summary>
		/// TFMExcludeType Property
		/// </summary>
		private static SharedProperty TFMExcludeType = new SharedProperty(
			nameof(TFMExcludeType),
			SpecTypeId.Boolean.YesNo,
			GroupTypeId.Ifc,
			GuidExcludeType,
			null,
			false,
			"TFM Eksluder Type",
			true,
			true,
			false,
			true);

		/// <summary>
		/// TFMExclude Property
		/// </summary>
		private static SharedProperty TFMExclude = new SharedProperty(
			nameof(TFMExclude),
			SpecTypeId.Boolean.YesNo,
			GroupTypeId.Ifc,
			GuidExclude,
			null,
			true,
			"TFM Eksluder Instance",
			true,
			true,
			false,
			true);

		/// <summary>
		/// DesignedStatus Property
		/// </summary>
		private static SharedProperty DesignedStatus = new SharedProperty(
			nameof(DesignedStatus),
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidDesignedStatus,
			null,
			true,
			"Kommuniserer objektets modenhet i beslutnings- og\r\nkvalitetskontrollsprosessen i prosjekteringsfasen.\r\nKoder fra MMI000 til og med MMI399 benyttes.",
			true,
			true,
			false,
			true);

        /// <summary>
        /// MMI Property
        /// </summary>
        private static SharedProperty MMI = new SharedProperty(
			nameof(MMI),
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidMMI,
			null,
			true,
			"Kommuniserer objektets modenhet",
            true,
			true,
			false,
			true);

		/// <summary>
		/// ConstructedStatus Property
		/// </summary>
		private static SharedProperty ConstructedStatus = new SharedProperty(
			nameof(ConstructedStatus),
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidConstructedStatus,
			null,
			true,
			"Kommuniserer objektets modenhet i beslutnings- og\r\nkvalitetskontrollsprosessen i byggefasen.\r\nKoder fra MMI400 til og med MMI499 benyttes.", //Samme info som over
			true,
			true,
			false,
			true);
		/// <summary>
		/// OperationalStatus Property
		/// </summary>
		private static SharedProperty OperationalStatus = new SharedProperty(
			nameof(OperationalStatus),
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidOperationalStatus,
			null,
			true,
			"Kommuniserer objektets modenhet i beslutnings- og\r\nkvalitetskontrollsprosessen i driftsfasen.\r\nKoder fra MMI500 og høyere benyttes.",
			true,
			true,
			false,
			true);

        /// <summary>
        /// DuplicateOwnedBy Property
        /// </summary>
        private static SharedProperty DuplicateOwnedBy = new SharedProperty(
            nameof(DuplicateOwnedBy),
            SpecTypeId.String.Text,
            GroupTypeId.Ifc,
            GuidDuplicateOwnedBy,
            null,
            false,
            "Communicates that another discipline is responsible for information of the element.\r\nThe duplicate object is represented in this model for coordination or model technical purpose.\r\nThe property specifies the code for the responsible discipline\r\ne.g., RIB, ARK, RIV, RIE etc. If not a duplicate fill out value with a dash \"-\".",
			true,
            true,
            false,
            true);


        /// <summary>
        /// There is one factory per instance. Seven of the SharedProperty fields above
        /// (TFMExcludeType, TFMExclude, DesignedStatus, MMI, ConstructedStatus, OperationalStatus,
        /// DuplicateOwnedBy) are static and shared by every SharedParamUtil, so an Init call on any
        /// instance rewrites their BindingCategoryIds.
        /// </summary>
        private readonly SharedParameterFactory parameterFactory = new SharedParameterFactory();


		public SharedProperty RefCompLocBfac = new SharedProperty(
			"RefCompLocBfac",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompLocBfac,
			null,
			true,
			"RefCompLocBfac",
			true,
			true,
			false,
			true);

		/// <summary>
		/// InitRefCompLoc sets this property and RefCompLocVer to separate copies of
		/// BindingCategories before passing them to the factory.
		/// </summary>
		public SharedProperty RefCompLocHor = new SharedProperty(
			"RefCompLocHor",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompLocHor,
			null,
			true,
			"RefCompLocHor",
			true,
			true,
			false,
			true);

		public SharedProperty RefCompLocVer = new SharedProperty(
			"RefCompLocVer",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompLocVer,
			null,
			true,
			"RefCompLocVer",
			true,
			true,
			false,
			true);

        /// <summary>
        /// For the Ifc properties from here to IfcLayer, the first argument is the name string. It
        /// matches the field name through nameof only for IfcTag and IfcName. IfcReference uses
        /// "Reference", IfcNameType "IfcName[Type]", IfcClassification "ClassificationCode" and
        /// IfcLayer "IfcPresentationLayer", so a lookup by name must use those strings.
        /// </summary>
        public SharedProperty IfcTag = new SharedProperty(
                nameof(IfcTag),
                SpecTypeId.String.Text,
                GroupTypeId.Ifc,
                GuidIfcTag,
                null,
                true,              //isInstance
                "IfcElement.Tag",
                true,
                true,
                false,
                true);

        public SharedProperty IfcReference = new SharedProperty(
            "Reference",
            SpecTypeId.String.Text,
            GroupTypeId.Ifc,
            GuidIfcReference,
            null,
            true,              //isInstance
            "PSETCommonXXX.Reference",
            true,
            true,
            false,
            true);

        /// <summary>
        /// This is the only Ifc property here with false in the argument slot annotated isInstance;
        /// the other Ifc properties pass true.
        /// </summary>
        public SharedProperty IfcNameType = new SharedProperty(
                "IfcName[Type]",
                SpecTypeId.String.Text,
                GroupTypeId.Ifc,
                GuidIfcNameType,
                null,
                false,              //isInstance
                "IfcElementType.Name",
                true,
                true,
                false,
                true);

        public SharedProperty IfcName = new SharedProperty(
                nameof(IfcName),
                SpecTypeId.String.Text,
                GroupTypeId.Ifc,
                GuidIfcName,
                null,
                true,              //isInstance
                "IfcElement.Name",
                true,
                true,
                false,
                true);

        public SharedProperty IfcClassification = new SharedProperty(
                "ClassificationCode",
                SpecTypeId.String.Text,
                GroupTypeId.Ifc,
                GuidIfcClassification,
                null,
                true,              //isInstance
                "IfcElement.Classification",
                true,
                true,
                false,
                true);

        public SharedProperty IfcLayer = new SharedProperty(
            "IfcPresentationLayer",
            SpecTypeId.String.Text,
            GroupTypeId.Ifc,
            GuidIfcPresentationLayer,
            null,
            true,              //isInstance
            "IfcElement.Layer",
            true,
            true,
            false,
            true);

        /// <summary>
        /// RefComplex and RefPriSysLoc are the only properties InitSharedParameters binds to
        /// BindingCategoryProjectInfo, so only their category lists include OST_ProjectInformation.
        /// </summary>
        public SharedProperty RefComplex = new SharedProperty(
			"RefComplex",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefComplex,
			null,
			true,
			"Eiers overordnede ID (Kompleks)",
			true,
			true,
			false,
			true);

		public SharedProperty RefPriSysLoc = new SharedProperty(
			"RefPriSysLoc",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefPriSysLoc,
			null,
			true,
			"Lokasjon - tomt og bygg (Primær)systemets plassering)",
			true,
			true,
			false,
			true);

		private SharedProperty RefPriSysComp = new SharedProperty(
			"RefPriSysComp",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefPriSysComp,
			null,
			true,
			"TFM SystemKomponent",
			true,
			true,
			false,
			true);

		/// <summary>
		/// The code properties from here through RefCompType pass false as the eighth argument,
		/// while the three override properties between them pass true. Several of the descriptions
		/// say the value should not be edited by hand.
		/// </summary>
		private SharedProperty RefPriSysClass = new SharedProperty(
			"RefPriSysClass",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefPriSysClass,
			null,
			true,
			"TFM Systemkode (Bygningsdelstabell)",
			false,
			true,
			false,
			true);

		/// <summary>
		/// The field and parameter names differ here. This property is registered as
		/// "TFMOverrideSystem", and the two that follow as "TFMOverrideComponentType" and
		/// "TFMOverrideComponent". Their GUIDs come from the Override getters.
		/// </summary>
		private SharedProperty RefPriSysClassOverride = new SharedProperty(
			"TFMOverrideSystem",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefPriSysOverride,
			null,
			true,
			"Used for overriding the TFM system and when importing values from other systems",
			true,
			true,
			false,
			true);

		private SharedProperty RefCompTypeOverride = new SharedProperty(
			"TFMOverrideComponentType",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompTypeOverride,
			null,
			true,
			"Used for overriding the component type and when importing values from other systems.",
			true,
			true,
			false,
			true);

		private SharedProperty RefCompInstOverride = new SharedProperty(
			"TFMOverrideComponent",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompInstOverride,
			null,
			true,
			"Used for overriding the component instance and when importing from other systems",
			true,
			true,
			false,
			true);

		private SharedProperty RefPriSysNo1 = new SharedProperty(
			"RefPriSysNo1",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefPriSysNo1,
			null,
			true,
			"TFM Systemtypekode, bør ikke endres manuelt",
			false,
			true,
			false,
			true);

		private SharedProperty RefPriSysNo2 = new SharedProperty(
			"RefPriSysNo2",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefPriSysNo2,
			null,
			true,
			"TFM Undersystemkode, bør ikke endres manuelt",
			false,
			true,
			false,
			true);

		private SharedProperty RefCompClass = new SharedProperty(
			"RefCompClass",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompClass,
			null,
			true,
			"TFM Komponent typekode",
			false,
			true,
			false,
			true);

		private SharedProperty RefCompTypeNo1 = new SharedProperty(
			"RefCompTypeNo1",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompTypeNo1,
			null,
			true,
			"TFM Komponent kode, bør ikke endres manuelt",
			false,
			true,
			false,
			true);

		private SharedProperty RefCompTypeNo2 = new SharedProperty(
			"RefCompTypeNo2",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompTypeNo2,
			null,
			true,
			"TFM Komponent undernummer, bør ikke endres manuelt",
			false,
			true,
			false,
			true);

		private SharedProperty RefCompOccNo = new SharedProperty(
			"RefCompOccNo",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompOccNo,
			null,
			true,
			"TFM Komponent løpenummer, bør ikke endres manuelt",
			false,
			true,
			false,
			true);

		public SharedProperty RefString = new SharedProperty(
			"RefString",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefString,
			null,
			true,
			"TFM Sammensatt (Nivå 0)",
			false,
			true,
			false,
			true);

        //PA0802RevitCOBieConfigurationReferenceStringHistorical 3.0
        public SharedProperty RefStringHist1 = new SharedProperty(
			"RefStringHist1",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefStringHist1,
			null,
			true,
			"PA0802 Samlet streng for komponentforekomst",
			false,
			true,
			false,
			true);

        //PA0802RevitCOBieConfigurationReferenceStringHistorical 3.0
        public SharedProperty RefStringHist2 = new SharedProperty(
			"RefStringHist2",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefStringHist2,
			null,
			true,
			"PA0802 Samlet streng for komponenttype",
			false,
			true,
			false,
			true);

		public SharedProperty RefCompOcc = new SharedProperty(
			"RefCompOcc",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompOcc,
			null,
			true,
			"TFM Sammensatt (Nivå 1)",
			false,
			true,
			false,
			true);

		public SharedProperty RefPriSysOcc = new SharedProperty(
			"RefPriSysOcc",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefPriSysOcc,
			null,
			true,
			"TFM Samlet system",
			false,
			true,
			false,
			true);

		private SharedProperty RefCompType = new SharedProperty(
			"RefCompType",
			SpecTypeId.String.Text,
			GroupTypeId.Ifc,
			GuidRefCompType,
			null,
			true,
			"TFM Sammensatt (Nivå 1)",
			false,
			true,
			false,
			true);

		/// <summary>
		/// Category ids bound by every Init method. The constructor fills this from
		/// CodeTrackerUtils.ValidCategories plus curtain wall panels. Because it is static, the
		/// most recently constructed instance sets it for all instances.
		/// </summary>
		private static List<ElementId> BindingCategories
		{
			get;
			set;
		}

		/// <summary>
		/// Holds the same ids as BindingCategories plus OST_ProjectInformation; only RefComplex and
		/// RefPriSysLoc are given copies of it.
		/// </summary>
		private static List<ElementId> BindingCategoryProjectInfo
		{
			get;
			set;
		}

		/// <summary>
		/// This is static like the category lists, so constructing a SharedParamUtil for a second
		/// document points every existing instance at that document too.
		/// </summary>
		private static Document Doc
		{
			get;
			set;
		}

		public SharedParamUtil(Document doc)
		{
			
			Doc = doc;
			// GetCategoryIds returns the ids of the categories the filter was built from. ToList
			// makes a mutable list so the curtain wall panel category can be appended.
			BindingCategories = new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories).GetCategoryIds().ToList();
			BindingCategories.Add(new ElementId(BuiltInCategory.OST_CurtainWallPanels));
			// The copy is taken after the panel id is added. With N valid categories not already
			// containing curtain wall panels, BindingCategories holds N+1 ids and this list N+2.
			BindingCategoryProjectInfo = BindingCategories.ToList();
			BindingCategoryProjectInfo.Add( new ElementId(BuiltInCategory.OST_ProjectInformation) );
		}

		/// <summary>
		/// Registers only the horizontal and vertical RefCompLoc parameters.
		/// </summary>
		public bool InitRefCompLoc()
        {
			// Because of ||, IsFamilyDocument is not read when Doc is null, and either case
			// returns false before any property is changed.
			if (Doc == null || Doc.IsFamilyDocument)
				return false;

			RefCompLocHor.BindingCategoryIds = BindingCategories.ToList();   //需要将OST_ProjectInformation排除在外
			RefCompLocVer.BindingCategoryIds = BindingCategories.ToList();

			// The fresh GUID suffix gives each call a distinct setup name, for example
			// "ObvoLia_RefComplex_" followed by a 36-character GUID string. The factory's boolean
			// is returned unchanged.
			return parameterFactory.CreateParameterSetup(
				Doc,
				new List<SharedProperty>(){
					RefCompLocHor,
					RefCompLocVer,
				},"ObvoLia_RefComplex_" + Guid.NewGuid().ToString()
			);
		}
		/// <summary>
		/// Binds caller-supplied properties to the standard categories and registers them in one
		/// setup. The caller's SharedProperty objects are modified, because their
		/// BindingCategoryIds are replaced.
		/// </summary>
		public bool InitParameters(List<SharedProperty> properties)
        {
			if (Doc == null)
				return false;

			// Count is evaluated only for a project document. An empty list returns false without
			// calling the factory, and a null list throws here instead of returning false.
			if (Doc.IsFamilyDocument || properties.Count == 0)
				return false;

			// Each property gets its own ToList copy, so a later edit to one property's list
			// leaves the others and the static list unchanged.
			foreach (SharedProperty property in properties)
			{
				property.BindingCategoryIds = BindingCategories.ToList();   //需要将OST_ProjectInformation排除在外
			}

			// The factory's result is returned, so a failed setup gives false.
			return parameterFactory.CreateParameterSetup(
				Doc,
				properties,
					"ObvoLia_IFC_" + Guid.NewGuid().ToString()
			);
		}
        /// <summary>
        /// Registers the main set of 21 TFM properties in one setup and returns the factory's
        /// outcome. Every property in the list gets its categories assigned first. A property added
        /// to the list without an assignment line would be sent with whatever categories it already
        /// holds, which for a static field may come from an earlier call.
        /// </summary>
        public bool InitSharedParameters()
        {
            if (Doc == null || Doc.IsFamilyDocument) {
				return false;
			}

			RefStringHist1.BindingCategoryIds = BindingCategories.ToList();
            RefStringHist2.BindingCategoryIds = BindingCategories.ToList();
            // These two take the project information list; every other assignment in this method
            // uses BindingCategories.
            RefComplex.BindingCategoryIds = BindingCategoryProjectInfo.ToList();
            RefPriSysLoc.BindingCategoryIds = BindingCategoryProjectInfo.ToList();
            RefString.BindingCategoryIds = BindingCategories.ToList();
			RefCompOcc.BindingCategoryIds = BindingCategories.ToList();
			RefPriSysOcc.BindingCategoryIds = BindingCategories.ToList();
			RefPriSysClass.BindingCategoryIds = BindingCategories.ToList();

			RefPriSysClassOverride.BindingCategoryIds = BindingCategories.ToList();

			RefCompClass.BindingCategoryIds = BindingCategories.ToList();

			RefCompTypeOverride.BindingCategoryIds = BindingCategories.ToList();
			RefCompInstOverride.BindingCategoryIds = BindingCategories.ToList();

			RefCompType.BindingCategoryIds = BindingCategories.ToList();
			RefPriSysNo1.BindingCategoryIds = BindingCategories.ToList();
			RefPriSysNo2.BindingCategoryIds = BindingCategories.ToList();
			RefCompTypeNo1.BindingCategoryIds = BindingCategories.ToList();
			RefCompTypeNo2.BindingCategoryIds = BindingCategories.ToList();
			RefCompOccNo.BindingCategoryIds = BindingCategories.ToList();
            // DuplicateOwnedBy is static and is also registered by InitMMI, which assigns it the
            // same categories. Calling both methods in either order leaves it with a copy of
            // BindingCategories.
            DuplicateOwnedBy.BindingCategoryIds = BindingCategories.ToList();
			// These are the two exclude flags. TFMExcludeType passes false in the sixth argument
			// and TFMExclude passes true, the same slot that is annotated isInstance on the Ifc
			// properties.
			TFMExcludeType.BindingCategoryIds = BindingCategories.ToList();
			TFMExclude.BindingCategoryIds = BindingCategories.ToList();

            // The setup name gets a new GUID suffix on each call. A false result from the factory
            // returns false here; otherwise the method returns true.
            if (!parameterFactory.CreateParameterSetup(Doc, new List<SharedProperty>(){
				RefComplex,
				RefPriSysLoc,
				RefStringHist1,
				RefStringHist2,
				RefString,
				RefPriSysClass,
				RefPriSysClassOverride,
				RefCompClass,
				RefCompTypeOverride,
				RefCompInstOverride,
				RefPriSysOcc,
				RefCompOcc,
				RefCompType,
				RefPriSysNo1,
				RefPriSysNo2,
				RefCompTypeNo1,
				RefCompTypeNo2,
				RefCompOccNo,
				DuplicateOwnedBy,
				TFMExcludeType,
				TFMExclude
				},
				"ObvoLia_" + Guid.NewGuid().ToString()
			))
			{ 
				return false; 
			}

			return true;
		}

		/// <summary>
		/// Registers the maturity set: MMI, three status texts whose descriptions give MMI code
		/// ranges per phase (000 to 399, 400 to 499, and 500 and above), and DuplicateOwnedBy. The
		/// same document checks as the other Init methods apply.
		/// </summary>
		public bool InitMMI()
		{
			if (Doc == null || Doc.IsFamilyDocument) {
				return false;
			}

			DesignedStatus.BindingCategoryIds = BindingCategories.ToList();
			ConstructedStatus.BindingCategoryIds = BindingCategories.ToList();
			OperationalStatus.BindingCategoryIds = BindingCategories.ToList();
			DuplicateOwnedBy.BindingCategoryIds = BindingCategories.ToList();
			MMI.BindingCategoryIds = BindingCategories.ToList();

			// Unlike the other setup names, this prefix has no underscore before the GUID, so the
			// 36-character GUID text follows the prefix directly.
			if (!parameterFactory.CreateParameterSetup(Doc, new List<SharedProperty>(){
				MMI,
				DesignedStatus,
				ConstructedStatus,
				OperationalStatus,
				DuplicateOwnedBy
				},
				"SimbaManage_MMI" + Guid.NewGuid().ToString()
			))
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// A static list of 21 GUIDs, read from the getters when the class is initialised. It
		/// covers the TFM reference, override and exclude parameters but not the MMI, status,
		/// DuplicateOwnedBy or Ifc ones, so a check against it treats those as outside this set.
		/// </summary>
		public static List<Guid> TFMParameterGuids = new List<Guid>() {
			GuidRefComplex,
			GuidRefPriSysLoc,
            GuidRefString,
            GuidRefStringHist1,
            GuidRefStringHist2,
			GuidRefCompType,
			GuidRefCompOcc,
			GuidRefPriSysOcc,
			GuidRefPriSysComp,
			GuidRefPriSysClass,
			GuidRefPriSysOverride,
			GuidRefPriSysNo1,
			GuidRefPriSysNo2,
			GuidRefCompOccNo,
			GuidRefCompClass,
			GuidRefCompTypeOverride,
			GuidRefCompInstOverride,
			GuidRefCompTypeNo1,
			GuidRefCompTypeNo2,
			GuidExclude,
			GuidExcludeType
		};

		/// <summary>
		/// Ten names. Apart from "IfcGUID", each matches the first-argument name string of a
		/// SharedProperty field above, so renaming one of those parameters leaves this entry
		/// pointing at the old name. The trailing comma is valid C# and adds no entry.
		/// </summary>
		public static List<string> ExportableTFMParameterNames = new List<string>()
		{
			"IfcGUID",           //PredefinedType1
			"RefPriSysLoc",      //Classification.Omsys.Lokasjon 
			"RefPriSysComp",     //Classification.Omsys.Kompleks
			"RefPriSysClass",    //Classification.Bdstabell.PrimærSystem
			"RefPriSysNo1",      //Classification.Omsys.Systemoverordnet
			"RefPriSysNo2",      //Classification.Omsys.Systemgruppe
			"RefCompOccNo",      //Classification.Bdstabell.ID
			"RefCompClass",      //classification.Bdstabell.Bygningsdel
			"RefCompTypeNo1",    //classification.Omsys.Bygningsdelgruppe
			"RefCompTypeNo2",    //classification.Omsys.Produkttype

		};
    }
}
