// Stand-in of the Revit API (RevitAPI.dll): the element collector and the filters, evaluated for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class FilteredElementCollector : IEnumerable<Element>
	{
		private readonly Document doc;
		private readonly List<Func<Element, bool>> tests = new List<Func<Element, bool>>();
		private readonly ICollection<ElementId> scope;

		public FilteredElementCollector(Document document) { doc = document; }
		/// <summary>The elements of a view: for a schedule, the elements of its rows.</summary>
		public FilteredElementCollector(Document document, ElementId viewId)
		{
			doc = document;
			// For any view that is not a schedule, scope stays null and the collector covers the
			// whole document in this stub, while Revit limits a view collector to the elements
			// visible in that view.
			if (document.GetElement(viewId) is ViewSchedule schedule) scope = schedule.Definition.Rows().Select(e => e.Id).ToList();
		}
		public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) { doc = document; scope = elementIds; }

		private FilteredElementCollector Where(Func<Element, bool> test) { tests.Add(test); return this; }

		public FilteredElementCollector OfClass(Type type) => Where(e => type.IsInstanceOfType(e));
		public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.CategoryId.Value == (long)category);
		public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.CategoryId == categoryId);
		public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
		public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
		public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);
		public FilteredElementCollector Excluding(ICollection<ElementId> ids) => Where(e => !ids.Contains(e.Id));

		public IList<Element> ToElements() => this.ToList();
		public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
		public Element FirstElement() => this.FirstOrDefault();

		/// <summary>
		/// With no filter applied this yields every element in this stub, while Revit throws an
		/// InvalidOperationException when a collector with no filter is enumerated.
		/// </summary>
		public IEnumerator<Element> GetEnumerator()
		{
			IEnumerable<Element> all = doc.Elements.Values.ToList();
			if (scope != null) all = all.Where(e => scope.Contains(e.Id));
			foreach (Element e in all)
				if (tests.All(t => t(e))) yield return e;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class ElementFilter
	{
		protected ElementFilter(bool inverted) { Inverted = inverted; }
		public bool Inverted { get; }
		internal bool Passes(Element e) => Test(e) != Inverted;
		internal abstract bool Test(Element e);
		public bool PassesFilter(Element e) => Passes(e);
	}

	public class ElementClassFilter : ElementFilter
	{
		private readonly Type type;
		public ElementClassFilter(Type type) : this(type, false) { }
		public ElementClassFilter(Type type, bool inverted) : base(inverted) { this.type = type; }
		internal override bool Test(Element e) => type.IsInstanceOfType(e);
	}

	public class ElementCategoryFilter : ElementFilter
	{
		private readonly ElementId category;
		public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
		public ElementCategoryFilter(ElementId category, bool inverted) : base(inverted) { this.category = category; }
		internal override bool Test(Element e) => e.CategoryId == category;
	}

	public class ElementMulticategoryFilter : ElementFilter
	{
		private readonly List<ElementId> categories;
		public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false) { }
		public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted) : base(inverted)
		{ this.categories = categories.Select(c => new ElementId(c)).ToList(); }
		public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false) { }
		public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted) : base(inverted)
		{ categories = categoryIds.ToList(); }
		public ICollection<ElementId> GetCategoryIds() => categories.ToList();
		internal override bool Test(Element e) => categories.Contains(e.CategoryId);
	}

	public class LogicalOrFilter : ElementFilter
	{
		private readonly List<ElementFilter> filters;
		public LogicalOrFilter(ElementFilter a, ElementFilter b) : base(false) { filters = new List<ElementFilter> { a, b }; }
		public LogicalOrFilter(IList<ElementFilter> filters) : base(false) { this.filters = filters.ToList(); }
		internal override bool Test(Element e) => filters.Any(f => f.Passes(e));
		internal IList<ElementFilter> Filters => filters;
	}

	public class LogicalAndFilter : ElementFilter
	{
		private readonly List<ElementFilter> filters;
		public LogicalAndFilter(ElementFilter a, ElementFilter b) : base(false) { filters = new List<ElementFilter> { a, b }; }
		public LogicalAndFilter(IList<ElementFilter> filters) : base(false) { this.filters = filters.ToList(); }
		internal override bool Test(Element e) => filters.All(f => f.Passes(e));
		internal IList<ElementFilter> Filters => filters;
	}

	public class ElementParameterFilter : ElementFilter
	{
		internal readonly List<FilterRule> Rules;
		public ElementParameterFilter(FilterRule rule) : this(rule, false) { }
		public ElementParameterFilter(FilterRule rule, bool inverted) : base(inverted) { Rules = new List<FilterRule> { rule }; }
		public ElementParameterFilter(IList<FilterRule> rules) : this(rules, false) { }
		public ElementParameterFilter(IList<FilterRule> rules, bool inverted) : base(inverted) { Rules = rules.ToList(); }
		internal override bool Test(Element e) => Rules.All(r => r.Passes(e));
		public IList<FilterRule> GetRules() => Rules.ToList();
	}

	public class ParameterValueProvider
	{
		public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
		public ElementId Parameter { get; }

		/// <summary>The element's parameter with this id: a built-in id (negative) or a shared parameter element.</summary>
		internal Parameter Find(Element e) => e.AllParameters().FirstOrDefault(p => p.Id == Parameter);
	}

	public abstract class FilterRule
	{
		internal abstract bool Passes(Element e);
		internal abstract ElementId ParameterId { get; }
	}

	public class HasValueFilterRule : FilterRule
	{
		private readonly ElementId parameter;
		public HasValueFilterRule(ElementId parameter) { this.parameter = parameter; }
		internal override ElementId ParameterId => parameter;
		internal override bool Passes(Element e) => new ParameterValueProvider(parameter).Find(e)?.HasValue ?? false;
	}

	public class HasNoValueFilterRule : FilterRule
	{
		private readonly ElementId parameter;
		public HasNoValueFilterRule(ElementId parameter) { this.parameter = parameter; }
		internal override ElementId ParameterId => parameter;
		internal override bool Passes(Element e) => !(new ParameterValueProvider(parameter).Find(e)?.HasValue ?? true);
	}

	public abstract class FilterStringRuleEvaluator
	{
		internal abstract bool Evaluate(string value, string rule);
	}

	public class FilterStringEquals : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => string.Equals(v, r, StringComparison.OrdinalIgnoreCase); }
	public class FilterStringBeginsWith : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => v.StartsWith(r, StringComparison.OrdinalIgnoreCase); }
	public class FilterStringContains : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => v.IndexOf(r, StringComparison.OrdinalIgnoreCase) >= 0; }
	public class FilterStringEndsWith : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => v.EndsWith(r, StringComparison.OrdinalIgnoreCase); }

	public class FilterStringRule : FilterRule
	{
		internal readonly ParameterValueProvider Provider;
		internal readonly FilterStringRuleEvaluator Evaluator;
		public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString)
		{ Provider = valueProvider; Evaluator = evaluator; RuleString = ruleString; }
		public string RuleString { get; }
		internal override ElementId ParameterId => Provider.Parameter;
		internal override bool Passes(Element e)
		{
			Parameter p = Provider.Find(e);
			if (p == null) return false;
			string v = p.StorageType == StorageType.String ? p.AsString() : p.AsValueString();
			return Evaluator.Evaluate(v ?? "", RuleString ?? "");
		}
	}

	public static class ParameterFilterUtilities
	{
		public static ICollection<ElementId> GetAllFilterableCategories() =>
			LabelUtils.CategoryLabels.Keys.Where(c => Category.Of(c).CategoryType == CategoryType.Model).Select(c => new ElementId(c)).ToList();

		public static ICollection<ElementId> RemoveUnfilterableCategories(ICollection<ElementId> categories) =>
			categories.Where(c => LabelUtils.CategoryLabels.ContainsKey((BuiltInCategory)c.Value)).ToList();

		/// <summary>The parameters of the list that no element (or type) of the categories can have.</summary>
		public static IList<ElementId> GetInapplicableParameters(Document doc, ICollection<ElementId> categories, IList<ElementId> parameters) =>
			parameters.Where(p => !doc.Elements.Values.Any(e => categories.Contains(e.CategoryId) && e.AllParameters().Any(x => x.Id == p))).ToList();
	}

	/// <summary>A view filter: categories and an element filter, kept in the model.</summary>
	public partial class ParameterFilterElement : Element
	{
		internal List<ElementId> Categories = new List<ElementId>();
		internal ElementFilter Filter;

		public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories)
		{
			// This stub accepts a name that another filter already has, while Revit throws an
			// ArgumentException when the filter name is not unique.
			ParameterFilterElement pfe = new ParameterFilterElement { Categories = categories.ToList() };
			pfe.SetNameQuietly(name);
			return doc.Add(pfe);
		}

		public ICollection<ElementId> GetCategories() => Categories.ToList();

		public ElementFilter GetElementFilter() => Filter;

		public bool SetElementFilter(ElementFilter filter)
		{
			ElementFilter old = Filter;
			Document.Changed(() => Filter = old);
			Filter = filter;
			return true;
		}
	}
}
