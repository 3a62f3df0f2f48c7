using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Document = Autodesk.Revit.DB.Document;

namespace ObvoLia
{
	/// <summary>
	/// The component (NS 3457) and system (NS 3451) rule sets, each kept in the model as a
	/// serialised List&lt;Rule&gt; in a string field of its own storage. The rule files they are
	/// first loaded from sit at CodeTrackerUtils.GetDefaultRulesetPath(SourceType).
	/// </summary>
	public class RuleSetStorageEx
	{
		public static readonly string ruleSetCompNameEx;

		public static readonly string ruleSetCompGuidEx;

		public static readonly string ruleSetCompDataName;

		public static readonly string ruleSetSysNameEx;

		public static readonly string ruleSetSysGuidEx;

		public static readonly string ruleSetSysDataName;

		private Document Doc { get; set; }

		public RuleSetStorageEx(Document doc)
		{
			Doc = doc;
		}

		/// <summary>
		/// Reads the component rule file and stores its rules in the document, replacing the
		/// stored component rules. False, with nothing changed, when the file is missing or
		/// cannot be read as a rule list.
		/// </summary>
		public bool LoadFromFileComp(Document doc)
		{
			return LoadFromFile(doc ?? Doc, SourceType.TFMComponentType, ruleSetCompNameEx, ruleSetCompGuidEx, ruleSetCompDataName);
		}

		/// <summary>
		/// Same as LoadFromFileComp, for the system rule file and the stored system rules.
		/// </summary>
		public bool LoadFromFileSys(Document doc)
		{
			return LoadFromFile(doc ?? Doc, SourceType.TFMSystem, ruleSetSysNameEx, ruleSetSysGuidEx, ruleSetSysDataName);
		}

		/// <summary>
		/// The stored system rules that can apply to the given categories, in stored order (the
		/// first matching rule wins). Never null.
		/// </summary>
		public List<Rule> GetSystemRuleSet(Document doc, List<BuiltInCategory> bics)
		{
			List<Rule> rules = ReadRules(doc ?? Doc, ruleSetSysNameEx, ruleSetSysGuidEx, ruleSetSysDataName);
			return FilterByCategories(rules, bics?.Select(t => (long)t));
		}

		/// <summary>
		/// The stored component rules that can apply to the given categories. Never null.
		/// </summary>
		public List<Rule> GetComponentRuleSet(Document doc, List<BuiltInCategory> bics)
		{
			List<Rule> rules = ReadRules(doc ?? Doc, ruleSetCompNameEx, ruleSetCompGuidEx, ruleSetCompDataName);
			return FilterByCategories(rules, bics?.Select(t => (long)t));
		}

		/// <summary>
		/// Same as the other overload, with the categories given by their ids.
		/// </summary>
		public List<Rule> GetComponentRuleSet(Document doc, List<ElementId> categoryIds)
		{
			List<Rule> rules = ReadRules(doc ?? Doc, ruleSetCompNameEx, ruleSetCompGuidEx, ruleSetCompDataName);
			return FilterByCategories(rules, categoryIds?.Where(t => t != null).Select(t => t.Value));
		}

		/// <summary>
		/// Stores the rules as the document's component rules (TFMComponentType) or system rules
		/// (any other source type), replacing the stored set. Opens its own transaction when none
		/// is open; a write failure is reported as false.
		/// </summary>
		public bool SaveRuleSet(Document doc, SourceType sourceType, List<Rule> rules)
		{
			doc = doc ?? Doc;
			if (doc == null || rules == null)
			{
				return false;
			}
			try
			{
				return sourceType == SourceType.TFMComponentType
					? CommonUtils.StorageUtil.WriteStringFieldToStorage(ruleSetCompNameEx, ruleSetCompGuidEx, ruleSetCompDataName, rules, doc)
					: CommonUtils.StorageUtil.WriteStringFieldToStorage(ruleSetSysNameEx, ruleSetSysGuidEx, ruleSetSysDataName, rules, doc);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Nothing is written unless the whole file was read; a write failure is reported as
		/// false.
		/// </summary>
		private static bool LoadFromFile(Document doc, SourceType sourceType, string name, string guid, string dataName)
		{
			if (doc == null)
			{
				return false;
			}
			List<Rule> rules;
			try
			{
				string path = CodeTrackerUtils.GetDefaultRulesetPath(sourceType);
				if (string.IsNullOrEmpty(path) || !File.Exists(path))
				{
					return false;
				}
				// Deserialize throws when the file cannot be opened and returns false when it is
				// not a rule list.
				if (!CodeTrackerUtils.Deserialize<List<Rule>>(path, out string error, out rules) || rules == null)
				{
					return false;
				}
			}
			catch
			{
				return false;
			}

			bool written = false;
			try
			{
				written = CommonUtils.StorageUtil.WriteStringFieldToStorage(name, guid, dataName, rules, doc);
			}
			catch
			{
			}
			return written;
		}

		/// <summary>
		/// An empty list when nothing, or nothing readable, is stored.
		/// </summary>
		private static List<Rule> ReadRules(Document doc, string name, string guid, string dataName)
		{
			if (doc == null)
			{
				return new List<Rule>();
			}
			List<Rule> rules = null;
			try
			{
				rules = CommonUtils.StorageUtil.ReadDataFromStringFieldStorage_<List<Rule>>(name, guid, dataName, doc, true);
			}
			catch
			{
			}
			return rules ?? new List<Rule>();
		}

		/// <summary>
		/// Keeps the rules without categories and those naming at least one of the given
		/// categories. With no category list at all every rule is kept.
		/// </summary>
		private static List<Rule> FilterByCategories(List<Rule> rules, IEnumerable<long> categoryIds)
		{
			List<Rule> valid = rules.Where(t => t != null).ToList();
			if (categoryIds == null)
			{
				return valid;
			}
			HashSet<long> ids = new HashSet<long>(categoryIds);
			return valid.Where(t => t.Categories == null || t.Categories.Count == 0 || t.Categories.Any(c => ids.Contains(c))).ToList();
		}

		/// <summary>
		/// The storage names, GUIDs and field names come from lookup keys of their own, so the
		/// two rule sets and the other storages never share a schema.
		/// </summary>
		static RuleSetStorageEx()
		{
			ruleSetCompNameEx = StringLookup.crr(74601);
			ruleSetCompGuidEx = StringLookup.crr(74602);
			ruleSetCompDataName = StringLookup.crr(74603);
			ruleSetSysNameEx = StringLookup.crr(74611);
			ruleSetSysGuidEx = StringLookup.crr(74612);
			ruleSetSysDataName = StringLookup.crr(74613);
		}
	}
}
