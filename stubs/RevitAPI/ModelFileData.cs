// Stand-in of the Revit API (RevitAPI.dll): what shared parameters, view filters and schedules keep
// in the model file.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
	public partial class SharedParameterElement : IModelFileData
	{
		void IModelFileData.Read(XElement x)
		{
			GuidValue = new Guid((string)x.Attribute("guid"));
			Definition = new InternalDefinition(Name, BuiltInParameter.INVALID, new ForgeTypeId((string)x.Attribute("spec")))
			{ SharedGuid = GuidValue, ParameterElementId = Id, Visible = (bool?)x.Attribute("visible") ?? true, VariesAcrossGroups = (bool?)x.Attribute("varies") ?? false };
		}

		void IModelFileData.Write(XElement x)
		{
			x.Add(new XAttribute("guid", GuidValue), new XAttribute("spec", Definition.GetDataType().TypeId),
				new XAttribute("visible", Definition.Visible), new XAttribute("varies", Definition.VariesAcrossGroups));
		}
	}

	public partial class ParameterFilterElement : IModelFileData
	{
		private static readonly string[] Evaluators = { "equals", "beginswith", "contains", "endswith" };

		void IModelFileData.Read(XElement x)
		{
			Categories = x.Elements("Category").Select(c => new ElementId(long.TryParse((string)c.Attribute("id"), out long v) ? v
				: (long)(BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)c.Attribute("id")))).ToList();
			var rules = x.Elements("Rule").Select(r =>
			{
				string p = (string)r.Attribute("param");
				ElementId id = new ElementId(long.TryParse(p, out long v) ? v : (long)(BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), p));
				string op = ((string)r.Attribute("op") ?? "equals").ToLowerInvariant();
				if (op == "hasvalue") return (FilterRule)new HasValueFilterRule(id);
				if (op == "hasnovalue") return new HasNoValueFilterRule(id);
				FilterStringRuleEvaluator ev = op == "beginswith" ? new FilterStringBeginsWith() : op == "contains" ? new FilterStringContains()
					: op == "endswith" ? (FilterStringRuleEvaluator)new FilterStringEndsWith() : new FilterStringEquals();
				return new FilterStringRule(new ParameterValueProvider(id), ev, (string)r.Attribute("value") ?? "");
			}).ToList();
			if (rules.Count > 0) Filter = new ElementParameterFilter(rules, (bool?)x.Attribute("inverted") ?? false);
		}

		void IModelFileData.Write(XElement x)
		{
			x.Add(Categories.Select(c => new XElement("Category", new XAttribute("id", c.Value))));
			// A filter other than an ElementParameterFilter, such as a nested logical filter that
			// Revit keeps, leaves only the categories in the file, so it reads back with no filter
			// at all.
			if (!(Filter is ElementParameterFilter epf)) return;
			x.Add(new XAttribute("inverted", epf.Inverted));
			foreach (FilterRule r in epf.Rules)
			{
				XElement rx = new XElement("Rule", new XAttribute("param", r.ParameterId.Value));
				// Any other rule kind, such as a numeric rule that Revit keeps, is written with
				// only its parameter, so Read takes it back as an equals rule on an empty string.
				if (r is HasValueFilterRule) rx.Add(new XAttribute("op", "hasvalue"));
				else if (r is HasNoValueFilterRule) rx.Add(new XAttribute("op", "hasnovalue"));
				else if (r is FilterStringRule fsr)
				{
					string op = fsr.Evaluator is FilterStringBeginsWith ? "beginswith" : fsr.Evaluator is FilterStringContains ? "contains"
						: fsr.Evaluator is FilterStringEndsWith ? "endswith" : "equals";
					rx.Add(new XAttribute("op", op), new XAttribute("value", fsr.RuleString));
				}
				x.Add(rx);
			}
		}
	}

	public partial class ViewSchedule : IModelFileData
	{
		void IModelFileData.Read(XElement x)
		{
			XElement d = x.Element("Definition");
			if (d == null) return;
			Definition.CategoryId = new ElementId((long?)d.Attribute("category") ?? -1);
			foreach (XElement f in d.Elements("Field"))
				Definition.Restore((int)f.Attribute("id"), (ScheduleFieldType)Enum.Parse(typeof(ScheduleFieldType), (string)f.Attribute("type")),
					new ElementId((long)f.Attribute("parameter")), (string)f.Attribute("name"));
			foreach (XElement s in d.Elements("SortGroup"))
				Definition.SortGroup.Add(new ScheduleSortGroupField(new ScheduleFieldId((int)s.Attribute("field"))));
			foreach (XElement s in d.Elements("Filter"))
				Definition.Filters.Add(new ScheduleFilter(new ScheduleFieldId((int)s.Attribute("field")),
					(ScheduleFilterType)Enum.Parse(typeof(ScheduleFilterType), (string)s.Attribute("type"))) { Value = (string)s.Attribute("value") });
			Definition.itemized = (bool?)d.Attribute("itemized") ?? true;
		}

		void IModelFileData.Write(XElement x)
		{
			x.Add(new XElement("Definition", new XAttribute("category", Definition.CategoryId.Value), new XAttribute("itemized", Definition.IsItemized),
				Definition.Fields.Select(f => new XElement("Field", new XAttribute("id", f.FieldId.IntegerValue), new XAttribute("type", f.FieldType),
					new XAttribute("parameter", f.ParameterId.Value), new XAttribute("name", f.Name ?? ""))),
				Definition.SortGroup.Select(s => new XElement("SortGroup", new XAttribute("field", s.FieldId.IntegerValue))),
				Definition.Filters.Select(s => new XElement("Filter", new XAttribute("field", s.FieldId.IntegerValue), new XAttribute("type", s.FilterType),
					s.Value == null ? null : new XAttribute("value", s.Value)))));
		}
	}
}

namespace Autodesk.Revit.DB
{
	public partial class MEPSystem : IModelFileData
	{
		void IModelFileData.Read(XElement x) =>
			MemberIds = x.Elements("Member").Select(m => new ElementId((long)m.Attribute("id"))).ToList();

		void IModelFileData.Write(XElement x) =>
			x.Add(MemberIds.Select(m => new XElement("Member", new XAttribute("id", m.Value))));
	}

	public abstract partial class KeyBasedTreeEntryTable : IModelFileData
	{
		void IModelFileData.Read(XElement x)
		{
			FileName = (string)x.Attribute("file") ?? "";
			Entries = x.Elements("Entry").Select(en => FieldNames.Select(n => (string)en.Attribute(n) ?? "").ToArray()).ToList();
		}

		void IModelFileData.Write(XElement x)
		{
			x.Add(new XAttribute("file", FileName), Entries.Select(e => new XElement("Entry",
				FieldNames.Take(e.Length).Select((n, i) => new XAttribute(n, e[i])).Where(a => a.Value.Length > 0))));
		}
	}
}
