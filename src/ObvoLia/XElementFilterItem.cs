/*
 * Holds a Revit element's name and numeric id; ToString returns the name for display, and a
 * name-only item keeps id 0.
 */
using Autodesk.Revit.DB;

namespace ObvoLia
{
    /// <summary>
    /// 截面过滤器的独立类
    /// </summary>
    internal class XElementFilterItem
    {
        public string Name { get; set; }

        public long ParameterFilterElementId { get;  set; }
        public XElementFilterItem(Element element)
        {
            this.ParameterFilterElementId = element.Id.Value;
            this.Name = element.Name;
        }

        /// <summary>
        /// ParameterFilterElementId stays at its default, 0.
        /// </summary>
        public XElementFilterItem(string name)
        {
            this.Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
