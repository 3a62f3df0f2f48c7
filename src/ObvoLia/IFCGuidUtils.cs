using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Document = Autodesk.Revit.DB.Document;

namespace ObvoLia
{
    /// <summary>
    /// Class that handles lowlevel creation of IfcGuids.
    /// <para> Use <see cref="SetIfcGuid(Autodesk.Revit.DB.Element, bool, bool)"/> to assign IfcGuid to a single element based on the useInstance bool</para>
    /// <para> Use <see cref="SetIfcGuid(UIDocument, IEnumerable{Element}, bool, bool, List{string})"/> to assign IfcGuid to multiple elements based useInstance bool</para>
    /// </summary>    
    internal class IFCGuidUtils
    {
        /// <summary>
        /// A digit's value is its index here (0..63), so reordering this table changes every
        /// generated IfcGuid.
        /// </summary>
        private static readonly string s_ConversionTable_2X = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// <summary>
        /// Set an IFC guid based on the internal Id or exportID
        /// </summary>
        /// <param name="uidoc">The current UIDocument object</param>
        /// <param name="elems">An <see cref="IEnumerable{Element}"/> containing the elements that require setting</param>
        /// <param name="useInternal">Set guid based on internal Id value (not recommended for imported IFC data)</param>
        /// <param name="useInstance">By default the guid is set as instance parameter, if this is false it is set as a type parameter</param>
        /// <param name="report">A list of strings containing failure information</param>
        /// <returns>Bool indicating if the operation was properly finished</returns>
        public static bool SetIfcGuid(UIDocument uidoc, IEnumerable<Element> elems, bool useInternal, bool useInstance, List<string> report)
        {
            var guidParamId = useInstance ? new ElementId(BuiltInParameter.IFC_GUID) : new ElementId(BuiltInParameter.IFC_TYPE_GUID);

            using (Transaction t = new Transaction(uidoc.Document, "Create IfcGuid"))
            {
                t.Start();
                var count = elems.Count();

                for (int i = 0; i < count; i++)
                {
                    // Null entries are skipped without a report line.
                    if (elems.ElementAt(i) is null)
                        continue;
                    // Unavailable elements are reported and skipped; the others are still written
                    // in the same transaction.
                    if (!SharedParameterFactory.ElementIsAvailable(elems.ElementAt(i), out string message))
                    {
                        report.Add(message);
                    }
                    else
                    {
                        string ifcGuid;

                        if (useInternal)
                        {
                            // The conversion is deterministic, so the same export id always yields
                            // the same IfcGuid.
                            ifcGuid = ConvertToIFCGuid(ExportUtils.GetExportId(elems.ElementAt(i).Document, elems.ElementAt(i).Id));
                        }
                        else
                        {
                            BuiltInParameter parameterToRead = useInstance ? BuiltInParameter.IFC_GUID : BuiltInParameter.IFC_TYPE_GUID;
                            // With regenerate false, an existing value is written back as read and
                            // a missing one becomes an empty string.
                            ifcGuid = GetValidIfcGUID(elems.ElementAt(i).get_Parameter(parameterToRead), false);
                        }

                        try
                        {
                            ExporterIFCUtils.AddValueString(elems.ElementAt(i), guidParamId, ifcGuid);
                        }
                        catch
                        {
                            report.Add("Could not write to element: " + elems.ElementAt(i).Id);
                            continue;
                        }
                    }
                }
                // Elements that failed are only reported, and all successful writes are committed
                // together.
                t.Commit();
            }
            return true;
        }
        /// <summary>
        /// Set an IFC guid based on the internal Id or exportID
        /// </summary>
        /// <param name="elem">The current <see cref="Element"/> object</param>
        /// <param name="useInternal">Set guid based on internal Id value (not recommended for imported IFC data)</param>
        /// <param name="useInstance">By default the guid is set as instance parameter, if this is false it is set as a type parameter</param>
        /// <returns>Bool indicating if the operation was properly finished</returns>
        public static bool SetIfcGuid(Element elem, bool useInternal, bool useInstance)
        {
            var guidParamId = new ElementId(useInstance ? BuiltInParameter.IFC_GUID : BuiltInParameter.IFC_TYPE_GUID);

            if (!SharedParameterFactory.ElementIsAvailable(elem, out string message))
                return false;

            // An element that already has a valid value keeps it and nothing is written.
            if (IsValidIFCGUID(SharedParameterFactory.GetStringParameter(elem, (BuiltInParameter)guidParamId.Value)))
                return true;

            string ifcGuid;

            if (useInternal)
            {
                ifcGuid = ConvertToIFCGuid(ExportUtils.GetExportId(elem.Document, elem.Id));
            }
            else
            {
                BuiltInParameter parameterToRead = useInstance ? BuiltInParameter.IFC_GUID : BuiltInParameter.IFC_TYPE_GUID;
                ifcGuid = GetValidIfcGUID(elem.get_Parameter(parameterToRead), false);
            }

            // A SubTransaction needs a transaction already open in the document, so the caller
            // must provide one.
            using (SubTransaction t = new SubTransaction(elem.Document))
            {
                t.Start();

                try
                {
                    ExporterIFCUtils.AddValueString(elem, guidParamId, ifcGuid);
                }
                catch
                {
                    // Undoes any partial write before reporting failure.
                    t.RollBack();
                    return false;
                }

                t.Commit();
            }

            return true;
        }

        public static bool IsAvailable(Document doc, ElementId elemId, out string message)
        {
            message = string.Empty;

            // A non-workshared document has no central model, so every element is editable.
            if (!doc.IsWorkshared)
            {
                return true;
            }

            ModelUpdatesStatus status = WorksharingUtils.GetModelUpdatesStatus(doc, elemId);

            // An element changed or deleted in central has to be reloaded before it can be edited.
            if (status == ModelUpdatesStatus.DeletedInCentral || status == ModelUpdatesStatus.UpdatedInCentral)
            {
                message += status.ToString() + " (" + elemId.Value.ToString() + ")";
                return false;
            }

            // The out value is the owner name and replaces the earlier message, giving "<owner>
            // needs to Save to central".
            CheckoutStatus checkoutStatus = WorksharingUtils.GetCheckoutStatus(doc, elemId, out message);
            if (checkoutStatus == CheckoutStatus.OwnedByOtherUser)
            {
                message += " needs to Save to central";
                return false;
            }

            return true;

        }
        /// <summary>
        /// Returns a valid ifcguid either as is or generates a new one
        /// </summary>
        /// <param name="parameter">A parameter object from an element</param>
        /// <param name="regenerate">if true and the guid is not valid it will be regenerated</param>
        /// <returns>A string with a valid IfcGuid</returns>
        public static string GetValidIfcGUID(Parameter parameter, bool regenerate = false)
        {
            var getStrResult = GetStringValueFromElement(parameter, out string ifcguid);

            if (!getStrResult && !regenerate)
                return string.Empty;

            if (!IsValidIFCGUID(ifcguid) & regenerate)
                ifcguid = ConvertToIFCGuid(System.Guid.NewGuid());

            return ifcguid;
        }
        private static string ConvertToIFCGuid(Guid guid)
        {
            var valueBytes = guid.ToByteArray();
            var groups = new ulong[6];
            // The 16 bytes split into one leading byte plus five 3-byte groups; 1 + 5×3 = 16 bytes
            // give 2 + 5×4 = 22 characters.
            groups[0] = valueBytes[3];
            // Guid.ToByteArray stores the first three fields little-endian, so bytes 3..0, 5..4
            // and 7..6 are read back in reverse to follow the GUID's text order.
            groups[1] = valueBytes[2] * 65536ul + valueBytes[1] * 256ul + valueBytes[0];
            groups[2] = valueBytes[5] * 65536ul + valueBytes[4] * 256ul + valueBytes[7];
            groups[3] = valueBytes[6] * 65536ul + valueBytes[8] * 256ul + valueBytes[9];
            groups[4] = valueBytes[10] * 65536ul + valueBytes[11] * 256ul + valueBytes[12];
            groups[5] = valueBytes[13] * 65536ul + valueBytes[14] * 256ul + valueBytes[15];

            char[] buffer = new char[22];

            var numGroups = 6;

            int ix = 0;
            for (int g = 0; g < numGroups; g++)
            {
                // The first group holds at most 255, which fits two base-64 digits; each 3-byte
                // group is 24 bits, exactly four 6-bit digits.
                var numDigits = g == 0 ? 2 : 4;
                for (int d = 0; d < numDigits; d++)
                {
                    // Digits are written from the right, least significant first. For example,
                    // groups[0] = 255 = 3×64 + 63 gives "3$".
                    buffer[ix + numDigits - d - 1] = s_ConversionTable_2X[(int)(groups[g] % 64)];
                    groups[g] /= 64;
                }

                ix += numDigits;
            }

            return new string(buffer);
        }
        private static bool IsValidIFCGUID(string guid)
        {
            if (guid == null) return false;
            if (guid.Length != 22) return false;

            // The first character carries only the leading byte (0..255), so it is always
            // '0'..'3'.
            if (guid[0] < '0' || guid[0] > '3') return false;

            foreach (Char c in guid)
            {
                if (c >= '0' && c <= '9') continue;
                if (c >= 'A' && c <= 'Z') continue;
                if (c >= 'a' && c <= 'z') continue;
                if (c == '_' || c == '$') continue;

                return false;
            }

            return true;
        }
        /// <summary>
        /// Gets String value from an element parameter
        /// </summary>
        /// <param name="parameter">The parameter to be read</param>
        /// <param name="propertyValue">The resulting string</param>
        /// <returns>True if the parameter has a value that could be read</returns>
        private static bool GetStringValueFromElement(Parameter parameter, out string propertyValue)
        {
            // Every path that returns false leaves the output as an empty string.
            propertyValue = string.Empty;

            if (parameter == null || !parameter.HasValue)
                return false;

            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    {
                        propertyValue = parameter.AsDouble().ToString();
                        break;
                    }
                case StorageType.Integer:
                    {
                        propertyValue = parameter.AsInteger().ToString();
                        break;
                    }
                case StorageType.String:
                    {
                        propertyValue = parameter.AsString();
                        break;
                    }
                case StorageType.ElementId:
                    {
                        propertyValue = ElementIdParameterAsString(parameter.Element.Document, parameter);
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }

            return true;
        }
        private static string ElementIdParameterAsString(Document doc, Parameter parameter)
        {
            ElementId eId = parameter.AsElementId();
            if (eId == ElementId.InvalidElementId)
            {
                return string.Empty;
            }

            string text;

            // Negative ids do not name an element in the document, so the parameter's display text
            // is used.
            if (eId.Value < 0L)
            {
                text = parameter.AsValueString();
            }
            else
            {
                Element elem = doc.GetElement(eId);

                text = elem?.Name;

                if (!string.IsNullOrEmpty(text))
                {
                    // Prefixes the family name, giving "Family: Type" for typed elements.
                    ElementType elementType = (elem is ElementType) ? (elem as ElementType) : doc.GetElement(elem.GetTypeId()) as ElementType;
                    string familyName = elementType?.FamilyName;
                    if (!string.IsNullOrEmpty(familyName))
                    {
                        text = familyName + ": " + text;
                    }
                }
            }


            // Falls back to the id number so that a valid id never yields empty text.
            if (string.IsNullOrEmpty(text))
            {
                text = eId.ToString();
            }

            return text;
        }
    }
}
