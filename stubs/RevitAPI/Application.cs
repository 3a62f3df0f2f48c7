// Stand-in of the Revit API (RevitAPI.dll): the application, shared parameter files in Revit's text
// format, and the creation helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
	public class Application
	{
		public Application() { Create = new Creation.Application(); }

		public Creation.Application Create { get; }
		public string SharedParametersFilename { get; set; } = "";
		public string VersionNumber => "2024";

		public DefinitionFile OpenSharedParameterFile()
		{
			if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
			return DefinitionFile.Read(SharedParametersFilename);
		}

		public Document OpenDocumentFile(string modelPath) => ModelFile.Read(this, modelPath);
	}
}

namespace Autodesk.Revit.Creation
{
	public class Application
	{
		public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
		public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
	}
}

namespace Autodesk.Revit.DB
{
	public class ExternalDefinitionCreationOptions
	{
		public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
		public string Name { get; set; }
		public ForgeTypeId Type { get; set; }
		public Guid? GUID { get; set; }
		public bool UserModifiable { get; set; } = true;
		public bool Visible { get; set; } = true;
		public string Description { get; set; } = "";
		public bool HideWhenNoValue { get; set; }
	}

	/// <summary>A shared parameter file: *META, *GROUP and *PARAM lines, tab separated, as Revit writes them.</summary>
	public class DefinitionFile
	{
		private static readonly Dictionary<string, ForgeTypeId> Types = new Dictionary<string, ForgeTypeId>
		{
			{ "TEXT", SpecTypeId.String.Text }, { "YESNO", SpecTypeId.Boolean.YesNo }, { "INTEGER", SpecTypeId.Int.Integer },
			{ "NUMBER", SpecTypeId.Number }, { "LENGTH", SpecTypeId.Length }, { "ANGLE", SpecTypeId.Angle }, { "SLOPE", SpecTypeId.Slope },
		};

		internal DefinitionFile(string path) { Filename = path; Groups = new DefinitionGroups(this); }

		public string Filename { get; }
		public DefinitionGroups Groups { get; }

		internal static DefinitionFile Read(string path)
		{
			DefinitionFile file = new DefinitionFile(path);
			Dictionary<string, DefinitionGroup> byId = new Dictionary<string, DefinitionGroup>();
			foreach (string line in File.ReadAllLines(path))
			{
				string[] f = line.Split('\t');
				if (f[0] == "GROUP" && f.Length >= 3)
					byId[f[1]] = file.Groups.Add(f[2], int.Parse(f[1]));
				else if (f[0] == "PARAM" && f.Length >= 6 && byId.TryGetValue(f[5], out DefinitionGroup g))
				{
					ExternalDefinition d = new ExternalDefinition(f[2], Types.TryGetValue(f[3], out ForgeTypeId t) ? t : SpecTypeId.String.Text)
					{
						GUID = new Guid(f[1]),
						Visible = f.Length <= 6 || f[6] != "0",
						Description = f.Length > 7 ? f[7] : "",
						UserModifiable = f.Length <= 8 || f[8] != "0",
						HideWhenNoValue = f.Length > 9 && f[9] == "1",
						OwnerGroup = g,
					};
					g.Definitions.Items.Add(d);
				}
			}
			return file;
		}

		internal void Write()
		{
			List<string> lines = new List<string>
			{
				"# This is a Revit shared parameter file.",
				"# Do not edit manually.",
				"*META\tVERSION\tMINVERSION",
				"META\t2\t1",
				"*GROUP\tID\tNAME",
			};
			lines.AddRange(Groups.Items.Select(g => "GROUP\t" + g.Id + "\t" + g.Name));
			lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
			foreach (DefinitionGroup g in Groups.Items)
				foreach (ExternalDefinition d in g.Definitions.Items)
					lines.Add(string.Join("\t", "PARAM", d.GUID.ToString(), d.Name, Types.First(t => t.Value == d.GetDataType()).Key, "", g.Id.ToString(),
						d.Visible ? "1" : "0", d.Description ?? "", d.UserModifiable ? "1" : "0", d.HideWhenNoValue ? "1" : "0"));
			File.WriteAllLines(Filename, lines);
		}
	}

	public class DefinitionGroups : IEnumerable<DefinitionGroup>
	{
		private readonly DefinitionFile file;
		internal readonly List<DefinitionGroup> Items = new List<DefinitionGroup>();
		internal DefinitionGroups(DefinitionFile file) { this.file = file; }

		internal DefinitionGroup Add(string name, int id)
		{
			DefinitionGroup g = new DefinitionGroup(file, name, id);
			Items.Add(g);
			return g;
		}

		public DefinitionGroup get_Item(string name) => Items.FirstOrDefault(g => g.Name == name);
		[System.Runtime.CompilerServices.IndexerName("Group")]
		public DefinitionGroup this[string name] => get_Item(name);
		public int Size => Items.Count;
		public bool IsEmpty => Items.Count == 0;

		public DefinitionGroup Create(string name)
		{
			if (string.IsNullOrEmpty(name)) throw new Exceptions.ArgumentException("The group name is empty.");
			if (get_Item(name) != null) throw new Exceptions.ArgumentException("A group with this name already exists.");
			DefinitionGroup g = Add(name, Items.Count == 0 ? 1 : Items.Max(x => x.Id) + 1);
			file.Write();
			return g;
		}

		public IEnumerator<DefinitionGroup> GetEnumerator() => Items.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class DefinitionGroup
	{
		private readonly DefinitionFile file;
		internal DefinitionGroup(DefinitionFile file, string name, int id) { this.file = file; Name = name; Id = id; Definitions = new Definitions(this); }
		internal int Id { get; }
		internal DefinitionFile File => file;
		public string Name { get; }
		public Definitions Definitions { get; }
	}

	public class Definitions : IEnumerable<Definition>
	{
		private readonly DefinitionGroup group;
		internal readonly List<ExternalDefinition> Items = new List<ExternalDefinition>();
		internal Definitions(DefinitionGroup group) { this.group = group; }

		public Definition get_Item(string name) => Items.FirstOrDefault(d => d.Name == name);
		public int Size => Items.Count;
		public bool IsEmpty => Items.Count == 0;
		public bool Contains(Definition d) => Items.Contains(d);

		public Definition Create(ExternalDefinitionCreationOptions options)
		{
			if (get_Item(options.Name) != null) throw new Exceptions.ArgumentException("A definition with this name already exists in the group.");
			ExternalDefinition d = new ExternalDefinition(options.Name, options.Type)
			{
				GUID = options.GUID ?? Guid.NewGuid(),
				Visible = options.Visible,
				UserModifiable = options.UserModifiable,
				Description = options.Description,
				HideWhenNoValue = options.HideWhenNoValue,
				OwnerGroup = group,
			};
			Items.Add(d);
			group.File.Write();
			return d;
		}

		public IEnumerator<Definition> GetEnumerator() => Items.Cast<Definition>().GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
