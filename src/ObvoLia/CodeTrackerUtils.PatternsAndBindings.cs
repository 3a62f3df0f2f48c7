/*
 * Checks short tag strings taken from family and type names, splits component-type text into up to
 * three parts, and reads Revit binding maps to gather shared parameters. The BindingMap readers
 * walk every binding with a forward iterator and filter by category, instance or type binding, and
 * data type. They return either ParameterData records, whose ParameterKey holds the shared
 * parameter GUID as text, or element ids. The GetParameterSource and GetParameter helpers take
 * such a key back through ParseValue and resolve a parsed Guid through
 * SharedParameterElement.Lookup. They resolve a parsed negative ElementId as a BuiltInParameter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        #region verifiy CT Family Name
        /// <summary>
        /// Accepts values[index] only when it is non-empty, has no whitespace and is 1 to 4
        /// characters long; for example "AB12" passes and "ABCDE" fails; on any failure valid stays
        /// empty.
        /// </summary>
        private static bool TryGetNonSpacedEntry(List<string> values, int index, out string valid)
        {
            valid = string.Empty;
            if (values.Count < 1) return false;
            if (string.IsNullOrEmpty(values[index])) return false;
            if (values[index].Any(char.IsWhiteSpace)) return false;
            if (values[index].Length >= 5) return false;

            valid = values[index];

            return true;
        }
        /// <summary>
        /// Passes any non-empty text without whitespace of 1 to 6 characters; "ABC123" passes,
        /// "ABC1234" fails.
        /// </summary>
        public static bool LooksLikeValidRefCompNo1(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            if (value.Any(char.IsWhiteSpace)) return false;
            if (value.Length >= 7) return false;

            return true;
        }

        /// <summary>
        /// Checks only the first list entry, which must be 2 or 3 characters with no whitespace;
        /// "AB" passes, "A" and "ABCD" fail, and valid is set only on success.
        /// </summary>
        public static bool LooksLikeValidRefCompClass(List<string> values, out string valid)
        {
            valid = string.Empty;
            if (values.Count < 1) return false;
            if (string.IsNullOrEmpty(values[0])) return false;
            if (values[0].Any(char.IsWhiteSpace)) return false;
            if (values[0].Length <= 1 || values[0].Length >= 4) return false;

            valid = values[0];

            return true;
        }

        // allow deeper checks at the reference component class shared parameter
        public static bool LooksLikeValidRefCompClass(string value)
        {
            // The empty check has to come first, because the letter test below reads value[0];
            // "A1" passes, while "1A" and "ABCDEFG" fail.
            if (string.IsNullOrEmpty(value)) return false;
            // must start with a letter
            if (!char.IsLetter(value[0])) return false;
            // no whitespace 
            if (value.Any(char.IsWhiteSpace)) return false;
            // at least 2 chars long but fewer than 7
            bool valid = value.Length > 1 && value.Length < 7;
            if (valid)
                return true;

            return false;
        }


        #endregion verifiy CT Family Name

        /// <summary>
        /// Returns true whenever the three guards pass, even if later steps leave some outputs
        /// null, so callers must check s0, s1 and s2 themselves.
        /// </summary>
        public static bool GetComponentTypePatternx(string text, out string s0, out string s1, out string s2)
        {
            s0 = s1 = s2 = null;
            if (string.IsNullOrEmpty(text)) return false;
            if (text.Length < 3) return false;
            if (!char.IsLetter(text[0])) return false;

            // Existing underscores are removed first so that every underscore left in final is a
            // split point added at a letter/digit boundary.
            text = text.Replace("_", "");

            var final = new StringBuilder();
            // Appends an underscore after each character whose digit status differs from the next
            // one; "AB_12cd" becomes "AB12cd" and then "AB_12_cd".
            for (var i = 0; i < text.Length - 1; i++)
            {
                if ((!char.IsDigit(text[i]) && char.IsDigit(text[i + 1])) ||
                    (char.IsDigit(text[i]) && !char.IsDigit(text[i + 1])))
                {
                    final.Append(text[i]);
                    final.Append("_");
                }
                else if (char.IsLetterOrDigit(text[i]))
                    final.Append(text[i]);
            }

            // The loop stops one short of the end, so the last character is appended here without
            // any filtering.
            final.Append(text[text.Length - 1]);

            var temps = final.ToString().Split('_');
            for (var i = 0; i < temps.Length; i++)
            {
                var temp = temps[i];
                if (string.IsNullOrEmpty(temp)) continue;
                // A single-character token that is not a letter or digit, such as a lone "-", is
                // dropped; its slot is skipped, not shifted.
                if (temp.Length == 1 && !char.IsLetterOrDigit(temp[0])) continue;
                // The token position decides the output: token 0 goes to s0, token 1 to s1, and
                // all later tokens are concatenated into s2, so "AB_12_cd" gives "AB", "12", "cd".
                if (i == 0) s0 = temps[i];
                else if (i == 1) s1 = temps[i];
                else s2 += temps[i];
            }

            return true;
        }

        /// <summary>
        /// Outputs start as empty strings, not null, and a set of pattern checks runs in order; the
        /// first one that succeeds fills the outputs and returns true.
        /// </summary>
        public static bool MatchTypeComponentPattern(string toTest, out string s0, out string s1, out string s2)
        {
            s2 = s1 = s0 = string.Empty;
            if (string.IsNullOrEmpty(toTest)) return false;
            if (toTest.Length < 3) return false;
            if (!char.IsLetter(toTest[0])) return false;
            // a valid component tag holds at least one digit
            if (!toTest.Where(c => char.IsDigit(c)).Any()) return false;

            // this may work for most cases but not all of them...
            // - Obvanex_Vs10 SJB-ER4b
            // - Obvanex_Vs10 MIX01_PR2c-H2.598
            // - KA68_SuBa_PT2.77-B229

            var letters = new string(toTest.SkipWhile(c => !char.IsLetter(c)).TakeWhile(c => char.IsLetter(c)).ToArray());
            if (letters.Length == toTest.Length) // the entire thing
                return false;
            var lettersStart = toTest.IndexOf(letters);
            // bad component type, eg. Obvanex_Vs10 
            if (lettersStart != 0) return false;
            var lettersEnd = lettersStart + letters.Length;
            // Takes the first run of digits after the leading letters, for example "68" in
            // "KA68_SuBa_PT2.77-B229".
            var components = toTest.Substring(lettersEnd);
            var digits = new string(components.SkipWhile(c => !char.IsDigit(c)).TakeWhile(c => char.IsDigit(c)).ToArray());
            var digitsStart = toTest.IndexOf(digits);
            // At most one character may separate the leading letters from the digits; in
            // "Obvanex_Vs10" the letters end at 7 and "10" starts at 10, so the text is rejected.
            if (digitsStart > lettersEnd + 1)
                return false;

            var digitsEnd = toTest.IndexOf(digits, StringComparison.Ordinal);
            digitsEnd = digitsEnd + digits.Length;
            // At least one character must follow the digit run, so "AB12" is rejected while
            // "AB12X" continues.
            if (digitsEnd == -1 || digitsEnd + 1 > toTest.Length)
                return false;

            // The unescaped dots match any character and the pattern has no anchors, so it can
            // match anywhere; the split below needs real dots to give three parts, for example
            // "AB12.CD.EF" gives "AB12", "CD", "EF".
            var ct = @"[A-Z0-9]{4}.[A-Z0-9]{2}.[A-Z]{2}";
            toTest = toTest.Trim();
            var match = Regex.Match(toTest, ct);
            if (match.Success)
            {
                var sp = match.Value.Split('.');
                if (sp.Count() == 3)
                {
                    s0 = sp[0].Trim();
                    s1 = sp[1].Trim();
                    s2 = sp[2].Trim();
                    return true;
                }
            }

            // Two-part form of the previous pattern; s2 stays empty.
            ct = @"[A-Z0-9]{4}.[A-Z0-9]{2}";
            match = Regex.Match(toTest, ct);
            if (match.Success)
            {
                var sp = match.Value.Split('.');
                if (sp.Count() == 2)
                {
                    s0 = sp[0].Trim();
                    s1 = sp[1].Trim();
                    return true;
                }
            }

            // Sets s0 to the text before the first space when it is longer than 2 characters;
            // "AB12X rest" gives s0 "AB12X", and "KA68_SuBa_PT2.77-B229" has no space, so s0 is
            // the whole text.
            ct = @"^([^ ]+)\s*";
            match = Regex.Match(toTest, ct);
            if (match.Success)
            {
                var sp = toTest.Split(' ');
                if (sp.Count() == 0) return false;
                var first = sp[0].Trim();
                if (first.Length > 2)
                {
                    s0 = first;
                    return true;
                }
            }

            // Reached only when the first space-delimited token is 2 characters or fewer; s0
            // becomes the text before the first dot, with underscores removed.
            ct = @"^([^\.]+)\s*";
            match = Regex.Match(toTest, ct);
            if (match.Success)
            {
                var sp = toTest.Split('.');
                if (sp.Count() == 0) return false;
                var first = sp[0].Replace("_", string.Empty).Trim();
                if (first.Length > 2)
                {
                    s0 = first;
                    return true;
                }
            }

            ct = @"[A-Z0-9]{4}.";
            match = Regex.Match(toTest, ct);
            if (match.Success)
            {
                // The lookbehind match is zero-width, so m.Index is the position just after four
                // uppercase or digit characters plus one more character, and s0 is the text up to
                // there.
                var regex = new Regex(@"(?<=[A-Z0-9]{4}.)");
                var m = regex.Match(toTest);
                if (m.Success)
                {
                    var i = m.Index;
                    s0 = toTest.Substring(0, i).Trim();
                    if (m.Groups.Count > 0) s1 = m.Groups[0].Value;

                    return true;
                }
            }

            // Any remaining text longer than 3 characters fails here; shorter text must start with
            // three uppercase letters or digits.
            if (toTest.Length > 3) return false;
            ct = @"^([A-Z0-9]){3}";
            match = Regex.Match(toTest, ct);
            if (!match.Success) return false;


            var tag = match.Value;
            tag = tag.Replace("_", string.Empty).Trim();
            if (tag.Length >= 2)
            {
                s0 = tag;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects one ParameterData per binding whose internal definition is backed by a
        /// SharedParameterElement; a null specTypeId disables the data-type filter.
        /// </summary>
        public static List<ParameterData> GetSharedParameterData(Document doc, BindingMap bindingMap, ForgeTypeId specTypeId)
        {
            var iterator = bindingMap.ForwardIterator();
            var parameterDataList = new List<ParameterData>();
            while (iterator.MoveNext())
            {
                var elementBinding = (ElementBinding)iterator.Current;
                if (elementBinding == null) continue;
                var categories = elementBinding.Categories.Cast<Autodesk.Revit.DB.Category>().Where(c => c != null).Select(c => c.Id);
                // Bindings with no non-null categories are skipped.
                if (categories.Count() == 0) continue;

                var definition = iterator.Key as InternalDefinition;
                // Parameters whose names start with "TraceAbility_" are left out of the result.
                if (definition.Name.StartsWith("TraceAbility_")) continue;
                // get binding item
                var param = doc.GetElement(definition.Id) as SharedParameterElement;
                // Project parameters that are not shared have no SharedParameterElement, so they
                // are skipped here.
                if (param == null) continue;
                if (specTypeId != null && definition.GetDataType() != specTypeId) continue;

                // Instance is true for instance bindings and false for type bindings; Categories
                // stores the integer values of the binding's category ids.
                var pData = new ParameterData()
                {
                    Name = param.Name,
                    ParameterKey = param.GuidValue.ToString(),
                    Instance = elementBinding is InstanceBinding,
                    ParameterType = definition.GetDataType(),
                    Categories = categories.Select(c => c.IntegerValue).ToList()
                };
                parameterDataList.Add(pData);
            }
            return parameterDataList;
        }

        /// <summary>
        /// Like the other overload, but it keeps a binding only when at least one of its categories
        /// is in categoriesToUse, and it can drop type bindings; there is no name-prefix filter.
        /// </summary>
        public static List<ParameterData> GetSharedParameterData(Document doc, List<ElementId> categoriesToUse, BindingMap bindingMap, ForgeTypeId specTypeId, bool instanceOnly)
        {
            var iterator = bindingMap.ForwardIterator();
            var parameterDataList = new List<ParameterData>();
            while (iterator.MoveNext())
            {
                var elementBinding = (ElementBinding)iterator.Current;
                if (elementBinding == null) continue;
                if (instanceOnly && elementBinding is TypeBinding)
                {
                    continue;
                }
                var categories = elementBinding.Categories.Cast<Autodesk.Revit.DB.Category>().Where(c => c != null).Select(c => c.Id);
                // Bindings with an empty category set, and every binding when categoriesToUse is
                // empty, fail this test.
                if (!categories.Any(c => categoriesToUse.Contains(c))) continue;

                var definition = iterator.Key as InternalDefinition;

                // get binding item
                var param = doc.GetElement(definition.Id) as SharedParameterElement;
                if (param == null) continue;
                if (specTypeId != null && definition.GetDataType() != specTypeId) continue;

                var pData = new ParameterData()
                {
                    Name = param.Name,
                    ParameterKey = param.GuidValue.ToString(),
                    Instance = elementBinding is InstanceBinding,
                    ParameterType = definition.GetDataType(),
                    Categories = categories.Select(c => c.IntegerValue).ToList()
                };
                parameterDataList.Add(pData);
            }
            return parameterDataList;
        }

        /// <summary>
        /// Returns ids of shared parameters bound to any of categoryIds whose definitions vary
        /// across groups; instanceOnly picks one kind of binding, with true meaning instance
        /// bindings only and false meaning type bindings only.
        /// </summary>
        public static List<ElementId> GetParameterData(Document doc, Autodesk.Revit.DB.BindingMap bindingMap, List<ElementId> categoryIds, ForgeTypeId specTypeId, bool instanceOnly)
        {
            var iterator = bindingMap.ForwardIterator();
            var parameterIds = new List<ElementId>();

            while (iterator.MoveNext())
            {
                var elementBinding = (ElementBinding)iterator.Current;
                if (elementBinding == null) continue;
                if (instanceOnly && elementBinding is TypeBinding) continue;
                // With instanceOnly false, instance bindings are dropped, so type bindings are not
                // mixed with instance ones.
                if (!instanceOnly && elementBinding is InstanceBinding) continue;
                var categoryIdsInBinding = elementBinding.Categories.Cast<Autodesk.Revit.DB.Category>().Where(c => c != null).Select(c => c.Id).ToList();
                if (categoryIdsInBinding.Count() == 0) continue;
                //note: these have to match
                if (!categoryIdsInBinding.Any(c => categoryIds.Contains(c))) continue;
                // these are project parameters (ExtertnalDefinition)
                var definition = iterator.Key as ExternalDefinition;
                if (definition != null)
                {
                    // The external-definition branch finds the element by GUID and adds its id;
                    // the internal branch below adds the definition's own id.
                    if (specTypeId != null && definition.GetDataType() != specTypeId) continue;
                    var param = Autodesk.Revit.DB.SharedParameterElement.Lookup(doc, definition.GUID);
                    if (param != null)
                    {
                        // Parameters that do not vary across groups are left out in both branches.
                        if(param.GetDefinition().VariesAcrossGroups == false) continue;
                        parameterIds.Add(param.Id);
                    }
                }
                else
                {
                    // these are internal definitions (InternalDefinition)
                    var defInt = iterator.Key as InternalDefinition;
                    if (defInt != null)
                    {
                        if (specTypeId != null && defInt.GetDataType() != specTypeId) continue;
                        // get binding item
                        var param = doc.GetElement(defInt.Id) as SharedParameterElement;
                        if (param == null) continue;
                        if (defInt.VariesAcrossGroups == false) continue;
                        parameterIds.Add(defInt.Id);
                    }
                }

            }
            
            // Distinct drops repeated ids before the list is returned.
            return parameterIds.Distinct().ToList();
        }
        /// <summary>
        /// The do/while(false) works as a block that can be left with break; each break leaves
        /// parameterId null, so the method returns false.
        /// </summary>
        public static bool GetParameterSource(Document doc, ParameterData parameterData, out ElementId parameterId)
        {
            Guid guid = new Guid();
            parameterId = null;
            do
            {
                if (parameterData == null) break;
                if (string.IsNullOrEmpty(parameterData.ParameterKey)) break;
                // A key that ParseValue cannot handle ends the method at once with false.
                if (!ParseValue(parameterData.ParameterKey, out object parameterKeyObject)) return false;

                if (parameterKeyObject is Guid)
                {
                    guid = (Guid)parameterKeyObject;
                    var param = SharedParameterElement.Lookup(doc, guid);
                    if (param == null || param.Id == null) return false;
                    parameterId = param.Id;
                    break;
                }

                // project parameters
                if (!(parameterKeyObject is ElementId thisElementId)) break;
                // Only negative ids go on to the BuiltInParameter check.
                if (thisElementId.IntegerValue >= 0) break;
                // Enum.TryParse accepts any numeric string, even one with no named member, so
                // IsDefined decides whether the id is accepted.
                if (!Enum.TryParse<BuiltInParameter>(thisElementId.IntegerValue.ToString(), true, out BuiltInParameter parameter)) break;
                if (Enum.IsDefined(typeof(BuiltInParameter), parameter))
                    parameterId = thisElementId;
            } while (false);
            return parameterId != null;
        }
        /// <summary>
        /// Same resolution as the ParameterData overload, but it works on a raw key string.
        /// </summary>
        public static bool GetParameterSource(Document doc, string parameterKey, out ElementId parameterId)
        {
            Guid guid = new Guid();
            parameterId = null;
            do
            {
                if (string.IsNullOrEmpty(parameterKey)) break;
                if (!ParseValue(parameterKey, out object parameterKeyObject)) return false;

                if (parameterKeyObject is Guid)
                {
                    guid = (Guid)parameterKeyObject;
                    var param = SharedParameterElement.Lookup(doc, guid);
                    if (param == null || param.Id == null) return false;
                    parameterId = param.Id;
                    break;
                }

                // project parameters
                if (!(parameterKeyObject is ElementId thisElementId)) break;
                if (thisElementId.IntegerValue >= 0) break;
                if (!Enum.TryParse<BuiltInParameter>(thisElementId.IntegerValue.ToString(), true, out BuiltInParameter parameter)) break;
                if (Enum.IsDefined(typeof(BuiltInParameter), parameter))
                    parameterId = thisElementId;
            } while (false);
            return parameterId != null;
        }

        /// <summary>
        /// Resolves the key the same way as GetParameterSource but reads the parameter from elem,
        /// through its GUID for shared keys or its BuiltInParameter for negative ids; true only
        /// when elem returns a non-null Parameter.
        /// </summary>
        public static bool GetParameter(Element elem, string parameterKey, out Parameter parameter)
        {
            Guid guid = new Guid();
            parameter = null;
            do
            {
                if (string.IsNullOrEmpty(parameterKey)) break;
                if (!ParseValue(parameterKey, out object parameterKeyObject)) return false;

                if (parameterKeyObject is Guid)
                {
                    guid = (Guid)parameterKeyObject;
                    var param = SharedParameterElement.Lookup(elem.Document, guid);
                    if (param == null) return false;
                    parameter = elem.get_Parameter(param.GuidValue);
                    break;
                }

                // project parameters
                if (!(parameterKeyObject is ElementId thisElementId)) break;
                if (thisElementId.IntegerValue >= 0) break;
                if (!Enum.TryParse<BuiltInParameter>(thisElementId.IntegerValue.ToString(), true, out BuiltInParameter parameterId)) break;
                if (Enum.IsDefined(typeof(BuiltInParameter), parameterId))
                    parameter = elem.get_Parameter(parameterId);
            } while (false);
            return parameter != null;
        }

        /// <summary>
        /// Single-pass block: true only when a SharedParameterElement with this GUID exists in doc
        /// and has an id.
        /// </summary>
        public static bool GetSharedParameterSource(Document doc, Guid guid, out ElementId parameterId)
        {
            parameterId = null;
            do
            {
                var param = SharedParameterElement.Lookup(doc, guid);
                if (param == null || param.Id == null) break;
                parameterId = param.Id;
                break;
            } while (false);
            return parameterId != null;
        }

    }
}
