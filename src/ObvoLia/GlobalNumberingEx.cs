/*
 * Reads and writes a string-to-string settings map in the document's extensible storage. The map
 * is addressed by three names that the static constructor takes from StringLookup once.
 */
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System.Windows.Controls;
using Document = Autodesk.Revit.DB.Document;

namespace ObvoLia
{
	public class GlobalNumberingEx
	{
		public static readonly string AutoTypeGuidEx;

		public static readonly string AutoTypeNameEx;

		public static readonly string AutoTypeDataName;

		public GlobalNumberingEx()
		{
		}

		public static IDictionary<string, string> GetSettings(Document doc)
		{
			return CommonUtils.StorageUtil.ReadDataDictionary_(GlobalNumberingEx.AutoTypeNameEx, GlobalNumberingEx.AutoTypeGuidEx, GlobalNumberingEx.AutoTypeDataName, doc, true);
		}

		/// <summary>
		/// Any exception from the write is swallowed, so false covers both a failed write and a
		/// thrown error.
		/// </summary>
		public static bool SetSettings(Document doc, Dictionary<string, string> data)
		{
			bool stored = false;
			try
			{
				stored = CommonUtils.StorageUtil.WriteMapFieldToStorage(GlobalNumberingEx.AutoTypeNameEx, GlobalNumberingEx.AutoTypeGuidEx, GlobalNumberingEx.AutoTypeDataName, data, doc);
			}
			catch
			{
			}
			return stored;
		}

		/// <summary>
		/// Passes the same three lookup indices as the static constructor of GlobalSettingsEx.
		/// </summary>
		static GlobalNumberingEx()
		{
			AutoTypeGuidEx = StringLookup.crr(73903);
			AutoTypeNameEx = StringLookup.crr(73794);
			AutoTypeDataName = StringLookup.crr(73812);
		}
	}
}
