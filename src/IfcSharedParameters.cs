/*
 * Defines a fixed catalogue of text and Yes/No shared parameters in the IFC parameter group and
 * creates them in the active Revit project in batches. The constructor must run first. It records
 * the document and builds the two category lists. Each Create method copies one of those lists
 * into each property's BindingCategoryIds, then hands the batch to
 * SharedParameterFactory.CreateParameterSetup and returns its result. The document and both lists
 * are static, so the most recently constructed instance decides them for every instance. Each
 * Create method returns false without calling the factory when there is no document or it is a
 * family document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObvoLia;

internal class IfcSharedParameters
{
	/// <summary>
	/// Each GUID is parsed from its lookup string on every read, not cached. Guid.Parse throws
	/// FormatException if the string is not a GUID. The instance and static initializers below read
	/// these properties, so a bad string makes construction or type initialization fail.
	/// </summary>
	public static Guid SharedParameterGuid01 => Guid.Parse(StringLookup.crr(213708));

	public static Guid SharedParameterGuid02 => Guid.Parse(StringLookup.crr(213731));

	public static Guid SharedParameterGuid03 => Guid.Parse(StringLookup.crr(213638));

	public static Guid SharedParameterGuid04 => Guid.Parse(StringLookup.crr(213693));

	public static Guid SharedParameterGuid05 => Guid.Parse(StringLookup.crr(213584));

	public static Guid SharedParameterGuid06 => Guid.Parse(StringLookup.crr(213623));

	public static Guid SharedParameterGuid07 => Guid.Parse(StringLookup.crr(213546));

	public static Guid SharedParameterGuid08 => Guid.Parse(StringLookup.crr(213953));

	public static Guid SharedParameterGuid09 => Guid.Parse(StringLookup.crr(213988));

	public static Guid SharedParameterGuid10 => Guid.Parse(StringLookup.crr(213915));

	public static Guid SharedParameterGuid11 => Guid.Parse(StringLookup.crr(213950));

	public static Guid SharedParameterGuid12 => Guid.Parse(StringLookup.crr(213845));

	public static Guid SharedParameterGuid13 => Guid.Parse(StringLookup.crr(213768));

	public static Guid SharedParameterGuid14 => Guid.Parse(StringLookup.crr(213807));

	public static Guid SharedParameterGuid15 => Guid.Parse(StringLookup.crr(213186));

	public static Guid SharedParameterGuid16 => Guid.Parse(StringLookup.crr(213241));

	public static Guid SharedParameterGuid17 => Guid.Parse(StringLookup.crr(213148));

	public static Guid SharedParameterGuid18 => Guid.Parse(StringLookup.crr(213171));

	public static Guid SharedParameterGuid19 => Guid.Parse(StringLookup.crr(213078));

	public static Guid SharedParameterGuid20 => Guid.Parse(StringLookup.crr(213005));

	public static Guid SharedParameterGuid21 => Guid.Parse(StringLookup.crr(213024));

	public static Guid SharedParameterGuid22 => Guid.Parse(StringLookup.crr(213447));

	public static Guid SharedParameterGuid23 => Guid.Parse(StringLookup.crr(213498));

	public static Guid SharedParameterGuid24 => Guid.Parse(StringLookup.crr(213393));

	public static Guid SharedParameterGuid25 => Guid.Parse(StringLookup.crr(213428));

	public static Guid SharedParameterGuid26 => Guid.Parse(StringLookup.crr(213355));

	public static Guid SharedParameterGuid27 => Guid.Parse(StringLookup.crr(213262));

	public static Guid SharedParameterGuid28 => Guid.Parse(StringLookup.crr(213285));

	public static Guid SharedParameterGuid29 => Guid.Parse(StringLookup.crr(214744));

	public static Guid SharedParameterGuid30 => Guid.Parse(StringLookup.crr(214783));

	public static Guid SharedParameterGuid31 => Guid.Parse(StringLookup.crr(214674));

	public static Guid SharedParameterGuid32 => Guid.Parse(StringLookup.crr(214601));

	public static Guid SharedParameterGuid33 => Guid.Parse(StringLookup.crr(214636));

	public static Guid SharedParameterGuid34 => Guid.Parse(StringLookup.crr(214531));

	public static Guid SharedParameterGuid35 => Guid.Parse(StringLookup.crr(214566));

	public static Guid SharedParameterGuid36 => Guid.Parse(StringLookup.crr(215005));

	public static Guid SharedParameterGuid37 => Guid.Parse(StringLookup.crr(215024));

	public static Guid SharedParameterGuid38 => Guid.Parse(StringLookup.crr(214935));

	/// <summary>
	/// Ids of CodeTrackerUtils.ValidCategories plus curtain wall panels, set by the constructor and
	/// null until an instance is built. Most properties are bound to copies of this list.
	/// </summary>
	private static List<ElementId> ModelCategoryIds { get; set; }

	/// <summary>
	/// The model categories plus project information; only ParameterProperty10 and
	/// ParameterProperty11 are bound to this wider list.
	/// </summary>
	private static List<ElementId> ProjectCategoryIds { get; set; }

	/// <summary>
	/// Document that all Create methods act on; static, so shared by every instance and replaced by
	/// each constructor call.
	/// </summary>
	private static Document ActiveDocument { get; set; }

	/// <summary>
	/// Each instance has its own factory, and every Create method ends in its CreateParameterSetup
	/// call.
	/// </summary>
	private readonly SharedParameterFactory parameterFactory = new SharedParameterFactory();

	/// <summary>
	/// All these instance templates use the IFC group and the text type. The public ones can be
	/// handed to CreateParametersFor by other code, which then rebinds them to the model
	/// categories.
	/// </summary>
	public SharedProperty ParameterProperty01 = new SharedProperty(StringLookup.crr(214858), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid33, null, true, StringLookup.crr(214858), true, true, false, true);

	public SharedProperty ParameterProperty02 = new SharedProperty(StringLookup.crr(214875), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid34, null, true, StringLookup.crr(214875), true, true, false, true);

	public SharedProperty ParameterProperty03 = new SharedProperty(StringLookup.crr(214889), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid35, null, true, StringLookup.crr(214889), true, true, false, true);

	public SharedProperty ParameterProperty04 = new SharedProperty(StringLookup.crr(224937), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid25, null, true, StringLookup.crr(214887), true, true, false, true);

	public SharedProperty ParameterProperty05 = new SharedProperty(StringLookup.crr(177819), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid26, null, true, StringLookup.crr(214900), true, true, false, true);

	/// <summary>
	/// Unlike its neighbours this passes false as the sixth constructor argument, as do
	/// ParameterProperty29 and ParameterProperty35.
	/// </summary>
	public SharedProperty ParameterProperty06 = new SharedProperty(StringLookup.crr(214812), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid27, null, false, StringLookup.crr(214826), true, true, false, true);

	public SharedProperty ParameterProperty07 = new SharedProperty(StringLookup.crr(24587), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid29, null, true, StringLookup.crr(214846), true, true, false, true);

	public SharedProperty ParameterProperty08 = new SharedProperty(StringLookup.crr(225261), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid31, null, true, StringLookup.crr(214222), true, true, false, true);

	public SharedProperty ParameterProperty09 = new SharedProperty(StringLookup.crr(214248), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid30, null, true, StringLookup.crr(214271), true, true, false, true);

	public SharedProperty ParameterProperty10 = new SharedProperty(StringLookup.crr(214158), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid32, null, true, StringLookup.crr(214171), true, true, false, true);

	public SharedProperty ParameterProperty11 = new SharedProperty(StringLookup.crr(25894), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid01, null, true, StringLookup.crr(214203), true, true, false, true);

	private SharedProperty ParameterProperty12 = new SharedProperty(StringLookup.crr(27394), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid02, null, true, StringLookup.crr(214112), true, true, false, true);

	/// <summary>
	/// From here through ParameterProperty28 the eighth argument is false, except for
	/// ParameterProperty14, 15 and 16, which pass true.
	/// </summary>
	private SharedProperty ParameterProperty13 = new SharedProperty(StringLookup.crr(27424), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid04, null, true, StringLookup.crr(214132), false, true, false, true);

	private SharedProperty ParameterProperty14 = new SharedProperty(StringLookup.crr(214056), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid36, null, true, StringLookup.crr(214074), true, true, false, true);

	private SharedProperty ParameterProperty15 = new SharedProperty(StringLookup.crr(214410), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid37, null, true, StringLookup.crr(214421), true, true, false, true);

	private SharedProperty ParameterProperty16 = new SharedProperty(StringLookup.crr(214392), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid38, null, true, StringLookup.crr(214287), true, true, false, true);

	private SharedProperty ParameterProperty17 = new SharedProperty(StringLookup.crr(26831), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid05, null, true, StringLookup.crr(215774), false, true, false, true);

	private SharedProperty ParameterProperty18 = new SharedProperty(StringLookup.crr(26856), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid06, null, true, StringLookup.crr(215693), false, true, false, true);

	private SharedProperty ParameterProperty19 = new SharedProperty(StringLookup.crr(26782), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid07, null, true, StringLookup.crr(215739), false, true, false, true);

	private SharedProperty ParameterProperty20 = new SharedProperty(StringLookup.crr(26813), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid09, null, true, StringLookup.crr(215616), false, true, false, true);

	private SharedProperty ParameterProperty21 = new SharedProperty(StringLookup.crr(26714), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid10, null, true, StringLookup.crr(215679), false, true, false, true);

	private SharedProperty ParameterProperty22 = new SharedProperty(StringLookup.crr(26869), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid08, null, true, StringLookup.crr(215587), false, true, false, true);

	public SharedProperty ParameterProperty23 = new SharedProperty(StringLookup.crr(27515), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid11, null, true, StringLookup.crr(216023), false, true, false, true);

	public SharedProperty ParameterProperty24 = new SharedProperty(StringLookup.crr(216062), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid15, null, true, StringLookup.crr(215951), false, true, false, true);

	public SharedProperty ParameterProperty25 = new SharedProperty(StringLookup.crr(215995), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid16, null, true, StringLookup.crr(215880), false, true, false, true);

	public SharedProperty ParameterProperty26 = new SharedProperty(StringLookup.crr(215905), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid13, null, true, StringLookup.crr(215930), false, true, false, true);

	public SharedProperty ParameterProperty27 = new SharedProperty(StringLookup.crr(215813), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid12, null, true, StringLookup.crr(215824), false, true, false, true);

	private SharedProperty ParameterProperty28 = new SharedProperty(StringLookup.crr(215842), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid14, null, true, StringLookup.crr(215930), false, true, false, true);

	/// <summary>
	/// GUIDs of 21 of the 22 properties that CreateExtendedParameters creates, leaving out only
	/// ParameterProperty35 (SharedParameterGuid23). For example, SharedParameterGuid32 belongs to
	/// ParameterProperty10 and SharedParameterGuid18 to ParameterProperty29. Values are parsed
	/// once, when the class is initialized, and the list is public, static and mutable.
	/// </summary>
	public static List<Guid> ParameterGuids = new List<Guid> {
		SharedParameterGuid32,
		SharedParameterGuid01,
		SharedParameterGuid11,
		SharedParameterGuid15,
		SharedParameterGuid16,
		SharedParameterGuid14,
		SharedParameterGuid13,
		SharedParameterGuid12,
		SharedParameterGuid02,
		SharedParameterGuid04,
		SharedParameterGuid36,
		SharedParameterGuid05,
		SharedParameterGuid06,
		SharedParameterGuid08,
		SharedParameterGuid07,
		SharedParameterGuid37,
		SharedParameterGuid38,
		SharedParameterGuid09,
		SharedParameterGuid10,
		SharedParameterGuid19,
		SharedParameterGuid18
	};

	/// <summary>
	/// Nine entries use the same lookup number as the first argument of ParameterProperty11, 12,
	/// 13, 17, 18, 22, 19, 20 and 21, in that order. The first entry matches no property here.
	/// </summary>
	public static List<string> ParameterNames = new List<string> {
		StringLookup.crr(30184),
		StringLookup.crr(25894),
		StringLookup.crr(27394),
		StringLookup.crr(27424),
		StringLookup.crr(26831),
		StringLookup.crr(26856),
		StringLookup.crr(26869),
		StringLookup.crr(26782),
		StringLookup.crr(26813),
		StringLookup.crr(26714)
	};

	/// <summary>
	/// Must run before any Create method, since they all read the static fields set here.
	/// </summary>
	public IfcSharedParameters(Document doc)
	{
		ActiveDocument = doc;
		// Building a second instance for another document overwrites these static fields, so
		// existing instances act on the new document too.
		ModelCategoryIds = new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories).GetCategoryIds().ToList();
		ModelCategoryIds.Add(new ElementId(BuiltInCategory.OST_CurtainWallPanels));
		// ToList copies the list, so adding project information next leaves ModelCategoryIds
		// without it.
		ProjectCategoryIds = ModelCategoryIds.ToList();
		ProjectCategoryIds.Add(new ElementId(BuiltInCategory.OST_ProjectInformation));
	}

	/// <summary>
	/// Binds ParameterProperty02 and ParameterProperty03 to the model categories and creates them
	/// together.
	/// </summary>
	public bool CreateInstanceParameters()
	{
		// No document or a family document returns false before any binding is changed.
		if (ActiveDocument == null || ActiveDocument.IsFamilyDocument)
		{
			return false;
		}
		// Each property gets its own copy of the list, so changing one binding later leaves the
		// other and the static list untouched.
		ParameterProperty02.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty03.BindingCategoryIds = ModelCategoryIds.ToList();
		// The third argument is a fixed prefix plus a new GUID, so it differs on every call, even
		// for two calls in a row.
		return parameterFactory.CreateParameterSetup(ActiveDocument, new List<SharedProperty> { ParameterProperty02, ParameterProperty03 }, StringLookup.crr(215870) + Guid.NewGuid().ToString());
	}

	/// <summary>
	/// Binds every given property to the model categories only and creates them in one setup call.
	/// Returns false for a missing or family document or an empty list; otherwise it returns the
	/// setup call's result.
	/// </summary>
	public bool CreateParametersFor(List<SharedProperty> properties)
	{
		if (ActiveDocument == null || ActiveDocument.IsFamilyDocument)
		{
			return false;
		}
		// A null list throws NullReferenceException here, after the document check.
		if (properties.Count == 0)
		{
			return false;
		}
		foreach (SharedProperty property in properties)
		{
			// Overwrites any earlier binding on the caller's objects. If ParameterProperty10 or
			// ParameterProperty11 is passed in, it loses the project categories that
			// CreateExtendedParameters gave it.
			property.BindingCategoryIds = ModelCategoryIds.ToList();
		}
		return parameterFactory.CreateParameterSetup(ActiveDocument, properties, StringLookup.crr(215236) + Guid.NewGuid().ToString());
	}

	/// <summary>
	/// Creates 22 properties in one setup call. ParameterProperty10 and 11 are bound to the project
	/// categories, the rest to the model categories. ParameterProperty29 and 30 are Yes/No.
	/// ParameterProperty29, 30 and 35 are static, so their bindings are shared with every instance.
	/// </summary>
	public bool CreateExtendedParameters()
	{
		if (ActiveDocument == null || ActiveDocument.IsFamilyDocument)
		{
			return false;
		}
		ParameterProperty10.BindingCategoryIds = ProjectCategoryIds.ToList();
		ParameterProperty11.BindingCategoryIds = ProjectCategoryIds.ToList();
		ParameterProperty23.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty24.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty25.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty12.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty13.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty14.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty19.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty15.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty16.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty27.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty26.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty28.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty17.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty18.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty20.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty21.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty22.BindingCategoryIds = ModelCategoryIds.ToList();
		// ParameterProperty35 is also created by CreateSpecialParameters, so running both methods
		// passes it to the factory twice.
		ParameterProperty35.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty29.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty30.BindingCategoryIds = ModelCategoryIds.ToList();
		// The list order differs from the assignment order above; the factory receives the
		// properties in this list's order.
		return parameterFactory.CreateParameterSetup(ActiveDocument, new List<SharedProperty> { ParameterProperty11, ParameterProperty10, ParameterProperty23, ParameterProperty24, ParameterProperty25, ParameterProperty12, ParameterProperty13, ParameterProperty14, ParameterProperty19, ParameterProperty15, ParameterProperty16, ParameterProperty27, ParameterProperty26, ParameterProperty28, ParameterProperty17, ParameterProperty18, ParameterProperty20, ParameterProperty21, ParameterProperty22, ParameterProperty35, ParameterProperty29, ParameterProperty30 }, StringLookup.crr(215253) + Guid.NewGuid().ToString());
	}

	/// <summary>
	/// Creates the static ParameterProperty31 to 35, all text types bound to the model categories,
	/// in one setup call.
	/// </summary>
	public bool CreateSpecialParameters()
	{
		if (ActiveDocument == null || ActiveDocument.IsFamilyDocument)
		{
			return false;
		}
		ParameterProperty31.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty33.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty34.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty35.BindingCategoryIds = ModelCategoryIds.ToList();
		ParameterProperty32.BindingCategoryIds = ModelCategoryIds.ToList();
		return parameterFactory.CreateParameterSetup(ActiveDocument, new List<SharedProperty> { ParameterProperty32, ParameterProperty31, ParameterProperty33, ParameterProperty34, ParameterProperty35 }, StringLookup.crr(215278) + Guid.NewGuid().ToString());
	}

	/// <summary>
	/// Static templates are initialized with the other static fields in textual order, after
	/// ParameterGuids and ParameterNames, when the class is first used. One object serves every
	/// instance, so a binding set through any instance is seen by all.
	/// </summary>
	private static SharedProperty ParameterProperty29 = new SharedProperty(StringLookup.crr(215294), SpecTypeId.Boolean.YesNo, GroupTypeId.Ifc, SharedParameterGuid18, null, false, StringLookup.crr(215183), true, true, false, true);

	private static SharedProperty ParameterProperty30 = new SharedProperty(StringLookup.crr(215185), SpecTypeId.Boolean.YesNo, GroupTypeId.Ifc, SharedParameterGuid19, null, true, StringLookup.crr(215210), true, true, false, true);

	private static SharedProperty ParameterProperty31 = new SharedProperty(StringLookup.crr(215216), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid21, null, true, StringLookup.crr(226350), true, true, false, true);

	private static SharedProperty ParameterProperty32 = new SharedProperty(StringLookup.crr(215105), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid22, null, true, StringLookup.crr(215109), true, true, false, true);

	private static SharedProperty ParameterProperty33 = new SharedProperty(StringLookup.crr(215141), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid20, null, true, StringLookup.crr(227882), true, true, false, true);

	private static SharedProperty ParameterProperty34 = new SharedProperty(StringLookup.crr(215159), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid24, null, true, StringLookup.crr(227366), true, true, false, true);

	private static SharedProperty ParameterProperty35 = new SharedProperty(StringLookup.crr(215065), SpecTypeId.String.Text, GroupTypeId.Ifc, SharedParameterGuid23, null, false, StringLookup.crr(215080), true, true, false, true);
}
