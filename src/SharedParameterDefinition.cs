/*
 * Holds one shared parameter's GUID, name, data type with its string key, instance flag and
 * binding categories, plus a SharedParameterElement slot that the constructor leaves unset.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

internal class SharedParameterDefinition
{
	public Guid ParameterGuid { get; set; }

	public string Name { get; set; }

	public string DataTypeKey { get; set; }

	public ForgeTypeId DataType { get; set; }

	public SharedParameterElement SharedParameter { get; set; }

	public bool IsInstance { get; set; } = false;

	public IEnumerable<BuiltInCategory> Categories { get; set; }

	public SharedParameterDefinition(Guid guid, string name, ForgeTypeId forgeTypeId, bool isInstance, IEnumerable<BuiltInCategory> bindingCategoryIds)
	{
		Name = name;
		ParameterGuid = guid;
		DataType = forgeTypeId;
		// The key comes from ToString on the type id, so a null forgeTypeId throws here.
		DataTypeKey = forgeTypeId.ToString();
		IsInstance = isInstance;
		Categories = bindingCategoryIds;
	}
}
