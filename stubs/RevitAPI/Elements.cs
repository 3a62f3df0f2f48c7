// Stand-in of the Revit API (RevitAPI.dll): the element classes ObvoLia uses.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class ProjectInfo : Element { }

	public class DesignOption : Element
	{
		public bool IsPrimary => Named("IsPrimary", 1) != 0;
	}

	public class Phase : Element { }

	public enum ElementOnPhaseStatus { None = 0, Past = 1, Existing = 2, Demolished = 3, New = 4, Temporary = 5, Future = 6 }

	public enum ModelUpdatesStatus { CurrentWithCentral = 0, NotYetInCentral = 1, DeletedInCentral = 2, UpdatedInCentral = 3 }

	/// <summary>Passes elements with the given status in the phase: "New" when created in it. An element
	/// whose model file names no phase was created in the first phase.</summary>
	public class ElementPhaseStatusFilter : ElementFilter
	{
		private readonly ElementId phaseId;
		private readonly ElementOnPhaseStatus status;
		public ElementPhaseStatusFilter(ElementId phaseId, ElementOnPhaseStatus phaseStatus) : base(false) { this.phaseId = phaseId; status = phaseStatus; }
		internal override bool Test(Element e)
		{
			// The first phase here is the one with the lowest id, not Revit's phase sequence.
			// Every status but New just means "not created in the phase", unlike Revit, which
			// tells Existing, Demolished, Temporary and the others apart.
			long first = e.Document.Elements.Values.OfType<Phase>().Select(p => p.Id.Value).DefaultIfEmpty(-1).Min();
			bool created = e.Named("PhaseCreated", first) == phaseId.Value;
			return status == ElementOnPhaseStatus.New ? created : !created;
		}
	}

	public class Level : Element
	{
		public double Elevation => Named("Elevation", 0.0);
		/// <summary>
		/// This equals Elevation in this stub, whereas Revit measures ProjectElevation from the
		/// project base point.
		/// </summary>
		public double ProjectElevation => Elevation;
	}

	public class Instance : Element { }
	public class HostObject : Element { }
	public class HostObjAttributes : ElementType
	{
		/// <summary>
		/// This is always null here, while Revit returns the layer structure for host types that
		/// have one.
		/// </summary>
		public virtual CompoundStructure GetCompoundStructure() => null;
	}
	public enum WallKind { Unknown = -1, Basic = 0, Curtain = 1, Stacked = 2 }
	public class Wall : HostObject
	{
		public Structure.StructuralWallUsage StructuralUsage => (Structure.StructuralWallUsage)Named("StructuralUsage", 0);
		public ElementId StackedWallOwnerId => HostElementId;
		public WallType WallType => Document.GetElement(TypeElementId) as WallType;
	}
	public enum WallFunction { Interior = 0, Exterior = 1, Foundation = 2, Retaining = 3, Soffit = 4, CoreShaft = 5 }
	public class WallType : HostObjAttributes
	{
		public WallKind Kind => (WallKind)Named("Kind", 0);
		public WallFunction Function => (WallFunction)Named("Function", 0);
		public double Width => Named("Width", 0.0);
	}
	public class Floor : HostObject { }
	public class FloorType : HostObjAttributes
	{
		public bool IsFoundationSlab => Named("IsFoundationSlab", 0) != 0;
	}
	public class WallFoundationType : HostObjAttributes { }
	public class CurtainSystemType : HostObjAttributes { }
	public class RoofBase : HostObject { }
	public class ExtrusionRoof : RoofBase { }
	public class FootPrintRoof : RoofBase { }
	public class RoofType : HostObjAttributes { }
	public class Ceiling : HostObject { }
	public class CeilingType : HostObjAttributes { }
	public class BuildingPadType : HostObjAttributes { }
	public class FamilyInstance : Instance
	{
		public FamilySymbol Symbol => Document.GetElement(TypeElementId) as FamilySymbol;
		public Element Host => Document.GetElement(HostElementId);
		public FamilyInstance SuperComponent => Document.GetElement(HostElementId) as FamilyInstance;
		/// <summary>
		/// This is non-null here only for an instance that hosts an electrical system or is a
		/// member of some system, unlike Revit, which gives MEP family instances a model whether or
		/// not they belong to a system.
		/// </summary>
		public MEPModel MEPModel => Document.Elements.Values.OfType<Electrical.ElectricalSystem>().Any(s => s.HostElementId == Id) ? new Electrical.ElectricalEquipment(this)
			: Document.Elements.Values.OfType<MEPSystem>().Any(s => s.MemberIds.Contains(Id)) ? new MEPModel(this) : null;
	}
	public class Panel : FamilyInstance { }
	public class MEPModel
	{
		internal readonly FamilyInstance owner;
		internal MEPModel(FamilyInstance owner) { this.owner = owner; }
		private IEnumerable<MEPSystem> Systems => owner.Document.Elements.Values.OfType<MEPSystem>().Where(s => s.MemberIds.Contains(owner.Id));
		public ISet<Electrical.ElectricalSystem> GetElectricalSystems() => new HashSet<Electrical.ElectricalSystem>(Systems.OfType<Electrical.ElectricalSystem>());
		public ConnectorManager ConnectorManager => new ConnectorManager(Systems);
	}
	/// <summary>One connector for each system the element belongs to.</summary>
	public class ConnectorManager
	{
		internal ConnectorManager(IEnumerable<MEPSystem> systems)
		{
			foreach (MEPSystem s in systems) Connectors.Add(new Connector(s));
		}
		public ConnectorSet Connectors { get; } = new ConnectorSet();
	}
	public class ConnectorSet : System.Collections.IEnumerable
	{
		private readonly List<Connector> items = new List<Connector>();
		internal void Add(Connector c) => items.Add(c);
		public int Size => items.Count;
		public System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
	}
	public class Connector
	{
		private readonly MEPSystem system;
		internal Connector(MEPSystem system) { this.system = system; }
		public MEPSystem MEPSystem => system;
		public Domain Domain => system is Mechanical.MechanicalSystem ? Domain.DomainHvac : system is Plumbing.PipingSystem ? Domain.DomainPiping
			: system is Electrical.ElectricalSystem ? Domain.DomainElectrical : Domain.DomainUndefined;
		public Mechanical.DuctSystemType DuctSystemType => (system as Mechanical.MechanicalSystem)?.SystemType ?? Mechanical.DuctSystemType.UndefinedSystemType;
	}
	public class Family : Element { }
	public class FamilySymbol : ElementType
	{
		public Family Family => Document.GetElement(HostElementId) as Family;
	}
	public class Material : Element
	{
		public ElementId SurfaceForegroundPatternId => new ElementId(Named("SurfaceForegroundPatternId", -1L));
		public int Transparency => Named("Transparency", 0);
	}
	public class FillPatternElement : Element { }
	public class FilledRegion : Element { }
	public class DirectShape : Element { }
	public class RevitLinkInstance : Instance
	{
		/// <summary>
		/// This is always null here, while Revit returns the linked document when the link is
		/// loaded.
		/// </summary>
		public Document GetLinkDocument() => null;
	}
	public enum LinkedFileStatus { Invalid = 0, Loaded = 1, NotFound = 2, Unloaded = 3 }
	public class ExternalFileReference
	{
		/// <summary>
		/// This is fixed at NotFound in this stub, whatever the state of the linked file, unlike
		/// Revit, which reports whether it is loaded, unloaded or missing.
		/// </summary>
		public LinkedFileStatus GetLinkedFileStatus() => LinkedFileStatus.NotFound;
	}
	public class RevitLinkType : ElementType
	{
		/// <summary>
		/// This is fixed at false, unlike Revit, which reports whether the link is unloaded for the
		/// current user only.
		/// </summary>
		public bool LocallyUnloaded => false;
		public bool IsExternalFileReference() => true;
		public ExternalFileReference GetExternalFileReference() => new ExternalFileReference();
	}
	public class MEPCurve : HostObject
	{
		public MEPSystem MEPSystem => Document.Elements.Values.OfType<MEPSystem>().FirstOrDefault(s => s.MemberIds.Contains(Id));
		public Level ReferenceLevel => Document.GetElement(LevelElementId) as Level;
	}
	public class SpatialElement : Element
	{
		public double Area => (double?)GetStored("b:" + (int)BuiltInParameter.HOST_AREA_COMPUTED)?.Value ?? 0.0;
	}
	public enum SpatialElementType { Room = 0, Area = 1, Space = 2 }
	public class AreaVolumeSettings
	{
		public static AreaVolumeSettings GetAreaVolumeSettings(Document doc) => new AreaVolumeSettings();
		/// <summary>
		/// This ignores both the document and the spatial type and always gives Finish, whereas
		/// Revit returns the boundary location set in the project's area and volume settings.
		/// </summary>
		public SpatialElementBoundaryLocation GetSpatialElementBoundaryLocation(SpatialElementType type) => SpatialElementBoundaryLocation.Finish;
	}
	public class Area : SpatialElement { }
	public enum Domain { DomainUndefined = 0, DomainHvac = 1, DomainElectrical = 2, DomainPiping = 3, DomainCableTrayConduit = 4 }
	public enum MEPSystemClassification { UndefinedSystemClassification = 0, SupplyAir = 1, ReturnAir = 2, ExhaustAir = 3, PowerCircuit = 10, DataCircuit = 11 }
	/// <summary>A system with its members (ids in the model file) and its base equipment (the host).</summary>
	public partial class MEPSystem : Element
	{
		internal List<ElementId> MemberIds = new List<ElementId>();
		public FamilyInstance BaseEquipment => Document.GetElement(HostElementId) as FamilyInstance;
		internal ElementSet Members
		{
			get
			{
				ElementSet set = new ElementSet();
				foreach (ElementId id in MemberIds) if (Document.GetElement(id) is Element e) set.Insert(e);
				return set;
			}
		}
	}
	public enum MaterialFunctionAssignment { None = 0, Structure = 1, Substrate = 2, Insulation = 3, Finish1 = 4, Finish2 = 5, Membrane = 100, StructuralDeck = 200 }
	public class CompoundStructureLayer
	{
		public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId) { Width = width; Function = function; MaterialId = materialId; }
		public double Width { get; }
		public MaterialFunctionAssignment Function { get; }
		public ElementId MaterialId { get; }
	}
	public class CompoundStructure
	{
		internal readonly List<CompoundStructureLayer> Layers = new List<CompoundStructureLayer>();
		internal int CoreFirst, CoreLast = -1;
		public IList<CompoundStructureLayer> GetLayers() => Layers.ToList();
		public int LayerCount => Layers.Count;
		public bool IsCoreLayer(int index) => index >= CoreFirst && index <= CoreLast;
		public double GetWidth() => Layers.Sum(l => l.Width);
		public ElementId GetMaterialId(int layerIndex) => Layers[layerIndex].MaterialId;
	}
	public class XYZ
	{
		public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public double DistanceTo(XYZ p) => System.Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y) + (Z - p.Z) * (Z - p.Z));
		public double DotProduct(XYZ p) => X * p.X + Y * p.Y + Z * p.Z;
		public double GetLength() => System.Math.Sqrt(DotProduct(this));
	}
	public class CurveLoop { }
	public class Face { }
	public class FaceArray
	{
		/// <summary>
		/// This throws for any index, so a solid here has no reachable faces, unlike Revit.
		/// </summary>
		public Face this[int index] => throw new System.IndexOutOfRangeException();
	}
	public class Solid : GeometryObject
	{
		public FaceArray Faces { get; } = new FaceArray();
	}
	public class PlanarFace : Face
	{
		/// <summary>
		/// This is always empty here, while Revit returns the face's edge loops.
		/// </summary>
		public IList<CurveLoop> GetEdgesAsCurveLoops() => new List<CurveLoop>();
	}
	public enum SpatialElementBoundaryLocation { Finish = 0, Center = 1, CoreBoundary = 2, CoreCenter = 3 }
	public class SpatialElementBoundaryOptions
	{
		public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	public class Room : SpatialElement { }
	public class Stairs : Element { }
	public class StairsRun : Element
	{
		public Stairs GetStairs() => Document.GetElement(HostElementId) as Stairs;
	}
	public class StairsLanding : Element
	{
		public Stairs GetStairs() => Document.GetElement(HostElementId) as Stairs;
	}
	public class Railing : Element
	{
		public ElementId HostId => HostElementId;
		public bool HasHost => HostElementId != ElementId.InvalidElementId;
	}
	public class ContinuousRail : Element
	{
		public ElementId HostRailingId => HostElementId;
	}
	public class TopRail : ContinuousRail { }
	public class HandRail : ContinuousRail { }
}

namespace Autodesk.Revit.DB.Mechanical
{
	public enum DuctSystemType { UndefinedSystemType = 0, SupplyAir = 1, ReturnAir = 2, ExhaustAir = 3, OtherAir = 4, Fitting = 5 }
	public class MechanicalSystem : MEPSystem
	{
		public DuctSystemType SystemType => (DuctSystemType)Named("SystemType", 0);
		public ElementSet DuctNetwork => Members;
	}
	public class Duct : MEPCurve { }
	public class DuctInsulation : Element { }
	public class Space : SpatialElement { }
}

namespace Autodesk.Revit.DB.Plumbing
{
	public enum PipeSystemType { UndefinedSystemType = 0, SupplyHydronic = 7, ReturnHydronic = 8, DomesticHotWater = 16, DomesticColdWater = 17, Sanitary = 18, OtherPipe = 21, FireProtectWet = 19 }
	public class PipingSystem : MEPSystem
	{
		public PipeSystemType SystemType => (PipeSystemType)Named("SystemType", 0);
		public ElementSet PipingNetwork => Members;
	}
	public class Pipe : MEPCurve { }
	public class PipeInsulation : Element { }
}

namespace Autodesk.Revit.DB.Electrical
{
	public enum ElectricalSystemType { UndefinedSystemType = 0, Data = 1, PowerCircuit = 2, PowerBalanced = 14, PowerUnBalanced = 15 }
	public class ElectricalEquipment : MEPModel
	{
		internal ElectricalEquipment(FamilyInstance owner) : base(owner) { }
		public ISet<ElectricalSystem> GetAssignedElectricalSystems() =>
			new HashSet<ElectricalSystem>(owner.Document.Elements.Values.OfType<ElectricalSystem>().Where(s => s.HostElementId == owner.Id));
	}
	public class ElectricalSystem : MEPSystem
	{
		public ElectricalSystemType SystemType => (ElectricalSystemType)Named("SystemType", (int)ElectricalSystemType.PowerCircuit);
		public string CircuitNumber => GetStored("b:" + (int)BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER)?.Value as string ?? "";
		public ElementSet Elements => Members;
	}
	public class Wire : MEPCurve { }
	public class CableTrayConduitBase : MEPCurve { }
}

namespace Autodesk.Revit.DB.Structure
{
	public enum StructuralWallUsage { NonBearing = 0, Bearing = 1, Shear = 2, Combined = 3 }
	public class Rebar : Element
	{
		public ElementId GetHostId() => HostElementId;
	}
	public class RebarInSystem : Element
	{
		public ElementId GetHostId() => HostElementId;
	}
	public class AreaReinforcement : Element
	{
		public ElementId GetHostId() => HostElementId;
	}
	public class FabricSheet : Element
	{
		public ElementId HostId => HostElementId;
	}
	public class Truss : Element { }
}

namespace Autodesk.Revit.DB.IFC
{
	public static class ExporterIFCUtils
	{
		/// <summary>Room boundaries need geometry, which this stand-in does not keep.</summary>
		public static IList<CurveLoop> GetRoomBoundaryAsCurveLoopArray(SpatialElement spatialElement, SpatialElementBoundaryOptions options, bool use3DExtrusion) =>
			throw new Exceptions.InvalidOperationException("The element has no boundary geometry.");
	}
}
namespace Autodesk.Revit.DB.Visual { internal static class NamespaceMarker { } }
namespace Autodesk.IFC { internal static class NamespaceMarker { } }
