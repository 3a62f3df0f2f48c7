namespace ObvoLia
{
    /// <summary>
    /// The reference properties of a code, in the order of their shared parameters.
    /// </summary>
    public enum PropertyId
    {
        RefPriSysLoc,
        RefPriSysComp,
        RefPriSysClass,
        RefPriSysNo1,
        RefPriSysNo2,
        RefCompClass,
        RefCompOccNo,
        RefCompTypeNo1,
        RefCompTypeNo2
    }
}
