/*
 * Declares state for a partial class: cached elements, a Revit document, a shared parameter file
 * path, a group name and parameter lookups. The private properties read and write their backing
 * fields directly, and the debugger hides those fields so only the properties show.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;

internal partial class DocumentCache
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<CachedElement> items;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private Document revitDocument;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string sharedParameterFilePath;

    /// <summary>
    /// Readonly, so only a field initializer or a constructor can assign it.
    /// </summary>
    private readonly string GroupName;

    private Dictionary<string, List<string>> ParameterNamesByGroup;

    private List<SharedParameterDefinition> Parameters;

    private List<CachedElement> Items
    {
        get => this.items;
        set => this.items = value;
    }

    private Document RevitDocument
    {
        get => this.revitDocument;
        set => this.revitDocument = value;
    }

    private string SharedParameterFilePath
    {
        get => this.sharedParameterFilePath;
        set => this.sharedParameterFilePath = value;
    }
}
