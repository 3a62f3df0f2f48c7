using System.Collections.Generic;

namespace ObvoLia
{
    /// <summary>
    /// The parameter pairs to copy, by index.
    /// </summary>
    public class ZoneData
    {
        public List<ParameterPair> ParameterPair { get; set; } = new List<ParameterPair>();
    }
}
