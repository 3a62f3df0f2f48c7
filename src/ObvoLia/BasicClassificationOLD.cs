/*
 * Plain data holder with eight settable string properties, four named RefPriSys… and four named
 * RefComp…; it has no logic, validation or defaults.
 */
namespace ObvoLia
{
    public class BasicClassificationOLD
    {
        public string RefPriSysLoc { get; set; }
        public string RefPriSysClass { get; set; }
        public string RefPriSysNo1 { get; set; }
        public string RefPriSysNo2 { get; set; }
        public string RefCompOccNo { get; set; }
        public string RefCompClass { get; set; }
        public string RefCompTypeNo1 { get; set; }
        public string RefCompTypeNo2 { get; set; }
    }
}
