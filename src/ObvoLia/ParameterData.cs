using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// A parameter chosen as a source: its display name and its key, which is a GUID ("D" form)
    /// for a shared parameter or an element id (negative for a built-in parameter) as text.
    /// Serialized with XmlSerializer inside the settings.
    /// </summary>
    public class ParameterData
    {
        public string Name { get; set; }
        public string ParameterKey { get; set; }
        /// <summary>
        /// True: read from the element itself; false: read from its type.
        /// </summary>
        public bool Instance { get; set; }
        /// <summary>
        /// Not stored: nothing reads it back from saved settings.
        /// </summary>
        [XmlIgnore]
        public ForgeTypeId ParameterType { get; set; }
        /// <summary>
        /// Ids of the categories the parameter is bound to.
        /// </summary>
        public List<int> Categories { get; set; } = new List<int>();

        /// <summary>
        /// True when no parameter is chosen (no key, as for the auto and none markers).
        /// </summary>
        [XmlIgnore]
        public bool NotSet => string.IsNullOrEmpty(ParameterKey);

        public ParameterData() { }

        /// <summary>
        /// Lists and combo boxes show the name.
        /// </summary>
        public override string ToString() => Name;
    }
}
