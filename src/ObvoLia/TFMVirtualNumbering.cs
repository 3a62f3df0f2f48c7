/*
 * Assigns and recovers automatic sequence numbers for the system and component codes held in
 * CodeStructure items, and writes them to element shared parameters and to local element storage.
 * Five caches, one per numbered property, map a group key to the numbers already taken in that
 * group. The Get methods fill the caches from overridden items and from numbers stored earlier on
 * elements. The Set methods then pass through SetNumbering, which reads those caches to choose new
 * numbers that do not collide. Running a Get method before the matching Set method is what makes
 * existing numbers count as used, and the Reset methods drop a group's cache entry and clear
 * unlocked values so they get numbered again.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OBVANEXShared;

namespace ObvoLia
{
    /// <summary>
    /// One instance keeps its Settings and caches across calls, so a Get call and a later Set call
    /// on the same instance share what was found.
    /// </summary>
    internal class TFMVirtualNumbering
    {
        /// <summary>
        /// Each Set method, and the restore phase of each Get method, runs only when the property's
        /// Id setting Name equals CodeTrackerUtils._Auto.
        /// </summary>
        private CodeTrackerStorageEx Settings { get; set; }
        /// <summary>
        /// SetNumbering writes "groupKey:number" to this per-element store under a field name from
        /// StringLookup.crr. The Get methods read it back to decide whether an element's earlier
        /// number still belongs to its current group.
        /// </summary>
        private LocalStorageEx Storage = new LocalStorageEx();
        /// <summary>
        /// Maps a group key to the numbers already taken in that group. The other four caches have
        /// the same shape for their own property, and SetNumbering pools all lists of one cache
        /// when it picks a number for a group it has not seen.
        /// </summary>
        private Dictionary<string, List<int>> AutoRefPriSysNo1 { get; set; } = new Dictionary<string, List<int>>();
        private Dictionary<string, List<int>> AutoRefPriSysNo2 { get; set; } = new Dictionary<string, List<int>>();
        private Dictionary<string, List<int>> AutoRefCompTypeNo1 { get; set; } = new Dictionary<string, List<int>>();
        private Dictionary<string, List<int>> AutoRefCompTypeNo2 { get; set; } = new Dictionary<string, List<int>>();
        private Dictionary<string, List<int>> AutoRefCompOccNo { get; set; } = new Dictionary<string, List<int>>();
        /// <summary>
        /// Only the settings are kept; all reads and writes go through each item's Element.
        /// </summary>
        public TFMVirtualNumbering(Document doc, CodeTrackerStorageEx settings)
        {
            Settings = settings;
        }
        /// <summary>
        /// Clears every property that is in Auto mode, so that the next Set call renumbers it.
        /// </summary>
        public void ResetAllCache(IEnumerable<CodeStructure> items)
        {
            foreach (CodeStructure t in items)
            {
                if (Settings.IdRefPriSysNo1.Name == CodeTrackerUtils._Auto)
                {
                    // Removing the entry frees every number recorded for that group, not only this
                    // item's, so later items of the same group find nothing left to remove.
                    if (AutoRefPriSysNo1.ContainsKey(t.GroupRefPriSysNo1))
                        AutoRefPriSysNo1.Remove(t.GroupRefPriSysNo1);
                    // Locked values survive the reset and, because they are not empty, the Set
                    // filters skip them.
                    if (t.ParameterStatus.RefPriSysNo1Locked == false)
                        t.RefPriSysNo1 = string.Empty;
                }
                if (Settings.IdRefPriSysNo2.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefPriSysNo2.ContainsKey(t.GroupRefPriSysNo2))
                        AutoRefPriSysNo2.Remove(t.GroupRefPriSysNo2);
                    if (t.ParameterStatus.RefPriSysNo2Locked == false)
                    {
                        t.RefPriSysNo2 = string.Empty;
                        // The item's System also loses its RefPriSysNo2 here; no other property
                        // has a second copy that needs clearing.
                        t.System.RefPriSysNo2 = string.Empty;
                    }
                }
                if (Settings.IdRefCompOccNo.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefCompOccNo.ContainsKey(t.GroupRefCompOccNo))
                        AutoRefCompOccNo.Remove(t.GroupRefCompOccNo);
                    if (t.ParameterStatus.RefCompOccNoLocked == false)
                        t.RefCompOccNo = string.Empty;
                }
                if (Settings.IdRefCompTypeNo1.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefCompTypeNo1.ContainsKey(t.GroupRefCompTypeNo1))
                        AutoRefCompTypeNo1.Remove(t.GroupRefCompTypeNo1);
                    if (t.ParameterStatus.RefCompTypeNo1Locked == false)
                        t.RefCompTypeNo1 = string.Empty;
                }
                if (Settings.IdRefCompTypeNo2.Name == CodeTrackerUtils._Auto)
                {
                    if (AutoRefCompTypeNo2.ContainsKey(t.GroupRefCompTypeNo2))
                        AutoRefCompTypeNo2.Remove(t.GroupRefCompTypeNo2);
                    if (t.ParameterStatus.RefCompTypeNo2Locked == false)
                        t.RefCompTypeNo2 = string.Empty;
                }
            }
        }
        /// <summary>
        /// Does the same clearing as ResetAllCache but for one property only, and does not check
        /// whether that property is in Auto mode.
        /// </summary>
        public void ResetPropertyIdCache(IEnumerable<CodeStructure> items, PropertyId propertyId)
        {
            foreach (CodeStructure t in items)
            {
                if (propertyId == PropertyId.RefPriSysNo1)
                {
                    if (AutoRefPriSysNo1.ContainsKey(t.GroupRefPriSysNo1))
                        AutoRefPriSysNo1.Remove(t.GroupRefPriSysNo1);
                    if (t.ParameterStatus.RefPriSysNo1Locked == false)
                        t.RefPriSysNo1 = string.Empty;
                }
                if (propertyId == PropertyId.RefPriSysNo2)
                {
                    if (AutoRefPriSysNo2.ContainsKey(t.GroupRefPriSysNo2))
                        AutoRefPriSysNo2.Remove(t.GroupRefPriSysNo2);
                    if (t.ParameterStatus.RefPriSysNo2Locked == false)
                    {
                        t.RefPriSysNo2 = string.Empty;
                        t.System.RefPriSysNo2 = string.Empty;
                    }
                }
                if (propertyId == PropertyId.RefCompOccNo)
                {
                    if (AutoRefCompOccNo.ContainsKey(t.GroupRefCompOccNo))
                        AutoRefCompOccNo.Remove(t.GroupRefCompOccNo);
                    if (t.ParameterStatus.RefCompOccNoLocked == false)
                        t.RefCompOccNo = string.Empty;
                }
                if (propertyId == PropertyId.RefCompTypeNo1)
                {
                    if (AutoRefCompTypeNo1.ContainsKey(t.GroupRefCompTypeNo1))
                        AutoRefCompTypeNo1.Remove(t.GroupRefCompTypeNo1);
                    if (t.ParameterStatus.RefCompTypeNo1Locked == false)
                        t.RefCompTypeNo1 = string.Empty;
                }
                if (propertyId == PropertyId.RefCompTypeNo2)
                {
                    if (AutoRefCompTypeNo2.ContainsKey(t.GroupRefCompTypeNo2))
                        AutoRefCompTypeNo2.Remove(t.GroupRefCompTypeNo2);
                    if (t.ParameterStatus.RefCompTypeNo2Locked == false)
                        t.RefCompTypeNo2 = string.Empty;
                }
            }
        }
        /// <summary>
        /// Fills the group-by value for one property from the parameter chosen in settings and
        /// attaches settings to the item. An item whose lookup fails keeps its old group-by value
        /// and its old Settings.
        /// </summary>
        public void SetGroupingValue(IEnumerable<CodeStructure> items, CodeTrackerStorageEx settings, PropertyId propertyId)
        {
            for (int i = 0; i < items.Count(); i++)
            {
                // ElementAt walks the sequence by index, so items must enumerate in the same order
                // on every pass for each call to reach the same object.
                var item = items.ElementAt(i);
                if (propertyId == PropertyId.RefPriSysNo1)
                {
                    if (CodeTrackerUtils.GetParameterDataValue(item, settings.IdGroupByRefPriSysNo1X, out string result))
                    {
                        items.ElementAt(i).GroupByRefPriSysNo1 = result;
                        items.ElementAt(i).Settings = settings;
                    }
                }
                else if (propertyId == PropertyId.RefPriSysNo2)
                {
                    if (CodeTrackerUtils.GetParameterDataValue(item, settings.IdGroupByRefPriSysNo2X, out string result))
                    {
                        items.ElementAt(i).GroupByRefPriSysNo2 = result;
                        items.ElementAt(i).Settings = settings;
                    }
                }
                else if (propertyId == PropertyId.RefCompOccNo)
                {
                    if (CodeTrackerUtils.GetParameterDataValue(item, settings.IdGroupByRefCompOccNoX, out string result))
                    {
                        items.ElementAt(i).GroupByRefCompOccNo = result;
                        items.ElementAt(i).Settings = settings;
                    }
                }
                else if (propertyId == PropertyId.RefCompTypeNo1)
                {
                    if (CodeTrackerUtils.GetParameterDataValue(item, settings.IdGroupByRefCompTypeNo1X, out string result))
                    {
                        items.ElementAt(i).GroupByRefCompTypeNo1 = result;
                        items.ElementAt(i).Settings = settings;
                    }
                }
                else if (propertyId == PropertyId.RefCompTypeNo2)
                {
                    if (CodeTrackerUtils.GetParameterDataValue(item, settings.IdGroupByRefCompTypeNo2X, out string result))
                    {
                        items.ElementAt(i).GroupByRefCompTypeNo2 = result;
                        items.ElementAt(i).Settings = settings;
                    }
                }
            }
        }
        #region Entrypoints
        /// <summary>
        /// Reads back existing numbers for No1 and then No2, and a false from either stops the
        /// chain. The Get methods shown here always return true.
        /// </summary>
        public bool GetSystemNumbering(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (!GetAutoRefPriSysNo1(Items, resetAuto))
                return false;
            if (!GetAutoRefPriSysNo2(Items, resetAuto))
                return false;
            return true;
        }
        /// <summary>
        /// Assigns new numbers to both system properties; their caches should already hold what the
        /// Get pass found.
        /// </summary>
        public bool SetSystemNumbering(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (!SetAutoRefPriSysNo1(Items, resetAuto))
                return false;
            if (!SetAutoRefPriSysNo2(Items, resetAuto))
                return false;
            return true;
        }
        /// <summary>
        /// Reads occurrence numbers first, then both type numbers.
        /// </summary>
        public bool GetComponentNumbering(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (!GetAutoRefCompOccNo(Items, resetAuto))
                return false;
            if (!GetAutoRefCompTypeNo1(Items, resetAuto))
                return false;
            if (!GetAutoRefCompTypeNo2(Items, resetAuto))
                return false;
            return true;
        }
        /// <summary>
        /// Only the two type numbers are assigned here; SetAutoRefCompOccNo is a separate public
        /// method.
        /// </summary>
        public bool SetComponentNumbering(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (!SetAutoRefCompTypeNo1(Items, resetAuto))
                return false;
            if (!SetAutoRefCompTypeNo2(Items, resetAuto))
                return false;
            return true;
        }
        #endregion Entrypoints

        #region Get/Set new autonumbers
        /// <summary>
        /// Numbers every item that has a system class but no RefPriSysNo1 yet, with one group per
        /// GroupRefPriSysNo1 key. Items that already hold a value, whether locked or restored, are
        /// left alone and affect new numbers only through the cache.
        /// </summary>
        public bool SetAutoRefPriSysNo1(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefPriSysNo1.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            // make a of list of groups - {System}
            var groups = Items
                .Where(t => string.IsNullOrEmpty(t.RefPriSysClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefPriSysNo1))
                .GroupBy(t => t.GroupRefPriSysNo1);
            if (Settings.ItemizeRefPriSysNo1 == false)
            {
                // SetNumbering walks the groups from last to first, so sorting by ascending size
                // makes the largest group take the first free number. Example: groups of 1 and 3
                // items become [1,3], and the 3-item group is numbered first.
                groups = groups.OrderBy(t => t.Count());
            }

            // The storage field name passed here is the same one GetAutoRefPriSysNo1 reads back,
            // which links the stored "key:number" to this property.
            return SetNumbering(groups, resetAuto, AutoRefPriSysNo1, Settings.ItemizeRefPriSysNo1, Settings.StartInRefPriSysNo1, StringLookup.crr(74559), Settings.DigitsRefPriSysNo1, SharedParamUtil.GuidRefPriSysNo1, PropertyId.RefPriSysNo1);
        }
        /// <summary>
        /// Works like SetAutoRefPriSysNo1, but for RefPriSysNo2 with its own cache, settings and
        /// storage field.
        /// </summary>
        public bool SetAutoRefPriSysNo2(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefPriSysNo2.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            // make a of list of groups - {System}
            var groups = Items
                .Where(t => string.IsNullOrEmpty(t.RefPriSysClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefPriSysNo2))
                .GroupBy(t => t.GroupRefPriSysNo2);
            if (Settings.ItemizeRefPriSysNo2 == false)
            {
                groups = groups.OrderBy(t => t.Count());
            }
            return SetNumbering(groups, resetAuto, AutoRefPriSysNo2, Settings.ItemizeRefPriSysNo2, Settings.StartInRefPriSysNo2, StringLookup.crr(74548), Settings.DigitsRefPriSysNo2, SharedParamUtil.GuidRefPriSysNo2, PropertyId.RefPriSysNo2);
        }
        /// <summary>
        /// Numbers component types: an item needs a component class and an empty RefCompTypeNo1,
        /// and items are grouped by GroupRefCompTypeNo1.
        /// </summary>
        public bool SetAutoRefCompTypeNo1(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefCompTypeNo1.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            // make a of list of groups - {Mark}
            var groups = Items
                .Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefCompTypeNo1))
                .GroupBy(t => t.GroupRefCompTypeNo1);

            if (Settings.ItemizeRefCompTypeNo1 == false)
            {
                groups = groups.OrderBy(t => t.Count());
            }
            return SetNumbering(groups, resetAuto, AutoRefCompTypeNo1, Settings.ItemizeRefCompTypeNo1, Settings.StartInRefCompTypeNo1, StringLookup.crr(73925), Settings.DigitsRefCompTypeNo1, SharedParamUtil.GuidRefCompTypeNo1, PropertyId.RefCompTypeNo1);
        }
        /// <summary>
        /// Differs from the TypeNo1 version by also skipping items whose RefCompTypeNo1 is locked;
        /// GetAutoRefCompTypeNo2 applies the same filter, so both passes see the same items.
        /// </summary>
        public bool SetAutoRefCompTypeNo2(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefCompTypeNo2.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            // make a of list of groups - {Mark}
            var groups = Items
                .Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefCompTypeNo2))
                .Where(t => t.ParameterStatus.RefCompTypeNo1Locked == false)
                .GroupBy(t => t.GroupRefCompTypeNo2);

            if (Settings.ItemizeRefCompTypeNo2 == false)
            {
                groups = groups.OrderBy(t => t.Count());
            }
            return SetNumbering(groups, resetAuto, AutoRefCompTypeNo2, Settings.ItemizeRefCompTypeNo2, Settings.StartInRefCompTypeNo2, StringLookup.crr(73949), Settings.DigitsRefCompTypeNo2, SharedParamUtil.GuidRefCompTypeNo2, PropertyId.RefCompTypeNo2);
        }
        public bool SetAutoRefCompOccNo(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            if (Settings.IdRefCompOccNo.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            // Groups component items that have no occurrence number yet by GroupRefCompOccNo.
            var groups = Items
                .Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefCompOccNo))
                .GroupBy(t => t.GroupRefCompOccNo);

            if (Settings.ItemizeRefCompOccNo == false)
            {
                groups = groups.OrderBy(t => t.Count());
            }
            return SetNumbering(groups, resetAuto, AutoRefCompOccNo, Settings.ItemizeRefCompOccNo, Settings.StartInRefCompOccNo, StringLookup.crr(73933), Settings.DigitsRefCompOccNo, SharedParamUtil.GuidRefCompOccNo, PropertyId.RefCompOccNo);
        }


        #endregion Get/Set new autonumbers

        #region Get existing autonumber
        /// <summary>
        /// Works in two phases. Overridden items always feed the RefPriSysNo1 cache, and stored
        /// numbers are restored only in Auto mode when no reset is asked for.
        /// </summary>
        public bool GetAutoRefPriSysNo1(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var overridden = Items.Where(t => string.IsNullOrEmpty(t.RefPriSysClass) == false)
                .Where(t => t.SystemIsOverriden);

            // Overridden numbers are cached even when the property is not in Auto mode or a reset
            // is asked for, so new auto numbers skip them. Values that do not parse as int, such
            // as empty ones, add nothing.
            for (int i = 0; i < overridden.Count(); i++)
            {
                if (int.TryParse(overridden.ElementAt(i).RefPriSysNo1, out int n))
                    CacheNewNumber(n, overridden.ElementAt(i).GroupRefPriSysNo1, AutoRefPriSysNo1);
            }

            if (Settings.IdRefPriSysNo1.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            // With resetAuto the stored numbers are ignored, which leaves empty values for
            // SetAutoRefPriSysNo1 to renumber. Past this point resetAuto is always false, and that
            // is the value GetExistingNumber receives.
            if (resetAuto == true)
            {
                return true;
            }

            // ToList fixes the set before the loop writes RefPriSysNo1. A deferred query filtered
            // on an empty number would drop each item once it was given a number and shift the
            // ElementAt indices.
            var notOverridden = Items
                .Where(t => string.IsNullOrEmpty(t.RefPriSysClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefPriSysNo1))
                .Where(t => t.SystemIsOverriden == false)
                .ToList();

            for (int i = 0; i < notOverridden.Count(); i++)
            {
                notOverridden.ElementAt(i).RefPriSysNo1 = "";
                // An element with no stored entry keeps the empty value and gets a new number in
                // the Set pass.
                if (Storage.Get(notOverridden.ElementAt(i).Element, StringLookup.crr(74559), out string value))
                {
                    // A member copies its system's number and adds nothing to the cache.
                    if (notOverridden.ElementAt(i).IsMember == true)
                    {
                        notOverridden.ElementAt(i).RefPriSysNo1 = notOverridden.ElementAt(i).System.RefPriSysNo1;
                        continue;
                    }

                    notOverridden.ElementAt(i).RefPriSysNo1 = GetExistingNumber(notOverridden.ElementAt(i).Element, value, SharedParamUtil.GuidRefPriSysNo1, notOverridden.ElementAt(i).GroupRefPriSysNo1, Settings.DigitsRefPriSysNo1, resetAuto, AutoRefPriSysNo1);
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same two phases as GetAutoRefPriSysNo1, for RefPriSysNo2 and without the member
        /// shortcut.
        /// </summary>
        public bool GetAutoRefPriSysNo2(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var overridden = Items.Where(t => string.IsNullOrEmpty(t.RefPriSysClass) == false)
                .Where(t => t.SystemIsOverriden);

            for (int i = 0; i < overridden.Count(); i++)
            {
                if (int.TryParse(overridden.ElementAt(i).RefPriSysNo2, out int n))
                    CacheNewNumber(n, overridden.ElementAt(i).GroupRefPriSysNo2, AutoRefPriSysNo2);
            }

            if (Settings.IdRefPriSysNo2.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            if (resetAuto == true)
            {
                return true;
            }

            var notOverridden = Items
                .Where(t => string.IsNullOrEmpty(t.RefPriSysClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefPriSysNo2))
                .Where(t => t.SystemIsOverriden == false)
                .ToList();

            for (int i = 0; i < notOverridden.Count(); i++)
            {
                notOverridden.ElementAt(i).RefPriSysNo2 = "";
                if (Storage.Get(notOverridden.ElementAt(i).Element, StringLookup.crr(74548), out string value))
                {
                    notOverridden.ElementAt(i).RefPriSysNo2 = GetExistingNumber(notOverridden.ElementAt(i).Element, value, SharedParamUtil.GuidRefPriSysNo2, notOverridden.ElementAt(i).GroupRefPriSysNo2, Settings.DigitsRefPriSysNo2, resetAuto, AutoRefPriSysNo2);
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same two phases for RefCompTypeNo1, with ComponentTypeIsOverriden marking the
        /// items whose numbers only feed the cache.
        /// </summary>
        public bool GetAutoRefCompTypeNo1(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var overridden = Items.Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => t.ComponentTypeIsOverriden);

            for (int i = 0; i < overridden.Count(); i++)
            {
                if (int.TryParse(overridden.ElementAt(i).RefCompTypeNo1, out int n))
                    CacheNewNumber(n, overridden.ElementAt(i).GroupRefCompTypeNo1, AutoRefCompTypeNo1);
            }

            if (Settings.IdRefCompTypeNo1.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            if (resetAuto == true)
            {
                return true;
            }

            var notOverridden = Items
                .Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefCompTypeNo1))
                .Where(t => t.ComponentTypeIsOverriden == false)
                .ToList();

            for (int i = 0; i < notOverridden.Count(); i++)
            {
                notOverridden.ElementAt(i).RefCompTypeNo1 = "";
                if (Storage.Get(notOverridden.ElementAt(i).Element, StringLookup.crr(73925), out string value))
                {
                    notOverridden.ElementAt(i).RefCompTypeNo1 = GetExistingNumber(notOverridden.ElementAt(i).Element, value, SharedParamUtil.GuidRefCompTypeNo1, notOverridden.ElementAt(i).GroupRefCompTypeNo1, Settings.DigitsRefCompTypeNo1, resetAuto, AutoRefCompTypeNo1);
                }
            }
            return true;
        }
        /// <summary>
        /// The restore phase also skips items with a locked RefCompTypeNo1, which matches the
        /// filter in SetAutoRefCompTypeNo2.
        /// </summary>
        public bool GetAutoRefCompTypeNo2(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var overridden = Items.Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => t.ComponentTypeIsOverriden);

            for (int i = 0; i < overridden.Count(); i++)
            {
                if (int.TryParse(overridden.ElementAt(i).RefCompTypeNo2, out int n))
                    CacheNewNumber(n, overridden.ElementAt(i).GroupRefCompTypeNo2, AutoRefCompTypeNo2);
            }

            if (Settings.IdRefCompTypeNo2.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            if (resetAuto == true)
            {
                return true;
            }

            var notOverridden = Items
                .Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => string.IsNullOrEmpty(t.RefCompTypeNo2))
                .Where(t => t.ParameterStatus.RefCompTypeNo1Locked == false)
                .Where(t => t.ComponentTypeIsOverriden == false)
                .ToList();

            for (int i = 0; i < notOverridden.Count(); i++)
            {
                notOverridden.ElementAt(i).RefCompTypeNo2 = "";
                if (Storage.Get(notOverridden.ElementAt(i).Element, StringLookup.crr(73949), out string value))
                {
                    notOverridden.ElementAt(i).RefCompTypeNo2 = GetExistingNumber(notOverridden.ElementAt(i).Element, value, SharedParamUtil.GuidRefCompTypeNo2, notOverridden.ElementAt(i).GroupRefCompTypeNo2, Settings.DigitsRefCompTypeNo2, resetAuto, AutoRefCompTypeNo2);
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same two phases for occurrence numbers, with ComponentInstIsOverriden marking
        /// the items that only feed the cache.
        /// </summary>
        public bool GetAutoRefCompOccNo(IEnumerable<CodeStructure> Items, bool resetAuto)
        {
            var overridden = Items.Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => t.ComponentInstIsOverriden);

            for (int i = 0; i < overridden.Count(); i++)
            {
                if (int.TryParse(overridden.ElementAt(i).RefCompOccNo, out int n))
                    CacheNewNumber(n, overridden.ElementAt(i).GroupRefCompOccNo, AutoRefCompOccNo);
            }

            if (Settings.IdRefCompOccNo.Name != CodeTrackerUtils._Auto)
            {
                return true;
            }

            if (resetAuto == true)
            {
                return true;
            }

            // Unlike the other Get methods, this query does not require an empty RefCompOccNo and
            // is not turned into a list, so every non-overridden component item is cleared and
            // read again. The filter does not test RefCompOccNo, so writing it inside the loop
            // leaves the indices stable.
            var notOverridden = Items
                .Where(t => string.IsNullOrEmpty(t.RefCompClass) == false)
                .Where(t => t.ComponentInstIsOverriden == false);

            for (int i = 0; i < notOverridden.Count(); i++)
            {
                notOverridden.ElementAt(i).RefCompOccNo = "";
                if (Storage.Get(notOverridden.ElementAt(i).Element, StringLookup.crr(73933), out string value))
                {
                    notOverridden.ElementAt(i).RefCompOccNo = GetExistingNumber(notOverridden.ElementAt(i).Element, value, SharedParamUtil.GuidRefCompOccNo, notOverridden.ElementAt(i).GroupRefCompOccNo, Settings.DigitsRefCompOccNo, resetAuto, AutoRefCompOccNo);
                }
            }
            return true;
        }
        #endregion Get existing autonumber


        #region Private Helpers
        /// <summary>
        /// Gives each group its numbers: a non-itemized group shares one number, and an itemized
        /// group numbers its elements one by one. Each number goes to the item and the cache. When
        /// the element is available, it also goes to Storage as "key:number" and to the shared
        /// parameter found by guidParam. Always returns true.
        /// </summary>
        private bool SetNumbering(IEnumerable<IGrouping<string, CodeStructure>> groups, bool reset, Dictionary<string, List<int>> cache, bool itemized, int startDefault, string fieldNameEx, int padding, Guid guidParam, PropertyId propertyId)
        {
            // write or overwrite elements
            int start = startDefault;
            // Visits groups from last to first; with the ascending size order from the callers,
            // the largest group comes first.
            for (int j = groups.Count() - 1; j >= 0; j--)
            {
                IGrouping<string, CodeStructure> group = groups.ElementAt(j);
                // This is recomputed for every group, so numbers given to earlier groups in this
                // loop count as used. Numbers from every group are pooled, so a fresh group starts
                // above all of them. Example: cache {A:[3], B:[5]} gives nextFree 6.
                IEnumerable<int> usedNumbers = cache.SelectMany(t => t.Value).Distinct();
                int nextFree = start;
                // With an empty cache, nextFree stays at the current start value.
                if (usedNumbers.Any()) { nextFree = usedNumbers.Max() + 1; }

                // pre-populate the numbers here  
                if (cache.ContainsKey(group.Key))
                {
                    // A group already in the cache continues from it: non-itemized reuses its
                    // highest number so that new members match the group, while itemized starts
                    // one above it. Example: cache B:[4,5] gives 5 when not itemized and 6 when
                    // itemized.
                    start = (itemized == false) ? cache[group.Key].Max() : cache[group.Key].Max() + 1;
                }
                else if (reset == false)
                {
                    // Itemized groups new to the cache each restart at startDefault, so two such
                    // groups get the same sequence, while non-itemized ones take nextFree. When
                    // reset is true and the key is not cached, start carries over from the
                    // previous group.
                    start = (itemized == true) ? startDefault : nextFree;
                }

                // assign the rest a number
                for (int k = 0; k < group.Count(); k++)
                {
                    // Builds the stored form that GetExistingNumber splits later; for example, key
                    // S1 with number 7 becomes "S1:7".
                    string groupKey = group.Key + ":" + start.ToString();
                    // PadLeft only adds zeros: with padding 3 it turns 7 into "007" and leaves
                    // 1234 unchanged.
                    string value = start.ToString().PadLeft(padding, '0');

                    SetNumber(group.ElementAt(k), propertyId, value);
                    // Caching at once lets the nextFree pool of later groups see this number.
                    CacheNewNumber(start, group.Key, cache);
                    if (itemized == true)
                    {
                        // The counter advances for every element, written or not, so no two
                        // elements in the group share a number.
                        start += 1;
                    }

                    // An element that is not available still gets the in-memory number and the
                    // cache entry, but nothing is written to Storage or to its parameter.
                    if (SharedParameterFactory.ElementIsAvailable(group.ElementAt(k).Element, out string _))
                    {
                        Storage.Set(group.ElementAt(k).Element, fieldNameEx, groupKey);
                        var parameter = group.ElementAt(k).Element.get_Parameter(guidParam);
                        SharedParameterFactory.SetStringParameter(value, parameter, false);
                    }
                }
                // Non-itemized moves one past the number just used. This only matters when the
                // next group is not cached and reset is true, because in every other case start is
                // overwritten.
                start = (itemized == true) ? startDefault : start + 1;
            }
            return true;
        }
        /// <summary>
        /// Copies the formatted number into the field that matches propId; any other PropertyId
        /// leaves the item unchanged.
        /// </summary>
        private void SetNumber(CodeStructure item, PropertyId propId, string number)
        {
            if (propId == PropertyId.RefPriSysNo1)
            {
                item.RefPriSysNo1 = number;
            }
            else if (propId == PropertyId.RefPriSysNo2)
            {
                item.RefPriSysNo2 = number;
            }
            else if (propId == PropertyId.RefCompOccNo)
            {
                item.RefCompOccNo = number;
            }
            else if (propId == PropertyId.RefCompTypeNo1)
            {
                item.RefCompTypeNo1 = number;
            }
            else if (propId == PropertyId.RefCompTypeNo2)
            {
                item.RefCompTypeNo2 = number;
            }
        }
        /// <summary>
        /// A stored number is kept only when there is no reset and the key saved with it matches
        /// the element's current group key, so an element that moved to another group gets a new
        /// number.
        /// </summary>
        private bool UseExistingValue(bool reset, string groupKey, string value)
        {
            if (reset)
                return false;
            return groupKey.Equals(value);
        }
        /// <summary>
        /// Returns the element's current parameter value, padded again, when UseExistingValue
        /// allows it, and records that value in the cache; in every other case it returns empty and
        /// caches nothing.
        /// </summary>
        private string GetExistingNumber(Element e, string value, Guid paramGuid, string groupKey, int padding, bool reset, Dictionary<string, List<int>> cache)
        {
            string number = "";

            // The stored value is expected as "groupKey:number". Only the key part, parts[0], is
            // compared. A value with no ':' is compared whole.
            var parts = value.Split(':');

            if (UseExistingValue(reset, groupKey, parts[0]) && CodeTrackerUtils.GetNonEmptyParameterString(e.get_Parameter(paramGuid), out string parameterValue))
            {
                // Leading zeros are dropped before parsing, so "007" becomes 7 and comes back as
                // "007" with padding 3. An all-zero value trims to nothing, fails TryParse and
                // yields empty.
                parameterValue = parameterValue.TrimStart('0');
                if (int.TryParse(parameterValue, out int n))
                {
                    number = n.ToString().PadLeft(padding, '0');
                    // found existing instance of a valid number - so add the key
                    if (cache.ContainsKey(groupKey))
                    {
                        // Unlike CacheNewNumber, this adds n even when the list already holds it.
                        // SetNumbering reads the cache only through Distinct and Max, which
                        // repeats do not change.
                        cache[groupKey].Add(n);
                    }
                    else
                    {
                        cache.Add(groupKey, new List<int> { n });
                    }
                }
            }
            return number;
        }
        /// <summary>
        /// Adds n to the group's list only once and creates the list on first use.
        /// </summary>
        private void CacheNewNumber(int n, string groupKey, Dictionary<string, List<int>> cache)
        {
            if (cache.ContainsKey(groupKey))
            {
                if (cache[groupKey].Contains(n) == false)
                    cache[groupKey].Add(n);
            }
            else
            {
                cache.Add(groupKey, new List<int> { n });
            }
        }
        #endregion Private
    }
}
