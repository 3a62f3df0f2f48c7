namespace ObvoLia
{
    /// <summary>
    /// Plug-in texts (plain English, made from the member names).
    /// </summary>
    public static class Strings
    {
        // The mark that every reference string the tracker writes carries (CodeTrackerUtils.CreateRefString).
        public static readonly string PluginName = "=";
        public static readonly string BrowseByData_Error = "No data to browse yet";
        public static readonly string BrowseByData_Error2 = "No duplicate data found";
        public static readonly string TryFindProjectParameterByName_Error2 = "Project parameter could not be found by name";
    }
}
