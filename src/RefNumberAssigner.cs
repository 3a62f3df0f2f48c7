using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObvoLia;

/// <summary>
/// Keeps, per code kind, a dictionary from group key to the numbers already used in that group. New
/// numbers are chosen from these dictionaries, so they must be filled before numbering.
/// </summary>
internal class RefNumberAssigner
{
    #region "FIELDS"

    /// <summary>
    /// Each assigner has its own storage helper for reading and writing the codes stored on
    /// elements.
    /// </summary>
    private LocalStorageEx _codeTrackerStorage = new LocalStorageEx();
    private Dictionary<string, List<int>> _RefPriSysNo1Dict = new Dictionary<string, List<int>>();
    private Dictionary<string, List<int>> _RefPriSysNo2Dict = new Dictionary<string, List<int>>();
    private Dictionary<string, List<int>> _RefCompTypeNo1Dict = new Dictionary<string, List<int>>();
    private Dictionary<string, List<int>> _RefCompTypeNo2Dict = new Dictionary<string, List<int>>();
    private Dictionary<string, List<int>> _RefCompOccNoDict = new Dictionary<string, List<int>>();

    #endregion

    #region "PROPERTIES"

    private CodeTrackerStorageEx _ctsStorage { get; set; }

    /// <summary>
    /// RefPriSysNo1
    /// </summary>
    private Dictionary<string, List<int>> _hash_RefPriSysNo1
    {
        get { return _RefPriSysNo1Dict; }
        set { _RefPriSysNo1Dict = value; }
    }

    /// <summary>
    /// RefPriSysNo2
    /// </summary>
    private Dictionary<string, List<int>> _hash_RefPriSysNo2
    {
        get { return _RefPriSysNo2Dict; }
        set { _RefPriSysNo2Dict = value; }
    }

    /// <summary>
    /// RefCompTypeNo1
    /// </summary>
    private Dictionary<string, List<int>> _hash_RefCompTypeNo1
    {
        get { return _RefCompTypeNo1Dict; }
        set { _RefCompTypeNo1Dict = value; }
    }

    /// <summary>
    /// RefCompTypeNo2
    /// </summary>
    private Dictionary<string, List<int>> _hash_RefCompTypeNo2
    {
        get { return _RefCompTypeNo2Dict; }
        set { _RefCompTypeNo2Dict = value; }
    }

    /// <summary>
    /// RefCompOccNo
    /// </summary>
    private Dictionary<string, List<int>> _hash_RefCompOccNo
    {
        get { return _RefCompOccNoDict; }
        set { _RefCompOccNoDict = value; }
    }

    #endregion

    #region "METHODS"

    #region "CONSTRUCTORS"

    public RefNumberAssigner(Document codeDoc, CodeTrackerStorageEx codeTrackerStorage)
    {
        _ctsStorage = codeTrackerStorage;
    }

    #endregion

    /// <summary>
    /// Clears the values of all codes whose assignment is set to 'Automatic'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    public void ClearAutoRefs(IEnumerable<CodeStructure> codeStructures)
    {
        //Clear all TFM codes
        foreach (CodeStructure codeStructure in codeStructures)
        {
            //If the code assignment of 'RefPriSysNo1' is set to 'Automatic'
            if (_ctsStorage.IdRefPriSysNo1.Name == CodeTrackerUtils._Auto)
            {
                //If a number from 'RefPriSysNo1' already exists, remove it
                if (_hash_RefPriSysNo1.ContainsKey(codeStructure.GroupRefPriSysNo1))
                    _hash_RefPriSysNo1.Remove(codeStructure.GroupRefPriSysNo1);

                //Clear its value
                codeStructure.RefPriSysNo1 = string.Empty;
            }

            //If the code assignment of 'RefPriSysNo2' is set to 'Automatic'
            if (_ctsStorage.IdRefPriSysNo2.Name == CodeTrackerUtils._Auto)
            {
                //If a number from 'RefPriSysNo2' already exists, remove it
                if (_hash_RefPriSysNo2.ContainsKey(codeStructure.GroupRefPriSysNo2))
                    _hash_RefPriSysNo2.Remove(codeStructure.GroupRefPriSysNo2);

                //Clear its value, also in its system
                codeStructure.RefPriSysNo2 = string.Empty;
                // The system's own value is cleared too, because members read their value from the
                // system.
                codeStructure.System.RefPriSysNo2 = string.Empty;
            }

            //If the code assignment of 'RefCompOccNo' is set to 'Automatic'
            if (_ctsStorage.IdRefCompOccNo.Name == CodeTrackerUtils._Auto)
            {
                //If a number from 'RefCompOccNo' already exists, remove it
                if (_hash_RefCompOccNo.ContainsKey(codeStructure.GroupRefCompOccNo))
                    _hash_RefCompOccNo.Remove(codeStructure.GroupRefCompOccNo);

                //Clear its value
                codeStructure.RefCompOccNo = string.Empty;
            }

            //If the code assignment of 'RefCompTypeNo1' is set to 'Automatic'
            if (_ctsStorage.IdRefCompTypeNo1.Name == CodeTrackerUtils._Auto)
            {
                //If a number from 'RefCompTypeNo1' already exists, remove it
                if (_hash_RefCompTypeNo1.ContainsKey(codeStructure.GroupRefCompTypeNo1))
                    _hash_RefCompTypeNo1.Remove(codeStructure.GroupRefCompTypeNo1);

                //Clear its value
                codeStructure.RefCompTypeNo1 = string.Empty;
            }

            //If the code assignment of 'RefCompTypeNo2' is set to 'Automatic'
            if (_ctsStorage.IdRefCompTypeNo2.Name == CodeTrackerUtils._Auto)
            {
                //If a number from 'RefCompTypeNo2' already exists, remove it
                if (_hash_RefCompTypeNo2.ContainsKey(codeStructure.GroupRefCompTypeNo2))
                    _hash_RefCompTypeNo2.Remove(codeStructure.GroupRefCompTypeNo2);

                //Clear its value
                codeStructure.RefCompTypeNo2 = string.Empty;
            }
        }
    }




    /// <summary>
    /// Removes the numbers of the given group when the numbering is reinitiated.
    /// </summary>
    /// <param name="hash">Numbers assigned per group.</param>
    /// <param name="codeStructure">Structure of code.</param>
    /// <param name="groupIdentityCode">ID of code group.</param>
    /// <param name="reinitiate">Indicates whether to reset the numbering from the same initial value.</param>
    private void TFMCodesReset(Dictionary<string, List<int>> hash, CodeStructure codeStructure, string groupIdentityCode, bool reinitiate)
    {
        //If the numbering is not reinitiated...
        if (!reinitiate)
            return;

        //If the given identity code already exists, remove it from the list
        if (hash.ContainsKey(groupIdentityCode))
            hash.Remove(groupIdentityCode);
    }




    /// <summary>
    /// Assigns the values of 'RefPriSysNo1' and 'RefPriSysNo2'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiate">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>False if any of the assignments failed.</returns>
    public bool AssignPriSysNoValues(IEnumerable<CodeStructure> codeStructures, bool reinitiate)
    {
        // The first failure stops the chain, so RefPriSysNo2 is not processed when RefPriSysNo1
        // fails.
        if (!AssignPriSysNo1Values(codeStructures, reinitiate))
            return false;

        if (!AssignPriSysNo2Values(codeStructures, reinitiate))
            return false;

        return true;
    }




    /// <summary>
    /// Numbers the groups of 'RefPriSysNo1' and 'RefPriSysNo2'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiate">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>False if any of the numberings failed.</returns>
    public bool NumberPriSysNoGroups(IEnumerable<CodeStructure> codeStructures, bool reinitiate)
    {
        // NumberGroups reads the hash that the Assign methods fill, so numbering placed after
        // assignment continues above the recovered numbers.
        if (!NumberPriSysNo1Groups(codeStructures, reinitiate))
            return false;

        if (!NumberPriSysNo2Groups(codeStructures, reinitiate))
            return false;

        return true;
    }




    /// <summary>
    /// Assigns the values of 'RefCompOccNo', 'RefCompTypeNo1' and 'RefCompTypeNo2'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiate">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>False if any of the assignments failed.</returns>
    public bool AssignCompValues(IEnumerable<CodeStructure> codeStructures, bool reinitiate)
    {
        // Components are processed in the order occurrence, type 1, type 2, and the first failure
        // stops the rest.
        if (!AssignCompOccNoValues(codeStructures, reinitiate))
            return false;

        if (!AssignCompTypeNo1Values(codeStructures, reinitiate))
            return false;

        if (!AssignCompTypeNo2Values(codeStructures, reinitiate))
            return false;

        return true;
    }




    /// <summary>
    /// Numbers the groups of 'RefCompTypeNo1' and 'RefCompTypeNo2'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiate">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>False if any of the numberings failed.</returns>
    public bool NumberCompTypeGroups(IEnumerable<CodeStructure> codeStructures, bool reinitiate)
    {
        // The first failure stops the chain, so type 2 is not numbered when type 1 fails.
        if (!NumberCompTypeNo1Groups(codeStructures, reinitiate))
            return false;

        if (!NumberCompTypeNo2Groups(codeStructures, reinitiate))
            return false;

        return true;
    }




    /// <summary>
    /// Numbers the groups of code structures without a value of 'RefPriSysNo1'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefPriSysNo1">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the numbering succeeded.</returns>
    private bool NumberPriSysNo1Groups(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefPriSysNo1)
    {
        //If the code assignment of 'RefPriSysNo1' is not set to 'Automatic', there is nothing to number
        if (_ctsStorage.IdRefPriSysNo1.Name != CodeTrackerUtils._Auto)
            return true;

        //Store the code structures without its value of 'RefPriSysNo1'
        IEnumerable<IGrouping<string, CodeStructure>> codeStructures_WithoutValue =
            codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefPriSysClass))
            .Where(x => string.IsNullOrEmpty(x.RefPriSysNo1))
            .GroupBy(y => y.GroupRefPriSysNo1);

        //Sort the groups of code structures according to their frequency in the list, starting first with the most frequent one
        if (!_ctsStorage.ItemizeRefPriSysNo1)
            codeStructures_WithoutValue =
                codeStructures_WithoutValue.OrderBy(x => x.Count());

        // Only structures with a system class and no RefPriSysNo1 yet are numbered. Structures are
        // grouped by their group key.
        return NumberGroups(codeStructures_WithoutValue, reinitiateRefPriSysNo1, _hash_RefPriSysNo1, _ctsStorage.ItemizeRefPriSysNo1, _ctsStorage.StartInRefPriSysNo1, StringLookup.crr(74559), _ctsStorage.DigitsRefPriSysNo1, IfcSharedParameters.SharedParameterGuid05, PropertyId.RefPriSysNo1);
    }




    /// <summary>
    /// Numbers the groups of code structures without a value of 'RefPriSysNo2'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefPriSysNo2">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the numbering succeeded.</returns>
    public bool NumberPriSysNo2Groups(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefPriSysNo2)
    {
        //If the code assignment of 'RefPriSysNo2' is not set to 'Automatic', there is nothing to number
        if (_ctsStorage.IdRefPriSysNo2.Name != CodeTrackerUtils._Auto)
            return true;

        //Store the code structures without its value of 'RefPriSysNo2'
        IEnumerable<IGrouping<string, CodeStructure>> codeStructures_WithoutValue =
            codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefPriSysClass))
            .Where(x => string.IsNullOrEmpty(x.RefPriSysNo2))
            .GroupBy(y => y.GroupRefPriSysNo2);

        //Sort the groups of code structures according to their frequency in the list, starting first with the most frequent one
        if (!_ctsStorage.ItemizeRefPriSysNo2)
            codeStructures_WithoutValue =
                codeStructures_WithoutValue.OrderBy(x => x.Count());

        return NumberGroups(codeStructures_WithoutValue, reinitiateRefPriSysNo2, _hash_RefPriSysNo2, _ctsStorage.ItemizeRefPriSysNo2, _ctsStorage.StartInRefPriSysNo2, StringLookup.crr(74548), _ctsStorage.DigitsRefPriSysNo2, IfcSharedParameters.SharedParameterGuid06, PropertyId.RefPriSysNo2);
    }




    /// <summary>
    /// Numbers the groups of code structures without a value of 'RefCompTypeNo1'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefCompTypeNo1">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the numbering succeeded.</returns>
    private bool NumberCompTypeNo1Groups(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefCompTypeNo1)
    {
        //If the code assignment of 'RefCompTypeNo1' is not set to 'Automatic', there is nothing to number
        if (_ctsStorage.IdRefCompTypeNo1.Name != CodeTrackerUtils._Auto)
            return true;

        //Store the code structures without its value of 'RefCompTypeNo1'
        IEnumerable<IGrouping<string, CodeStructure>> codeStructures_WithoutValue =
            codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => string.IsNullOrEmpty(x.RefCompTypeNo1))
            .GroupBy(y => y.GroupRefCompTypeNo1);

        //Sort the groups of code structures according to their frequency in the list, starting first with the most frequent one
        if (!_ctsStorage.ItemizeRefCompTypeNo1)
            codeStructures_WithoutValue =
                codeStructures_WithoutValue.OrderBy(x => x.Count());

        return NumberGroups(codeStructures_WithoutValue, reinitiateRefCompTypeNo1, _hash_RefCompTypeNo1, _ctsStorage.ItemizeRefCompTypeNo1, _ctsStorage.StartInRefCompTypeNo1, StringLookup.crr(73925), _ctsStorage.DigitsRefCompTypeNo1, IfcSharedParameters.SharedParameterGuid09, PropertyId.RefCompTypeNo1);
    }




    /// <summary>
    /// Numbers the groups of code structures without a value of 'RefCompTypeNo2'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefCompTypeNo2">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the numbering succeeded.</returns>
    private bool NumberCompTypeNo2Groups(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefCompTypeNo2)
    {
        //If the code assignment of 'RefCompTypeNo2' is not set to 'Automatic', there is nothing to number
        if (_ctsStorage.IdRefCompTypeNo2.Name != CodeTrackerUtils._Auto)
            return true;

        //Store the code structures without its value of 'RefCompTypeNo2'
        IEnumerable<IGrouping<string, CodeStructure>> codeStructures_WithoutValue =
            codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => string.IsNullOrEmpty(x.RefCompTypeNo2))
            .GroupBy(y => y.GroupRefCompTypeNo2);

        //Sort the groups of code structures according to their frequency in the list, starting first with the most frequent one
        if (!_ctsStorage.ItemizeRefCompTypeNo2)
            codeStructures_WithoutValue =
                codeStructures_WithoutValue.OrderBy(x => x.Count());

        return NumberGroups(codeStructures_WithoutValue, reinitiateRefCompTypeNo2, _hash_RefCompTypeNo2, _ctsStorage.ItemizeRefCompTypeNo2, _ctsStorage.StartInRefCompTypeNo2, StringLookup.crr(73949), _ctsStorage.DigitsRefCompTypeNo2, IfcSharedParameters.SharedParameterGuid10, PropertyId.RefCompTypeNo2);
    }




    /// <summary>
    /// Numbers the groups of code structures without a value of 'RefCompOccNo'.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefCompOccNo">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the numbering succeeded.</returns>
    public bool NumberCompOccNoGroups(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefCompOccNo)
    {
        //If the code assignment of 'RefCompOccNo' is not set to 'Automatic', there is nothing to number
        if (_ctsStorage.IdRefCompOccNo.Name != CodeTrackerUtils._Auto)
            return true;

        //Store the code structures without its value of 'RefCompOccNo'
        IEnumerable<IGrouping<string, CodeStructure>> codeStructures_WithoutValue =
            codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => string.IsNullOrEmpty(x.RefCompOccNo))
            .GroupBy(y => y.GroupRefCompOccNo);

        //Sort the groups of code structures according to their frequency in the list, starting first with the most frequent one
        if (!_ctsStorage.ItemizeRefCompOccNo)
            codeStructures_WithoutValue =
                codeStructures_WithoutValue.OrderBy(x => x.Count());

        // Only structures with a component class and no RefCompOccNo yet are numbered.
        return NumberGroups(codeStructures_WithoutValue, reinitiateRefCompOccNo, _hash_RefCompOccNo, _ctsStorage.ItemizeRefCompOccNo, _ctsStorage.StartInRefCompOccNo, StringLookup.crr(73933), _ctsStorage.DigitsRefCompOccNo, IfcSharedParameters.SharedParameterGuid08, PropertyId.RefCompOccNo);
    }




    /// <summary>
    /// Registers the overridden values of 'RefPriSysNo1' and recovers the other values from the stored codes.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefPriSysNo1">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the assignment succeeded.</returns>
    public bool AssignPriSysNo1Values(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefPriSysNo1)
    {
        IEnumerable<CodeStructure> codeStructures_WithValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefPriSysClass))
            .Where(x => x.SystemIsOverriden);

        foreach (CodeStructure codeStructure in codeStructures_WithValue)
        {
            int number;
            // Only overridden values that parse as integers are registered. An empty or
            // non-numeric override is ignored and reserves no number.
            if (int.TryParse(codeStructure.RefPriSysNo1, out number))
                AddNumberToHash(number, codeStructure.GroupRefPriSysNo1, _hash_RefPriSysNo1);
        }

        // The overridden numbers are registered even when assignment is not automatic, so later
        // automatic numbering in the same run skips them.
        if (_ctsStorage.IdRefPriSysNo1.Name != CodeTrackerUtils._Auto)
            return true;

        // When reinitiating, no stored numbers are recovered. The elements keep whatever value
        // they had until the numbering step fills the empty ones.
        if (reinitiateRefPriSysNo1)
            return true;

        IEnumerable<CodeStructure> codeStructures_WithoutValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefPriSysClass))
            .Where(x => !x.SystemIsOverriden);

        // The filter does not read RefPriSysNo1, so setting it inside the loop does not shift the
        // indices that ElementAt re-enumerates.
        for (int i = 0; i < codeStructures_WithoutValue.Count(); i++)
        {
            // The value is cleared first, so an element without a stored code, or with one from
            // another group, ends up empty and is picked up by the numbering step.
            codeStructures_WithoutValue.ElementAt(i).RefPriSysNo1 = "";

            string groupIdCode;
            if (_codeTrackerStorage.Get(
                codeStructures_WithoutValue.ElementAt(i).Element,
                StringLookup.crr(74559),
                out groupIdCode))
            {
                // A member takes the number of its system instead of one recovered from its own
                // parameter, and does not add to the hash.
                if (codeStructures_WithoutValue.ElementAt(i).IsMember)
                {
                    codeStructures_WithoutValue.ElementAt(i).RefPriSysNo1 = codeStructures_WithoutValue.ElementAt(i).System.RefPriSysNo1;
                    continue;
                }

                // The recovered number is also added to the hash under the group, so new numbers
                // continue after it.
                codeStructures_WithoutValue.ElementAt(i).RefPriSysNo1 =
                    CreateNumber(
                        codeStructures_WithoutValue.ElementAt(i).Element,
                        groupIdCode,
                        IfcSharedParameters.SharedParameterGuid05,
                        codeStructures_WithoutValue.ElementAt(i).GroupRefPriSysNo1,
                        _ctsStorage.DigitsRefPriSysNo1,
                        reinitiateRefPriSysNo1,
                        _hash_RefPriSysNo1);
            }
        }

        return true;
    }




    /// <summary>
    /// Registers the overridden values of 'RefPriSysNo2' and recovers the other values from the stored codes.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefPriSysNo2">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the assignment succeeded.</returns>
    public bool AssignPriSysNo2Values(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefPriSysNo2)
    {
        IEnumerable<CodeStructure> codeStructures_WithValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefPriSysClass))
            .Where(x => x.SystemIsOverriden);

        for (int i = 0; i < codeStructures_WithValue.Count(); i++)
        {
            int number;
            if (int.TryParse(codeStructures_WithValue.ElementAt(i).RefPriSysNo2, out number))
                AddNumberToHash(number, codeStructures_WithValue.ElementAt(i).GroupRefPriSysNo2, _hash_RefPriSysNo2);
        }

        if (_ctsStorage.IdRefPriSysNo2.Name != CodeTrackerUtils._Auto)
            return true;

        if (reinitiateRefPriSysNo2)
            return true;

        IEnumerable<CodeStructure> codeStructures_WithoutValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefPriSysClass))
            .Where(x => !x.SystemIsOverriden);

        for (int i = 0; i < codeStructures_WithoutValue.Count(); i++)
        {
            // The value is cleared first, so an element whose stored code does not match stays
            // empty and is numbered later.
            codeStructures_WithoutValue.ElementAt(i).RefPriSysNo2 = "";

            string groupIdCode;
            if (_codeTrackerStorage.Get(
                codeStructures_WithoutValue.ElementAt(i).Element,
                StringLookup.crr(74548),
                out groupIdCode))
            {
                codeStructures_WithoutValue.ElementAt(i).RefPriSysNo2 =
                    CreateNumber(
                        codeStructures_WithoutValue.ElementAt(i).Element,
                        groupIdCode,
                        IfcSharedParameters.SharedParameterGuid06,
                        codeStructures_WithoutValue.ElementAt(i).GroupRefPriSysNo2,
                        _ctsStorage.DigitsRefPriSysNo2,
                        reinitiateRefPriSysNo2,
                        _hash_RefPriSysNo2);
            }
        }

        return true;
    }




    /// <summary>
    /// Registers the overridden values of 'RefCompTypeNo1' and recovers the other values from the stored codes.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefCtNo1">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the assignment succeeded.</returns>
    public bool AssignCompTypeNo1Values(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefCtNo1)
    {
        IEnumerable<CodeStructure> codeStructures_WithValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => x.ComponentTypeIsOverriden);

        for (int i = 0; i < codeStructures_WithValue.Count(); i++)
        {
            int number;
            if (int.TryParse(codeStructures_WithValue.ElementAt(i).RefCompTypeNo1, out number))
                AddNumberToHash(number, codeStructures_WithValue.ElementAt(i).GroupRefCompTypeNo1, _hash_RefCompTypeNo1);
        }

        if (_ctsStorage.IdRefCompTypeNo1.Name != CodeTrackerUtils._Auto)
            return true;

        if (reinitiateRefCtNo1)
            return true;

        IEnumerable<CodeStructure> codeStructures_WithoutValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => !x.ComponentTypeIsOverriden);

        for (int i = 0; i < codeStructures_WithoutValue.Count(); i++)
        {
            // The value is cleared first, so an element whose stored code does not match stays
            // empty and is numbered later.
            codeStructures_WithoutValue.ElementAt(i).RefCompTypeNo1 = "";

            string groupIdCode;
            if (_codeTrackerStorage.Get(
                codeStructures_WithoutValue.ElementAt(i).Element,
                StringLookup.crr(73925),
                out groupIdCode))
            {
                codeStructures_WithoutValue.ElementAt(i).RefCompTypeNo1 =
                    CreateNumber(
                        codeStructures_WithoutValue.ElementAt(i).Element,
                        groupIdCode,
                        IfcSharedParameters.SharedParameterGuid09,
                        codeStructures_WithoutValue.ElementAt(i).GroupRefCompTypeNo1,
                        _ctsStorage.DigitsRefCompTypeNo1,
                        reinitiateRefCtNo1,
                        _hash_RefCompTypeNo1);
            }
        }

        return true;
    }




    /// <summary>
    /// Registers the overridden values of 'RefCompTypeNo2' and recovers the other values from the stored codes.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefCompTypeNo2">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the assignment succeeded.</returns>
    public bool AssignCompTypeNo2Values(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefCompTypeNo2)
    {
        IEnumerable<CodeStructure> codeStructures_WithValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => x.ComponentTypeIsOverriden);

        for (int i = 0; i < codeStructures_WithValue.Count(); i++)
        {
            int number;
            if (int.TryParse(codeStructures_WithValue.ElementAt(i).RefCompTypeNo2, out number))
                AddNumberToHash(number, codeStructures_WithValue.ElementAt(i).GroupRefCompTypeNo2, _hash_RefCompTypeNo2);
        }

        if (_ctsStorage.IdRefCompTypeNo2.Name != CodeTrackerUtils._Auto)
            return true;

        if (reinitiateRefCompTypeNo2)
            return true;

        IEnumerable<CodeStructure> codeStructures_WithoutValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => !x.ComponentTypeIsOverriden);

        for (int i = 0; i < codeStructures_WithoutValue.Count(); i++)
        {
            // The value is cleared first, so an element whose stored code does not match stays
            // empty and is numbered later.
            codeStructures_WithoutValue.ElementAt(i).RefCompTypeNo2 = "";

            string groupIdCode;
            if (_codeTrackerStorage.Get(
                codeStructures_WithoutValue.ElementAt(i).Element,
                StringLookup.crr(73949),
                out groupIdCode))
            {
                codeStructures_WithoutValue.ElementAt(i).RefCompTypeNo2 =
                    CreateNumber(
                        codeStructures_WithoutValue.ElementAt(i).Element,
                        groupIdCode,
                        IfcSharedParameters.SharedParameterGuid10,
                        codeStructures_WithoutValue.ElementAt(i).GroupRefCompTypeNo2,
                        _ctsStorage.DigitsRefCompTypeNo2,
                        reinitiateRefCompTypeNo2,
                        _hash_RefCompTypeNo2);
            }
        }

        return true;
    }




    /// <summary>
    /// Registers the overridden values of 'RefCompOccNo' and recovers the other values from the stored codes.
    /// </summary>
    /// <param name="codeStructures">List of structures of codes.</param>
    /// <param name="reinitiateRefCompOccNo">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <returns>True if the assignment succeeded.</returns>
    public bool AssignCompOccNoValues(IEnumerable<CodeStructure> codeStructures, bool reinitiateRefCompOccNo)
    {
        IEnumerable<CodeStructure> codeStructures_WithValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => x.ComponentInstIsOverriden);

        for (int i = 0; i < codeStructures_WithValue.Count(); i++)
        {
            int number;
            if (int.TryParse(codeStructures_WithValue.ElementAt(i).RefCompOccNo, out number))
                AddNumberToHash(number, codeStructures_WithValue.ElementAt(i).GroupRefCompOccNo, _hash_RefCompOccNo);
        }

        if (_ctsStorage.IdRefCompOccNo.Name != CodeTrackerUtils._Auto)
            return true;

        if (reinitiateRefCompOccNo)
            return true;

        IEnumerable<CodeStructure> codeStructures_WithoutValue = codeStructures
            .Where(x => !string.IsNullOrEmpty(x.RefCompClass))
            .Where(x => !x.ComponentInstIsOverriden);

        for (int i = 0; i < codeStructures_WithoutValue.Count(); i++)
        {
            // The value is cleared first, so an element whose stored code does not match stays
            // empty and is numbered later.
            codeStructures_WithoutValue.ElementAt(i).RefCompOccNo = "";

            string groupIdCode;
            if (_codeTrackerStorage.Get(
                codeStructures_WithoutValue.ElementAt(i).Element,
                StringLookup.crr(73933),
                out groupIdCode))
            {
                codeStructures_WithoutValue.ElementAt(i).RefCompOccNo =
                    CreateNumber(
                        codeStructures_WithoutValue.ElementAt(i).Element,
                        groupIdCode,
                        IfcSharedParameters.SharedParameterGuid08,
                        codeStructures_WithoutValue.ElementAt(i).GroupRefCompOccNo,
                        _ctsStorage.DigitsRefCompOccNo,
                        reinitiateRefCompOccNo,
                        _hash_RefCompOccNo);
            }
        }

        return true;
    }




    /// <summary>
    /// Assigns a number to every element of the given groups and writes it to the element.
    /// </summary>
    /// <param name="groups">Groups of structures of codes.</param>
    /// <param name="reinitiate">Indicates whether to reset the numbering of codes from the same initial number.</param>
    /// <param name="hash">Numbers assigned per group.</param>
    /// <param name="itemize">Indicates whether every element of a group gets its own number.</param>
    /// <param name="start">Initial number.</param>
    /// <param name="idItem">Key under which the code is stored in the element.</param>
    /// <param name="digits">Number of digits of the number.</param>
    /// <param name="parNumber">Shared parameter that receives the number.</param>
    /// <param name="type">Property of the code structure that receives the number.</param>
    /// <returns>True when the numbering is done.</returns>
    private bool NumberGroups(IEnumerable<IGrouping<string, CodeStructure>> groups, bool reinitiate, Dictionary<string, List<int>> hash, bool itemize, int start, string idItem, int digits, Guid parNumber, PropertyId type)
    {
        //Store the initial value of 'start'
        int oldStart = start;

        // Groups are numbered from the last to the first. With the ascending OrderBy the callers use,
        // the largest group therefore gets the lowest new number.
        for (int i = groups.Count() - 1; i >= 0; i--)
        {
            //Obtain the element group
            IGrouping<string, CodeStructure> grouping = groups.ElementAt(i);

            //Obtain a list of all distinct numbers assigned to the elements
            IEnumerable<int> usedNumbers =
                hash.SelectMany(x => x.Value).Distinct();

            //Next free number, by default the current one
            int startPosition = start;

            //If there is any number in the list...
            if (usedNumbers.Any())
                startPosition = usedNumbers.Max() + 1;

            //If the given identity code already exists...
            if (hash.ContainsKey(grouping.Key))
                start =
                    !itemize ?
                        hash[grouping.Key].Max() :
                        hash[grouping.Key].Max() + 1;
            else if (!reinitiate)
                start =
                    itemize ?
                        oldStart :
                        startPosition;


            //For each element code, create a TFM code...
            for (int j = 0; j < grouping.Count(); j++)
            {
                //Code identification
                string code =
                    $"{grouping.Key}{StringLookup.crr(25369)}{start.ToString()}";

                //Normalized code
                string normalizedCode =
                    start.ToString().PadLeft(digits, '0');

                //Set the given property with the TFM code
                SetElementCode(
                    grouping.ElementAt(j),
                    type,
                    normalizedCode);

                //Create the list of numbers with the ones existing
                AddNumberToHash(start, grouping.Key, hash);

                //If the group code is to be itemized...
                if (itemize)
                    start += 1;

                //Check if its parameter is available and bound to each element
                string errorMessage;

                // The number is already in the code structure and in the hash at this point. An
                // element whose parameter is unavailable still uses up its number but keeps no
                // stored code or parameter value.
                if (!SharedParameterFactory.ElementIsAvailable(grouping.ElementAt(j).Element, out errorMessage))
                    continue;

                //Set the information of the element with the TFM code
                _codeTrackerStorage.Set(
                    grouping.ElementAt(j).Element,
                    idItem,
                    code);

                //Associate the element to the given TFM code
                Parameter parameter = grouping.ElementAt(j).Element.get_Parameter(parNumber);
                SharedParameterFactory.SetStringParameter(normalizedCode, parameter, false);
            } //: closes 'for (int j = 0; j < grouping.Count(); j++)'


            //If the code number is itemized, start again from the initial number; otherwise continue with the next one
            start = itemize ? oldStart : start + 1;

        } //: closes 'for (int i = groups.Count() - 1; i >= 0; i--)'


        return true;
    }




    /// <summary>
    /// Property kinds not listed leave the structure unchanged.
    /// </summary>
    private void SetElementCode(CodeStructure codeStructure, PropertyId propertyId, string val)
    {
        switch (propertyId)
        {
            case PropertyId.RefPriSysNo1:
                codeStructure.RefPriSysNo1 = val;
                break;
            case PropertyId.RefPriSysNo2:
                codeStructure.RefPriSysNo2 = val;
                break;
            case PropertyId.RefCompOccNo:
                codeStructure.RefCompOccNo = val;
                break;
            case PropertyId.RefCompTypeNo1:
                codeStructure.RefCompTypeNo1 = val;
                break;
            case PropertyId.RefCompTypeNo2:
                codeStructure.RefCompTypeNo2 = val;
                break;
        }

    }

    /// <summary>
    /// True when the stored code belongs to the given group and the numbering is not reinitiated.
    /// </summary>
    /// <param name="reinitiate"></param>
    /// <param name="groupKey"></param>
    /// <param name="storedGroup"></param>
    /// <returns></returns>
    private bool UseExistingCode(bool reinitiate, string groupKey, string storedGroup)
    {
        // Variable numbering never matches. Otherwise the group key must equal the stored group
        // exactly, case included.
        return reinitiate ? false : groupKey.Equals(storedGroup);
    }

    /// <summary>
    /// Returns the existing number of the item if its stored code belongs to the given group.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="code"></param>
    /// <param name="parameterGuid"></param>
    /// <param name="groupKey"></param>
    /// <param name="digits"></param>
    /// <param name="reinitiate"></param>
    /// <param name="hash"></param>
    /// <returns></returns>
    private string CreateNumber(Element element, string code, Guid parameterGuid, string groupKey, int digits, bool reinitiate, Dictionary<string, List<int>> hash)
    {
        string result = string.Empty;

        // The stored code is expected as group key, then ':', then the rest. Only the part before
        // the first ':' is compared with the group.
        string[] codeParts = code.Split(':');

        //Only a code of the same group is accepted
        if (!UseExistingCode(reinitiate, groupKey, codeParts[0]))
            return result;

        //Get the existing code value for
        Parameter parameter = element.get_Parameter(parameterGuid);

        string storedNumber;
        if (!CodeTrackerUtils.GetNonEmptyParameterString(parameter, out storedNumber))
            return result;

        //Number conformation as a SharedParameter to the element
        storedNumber = storedNumber.TrimStart(new char[1] { '0' });

        //Numbering Conformation as an Integer
        int number;
        if (int.TryParse(storedNumber, out number))
        {
            //Set the numbering in its respective string format with its respective zero-cut left side
            result = number.ToString().PadLeft(digits, '0');

            //Add the existing numbers string if it is not available
            if (hash.ContainsKey(groupKey))
                hash[groupKey].Add(number);
            else
                hash.Add(groupKey, new List<int>() { number });
        }

        return result;
    }




    /// <summary>
    /// Adds the number to the hash dictionary
    /// </summary>
    /// <param name="number">The numeric that is to be added to the hash dictionary</param>
    /// <param name="group">The group associated to the numeric that is to be added to the hash dictionary</param>
    /// <param name="hash">The hash dictionary</param>
    private void AddNumberToHash(int number, string group, Dictionary<string, List<int>> hash)
    {
        //If the given group code already exists...
        if (hash.ContainsKey(group))
        {
            //Include new number to its container
            if (!hash[group].Contains(number))
                hash[group].Add(number);

            return;
        }

        //Otherwise, add new element
        hash.Add(group, new List<int>() { number });
    }

    #endregion
}
