namespace ObvoLia
{
    /// <summary>
    /// The category (or filter) a settings entry is for. SelectionId is a category id, a filter
    /// element id, or -1 for none; the flags mark the special entries. Serialized with
    /// XmlSerializer inside the settings.
    /// </summary>
    public class CategoryItem
    {
        public string Name { get; set; }
        public int SelectionId { get; set; }
        public bool IsCurtainCategory { get; set; }
        public bool IsCustomCircuitCategory { get; set; }
        public bool IsPanelBoardCategory { get; set; }
        public bool IsCableTrayConduitCategory { get; set; }

        public CategoryItem() { }

        /// <summary>
        /// Combo boxes show the name.
        /// </summary>
        public override string ToString() => Name;
    }
}
