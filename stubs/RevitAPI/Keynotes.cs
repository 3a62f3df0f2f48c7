// Stand-in of the Revit API (RevitAPI.dll): the keynote and assembly code tables and the external
// resource references they are loaded from. A table reads its entries from a tab-separated file
// (one entry a line: key, text, then parent key for keynotes, level and category for assembly
// codes), keeps them and the file's path, and is saved with them in the model file.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum PathType { Relative, Absolute }

	public enum ExternalResourceLoadStatus { Uninitialized, Failure, Success, ResourceAlreadyCurrent }

	public class ModelPath
	{
		internal ModelPath(string path) { UserVisiblePath = path; }
		internal string UserVisiblePath { get; }
	}

	public static class ModelPathUtils
	{
		public static ModelPath ConvertUserVisiblePathToModelPath(string strPath) => new ModelPath(strPath);
	}

	public class ExternalResourceType
	{
		internal ExternalResourceType() { }
	}

	public class ExternalResourceTypes
	{
		public static class BuiltInExternalResourceTypes
		{
			public static ExternalResourceType KeynoteTable { get; } = new ExternalResourceType();
			public static ExternalResourceType AssemblyCodeTable { get; } = new ExternalResourceType();
		}
	}

	/// <summary>A reference to a local file; an absolute path is kept as it is.</summary>
	public class ExternalResourceReference
	{
		private ExternalResourceReference(ExternalResourceType type, string path) { ResourceType = type; InSessionPath = path; }
		internal ExternalResourceType ResourceType { get; }
		internal string InSessionPath { get; }

		public static ExternalResourceReference CreateLocalResource(Document doc, ExternalResourceType resourceType, ModelPath path, PathType pathType) =>
			new ExternalResourceReference(resourceType, pathType == PathType.Absolute ? Path.GetFullPath(path.UserVisiblePath) : path.UserVisiblePath);
	}

	/// <summary>The lines of a file that could not be read as entries.</summary>
	public class KeyBasedTreeEntriesLoadResults
	{
		internal readonly List<string> Errors = new List<string>();
	}

	public abstract partial class KeyBasedTreeEntryTable : Element
	{
		/// <summary>The entries, each the fields of its line, and the file they were loaded from.</summary>
		internal List<string[]> Entries = new List<string[]>();
		internal string FileName = "";
		internal abstract ExternalResourceType ResourceType { get; }
		internal abstract string[] FieldNames { get; }

		/// <summary>The document's table; every project has one, so one that the model file lacks is made here.</summary>
		internal static T Of<T>(Document doc, string name) where T : KeyBasedTreeEntryTable, new()
		{
			T table = doc.Elements.Values.OfType<T>().FirstOrDefault();
			if (table != null) return table;
			table = new T { Id = new ElementId(doc.NextId) };
			table.SetNameQuietly(name);
			doc.Insert(table);
			return table;
		}

		/// <summary>Replaces the entries with those of the referenced file (inside a transaction); a
		/// missing file, a line without key and text or a repeated key loads nothing.</summary>
		public ExternalResourceLoadStatus LoadFrom(ExternalResourceReference resourceReference, KeyBasedTreeEntriesLoadResults loadResults)
		{
			if (resourceReference.ResourceType != ResourceType)
				throw new Exceptions.ArgumentException("The reference is not of this table's resource type.");
			string path = resourceReference.InSessionPath;
			if (!File.Exists(path))
			{
				loadResults.Errors.Add("The file does not exist: " + path);
				return ExternalResourceLoadStatus.Failure;
			}
			List<string[]> entries = new List<string[]>();
			string[] lines = File.ReadAllLines(path);
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Trim().Length == 0) continue;
				string[] fields = lines[i].Split('\t').Select(f => f.Trim()).ToArray();
				if (fields.Length < 2 || fields[0].Length == 0 || entries.Any(e => e[0] == fields[0]))
					loadResults.Errors.Add("Line " + (i + 1) + ": " + lines[i]);
				else entries.Add(fields);
			}
			if (loadResults.Errors.Count > 0 || entries.Count == 0) return ExternalResourceLoadStatus.Failure;
			List<string[]> oldEntries = Entries;
			string oldFile = FileName;
			Document.Changed(() => { Entries = oldEntries; FileName = oldFile; });
			Entries = entries;
			FileName = path;
			return ExternalResourceLoadStatus.Success;
		}
	}

	public class KeynoteTable : KeyBasedTreeEntryTable
	{
		internal override ExternalResourceType ResourceType => ExternalResourceTypes.BuiltInExternalResourceTypes.KeynoteTable;
		internal override string[] FieldNames => new[] { "key", "text", "parent" };
		public static KeynoteTable GetKeynoteTable(Document doc) => Of<KeynoteTable>(doc, "Keynote Table");
	}

	public class AssemblyCodeTable : KeyBasedTreeEntryTable
	{
		internal override ExternalResourceType ResourceType => ExternalResourceTypes.BuiltInExternalResourceTypes.AssemblyCodeTable;
		internal override string[] FieldNames => new[] { "key", "text", "level", "category" };
		public static AssemblyCodeTable GetAssemblyCodeTable(Document doc) => Of<AssemblyCodeTable>(doc, "Assembly Code Table");
	}
}
