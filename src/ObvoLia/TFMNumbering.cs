/*
 * Assigns automatic reference numbers (two primary-system numbers, two component-type numbers and
 * one component-occurrence number) to CodeStructure items, and writes them back to Revit elements.
 * Each number kind keeps its own cache that maps a group key to the numbers already seen in that
 * group. A Get pass fills that cache from items whose number is overridden and from numbers stored
 * on elements whose recorded group key still matches, and it clears the value on other items. A
 * Set pass then groups the items whose number is still empty and gives each group new numbers that
 * avoid what the cache holds. Each Set step writes a "groupKey:number" record to local storage and
 * the padded number to a shared parameter, and ResetCache drops cache entries so that affected
 * items get renumbered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// State persists between calls: the five caches grow across Get and Set passes and shrink only
    /// through ResetCache or ResetItem.
    /// </summary>
    internal class TFMNumbering
    {
        /// <summary>
        /// Per-number configuration: whether each number kind is in automatic mode, whether its
        /// groups are itemized, its start value and its digit count.
        /// </summary>
        CodeTrackerStorageEx Settings { get; set; }
        /// <summary>
        /// Holds per-element records written as "groupKey:number" under a field name such as
        /// "SysNo1". Get passes read these records back to check that an element is still in the
        /// same group.
        /// </summary>
        LocalStorageEx Storage = new LocalStorageEx();

        /// <summary>
        /// One cache per number kind, mapping a group key to the numbers used in that group.
        /// SetNumbering reads all groups of a cache together to find the next number that is free
        /// everywhere.
        /// </summary>
        Dictionary<string, List<int>> AutoRefPriSysNo1 { get; set; } = [];
        Dictionary<string, List<int>> AutoRefPriSysNo2 { get; set; } = [];
        Dictionary<string, List<int>> AutoRefCompTypeNo1 { get; set; } = [];
        Dictionary<string, List<int>> AutoRefCompTypeNo2 { get; set; } = [];
        Dictionary<string, List<int>> AutoRefCompOccNo { get; set; } = [];

        /// <summary>
        /// Only the settings are kept. The caches start empty and are filled by the Get and Set
        /// methods.
        /// </summary>
        public TFMNumbering(Document doc, CodeTrackerStorageEx settings)
        {
            Settings = settings;
        }
        /// <summary>
        /// For each number kind in automatic mode, forgets the numbers cached for the item's group
        /// and blanks the item's value. The blank value makes the item pass the empty-number filter
        /// of the matching Set method, so it is numbered again. Kinds that are not in automatic
        /// mode are left untouched.
        /// </summary>
        public void ResetCache(IEnumerable<CodeStructure> items)
        {
            foreach (var item in items)
            {
                if (Settings.IdRefPriSysNo1.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefPriSysNo1.ContainsKey(item.GroupRefPriSysNo1))
                    {
                        AutoRefPriSysNo1.Remove(item.GroupRefPriSysNo1);
                    }
                    item.RefPriSysNo1 = string.Empty;
                }
                if (Settings.IdRefPriSysNo2.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefPriSysNo2.ContainsKey(item.GroupRefPriSysNo2))
                    {
                        AutoRefPriSysNo2.Remove(item.GroupRefPriSysNo2);
                    }
                    item.RefPriSysNo2 = string.Empty;
                    // The secondary system number is also cleared on the item's System object,
                    // which GetAutoRefPriSysNo1 copies from for member items.
                    item.System.RefPriSysNo2 = String.Empty;
                }
                if (Settings.IdRefCompOccNo.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefCompOccNo.ContainsKey(item.GroupRefCompOccNo))
                    {
                        AutoRefCompOccNo.Remove(item.GroupRefCompOccNo);
                    }
                    item.RefCompOccNo = string.Empty;
                }
                if (Settings.IdRefCompTypeNo1.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefCompTypeNo1.ContainsKey(item.GroupRefCompTypeNo1))
                    {
                        AutoRefCompTypeNo1.Remove(item.GroupRefCompTypeNo1);
                    }
                    item.RefCompTypeNo1 = String.Empty;
                }
                if (Settings.IdRefCompTypeNo2.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefCompTypeNo2.ContainsKey(item.GroupRefCompTypeNo2))
                    {
                        AutoRefCompTypeNo2.Remove(item.GroupRefCompTypeNo2);
                    }
                    item.RefCompTypeNo2 = string.Empty;
                }
            }
        }
        /// <summary>
        /// Removes a single group key from a cache, but only when IsAuto is true; a missing key is
        /// ignored.
        /// </summary>
        private void ResetItem(Dictionary<string, List<int>> cache, CodeStructure item, string key, bool IsAuto)
        {
            if (!IsAuto)
            {
                return;
            }
            if (cache.ContainsKey(key))
            {
                cache.Remove(key);
            }
        }
        /// <summary>
        /// Runs the primary-system Get passes in order, SysNo1 before SysNo2, and stops at the
        /// first one that returns false.
        /// </summary>
        public bool GetSystemNumbering(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (!GetAutoRefPriSysNo1(Items, resetAuto))
            {
                return false;
            }
            if (!GetAutoRefPriSysNo2(Items, resetAuto))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Numbers both primary-system fields in order, SysNo1 before SysNo2. Running the Get
        /// passes first lets the new numbers avoid ones already in use.
        /// </summary>
        public bool SetSystemNumbering(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (!SetAutoRefPriSysNo1(Items, resetAuto))
            {
                return false;
            }
            if (!SetAutoRefPriSysNo2(Items, resetAuto))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Loads occurrence, type-1 and type-2 component numbers into their caches in that order,
        /// stopping at the first failure.
        /// </summary>
        public bool GetComponentNumbering(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (!GetAutoRefCompOccNo(Items, resetAuto))
            {
                return false;
            }
            if (!GetAutoRefCompTypeNo1(Items, resetAuto))
            {
                return false;
            }
            if (!GetAutoRefCompTypeNo2(Items, resetAuto))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only the two component-type numbers are assigned here; occurrence numbers go through
        /// SetAutoRefCompOccNo.
        /// </summary>
        public bool SetComponentNumbering(IEnumerable<CodeStructure> Items, bool resetAuto)
        { 
            if (!SetAutoRefCompTypeNo1(Items, resetAuto))
            {
                return false;
            }
            if (!SetAutoRefCompTypeNo2(Items, resetAuto))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true without change unless SysNo1 is in automatic mode. Otherwise it numbers the
        /// items that have a primary system class but no SysNo1 yet.
        /// </summary>
        private bool SetAutoRefPriSysNo1(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefPriSysNo1.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            // Items that already carry a number (overridden, restored by the Get pass, or set
            // earlier) are filtered out, so only blank ones are grouped and numbered.
            var groups = Items
                .Where(t => !string.IsNullOrEmpty(t.RefPriSysClass))
                .Where(t => string.IsNullOrEmpty(t.RefPriSysNo1))
                .GroupBy(t => t.GroupRefPriSysNo1);

            // Sorts the groups by size, smallest first. SetNumbering walks them from the end, so
            // the largest group takes the lowest shared number.
            if (!Settings.ItemizeRefPriSysNo1)
            {
                groups = groups.OrderBy(t => t.Count());
            }
            // The "SysNo1" field name is the storage key that GetAutoRefPriSysNo1 reads back.
            return SetNumbering(groups, resetAuto, AutoRefPriSysNo1, Settings.ItemizeRefPriSysNo1, Settings.StartInRefPriSysNo1, "SysNo1", Settings.DigitsRefPriSysNo1, SharedParamUtil.GuidRefPriSysNo1, PropertyId.RefPriSysNo1);
        }
        /// <summary>
        /// Same steps as SetAutoRefPriSysNo1, applied to SysNo2 under the storage key "SysNo2".
        /// </summary>
        public bool SetAutoRefPriSysNo2(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefPriSysNo2.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            var groups = Items
                .Where(t => !string.IsNullOrEmpty(t.RefPriSysClass))
                .Where(t => string.IsNullOrEmpty(t.RefPriSysNo2))
                .GroupBy(t => t.GroupRefPriSysNo2);
            if (!Settings.ItemizeRefPriSysNo2)
            {
                groups = groups.OrderBy(t => t.Count());
            }
            return SetNumbering(groups, resetAuto, AutoRefPriSysNo2, Settings.ItemizeRefPriSysNo2, Settings.StartInRefPriSysNo2, "SysNo2", Settings.DigitsRefPriSysNo2, SharedParamUtil.GuidRefPriSysNo2, PropertyId.RefPriSysNo2);
        }
        /// <summary>
        /// Same steps for component type number 1, limited to items that have a component class,
        /// under the key "CompNo1".
        /// </summary>
        private bool SetAutoRefCompTypeNo1(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefCompTypeNo1.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            var groups = Items
                .Where(t => !string.IsNullOrEmpty(t.RefCompClass))
                .Where(t => string.IsNullOrEmpty(t.RefCompTypeNo1))
                .GroupBy(t => t.GroupRefCompTypeNo1);
            if (!Settings.ItemizeRefCompTypeNo1)
            {
                groups = groups.OrderBy(t => t.Count());
            }
            return SetNumbering(groups, resetAuto, AutoRefCompTypeNo1, Settings.ItemizeRefCompTypeNo1, Settings.StartInRefCompTypeNo1, "CompNo1", Settings.DigitsRefCompTypeNo1, SharedParamUtil.GuidRefCompTypeNo1, PropertyId.RefCompTypeNo1);
        }
        /// <summary>
        /// Same steps for component type number 2 under the key "CompNo2".
        /// </summary>
        private bool SetAutoRefCompTypeNo2(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefCompTypeNo2.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            var groups = Items
                .Where(t => !string.IsNullOrEmpty(t.RefCompClass))
                .Where(t => string.IsNullOrEmpty(t.RefCompTypeNo2))
                .GroupBy(t => t.GroupRefCompTypeNo2);
            if (!Settings.ItemizeRefCompTypeNo2)
            {
                groups = groups.OrderBy(t => t.Count());
            }
            return SetNumbering(groups, resetAuto, AutoRefCompTypeNo2, Settings.ItemizeRefCompTypeNo2, Settings.StartInRefCompTypeNo2, "CompNo2", Settings.DigitsRefCompTypeNo2, SharedParamUtil.GuidRefCompTypeNo2, PropertyId.RefCompTypeNo2);
        }
        /// <summary>
        /// Same steps for the component occurrence number under the key "CompOcc".
        /// </summary>
        public bool SetAutoRefCompOccNo(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefCompOccNo.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            var groups = Items
                .Where(t => !string.IsNullOrEmpty(t.RefCompClass))
                .Where(t => string.IsNullOrEmpty(t.RefCompOccNo))
                .GroupBy(t => t.GroupRefCompOccNo);
            if (!Settings.ItemizeRefCompOccNo)
            {
                groups = groups.OrderBy(t => t.Count());
            }

            return SetNumbering(groups, resetAuto, AutoRefCompOccNo, Settings.ItemizeRefCompOccNo, Settings.StartInRefCompOccNo, "CompOcc", Settings.DigitsRefCompOccNo, SharedParamUtil.GuidRefCompOccNo, PropertyId.RefCompOccNo);
        }
        /// <summary>
        /// First caches the SysNo1 of every overridden item, whether or not automatic mode is on,
        /// so later automatic numbers avoid these manual ones. Then, in automatic mode and when
        /// resetAuto is false, it rebuilds the value of every non-overridden item from its stored
        /// record.
        /// </summary>
        public bool GetAutoRefPriSysNo1(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            // Logged is a deferred query, so each Count and ElementAt call in the loop runs the
            // filter again from the start.
            var Logged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefPriSysClass))
                .Where(t => t.SystemIsOverriden);
            for (int i = 0; i < Logged.Count(); i++)
            {
                // A value that does not parse as an integer, such as an empty or lettered one, is
                // not cached.
                if (Int32.TryParse(Logged.ElementAt<CodeStructure>(i).RefPriSysNo1, out int result))
                {
                    CacheNewNumber(result, Logged.ElementAt<CodeStructure>(i).GroupRefPriSysNo1, AutoRefPriSysNo1);
                }
            }
            if (Settings.IdRefPriSysNo1.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            // On reset, the stored numbers are not restored. Values keep whatever they already
            // hold, typically the blanks left by ResetCache, so the Set pass assigns fresh
            // numbers.
            if (resetAuto)
            {
                return true;
            }
            var NotLogged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefPriSysClass))
                .Where(t => !t.SystemIsOverriden);
            for (int i = 0; i < NotLogged.Count(); i++)
            {
                // Cleared first, so an item without a valid stored record stays blank and is
                // picked up by SetAutoRefPriSysNo1.
                NotLogged.ElementAt<CodeStructure>(i).RefPriSysNo1 = "";
                // A stored record must exist before anything is restored.
                if (Storage.Get(NotLogged.ElementAt<CodeStructure>(i).Element, "SysNo1", out string v))
                {
                    // A member item takes its system's SysNo1 instead of reading its own element
                    // parameter.
                    if (NotLogged.ElementAt<CodeStructure>(i).IsMember)
                    {
                        NotLogged.ElementAt<CodeStructure>(i).RefPriSysNo1 = NotLogged.ElementAt<CodeStructure>(i).System.RefPriSysNo1;
                    }
                    else
                    {
                        // Left empty if the stored group key no longer matches the item's current
                        // group, or if the parameter has no usable number.
                        NotLogged.ElementAt<CodeStructure>(i).RefPriSysNo1 = GetExistingNumber(NotLogged.ElementAt<CodeStructure>(i).Element, v, SharedParamUtil.GuidRefPriSysNo1, NotLogged.ElementAt<CodeStructure>(i).GroupRefPriSysNo1, Settings.DigitsRefPriSysNo1, resetAuto, AutoRefPriSysNo1);
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Same flow as GetAutoRefPriSysNo1 for SysNo2, with no member special case.
        /// </summary>
        public bool GetAutoRefPriSysNo2(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var Logged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefPriSysClass))
                .Where(t => t.SystemIsOverriden);
            for (int i = 0; i < Logged.Count(); i++)
            {
                if (Int32.TryParse(Logged.ElementAt<CodeStructure>(i).RefPriSysNo2, out int result))
                {
                    CacheNewNumber(result, Logged.ElementAt<CodeStructure>(i).GroupRefPriSysNo2, AutoRefPriSysNo2);
                }
            }
            if (Settings.IdRefPriSysNo2.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            if (resetAuto)
            {
                return true;
            }
            var NotLogged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefPriSysClass))
                .Where(t => !t.SystemIsOverriden);
            for (int i = 0; i < NotLogged.Count(); i++)
            {
                NotLogged.ElementAt<CodeStructure>(i).RefPriSysNo2 = "";
                if (Storage.Get(NotLogged.ElementAt<CodeStructure>(i).Element, "SysNo2", out string v))
                {
                    NotLogged.ElementAt<CodeStructure>(i).RefPriSysNo2 = GetExistingNumber(NotLogged.ElementAt<CodeStructure>(i).Element, v, SharedParamUtil.GuidRefPriSysNo2, NotLogged.ElementAt<CodeStructure>(i).GroupRefPriSysNo2, Settings.DigitsRefPriSysNo2, resetAuto, AutoRefPriSysNo2);
                }
            }
            return true;
        }
        /// <summary>
        /// Same flow for component type number 1, keyed on ComponentTypeIsOverriden and the storage
        /// key "CompNo1".
        /// </summary>
        public bool GetAutoRefCompTypeNo1(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var Logged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefCompClass))
                .Where(t => t.ComponentTypeIsOverriden);
            for (int i = 0; i < Logged.Count(); i++)
            {
                if (Int32.TryParse(Logged.ElementAt<CodeStructure>(i).RefCompTypeNo1, out int result))
                {
                    CacheNewNumber(result, Logged.ElementAt<CodeStructure>(i).GroupRefCompTypeNo1, AutoRefCompTypeNo1);
                }
            }
            if (Settings.IdRefCompTypeNo1.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            if (resetAuto)
            {
                return true;
            }
            var NotLogged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefCompClass))
                .Where(t => !t.ComponentTypeIsOverriden);
            for (int i = 0; i < NotLogged.Count(); i++)
            {
                NotLogged.ElementAt<CodeStructure>(i).RefCompTypeNo1 = "";
                if (Storage.Get(NotLogged.ElementAt<CodeStructure>(i).Element, "CompNo1", out string v))
                {
                    NotLogged.ElementAt<CodeStructure>(i).RefCompTypeNo1 = GetExistingNumber(NotLogged.ElementAt<CodeStructure>(i).Element, v, SharedParamUtil.GuidRefCompTypeNo1, NotLogged.ElementAt<CodeStructure>(i).GroupRefCompTypeNo1, Settings.DigitsRefCompTypeNo1, resetAuto, AutoRefCompTypeNo1);
                }
            }
            return true;
        }
        /// <summary>
        /// Same flow for component type number 2, also keyed on ComponentTypeIsOverriden, under
        /// "CompNo2".
        /// </summary>
        public bool GetAutoRefCompTypeNo2(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var Logged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefCompClass))
                .Where(t => t.ComponentTypeIsOverriden);
            for (int i = 0; i < Logged.Count(); i++)
            {
                if (Int32.TryParse(Logged.ElementAt<CodeStructure>(i).RefCompTypeNo2, out int result))
                {
                    CacheNewNumber(result, Logged.ElementAt<CodeStructure>(i).GroupRefCompTypeNo2, AutoRefCompTypeNo2);
                }
            }
            if (Settings.IdRefCompTypeNo2.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            if (resetAuto)
            {
                return true;
            }
            var NotLogged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefCompClass))
                .Where(t => !t.ComponentTypeIsOverriden);
            for (int i = 0; i < NotLogged.Count(); i++)
            {
                NotLogged.ElementAt<CodeStructure>(i).RefCompTypeNo2 = "";
                if (Storage.Get(NotLogged.ElementAt<CodeStructure>(i).Element, "CompNo2", out string v))
                {
                    NotLogged.ElementAt<CodeStructure>(i).RefCompTypeNo2 = GetExistingNumber(NotLogged.ElementAt<CodeStructure>(i).Element, v, SharedParamUtil.GuidRefCompTypeNo2, NotLogged.ElementAt<CodeStructure>(i).GroupRefCompTypeNo2, Settings.DigitsRefCompTypeNo2, resetAuto, AutoRefCompTypeNo2);
                }
            }
            return true;
        }
        /// <summary>
        /// Same flow for the occurrence number, keyed on ComponentInstIsOverriden, under "CompOcc".
        /// </summary>
        public bool GetAutoRefCompOccNo(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var Logged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefCompClass))
                .Where(t => t.ComponentInstIsOverriden);
            for (int i = 0; i < Logged.Count(); i++)
            {
                if (Int32.TryParse(Logged.ElementAt<CodeStructure>(i).RefCompOccNo, out int result))
                {
                    CacheNewNumber(result, Logged.ElementAt<CodeStructure>(i).GroupRefCompOccNo, AutoRefCompOccNo);
                }
            }
            if (Settings.IdRefCompOccNo.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }
            if (resetAuto)
            {
                return true;
            }
            var NotLogged = Items
                .Where(t => !String.IsNullOrEmpty(t.RefCompClass))
                .Where(t => !t.ComponentInstIsOverriden);
            for (int i = 0; i < NotLogged.Count(); i++)
            {
                NotLogged.ElementAt<CodeStructure>(i).RefCompOccNo = "";
                if (Storage.Get(NotLogged.ElementAt<CodeStructure>(i).Element, "CompOcc", out string v))
                {
                    NotLogged.ElementAt<CodeStructure>(i).RefCompOccNo = GetExistingNumber(NotLogged.ElementAt<CodeStructure>(i).Element, v, SharedParamUtil.GuidRefCompOccNo, NotLogged.ElementAt<CodeStructure>(i).GroupRefCompOccNo, Settings.DigitsRefCompOccNo, resetAuto, AutoRefCompOccNo);
                }
            }
            return true;
        }
        /// <summary>
        /// Assigns numbers group by group, from the last group to the first. When itemized, each
        /// item of a group gets its own consecutive number. When not itemized, every item in a
        /// group shares one number and each group gets a different one. Each number is set on the
        /// item and cached, and for available elements it is also written to storage and to the
        /// shared parameter.
        /// </summary>
        private bool SetNumbering(IEnumerable<IGrouping<string, CodeStructure>> groups, bool reset, Dictionary<string, List<int>> cache, bool itemized, int startDefault, string fieldNameEx, int padding, Guid guidParam, PropertyId propertyId)
        {
            // Carried across groups. When reset is true and a group has no cache entry, the group
            // keeps the value left by the end-of-group step below.
            int start = startDefault;
            // groups is a deferred query, so Count and ElementAt re-run the filter and grouping
            // against the items' current values.
            for (int i = groups.Count() - 1; i >= 0; i--)
            {
                var group = groups.ElementAt(i);
                // Taken across every group key in the cache, so a non-itemized group starts above
                // any number used anywhere in this kind.
                var usedNumbers = cache.SelectMany(t => t.Value).Distinct();
                var nextFree = startDefault;
                if (usedNumbers.Any()) 
                {
                    nextFree = usedNumbers.Max() + 1;
                }
                // A known group continues from its own numbers. Itemized example: cached [1,2]
                // gives 3. Not itemized: the group reuses its existing number, 2.
                if (cache.ContainsKey(group.Key))
                {
                    start = itemized ? cache[group.Key].Max() + 1 : cache[group.Key].Max();
                }
                else if (!reset)
                {
                     // Example, not itemized, start 1, empty cache, groups B(1 item) and A(3
                     // items) sorted by size: A is taken first and gets 1 for all three items,
                     // then B sees max 1 and gets 2.
                     start = itemized ? startDefault : nextFree;
                }
                
                for (int j = 0; j < group.Count(); j++)
                {
                    // Built before start is incremented, so the stored record matches the number
                    // just given to this item.
                    var sValue = $"{group.Key}:{start}";
                    // With 3 digits, 7 becomes "007". A number wider than the digit count is kept
                    // whole.
                    var Number = start.ToString().PadLeft(padding, '0');
                    // The item, the record and the count are updated even when the element is not
                    // available, so an unavailable element still uses up its number. Only the
                    // storage and the parameter depend on the check below.
                    SetNumber(group.ElementAt(j), propertyId, Number);
                    CacheNewNumber(start, group.Key, cache);
                    // Itemized groups step to the next number for each item.
                    if (itemized) start++;
                    if (
                        SharedParameterFactory.ElementIsAvailable(group.ElementAt(j).Element, out string sName))
                    {
                        Storage.Set(group.ElementAt(j).Element, fieldNameEx, sValue);
                        Parameter p = group.ElementAt(j).Element.get_Parameter(guidParam);
                        SharedParameterFactory.SetStringParameter(Number, p);
                    }
                }
                // Itemized groups restart at the default start; otherwise the next group gets the
                // next number, unless the cache or nextFree sets it first.
                start = itemized ? startDefault : start + 1;
            }
            return true;
        }
        /// <summary>
        /// Writes the formatted number into the item property chosen by propId. RefCompClass and
        /// any unlisted value change nothing.
        /// </summary>
        private void SetNumber(CodeStructure item, PropertyId propId, string number)
        {
            switch (propId)
            {
                case PropertyId.RefPriSysNo1: item.RefPriSysNo1 = number; break;
                case PropertyId.RefPriSysNo2: item.RefPriSysNo2 = number; break;
                case PropertyId.RefCompOccNo: item.RefCompOccNo = number; break;
                case PropertyId.RefCompTypeNo1: item.RefCompTypeNo1 = number; break;
                case PropertyId.RefCompTypeNo2: item.RefCompTypeNo2 = number; break;
                case PropertyId.RefCompClass: break;
            }
        }
        /// <summary>
        /// A stored number is reused only outside a reset and only when the group key in the record
        /// equals the item's current group key.
        /// </summary>
        private bool UseExistingValue(bool reset, string groupKey, string value)
        {
            if (reset)
            {
                return false;
            }
            return groupKey.Equals(value);
        }
        /// <summary>
        /// Returns the element's parameter number, re-padded and cached under groupKey, or an empty
        /// string when the record's key does not match, the parameter is empty, or its value does
        /// not parse.
        /// </summary>
        private string GetExistingNumber(Element e, string value, Guid paramGuid, string groupKey, int padding, bool reset, Dictionary<string, List<int>> cache)
        {
            var sNumber = "";
            // Split[0] is the group key part of a "groupKey:number". The number part is not used;
            // the value comes from the parameter instead.
            string[] Split = value.Split(':');
            if (UseExistingValue(reset, groupKey, Split[0]) &&
                CodeTrackerUtils.GetNonEmptyParameterString(e.get_Parameter(paramGuid), out var pValue))
            {
                // Leading zeros are removed before parsing. An all-zero value becomes empty, fails
                // to parse, and yields an empty string.
                pValue = pValue.TrimStart('0');
                if (Int32.TryParse(pValue, out var result))
                {
                    // Re-padded with the current digit count: "07" under 3 digits becomes "007".
                    // Unlike CacheNewNumber, this Add does not check for duplicates.
                    sNumber = result.ToString().PadLeft(padding, '0');
                    if (cache.ContainsKey(groupKey))
                    {
                        cache[groupKey].Add(result);
                    }
                    else
                    {
                        cache.Add(groupKey, [result]);
                    }
                }
            }
            return sNumber;
        }
        /// <summary>
        /// Records n under groupKey, creating the list on first use and skipping a number already
        /// in that group's list.
        /// </summary>
        private void CacheNewNumber(int n, string groupKey, Dictionary<string, List<int>> cache)
        {
            if (cache.ContainsKey(groupKey))
            {
                if (!cache[groupKey].Contains(n))
                {
                    cache[groupKey].Add(n);
                }
            }
            else
            {
                cache.Add(groupKey, [n]);
            }
        }
    }
}
