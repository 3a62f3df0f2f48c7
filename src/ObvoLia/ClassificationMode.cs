namespace ObvoLia
{
    /// <summary>
    /// Which detection classifies elements: built-in only, rule sets only, or both (Ludicrous).
    /// </summary>
    public enum ClassificationMode
    {
        BuiltInOnly,
        RuleSetsOnly,
        Ludicrous
    }
}
