/*
 * Fills CodeStructure items with the MEP systems they belong to, and derives the pieces of a
 * reference code from those systems and their base equipment. PopulateMEPSystems first maps each
 * system to the ids of its member elements and then matches items against that map. The
 * classification helpers return a class and numbers from the panel name, circuit number or system
 * name. CreateRefString and CreateRefPriSysOcc join those pieces with fixed separators. The rest
 * are small lookups: scope boxes, filled regions, a name override parameter, file encoding
 * detection and default ruleset paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Architecture;
using System.Text;
using System.Drawing;
using Autodesk.IFC;
using ObvoLia;
using Autodesk.Revit.DB.Structure;
using Revit.SDK.Samples.AliasManagement.CS;
using TFMTypeLibrary.Models;
using System.Security.AccessControl;

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        public static void PopulateMEPSystems(Document Doc, List<CodeStructure> items, bool isMEPSystem, bool isWire)
        {
            IEnumerable<MEPSystem> mEPSystems;
            if (isMEPSystem)
            {
                mEPSystems = items.Select((CodeStructure x) => (MEPSystem)x.Element);
            }
            else
            {
                mEPSystems = new FilteredElementCollector(Doc).OfClass(typeof(MEPSystem)).Cast<MEPSystem>();
            }
            Dictionary<MEPSystem, IEnumerable<ElementId>> dictionary = new Dictionary<MEPSystem, IEnumerable<ElementId>>();
            // Each system maps to a list of its member element ids. Mechanical systems use the
            // duct network, piping systems the piping network, and electrical systems their
            // Elements. Any other system type maps to an empty list, so it can never match an
            // item.
            foreach (MEPSystem item in mEPSystems)
            {
                List<ElementId> elements = new List<ElementId>();
                if (item is MechanicalSystem)
                {
                    elements = (from Element e in ((MechanicalSystem)item).DuctNetwork
                               select e.Id).ToList();
                }
                else if (item is PipingSystem)
                {
                    elements = (from Element e in ((PipingSystem)item).PipingNetwork
                               select e.Id).ToList();
                }
                else if (item is ElectricalSystem)
                {
                    elements = (from Element e in ((ElectricalSystem)item).Elements
                                select e.Id).ToList();
                }
                dictionary.Add(item, elements);
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (isMEPSystem)
                {
                    items[i].MEPSystems = new List<MEPSystem> { (MEPSystem)items[i].Element };
                    continue;
                }

                // Wire mode expects every item to hold a Wire. A wire whose system has no base
                // equipment gets no system from here.
                if (isWire)
                {
                    var item = items[i].Element as Wire;
                    if (item.MEPSystem != null && item.MEPSystem.BaseEquipment != null)
                        items[i].MEPSystems = new List<MEPSystem> { item.MEPSystem };
                    continue;
                }

                // Every system whose member list contains the item's id is returned, so an element
                // shared by two systems gets both. The query is lazy and runs again for Any and
                // for ToList. Each item is tested against the member list of every system.
                IEnumerable<MEPSystem> source = dictionary
                    .Where((KeyValuePair<MEPSystem, IEnumerable<ElementId>> pair) => pair.Value.Contains(items[i].Element.Id))
                    .Select((KeyValuePair<MEPSystem, IEnumerable<ElementId>> pair) => pair.Key);
                if (source.Any())
                {
                    items[i].MEPSystems = source.ToList();
                }
            }
        }

        /// <summary>
        /// Returns true with empty outputs when there is no equipment or no panel name. It returns
        /// false only when DecomposeString rejects the name.
        /// </summary>
        public static bool GetBaseEquipmentClassification(FamilyInstance BaseEquipment, out string refPriSysClass, out string refPriSysNo1)
        {
            string Data = "";
            refPriSysClass = "";
            refPriSysNo1 = "";
            if (BaseEquipment == null)
            {
                refPriSysClass = "";
                refPriSysNo1 = "";
                return true;
            }

            string str = BaseEquipment.get_Parameter(BuiltInParameter.RBS_ELEC_PANEL_NAME).AsString();
            if (string.IsNullOrEmpty(str))
            {
                refPriSysClass = "";
                refPriSysNo1 = "";
                return true;
            }

            // Only the piece after the first '=' is kept, so "A=B=C" leaves "B". A name with no
            // '=' is decomposed whole.
            string[] strArray = str.Split('=');
            if (strArray.Length > 1) str = strArray[1];

            if (DecomposeString(str, out string sysClass, out string sysNo1, out Data))
            {
                refPriSysClass = sysClass;
                // The number output joins DecomposeString's first number with its trailing Data.
                refPriSysNo1 = sysNo1 + Data;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A non-empty value from the configured parameter on the system takes priority. If there
        /// is none, the code comes from the system kind. The three power circuit types give
        /// "E0-01", any other electrical type gives "E0-04", and non-electrical systems give "".
        /// </summary>
        public static string GetWireRefPriSysComp(MEPSystem system, ParameterData idRefPriSysComp)
        {
            if (system == null)
            {
                return "";
            }
            if (GetNonEmptyParameterString(system, idRefPriSysComp, out string value))
            {
                return value;
            }

            if (system is ElectricalSystem electricalSystem)
            {
                if (electricalSystem.SystemType == ElectricalSystemType.PowerCircuit || electricalSystem.SystemType == ElectricalSystemType.PowerBalanced || electricalSystem.SystemType == ElectricalSystemType.PowerUnBalanced)
                {
                    return "E0-01";
                }

                return "E0-04";
            }

            return "";
        }

        /// <summary>
        /// Returns the same fallback codes as the overload above, but it never reads a parameter.
        /// </summary>
        public static string GetWireRefPriSysComp(MEPSystem system)
        {
            if (system == null)
            {
                return string.Empty;
            }
            Autodesk.Revit.DB.Electrical.ElectricalSystem sys=system as Autodesk.Revit.DB.Electrical.ElectricalSystem;
            if (sys != null)
            {
                if (sys.SystemType == ElectricalSystemType.PowerCircuit || sys.SystemType == ElectricalSystemType.PowerBalanced || sys.SystemType == ElectricalSystemType.PowerUnBalanced)
                {
                    return "E0-01";
                }

                return "E0-04";
            }
            return string.Empty;
        }

        /// <summary>
        /// Picks a source string and then keeps either all of it or its trailing digits. Electrical
        /// systems use only the internal circuit number. Other systems use the configured parameter
        /// or, failing that, their name. A name like "Supply Air 3" is not numeric, so it gives
        /// "3". A non-empty name with no trailing digits still returns true, with an empty number.
        /// </summary>
        public static bool GetSystemClassification(MEPSystem system, ParameterData idMEPSystemName, out string refPriSysNo2)
        {
            refPriSysNo2 = "";
            if (system == null)
            {
                return false;
            }
            string str = string.Empty;
            if (system is ElectricalSystem electricalSystem)
            {
                if (GetInternalCircuitNumber(electricalSystem, idMEPSystemName, out var circuitNumber))
                {
                    str = circuitNumber;
                }
            }
            else if (TryGetSystemName(system, idMEPSystemName, out var param))
            {
                str = param;
            }
            else
            {
                str = system.Name;
            }

            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            if (IsNumeric(str))
            {
                refPriSysNo2 = str;
            }
            else
            {
                refPriSysNo2 = GetLastDigits(str);
            }
            return true;
        }

        /// <summary>
        /// Uses the parameter's string when the parameter exists and has a value, and otherwise
        /// uses the system name. It returns false when the chosen string is null or empty. A
        /// parameter that has a value but gives an empty string does not fall back to the name.
        /// </summary>
        static private bool TryGetSystemName(MEPSystem p, ParameterData idMEPSystemName, out string s)
        {
            bool val = TryGetSystemParameter(p, idMEPSystemName, out Parameter param);
            bool hasValue;
            if (val)
                hasValue = param.HasValue;
            else hasValue = false;
            if (hasValue)
                s = param.AsString();
            else s = p.Name;
            if (!string.IsNullOrEmpty(s))
                return true;
            else
                return false;
        }

        /// <summary>
        /// ParseValue turns the key into either a Guid, which is looked up as a shared parameter,
        /// or an ElementId. A negative ElementId is used only if it names a defined
        /// BuiltInParameter. Any other parsed value, or a lookup that finds nothing, returns false
        /// with param null.
        /// </summary>
        static private bool TryGetSystemParameter(MEPSystem p, ParameterData idMEPSystemName, out Autodesk.Revit.DB.Parameter param)
        {
            Guid guid;
            param = null;

            if (string.IsNullOrEmpty(idMEPSystemName.ParameterKey))
                return false;
            ParseValue(idMEPSystemName.ParameterKey, out object value);
            if (value is Guid)
            {
                guid = (Guid)value;
                param = p.get_Parameter((guid));
            }
            else if (value is ElementId && ((ElementId)value).IntegerValue < 0)
            {
                BuiltInParameter bip;
                var knownBip = Enum.TryParse<BuiltInParameter>(((ElementId)value).IntegerValue.ToString(), true, out bip) && Enum.IsDefined(typeof(BuiltInParameter), bip);
                if (knownBip)
                    param = p.get_Parameter(bip);
            }

            if (param != null)
                return true;
            return false;
        }

        /// <summary>
        /// Collects scope box instances, leaving out their types.
        /// </summary>
        public static IList<Element> GetScopeBoxes(Document doc)
        {
            return new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_VolumeOfInterest).WhereElementIsNotElementType().ToElements();
        }

        public static IList<Element> GetFilledRegions(Document doc)
        {
            ElementClassFilter filter = new ElementClassFilter(typeof(FilledRegion));
            return new FilteredElementCollector(doc).WherePasses(filter).WhereElementIsNotElementType().ToElements();
        }

        /// <summary>
        /// Adds two points one coordinate at a time, so (1,2).Add((3,4)) gives (4,6).
        /// </summary>
        static public System.Drawing.Point Add(this System.Drawing.Point operand1, System.Drawing.Point operand2)
        {
                return new System.Drawing.Point(operand1.X + operand2.X, operand1.Y + operand2.Y);
        }

        /// <summary>
        /// The parameter is looked up on the element by its display name. A non-empty value
        /// replaces originalValue, and anything else keeps originalValue.
        /// </summary>
        public static string GetNameOverride(Element element, string originalValue)
        {
            if (element == null)
            {
                return originalValue;
            }
            string result = originalValue;
            Parameter parameter = element.LookupParameter("A_TFMName_Ovr");
            if (GetNonEmptyParameterString(parameter, out var value))
            {
                result = value;
            }

            return result;
        }

        /// <summary>
        /// Scans from the end and stops at the first non-digit. "AB12" gives "12". "12A" and ""
        /// both give an empty string.
        /// </summary>
        public static string GetLastDigits(string value)
        {
            int lastIndexWithDigit = -1;

            for (int i = value.Length - 1; i >= 0; i--)
            {
                if (Char.IsDigit(value[i]))
                {
                    lastIndexWithDigit = i;
                }
                else
                    break;
            }

            if (lastIndexWithDigit < 0)
                return string.Empty;

            return value.Substring(lastIndexWithDigit);
        }

        /// <summary>
        /// The loop body runs once, and the early returns leave the method directly. The circuit
        /// number comes from the configured parameter when a key is set, and the method fails if
        /// that parameter is not found. Otherwise it comes from CircuitNumber. The panel's circuit
        /// naming then decides how many leading characters to strip.
        /// </summary>
        public static bool GetInternalCircuitNumber(ElectricalSystem eSys, ParameterData parameterData, out string circuitnumber)
        {
            circuitnumber = string.Empty;
            ElectricalSystem eSysNested = eSys;
            do
            {
                if (eSysNested == null || eSysNested.BaseEquipment == null)
                    return false;
                if (parameterData == null)
                    return false;

                string retValue = eSys.CircuitNumber;
                Parameter param;
                if (parameterData.ParameterKey != "")
                {
                    if (GetParameterFromSettings(eSys, parameterData.ParameterKey, out param))
                    {
                        retValue = param.AsString();
                    }
                    else
                        return false;
                }

                if (string.IsNullOrEmpty(retValue))
                    return false;
                // Each length counts as zero when its parameter is missing or empty.
                int basenameLength = eSys.BaseEquipment.Name.Length;
                int prefixLength = 0;
                int suffixLength = 0;
                var prefixp = eSys.BaseEquipment.get_Parameter(unchecked((BuiltInParameter)(-1140086)));
                if (GetNonEmptyParameterString(prefixp, out var prefix))
                    prefixLength = prefix.Length;
                var suffix = eSys.BaseEquipment.get_Parameter(unchecked((BuiltInParameter)(-1140085)));
                if (GetNonEmptyParameterString(suffix, out var suf))
                    suffixLength = suf.Length;

                var panel = eSys.BaseEquipment.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAMING);

                // If the panel has no naming value, the raw circuit number is returned as it is.
                var panelParam = panel.AsValueString();
                if (string.IsNullOrEmpty(panelParam))
                {
                    circuitnumber = retValue ?? "";
                    return true;
                }


                int index = 0;
                switch (panelParam)
                {
                    case "Base, prefix and suffix":
                        index = suffixLength + prefixLength;
                        // The count here adds the suffix length to the prefix length. A value
                        // shorter than that count gives no number.
                        if (index > retValue.Length) return false;
                        circuitnumber = retValue.Remove(0, index);
                        break;
                    // "Circuit number only" leaves index at 0, so the digit check below is
                    // skipped. Any naming text not listed in this switch makes the method fail.
                    case "Circuit number only":
                        circuitnumber = retValue;
                        break;
                    case "Base and circuit number":
                        // For example, with base "P1" (length 2) and no prefix, the value "P1-05"
                        // is cut to "-05".
                        index = basenameLength + prefixLength;
                        if (index > retValue.Length) return false;
                        circuitnumber = retValue.Remove(0, index);
                        break;
                    default:
                        return false;
                }

                // If the last stripped character is a digit, the cut fell inside a number, so the
                // trailing digits of the whole value are used instead. With "Base and circuit
                // number" a value that starts with the panel's name is cut right after it, so base
                // "P1" with value "P112" gives "12".
                if (index != 0 && retValue.Length > index - 1 && !(panelParam == "Base and circuit number" && retValue.StartsWith(eSys.BaseEquipment.Name)))
                {
                    string s = retValue[index - 1].ToString();
                    if (IsNumeric(s))
                        circuitnumber = GetLastDigits(retValue);
                }
            } while (false);

            if (string.IsNullOrEmpty(circuitnumber))
                return false;
            return !string.IsNullOrEmpty(circuitnumber);
        }

        /// <summary>
        /// Works like the three-argument overload and also returns a prefix. The prefix stays empty
        /// except under "Base, prefix and suffix", where it receives the string read into suf.
        /// </summary>
        public static bool GetInternalCircuitNumber(ElectricalSystem eSys, ParameterData parameterData, out string circuitnumber, out string prefix)
        {
            circuitnumber = string.Empty;
            prefix = string.Empty;
            ElectricalSystem eSysNested = eSys;
            do
            {
                if (eSysNested == null || eSysNested.BaseEquipment == null)
                    return false;
                if (parameterData == null)
                    return false;

                string retValue = eSys.CircuitNumber;
                Parameter param;
                if (parameterData.ParameterKey != "")
                {
                    if (GetParameterFromSettings(eSys, parameterData.ParameterKey, out param))
                    {
                        retValue = param.AsString();
                    }
                    else
                        return false;
                }

                if (string.IsNullOrEmpty(retValue))
                    return false;
                int basenameLength = eSys.BaseEquipment.Name.Length;
                int prefixLength = 0;
                int suffixLength = 0;
                var prefixp = eSys.BaseEquipment.get_Parameter(unchecked((BuiltInParameter)(-1140086)));
                if (GetNonEmptyParameterString(prefixp, out var prfix))
                    prefixLength = prfix.Length;
                var suffix = eSys.BaseEquipment.get_Parameter(unchecked((BuiltInParameter)(-1140085)));
                if (GetNonEmptyParameterString(suffix, out var suf))
                    suffixLength = suf.Length;

                var panel = eSys.BaseEquipment.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAMING);

                var panelParam = panel.AsValueString();
                // If the panel has no naming value, the raw circuit number is returned and the
                // prefix stays empty.
                if (string.IsNullOrEmpty(panelParam))
                {
                    circuitnumber = retValue ?? "";
                    return true;
                }


                int index = 0;
                switch (panelParam)
                {
                    case "Base, prefix and suffix":
                        index = suffixLength + prefixLength;
                        if (index > retValue.Length) return false;
                        circuitnumber = retValue.Remove(0, index);
                        prefix = suf;
                        break;
                    case "Circuit number only":
                        circuitnumber = retValue;
                        break;
                    case "Base and circuit number":
                        index = basenameLength + prefixLength;
                        if (index > retValue.Length) return false;
                        circuitnumber = retValue.Remove(0, index);
                        break;
                    default:
                        return false;
                }

                // Applies the same fallback to trailing digits as the three-argument overload
                // above.
                if (index != 0 && retValue.Length > index - 1 && !(panelParam == "Base and circuit number" && retValue.StartsWith(eSys.BaseEquipment.Name)))
                {
                    string s = retValue[index - 1].ToString();
                    if (IsNumeric(s))
                        circuitnumber = GetLastDigits(retValue);
                }
            } while (false);

            if (string.IsNullOrEmpty(circuitnumber))
                return false;
            return !string.IsNullOrEmpty(circuitnumber);
        }

        /// <summary>
        /// The reader looks for a byte-order mark and falls back to Encoding.Default.
        /// CurrentEncoding shows the result of that check only after the reader has read from the
        /// stream. An empty file reports Encoding.Default. Any exception, such as a missing or
        /// locked file, gives false with a null encoding.
        /// </summary>
        public static bool GetEncoding(string filename, out System.Text.Encoding encoding)
        {
            encoding = null;
            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(filename, Encoding.Default, true))
                {
                    if (sr.Peek() >= 0)
                    {
                        sr.Read();

                    }
                    encoding = sr.CurrentEncoding;
                    sr.Close();
                    return true;
                }
            }
            catch
            {
                
            }
            return false;
        }

        /// <summary>
        /// Builds the folder path from the user's Documents folder, AppFolder and the Revit build
        /// version.
        /// </summary>
        public static string GetDefaultRulesetPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppFolder, CodeTrackerStorageEx.RevitBuildVersion);
        }

        /// <summary>
        /// TFMComponentType selects one file name, and every other source type selects the other.
        /// </summary>
        public static string GetDefaultRulesetPath(string path, SourceType sourceType)
        {

                string typeFileName = (sourceType == SourceType.TFMComponentType) ? StringLookup.crr(25807) : StringLookup.crr(26404);
                return Path.Combine(path, typeFileName);
        }

        /// <summary>
        /// Combines the default folder from the first overload with the file name chosen by source
        /// type.
        /// </summary>
        public static string GetDefaultRulesetPath(SourceType sourceType)
        {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppFolder, CodeTrackerStorageEx.RevitBuildVersion);
                string typeFileName = (sourceType == SourceType.TFMComponentType) ? StringLookup.crr(25807) : StringLookup.crr(26404);
                return Path.Combine(path, typeFileName);
        }

        /// <summary>
        /// Collapses any run of leading '+' into exactly one, so "++A" and "A" both give "+A". Null
        /// or empty input is returned unchanged, so no lone "+" is written.
        /// </summary>
        private static string NormalizeLeadingPlus(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                while (s.StartsWith("+"))
                    s = s.TrimStart('+');
                return "+" + s;
            }

            return s;
        }

        /// <summary>
        /// Assembles complex, location, "=", an optional component plus "-", class, "-No1", "-No2",
        /// ":" plus component class plus occurrence number when both exist, "." plus component
        /// class, "-Type1", "-Type2" and PostRefString. With values that GetSafeString passes
        /// through as given, the inputs A, B, E0-01, XY, 1, 3, no occurrence, KA and 2 give
        /// "A+B=E0-01-XY-1-3.KA-2".
        /// </summary>
        public static string CreateRefString(CodeStructure c)
        {
            GetSafeString(c.RefComplex, out var refComplex);
            string refPriSysLoc = NormalizeLeadingPlus(c.RefPriSysLoc);
            string str = refComplex + refPriSysLoc + "=";


            // The component part is written only when the setting is not named _None and the
            // component value is present.
            if (c.Settings.IdRefPriSysComp.Name != _None)
            {
                if (GetSafeString(c.RefPriSysComp, out var refPriSysComp))
                    str = str + refPriSysComp + "-";
            }
            // Without a class no reference is built at all.
            if (!GetSafeString(c.RefPriSysClass, out var refPriSysClass))
                return "";
            str += refPriSysClass;
            GetSafeString(c.RefPriSysNo1, out var refPriSysNo1);
            if (!string.IsNullOrEmpty(refPriSysNo1))
                refPriSysNo1 = "-" + refPriSysNo1;
            GetSafeString(c.RefPriSysNo2, out var refPriSysNo2);
            if (!string.IsNullOrEmpty(refPriSysNo2))
                refPriSysNo2 = "-" + refPriSysNo2;
            str = str + refPriSysNo1 + refPriSysNo2;
            // When an occurrence number exists, the component class is written both here and after
            // the "." below.
            if (GetSafeString(c.RefCompOccNo, out var refCompOccNo) && GetSafeString(c.RefCompClass, out var occCompClass))
            {
                str = str + ":" + occCompClass + refCompOccNo;
            }
            GetSafeString(c.RefCompClass, out var refCompClass);
            if (!string.IsNullOrEmpty(refCompClass))
                refCompClass = "." + refCompClass;
            str += refCompClass;
            GetSafeString(c.RefCompTypeNo1, out var refCompTypeNo1);
            if (!string.IsNullOrEmpty(refCompTypeNo1))
                refCompTypeNo1 = "-" + refCompTypeNo1;
            GetSafeString(c.RefCompTypeNo2, out var refCompTypeNo2);
            if (!string.IsNullOrEmpty(refCompTypeNo2))
                refCompTypeNo2 = "-" + refCompTypeNo2;
            str = str + refCompTypeNo1 + refCompTypeNo2 + c.PostRefString;
            return str;
        }

        /// <summary>
        /// Builds component, class and both numbers joined by '-'. For example, "E0-01", "XY", "1"
        /// and "3" give "E0-01-XY-1-3", and "XY-1-3" when no component key is configured. Both the
        /// class and the first number are required, and either one missing returns "".
        /// </summary>
        public static string CreateRefPriSysOcc(CodeStructure c)
        {
            string str = "";
            if (!string.IsNullOrEmpty(c.Settings.IdRefPriSysComp.ParameterKey) && GetSafeString(c.RefPriSysComp, out var refPriSysComp))
            {
                str += refPriSysComp;
            }

            if (!GetSafeString(c.RefPriSysClass, out var refPriSysClass))
                return "";
            // The '-' follows only a component value that was written.
            str = str + (string.IsNullOrEmpty(str) ? refPriSysClass : ("-" + refPriSysClass));
            if (!GetSafeString(c.RefPriSysNo1, out var refPriSysNo1))
                return "";
            str = str + "-" + refPriSysNo1;
            if (GetSafeString(c.RefPriSysNo2, out var refPriSysNo2))
            {
                str = str + "-" + refPriSysNo2;
            }

            return str;
        }

        /// <summary>
        /// Returns exactly what CreateRefPriSysOcc returns for the same structure.
        /// </summary>
        public static string CreateRefPriSysComp(CodeStructure c)
        {
            return CreateRefPriSysOcc(c);
        }
    }
}
