namespace ObvoLia
{
    /// <summary>
    /// Which rule set: component types (NS 3457) or systems (NS 3451).
    /// </summary>
    public enum SourceType
    {
        TFMComponentType,
        TFMSystem
    }
}
