/*
 * Holds the settings of one Revit shared parameter: its name, data type, group and GUID, the
 * category ids it binds to, and flags for instance binding, editing, per-group variation and
 * visibility. The constructor sets every value, and the setters can change them later.
 */
namespace ObvoLia
{
    public class SharedProperty
    {
        public SharedProperty(string Name, Autodesk.Revit.DB.ForgeTypeId ParameterType, Autodesk.Revit.DB.ForgeTypeId ParameterGroup, System.Guid Guid, System.Collections.Generic.List<Autodesk.Revit.DB.ElementId> BindingCategoryIds = null
                    , bool Instance = true, string Description = "", bool UserModifiable = true, bool VariesAcrossGroups = true, bool HideWhenNoValue = false, bool Visible = true)
        {
            this.Name = Name;
            this.ParameterType = ParameterType;
            this.Guid = Guid;
            // If the BindingCategoryIds argument is omitted, this property is null, because the
            // constructor body runs after the initializer below and replaces its empty list.
            this.BindingCategoryIds = BindingCategoryIds;
            this.Description = Description;
            this.UserModifiable = UserModifiable;
            this.VariesAcrossGroups = VariesAcrossGroups;
            this.HideWhenNoValue = HideWhenNoValue;
            this.Visible = Visible;
            this.Instance = Instance;
            this.ParameterGroup = ParameterGroup;
        }

        /// <summary>
        /// Initializers run before the constructor body, and the single constructor assigns all
        /// eleven properties, so these defaults never survive construction.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public Autodesk.Revit.DB.ForgeTypeId ParameterType { get; set; } = Autodesk.Revit.DB.SpecTypeId.String.Text;
        public Autodesk.Revit.DB.ForgeTypeId ParameterGroup { get; set; }
        public System.Guid Guid { get; set; } = System.Guid.Empty;
        public System.Collections.Generic.List<Autodesk.Revit.DB.ElementId> BindingCategoryIds { get; set; } = new System.Collections.Generic.List<Autodesk.Revit.DB.ElementId>();
        public string Description { get; set; } = string.Empty;
        public bool UserModifiable { get; set; } = true;
        public bool HideWhenNoValue { get; set; } = false;
        public bool Visible { get; set; } = true;
        public bool VariesAcrossGroups { get; set; } = true;
        public bool Instance { get; set; } = true;
    }
}
