using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoLia
{
    /// <summary>
    /// A classification rule of a rule set (component or system, see SourceType): elements of
    /// the given categories whose text matches get the code. Serialized with XmlSerializer.
    /// </summary>
    public class Rule
    {
        /// <summary>
        /// Category ids (BuiltInCategory values) the rule applies to.
        /// </summary>
        public List<int> Categories { get; set; } = new List<int>();
        /// <summary>
        /// The text matched, e.g. against the family and type name or a material name.
        /// </summary>
        public string Match { get; set; }
        /// <summary>
        /// The code given on a match.
        /// </summary>
        public string Code { get; set; }

        public Rule() { }

        /// <summary>
        /// Gives the code of the first rule, in list order, that matches the item. A rule matches
        /// when the item's category is one of its Categories (or it has none) and its Match is
        /// found in the item's family and type name, ignoring case. A rule without Match applies
        /// to every element of its categories; a rule with neither Match nor Categories, or
        /// without a Code, never matches.
        /// </summary>
        public static bool Evaluate(List<Rule> rules, CodeStructure item, out string value)
        {
            value = string.Empty;
            if (rules == null || item == null)
            {
                return false;
            }

            // The instance's category, or the type's when there is no instance.
            long? categoryId = item.Element?.Category?.Id.Value ?? item.ElementType?.Category?.Id.Value;
            string text = item.FamilyAndType ?? string.Empty;
            foreach (Rule rule in rules)
            {
                if (rule == null || string.IsNullOrWhiteSpace(rule.Code) || !rule.AppliesTo(categoryId))
                {
                    continue;
                }
                bool hasCategories = rule.Categories != null && rule.Categories.Count > 0;
                if (string.IsNullOrWhiteSpace(rule.Match) ? hasCategories : Contains(text, rule.Match))
                {
                    value = rule.Code.Trim();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the code of the first rule, in list order, whose Match is found in the text
        /// (e.g. a material name), ignoring case. Categories are not checked here: the text has
        /// no element, and the rule sets are already narrowed to the categories at hand (see
        /// RuleSetStorageEx). Rules without Match or Code are skipped.
        /// </summary>
        public static bool Evaluate(List<Rule> rules, string text, out string value)
        {
            value = string.Empty;
            if (rules == null || string.IsNullOrEmpty(text))
            {
                return false;
            }

            foreach (Rule rule in rules)
            {
                if (rule == null || string.IsNullOrWhiteSpace(rule.Code) || string.IsNullOrWhiteSpace(rule.Match))
                {
                    continue;
                }
                if (Contains(text, rule.Match))
                {
                    value = rule.Code.Trim();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the rule has no categories, or when the category is one of them. A rule with
        /// categories never applies to an unknown category.
        /// </summary>
        private bool AppliesTo(long? categoryId)
        {
            if (Categories == null || Categories.Count == 0)
            {
                return true;
            }
            return categoryId.HasValue && Categories.Any(c => c == categoryId.Value);
        }

        private static bool Contains(string text, string match)
        {
            return text.IndexOf(match, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
