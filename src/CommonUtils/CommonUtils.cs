namespace CommonUtils
{
    /// <summary>
    /// Named by using static directives of the commands; they call none of its members.
    /// </summary>
    public static class CommonUtils { }

    public static class ComponentUtils { }
}
