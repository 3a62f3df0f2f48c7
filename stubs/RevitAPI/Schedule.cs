// Stand-in of the Revit API (RevitAPI.dll): views and schedules - definition, fields, filters,
// sort/group, and the export of their rows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class View : Element
	{
		public bool IsTemplate { get; internal set; }
	}

	public class TableView : View { }

	public enum ScheduleFieldType { Instance = 0, ElementType = 1, Count = 2 }

	public enum ScheduleFilterType { Equal = 2, NotEqual = 3, HasValue = 14, HasNoValue = 15 }

	public class ScheduleFieldId
	{
		internal ScheduleFieldId(int value) { IntegerValue = value; }
		public int IntegerValue { get; }
		public override bool Equals(object obj) => obj is ScheduleFieldId o && o.IntegerValue == IntegerValue;
		public override int GetHashCode() => IntegerValue;
	}

	public class SchedulableField
	{
		public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { FieldType = fieldType; ParameterId = parameterId; }
		public ScheduleFieldType FieldType { get; }
		public ElementId ParameterId { get; }
		internal string Name;
		public string GetName(Document doc) => Name;
	}

	public class ScheduleField
	{
		internal ScheduleField(ScheduleDefinition owner, int id, ScheduleFieldType type, ElementId parameterId, string name)
		{ Owner = owner; FieldId = new ScheduleFieldId(id); FieldType = type; ParameterId = parameterId; ColumnHeading = name; Name = name; }
		internal ScheduleDefinition Owner;
		internal string Name;
		public ScheduleFieldId FieldId { get; }
		public ScheduleFieldType FieldType { get; }
		public ElementId ParameterId { get; }
		public string ColumnHeading { get; set; }
		public bool IsHidden { get; set; }
		public string GetName() => Name;
	}

	public class ScheduleSortGroupField
	{
		public ScheduleSortGroupField(ScheduleFieldId fieldId)
		{
			FieldId = fieldId ?? throw new ArgumentNullException(nameof(fieldId));
		}
		public ScheduleFieldId FieldId { get; set; }
		public bool ShowHeader { get; set; }
		public bool ShowFooter { get; set; }
	}

	public class ScheduleFilter
	{
		public ScheduleFilter() { }
		public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType) { FieldId = fieldId; FilterType = filterType; }
		public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType) { Value = value; }
		public ScheduleFieldId FieldId { get; set; }
		public ScheduleFilterType FilterType { get; set; }
		internal string Value;
	}

	public class ScheduleDefinition
	{
		internal readonly ViewSchedule View;
		internal readonly List<ScheduleField> Fields = new List<ScheduleField>();
		internal readonly List<ScheduleSortGroupField> SortGroup = new List<ScheduleSortGroupField>();
		internal readonly List<ScheduleFilter> Filters = new List<ScheduleFilter>();
		internal int NextFieldId;
		internal bool itemized = true;

		internal ScheduleDefinition(ViewSchedule view) { View = view; }

		public ElementId CategoryId { get; internal set; } = ElementId.InvalidElementId;

		public bool IsItemized
		{
			get => itemized;
			set { bool old = itemized; View.Document.Changed(() => itemized = old); itemized = value; }
		}

		public int GetFieldCount() => Fields.Count;
		public ScheduleField GetField(int index) => Fields[index];
		public ScheduleField GetField(ScheduleFieldId id) => Fields.FirstOrDefault(f => f.FieldId.Equals(id));
		public ScheduleFieldId GetFieldId(int index) => Fields[index].FieldId;
		public IList<ScheduleFieldId> GetFieldOrder() => Fields.Select(f => f.FieldId).ToList();
		public int GetSortGroupFieldCount() => SortGroup.Count;
		public ScheduleSortGroupField GetSortGroupField(int index) => SortGroup[index];
		public int GetFilterCount() => Filters.Count;
		public ScheduleFilter GetFilter(int index) => Filters[index];

		/// <summary>The elements this schedule lists: instances of its category (or of every category
		/// for a multi-category schedule) that have at least one of its parameters.</summary>
		internal IEnumerable<Element> ScheduledElements()
		{
			Document doc = View.Document;
			return doc.Elements.Values.Where(e => !(e is ElementType) && e.CategoryId != ElementId.InvalidElementId
				&& e.Category?.CategoryType == CategoryType.Model && e.Category.BuiltInCategory != BuiltInCategory.OST_ProjectInformation
				&& (CategoryId == ElementId.InvalidElementId || e.CategoryId == CategoryId));
		}

		public IList<SchedulableField> GetSchedulableFields()
		{
			Document doc = View.Document;
			List<SchedulableField> result = new List<SchedulableField>
			{
				new SchedulableField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ELEM_CATEGORY_PARAM)) { Name = LabelUtils.GetLabelFor(BuiltInParameter.ELEM_CATEGORY_PARAM) },
				new SchedulableField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM)) { Name = LabelUtils.GetLabelFor(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM) },
				new SchedulableField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.IFC_GUID)) { Name = LabelUtils.GetLabelFor(BuiltInParameter.IFC_GUID) },
				new SchedulableField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ALL_MODEL_MARK)) { Name = LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_MARK) },
				new SchedulableField(ScheduleFieldType.Count, ElementId.InvalidElementId) { Name = "Count" },
			};
			foreach (var b in doc.ParameterBindings.Map.Values)
			{
				if (b.Definition.SharedGuid == null || !b.Definition.Visible) continue;
				if (CategoryId != ElementId.InvalidElementId && !b.Binding.Categories.Any(c => c.Id == CategoryId)) continue;
				ScheduleFieldType t = b.Binding is TypeBinding ? ScheduleFieldType.ElementType : ScheduleFieldType.Instance;
				result.Add(new SchedulableField(t, b.Definition.Id) { Name = b.Definition.Name });
			}
			return result;
		}

		public ScheduleField AddField(ScheduleFieldType fieldType, ElementId parameterId)
		{
			SchedulableField sf = GetSchedulableFields().FirstOrDefault(f => f.FieldType == fieldType && f.ParameterId == parameterId);
			if (sf == null) throw new Exceptions.ArgumentException("The field is not schedulable in this schedule.");
			return AddField(sf);
		}

		public ScheduleField AddField(ScheduleFieldType fieldType)
		{
			if (fieldType != ScheduleFieldType.Count) throw new Exceptions.ArgumentException("Only the Count field can be added without a parameter.");
			return AddField(new SchedulableField(ScheduleFieldType.Count, ElementId.InvalidElementId) { Name = "Count" });
		}

		public ScheduleField AddField(SchedulableField schedulableField)
		{
			ScheduleField f = new ScheduleField(this, NextFieldId++, schedulableField.FieldType, schedulableField.ParameterId, schedulableField.Name);
			View.Document.Changed(() => { Fields.Remove(f); NextFieldId--; });
			Fields.Add(f);
			return f;
		}

		internal ScheduleField Restore(int id, ScheduleFieldType type, ElementId parameterId, string name)
		{
			ScheduleField f = new ScheduleField(this, id, type, parameterId, name);
			Fields.Add(f);
			NextFieldId = Math.Max(NextFieldId, id + 1);
			return f;
		}

		public void AddSortGroupField(ScheduleSortGroupField field)
		{
			if (GetField(field.FieldId) == null) throw new Exceptions.ArgumentException("The field is not in this schedule.");
			View.Document.Changed(() => SortGroup.Remove(field));
			SortGroup.Add(field);
		}

		public void AddFilter(ScheduleFilter filter)
		{
			if (filter.FieldId == null || GetField(filter.FieldId) == null) throw new Exceptions.ArgumentException("The filter's field is not in this schedule.");
			View.Document.Changed(() => Filters.Remove(filter));
			Filters.Add(filter);
		}
	}

	public partial class ViewSchedule : TableView
	{
		internal ViewSchedule() { Definition = new ScheduleDefinition(this); }

		public ScheduleDefinition Definition { get; }

		public override string Name
		{
			get => base.Name;
			set
			{
				if (Document.Elements.Values.OfType<ViewSchedule>().Any(v => v != this && v.Name == value))
					throw new Exceptions.ArgumentException("The name \"" + value + "\" is already in use.");
				base.Name = value;
			}
		}

		public static bool IsValidCategoryForSchedule(ElementId categoryId) =>
			categoryId == ElementId.InvalidElementId || Category.Of((BuiltInCategory)categoryId.Value)?.CategoryType == CategoryType.Model;

		public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
		{
			if (!IsValidCategoryForSchedule(categoryId)) throw new Exceptions.ArgumentException("The category cannot be scheduled.");
			ViewSchedule v = new ViewSchedule();
			v.Definition.CategoryId = categoryId;
			string baseName = categoryId == ElementId.InvalidElementId ? "Multi-Category Schedule" : Category.Of((BuiltInCategory)categoryId.Value).Name + " Schedule";
			string name = baseName;
			for (int i = 2; document.Elements.Values.OfType<ViewSchedule>().Any(x => x.Name == name); i++) name = baseName + " " + i;
			v.SetNameQuietly(name);
			return document.Add(v);
		}

		public static ViewSchedule CreateSchedule(Document document, ElementId categoryId, ElementId areaSchemeId) => CreateSchedule(document, categoryId);
	}

	public class AreaScheme : Element { }
}
