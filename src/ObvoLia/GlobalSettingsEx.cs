/*
 * Holds per-document flags and ids as one object that is saved to and loaded from a string field
 * in extensible storage. GetSettings reads the stored object and falls back to a default instance,
 * so it never returns null. SetSettings writes whatever object it receives and reports success as
 * a bool. The storage names come from StringLookup in the static constructor.
 */
using System.Diagnostics;
using System.Windows.Controls;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Document = Autodesk.Revit.DB.Document;

namespace ObvoLia
{
	public class GlobalSettingsEx
	{
		public static readonly string RefCompLocGuidEx;

		public static readonly string RefCompLocNameEx;

		public static readonly string RefCompLocDataName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool updateIfcName = false;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool updateIfcReference = false;

		/// <summary>
		/// By default this is an instance parameter whose name is CodeTrackerUtils._Auto.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ParameterData idDoorFireRating = new ParameterData
		{
			Name = CodeTrackerUtils._Auto,
			Instance = true
		};

		/// <summary>
		/// Starts at -1 on a new instance, and so also in the fallback that GetSettings returns.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int idElementFilter = -1;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool filterIsExclusive = true;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool updateIfcClassification = false;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool updateIfcLayer = false;

		public bool UpdateIfcName
		{
			get
			{
				return updateIfcName;
			}
			set
			{
				updateIfcName = value;
			}
		}

		public bool UpdateIfcReference
		{
			get
			{
				return updateIfcReference;
			}
			set
			{
				updateIfcReference = value;
			}
		}

		public ParameterData IdDoorFireRating
		{
			get
			{
				return idDoorFireRating;
			}
			set
			{
				idDoorFireRating = value;
			}
		}

		public int IdElementFilter
		{
			get
			{
				return idElementFilter;
			}
			set
			{
				idElementFilter = value;
			}
		}

		public bool FilterIsExclusive
		{
			get
			{
				return filterIsExclusive;
			}
			set
			{
				filterIsExclusive = value;
			}
		}

		public bool UpdateIfcClassification
		{
			get
			{
				return updateIfcClassification;
			}
			set
			{
				updateIfcClassification = value;
			}
		}

		public bool UpdateIfcLayer
		{
			get
			{
				return updateIfcLayer;
			}
			set
			{
				updateIfcLayer = value;
			}
		}

		public GlobalSettingsEx()
		{
		}

		public static GlobalSettingsEx GetSettings(Document doc, bool readOnly)
		{
			GlobalSettingsEx globalSettingsEx = CommonUtils.StorageUtil.ReadDataFromStringFieldStorage_<GlobalSettingsEx>(GlobalSettingsEx.RefCompLocNameEx, GlobalSettingsEx.RefCompLocGuidEx, GlobalSettingsEx.RefCompLocDataName, doc, readOnly);
			// A null result from the read is replaced by a default instance carrying the field
			// defaults above.
			return (globalSettingsEx != null) ? globalSettingsEx : new GlobalSettingsEx();
		}

		public static bool SetSettings(object data, Document doc)
		{
			bool success = false;
			try
			{
				// data is typed as object, so what gets written is whatever the caller supplies;
				// an exception leaves success false.
				success = CommonUtils.StorageUtil.WriteStringFieldToStorage(GlobalSettingsEx.RefCompLocNameEx, GlobalSettingsEx.RefCompLocGuidEx, GlobalSettingsEx.RefCompLocDataName, data, doc);
			}
			catch
			{
			}
			return success;
		}

		/// <summary>
		/// Uses the same three lookup indices as GlobalNumberingEx, so both classes pass the same
		/// arguments to the storage helpers.
		/// </summary>
		static GlobalSettingsEx()
		{
			RefCompLocGuidEx = StringLookup.crr(73903);
			RefCompLocNameEx = StringLookup.crr(73794);
			RefCompLocDataName = StringLookup.crr(73812);
		}
	}
}
