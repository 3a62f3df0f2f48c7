#region Namespaces

// REVIT API
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;

// System
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace ObvoLia
{
    /// <summary>
    /// Static class that provides methods to retrieve element data
    /// </summary>
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        /// Built-in parameters are addressed by their negative integer id cast to the enum, so
        /// these constants compare equal to the matching BuiltInParameter members.
        /// </summary>
        private const BuiltInParameter CoarseScaleFillColorParameter = (BuiltInParameter)(-1001006);
        private const BuiltInParameter StructuralFlagParameter = (BuiltInParameter)(-1001596);

        /// <summary>
        /// Returns true if the element should be excluded from the RefComplex creation
        /// If the exclusion comes from the data of the element type, the id of the type is returned
        /// </summary>
        public static bool IsExcluded(CodeStructure item, out ElementId idExcluded)
        {
            // The type id is only reported when the exclusion comes from SharedParameterGuid23 on
            // the type. Instance and SharedParameterGuid18 exclusions leave it invalid.
            idExcluded = ElementId.InvalidElementId;

            if (item.Element != null)
            {
                Parameter excluded = item.Element.get_Parameter(IfcSharedParameters.SharedParameterGuid19);
                if (excluded != null && excluded.HasValue)
                {
                    // An instance value other than 1 does not stop the search, so the type can
                    // still exclude the element.
                    if (excluded.AsInteger() == 1) return true;
                }
            }

            // Try to get the Shared Parameter
            if (item.ElementType == null) return false;

            Parameter isExcluded = item.ElementType.get_Parameter(IfcSharedParameters.SharedParameterGuid18);
            // Once the type carries a value for SharedParameterGuid18, that value decides the
            // result and SharedParameterGuid23 is never read.
            if (isExcluded != null && isExcluded.HasValue) return (isExcluded.AsInteger() == 1);

            string exclusionCode = SharedParameterFactory.GetStringParameter(item.ElementType, IfcSharedParameters.SharedParameterGuid23);
            // Only "666" excludes, as in the IsExcluded(Element) overload; any other value,
            // including empty, means not excluded.
            if (exclusionCode != "666") return false;

            idExcluded = item.ElementType.Id;
            return true;
        }

        /// <summary>
        /// Returns true if the element should be excluded from the RefComplex creation
        /// </summary>
        public static bool IsExcluded(Element elem)
        {
            if (elem == null) return false;

            // Try to get the 'Is Excluded' Parameter
            while (true)
            {
                // The loop runs at most once. The instance is tested, then its type, and the
                // type's type is never reached because every path returns or breaks.
                Parameter excluded = elem.get_Parameter(IfcSharedParameters.SharedParameterGuid19);
                if (excluded != null && excluded.HasValue)
                {
                    if (excluded.AsInteger() == 1) return true;
                }

                // Get Type if valid
                elem = elem.Document.GetElement(elem.GetTypeId());
                // Elements without a type get an invalid type id, so GetElement returns null and
                // the element counts as not excluded.
                if (elem == null) return false;

                // Try to get the Shared Parameter
                excluded = elem.get_Parameter(IfcSharedParameters.SharedParameterGuid18);
                if (excluded != null && excluded.HasValue) return (excluded.AsInteger() == 1);

                string exclusionCode = SharedParameterFactory.GetStringParameter(elem, IfcSharedParameters.SharedParameterGuid23);
                // Here only "666" excludes, and any other value, including empty, falls through to
                // false. Keep this rule in step with the CodeStructure overload only deliberately.
                if (exclusionCode == "666") return true;
                else break;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the element is an exterior wall or located outside structure
        /// </summary>
        public static bool IsExterior(Element elem)
        {
            if (elem == null) return false;

            while (true)
            {
                Parameter coarse = elem.get_Parameter(CoarseScaleFillColorParameter);
                // The color is compared as the display string from AsValueString, so a different
                // format or case of the same color will not match.
                if (ParameterValueStringEquals(coarse, "FF00FF")) return true;

                if (IsParameterTrue(elem.LookupParameter("Exterior"))) return true;

                // Get Type if valid
                elem = elem.Document.GetElement(elem.GetTypeId());
                if (elem == null) return false;

                coarse = elem.get_Parameter(CoarseScaleFillColorParameter);
                if (ParameterValueStringEquals(coarse, "FF00FF")) return true;

                // The type's answer is final. There is no loop past one type level, despite the
                // while.
                return IsParameterTrue(elem.LookupParameter("Exterior"));

            }
        }

        /// <summary>
        /// Returns true if the element is an exterior wall or located outside structure
        /// </summary>
        public static bool IsExterior(CodeStructure item)
        {
            // Only family instances and direct shapes can be exterior here. Any other element
            // class returns false.
            if (item.Element is FamilyInstance inst)
            {
                Parameter coarse = null;
                // The type's color wins over the instance's. The host's type is consulted only
                // when neither the element type nor the instance has the parameter.
                if (item.ElementType != null) coarse = item.ElementType.get_Parameter(CoarseScaleFillColorParameter);
                if (coarse == null && item.Element != null) coarse = item.Element.get_Parameter(CoarseScaleFillColorParameter);
                if (coarse == null)
                {
                    Element host = inst.Host;
                    if (host != null)
                    {
                        Element type = item.Element.Document.GetElement(host.GetTypeId());
                        if (type != null) coarse = type.get_Parameter(CoarseScaleFillColorParameter);
                    }
                    // This repeats the instance lookup made above. When reached, coarse is already
                    // null from that same call.
                    if (coarse == null) coarse = item.Element.get_Parameter(CoarseScaleFillColorParameter);
                }
                if (ParameterValueStringEquals(coarse, "FF00FF")) return true;

                // An instance with no type whose color does not match is not exterior.
                return IsParameterTrue(item.ElementType?.LookupParameter("Exterior"));
            }

            // Structure strips
            if (item.Element is DirectShape)
            {
                // Any one of these three flags marks a direct shape as exterior. Order does not
                // matter because each is a plain OR.
                if (IsParameterTrue(item.Element.LookupParameter("Exterior_structure"))) return true;
                if (IsParameterTrue(item.Element.LookupParameter("Strip_extérieure"))) return true;
                return IsParameterTrue(item.Element.LookupParameter("Exterior_CC"));
            }
            return false;
        }

        /// <summary>
        /// Returns true if the element should be considered structural and part of a RefComplex, false otherwise
        /// </summary>
        public static bool IsStructural(CodeStructure item)
        {
            // First check the Instance
            if (item.Element != null)
            {
                // STRUCTURAL parameter
                Parameter structural = item.Element.get_Parameter(StructuralFlagParameter);
                if (IsParameterTrue(structural)) return true;

                // The instance accepts both "Porteur" and "Porteur_CC", but the type below only
                // checks "Porteur_CC".
                if (IsParameterTrue(item.Element.LookupParameter("Porteur"))) return true;
                if (IsParameterTrue(item.Element.LookupParameter("Porteur_CC"))) return true;
            }

            // Next check the type
            if (item.ElementType != null)
            {
                Parameter structural = item.ElementType.get_Parameter(StructuralFlagParameter);
                if (IsParameterTrue(structural)) return true;

                // A false instance result does not short-circuit. The type can still make the item
                // structural.
                return IsParameterTrue(item.ElementType.LookupParameter("Porteur_CC"));
            }
            return false;
        }

        /// <summary>
        /// Returns true if the parameter is an integer of value '1'
        /// </summary>
        public static bool IsParameterTrue(Parameter parameter)
        {
            if (parameter == null || !parameter.HasValue)
                return false;
            // Only the exact integer 1 counts. Other non-zero values are false, and so is calling
            // AsInteger on a string parameter, which yields 0.
            return (parameter.AsInteger() == 1);
        }

        /// <summary>
        /// Returns true if the string value of the parameter is equal to the string value given, false otherwise
        /// </summary>
        public static bool ParameterValueStringEquals(Parameter parameter, string toTest)
        {
            if (parameter == null || toTest == null)
                return false;
            if (!parameter.HasValue)
                return false;
            // A null display string becomes empty, so an empty toTest matches a parameter whose
            // value has no display string.
            return ((parameter.AsValueString() ?? string.Empty) == toTest);
        }


        /// <summary>
        /// Returns true if the string is made of digits only
        /// </summary>
        public static bool IsNumeric(string part)
        {
            // An empty string returns true. A null string throws. char.IsDigit also accepts
            // non-ASCII Unicode digits.
            foreach (char digit in part)
                if (!char.IsDigit(digit)) return false;
            return true;
        }


        /// <summary>
        /// Returns true if it is a pile
        /// </summary>
        public static bool IsPile(string name)
        {
            string[] keyWords = { "FFO", "CSX" };
            foreach (string keyWord in keyWords)
            {
                // The name itself is not upper-cased, so a lower-case "ffo" in the name does not
                // match. A null name throws.
                if (name.Contains(keyWord.ToUpper()))
                    return true;

            }
            return false;
        }


        /// <summary>
        /// Return true if it is a structural wall in Revit API convension, false otherwise
        /// </summary>
        public static bool WallIsStructural(Wall wall)
        {
            if (wall == null) return false;
            return (wall.StructuralUsage == StructuralWallUsage.Bearing);

        }

        /// <summary>
        /// Perform a match test on the 2 strings
        /// </summary>
        public static bool MatchName(List<string> toTest, string name1, string name2 = "")
        {
            foreach (string test in toTest)
            {
                // Only the names are upper-cased, so the entries in toTest must already be
                // upper-case to match. The default empty name2 never matches a non-empty test,
                // while an empty test string always matches.
                if ((name1.ToUpper().Contains(test)) || (name2.ToUpper().Contains(test))) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the string value for the parameter if it exists and is not null and the value is valid, empty string otherwise
        /// </summary>
        public static string GetStringValuesSafe(Parameter parameter)
        {
            if (parameter == null) return string.Empty;
            if (!parameter.HasValue) return string.Empty;
            string value = parameter.AsString();
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value;
        }

        #region DataFile functions
        /// <summary>
        /// Returns the specified parameter from the element if existing
        /// If the parameter is shared, the GUID should be given in the formatted data
        /// </summary>
        public static bool GetParameterFromSettings(Element element, string parameterKey, out Parameter parameter)
        {
            parameter = null;

            if (element == null) return false;
            if (string.IsNullOrEmpty(parameterKey)) return false;

            // Try to parse the data
            if (!ParseValue(parameterKey, out object id)) return false;

            // Shared Guid
            if (id is Guid guid) parameter = element.get_Parameter(guid);

            // ElementId
            else if (id is ElementId eId && eId.IntegerValue < -1)
            {
                // Only keys below -1 are tried as built-in parameters, since -1 is the invalid id.
                // Enum.TryParse accepts any integer string and yields an undefined enum value, so
                // Enum.IsDefined is what rejects numbers that are not real BuiltInParameter
                // members.
                if (Enum.TryParse(eId.IntegerValue.ToString(), true, out BuiltInParameter bip) && Enum.IsDefined(typeof(BuiltInParameter), bip))
                    parameter = element.get_Parameter(bip);
            }

            return parameter != null;
        }

        /// <summary>
        /// Returns the specified parameter value from the element if existing and the value is a string
        /// If the parameter is shared, the GUID should be given in the data
        /// </summary>
        public static bool GetParameterDataValueString(Element element, string parameterKey, out string value)
        {
            value = string.Empty;

            if (element == null) return false;
            if (string.IsNullOrEmpty(parameterKey)) return false;

            // Try to parse the data
            if (!ParseValue(parameterKey, out object id)) return false;

            Parameter prm = null;

            // Shared Guid
            if (id is Guid guid) prm = element.get_Parameter(guid);

            // ElementId
            else if (id is ElementId eId && eId.IntegerValue < -1)
            {
                if (Enum.TryParse(eId.IntegerValue.ToString(), true, out BuiltInParameter bip) && Enum.IsDefined(typeof(BuiltInParameter), bip))
                    prm = element.get_Parameter(bip);
            }

            // AsString returns null for non-string storage, so numeric parameters make this return
            // false with a null value.
            if (prm != null && prm.HasValue) value = prm.AsString();
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Returns the name of the specified parameter
        /// </summary>
        public static bool GetParameterDataName(Document doc, string parameterKey, out string value)
        {
            value = string.Empty;

            if (string.IsNullOrEmpty(parameterKey)) return false;

            // Try to parse the data
            if (!ParseValue(parameterKey, out object id)) return false;

            // Shared Guid
            if (id is Guid guid)
            {
                SharedParameterElement spElem = SharedParameterElement.Lookup(doc, guid);
                if (spElem != null) value = spElem.GetDefinition().Name;
            }

            // ElementId
            else if (id is ElementId eId && eId.IntegerValue < -1)
            {
                if (Enum.TryParse(eId.IntegerValue.ToString(), true, out BuiltInParameter bip) && Enum.IsDefined(typeof(BuiltInParameter), bip))
                    value = LabelUtils.GetLabelFor(bip);
            }

            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Returns the Instance flag and parameter name to the supplied parameter id
        /// </summary>
        public static bool GetParameterData(Document doc, BindingMap map, ElementType elemType, ElementId parameterKey, out ParameterData paramData)
        {
            paramData = null;

            if (doc == null) return false;
            // A null parameterKey throws here. Only InvalidElementId is screened out.
            if (parameterKey == ElementId.InvalidElementId) return false;

            paramData = new ParameterData()
            {
                ParameterKey = parameterKey.IntegerValue.ToString(),
                Instance = false,
            };

            // ElementId of SharedParameter
            if (parameterKey.IntegerValue > 0)
            {
                if (!(doc.GetElement(parameterKey) is SharedParameterElement spElem)) return false;
                var definition = spElem.GetDefinition();
                // The binding map indexer can return null when the definition is not bound. In
                // that case Instance stays false.
                var binding = map[definition];

                paramData.Instance = binding is InstanceBinding;
                paramData.Name = spElem.Name;
            }
            else if (elemType == null) return false;

            // BuiltInParameter
            else if (Enum.TryParse(parameterKey.IntegerValue.ToString(), true, out BuiltInParameter bip) &&
                Enum.IsDefined(typeof(BuiltInParameter), bip))
            {
                var prm = elemType.get_Parameter(bip);
                // A built-in parameter missing from the type is assumed to live on the instance.
                paramData.Instance = (prm == null);
                paramData.Name = LabelUtils.GetLabelFor(bip);
            }
            // This also returns true when the negative id is not a defined BuiltInParameter. Name
            // then stays unset.
            return true;
        }

        /// <summary>
        /// Set the value of the defined parameter to the element
        /// </summary>
        public static bool SetParameterDataValueString(Element element, string parameterKey, string value)
        {
            if (element == null) return false;
            if (string.IsNullOrEmpty(parameterKey)) return false;

            // Try to parse the data
            if (!ParseValue(parameterKey, out object id)) return false;

            Parameter parameter = null;

            // Shared Guid
            if (id is Guid guid) parameter = element.get_Parameter(guid);

            // Else check if parameter is BuiltIn Parameter
            else if (id is ElementId eId && eId.IntegerValue < -1)
            {
                if (Enum.TryParse(eId.IntegerValue.ToString(), true, out BuiltInParameter bip) && Enum.IsDefined(typeof(BuiltInParameter), bip))
                    parameter = element.get_Parameter(bip);
            }

            if (parameter == null) return false;

            // A shared GUID is used as given, but for built-ins only ids below -1 that are defined
            // in the enum reach this write.
            return SharedParameterFactory.SetStringParameter(value, element, parameter);
        }

        /// <summary>
        /// Get the parameter or BuiltInParameter from data value
        /// </summary>
        public static bool GetParameterFromSettings(string parameterKey, out object parameter)
        {
            parameter = null;

            if (string.IsNullOrEmpty(parameterKey)) return false;

            // Try to parse the data
            if (!ParseValue(parameterKey, out object id)) return false;

            // Shared Guid
            if (id is Guid guid) parameter = guid;

            // ElementId
            else if (id is ElementId eId && eId.IntegerValue < -1)
            {
                if (Enum.TryParse(eId.IntegerValue.ToString(), true, out BuiltInParameter bip) && Enum.IsDefined(typeof(BuiltInParameter), bip))
                    parameter = bip;
            }

            return parameter != null;
        }

        /// <summary>
        /// Get the ElementId for parameterKey
        /// </summary>
        public static bool GetParameterId(Document doc, string parameterKey, out ElementId parameterId)
        {
            parameterId = null;

            if (string.IsNullOrEmpty(parameterKey)) return false;

            // Try to parse the data
            if (!ParseValue(parameterKey, out object id)) return false;

            // Shared Guid
            if (id is Guid guid)
            {
                SharedParameterElement lookUp = SharedParameterElement.Lookup(doc, guid);
                if (lookUp != null)
                {
                    parameterId = lookUp.Id;
                    return true;
                }
            }

            // ElementId
            else if (id is ElementId eId && eId.IntegerValue < -1)
            {
                if (Enum.TryParse(eId.IntegerValue.ToString(), true, out BuiltInParameter bip) && Enum.IsDefined(typeof(BuiltInParameter), bip))
                {
                    // The id is rebuilt from the enum, so it equals the parsed key.
                    parameterId = new ElementId((int)bip);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get the object value for parameterKey
        /// </summary>
        public static bool GetParameterId(Document doc, string parameterKey, out object parameterId)
        {
            parameterId = null;

            if (string.IsNullOrEmpty(parameterKey)) return false;

            // Try to parse the data
            if (!ParseValue(parameterKey, out object id)) return false;

            // Shared Guid
            if (id is Guid guid)
            {
                SharedParameterElement lookUp = SharedParameterElement.Lookup(doc, guid);
                if (lookUp != null)
                {
                    // This returns the GUID of the shared parameter found in the document, so a
                    // key whose GUID is not loaded yields false rather than the raw GUID.
                    parameterId = lookUp.GuidValue;
                    return true;
                }
            }

            // ElementId
            else if (id is ElementId eId && eId.IntegerValue < -1)
            {
                if (Enum.TryParse(eId.IntegerValue.ToString(), true, out BuiltInParameter bip) && Enum.IsDefined(typeof(BuiltInParameter), bip))
                {
                    parameterId = bip;
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Set the location value for the item, based on the complex RefPriSysLoc value
        /// </summary>
        public static void SetLocationData(CodeStructure item, string globalValue)
        {
            if (item.Element == null) return;
            // RefComplex is taken from the element whenever it is non-empty, independently of the
            // location source chosen below.
            if (GetNonEmptyParameterString(item.Element.get_Parameter(IfcSharedParameters.SharedParameterGuid32), out string local))
                item.RefComplex = local;

            // A non-empty global value always overrides the element's own location parameter.
            if (!string.IsNullOrEmpty(globalValue))
            {
                item.RefPriSysLoc = globalValue;
                return;
            }

            // Check the local value
            if (GetNonEmptyParameterString(item.Element.get_Parameter(IfcSharedParameters.SharedParameterGuid01), out string localValue))
                item.RefPriSysLoc = localValue;
        }

        /// <summary>
        /// Init the category filter: the model categories allowing bound parameters, except those of the block list
        /// </summary>
        public static ICollection<ElementId> InitCategoryFilter(Document m_document)
        {
            ICollection<ElementId> categoryIds = new List<ElementId>(); ;

            foreach (BuiltInCategory category in Enum.GetValues(typeof(BuiltInCategory)))
            {
                // If member of the black list, continue
                if (ExcludedCategories.Contains(new ElementId(category))) continue;

                Category categ = null;
                try
                {
                    // GetCategory can throw for some enum values, and such categories are simply
                    // skipped.
                    categ = Category.GetCategory(m_document, category);
                }
                catch { continue; }
                if (categ == null) continue;

                if (!categ.AllowsBoundParameters) continue;
                if (categ.CategoryType != CategoryType.Model) continue;

                // Only model categories that accept bound parameters are kept. The order follows
                // the BuiltInCategory enum.
                categoryIds.Add(new ElementId(category));
            }
            return categoryIds;
        }
    }
}
