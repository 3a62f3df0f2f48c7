using Autodesk.Revit.DB;

namespace ObvoLia {
    /// <summary>
    /// An element and the value of the reference parameter that is checked for duplicates.
    /// </summary>
    public class DuplicateItem {
        public DuplicateItem(Element element, string value) {
            Element = element;
            Value = value;
        }

        public Element Element { get; }
        public string Value { get; }
    }
}
