// Stand-in of the Revit API (RevitAPI.dll): categories, definitions and parameter bindings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class Category
	{
		private static readonly HashSet<BuiltInCategory> NoBoundParameters = new HashSet<BuiltInCategory>
		{
			BuiltInCategory.OST_Levels, BuiltInCategory.OST_Materials, BuiltInCategory.OST_VolumeOfInterest,
			BuiltInCategory.OST_RvtLinks, BuiltInCategory.OST_HVAC_Zones,
		};

		private static readonly HashSet<BuiltInCategory> Annotation = new HashSet<BuiltInCategory>
		{
			BuiltInCategory.OST_Sheets, BuiltInCategory.OST_VolumeOfInterest,
		};

		internal Category(BuiltInCategory bic)
		{
			BuiltInCategory = bic;
			Id = new ElementId(bic);
			Name = LabelUtils.GetLabelFor(bic);
		}

		public ElementId Id { get; }
		public string Name { get; }
		public BuiltInCategory BuiltInCategory { get; }
		public bool AllowsBoundParameters => !NoBoundParameters.Contains(BuiltInCategory);
		/// <summary>
		/// Every category outside the Annotation set counts as Model in this stub, while Revit also
		/// reports Annotation for many other categories, such as tags and dimensions.
		/// </summary>
		public CategoryType CategoryType => Annotation.Contains(BuiltInCategory) ? CategoryType.Annotation : CategoryType.Model;

		private static readonly Dictionary<BuiltInCategory, Category> All = new Dictionary<BuiltInCategory, Category>();

		internal static Category Of(BuiltInCategory bic)
		{
			if ((long)bic >= -1) return null;
			lock (All)
			{
				if (!All.TryGetValue(bic, out Category c)) All[bic] = c = new Category(bic);
				return c;
			}
		}

		public static Category GetCategory(Document doc, ElementId categoryId) =>
			categoryId is null ? null : Of((BuiltInCategory)categoryId.Value);

		public static Category GetCategory(Document doc, BuiltInCategory categoryId) => Of(categoryId);
	}

	public class Categories : IEnumerable<Category>
	{
		internal Categories(Document doc) { }

		public Category get_Item(BuiltInCategory bic) => Category.Of(bic);

		public Category get_Item(string name) => this.FirstOrDefault(c => c.Name == name);

		public int Size => this.Count();

		public IEnumerator<Category> GetEnumerator() =>
			LabelUtils.CategoryLabels.Keys.Select(Category.Of).GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class CategorySet : IEnumerable<Category>
	{
		private readonly List<Category> items = new List<Category>();
		public int Size => items.Count;
		public bool IsEmpty => items.Count == 0;
		public bool Insert(Category c)
		{
			if (c == null || items.Any(x => x.Id == c.Id)) return false;
			items.Add(c);
			return true;
		}
		public bool Contains(Category c) => c != null && items.Any(x => x.Id == c.Id);
		public IEnumerator<Category> GetEnumerator() => items.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class Definition
	{
		protected Definition(string name, ForgeTypeId spec) { Name = name; Spec = spec ?? SpecTypeId.String.Text; }
		public string Name { get; internal set; }
		internal ForgeTypeId Spec;
		public ForgeTypeId GetDataType() => Spec;
		/// <summary>
		/// Always gives the IFC group in this stub, whatever group the parameter was bound under;
		/// Revit returns the definition's actual parameter group.
		/// </summary>
		public ForgeTypeId GetGroupTypeId() => GroupTypeId.Ifc;
	}

	public class InternalDefinition : Definition
	{
		internal InternalDefinition(string name, BuiltInParameter bip, ForgeTypeId spec) : base(name, spec) { BuiltInParameter = bip; }
		internal Guid? SharedGuid;
		internal ElementId ParameterElementId = ElementId.InvalidElementId;
		public BuiltInParameter BuiltInParameter { get; }
		public bool Visible { get; internal set; } = true;
		public bool VariesAcrossGroups { get; internal set; }
		public ElementId Id => ParameterElementId != ElementId.InvalidElementId ? ParameterElementId : new ElementId((long)BuiltInParameter);

		public void SetAllowVaryBetweenGroups(Document doc, bool allowVaryBetweenGroups)
		{
			bool old = VariesAcrossGroups;
			doc.Changed(() => VariesAcrossGroups = old);
			VariesAcrossGroups = allowVaryBetweenGroups;
		}
	}

	public class ExternalDefinition : Definition
	{
		internal ExternalDefinition(string name, ForgeTypeId spec) : base(name, spec) { }
		public Guid GUID { get; internal set; }
		public bool Visible { get; internal set; } = true;
		public bool UserModifiable { get; internal set; } = true;
		public string Description { get; internal set; } = "";
		public bool HideWhenNoValue { get; internal set; }
		public DefinitionGroup OwnerGroup { get; internal set; }
	}

	public class ParameterElement : Element
	{
		/// <summary>
		/// Always null in this stub for a plain parameter element, while Revit returns the
		/// element's internal definition.
		/// </summary>
		public virtual InternalDefinition GetDefinition() => null;
	}

	public partial class SharedParameterElement : ParameterElement
	{
		internal InternalDefinition Definition;
		public Guid GuidValue { get; internal set; }

		public override InternalDefinition GetDefinition() => Definition;

		public static SharedParameterElement Lookup(Document doc, Guid guid) =>
			doc.Elements.Values.OfType<SharedParameterElement>().FirstOrDefault(s => s.GuidValue == guid);

		internal static SharedParameterElement Create(Document doc, ExternalDefinition def)
		{
			SharedParameterElement spe = new SharedParameterElement { GuidValue = def.GUID };
			spe.SetNameQuietly(def.Name);
			doc.Add(spe);
			spe.Definition = new InternalDefinition(def.Name, BuiltInParameter.INVALID, def.GetDataType())
			{ SharedGuid = def.GUID, ParameterElementId = spe.Id, Visible = def.Visible };
			return spe;
		}
	}

	public abstract class Binding { }

	public abstract class ElementBinding : Binding
	{
		protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
		public CategorySet Categories { get; set; }
	}

	public class InstanceBinding : ElementBinding
	{
		public InstanceBinding(CategorySet categories) : base(categories) { }
		public InstanceBinding() : base(null) { }
	}

	public class TypeBinding : ElementBinding
	{
		public TypeBinding(CategorySet categories) : base(categories) { }
		public TypeBinding() : base(null) { }
	}

	/// <summary>The project's parameter bindings: a shared parameter bound to a category appears
	/// on every element (instance binding) or type (type binding) of that category.</summary>
	public class BindingMap
	{
		private readonly Document doc;
		internal readonly Dictionary<long, (InternalDefinition Definition, ElementBinding Binding, ForgeTypeId Group)> Map =
			new Dictionary<long, (InternalDefinition, ElementBinding, ForgeTypeId)>();

		internal BindingMap(Document doc) { this.doc = doc; }

		public int Size => Map.Count;
		public bool IsEmpty => Map.Count == 0;

		private InternalDefinition Resolve(Definition definition)
		{
			if (definition is InternalDefinition id) return id;
			if (definition is ExternalDefinition ed) return SharedParameterElement.Lookup(doc, ed.GUID)?.GetDefinition();
			return null;
		}

		public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
		{
			InternalDefinition def = Resolve(key);
			if (def == null && key is ExternalDefinition ed)
				def = SharedParameterElement.Create(doc, ed).GetDefinition();
			if (def == null || Map.ContainsKey(def.Id.Value) || !(item is ElementBinding eb)) return false;
			Put(def, eb, groupTypeId);
			return true;
		}

		public bool Insert(Definition key, Binding item) => Insert(key, item, GroupTypeId.Ifc);

		public bool ReInsert(Definition key, Binding item, ForgeTypeId groupTypeId)
		{
			InternalDefinition def = Resolve(key);
			if (def == null || !(item is ElementBinding eb)) return false;
			Put(def, eb, groupTypeId);
			return true;
		}

		public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, GroupTypeId.Ifc);

		private void Put(InternalDefinition def, ElementBinding binding, ForgeTypeId group)
		{
			long k = def.Id.Value;
			bool had = Map.TryGetValue(k, out var old);
			doc.Changed(() => { if (had) Map[k] = old; else Map.Remove(k); });
			Map[k] = (def, binding, group);
		}

		public bool Remove(Definition key)
		{
			InternalDefinition def = Resolve(key);
			if (def == null || !Map.TryGetValue(def.Id.Value, out var old)) return false;
			doc.Changed(() => Map[def.Id.Value] = old);
			return Map.Remove(def.Id.Value);
		}

		internal void RemoveFor(SharedParameterElement spe)
		{
			if (Map.TryGetValue(spe.Id.Value, out var old))
			{
				doc.Changed(() => Map[spe.Id.Value] = old);
				Map.Remove(spe.Id.Value);
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Entry")]
		public Binding this[Definition key] => get_Item(key);

		public Binding get_Item(Definition key)
		{
			InternalDefinition def = Resolve(key);
			return def != null && Map.TryGetValue(def.Id.Value, out var v) ? v.Binding : null;
		}

		public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(Map.Values.Select(v => (v.Definition, (Binding)v.Binding)).ToList());

		internal IEnumerable<Guid> GuidsBoundTo(Element e)
		{
			foreach (var v in Map.Values)
			{
				if (v.Definition.SharedGuid == null) continue;
				if ((v.Binding is TypeBinding) != (e is ElementType)) continue;
				if (v.Binding.Categories.Any(c => c.Id == e.CategoryId)) yield return v.Definition.SharedGuid.Value;
			}
		}
	}

	public class DefinitionBindingMapIterator
	{
		private readonly List<(InternalDefinition Key, Binding Value)> items;
		private int index = -1;
		internal DefinitionBindingMapIterator(List<(InternalDefinition, Binding)> items) { this.items = items; }
		public bool MoveNext() => ++index < items.Count;
		public void Reset() => index = -1;
		public Definition Key => items[index].Key;
		public object Current => items[index].Value;
	}
}
