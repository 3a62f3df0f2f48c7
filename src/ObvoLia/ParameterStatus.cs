/*
 * Holds ten lock flags as a plain data object, one for each reference or IFC parameter. Every flag
 * starts as false and can be copied as a group.
 */
namespace ObvoLia
{
    /// <summary>
    /// All flags are independent, settable booleans with no checks between them.
    /// </summary>
    public class ParameterStatus
    {
        public bool RefPriSysCompLocked { get; set; } = false;
        public bool RefPriSysClassLocked { get; set; } = false;
        public bool RefPriSysNo1Locked { get; set; } = false;
        public bool RefPriSysNo2Locked { get; set; } = false;
        public bool RefCompClass2bLocked { get; set; } = false;
        public bool RefCompClassLocked { get; set; } = false;
        public bool RefCompTypeNo1Locked { get; set; } = false;
        public bool RefCompTypeNo2Locked { get; set; } = false;
        public bool RefCompOccNoLocked { get; set; } = false;
        public bool IfcLocked { get; set; } = false;

        public ParameterStatus() { }

        /// <summary>
        /// Copies each of the ten flags one by one, so later changes to either object do not affect
        /// the other; passing null throws a NullReferenceException on the first read.
        /// </summary>
        public ParameterStatus(ParameterStatus item)
        {
            this.RefPriSysCompLocked = item.RefPriSysCompLocked;
            this.RefPriSysClassLocked = item.RefPriSysClassLocked;
            this.RefPriSysNo1Locked = item.RefPriSysNo1Locked;
            this.RefPriSysNo2Locked = item.RefPriSysNo2Locked;
            this.RefCompClass2bLocked = item.RefCompClass2bLocked;
            this.RefCompClassLocked = item.RefCompClassLocked;
            this.RefCompTypeNo1Locked = item.RefCompTypeNo1Locked;
            this.RefCompTypeNo2Locked = item.RefCompTypeNo2Locked;
            this.RefCompOccNoLocked = item.RefCompOccNoLocked;
            this.IfcLocked = item.IfcLocked;
        }
    }
}
