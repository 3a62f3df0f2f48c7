// Stand-in of the Revit API (RevitAPI.dll): the document, its elements and its undo log, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
	public class Document
	{
		internal readonly SortedDictionary<long, Element> Elements = new SortedDictionary<long, Element>();
		internal readonly List<Action> UndoLog = new List<Action>();
		internal int OpenTransactions;
		internal long NextId = 1000000;

		public Document(Application application)
		{
			Application = application;
			ParameterBindings = new BindingMap(this);
			Settings = new Settings(this);
		}

		public Application Application { get; }
		public string Title { get; set; } = "Project";
		public string PathName { get; internal set; } = "";
		public bool IsFamilyDocument { get; set; }
		/// <summary>
		/// Always false in this stub, while Revit reports true for a workshared model.
		/// </summary>
		public bool IsWorkshared => false;
		public bool IsModifiable => OpenTransactions > 0;
		public bool IsReadOnly => false;
		public BindingMap ParameterBindings { get; }
		public Settings Settings { get; }
		public ProjectInfo ProjectInformation => Elements.Values.OfType<ProjectInfo>().FirstOrDefault();

		public Element GetElement(ElementId id)
		{
			if (id is null) return null;
			return Elements.TryGetValue(id.Value, out Element e) ? e : null;
		}

		public Element GetElement(string uniqueId) => Elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

		public ICollection<ElementId> Delete(ElementId id)
		{
			Element e = GetElement(id);
			if (e == null) throw new Exceptions.ArgumentException("The element does not exist in the document.");
			List<ElementId> deleted = new List<ElementId>();
			foreach (Element dependent in Elements.Values.Where(x => x.HostElementId == id).ToList())
				deleted.AddRange(Delete(dependent.Id));
			Remove(e);
			if (e is SharedParameterElement spe) ParameterBindings.RemoveFor(spe);
			deleted.Add(id);
			return deleted;
		}

		/// <summary>
		/// Does nothing in this stub, while Revit recomputes the model after changes.
		/// </summary>
		public void Regenerate() { }

		public Units GetUnits() => new Units();

		public WorksetId GetWorksetId(ElementId id) => WorksetId.InvalidWorksetId;

		public void Save()
		{
			if (string.IsNullOrEmpty(PathName)) throw new Exceptions.InvalidOperationException("The document has never been saved.");
			ModelFile.Write(this, PathName);
		}

		public void SaveAs(string path)
		{
			ModelFile.Write(this, path);
			PathName = path;
		}

		public bool Close(bool saveModified) => true;

		/// <summary>Throws as Revit does when the document is changed outside a transaction.</summary>
		internal void CheckModifiable()
		{
			if (!IsModifiable)
				throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
		}

		internal void Changed(Action undo)
		{
			CheckModifiable();
			UndoLog.Add(undo);
		}

		internal void UndoTo(int mark)
		{
			while (UndoLog.Count > mark)
			{
				Action a = UndoLog[UndoLog.Count - 1];
				UndoLog.RemoveAt(UndoLog.Count - 1);
				a();
			}
		}

		/// <summary>Adds a new element, inside a transaction, with a fresh id.</summary>
		internal T Add<T>(T e) where T : Element
		{
			CheckModifiable();
			e.Id = new ElementId(NextId++);
			Insert(e);
			UndoLog.Add(() => Elements.Remove(e.Id.Value));
			return e;
		}

		/// <summary>Adds an element as read from the model file.</summary>
		internal void Insert(Element e)
		{
			e.Document = this;
			Elements[e.Id.Value] = e;
			if (e.Id.Value >= NextId) NextId = e.Id.Value + 1;
		}

		private void Remove(Element e)
		{
			CheckModifiable();
			Elements.Remove(e.Id.Value);
			e.Deleted = true;
			UndoLog.Add(() => { Elements[e.Id.Value] = e; e.Deleted = false; });
		}
	}

	public class Settings
	{
		internal Settings(Document doc) { Categories = new Categories(doc); }
		public Categories Categories { get; }
	}

	public class Units
	{
		/// <summary>
		/// Always gives millimetres in this stub, while Revit returns the project's own format for
		/// the spec.
		/// </summary>
		public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) => new FormatOptions();
	}

	public class FormatOptions
	{
		public ForgeTypeId GetUnitTypeId() => UnitTypeId.Millimeters;
	}

	public static class UnitTypeId
	{
		public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
		internal static ForgeTypeId Feet { get; } = new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
	}

	public static class UnitUtils
	{
		/// <summary>Revit's internal length unit is the foot.</summary>
		public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) =>
			unitTypeId == UnitTypeId.Millimeters ? value * 304.8 : value;

		/// <summary>
		/// Only millimetres are converted in this stub (304.8 mm gives 1 foot); any other unit
		/// comes back unchanged, while Revit converts every unit.
		/// </summary>
		public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) =>
			unitTypeId == UnitTypeId.Millimeters ? value / 304.8 : value;
	}

	public class WorksetId
	{
		public static readonly WorksetId InvalidWorksetId = new WorksetId(-1);
		public WorksetId(int id) { IntegerValue = id; }
		public int IntegerValue { get; }
	}

	public class WorksetTable
	{
		/// <summary>
		/// Always null in this stub, while Revit returns the workset with that id.
		/// </summary>
		public Workset GetWorkset(WorksetId id) => null;
	}

	public class Workset
	{
		public string Name { get; internal set; }
	}
}
