/*
 * Fixed English texts for messages, captions and a transaction group name, held as static readonly
 * fields that are read by name.
 */
namespace ObvoLia
{
    /// <summary>
    /// User interface texts (plain English, made from the member names).
    /// </summary>
    public static class AsString
    {
        public static readonly string CndSourceSettings_Message_CodeTracker = "Close the Code Tracker first";
        public static readonly string CndSourceSettings_TransactionGroupName = "Source settings";
        public static readonly string MasterEngDt_MessageBox_UpgraderRequired_Header = "Upgrade required";
        public static readonly string MasterEngDt_MessageBox_UpgraderRequired_Content = "An upgrade is required to continue";
        /// <summary>
        /// Each _Header field goes with the _Content field of the same prefix.
        /// </summary>
        public static readonly string MsEB_Header_AutoUpdaterHasExpired = "Auto updater has expired";
        public static readonly string MsEB_Content_AutoUpdaterHasExpired = "The auto updater has expired";
    }
}
