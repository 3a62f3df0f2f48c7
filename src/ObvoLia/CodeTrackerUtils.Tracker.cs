using System;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        /// Writes a text into the element's shared parameter; false when the element has no such
        /// writable parameter.
        /// </summary>
        public static bool SetParameterString(Element element, Guid guid, string value)
        {
            return SharedParameterFactory.SetStringParameter(value, element, guid);
        }

        /// <summary>
        /// A grid cell is read-only when its source parameter is missing or read-only on the item.
        /// </summary>
        public static bool IsReadOnly(ParameterData parameterData, CodeStructure item)
        {
            return !HasParameterDataSource(item, parameterData, out Parameter parameter) || parameter.IsReadOnly;
        }

        /// <summary>
        /// A setting whose elements are systems with their dependents as members.
        /// </summary>
        public static bool IsSystemHost(CodeTrackerStorageEx settings)
        {
            return settings != null && settings.IncludeDependents;
        }

        /// <summary>
        /// The location as it is written: with exactly one leading '+'.
        /// </summary>
        public static string FormatRefPriSysLoc(string refPriSysLoc)
        {
            return NormalizeLeadingPlus(refPriSysLoc);
        }

        /// <summary>
        /// Writes the IFC parameters the naming settings ask for: the name (or its override), the
        /// reference string, the component class as classification and the system class as layer.
        /// </summary>
        public static void UpdateIFCParameters(GlobalSettingsEx globalSettings, CodeStructure item)
        {
            if (globalSettings == null || item?.Element == null) return;
            if (globalSettings.UpdateIfcName)
                SetParameterString(item.Element, SharedParamUtil.GuidIfcName, GetNameOverride(item.Element, item.FamilyAndType));
            if (globalSettings.UpdateIfcReference)
                SetParameterString(item.Element, SharedParamUtil.GuidIfcReference, item.RefString);
            if (globalSettings.UpdateIfcClassification)
                SetParameterString(item.Element, SharedParamUtil.GuidIfcClassification, item.RefCompClass);
            if (globalSettings.UpdateIfcLayer)
                SetParameterString(item.Element, SharedParamUtil.GuidIfcPresentationLayer, item.RefPriSysClass);
        }
    }
}
