/*
 * Writes an IFC GUID string onto Revit elements through ExporterIFCUtils.AddValueString, either
 * for a batch inside one Transaction or for a single element inside a SubTransaction. The insert
 * flag picks IFC_GUID or IFC_TYPE_GUID as the parameter that is both read and written. The value
 * is either the element's export id from ExportUtils.GetExportId, packed into the 22-character IFC
 * form by ToIfcCompressedGuid, or the parameter's current text from GetParameterString.
 * ValidateElementID checks that compressed form, and CheckEditability reports worksharing states
 * that block edits.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using ObvoLia;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

internal class IfcSharedParameterExporter
{
    /// <summary>
    /// Elements that are null are skipped silently. Unavailable elements add the message from
    /// ElementIsAvailable to ids. Elements whose write throws add "IDError:" plus their id to ids.
    /// None of these stop the loop, so the remaining elements are still written and committed
    /// together.
    /// </summary>
    public static bool ExportElementValues(UIDocument uIDocument, IEnumerable<Element> elements, bool mapWithId, bool insert, List<string> ids)
    {
        int count = 0;
        ElementId builtInParameter = insert
            ? new ElementId(BuiltInParameter.IFC_GUID)
            : new ElementId(BuiltInParameter.IFC_TYPE_GUID);

        using (var transaction = new Transaction(uIDocument.Document, "Add IFC Type Id"))
        {
            transaction.Start();
            for (int i = 0; i < elements.Count(); i++)
            {
                if (elements.ElementAt(i) == null) continue;
                if (!SharedParameterFactory.ElementIsAvailable(elements.ElementAt(i), out string msg)) { ids.Add(msg); continue; }

                string _id;
                // With mapWithId the value is computed from the element's export id rather than
                // read, so any existing parameter value is replaced.
                if (mapWithId)
                {
                    Guid guid = ExportUtils.GetExportId(elements.ElementAt(i).Document, elements.ElementAt(i).Id);
                    _id = ToIfcCompressedGuid(guid);
                }
                else
                {
                    BuiltInParameter inParameter = insert ? BuiltInParameter.IFC_GUID : BuiltInParameter.IFC_TYPE_GUID;

                    Parameter parameter = elements.ElementAt(i).get_Parameter(inParameter);
                    // A missing or empty parameter yields an empty string, and that empty string
                    // is still passed to AddValueString.
                    _id = GetParameterString(parameter);
                }
                try
                {
                    ExporterIFCUtils.AddValueString(elements.ElementAt(i), builtInParameter, _id);
                }
                catch
                {
                    ids.Add("IDError:" + elements.ElementAt(i).Id?.ToString());
                    continue;
                }
                count++;
            }
            // One commit covers every successful write in the batch.
            transaction.Commit();
        }
        return true;
    }

    /// <summary>
    /// Returns true without writing when the parameter already holds a well-formed compressed id.
    /// Returns false when the element is unavailable or the write throws. Because it opens only a
    /// SubTransaction, the caller must already have a Transaction open on the element's document.
    /// </summary>
    public static bool ExportElementValue(Element element, bool mapWithId, bool insert)
    {
        int count = 0;
        BuiltInParameter inParameter;
        if (insert)
        {
            inParameter = BuiltInParameter.IFC_GUID;
        }
        else
        {
            inParameter = BuiltInParameter.IFC_TYPE_GUID;
        }
        ElementId builtInParameter = new ElementId(inParameter);

        if (!SharedParameterFactory.ElementIsAvailable(element, out string msg)) return false;

        string parameter = SharedParameterFactory.GetStringParameter(element, inParameter);
        if(ValidateElementID(parameter)) return true;
        string _id;
        if (mapWithId)
        {
            Guid guid = ExportUtils.GetExportId(element.Document, element.Id);
            _id = ToIfcCompressedGuid(guid);
        }
        else
        {
            _id = GetParameterString(element.get_Parameter(inParameter));
        }
        using (var subTrans = new SubTransaction(element.Document))
        {
            subTrans.Start();
            try
            {
                ExporterIFCUtils.AddValueString(element, builtInParameter, _id);
            }
            catch
            {
                // Rolling back undoes only this element's change and leaves the caller's outer
                // transaction usable.
                subTrans.RollBack();
                return false;
            }
            count++;
            subTrans.Commit();
        }

        return true;
    }

    /// <summary>
    /// A non-workshared document always passes. A workshared element fails when the central model
    /// has deleted or updated it since the last sync, or when another user has it checked out.
    /// </summary>
    public static bool CheckEditability(Document doc, ElementId id, out string msg)
    {
        msg = string.Empty;
        if (!doc.IsWorkshared) return true;//非协作无所谓
        ModelUpdatesStatus status = WorksharingUtils.GetModelUpdatesStatus(doc, id);
        if (status == ModelUpdatesStatus.DeletedInCentral
            || status == ModelUpdatesStatus.UpdatedInCentral)
        {
            msg = msg + status.ToString() + StringLookup.crr(25232) + id.IntegerValue.ToString() + StringLookup.crr(25237);
            return false;
        }
        // GetCheckoutStatus overwrites msg with the owner it reports, and the suffix below is
        // appended to that text.
        var state = WorksharingUtils.GetCheckoutStatus(doc, id, out msg);
        if (state == CheckoutStatus.OwnedByOtherUser)//协作模型是否被占用
        {
            msg += ("\r\t他人占用状态");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns an empty string when the parameter is null, has no value or has no storage type.
    /// Only an existing but malformed value is replaced by a new random compressed GUID, and only
    /// when needApplyDefaultValue is set.
    /// </summary>
    public static string GetParameterString(Parameter inParameter, bool needApplyDefaultValue = false)
    {
        string idparameter;
        bool lacking = !GetStringParameter(inParameter, out idparameter);
        if (lacking) { return string.Empty; }//没值
        if (!ValidateElementID(idparameter) && needApplyDefaultValue)
        {
            idparameter = ToIfcCompressedGuid(Guid.NewGuid());//添加ID
        }
        return idparameter;
    }

    /// <summary>
    /// Sixty-four symbols, so each output character encodes exactly six bits (index 0 to 63).
    /// </summary>
    private static readonly string characterMap =
   "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
    private static string ToIfcCompressedGuid(Guid candidate)
    {
        // Guid.ToByteArray stores the first three fields little-endian, so bytes 3..0, 5..4 and
        // 7..6 are reordered below to restore big-endian order before packing.
        Byte[] byteArray = candidate.ToByteArray();

        ulong[] numbers = new ulong[6];
        //根据定义，IfcGloballyUniqueId数值类型为128 bit.
        //这些位被分割成6个数字，除了第一个是2位，其余都是4位。
        numbers[0] = byteArray[3];
        // Each remaining group packs three bytes (24 bits), which fits exactly in four 6-bit
        // characters.
        numbers[1] = byteArray[2] * 65536ul + byteArray[1] * 256ul + byteArray[0];
        numbers[2] = byteArray[5] * 65536ul + byteArray[4] * 256ul + byteArray[7];
        numbers[3] = byteArray[6] * 65536ul + byteArray[8] * 256ul + byteArray[9];
        numbers[4] = byteArray[10] * 65536ul + byteArray[11] * 256ul + byteArray[12];
        numbers[5] = byteArray[13] * 65536ul + byteArray[14] * 256ul + byteArray[15];

        char[] characterArray = new char[22];
        int characterArrayIndex = 0;
        for (int numIndex = 0; numIndex < 6; ++numIndex)
        {
            // Despite its name, radix is the number of output characters for this group: two for
            // the single byte, four for each 24-bit group, giving 2 + 5×4 = 22.
            int radix = (numIndex == 0) ? 2 : 4;
            for (int dig = 0; dig < radix; ++dig)
            {
                // Digits are filled right to left within the group. For example, byte 255 gives
                // 255 % 64 = 63 → '$' in the last slot and then 3 → '3', producing "3$".
                characterArray[characterArrayIndex + radix - dig - 1] = characterMap[(int)(numbers[numIndex] % 64)];
                numbers[numIndex] /= 64;
            }
            characterArrayIndex += radix;
        }

        return new string(characterArray);
    }

    private static bool ValidateElementID(string source)
    {
        if(source == null) return false;
        if(source.Length != 22) return false;

        // The first group holds one byte, at most 255 = 3×64 + 63, so its leading character can
        // only be '0' to '3'.
        if(source[0] < '0' || source[0] > '3') return false;//[0]的范围是[0:3]

        foreach (var character in source) {
            // The accepted set is exactly the characterMap alphabet.
            if (!((character >= '0' && (character <= '9')) || (character >= 'A' && (character <= 'Z')) || (character >= 'a' && (character <= 'z'))
                || (character == '_') || (character == '$')))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Doubles are formatted with the default ToString in Revit's internal units. ElementId values
    /// are turned into names by IdAsString.
    /// </summary>
    private static bool GetStringParameter(Parameter param, out string result)
    {
        result = string.Empty;
        if (param == null || !param.HasValue) return false;

        switch (param.StorageType)
        {
            case StorageType.Double:
                result = param.AsDouble().ToString();
                return true;
            case StorageType.Integer:
                result = param.AsInteger().ToString();
                return true;
            case StorageType.String:
                result = param.AsString();
                return true;
            case StorageType.ElementId:
                result = IdAsString(param.Element.Document, param);
                return true;
            case StorageType.None:
            default:
                return false;
        }
    }

    /// <summary>
    /// Non-negative ids resolve to the element's name, prefixed with its family, for example "Door:
    /// 600mm". Negative ids use AsValueString, and any empty result falls back to the id's own
    /// text.
    /// </summary>
    private static string IdAsString(Document doc, Parameter p)
    {
        ElementId elementId = p.AsElementId();
        if(elementId == ElementId.InvalidElementId) return string.Empty;
        string result;
        if (elementId.IntegerValue >= 0)
        {
            Element element = doc.GetElement(elementId);
            result = (element !=null) ? element.Name : null;
            if (!String.IsNullOrEmpty(result))
            {
                // An ElementType carries FamilyName itself, while an instance takes it from its
                // type.
                ElementType elementType = (element is ElementType) ? (element as ElementType) : (doc.GetElement(element.GetTypeId()) as ElementType);
                string familyName = (elementType != null) ? elementType.FamilyName : null;
                if (!String.IsNullOrEmpty(familyName))
                    result = familyName + ": " + result;
            }
        }
        else
        {
            result = p.AsValueString();
        }
        if (String.IsNullOrEmpty(result)) result = elementId.ToString();
        return result;
    }
}
