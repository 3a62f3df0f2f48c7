/*
 * Rebuilds the logical tree of a Revit filter so that it can be used in a second document. Both
 * public methods walk the root And/Or filter and recurse into nested logical filters through
 * TryCopyLogicalFilter. They pass each parameter filter to TryCopyParameterRules, which resolves
 * each rule's parameter in the source document and finds the shared parameter with the same GUID
 * in the target. TryCopyRule then rebuilds the rule around the target parameter id. An unresolved
 * parameter or an unsupported rule aborts the walk with false, and copiedFilter is then null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Document = Autodesk.Revit.DB.Document;

internal class FilterCopier
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Document sourceDocument;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Document targetDocument;

	private Document SourceDocument
	{
		get
		{
			return sourceDocument;
		}
		set
		{
			sourceDocument = value;
		}
	}

	private Document TargetDocument
	{
		get
		{
			return targetDocument;
		}
		set
		{
			targetDocument = value;
		}
	}

	/// <summary>
	/// The source document resolves each rule's parameter element; the target is searched for a
	/// shared parameter with the same GUID.
	/// </summary>
	public FilterCopier(Document sourceDoc, Document targetDoc)
	{
		SourceDocument = sourceDoc;
		TargetDocument = targetDoc;
	}

	public bool TryCopyParameterFilter(ParameterFilterElement filterElement, out ElementLogicalFilter copiedFilter)
	{
		// Stays null on every false return, and also when the filter is not a logical filter, in
		// which case the method still returns true.
		copiedFilter = null;
		if (filterElement == null)
		{
			return false;
		}
		ElementFilter elementFilter = filterElement.GetElementFilter();
		// Children that are neither parameter filters nor logical filters are skipped without
		// failing, so the copy can hold fewer children than the source.
		if (elementFilter is ElementLogicalFilter logicalFilter)
		{
			IList<ElementFilter> filters = logicalFilter.GetFilters();
			List<ElementFilter> list = new List<ElementFilter>();
			for (int i = 0; i < filters.Count(); i++)
			{
				if (filters[i] is ElementParameterFilter parameterFilter)
				{
					if (!TryCopyParameterRules(SourceDocument, parameterFilter, out var rules))
					{
						return false;
					}
					list.Add(new ElementParameterFilter(rules));
				}
				else if (filters[i] is ElementLogicalFilter childFilter)
				{
					// A child that cannot be copied whole fails the copy.
					if (!TryCopyLogicalFilter(SourceDocument, childFilter, out var childFilters))
					{
						return false;
					}
					if (childFilter is LogicalAndFilter)
					{
						list.Add(new LogicalAndFilter(childFilters));
					}
					else
					{
						// Only And and Or children are rebuilt here, and any other logical type
						// fails the copy; TryCopyLogicalFilter instead skips such types at deeper
						// levels.
						if (!(childFilter is LogicalOrFilter))
						{
							return false;
						}
						list.Add(new LogicalOrFilter(childFilters));
					}
				}
			}
			// If the root is neither And nor Or, copiedFilter stays null, yet true is still
			// returned.
			if (elementFilter is LogicalAndFilter)
			{
				copiedFilter = new LogicalAndFilter(list);
			}
			else if (logicalFilter is LogicalOrFilter)
			{
				copiedFilter = new LogicalOrFilter(list);
			}
		}
		return true;
	}

	/// <summary>
	/// Walks the tree the same way as TryCopyParameterFilter but starts from a bare ElementFilter;
	/// a null or non-logical filter returns true with copiedFilter null.
	/// </summary>
	public bool TryCopyElementFilter(ElementFilter elementFilter, out ElementLogicalFilter copiedFilter)
	{
		copiedFilter = null;
		if (elementFilter is ElementLogicalFilter elementLogicalFilter)
		{
			IList<ElementFilter> filters = elementLogicalFilter.GetFilters();
			List<ElementFilter> list = new List<ElementFilter>();
			for (int i = 0; i < filters.Count(); i++)
			{
				if (filters[i] is ElementParameterFilter parameterFilter)
				{
					if (!TryCopyParameterRules(SourceDocument, parameterFilter, out var rules))
					{
						return false;
					}
					list.Add(new ElementParameterFilter(rules));
				}
				else if (filters[i] is ElementLogicalFilter childFilter)
				{
					if (!TryCopyLogicalFilter(SourceDocument, childFilter, out var childFilters))
					{
						return false;
					}
					if (childFilter is LogicalAndFilter)
					{
						list.Add(new LogicalAndFilter(childFilters));
					}
					else
					{
						if (!(childFilter is LogicalOrFilter))
						{
							return false;
						}
						list.Add(new LogicalOrFilter(childFilters));
					}
				}
			}
			if (elementFilter is LogicalAndFilter)
			{
				copiedFilter = new LogicalAndFilter(list);
			}
			else if (elementLogicalFilter is LogicalOrFilter)
			{
				copiedFilter = new LogicalOrFilter(list);
			}
		}
		return true;
	}

	/// <summary>
	/// Recursive walk that, like the top-level methods, stops on the first failing child at any
	/// depth.
	/// </summary>
	private bool TryCopyLogicalFilter(Document document, ElementLogicalFilter logicalFilter, out List<ElementFilter> copiedFilters)
	{
		copiedFilters = new List<ElementFilter>();
		// The document argument passes unchanged down the recursion and into
		// TryCopyParameterRules, so every level resolves parameters in the same document.
		IList<ElementFilter> filters = logicalFilter.GetFilters();
		int i = 0;
		while (i < filters.Count())
		{
			if (filters[i] is ElementParameterFilter parameterFilter)
			{
				if (!TryCopyParameterRules(document, parameterFilter, out var rules))
				{
					return false;
				}
				copiedFilters.Add(new ElementParameterFilter(rules));
			}
			else if (filters[i] is ElementLogicalFilter childFilter)
			{
				if (!TryCopyLogicalFilter(document, childFilter, out var childFilters))
				{
					return false;
				}
				if (childFilter is LogicalAndFilter)
				{
					copiedFilters.Add(new LogicalAndFilter(childFilters));
				}
				else if (childFilter is LogicalOrFilter)
				{
					copiedFilters.Add(new LogicalOrFilter(childFilters));
				}
			}
			i++;
		}
		return true;
	}

	private bool TryCopyParameterRules(Document document, ElementParameterFilter parameterFilter, out List<FilterRule> copiedRules)
	{
		// A null rule list fails, while an empty one returns true with an empty list.
		copiedRules = new List<FilterRule>();
		IList<FilterRule> rules = parameterFilter.GetRules();
		if (rules == null)
		{
			return false;
		}
		foreach (FilterRule rule in rules)
		{
			ElementId ruleParameter = rule.GetRuleParameter();
			ParameterElement parameterElement = document.GetElement(ruleParameter) as ParameterElement;
			// Negative ids are built-in parameters, which are the same in every document, so the
			// rule is reused as it is, with no lookup.
			if (ruleParameter.IntegerValue < 0)
			{
				copiedRules.Add(rule);
				continue;
			}
			// A non-negative id that is not a shared parameter, such as a project parameter, has
			// no GUID to match across documents, so the whole copy fails.
			if (!(parameterElement is SharedParameterElement sharedParameter))
			{
				return false;
			}
			// Matching is by GUID, not by id. A shared parameter with id 12345 in the source whose
			// GUID sits at id 678 in the target yields a rule that reads id 678.
			SharedParameterElement targetParameter = SharedParameterElement.Lookup(TargetDocument, sharedParameter.GuidValue);
			if (targetParameter == null || !TryCopyRule(targetParameter.Id, rule, out var ruleCopies))
			{
				return false;
			}
			copiedRules.AddRange(ruleCopies);
		}
		return true;
	}

	/// <summary>
	/// Keeps evaluator, value and, for doubles, epsilon, swapping only the parameter the rule
	/// reads. Rule types not listed fail the copy rather than being dropped.
	/// </summary>
	private bool TryCopyRule(ElementId parameterId, FilterRule rule, out List<FilterRule> copiedRules)
	{
		copiedRules = new List<FilterRule>();
		if (rule is FilterDoubleRule doubleRule)
		{
			// Each branch wraps the target parameter id in a new ParameterValueProvider, so on
			// success the list holds exactly one rule.
			ParameterValueProvider valueProvider = new ParameterValueProvider(parameterId);
			copiedRules.Add(new FilterDoubleRule(valueProvider, doubleRule.GetEvaluator(), doubleRule.RuleValue, doubleRule.Epsilon));
		}
		else if (rule is FilterStringRule stringRule)
		{
			ParameterValueProvider valueProvider = new ParameterValueProvider(parameterId);
			copiedRules.Add(new FilterStringRule(valueProvider, stringRule.GetEvaluator(), stringRule.RuleString));
		}
		else if (rule is FilterIntegerRule integerRule)
		{
			ParameterValueProvider valueProvider = new ParameterValueProvider(parameterId);
			copiedRules.Add(new FilterIntegerRule(valueProvider, integerRule.GetEvaluator(), integerRule.RuleValue));
		}
		else if (rule is FilterElementIdRule elementIdRule)
		{
			ParameterValueProvider valueProvider = new ParameterValueProvider(parameterId);
			copiedRules.Add(new FilterElementIdRule(valueProvider, elementIdRule.GetEvaluator(), elementIdRule.RuleValue));
		}
		else
		{
			return false;
		}
		return true;
	}
}
