/*
 * Static Revit helpers that write values into element parameters, clear them, read
 * compound-structure layers and materials from wall, ceiling, roof and floor types, build display
 * strings, and cut classification codes on CodeStructure items to shorter forms. Integer parameter
 * keys follow one convention in both GetParameter and SetParameterItem: -1 means no parameter, any
 * other negative value is cast to a BuiltInParameter, and a non-negative value is the id of a
 * ParameterElement whose definition is looked up on the element. Each write is delegated to
 * SharedParameterFactory, and each method reports failure by returning false.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        /// SetParameterSource
        /// </summary>
		public static bool SetParameterSource(Element element, string parameterKey, string value)
		{
			// An empty key, or a key that ParseValue cannot read, gives false before the element
			// is touched.
			if (!string.IsNullOrEmpty(parameterKey) && ParseValue(parameterKey, out object obj))
			{
				if (!(obj is Guid))
				{
					// Values that are not a Guid are accepted only as a negative ElementId. Its
					// integer text, such as "-1002", is parsed into a BuiltInParameter, and any
					// other value gives false.
					if (!(obj is ElementId elementId) || elementId.IntegerValue >= 0 || !Enum.TryParse<BuiltInParameter>(elementId.IntegerValue.ToString(), ignoreCase: true, out BuiltInParameter builtInParameter))
					{
						return false;
					}
					return SharedParameterFactory.SetStringParameter(value, element, builtInParameter);
				}
				// A Guid key is written only when the element's document already holds a shared
				// parameter with that Guid.
				SharedParameterElement sharedParameterElement = SharedParameterElement.Lookup(element.Document, (Guid)obj);
				if (sharedParameterElement == null)
				{
					return false;
				}
				return SharedParameterFactory.SetStringParameter(value, element, (Guid)obj);
			}
			return false;
		}

        /// <summary>
        /// SetParameterItem
        /// </summary>
		public static bool SetParameterItem(Element element, int parameterKey, string value)
		{
			// Checking -1 first keeps the "no parameter" key from being cast to a BuiltInParameter
			// by the negative branch.
			if (parameterKey != -1 && element != null)
			{
				if (value == null)
				{
					// A null value clears the parameter to an empty string rather than being
					// passed on as null.
					value = string.Empty;
				}
				if (parameterKey < 0)
				{
					BuiltInParameter builtInParameter = (BuiltInParameter)parameterKey;
					return SharedParameterFactory.SetStringParameter(value, element, builtInParameter);
				}
				// A non-negative key that resolves to something other than a ParameterElement, or
				// to nothing, falls through to false.
				if (element.Document.GetElement(new ElementId(parameterKey)) is ParameterElement parameterElement)
				{
					return SharedParameterFactory.SetStringParameter(value, element, parameterElement.GetDefinition());
				}
			}
			return false;
		}

        /// <summary>
        /// SetParameterItem
        /// </summary>
		public static bool SetParameterItem(Element element, ZoneData data, int pairIndex)
		{
			// Copies the source value of pair pairIndex onto the target parameter of the element,
			// converting by the target's storage type. Returns false on a missing pair side, a
			// missing parameter or an unconvertible value.
			if (data.ParameterPair[pairIndex].Target == null)
			{
				return false;
			}
			if (data.ParameterPair[pairIndex].Source == null)
			{
				return false;
			}
			ParameterItem target = data.ParameterPair[pairIndex].Target;
			ParameterItem source = data.ParameterPair[pairIndex].Source;
			object obj = source.Value;
			// A DBNull value (from a database-backed source) is turned into an empty string so it
			// can still be written or parsed.
			if (obj == DBNull.Value)
			{
				obj = string.Empty;
			}
			// The target is found through the same key convention as GetParameter, so a -1 key or
			// a parameter the element lacks stops here.
			if (!GetParameter(element, target.ParameterKey, out Parameter p))
			{
				return false;
			}
			// The conversion is chosen by the StorageType recorded on the target ParameterItem,
			// not by the live parameter's own StorageType.
			if (target.StorageType == StorageType.String)
			{
				// An ElementId written into a text parameter is shown as the name of the element
				// it refers to, and an id that no longer resolves gives false.
				if (obj is ElementId elementId)
				{
					Element referencedElement = element.Document.GetElement(elementId);
					if (referencedElement == null)
					{
						return false;
					}
					return SharedParameterFactory.SetStringParameter(referencedElement.Name, p, isVariable: false);
				}
				if (obj is double length)
				{
					// A double is treated as a length in internal units, converted to the
					// document's length display unit and rounded to a whole number. For example,
					// 1.0 internal unit shown in millimetres becomes 304.8, which is written as
					// "305".
					FormatOptions formatOptions = element.Document.GetUnits().GetFormatOptions(SpecTypeId.Length);
					double displayLength = UnitUtils.ConvertFromInternalUnits(length, formatOptions.GetUnitTypeId());
					displayLength = Math.Round(displayLength, 0);
					return SharedParameterFactory.SetStringParameter(displayLength.ToString(), p, isVariable: false);
				}
				return SharedParameterFactory.SetStringParameter(obj.ToString(), p, isVariable: false);
			}
			if (target.StorageType == StorageType.Integer)
			{
				// An int is written as it is. Any other value is parsed from its text, and text
				// that is not an integer falls out of this branch to the final false.
				if (obj is int intValue)
				{
					return SharedParameterFactory.SetIntParameter(intValue, p, isVariable: false);
				}
				if (int.TryParse(obj.ToString(), out int parsedInt))
				{
					return SharedParameterFactory.SetIntParameter(parsedInt, p, isVariable: false);
				}
			}
			else
			{
				if (target.StorageType == StorageType.Double)
				{
					if (obj is double doubleValue)
					{
						return SharedParameterFactory.SetDoubleParameter(doubleValue, p, isVariable: false);
					}
					if (double.TryParse(obj.ToString(), out double result))
					{
						return SharedParameterFactory.SetDoubleParameter(result, p, isVariable: false);
					}
					return false;
				}
				// Only a valid, non-negative ElementId is written. Negative ids such as built-in
				// category ids are refused, and an exception from the setter is turned into false.
				if (target.StorageType == StorageType.ElementId && obj is ElementId referenceId && !(referenceId == ElementId.InvalidElementId))
				{
					if (referenceId.IntegerValue < 0)
					{
						return false;
					}
					bool written = false;
					try
					{
						written = SharedParameterFactory.SetElementIdParameter(referenceId, p, isVariable: false);
					}
					catch
					{
						return false;
					}
					return written;
				}
			}
			return false;
		}

        /// <summary>
        /// SetParameter
        /// </summary>
		public static bool SetParameter(Parameter p, object value)
		{
			// Follows the same conversion rules as the ZoneData overload, but takes the storage
			// type from the parameter itself and reaches the document through the parameter's
			// owning element.
			if (value == DBNull.Value)
			{
				value = string.Empty;
			}
			if (p.StorageType == StorageType.String)
			{
				if (value is ElementId elementId)
				{
					Element element = p.Element.Document.GetElement(elementId);
					if (element == null)
					{
						return false;
					}
					return SharedParameterFactory.SetStringParameter(element.Name, p, isVariable: false);
				}
				if (value is double length)
				{
					// The length-to-text example is the same: 1.0 internal unit shown in
					// millimetres becomes "305". Math.Round here rounds a .5 value to the nearest
					// even number.
					FormatOptions formatOptions = p.Element.Document.GetUnits().GetFormatOptions(SpecTypeId.Length);
					double displayLength = UnitUtils.ConvertFromInternalUnits(length, formatOptions.GetUnitTypeId());
					displayLength = Math.Round(displayLength, 0);
					return SharedParameterFactory.SetStringParameter(displayLength.ToString(), p, isVariable: false);
				}
				return SharedParameterFactory.SetStringParameter(value.ToString(), p, isVariable: false);
			}
			if (p.StorageType == StorageType.Integer)
			{
				if (value is int intValue)
				{
					return SharedParameterFactory.SetIntParameter(intValue, p, isVariable: false);
				}
				if (int.TryParse(value.ToString(), out int parsedInt))
				{
					return SharedParameterFactory.SetIntParameter(parsedInt, p, isVariable: false);
				}
			}
			else
			{
				if (p.StorageType == StorageType.Double)
				{
					if (value is double doubleValue)
					{
						return SharedParameterFactory.SetDoubleParameter(doubleValue, p, isVariable: false);
					}
					if (double.TryParse(value.ToString(), out double result))
					{
						return SharedParameterFactory.SetDoubleParameter(result, p, isVariable: false);
					}
					return false;
				}
				// ElementId values are written only when they are valid and non-negative, and a
				// setter exception becomes false.
				if (p.StorageType == StorageType.ElementId && value is ElementId referenceId && !(referenceId == ElementId.InvalidElementId))
				{
					if (referenceId.IntegerValue < 0)
					{
						return false;
					}
					bool written = false;
					try
					{
						written = SharedParameterFactory.SetElementIdParameter(referenceId, p, isVariable: false);
					}
					catch
					{
						return false;
					}
					return written;
				}
			}
			return false;
		}

        /// <summary>
        /// ReSetParameter
        /// </summary>
		public static bool ReSetParameter(Parameter p)
		{
			if (p == null)
			{
				return false;
			}
			// Text parameters are cleared to an empty string, and ElementId parameters are cleared
			// to InvalidElementId.
			if (p.StorageType == StorageType.String)
			{
				return SharedParameterFactory.SetStringParameter(string.Empty, p, isVariable: false);
			}
			if (p.StorageType == StorageType.Integer)
			{
				// Numeric parameters without a value already count as cleared, so true is returned
				// without writing. Otherwise they are set to zero. Storage types not listed here
				// give false.
				if (p.HasValue)
				{
					return SharedParameterFactory.SetIntParameter(0, p, isVariable: false);
				}
				return true;
			}
			if (p.StorageType == StorageType.Double)
			{
				if (p.HasValue)
				{
					return SharedParameterFactory.SetDoubleParameter(0.0, p, isVariable: false);
				}
				return true;
			}
			if (p.StorageType == StorageType.ElementId)
			{
				return SharedParameterFactory.SetElementIdParameter(ElementId.InvalidElementId, p, isVariable: false);
            }
			return false;
		}

		public static bool GetCompoundStructureLayers(ElementType elem, out IList<CompoundStructureLayer> compoundStructureLayers)
		{
			compoundStructureLayers = null;
			if (elem == null)
			{
				return false;
			}

			CompoundStructure compoundStructure = null;

			// Only wall, ceiling, roof and floor types can carry a compound structure. Any other
			// ElementType, or one of these types with no structure, gives false.
			if (elem is WallType wallType)
				compoundStructure = wallType.GetCompoundStructure();
			else if (elem is CeilingType ceilingType)
				compoundStructure = ceilingType.GetCompoundStructure();
			else if (elem is RoofType roofType)
				compoundStructure = roofType.GetCompoundStructure();
			else if (elem is FloorType floorType)
				compoundStructure = floorType.GetCompoundStructure();

			if (compoundStructure == null)
				return false;

			compoundStructureLayers = compoundStructure.GetLayers();

			return compoundStructureLayers != null;
		}

        /// <summary>
        /// GetMainCoreLayerMaterial
        /// </summary>
		public static bool GetMainCoreLayerMaterial(ElementType elem, out string name)
		{
			// The name starts as the type name, so callers get a usable label even when the method
			// returns false for a non-null type.
			name = elem?.Name;
			CompoundStructure compoundStructure = null;
			if (elem == null)
			{
				return false;
			}
			if (elem is WallType)
			{
				WallType wallType = elem as WallType;
				compoundStructure = wallType.GetCompoundStructure();
			}
			if (elem is CeilingType)
			{
				CeilingType ceilintType = elem as CeilingType;
				compoundStructure = ceilintType.GetCompoundStructure();
			}
			if (elem is RoofType)
			{
				RoofType roofType = elem as RoofType;
				compoundStructure = roofType.GetCompoundStructure();
			}
			if (elem is FloorType)
			{
				FloorType floorType = elem as FloorType;
				compoundStructure = floorType.GetCompoundStructure();
			}
			if (compoundStructure == null)
			{
				return false;
			}
			CompoundStructureLayer compoundStructureLayer = null;
			double maxWidth = 0;
			// Picks the widest core layer. Because the test is strictly greater, the first of
			// equal widths wins and zero-width layers are never picked. For example, core widths
			// 0.1, 0.3 and 0.3 select the second layer.
			for (int i = 0; i < compoundStructure.LayerCount; i++)
			{
				if (compoundStructure.IsCoreLayer(i))
				{
					CompoundStructureLayer layer = compoundStructure.GetLayers()[i];
					if (layer.Width > maxWidth)
					{
						compoundStructureLayer = layer;
						maxWidth = layer.Width;
					}
				}
			}
			// A structure with no core layer of positive width gives false.
			if (compoundStructureLayer == null)
			{
				return false;
			}
			Material material = elem.Document.GetElement(compoundStructureLayer.MaterialId) as Material;
			// If the layer has no material, the type name is kept and the method still returns
			// true.
			name = ((material == null) ? elem.Name : material.Name);
			return true;
		}

        /// <summary>
        /// GetCompoundStructure
        /// </summary>
		public static bool GetCompoundStructure(ElementType elem, out CompoundStructure compoundStructure)
		{
			compoundStructure = null;
			if (elem == null)
			{
				return false;
			}
			// The type checks follow the same order as GetCompoundStructureLayers, and other
			// element types leave the out value null.
			if (elem is WallType)
			{
				WallType wallType = elem as WallType;
				compoundStructure = wallType.GetCompoundStructure();
			}
			else if (elem is CeilingType)
			{
				CeilingType ceilintType = elem as CeilingType;
				compoundStructure = ceilintType.GetCompoundStructure();
			}
			else if (elem is RoofType)
			{
				RoofType roofType = elem as RoofType;
				compoundStructure = roofType.GetCompoundStructure();
			}
			else if (elem is FloorType)
			{
				FloorType floorType = elem as FloorType;
				compoundStructure = floorType.GetCompoundStructure();
			}
			return compoundStructure != null;
		}

        /// <summary>
        /// GetParameter
        /// </summary>
		public static bool GetParameter(Element element, int parameterKey, out Parameter parameter)
		{
			parameter = null;
			if (parameterKey == -1)
			{
				return false;
			}
			if (element == null)
			{
				return false;
			}
			if (parameterKey < 0)
			{
				// Negative keys other than -1 are cast to a BuiltInParameter, and non-negative
				// keys are resolved through a ParameterElement's definition.
				BuiltInParameter builtInParameter = (BuiltInParameter)parameterKey;
				parameter = element.get_Parameter(builtInParameter);
			}
			else if (element.Document.GetElement(new ElementId(parameterKey)) is ParameterElement parameterElement)
			{
				parameter = element.get_Parameter(parameterElement.GetDefinition());
			}
			return parameter != null;
		}

        /// <summary>
        /// GetFireRating
        /// </summary>
		public static bool GetFireRating(CodeStructure item, out string fireRating)
		{
			fireRating = string.Empty;
			if (item.Element == null)
			{
				return false;
			}
			// Three sources are tried in order: the named parameter on the instance, the same name
			// on the type, then the type's built-in door fire rating. A value is accepted only if
			// it holds at least two digits, so "60" passes but "EI 9" does not.
			if (GetNonEmptyParameterString(item.Element.LookupParameter(StringLookup.crr(25656)), out fireRating) && fireRating.Count((char c) => char.IsDigit(c)) > 1)
			{
				return true;
			}
			if (item.ElementType == null)
			{
				return false;
			}
			if (GetNonEmptyParameterString(item.ElementType.LookupParameter(StringLookup.crr(25656)), out fireRating) && fireRating.Count((char c) => char.IsDigit(c)) > 1)
			{
				return true;
			}
			if (GetNonEmptyParameterString(item.ElementType.get_Parameter(BuiltInParameter.DOOR_FIRE_RATING), out fireRating) && fireRating.Count((char c) => char.IsDigit(c)) > 1)
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// GetFamilyAndType
        /// </summary>
		public static string GetFamilyAndType(Element elem)
		{
			if (elem == null)
			{
				return "";
			}
			// Without a family-and-type parameter the element name is used. A parameter whose
			// shown text is empty gives "".
			Parameter parameter = elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
			if (parameter == null)
			{
				return elem.Name;
			}
			string text = parameter.AsValueString();
			if (!string.IsNullOrEmpty(text))
			{
				return text;
			}
			return "";
		}

        /// <summary>
        /// GetFamilyAndType
        /// </summary>
		public static string GetFamilyAndType(CodeStructure item)
		{
			// When a type is known, its family name and type name are joined with the looked-up
			// separator instead of reading the instance parameter.
			if (item.ElementType != null)
			{
				return item.ElementType.FamilyName + StringLookup.crr(24897) + item.ElementType.Name;
			}
			if (item.Element != null)
			{
				Parameter parameter = item.Element.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
				if (parameter == null)
				{
					return item.Element.Name;
				}
				string text = parameter.AsValueString();
				if (!string.IsNullOrEmpty(text))
				{
					return text;
				}
				// Unlike the Element overload, empty parameter text falls back to the runtime
				// class name and the element name, joined with the same separator.
				return item.Element.GetType().Name + StringLookup.crr(24897) + item.Element.Name;
			}
			return string.Empty;
		}

        /// <summary>
        /// GetFamilyId
        /// </summary>
		public static string GetFamilyId(CodeStructure item)
		{
			// Only family symbols have a family, so system types such as wall types give an empty
			// string.
			if (!(item.ElementType is FamilySymbol familySymbol))
			{
				return string.Empty;
			}
			return familySymbol.Family.Id.ToString();
		}

        /// <summary>
        /// SetRefPriSysCompIfEmpty
        /// </summary>
		public static void SetRefPriSysCompIfEmpty(CodeStructure item)
		{
			// Running this before GetRefPriCompClassPA lets that method fall back to RefCompClass
			// when RefPriSysComp is empty.
			if (string.IsNullOrEmpty(item.RefPriSysComp))
			{
				item.RefPriSysComp = item.RefCompClass;
			}
		}

        /// <summary>
        /// GetRefCompClass2b
        /// </summary>
		public static void GetRefCompClass2b(CodeStructure item)
		{
			string text = item.RefCompClass;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			// A three-character code loses its last character, for example "ABC" becomes "AB". A
			// two-character code is copied, and any other length leaves RefCompClass2b unchanged.
			if (text.Length == 3)
			{
				text = text.Remove(text.Length - 1, 1);
				item.RefCompClass2b = text;
			}
			else if (text.Length == 2)
			{
				item.RefCompClass2b = text;
			}
		}

        /// <summary>
        /// GetRefPriSysClassPA
        /// </summary>
		public static void GetRefPriSysClassPA(CodeStructure item)
		{
			if (string.IsNullOrEmpty(item.RefPriSysClass))
			{
				return;
			}
			// Codes longer than three characters are cut to their first three, for example "ABCD"
			// becomes "ABC". Shorter codes are copied as they are.
			if (item.RefPriSysClass.Length > 3)
			{
				item.RefPriSysClassPA = item.RefPriSysClass.Substring(0, 3);
			}
			else
			{
				item.RefPriSysClassPA = item.RefPriSysClass;
			}
		}

        /// <summary>
        /// GetRefPriCompClassPA
        /// </summary>
		public static void GetRefPriCompClassPA(CodeStructure item)
		{
			if (string.IsNullOrEmpty(item.RefPriSysComp))
			{
				return;
			}
			// Codes longer than two characters are cut to their first two, and two-character codes
			// are copied. A one-character code leaves RefPriSysCompPA unchanged.
			if (item.RefPriSysComp.Length > 2)
			{
				item.RefPriSysCompPA = item.RefPriSysComp.Substring(0, 2);
				return;
			}
			if (item.RefPriSysComp.Length == 2)
			{
				item.RefPriSysCompPA = item.RefPriSysComp;
				return;
			}
		}

        /// <summary>
        /// GetMaterialNames
        /// </summary>
		public static bool GetMaterialNames(CodeStructure item, out List<string> materialNames)
		{
			materialNames = new List<string>();
			// Layers whose function is None are skipped, and layers whose material id does not
			// resolve add nothing. A layered type never falls back to the element's materials,
			// even if no names are found. The same material on two layers adds its name twice.
			if (GetCompoundStructureLayers(item.ElementType, out IList<CompoundStructureLayer> compoundStructureLayers) && compoundStructureLayers.Where((CompoundStructureLayer l) => l.Function != MaterialFunctionAssignment.None).ToList() is List<CompoundStructureLayer> list)
			{
				if (list != null && list.Any())
				{
					foreach (CompoundStructureLayer layer in list)
					{
						if (item.ElementType.Document.GetElement(layer.MaterialId) is Material material)
						{
							materialNames.Add(material.Name);
						}
					}
				}
			}
			else if (item.Element != null)
			{
				// For elements without a layered type, the element's materials are read with paint
				// materials excluded.
				ICollection<ElementId> materialIds = item.Element.GetMaterialIds(false);
				foreach (ElementId materialId in materialIds)
				{
					if (item.Element.Document.GetElement(materialId) is Material material)
					{
						materialNames.Add(material.Name);
					}
				}
			}
			return materialNames.Count > 0;
		}
		public static bool IsDimensionalFormat(string toTest)
		{
			// Every character except digits, '.', ',' and space is removed before matching, so "2x
			// 100.5 mm" is tested as "2 100.5 ". The pattern comes from StringLookup.
			string input = new string(Enumerable.ToArray(Enumerable.Where(toTest.ToCharArray(), (char c) => char.IsDigit(c) || c == '.' || c == ',' || c == ' '))).ToUpper();
			string pattern = StringLookup.crr(25653);
			Match match = Regex.Match(input, pattern);
			return match.Success;
		}
		public static bool IsDimensionalFormatStart(string toTest)
		{
			// Same filtering as IsDimensionalFormat, but '-', '=' and '+' are also kept, and the
			// match uses a different looked-up pattern.
			string input = new string(Enumerable.ToArray(Enumerable.Where(toTest.ToCharArray(), (char c) => char.IsDigit(c) || c == '.' || c == ',' || c == ' ' || c == '-' || c == '=' || c == '+'))).ToUpper();
			string pattern = StringLookup.crr(26048);
			Match match = Regex.Match(input, pattern);
			return match.Success;
		}
	}
}
