namespace ObvoLia
{
    /// <summary>
    /// One entry of a code list: the code and its descriptions.
    /// </summary>
    public class CodeItem
    {
        public string Code { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
    }
}
