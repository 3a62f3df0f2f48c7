// Placeholder: this is NOT the hidden text of the original product. Every key gives a stand-in
// string that is the same for the same key and parses as a GUID (see DESIGN section 6).
using System;

namespace ObvoLia
{
    /// <summary>
    /// Stand-in for the missing string table: returns a GUID-shaped placeholder per key.
    /// </summary>
    public static class StringLookup
    {
        public static string crr(int key) => new Guid(key, 0, 0, new byte[8]).ToString();

        public static string Get(int key) => new Guid(key, 0, 0, new byte[8]).ToString();
    }
}
