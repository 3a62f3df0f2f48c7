/*
 * Reads classification codes and other values from Revit element parameters and writes them into a
 * CodeStructure item, setting a lock flag for each part it fills. A setting (ParameterData) holds
 * a key that ParseValue turns into a Guid or an ElementId, and an Instance flag that picks the
 * instance element or its type. The GetRef* methods read a raw code through GetParameterDataValue,
 * which goes through HasParameterDataSource and GetNonEmptyParameterString, then split it with
 * DecomposeString and check the class against NS3451 or NS3457. Helpers also collect loaded link
 * instances, pick an electrical system, and handle a few WinForms controls.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObvoLia.Reports;

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        /// Keeps only links whose document is open in this session, whose type element exists and
        /// is not locally unloaded, and, for file-based links, whose status is neither NotFound nor
        /// Unloaded. Returns a new list, which is empty when no link passes.
        /// </summary>
        public static IList<RevitLinkInstance> GetRVTLinkedInstances(Document doc)
        {
            IEnumerable<RevitLinkInstance> RevitLinkInstances = 
                new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>();
            IList<RevitLinkInstance> links = new List<RevitLinkInstance>();

            foreach (RevitLinkInstance link in RevitLinkInstances)
            {
                Document linkedDoc = link.GetLinkDocument();
                if (linkedDoc == null) continue;

                RevitLinkType linktype = doc.GetElement(link.GetTypeId()) as RevitLinkType;
                if (linktype == null) continue;
                if (linktype.LocallyUnloaded) continue;
                if (linktype.IsExternalFileReference())
                {
                    LinkedFileStatus status = 
                        linktype.GetExternalFileReference().GetLinkedFileStatus();

                    if (status.Equals(LinkedFileStatus.NotFound) || status.Equals(LinkedFileStatus.Unloaded))
                        continue;
                }
                links.Add(link);
            }
            return links;
        }


        /// <summary>
        /// Fills the primary system class and its two sub-numbers from one decomposed parameter
        /// value. Any failed step returns at once and leaves the item's earlier values as they
        /// were.
        /// </summary>
        public static void GetRefPriSys(CodeStructure item, CodeTrackerStorageEx settings)
        {
            ParameterData RefPriSysClass = settings.IdRefPriSysClass;
            // Uses the fallback setting only when the configured setting is type-based but the
            // item has no type element. For example, Instance=false with ElementType=null selects
            // FallbackPriSysData, while Instance=true always keeps the configured setting.
            bool useFallback = settings.IdRefPriSysClass.Instance ? false : item.ElementType == null;
            if (useFallback)
            {
                RefPriSysClass = FallbackPriSysData;
            }

            string sysClass;
            string value;
            string sysNo1;
            string sysNo2;
            if (!CodeTrackerUtils.GetParameterDataValue(item, PropertyId.RefPriSysClass, RefPriSysClass, out value)) return;
            if (!CodeTrackerUtils.DecomposeString(value, out sysClass, out sysNo1, out sysNo2)) return;
            // Only a class that is a key in the NS3451 table is accepted. Nothing on the item
            // changes until this point.
            if (!NS3451Calculator.NS3451.ContainsKey(sysClass)) return;

            item.RefPriSysClass = sysClass;
            item.ParameterStatus.RefPriSysClassLocked = true;
            // Each sub-number is copied only when its setting is named _SubDivision and the part
            // is at most 5 characters long. Number 2 is reached only after number 1 was accepted.
            // An empty part is still written, but it is not locked.
            if ((settings.IdRefPriSysNo1.Name != CodeTrackerUtils._SubDivision) || (sysNo1.Length > 5))
            {
                return;
            }
            item.RefPriSysNo1 = sysNo1;
            item.ParameterStatus.RefPriSysNo1Locked = !string.IsNullOrEmpty(sysNo1);
            if ((settings.IdRefPriSysNo2.Name != CodeTrackerUtils._SubDivision) || (sysNo2.Length > 5))
            {
                return;
            }
            item.RefPriSysNo2 = sysNo2;
            item.ParameterStatus.RefPriSysNo2Locked = !string.IsNullOrEmpty(sysNo2);
        }

        /// <summary>
        /// Returns only the class part and does not change the item. The fallback choice is the
        /// same as in GetRefPriSys.
        /// </summary>
        public static bool GetRefPriSysClass(CodeStructure item, CodeTrackerStorageEx settings, out string refPriSysClass)
        {
            refPriSysClass = "";
            ParameterData IdRefPriSysClass = settings.IdRefPriSysClass;
            bool useFallback = settings.IdRefPriSysClass.Instance ? false : item.ElementType == null;
            if (useFallback)
            {
                IdRefPriSysClass = FallbackPriSysData;
            }

            string value;
            // In this check the class part must be all digits and shorter than 5 characters. An
            // empty class passes both tests, so a decomposed value with an empty first part returns
            // true with "".
            if (CodeTrackerUtils.GetParameterDataValue(item, PropertyId.RefPriSysClass, IdRefPriSysClass, out value) && CodeTrackerUtils.DecomposeString(value, out string sysClass, out string sysNo1, out string sysNo2) && sysClass.All(char.IsDigit) && (sysClass.Length < 5))
            {
                refPriSysClass = sysClass;
                return true;
            }
            return false;
        }

        //获取主系统覆盖设置
        public static bool GetRefPriSysOverride(CodeStructure item)
        {
            // Reads the override from the instance's shared parameter Guid36. A value that is
            // missing or empty returns false before anything is changed.
            if (item.Element == null) { return false; }
            if (!CodeTrackerUtils.GetNonEmptyParameterString(item.Element, IfcSharedParameters.SharedParameterGuid36, out string overrideValue)) return false;
            if (CodeTrackerUtils.DecomposeString(overrideValue, out string refPriSysClass, out string refPriSysNo, out string refPriComp))
            {
                // Nested checks: sub-number 1 is taken only after a class found in NS3451 is
                // accepted, and sub-number 2 only after sub-number 1 is at most 5 characters.
                if (NS3451Calculator.NS3451.ContainsKey(refPriSysClass))
                {
                    item.RefPriSysClass = refPriSysClass;
                    item.ParameterStatus.RefPriSysClassLocked = true;
                    if (refPriSysNo.Length <= 5)
                    {
                        item.RefPriSysNo1 = refPriSysNo;
                        item.ParameterStatus.RefPriSysNo1Locked = !string.IsNullOrEmpty(refPriSysNo);
                        if (refPriComp.Length <= 5)
                        {
                            item.RefPriSysNo2 = refPriComp;
                            item.ParameterStatus.RefPriSysNo2Locked = !string.IsNullOrEmpty(refPriComp);
                        }
                    }
                }
            }
            // The result reflects item.RefPriSysClass as it is now. A class set earlier by another
            // step still gives true even when this override could not be decomposed or was not a
            // known class.
            return !string.IsNullOrEmpty(item.RefPriSysClass);
        }

        //获取项目部件覆盖设置
        public static bool GetRefCompTypeOverride(CodeStructure item)
        {
            // Same pattern as GetRefPriSysOverride, but it uses shared parameter Guid37 and checks
            // the class against NS3457.
            if (item.Element == null) { return false; }
            if (!CodeTrackerUtils.GetNonEmptyParameterString(item.Element, IfcSharedParameters.SharedParameterGuid37, out string overrideValue)) return false;
            if (CodeTrackerUtils.DecomposeString(overrideValue, out string refCompClass, out string refCompTypeNo, out string refCompTypeNo2))
            {
                if (NS3457Calculator.NS3457.ContainsKey(refCompClass))
                {
                    item.RefCompClass = refCompClass;
                    item.ParameterStatus.RefCompClassLocked = true;
                    if (refCompTypeNo.Length <= 5)
                    {
                        item.RefCompTypeNo1 = refCompTypeNo;
                        item.ParameterStatus.RefCompTypeNo1Locked = !string.IsNullOrEmpty(refCompTypeNo);
                        if (refCompTypeNo2.Length <= 5)
                        {
                            item.RefCompTypeNo2 = refCompTypeNo2;
                            item.ParameterStatus.RefCompTypeNo2Locked = !string.IsNullOrEmpty(refCompTypeNo2);
                        }
                    }
                }
            }
            // As with the system override, a component class set before this call makes the result
            // true even if the override itself was rejected.
            return !string.IsNullOrEmpty(item.RefCompClass);
        }

        //获取项目部件实例覆盖设置
        public static bool GetRefCompInstOverride(CodeStructure item)
        {
            // Reads the occurrence number from shared parameter Guid38. It is accepted and locked
            // only when it is at most 5 characters. A longer value returns false and leaves the
            // item unchanged.
            if (item.Element == null) { return false; }
            if (!CodeTrackerUtils.GetNonEmptyParameterString(item.Element, IfcSharedParameters.SharedParameterGuid38, out string refCompOccNo)) return false;
            if (refCompOccNo.Length <= 5)
            {
                item.RefCompOccNo = refCompOccNo;
                item.ParameterStatus.RefCompOccNoLocked = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the component class and type numbers from the configured parameter. For doors it
        /// then may replace the class with "RFD" based on fire data.
        /// </summary>
        public static void GetRefCompType(CodeStructure item, CodeTrackerStorageEx Settings, ParameterData idDoorFire)
        {
            ParameterData RefCompClass = Settings.IdRefCompClass;
            bool useFallback = Settings.IdRefCompClass.Instance ? false : item.ElementType == null;
            if (useFallback)
            {
                RefCompClass = FallbackCompData;
            }

            string compClass;
            string value;
            string typeNo1;
            string typeNo2;
            if (CodeTrackerUtils.GetParameterDataValue(item, PropertyId.RefCompClass, RefCompClass, out value))
            {
                if (CodeTrackerUtils.DecomposeString(value, out compClass, out typeNo1, out typeNo2))
                {
                    // A one-character class is rejected even if NS3457 contains it. Only classes
                    // of 2 or more characters that are in the table are stored and locked.
                    if ((compClass.Length > 1) && NS3457Calculator.NS3457.ContainsKey(compClass))
                    {
                        item.RefCompClass = compClass;
                        item.ParameterStatus.RefCompClassLocked = true;
                        if ((Settings.IdRefCompTypeNo1.Name == CodeTrackerUtils._SubDivision) && (typeNo1.Length <= 5))
                        {
                            item.RefCompTypeNo1 = typeNo1;
                            item.ParameterStatus.RefCompTypeNo1Locked = !string.IsNullOrEmpty(typeNo1);
                            if ((Settings.IdRefCompTypeNo2.Name == CodeTrackerUtils._SubDivision) && (typeNo2.Length <= 5))
                            {
                                item.RefCompTypeNo2 = typeNo2;
                                item.ParameterStatus.RefCompTypeNo2Locked = !string.IsNullOrEmpty(typeNo2);
                            }
                        }
                    }
                }
            }
            // The door check runs whether or not the parameter step above succeeded, so a door can
            // get "RFD" even when no class was read. The RefCompClassLocked flag is not changed
            // here.
            if (item.Element.Category.Id == new ElementId(BuiltInCategory.OST_Doors))
            {
                string fireValue;
                if (CodeTrackerUtils.GetParameterDataValue(item, idDoorFire, out fireValue))
                {
                    // More than one digit counts as a fire value. For example, "EI30" has two
                    // digits and gives "RFD", while "E" or "EI3" falls through to GetFireRating.
                    if (fireValue.Count<char>(c => char.IsDigit(c)) > 1)
                    {
                        item.RefCompClass = "RFD";
                        return;
                    }
                }
                string fireRating;
                if (!CodeTrackerUtils.GetFireRating(item, out fireRating))
                {
                    return;
                }
                item.RefCompClass = "RFD";
            }
        }

        /// <summary>
        /// Returns only the class part without changing the item. It uses
        /// LooksLikeValidRefCompClass in place of the NS3457 lookup and length check used in
        /// GetRefCompType.
        /// </summary>
        public static bool GetRefCompClass(CodeStructure item, CodeTrackerStorageEx Settings, out string refCompClass)
        {
            refCompClass = "";
            ParameterData RefCompClass = Settings.IdRefCompClass;
            bool useFallback = Settings.IdRefCompClass.Instance ? false : item.ElementType == null;
            if (useFallback)
            {
                RefCompClass = FallbackCompData;
            }

            string value;
            if (CodeTrackerUtils.GetParameterDataValue(item, PropertyId.RefCompClass, RefCompClass, out value) && CodeTrackerUtils.DecomposeString(value, out string compClass, out string typeNo1, out string typeNo2) && CodeTrackerUtils.LooksLikeValidRefCompClass(compClass))
            {
                refCompClass = compClass;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects the combo box entry whose Name equals toSet.Name. If nothing matches, the first
        /// entry (index 0) is selected. A null toSet or an empty name leaves the selection
        /// unchanged.
        /// </summary>
        public static void SetCategoryIndex(ComboBox control, CategoryItem toSet)
        {
            if ((toSet == null) || string.IsNullOrEmpty(toSet.Name))
            {
                return;
            }
            // Cast requires every item in the box to be a CategoryItem; any other item type throws
            // InvalidCastException. When several entries share the name, the first one is used.
            List<CategoryItem> source = control.Items.Cast<CategoryItem>().Select(c => c).ToList<CategoryItem>();
            IEnumerable<CategoryItem> matches = source.Where(c => c.Name == toSet.Name);
            int index = 0;
            if (matches.Any<CategoryItem>())
            {
                index = source.IndexOf(matches.First<CategoryItem>());
                index = index < 0 ? 0 : index;
            }

            // With an empty list nothing is selected, because setting SelectedIndex to 0 on an
            // empty box would be out of range.
            if (control.Items.Count > 0)
            {
                control.SelectedIndex = index;
            }
            return;
        }

        /// <summary>
        /// Succeeds only when the parameter is found on the instance or type (chosen by
        /// parameterData.Instance) and holds a non-empty string. In every other case value stays
        /// empty.
        /// </summary>
        public static bool GetParameterDataValue(CodeStructure item, ParameterData parameterData, out string value)
        {
            value = string.Empty;

            if (parameterData == null || parameterData.NotSet)
            {
                return false;
            }
            Parameter parameter;
            if (CodeTrackerUtils.HasParameterDataSource(item, parameterData, out parameter) && CodeTrackerUtils.GetNonEmptyParameterString(parameter, out value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the CodeStructure overload, but it looks the parameter up directly on elem and
        /// ignores the Instance flag.
        /// </summary>
        public static bool GetParameterDataValue(Element elem, ParameterData parameterData, out string value)
        {
            value = string.Empty;

            if (parameterData == null || parameterData.NotSet)
            {
                return false;
            }
            Parameter parameter;
            if (CodeTrackerUtils.HasParameterDataSource(elem, parameterData, out parameter) && CodeTrackerUtils.GetNonEmptyParameterString(parameter, out value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first electrical system that the instance's MEP model reports. The set has
        /// no defined order, so when there are several systems the one returned is whichever comes
        /// first in enumeration.
        /// </summary>
        public static bool GetElectricalSystem(FamilyInstance fi, out ElectricalSystem system)
        {
            system = null;

            if (fi == null || fi.MEPModel == null)
            {
                return false;
            }
            ISet<ElectricalSystem> systems = fi.MEPModel.GetElectricalSystems();
            if (!systems.Any<ElectricalSystem>())
            {
                return false;
            }
            system = systems.FirstOrDefault<ElectricalSystem>();
            return (system != null);
        }

        /// <summary>
        /// Builds a new ParameterData that holds only ParameterKey and Instance, so other fields of
        /// the setting keep their default values for the lookup. The propertyId lets
        /// HasParameterDataSource fall back to a shared parameter on the instance.
        /// </summary>
        public static bool GetParameterDataValue(CodeStructure item, PropertyId propertyId, ParameterData parameterData, out string value)
        {
            value = string.Empty;

            if (parameterData == null || parameterData.NotSet)
            {
                return false;
            }
            ParameterData keyData = new ParameterData
            {
                ParameterKey = parameterData.ParameterKey,
                Instance = parameterData.Instance
            };
            Parameter parameter;
            if (CodeTrackerUtils.HasParameterDataSource(item, propertyId, keyData, out parameter) && CodeTrackerUtils.GetNonEmptyParameterString(parameter, out value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A key below -1 is treated as a built-in parameter. Any other key, including -1 and 0, is
        /// looked up as a ParameterElement id in the element's document.
        /// </summary>
        public static bool GetParameterValue(Element e, int parameterKey, out string value)
        {
            Parameter parameter = null;
            value = string.Empty;

            if (parameterKey < -1)
            {
                BuiltInParameter builtInParameter;
                // Enum.TryParse accepts any integer string, even one that is not an enum member.
                // IsDefined then rejects keys that are not real BuiltInParameter values.
                if (Enum.TryParse<BuiltInParameter>(parameterKey.ToString(), true, out builtInParameter) && Enum.IsDefined(typeof(BuiltInParameter), builtInParameter))
                {
                    parameter = e.get_Parameter(builtInParameter);
                }
            }
            else
            {
                ElementId parameterId = new ElementId(parameterKey);
                ParameterElement parameterElement = e.Document.GetElement(parameterId) as ParameterElement;
                if (parameterElement != null)
                {
                    parameter = e.get_Parameter(parameterElement.GetDefinition());
                }
            }
            if (parameter == null)
            {
                return false;
            }
            // AsString can return null, for example for a parameter that does not store text. It
            // is turned into an empty string, so a parameter that was found always returns true
            // even if it has no text.
            value = parameter.AsString();
            value = value ?? string.Empty;
            return true;
        }

        /// <summary>
        /// Joins the non-empty values of all settings in list order, with no separator. For
        /// example, "A", a missing parameter and "12" give "A12". An empty list, or a list where
        /// nothing is found, returns false.
        /// </summary>
        public static bool GetParameterDataValue(CodeStructure item, List<ParameterData> data, out string value)
        {
            value = string.Empty;

            foreach (ParameterData parameterData in data)
            {
                string partValue;
                if (CodeTrackerUtils.GetParameterDataValue(item, parameterData, out partValue))
                {
                    value = value + partValue;
                }
            }
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Resolves a setting to a Parameter on the instance or on its type. A Guid key looks up a
        /// shared parameter. An ElementId key is accepted only when it is negative and a defined
        /// BuiltInParameter, so any id of 0 or more returns false.
        /// </summary>
        public static bool HasParameterDataSource(CodeStructure item, ParameterData parameterData, out Parameter parameter)
        {
            Guid guid = new Guid();
            parameter = null;

            if (parameterData == null || string.IsNullOrEmpty(parameterData.ParameterKey))
            {
                return false;
            }
            object parsedKey;
            if (!CodeTrackerUtils.ParseValue(parameterData.ParameterKey, out parsedKey))
            {
                return false;
            }
            Element sourceElement = parameterData.Instance ? item.Element : item.ElementType;
            if (sourceElement == null)
            {
                return false;
            }
            if (parsedKey is Guid)
            {
                guid = (Guid)parsedKey;
                parameter = sourceElement.get_Parameter(guid);
                return (parameter != null);
            }
            ElementId elementId = parsedKey as ElementId;
            if (elementId == null)
            {
                return false;
            }
            BuiltInParameter builtInParameter;
            if ((elementId.IntegerValue >= 0) || !Enum.TryParse<BuiltInParameter>(elementId.IntegerValue.ToString(), true, out builtInParameter) || !Enum.IsDefined(typeof(BuiltInParameter), builtInParameter))
            {
                return false;
            }
            parameter = sourceElement.get_Parameter(builtInParameter);
            return (parameter != null);
        }

        /// <summary>
        /// Same resolution as the CodeStructure overload, but it always reads from elem, whatever
        /// the Instance flag says.
        /// </summary>
        public static bool HasParameterDataSource(Element elem, ParameterData parameterData, out Parameter parameter)
        {
            Guid guid = new Guid();
            parameter = null;

            if (parameterData == null || string.IsNullOrEmpty(parameterData.ParameterKey))
            {
                return false;
            }
            object parsedKey;
            if (!CodeTrackerUtils.ParseValue(parameterData.ParameterKey, out parsedKey))
            {
                return false;
            }
            if (parsedKey is Guid)
            {
                guid = (Guid)parsedKey;
                parameter = elem.get_Parameter(guid);
                return (parameter != null);
            }
            ElementId elementId = parsedKey as ElementId;
            if (elementId == null)
            {
                return false;
            }
            BuiltInParameter builtInParameter;
            if ((elementId.IntegerValue >= 0) || !Enum.TryParse<BuiltInParameter>(elementId.IntegerValue.ToString(), true, out builtInParameter) || !Enum.IsDefined(typeof(BuiltInParameter), builtInParameter))
            {
                return false;
            }
            parameter = elem.get_Parameter(builtInParameter);
            return (parameter != null);
        }

        /// <summary>
        /// Accepts any id that maps to a defined BuiltInParameter. Unlike the ParameterData
        /// overloads, it does not first check that the id is negative.
        /// </summary>
        public static bool HasParameterDataSource(Element e, ElementId elemId, out Parameter parameter)
        {
            parameter = null;

            if (e == null)
            {
                return false;
            }
            BuiltInParameter builtInParameter;
            if (Enum.TryParse<BuiltInParameter>(elemId.IntegerValue.ToString(), true, out builtInParameter) && Enum.IsDefined(typeof(BuiltInParameter), builtInParameter))
            {
                parameter = e.get_Parameter(builtInParameter);
            }
            return (parameter != null);
        }


        /// <summary>
        /// Adds a fallback to the property's shared parameter on the instance (see
        /// GetParameterGuid), so items without a type, or with a missing parameter, can still
        /// resolve.
        /// </summary>
        public static bool HasParameterDataSource(CodeStructure item, PropertyId propertyId, ParameterData parameterData, out Parameter parameter)
        {
            Guid guid = Guid.Empty;
            parameter = null;

            if (parameterData == null || string.IsNullOrEmpty(parameterData.ParameterKey))
            {
                return false;
            }
            object parsedKey;
            if (!CodeTrackerUtils.ParseValue(parameterData.ParameterKey, out parsedKey))
            {
                return false;
            }
            Guid propertyGuid;
            GetParameterGuid(propertyId, out propertyGuid);

            Element sourceElement = (parameterData.Instance ? item.Element : item.ElementType);
            // A type-based setting on an item with no type switches to the instance and replaces
            // the key with the property's Guid. For a property outside the three mapped ones, that
            // Guid is Guid.Empty. In this case the ElementId branch below is never reached.
            if (!parameterData.Instance && (item.ElementType == null))
            {
                sourceElement = item.Element;
                parsedKey = propertyGuid;
            }
            if (sourceElement == null)
            {
                return false;
            }
            if (parsedKey is Guid)
            {
                guid = (Guid)parsedKey;
                parameter = sourceElement.get_Parameter(guid);
                // When the configured shared parameter is missing from the source element, the
                // instance's property Guid parameter is tried next.
                if (parameter == null)
                {
                    parameter = item.Element.get_Parameter(propertyGuid);
                }
                return (parameter != null);
            }
            ElementId elementId = parsedKey as ElementId;
            if (elementId == null)
            {
                return false;
            }
            BuiltInParameter builtInParameter;
            if ((elementId.IntegerValue >= 0) || (!Enum.TryParse<BuiltInParameter>(elementId.IntegerValue.ToString(), true, out builtInParameter)) || (!Enum.IsDefined(typeof(BuiltInParameter), builtInParameter)))
            {
                return false;
            }
            parameter = sourceElement.get_Parameter(builtInParameter);
            // The fallback to the instance's shared parameter only applies when sourceElement has no
            // type of its own, so a type element that lacks the built-in parameter still fails.
            if ((parameter == null) && (sourceElement.GetTypeId() == ElementId.InvalidElementId))
            {
                parameter = item.Element.get_Parameter(propertyGuid);
            }
            return (parameter != null);
        }

        /// <summary>
        /// ParameterKey must be Guid text, because the Guid constructor throws FormatException for
        /// anything else. A type-based setting reads from the element's type through
        /// get_Parameter_ElementType.
        /// </summary>
        public static bool GetParameterValue(Element e, ParameterData p, out string value)
        {
            Parameter parameter = null;
            value = string.Empty;

            Guid guid = new Guid(p.ParameterKey);
            if (p.Instance)
                parameter = e.get_Parameter(guid);
            else
                parameter = get_Parameter_ElementType(e, guid);

            if (parameter == null) return false;
            value = parameter.AsString() ?? string.Empty;
            return true;
        }

        /// <summary>
        /// Returns null when the element has no type element, so the caller's null check covers
        /// both a missing type and a missing parameter.
        /// </summary>
        private static Parameter get_Parameter_ElementType(Element e, Guid guid)
        {
            return e.Document.GetElement(e.GetTypeId())?.get_Parameter(guid);
        }

        /// <summary>
        /// Only the three listed properties have a shared-parameter Guid. For any other property,
        /// guid stays Guid.Empty and the result is false.
        /// </summary>
        private static bool GetParameterGuid(PropertyId propertyId, out Guid guid)
        {
            guid = Guid.Empty;

            if (propertyId == PropertyId.RefCompClass)
            {
                guid = IfcSharedParameters.SharedParameterGuid07;
                return true;
            }
            if (propertyId == PropertyId.RefPriSysClass)
            {
                guid = IfcSharedParameters.SharedParameterGuid04;
                return true;
            }
            if (propertyId == PropertyId.RefPriSysComp)
            {
                guid = IfcSharedParameters.SharedParameterGuid02;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false and shows a dialog only for five specific built-in parameter ids. Guid
        /// keys, ElementId keys that are not a defined BuiltInParameter, and all other built-ins
        /// return true. A missing key or one that cannot be parsed returns false with no dialog.
        /// </summary>
        public static bool IsValidForChange(ParameterData parameterData)
        {
            if (parameterData == null || string.IsNullOrEmpty(parameterData.ParameterKey))
            {
                return false;
            }
            object obj;
            if (!CodeTrackerUtils.ParseValue(parameterData.ParameterKey, out obj))
            {
                return false;
            }
            if (obj is Guid)
            {
                return true;
            }
            ElementId id = obj as ElementId;
            if (id == null)
            {
                return true;
            }
            BuiltInParameter parameter;
            if (!Enum.TryParse<BuiltInParameter>(id.IntegerValue.ToString(), true, out parameter) || !Enum.IsDefined(typeof(BuiltInParameter), parameter))
            {
                return true;
            }
            int parameterId = (int)parameter;
            if (parameterId != -1002052 && parameterId != -1002051 && parameterId != -1002002 && parameterId != -1002050 && parameterId != -1002001)
            {
                return true;
            }
            TaskDialog.Show("Reset", "This parameter is not editable in this interface. Please use the Revit parameter settings dialog, Family Types dialog, or a custom parameter editor to change this value!");
            return false;
        }


        /// <summary>
        /// Creates a new ToolTip on each call, with the application folder name as its title. The
        /// delays are in milliseconds: the tip shows after 0.2 s, stays for 10 s, and reappears 0.2
        /// s after moving between controls.
        /// </summary>
        public static void SetTooltip(Control control, string toolTip)
        {
            ToolTip tip = new ToolTip();
            tip.AutoPopDelay = 10000;
            tip.ToolTipTitle = CodeTrackerUtils.AppFolder;
            tip.InitialDelay = 200;
            tip.ReshowDelay = 200;
            tip.UseAnimation = true;
            tip.SetToolTip(control, toolTip);
        }
    }
}
