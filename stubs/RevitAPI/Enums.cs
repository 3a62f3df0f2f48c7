// Stand-in of the Revit API (RevitAPI.dll): the enums ObvoLia uses, with Revit's integer values
// (the code casts raw numbers and stores them in settings), and their English labels.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	/// <summary>
	/// Only these members exist here, while Revit's BuiltInCategory has many more, so casting
	/// another Revit category number to this enum gives a value with no name.
	/// </summary>
	public enum BuiltInCategory
	{
		INVALID = -1,
		OST_Walls = -2000011, OST_Windows = -2000014, OST_Doors = -2000023, OST_Floors = -2000032,
		OST_Roofs = -2000035, OST_Ceilings = -2000038, OST_Furniture = -2000080, OST_Columns = -2000100,
		OST_Stairs = -2000120, OST_StairsRailing = -2000126, OST_GenericModel = -2000151, OST_Rooms = -2000160,
		OST_CurtainWallPanels = -2000170, OST_CurtainWallMullions = -2000171, OST_Ramps = -2000180,
		OST_Levels = -2000240, OST_CurtaSystem = -2000340, OST_Materials = -2000700, OST_Casework = -2001000,
		OST_ElectricalEquipment = -2001040, OST_ElectricalFixtures = -2001060, OST_FurnitureSystems = -2001100,
		OST_LightingFixtures = -2001120, OST_MechanicalEquipment = -2001140, OST_PlumbingFixtures = -2001160,
		OST_StructuralFoundation = -2001300, OST_StructuralFraming = -2001320, OST_StructuralFramingSystem = -2001327,
		OST_StructuralColumns = -2001330, OST_Topography = -2001340, OST_SpecialityEquipment = -2001350,
		OST_RvtLinks = -2001352, OST_Planting = -2001360, OST_DetailComponents = -2002000, OST_Sheets = -2003100,
		OST_ProjectInformation = -2003101, OST_Areas = -2003200, OST_Mass = -2003400, OST_MEPSpaces = -2003600,
		OST_VolumeOfInterest = -2006000,
		OST_DuctCurves = -2008000, OST_DuctFitting = -2008010, OST_DuctTerminal = -2008013, OST_DuctSystem = -2008015,
		OST_DuctAccessory = -2008016, OST_FlexDuctCurves = -2008020, OST_ElectricalCircuit = -2008037, OST_Wire = -2008039,
		OST_PipingSystem = -2008043, OST_PipeCurves = -2008044, OST_PipeFitting = -2008049, OST_FlexPipeCurves = -2008050,
		OST_PipeAccessory = -2008055, OST_SecurityDevices = -2008079, OST_CommunicationDevices = -2008081,
		OST_DataDevices = -2008083, OST_FireAlarmDevices = -2008085, OST_LightingDevices = -2008087,
		OST_Sprinklers = -2008099, OST_HVAC_Zones = -2008107, OST_CableTrayFitting = -2008126,
		OST_ConduitFitting = -2008128, OST_CableTray = -2008130, OST_Conduit = -2008132,
		OST_Rebar = -2009000, OST_AreaRein = -2009003, OST_PathRein = -2009009, OST_FabricAreas = -2009013,
		OST_FabricReinforcement = -2009016,
	}

	/// <summary>
	/// Only these members exist here, while Revit's BuiltInParameter has many more, so casting
	/// another Revit parameter number to this enum gives a value with no name.
	/// </summary>
	public enum BuiltInParameter
	{
		INVALID = -1,
		COARSE_SCALE_FILL_PATTERN_COLOR = -1001006,
		WALL_BASE_CONSTRAINT = -1001107,
		ALL_MODEL_MARK = -1001203,
		DOOR_FIRE_RATING = -1001206,
		DOOR_HEIGHT = -1001301,
		FUNCTION_PARAM = -1001369,
		INSTANCE_REFERENCE_LEVEL_PARAM = -1001383,
		ALL_MODEL_DESCRIPTION = -1001405,
		FAMILY_LEVEL_PARAM = -1001350,
		FAMILY_BASE_LEVEL_PARAM = -1001351,
		ROOF_BASE_LEVEL_PARAM = -1001178,
		STRUCTURAL_MATERIAL_PARAM = -1001596,
		ELEM_TYPE_PARAM = -1002050,
		ELEM_FAMILY_PARAM = -1002051,
		ELEM_FAMILY_AND_TYPE_PARAM = -1002052,
		ELEM_PARTITION_PARAM = -1002067,
		UNIFORMAT_CODE = -1002500,
		STAIRS_BASE_LEVEL_PARAM = -1007200,
		LEVEL_IS_STRUCTURAL = -1007111,
		ALL_MODEL_TYPE_COMMENTS = -1010103,
		ALL_MODEL_MODEL = -1010105,
		ALL_MODEL_INSTANCE_COMMENTS = -1010106,
		ALL_MODEL_MANUFACTURER = -1010109,
		HOST_AREA_COMPUTED = -1012805,
		TRUSS_BUILDINGPAD = -1013320,
		IFC_GUID = -1019000,
		IFC_TYPE_GUID = -1019001,
		RBS_ELEC_PANEL_NAME = -1140078,
		RBS_ELEC_CIRCUIT_PREFIX_SEPARATOR = -1140085,
		RBS_ELEC_CIRCUIT_PREFIX = -1140086,
		RBS_ELEC_CIRCUIT_NAMING = -1140087,
		RBS_ELEC_CIRCUIT_NUMBER = -1140103,
		RBS_ELEC_CIRCUIT_NAME = -1140104,
		RBS_SYSTEM_NAME_PARAM = -1140128,
		RBS_SYSTEM_CLASSIFICATION_PARAM = -1140324,
		ELEM_CATEGORY_PARAM = -1140362,
		KEYNOTE_PARAM = -1140400,
		OMNICLASS_CODE = -1140422,
		DISTRIBUTION_SYSTEM_CLASSIFICATION = -1140500,
		FABRICATION_PART_DESCRIPTION = -1140900,
	}

	public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

	public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2, Internal = 3, AnalyticalModel = 4 }

	public static class LabelUtils
	{
		internal static readonly Dictionary<BuiltInCategory, string> CategoryLabels = new Dictionary<BuiltInCategory, string>
		{
			{ BuiltInCategory.OST_Walls, "Walls" }, { BuiltInCategory.OST_Windows, "Windows" }, { BuiltInCategory.OST_Doors, "Doors" },
			{ BuiltInCategory.OST_Floors, "Floors" }, { BuiltInCategory.OST_Roofs, "Roofs" }, { BuiltInCategory.OST_Ceilings, "Ceilings" },
			{ BuiltInCategory.OST_Furniture, "Furniture" }, { BuiltInCategory.OST_Columns, "Columns" }, { BuiltInCategory.OST_Stairs, "Stairs" },
			{ BuiltInCategory.OST_StairsRailing, "Railings" }, { BuiltInCategory.OST_GenericModel, "Generic Models" },
			{ BuiltInCategory.OST_Rooms, "Rooms" }, { BuiltInCategory.OST_CurtainWallPanels, "Curtain Panels" },
			{ BuiltInCategory.OST_CurtainWallMullions, "Curtain Wall Mullions" }, { BuiltInCategory.OST_Ramps, "Ramps" },
			{ BuiltInCategory.OST_Levels, "Levels" }, { BuiltInCategory.OST_CurtaSystem, "Curtain Systems" },
			{ BuiltInCategory.OST_Materials, "Materials" }, { BuiltInCategory.OST_Casework, "Casework" },
			{ BuiltInCategory.OST_ElectricalEquipment, "Electrical Equipment" }, { BuiltInCategory.OST_ElectricalFixtures, "Electrical Fixtures" },
			{ BuiltInCategory.OST_FurnitureSystems, "Furniture Systems" }, { BuiltInCategory.OST_LightingFixtures, "Lighting Fixtures" },
			{ BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment" }, { BuiltInCategory.OST_PlumbingFixtures, "Plumbing Fixtures" },
			{ BuiltInCategory.OST_StructuralFoundation, "Structural Foundations" }, { BuiltInCategory.OST_StructuralFraming, "Structural Framing" },
			{ BuiltInCategory.OST_StructuralFramingSystem, "Structural Beam Systems" }, { BuiltInCategory.OST_StructuralColumns, "Structural Columns" },
			{ BuiltInCategory.OST_Topography, "Topography" }, { BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment" },
			{ BuiltInCategory.OST_RvtLinks, "RVT Links" }, { BuiltInCategory.OST_Planting, "Planting" },
			{ BuiltInCategory.OST_DetailComponents, "Detail Items" }, { BuiltInCategory.OST_Sheets, "Sheets" },
			{ BuiltInCategory.OST_ProjectInformation, "Project Information" }, { BuiltInCategory.OST_Areas, "Areas" },
			{ BuiltInCategory.OST_Mass, "Mass" }, { BuiltInCategory.OST_MEPSpaces, "Spaces" },
			{ BuiltInCategory.OST_VolumeOfInterest, "Scope Boxes" }, { BuiltInCategory.OST_DuctCurves, "Ducts" },
			{ BuiltInCategory.OST_DuctFitting, "Duct Fittings" }, { BuiltInCategory.OST_DuctTerminal, "Air Terminals" },
			{ BuiltInCategory.OST_DuctSystem, "Duct Systems" }, { BuiltInCategory.OST_DuctAccessory, "Duct Accessories" },
			{ BuiltInCategory.OST_FlexDuctCurves, "Flex Ducts" }, { BuiltInCategory.OST_ElectricalCircuit, "Electrical Circuits" },
			{ BuiltInCategory.OST_Wire, "Wires" }, { BuiltInCategory.OST_PipingSystem, "Piping Systems" },
			{ BuiltInCategory.OST_PipeCurves, "Pipes" }, { BuiltInCategory.OST_PipeFitting, "Pipe Fittings" },
			{ BuiltInCategory.OST_FlexPipeCurves, "Flex Pipes" }, { BuiltInCategory.OST_PipeAccessory, "Pipe Accessories" },
			{ BuiltInCategory.OST_SecurityDevices, "Security Devices" }, { BuiltInCategory.OST_CommunicationDevices, "Communication Devices" },
			{ BuiltInCategory.OST_DataDevices, "Data Devices" }, { BuiltInCategory.OST_FireAlarmDevices, "Fire Alarm Devices" },
			{ BuiltInCategory.OST_LightingDevices, "Lighting Devices" }, { BuiltInCategory.OST_Sprinklers, "Sprinklers" },
			{ BuiltInCategory.OST_HVAC_Zones, "HVAC Zones" }, { BuiltInCategory.OST_CableTrayFitting, "Cable Tray Fittings" },
			{ BuiltInCategory.OST_ConduitFitting, "Conduit Fittings" }, { BuiltInCategory.OST_CableTray, "Cable Trays" },
			{ BuiltInCategory.OST_Conduit, "Conduits" }, { BuiltInCategory.OST_Rebar, "Structural Rebar" },
			{ BuiltInCategory.OST_AreaRein, "Structural Area Reinforcement" }, { BuiltInCategory.OST_PathRein, "Structural Path Reinforcement" },
			{ BuiltInCategory.OST_FabricAreas, "Structural Fabric Areas" }, { BuiltInCategory.OST_FabricReinforcement, "Structural Fabric Reinforcement" },
		};

		internal static readonly Dictionary<BuiltInParameter, string> ParameterLabels = new Dictionary<BuiltInParameter, string>
		{
			{ BuiltInParameter.COARSE_SCALE_FILL_PATTERN_COLOR, "Coarse Scale Fill Color" }, { BuiltInParameter.WALL_BASE_CONSTRAINT, "Base Constraint" },
			{ BuiltInParameter.ALL_MODEL_MARK, "Mark" }, { BuiltInParameter.DOOR_FIRE_RATING, "Fire Rating" },
			{ BuiltInParameter.DOOR_HEIGHT, "Height" }, { BuiltInParameter.FUNCTION_PARAM, "Function" },
			{ BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, "Reference Level" }, { BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description" },
			{ BuiltInParameter.FAMILY_LEVEL_PARAM, "Level" }, { BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, "Base Level" },
			{ BuiltInParameter.ROOF_BASE_LEVEL_PARAM, "Base Level" }, { BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, "Structural Material" },
			{ BuiltInParameter.ELEM_TYPE_PARAM, "Type" }, { BuiltInParameter.ELEM_FAMILY_PARAM, "Family" },
			{ BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, "Family and Type" }, { BuiltInParameter.ELEM_PARTITION_PARAM, "Workset" },
			{ BuiltInParameter.UNIFORMAT_CODE, "Assembly Code" }, { BuiltInParameter.STAIRS_BASE_LEVEL_PARAM, "Base Level" },
			{ BuiltInParameter.LEVEL_IS_STRUCTURAL, "Structural" }, { BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, "Type Comments" },
			{ BuiltInParameter.ALL_MODEL_MODEL, "Model" }, { BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, "Comments" },
			{ BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer" }, { BuiltInParameter.HOST_AREA_COMPUTED, "Area" },
			{ BuiltInParameter.TRUSS_BUILDINGPAD, "Building Pad" }, { BuiltInParameter.IFC_GUID, "IfcGUID" },
			{ BuiltInParameter.IFC_TYPE_GUID, "Type IfcGUID" }, { BuiltInParameter.RBS_ELEC_PANEL_NAME, "Panel Name" },
			{ BuiltInParameter.RBS_ELEC_CIRCUIT_PREFIX_SEPARATOR, "Circuit Prefix Separator" }, { BuiltInParameter.RBS_ELEC_CIRCUIT_PREFIX, "Circuit Prefix" },
			{ BuiltInParameter.RBS_ELEC_CIRCUIT_NAMING, "Circuit Naming" }, { BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER, "Circuit Number" },
			{ BuiltInParameter.RBS_ELEC_CIRCUIT_NAME, "Load Name" }, { BuiltInParameter.RBS_SYSTEM_NAME_PARAM, "System Name" },
			{ BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification" }, { BuiltInParameter.ELEM_CATEGORY_PARAM, "Category" },
			{ BuiltInParameter.KEYNOTE_PARAM, "Keynote" }, { BuiltInParameter.OMNICLASS_CODE, "OmniClass Number" },
			{ BuiltInParameter.DISTRIBUTION_SYSTEM_CLASSIFICATION, "Distribution System" }, { BuiltInParameter.FABRICATION_PART_DESCRIPTION, "Description" },
		};

		/// <summary>
		/// Revit gives the category's label in the language of the session; this stub always gives
		/// the fixed English label from CategoryLabels. For a value missing from that table it
		/// gives the enum's name, or the bare number when the value is not a member.
		/// </summary>
		public static string GetLabelFor(BuiltInCategory category) =>
			CategoryLabels.TryGetValue(category, out string label) ? label : category.ToString();

		/// <summary>
		/// Revit gives the parameter's label in the language of the session; this stub always gives
		/// the fixed English label from ParameterLabels. For a value missing from that table it
		/// gives the enum's name, or the bare number when the value is not a member.
		/// </summary>
		public static string GetLabelFor(BuiltInParameter parameter) =>
			ParameterLabels.TryGetValue(parameter, out string label) ? label : parameter.ToString();
	}
}
