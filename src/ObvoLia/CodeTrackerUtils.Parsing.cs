/*
 * Builds reference code strings from the fields of a CodeStructure, reads values from WinForms
 * list and grid controls and from Revit parameters, and splits code text into its parts. The
 * string builders share GetSafeString, which turns a null or empty field into an empty string and
 * reports whether the field had text. When a required field is empty, the whole builder returns an
 * empty string. The Revit readers follow a try pattern: the out value is set to a default first,
 * and the bool result says whether a usable value was found. The splitting helpers strip
 * characters listed in the class field illegalChars, and the DecomposeString overloads pass their
 * first piece to SplitLeadingToken when letters and digits run together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;



namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {

        #region [STRINGS]

        public static string CreateRefCompOcc(CodeStructure c)
        {
            string refCompClass = "";
            
            // Both the class and the occurrence number are required; if either is empty the result
            // is an empty string, not a partial code. For class "AB" and number "001" the result
            // is "AB001".
            if (!GetSafeString(c.RefCompClass, out refCompClass))
                return "";
            
            string refCompOccNo = "";
            if (!GetSafeString(c.RefCompOccNo, out refCompOccNo))
                return "";

            return refCompClass + refCompOccNo;

        }


        /// <summary>
        /// Create Ref. component class from straight fields, including the "2b" value
        /// and the occurrence number as string.
        /// </summary>
        public static string CreateRefCompOcc2b(CodeStructure c)
        {
            // Same as CreateRefCompOcc except that the class comes from RefCompClass2b. The
            // occurrence number is the same field in both, so the two results differ only in their
            // class part.
            string refCompClass = "";

            if (!GetSafeString(c.RefCompClass2b, out refCompClass))
                return "";

            string refCompOccNo = "";
            if (!GetSafeString(c.RefCompOccNo, out refCompOccNo))
                return "";

            return refCompClass + refCompOccNo;

        }

        /// <summary>
        /// Create Ref component type from straight fields.
        /// </summary>
        public static string RefCompType(CodeStructure c)
        {
            // Class and first type number are required, and the second type number is optional and
            // adds one more dot-separated part. With class "AB", type 1 "12" and type 2 "3" the
            // result is "AB.12.3"; with type 2 empty it is "AB.12".
            string s = string.Empty;
            string refCompClass = "";
            bool bcontinue = GetSafeString(c.RefCompClass, out refCompClass);
            if (bcontinue)
            {
                s = refCompClass;
            }
            else
                return "";

            string refCompTypeNo1 = "";
            if (!GetSafeString(c.RefCompTypeNo1, out refCompTypeNo1))
                return "";
            s += "." + refCompTypeNo1;

            string refCompTypeNo2 = "";
            if (GetSafeString(c.RefCompTypeNo2, out refCompTypeNo2))
                s += "." + refCompTypeNo2;

            return s;
        }

        /// <summary>
        /// Create Ref component type from straight fields - "2b" type.
        /// </summary>
        public static string RefCompType2b(CodeStructure c)
        {
            // Uses RefCompClass2b with the shared RefCompTypeNo1 and never reads RefCompTypeNo2,
            // so the result is the class, a dot and the first type number, such as "XY.12".
            string s = string.Empty;
            string refCompClass = "";
            bool bcontinue = GetSafeString(c.RefCompClass2b, out refCompClass);
            if (bcontinue)
            {
                s = refCompClass;
            }
            else
                return "";

            string refCompTypeNo1 = "";
            if (!GetSafeString(c.RefCompTypeNo1, out refCompTypeNo1))
                return "";
            s += "." + refCompTypeNo1;

            return s;
        }

        /// <summary>
        /// Create Ref string from straight fields - BAK section.
        /// SUBSTOCHAP, TECHSECTYPE, CHSUBSETYPE, SYSTEM1, SYSTEM2, COMP.TYPE.1, COMP.TYPE.2
        /// </summary>
        public static string RefStringHist1(CodeStructure c)
        {
            // The location prefix is optional, the class and first number are required, and the
            // component part and second number are optional. With location "L1", class "AB",
            // number "001", component "XY" and number 2 "02" the result is "L1+AB.001 XY02";
            // without a location the result starts with "+".
            string s = string.Empty;
            string refPriSysLoc = "";
            bool bcontinue = GetSafeString(c.RefPriSysLocPA, out refPriSysLoc);
            if (bcontinue)
            {
                s = refPriSysLoc;
            }

            string refPriSysClass = "";
            bcontinue = GetSafeString(c.RefPriSysClassPA, out refPriSysClass);
            if (!bcontinue)
                return "";

            s = s + '+' + refPriSysClass;

            string refPriSysNo1 = "";
            if (!GetSafeString(c.RefPriSysNo1, out refPriSysNo1))
                return "";
            s += "." + refPriSysNo1;

            string refPriSysComp = "";
            // The success flag is not used here, so the space is appended even when the component
            // is empty, and a second number then follows that bare space, as in "+AB.001 02".
            GetSafeString(c.RefPriSysCompPA, out refPriSysComp);
            s += " " + refPriSysComp;

            string refPriSysNo2 = "";
            bool baddSys2 = GetSafeString(c.RefPriSysNo2, out refPriSysNo2);
            // The second number is appended with no separator, directly after the component part.
            if (baddSys2)
                s += refPriSysNo2;

            return s;
        }

        /// <summary>
        /// Create ID: Ref string from straight fields.
        /// </summary>
        public static string RefStringHist2(CodeStructure c)
        {
            // Starts like RefStringHist1, with an optional location and the required class and
            // first number. It then requires the 2b component class and the first component type
            // number, appended after a space with nothing between them. For location "L1", class
            // "AB", number "001", 2b class "XY" and type "12" the result is "L1+AB.001 XY12", and
            // "S1" is added when the setting test below holds.
            string s = string.Empty;
            string refTopLoc = "";
            bool bcontinue = GetSafeString(c.RefPriSysLocPA, out refTopLoc);
            if (bcontinue)
            {
                s = refTopLoc;
            }

            string refPriSysClass = "";
            bcontinue = GetSafeString(c.RefPriSysClassPA, out refPriSysClass);
            if (!bcontinue)
                return "";

            s = s + '+' + refPriSysClass;

            string refPriSysNo1 = "";
            if (!GetSafeString(c.RefPriSysNo1, out refPriSysNo1))
                return "";
            s += "." + refPriSysNo1;

            // Handles only 2b type component class.
            string r2b = "";
            if (!GetSafeString(c.RefCompClass2b, out r2b))
                return "";
            s += " " + r2b;

            string RefCompTypeNo1 = "";
            if (!GetSafeString(c.RefCompTypeNo1, out RefCompTypeNo1))
                return "";
            s += RefCompTypeNo1;

            // The suffix depends only on the IdRefCompTypeNo1 setting name matching _Auto, not on
            // any field of the code itself.
            if (c.Settings.IdRefCompTypeNo1.Name == _Auto) {
                s += "S1";
            }

            return s;
        }

        #endregion


        #region [PARSING] Values

        /// <summary>
        /// Null and empty input both become "", so callers can concatenate value without null
        /// checks. Whitespace-only text is kept and counts as present, because only IsNullOrEmpty
        /// is tested.
        /// </summary>
        public static bool GetSafeString(string s, out string value)
        {
            value = string.IsNullOrEmpty(s) ? "" : s;
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Looks up a column by its key name; ListView's IndexOfKey returns -1 when no column has
        /// that key, so the caller must handle -1.
        /// </summary>
        public static int GetColumnIndex(ListView lv, string key)
        {
            return lv.Columns.IndexOfKey(key);
        }

        /// <summary>
        /// Names are compared after lower-casing and trimming both sides, so "Code " matches a
        /// column named "code". The first matching column wins, and -1 means none matched.
        /// </summary>
        public static int GetDataGridColumnIndex(DataGridView grid, string name)
        {
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                if (grid.Columns[i].Name.ToLower().Trim() == name.ToLower().Trim())
                {
                    return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// Finds the column the same way as GetDataGridColumnIndex, then reads the cell at
        /// rowIndex. A null cell gives an empty string but still returns true, so true means the
        /// column exists, not that the cell has text. The cell value must be a string or null
        /// because a direct cast is used, and rowIndex must be a valid row of the grid.
        /// </summary>
        public static bool GetDataGridValue(DataGridView grid, string colName, int rowIndex, out string value)
        {
            value = string.Empty;
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                if (grid.Columns[i].Name.ToLower().Trim() == colName.ToLower().Trim())
                {
                    value = (string)grid[i, rowIndex].Value;
                    value = (value == null) ? string.Empty : value;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region [PARSING REVIT]

        /// <summary>
        /// Tries an integer first, so "123" becomes an ElementId and never a Guid; only non-integer
        /// text is then tried as a Guid. Null, empty, and text that is neither give false with a
        /// null value, so after a true result the caller must check whether value is an ElementId
        /// or a Guid.
        /// </summary>
        public static bool ParseValue(string toParse, out object value)
        {
            value = null;

            if (string.IsNullOrEmpty(toParse))
            {
                return false;
            }

            int number;
            if (int.TryParse(toParse, out number))
            {
                value = new ElementId(number);
                return true;
            }


            Guid guid;
            if (Guid.TryParse(toParse, out guid))
            {
                value = guid;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns any parameter into display text. Element id parameters give names for the family
        /// and type built-ins and the id number otherwise. Integer and double parameters give
        /// "pNo"/"pYes" for Yes/No and the formatted value string otherwise, and other storage is
        /// read with AsString. The result is trimmed, and true means the trimmed text is not empty.
        /// </summary>
        public static bool GetNonEmptyParameterString(Parameter parameter, out string value)
        {

            value = string.Empty;
            if (parameter == null)
            {
                return false;
            }
            if (!parameter.HasValue)
            {
                // A Yes/No parameter without a value is not rejected here, so it still goes on to
                // be read through its integer storage and reported as "pNo" or "pYes".
                if (parameter.Definition.GetDataType() != SpecTypeId.Boolean.YesNo)
                {
                    return false;
                }
            }

            if (parameter.StorageType == StorageType.ElementId)
            {
                var paraElement = parameter.Element;
                // An element id parameter needs its owning element, because the family and type
                // names below are read from that element or from its type.
                if (paraElement == null)
                {
                    return false;
                }
                // For the family and type built-ins the readable name is returned, not the id
                // number. For an instance the names are read from its type.
                if (parameter.Id == new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM))
                {
                    if ((paraElement as ElementType ?? paraElement.Document.GetElement(paraElement.GetTypeId())) is ElementType elemType)
                        value = elemType.FamilyName;
                }
                else if (parameter.Id == new ElementId(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM))
                {
                    value = parameter.AsValueString();
                }
                else if (parameter.Id == new ElementId(BuiltInParameter.ELEM_TYPE_PARAM))
                {
                    if ((paraElement as ElementType ?? paraElement.Document.GetElement(paraElement.GetTypeId())) is ElementType elemType)
                        value = elemType.Name;
                }
                else
                {
                    value = parameter.AsElementId().ToString();  // yields element id number as string. 
                }
            }
            else if (parameter.StorageType == StorageType.Integer || parameter.StorageType == StorageType.Double)
            {
                if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                {
                    // Yes/No values are stored as integers; zero maps to "pNo" and any other value
                    // to "pYes".
                    value = parameter.AsInteger() == 0 ? "pNo" : "pYes";
                }
                else
                {
                    // AsValueString returns the value as Revit displays it, using the document's
                    // unit settings, not the raw stored number.
                    value = parameter.AsValueString();
                }
            }
            else
            {
                value = parameter.AsString();

            }


            // AsString and AsValueString can return null, so null is normalized here and the final
            // empty check covers every branch in one place.
            value = value ?? string.Empty;
            value = value.Trim();
            return (!string.IsNullOrEmpty(value));
        }

        /// <summary>
        /// Finds a shared parameter by its GUID and reads it only with AsString. Unlike the
        /// Parameter overload, it has no value check, no Yes/No or element-id handling and no
        /// trimming. A missing element, a missing parameter, or null or empty text gives false.
        /// </summary>
        public static bool GetNonEmptyParameterString(Element elem, Guid guid, out string value)
        {
            value = string.Empty;
            if (elem == null)
            {
                return false;
            }
            Parameter p = elem.get_Parameter(guid);
            if (p == null)
            {
                return false;
            }
            value = p.AsString();
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delegates to the Parameter overload after the built-in lookup, so it gets the full
        /// handling of names, Yes/No values and trimming; a null element gives false before any
        /// lookup.
        /// </summary>
        public static bool GetNonEmptyParameterString(Element e, BuiltInParameter bip, out string value)
        {
            value = string.Empty;
            if (e == null)
            {
                return false;
            }
            Parameter p = e.get_Parameter(bip);
            return GetNonEmptyParameterString(p, out value);
        }

        /// <summary>
        /// ParameterData
        /// </summary>
        public static bool GetNonEmptyParameterString(Element element, ParameterData parameterData, out string value)
        {
            // The parameter is found through GetParameterFromSettings using the ParameterKey of
            // parameterData. A failed lookup, a null parameter or a parameter with no value each
            // give false. The value is read with AsString and is not trimmed, so a value of spaces
            // counts as present.
            value = string.Empty;
            if (parameterData == null)
            {
                return false;
            }
            Parameter parameter;
            if (!GetParameterFromSettings(element, parameterData.ParameterKey, out parameter))
            {
                return false;
            }
            if (parameter == null)
            {
                return false;
            }
            if (!parameter.HasValue)
            {
                return false;
            }

            value = parameter.AsString();
            return (!string.IsNullOrEmpty(value));
        }

        /// <summary>
        /// In String variant, parameter key is a GUID string.
        /// </summary>
        public static bool GetNonEmptyParameterString(Element element, string parameterKey, out string value)
        {
            // Same steps as the ParameterData overload, but the key is passed in directly, so
            // there is no settings object to null-check; the key goes unchanged to
            // GetParameterFromSettings.
            value = string.Empty;
            Parameter parameter;
            if (!GetParameterFromSettings(element, parameterKey, out parameter))
            {
                return false;
            }
            if (parameter == null)
            {
                return false;
            }
            if (!parameter.HasValue)
            {
                return false;
            }

            value = parameter.AsString();
            return (!string.IsNullOrEmpty(value));
        }

        #endregion

        #region [PARAM][QUERY]
        /// <summary>
        /// A missing parameter and an InvalidElementId value both count as failure, so on a true
        /// result value is a real id, never InvalidElementId.
        /// </summary>
        public static bool GetParameterValueAsElementId(Element elem, BuiltInParameter bip, out ElementId value)
        {
            value = ElementId.InvalidElementId;
            if (elem == null)
            {
                return false;
            }
            Parameter par = elem.get_Parameter(bip);
            if (par == null)
            {
                return false;
            }
            value = par.AsElementId();
            if (value == null || value == ElementId.InvalidElementId)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// AsDouble gives the value in Revit's internal units, not the display units, so callers
        /// must convert before showing it. A parameter with no value gives false while value stays
        /// 0, so check the result rather than value to tell an unset parameter from a real zero.
        /// </summary>
        public static bool GetParameterValueAsDouble(Element elem, BuiltInParameter bip, out double value)
        {
            value = 0;
            if (elem == null)
            {
                return false;
            }
            Parameter par = elem.get_Parameter(bip);
            if (par == null)
            {
                return false;
            }
            if (!par.HasValue)
            {
                return false;
            }
            value = par.AsDouble();
            return true;
        }


        /// <summary>
        /// Same as the built-in overload, but the parameter is found by its name through
        /// LookupParameter instead of by a built-in id.
        /// </summary>
        public static bool GetParameterValueAsDouble(Element elem, string bip, out double value)
        {
            value = 0;
            if (elem == null)
            {
                return false;
            }
            Parameter par = elem.LookupParameter(bip);
            if (par == null)
            {
                return false;
            }
            if (!par.HasValue)
            {
                return false;
            }
            value = par.AsDouble();
            return true;
        }
        #endregion

        #region [COMP] PABAKOTE pattern.


        /// <summary>
        /// Old variant without required space to split com type separated by space.
        /// 
        /// Comp Type 1/2 : KKS variations:
        ///  ABC XY 
        ///  ABC XY1
        ///  ABC XY1.2
        ///  ABC XY1.2_New
        /// </summary>
        /// <returns>OLD :True when text is proper Comp.Type format ABC AB.1 AB.2</returns>
        public static bool IsTFMsystemFormat(string toTest, out string refPriSysClass, out string refPriSysNo1, out string refPriSysNo2)
        {
            // Both patterns are anchored. Each needs one or two uppercase letters, a dot, then
            // exactly three characters of any kind, optionally followed by a second dot and three
            // more. "AB.123.456" gives class "AB", number 1 "123" and number 2 "456", and "AB.123"
            // gives "AB" and "123". The split count check rejects a match whose three-character
            // parts contain a dot themselves, because those would split into more pieces.
            refPriSysClass = "";
            refPriSysNo1 = "";
            refPriSysNo2 = "";

            if (string.IsNullOrEmpty(toTest))
                return false;

            // ^[A-Z]{1,2}\....$ || ^[A-Z]{1,2}\....\....$
            string p = @"^[A-Z]{1,2}\....\....$";
            var m1 = Regex.Match(toTest, p);
            if (m1.Success)
            {
                var r = m1.Value.Split('.');
                if (r.Count() == 3)
                {
                    refPriSysClass = r[0];
                    refPriSysNo1 = r[1];
                    refPriSysNo2 = r[2];
                    return true;
                }
            }

            p = @"^[A-Z]{1,2}\....$";
            var m2 = Regex.Match(toTest, p);
            if (m2.Success)
            {
                var r = m2.Value.Split('.');
                if (r.Count() == 2)
                {
                    refPriSysClass = r[0];
                    refPriSysNo1 = r[1];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the first match of matchPattern anywhere in toTest, since the pattern is only
        /// anchored if the caller anchors it, then splits the matched text on dots. Up to three
        /// parts are returned, each trimmed and stripped of one trailing dot, and parts after the
        /// third are dropped: a match "AB.12.3.4" gives "AB", "12" and "3".
        /// </summary>
        public static bool MatchSystemPattern(string toTest, string matchPattern, out string first, out string second, out string third)
        {
            first = string.Empty;
            second = string.Empty;
            third = string.Empty;

            // The default pattern contains no dot, so its match always comes back as a single part
            // in first. It takes an uppercase letter followed by uppercase letters, digits, '-' or
            // '+', giving "AB-12+C" from "x AB-12+C.4".
            if (string.IsNullOrEmpty(matchPattern))
                matchPattern = "[A-Z]{1}[A-Z0-9\\-\\+]*";

            var m2 = Regex.Match(toTest, matchPattern);
            if (m2.Success)
            {
                var r = m2.Value.Split('.');
                if (r.Count() == 1)
                {
                    first = TrimTrailingDot(r[0]);
                    return true;
                }
                if (r.Count() == 2)
                {
                    first = TrimTrailingDot(r[0]);
                    second = TrimTrailingDot(r[1]);
                    return true;
                }
                if (r.Count() > 2)
                {
                    first = TrimTrailingDot(r[0]);
                    second = TrimTrailingDot(r[1]);
                    third = TrimTrailingDot(r[2]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when at least one entry of NS3457Calculator.NS3457 has a Key equal to key.
        /// </summary>
        private static bool ContainsMatchingPair(string key)
        {
            return NS3457Calculator.NS3457.Where(x => x.Key == key).Any();
        }
        /// <summary>
        /// Trims whitespace first, so a dot followed by spaces is still found, then removes only
        /// one final dot: "12.. " becomes "12.".
        /// </summary>
        private static string TrimTrailingDot(string text)
        {
            text = text.Trim();
            if (text.EndsWith("."))
            {
                text = text.Remove(text.Length - 1, 1);
            }
            return text;
        }

        /// <summary>
        /// Removes every occurrence of each character listed in illegalChars. For "A-B+C" with "-+"
        /// the result is "ABC", and an empty list leaves the text unchanged.
        /// </summary>
        public static string ReplaceIllegalCharacters(string stringWithIllegalChar, string illegalChars)
        {
            string result = stringWithIllegalChar;
            foreach (char c in illegalChars)
            {
                result = result.Replace(c.ToString(), "");
            }
            return result;
        }


        /// <summary>
        /// old name
        /// </summary>
        public static bool DecomposeString(string text, out string first, out string second, out string rest)
        {
            // Returns true once first is found. One piece fills first, two pieces fill first and
            // second, and three or more pieces also fill rest.
            first = second = rest = string.Empty;

            if (true)
            {
                // Only the piece between the first and second '=' is kept, so "Name=AB12.34"
                // becomes "AB12.34" and "a=b=c" becomes "b"; text without '=' is left as it is.
                string[] pzero = text.Split('=');
                if (pzero.Count() > 1)
                    text = pzero[1];   // parameter name=value
            }

            // Only the first space-separated token is parsed, so "AB12.34 extra" is treated as
            // "AB12.34".
            text = text.Split(' ')[0];

            string spattern = @"[\.\=]"; // Added ability: = character split.

            Regex regex = new Regex(spattern);
            String[] split = regex.Split(text);

            if (split.Count() == 0)
                return false;


            // Pieces that are empty or only spaces, such as the one between two adjacent dots, are
            // dropped before counting.
            IEnumerable<string> splitReduce = split.Where(x => !string.IsNullOrEmpty(x.Trim()));
            List<string> splitAdjusted = new List<string>();

            for (int i=0;i<splitReduce.Count();i++)
            {
                string item = splitReduce.ElementAt(i);
                if (i == 0)
                {
                    // Try split it, maybe there is no space between.
                    if (SplitLeadingToken(item, out string i0, out string i1))
                    {
                        splitAdjusted.Add(i0);  // don''t trim here
                        splitAdjusted.Add(i1);  
                    }
                    else
                        splitAdjusted.Add(item);
                }
                else
                {
                    splitAdjusted.Add(item);
                }



            }
                

            if (splitAdjusted.Count == 0)
                return false;

            first = splitAdjusted[0];
            if (splitAdjusted.Count() == 1)
                return true;

            second = splitAdjusted[1];
            if (splitAdjusted.Count == 2)
                return true;

            // rest is the text after the first place second occurs, so later separators stay
            // in it. For example, "AB12.34.56" gives first "AB", second "12" and rest "34.56".
            int ic = text.IndexOf(second)+ second.Length;
            rest = text.Substring(ic);
            if (!string.IsNullOrEmpty(rest) && !char.IsLetterOrDigit(rest[0]))
            {
                rest = rest.Substring(1);  // Remove separator that is left behind. Only if next character is not letter or numeric.
            }

            return true;
        }

        /// <summary>
        /// Decompose string text like -RA_015 20Z20-20_L400H400L0200FRS into new strings: TAGPREFIX ID КСС
        /// </summary>
        public static bool DecomposeString(string text, out string first, out string second, out string rest, out string fourth)
        {
            // Runs the same steps as the four-part overload, including the '=' handling, the
            // first-token cut and the leading split, so first, second and rest come out the same
            // for the same text.
            first = second = rest = fourth = string.Empty;

            if (true)
            {
                string[] pzero = text.Split('=');
                if (pzero.Count() > 1)
                    text = pzero[1];   // parameter name=value
            }

            text = text.Split(' ')[0];

            string spattern = @"[\.\=]"; // Added ability: = character split.

            Regex regex = new Regex(spattern);
            String[] split = regex.Split(text);

            if (split.Count() == 0)
                return false;

            IEnumerable<string> splitReduce = split.Where(x => !string.IsNullOrEmpty(x.Trim()));
            List<string> splitAdjusted = new List<string>();

            for (int i = 0; i < splitReduce.Count(); i++)
            {
                string item = splitReduce.ElementAt(i);
                if (i == 0)
                {
                    // Try split it, maybe there is no space between.
                    if (SplitLeadingToken(item, out string i0, out string i1))
                    {
                        splitAdjusted.Add(i0);   // don''t trim here
                        splitAdjusted.Add(i1);
                    }
                    else
                        splitAdjusted.Add(item);
                }
                else
                {
                    splitAdjusted.Add(item);
                }
            }

            if (splitAdjusted.Count == 0)
                return false;

            first = splitAdjusted[0];
            if (splitAdjusted.Count() == 1)
                return true;

            second = splitAdjusted[1];
            if (splitAdjusted.Count == 2)
                return true;

            // rest is the text after the first place second occurs, so later separators stay
            // in it. For example, "AB12.34.56" gives first "AB", second "12" and rest "34.56".
            int ic = text.IndexOf(second) + second.Length;
            rest = text.Substring(ic);
            if (!string.IsNullOrEmpty(rest) && !char.IsLetterOrDigit(rest[0]))
            {
                rest = rest.Substring(1);  // Remove separator that is left behind. Only if next character is not letter or numeric.
            }

            return true;
        }

        /// <summary>
        /// Decompose String text, when no empty space between
        /// </summary>
        private static bool SplitLeadingToken(string text, out string head, out string rest)
        {
            // Splits a token such as "AB12" into head "AB" and rest "12" at the first point where
            // a digit begins, optionally preceded by '+' or '-' and leading zeros. The split uses
            // a lookahead, so it cuts without removing characters, and only the count of non-empty
            // pieces and the first piece are used from it.
            head = string.Empty;
            rest = string.Empty;

            string pattern = @"(?=[-+]?(0*\d))";

            Regex regex = new Regex(pattern);
            String[] split = regex.Split(text);

            List<string> parts = new List<string>();
            foreach (string s in split)
            {
                if (string.IsNullOrEmpty(s))
                    continue;
                parts.Add(s); 
            }

            // If there is no digit after some leading text, there is no boundary to split on and
            // the token stays whole; so does a token that starts with a digit ("2320").
            if (parts.Count < 2 || char.IsDigit(text[0]))
                return false;

            // For "-RA015" head is "-RA", because the leading '-' is followed by a letter and so
            // is not a split point.
            head = parts[0];

            // rest is taken from the original text right after head, so the digits stay
            // together. Any leading illegal characters are then trimmed off.
            int ic = text.IndexOf(head) + head.Length;
            rest = text.Substring(ic).TrimStart(illegalChars.ToArray());

            return true;
        }


        /// <summary>
        /// Split into ComponentSubType spec
        /// </summary>
        public static bool GetComponentSubTypePattern_(string text, out string s0, out string s1)
        {
            // Rejects null and texts shorter than three characters, then splits on '.' and '='.
            // The first piece must not be blank. The other pieces are trimmed and cleaned of
            // illegalChars, and any that end up blank are dropped. s0 comes from
            // TryGetNonSpacedEntry on the first cleaned piece, and a failure there gives false.
            s0 = s1 = string.Empty;

            if (string.IsNullOrEmpty(text) || (text.Length < 3))
                return false;



            // Remove this pattern "+UMU+"
            text = text.Replace("+UMU+", "");


            string spattern = @"[\.\=]"; // Added ability: = character split.

            Regex regex = new Regex(spattern);
            String[] split = regex.Split(text);

            if (split.Count() == 0)
                return false;

            if (string.IsNullOrEmpty(split[0]) || string.IsNullOrWhiteSpace(split[0]))
                return false;

            List<string> splitReduce = new List<string>();

            foreach (string s in split)
            {
                if (string.IsNullOrEmpty(s) || string.IsNullOrWhiteSpace(s))
                    continue;
                    
                string clean = ReplaceIllegalCharacters(s.Trim(), illegalChars);
                if (string.IsNullOrEmpty(clean) || string.IsNullOrWhiteSpace(clean))
                    continue;
                splitReduce.Add(clean);
            }

            if (splitReduce.Count == 0)
                return false;

            if (!TryGetNonSpacedEntry(splitReduce, 0, out s0))
                return false;

            // Possible remains
            int ic = text.IndexOf(s0) + s0.Length;

            // s1 is only filled when more than one piece survived cleaning. It is cut from the
            // text itself, not from the pieces, so any separators after the first one are kept in
            // it.
            if (splitReduce.Count > 1)
                s1 = text.Substring(ic);
            // An empty s1 still returns true, because s0 alone is a valid result.
            if (string.IsNullOrEmpty(s1))
                return true;

            s1 = s1.TrimStart(illegalChars.ToArray());
                   
            return true;
        }


        /// <summary>
        /// Walks the text once: leading letters and digits go to s0, and from the first other
        /// character on, every character goes to s1, later letters and digits included. "AB12-X.3"
        /// gives s0 "AB12" and s1 "-X.3" before leading illegalChars are trimmed from s1. A text
        /// shorter than three characters gives false, and so does a text that starts with a
        /// non-alphanumeric character, since s0 then stays empty.
        /// </summary>
        public static bool GetComponentSubTypePattern(string text, out string s0, out string s1)
        {
            s0 = s1 = string.Empty;

            if (string.IsNullOrEmpty(text) || (text.Length < 3))
                return false;

            bool inRest = false;

            for (int i = 0; i < text.Length; i++)
            {
                
                if (!inRest && Char.IsLetterOrDigit(text[i]))
                {
                    s0 += text[i].ToString();
                    continue;
                }

                // Once inRest is set it stays true, so a letter or digit after the first separator
                // goes to s1, not back to s0.
                inRest = true;
                s1 += text[i].ToString();
                
            }

            s1 = s1.TrimStart(illegalChars.ToArray());
            return !string.IsNullOrEmpty(s0);

        }

        #endregion


    }


}
