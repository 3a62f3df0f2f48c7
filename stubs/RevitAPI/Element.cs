// Stand-in of the Revit API (RevitAPI.dll): elements and their parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
	/// <summary>A stored parameter value: the key is "b:N" (built-in), "g:GUID" (shared) or "n:Name".</summary>
	internal class StoredValue
	{
		public StorageType Type;
		public object Value;
		public bool ReadOnly;
		public string Name;
	}

	public class Element
	{
		internal readonly Dictionary<string, StoredValue> Values = new Dictionary<string, StoredValue>();
		internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
		internal bool Deleted;
		internal ElementId CategoryId = ElementId.InvalidElementId;
		internal ElementId TypeElementId = ElementId.InvalidElementId;
		internal ElementId LevelElementId = ElementId.InvalidElementId;
		internal ElementId HostElementId = ElementId.InvalidElementId;
		private string name = "";

		public Document Document { get; internal set; }
		public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
		/// <summary>
		/// UniqueId is built from the element id alone in this stub. Revit's UniqueId instead
		/// combines a GUID with the id.
		/// </summary>
		public string UniqueId => "obvolia-" + Id.Value.ToString("D8");
		public bool IsValidObject => !Deleted;
		public ElementId LevelId => LevelElementId;

		public virtual string Name
		{
			get => name;
			set
			{
				string old = name;
				if (Document != null) Document.Changed(() => name = old);
				name = value;
			}
		}

		internal void SetNameQuietly(string value) => name = value ?? "";

		public Category Category => CategoryId == ElementId.InvalidElementId || Document == null ? null : Category.GetCategory(Document, CategoryId);

		public ElementId GetTypeId() => TypeElementId;

		/// <summary>
		/// This is always the invalid workset id here, whereas Revit reports the workset the
		/// element belongs to in a workshared model.
		/// </summary>
		public WorksetId WorksetId => WorksetId.InvalidWorksetId;

		public DesignOption DesignOption => Document?.GetElement(new ElementId(Named("DesignOption", -1L))) as DesignOption;

		/// <summary>The elements hosted by this one (doors in a wall, ...) that pass the filter.</summary>
		public IList<ElementId> GetDependentElements(ElementFilter filter) =>
			Document.Elements.Values.Where(e => e.HostElementId == Id && (filter == null || filter.Passes(e))).Select(e => e.Id).ToList();

		public Parameter get_Parameter(BuiltInParameter parameterId)
		{
			if (parameterId == BuiltInParameter.INVALID) return null;
			return AllParameters().FirstOrDefault(p => p.BuiltIn == parameterId);
		}

		public Parameter get_Parameter(Guid guid) => AllParameters().FirstOrDefault(p => p.IsShared && p.GUID == guid);

		public Parameter get_Parameter(Definition definition) =>
			definition is ExternalDefinition ed ? get_Parameter(ed.GUID)
			: definition is InternalDefinition id && id.BuiltInParameter != BuiltInParameter.INVALID ? get_Parameter(id.BuiltInParameter)
			: LookupParameter(definition?.Name);

		public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);

		public IList<Parameter> GetParameters(string name) => AllParameters().Where(p => p.Definition.Name == name).ToList();

		public IList<Parameter> GetOrderedParameters() => AllParameters().ToList();

		public ParameterSet Parameters
		{
			get
			{
				ParameterSet set = new ParameterSet();
				foreach (Parameter p in AllParameters()) set.Insert(p);
				return set;
			}
		}

		/// <summary>The parameters this element has: the built-in ones it computes or holds, and the
		/// shared parameters bound to its category.</summary>
		internal IEnumerable<Parameter> AllParameters()
		{
			if (CategoryId != ElementId.InvalidElementId)
			{
				yield return Parameter.Computed(this, BuiltInParameter.ELEM_CATEGORY_PARAM, StorageType.ElementId, CategoryId);
			}
			if (TypeElementId != ElementId.InvalidElementId)
			{
				yield return Parameter.Computed(this, BuiltInParameter.ELEM_TYPE_PARAM, StorageType.ElementId, TypeElementId);
				yield return Parameter.Computed(this, BuiltInParameter.ELEM_FAMILY_PARAM, StorageType.ElementId, TypeElementId);
				yield return Parameter.Computed(this, BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, StorageType.ElementId, TypeElementId);
			}
			// A shared parameter's key comes from a binding to the element's category, or from a
			// value the element holds.
			foreach (string key in DefaultKeys().Concat(Values.Keys).Distinct().ToList())
			{
				Parameter p = Parameter.Stored(this, key);
				if (p != null) yield return p;
			}
		}

		private IEnumerable<string> DefaultKeys()
		{
			if (Document == null || CategoryId == ElementId.InvalidElementId) yield break;
			Category cat = Category;
			if (cat != null && cat.CategoryType == CategoryType.Model)
			{
				if (this is ElementType)
				{
					foreach (BuiltInParameter b in new[] { BuiltInParameter.UNIFORMAT_CODE, BuiltInParameter.KEYNOTE_PARAM, BuiltInParameter.OMNICLASS_CODE,
						BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, BuiltInParameter.ALL_MODEL_DESCRIPTION, BuiltInParameter.ALL_MODEL_MODEL,
						BuiltInParameter.ALL_MODEL_MANUFACTURER, BuiltInParameter.IFC_TYPE_GUID })
						yield return "b:" + (int)b;
				}
				else
				{
					yield return "b:" + (int)BuiltInParameter.ALL_MODEL_MARK;
					yield return "b:" + (int)BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS;
					yield return "b:" + (int)BuiltInParameter.IFC_GUID;
				}
			}
			foreach (Guid g in Document.ParameterBindings.GuidsBoundTo(this))
				yield return "g:" + g;
		}

		/// <summary>A value the model file gives an element under a plain name ("n:Name").</summary>
		internal T Named<T>(string name, T fallback) => Values.TryGetValue("n:" + name, out StoredValue v) && v.Value != null ? (T)Convert.ChangeType(v.Value, typeof(T)) : fallback;

		internal StoredValue GetStored(string key) => Values.TryGetValue(key, out StoredValue v) ? v : null;

		internal void SetStored(string key, StorageType type, object value)
		{
			StoredValue old = GetStored(key);
			Document?.Changed(() => { if (old == null) Values.Remove(key); else Values[key] = old; });
			Values[key] = new StoredValue { Type = type, Value = value, ReadOnly = old?.ReadOnly ?? false, Name = old?.Name };
		}

		public Entity GetEntity(Schema schema) =>
			schema != null && Entities.TryGetValue(schema.GUID, out Entity e) ? e.Copy() : new Entity();

		public void SetEntity(Entity entity)
		{
			Guid guid = entity.Schema.GUID;
			Entities.TryGetValue(guid, out Entity old);
			Document.Changed(() => { if (old == null) Entities.Remove(guid); else Entities[guid] = old; });
			Entities[guid] = entity.Copy();
		}

		public IList<Guid> GetEntitySchemaGuids() => Entities.Keys.ToList();

		/// <summary>
		/// This always gives null in this stub, unlike Revit, which returns the element's geometry
		/// for elements that have any.
		/// </summary>
		public virtual GeometryElement get_Geometry(Options options) => null;

		/// <summary>
		/// The returnPaintMaterials flag is ignored here, while Revit uses it to choose between
		/// painted and non-painted materials. The stub instead collects every element-id value on
		/// the element that points at a Material.
		/// </summary>
		public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
			Values.Values.Where(v => v.Type == StorageType.ElementId && v.Value is ElementId m && Document?.GetElement(m) is Material).Select(v => (ElementId)v.Value).Distinct().ToList();
	}

	public class ElementType : Element
	{
		public string FamilyName { get; internal set; } = "";
	}

	public class Parameter
	{
		private readonly Element element;
		private readonly string key;
		private readonly StorageType computedType;
		private readonly object computedValue;

		private Parameter(Element element, string key, Definition definition, StorageType type, object value)
		{
			this.element = element;
			this.key = key;
			Definition = definition;
			computedType = type;
			computedValue = value;
		}

		internal static Parameter Computed(Element e, BuiltInParameter bip, StorageType type, object value) =>
			new Parameter(e, null, new InternalDefinition(LabelUtils.GetLabelFor(bip), bip, SpecTypeId.String.Text), type, value);

		internal static Parameter Stored(Element e, string key)
		{
			StoredValue v = e.GetStored(key);
			if (key.StartsWith("b:"))
			{
				BuiltInParameter bip = (BuiltInParameter)int.Parse(key.Substring(2));
				return new Parameter(e, key, new InternalDefinition(v?.Name ?? LabelUtils.GetLabelFor(bip), bip, SpecFor(v?.Type ?? StorageType.String)), StorageType.None, null);
			}
			if (key.StartsWith("g:"))
			{
				Guid guid = new Guid(key.Substring(2));
				SharedParameterElement spe = e.Document == null ? null : SharedParameterElement.Lookup(e.Document, guid);
				InternalDefinition def = spe?.GetDefinition() ?? new InternalDefinition(v?.Name ?? guid.ToString(), BuiltInParameter.INVALID, SpecFor(v?.Type ?? StorageType.String)) { SharedGuid = guid };
				return new Parameter(e, key, def, StorageType.None, null);
			}
			return new Parameter(e, key, new InternalDefinition(key.Substring(2), BuiltInParameter.INVALID, SpecFor(v?.Type ?? StorageType.String)), StorageType.None, null);
		}

		internal static ForgeTypeId SpecFor(StorageType t) =>
			t == StorageType.Integer ? SpecTypeId.Int.Integer : t == StorageType.Double ? SpecTypeId.Number : SpecTypeId.String.Text;

		internal static StorageType StorageFor(ForgeTypeId spec) =>
			spec == SpecTypeId.Int.Integer || spec == SpecTypeId.Boolean.YesNo ? StorageType.Integer
			: spec == SpecTypeId.String.Text || spec is null ? StorageType.String : StorageType.Double;

		internal BuiltInParameter BuiltIn => (Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;

		public Definition Definition { get; }
		public Element Element => element;
		public bool IsShared => (Definition as InternalDefinition)?.SharedGuid != null;
		public Guid GUID => (Definition as InternalDefinition)?.SharedGuid ?? throw new Exceptions.InvalidOperationException("The parameter is not a shared parameter.");
		public ElementId Id => IsShared && element.Document != null && SharedParameterElement.Lookup(element.Document, GUID) is SharedParameterElement spe ? spe.Id
			: new ElementId((long)BuiltIn);

		public StorageType StorageType => key == null ? computedType
			: element.GetStored(key)?.Type ?? StorageFor(Definition.GetDataType());

		public bool IsReadOnly => key == null || (element.GetStored(key)?.ReadOnly ?? false);

		public bool HasValue
		{
			get
			{
				object v = RawValue;
				return v != null && !(v is string s && s.Length == 0);
			}
		}

		private object RawValue => key == null ? computedValue : element.GetStored(key)?.Value;

		public string AsString()
		{
			if (StorageType != StorageType.String) return null;
			return RawValue as string ?? (key == null ? null : "");
		}

		public int AsInteger() => StorageType == StorageType.Integer && RawValue != null ? Convert.ToInt32(RawValue) : 0;

		public double AsDouble() => StorageType == StorageType.Double && RawValue != null ? Convert.ToDouble(RawValue) : 0.0;

		public ElementId AsElementId() => StorageType == StorageType.ElementId ? RawValue as ElementId ?? ElementId.InvalidElementId : ElementId.InvalidElementId;

		/// <summary>The value as Revit shows it: names for ids, "Yes"/"No", numbers as text.</summary>
		public string AsValueString()
		{
			switch (StorageType)
			{
				case StorageType.String: return AsString();
				case StorageType.Integer:
					return Definition.GetDataType() == SpecTypeId.Boolean.YesNo ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString();
				// Doubles come out as the raw stored number in invariant culture, whereas Revit
				// formats them with the project's display units.
				case StorageType.Double: return HasValue ? AsDouble().ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
				case StorageType.ElementId:
					ElementId id = AsElementId();
					if (BuiltIn == BuiltInParameter.ELEM_CATEGORY_PARAM) return Category.GetCategory(element.Document, id)?.Name;
					Element target = element.Document?.GetElement(id);
					if (target is ElementType et)
					{
						if (BuiltIn == BuiltInParameter.ELEM_FAMILY_PARAM) return et.FamilyName;
						if (BuiltIn == BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM) return et.FamilyName + ": " + et.Name;
					}
					return target?.Name ?? "";
			}
			return null;
		}

		public bool Set(string value) => SetValue(StorageType.String, value);
		public bool Set(int value) => SetValue(StorageType.Integer, value);
		public bool Set(double value) => SetValue(StorageType.Double, value);
		public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

		private bool SetValue(StorageType type, object value)
		{
			if (IsReadOnly) throw new Exceptions.InvalidOperationException("The parameter is read-only.");
			if (type != StorageType) throw new Exceptions.ArgumentException("The type of the value does not match the parameter's storage type.");
			element.SetStored(key, type, value);
			return true;
		}
	}

	public class ParameterSet : System.Collections.IEnumerable
	{
		private readonly List<Parameter> items = new List<Parameter>();
		public int Size => items.Count;
		public bool IsEmpty => items.Count == 0;
		public bool Insert(Parameter p) { items.Add(p); return true; }
		public System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
	}

	public class ElementSet : System.Collections.IEnumerable
	{
		private readonly List<Element> items = new List<Element>();
		public int Size => items.Count;
		public bool IsEmpty => items.Count == 0;
		public bool Insert(Element e) { items.Add(e); return true; }
		public System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
	}

	public class Options
	{
		public View View { get; set; }
		public bool IncludeNonVisibleObjects { get; set; }
	}

	public class GeometryElement : IEnumerable<GeometryObject>
	{
		/// <summary>
		/// This is always empty here. Revit's geometry element enumerates the element's solids,
		/// curves and instances.
		/// </summary>
		public IEnumerator<GeometryObject> GetEnumerator() => Enumerable.Empty<GeometryObject>().GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class GeometryObject { }
}
