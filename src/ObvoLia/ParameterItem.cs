using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// A parameter by key (-1 none, negative a built-in parameter, otherwise a parameter element
    /// id) and name, with a value and the storage type of its parameter.
    /// </summary>
    public class ParameterItem
    {
        public int ParameterKey { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public StorageType StorageType { get; set; }

        public ParameterItem(int parameterKey, string name)
        {
            ParameterKey = parameterKey;
            Name = name;
        }
    }
}
