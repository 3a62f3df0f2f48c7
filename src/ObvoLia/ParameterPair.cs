namespace ObvoLia
{
    /// <summary>
    /// A source parameter whose value is copied to a target parameter.
    /// </summary>
    public class ParameterPair
    {
        public ParameterItem Source { get; set; }
        public ParameterItem Target { get; set; }
    }
}
