using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObvoLia {
    /// <summary>
    /// Exposes a method to run the Code Plug-in Tracker
    /// utility. 
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdDuplicateTracker : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            using (DuplicateTrackerUI form = new DuplicateTrackerUI(commandData.Application)) {
                form.ShowDialog();
            }
            return Result.Succeeded;
        }


        /// <summary>
        /// On every false return a dialog has already been shown, and duplicates stays an empty
        /// list, not null.
        /// </summary>
        internal bool TryGetDuplicates(Document doc, Guid parameterGuid, out IEnumerable<DuplicateItem> duplicates) {
            duplicates = new List<DuplicateItem>();
            SharedParameterElement sharedParameter = SharedParameterElement.Lookup(doc, parameterGuid);
            ParameterElement parameter = sharedParameter;
            if (parameter == null) {
                // Lookup failed, this parameter is not bound to the project
                // Try to find project parameter by name in case it exists and is not bound
                // If none or several exist with that name, return false
                IEnumerable<Element> parameters = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(ParameterElement))
                    .Where(p => p.Name == "Code Category");
                // Zero or several parameters with this name are both treated as failure, because
                // it cannot be told which one to use.
                if (parameters.Count() != 1) {
                    TaskDialog.Show("Code Plug-in Tracker", Strings.TryFindProjectParameterByName_Error2);
                    return false;
                }
                // Only one "Code Category" param found. Use that.
                else {
                    parameter = parameters.First() as ParameterElement;
                }
            }
            // Make a filter for the shared parameter in current document
            ParameterValueProvider provider = new ParameterValueProvider(parameter.Id);
            // Only elements in the valid categories whose parameter value contains the plugin name
            // are collected.
            FilterStringRule rule = new FilterStringRule(provider, new FilterStringContains(), Strings.PluginName);
            ElementParameterFilter pFilter = new ElementParameterFilter(rule);
            FilteredElementCollector collector = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories))
                .WherePasses(pFilter);

            // Abort if nothing done with this parameter yet
            if (collector.Count() == 0) {
                TaskDialog.Show("Code Plug-in Tracker", Strings.BrowseByData_Error);
                return false;
            }

            IEnumerable<DuplicateItem> references = new List<DuplicateItem>();
            // A shared parameter is read by its GUID. A project parameter found by name is read by
            // its name.
            if (parameter is SharedParameterElement shared)
                references = collector.Select(x => new DuplicateItem(x, x.get_Parameter(shared.GuidValue).AsString()));
            else
                references = collector.Select(x => new DuplicateItem(x, x.LookupParameter("Code Category").AsString()));

            var values = references.Select(x => x.Value);
            var distinctValues = values.Distinct();
            // Equal counts mean every code value is unique, so there is nothing to report. For
            // example, values A, B, C give three values and three distinct ones.
            if (values.Count() == distinctValues.Count()) {
                TaskDialog.Show("Code Plug-in Tracker", Strings.BrowseByData_Error2);
                return false;
            }
            else {
                // Only groups with more than one member are kept, and all their members are
                // returned. For example, values A, A, B yield both A items and drop B.
                duplicates = references.GroupBy(x => x.Value)
                                   .Where(group => group.Count() > 1)
                                   .SelectMany(dups => dups);
            }



            return true;
        }
    }
}
