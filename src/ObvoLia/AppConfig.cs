namespace ObvoLia
{
    /// <summary>
    /// Names of the optional text parameters that LevelUtil reads to override or give an
    /// element's level name.
    /// </summary>
    public static class AppConfig
    {
        public static readonly string LevelAsOverride = "LevelAsOverride";
        public static readonly string HostedLevelName = "HostedLevelName";
        public static readonly string AsHostedLevel = "AsHostedLevel";
    }
}
