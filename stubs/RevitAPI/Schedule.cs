// Stand-in of the Revit API (RevitAPI.dll): views and schedules - definition, fields, filters,
// sort/group, and the export of their rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class View : Element
	{
		public bool IsTemplate { get; internal set; }
	}

	public class TableView : View { }

	/// <summary>
	/// Only three of Revit's schedule field types exist here, so fields of rooms, materials,
	/// project information and the like cannot be made.
	/// </summary>
	public enum ScheduleFieldType { Instance = 0, ElementType = 1, Count = 2 }

	/// <summary>
	/// Only four of Revit's filter types exist here, and Passes treats any other value like
	/// HasNoValue.
	/// </summary>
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
		/// <summary>
		/// The document is ignored here, because the name was set when the field was listed.
		/// </summary>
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

	/// <summary>
	/// No sort order is kept, unlike Revit's ScheduleSortGroupField, so Rows sorts every sort/group
	/// field ascending.
	/// </summary>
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
		/// <summary>
		/// Revit's ScheduleFilter also has SetValue and getters for its value, but here only a
		/// constructor or code in this assembly can set it, and only this assembly can read it.
		/// </summary>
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
		public ScheduleSortGroupField GetSortGroupField(int index) => SortGroup[index];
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

		/// <summary>The elements of the schedule's rows: the scheduled elements that pass its filters,
		/// in the order of its sort/group fields.</summary>
		internal IEnumerable<Element> Rows()
		{
			IEnumerable<Element> rows = ScheduledElements().Where(e => Filters.All(f => Passes(f, FieldText(GetField(f.FieldId), e)))).ToList();
			// OrderBy is stable, so sorting by the last field first leaves the first field sorting last.
			foreach (ScheduleSortGroupField s in SortGroup.AsEnumerable().Reverse())
				rows = rows.OrderBy(e => FieldText(GetField(s.FieldId), e), StringComparer.OrdinalIgnoreCase);
			return rows;
		}

		private static bool Passes(ScheduleFilter filter, string value)
		{
			switch (filter.FilterType)
			{
				case ScheduleFilterType.Equal: return string.Equals(value, filter.Value ?? "", StringComparison.OrdinalIgnoreCase);
				case ScheduleFilterType.NotEqual: return !string.Equals(value, filter.Value ?? "", StringComparison.OrdinalIgnoreCase);
				case ScheduleFilterType.HasValue: return value.Length > 0;
				default: return value.Length == 0;
			}
		}

		/// <summary>The text of a field for one element: its parameter's value (of its type for a type
		/// field), "1" for the Count field.</summary>
		internal string FieldText(ScheduleField field, Element e)
		{
			if (field.FieldType == ScheduleFieldType.Count) return "1";
			Element owner = field.FieldType == ScheduleFieldType.ElementType ? e.Document.GetElement(e.GetTypeId()) : e;
			Parameter p = owner?.AllParameters().FirstOrDefault(x => x.Id == field.ParameterId);
			return (p == null ? null : p.StorageType == StorageType.String ? p.AsString() : p.AsValueString()) ?? "";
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
				// Only visible shared parameters are offered. Revit also offers project parameters
				// and many more built-in ones, and AddField throws for those here.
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

		/// <summary>
		/// The area scheme is ignored, unlike Revit, which uses it for an area schedule.
		/// </summary>
		public static ViewSchedule CreateSchedule(Document document, ElementId categoryId, ElementId areaSchemeId) => CreateSchedule(document, categoryId);

		/// <summary>Writes the schedule as Revit shows it to a delimited text file: the title (when asked
		/// for), the column headings and one row per element, or for a schedule that is not itemized one
		/// row per group of equal sort/group values, blank where its elements differ and with their
		/// number in the Count field. The stand-in shows no group headers, footers or blank lines, so
		/// HeadersFootersBlanks leaves nothing out.</summary>
		public void Export(string folder, string name, ViewScheduleExportOptions options)
		{
			if (!Directory.Exists(folder)) throw new Exceptions.ArgumentException("The folder does not exist.");
			List<ScheduleField> fields = Definition.Fields.Where(f => !f.IsHidden).ToList();
			string q = options.TextQualifier == ExportTextQualifier.Quote ? "'" : options.TextQualifier == ExportTextQualifier.DoubleQuote ? "\"" : "";
			Func<IEnumerable<string>, string> line = cells => string.Join(options.FieldDelimiter, cells.Select(c => q + c + q));
			List<string> lines = new List<string>();
			if (options.Title) lines.Add(line(new[] { Name }));
			lines.Add(line(fields.Select(f => f.ColumnHeading)));
			List<Element> rows = Definition.Rows().ToList();
			IEnumerable<List<Element>> groups = Definition.IsItemized ? rows.Select(e => new List<Element> { e })
				: rows.GroupBy(e => string.Join("\n", Definition.SortGroup.Select(s => Definition.FieldText(Definition.GetField(s.FieldId), e)))).Select(g => g.ToList());
			foreach (List<Element> group in groups)
				lines.Add(line(fields.Select(f => f.FieldType == ScheduleFieldType.Count ? group.Count.ToString()
					: group.Select(e => Definition.FieldText(f, e)).Distinct().Count() == 1 ? Definition.FieldText(f, group[0]) : "")));
			File.WriteAllLines(Path.Combine(folder, name), lines);
		}
	}

	public enum ExportTextQualifier { None = 0, Quote = 1, DoubleQuote = 2 }

	public class ViewScheduleExportOptions
	{
		public bool Title { get; set; } = true;
		public bool HeadersFootersBlanks { get; set; } = true;
		public string FieldDelimiter { get; set; } = "\t";
		public ExportTextQualifier TextQualifier { get; set; } = ExportTextQualifier.DoubleQuote;
	}

	public class AreaScheme : Element { }
}
