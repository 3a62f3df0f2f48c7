/*
 * Holds one shared parameter's GUID, name, data type, instance flag and target categories; the
 * constructor leaves the Parameter element null.
 */
extern alias trans;

using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace ObvoLia
{
	class ParameterCache
	{
		public ParameterCache(Guid guid, string name, ForgeTypeId forgeType, bool isInstance, IEnumerable<BuiltInCategory> builtInCategories)
		{
			Name = name;
			GUID = guid;
			ForgeTypeId = forgeType;
			// Captured once, so later assignments to ForgeTypeId do not update this text, and a
			// null forgeType throws here.
			strForgeTypeId = forgeType.ToString();
			IsInstance = isInstance;
			BuiltInCategories = builtInCategories;
		}
		public Guid GUID
		{
			get; set;
		}
		public string Name
		{
			get; set;
		}
		public string strForgeTypeId
		{
			get; set;
		}
		public ForgeTypeId ForgeTypeId
		{
			get; set;
		}
		public SharedParameterElement Parameter
		{
			get; set;
		}
		public bool IsInstance
		{
			get; set;
		}
		public IEnumerable<BuiltInCategory> BuiltInCategories
		{
			get; set;
		}
	}
}
