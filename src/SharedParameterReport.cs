/*
 * Scans the document's non-type elements in the valid categories, groups their family-and-type
 * labels by the code read from a shared parameter, and reports how many distinct codes were found
 * and how many seconds the scan took.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using ObvoLia;

internal class SharedParameterReport
{
	private Document Doc { get; set; }

	public SharedParameterReport(Document document)
	{
		Doc = document;
	}

	public void BuildParameterReport()
	{
		Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
		FilteredElementCollector filteredElementCollector = new FilteredElementCollector(Doc).WhereElementIsNotElementType().WherePasses(new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories));
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();

        int elementCount = filteredElementCollector.Count();

		foreach (Element item in filteredElementCollector)
		{
			// Elements whose parameter cannot be read as a string are skipped and do not count
			// toward any code.
			if (SharedParameterFactory.GetStringValueSafe(item, IfcSharedParameters.SharedParameterGuid04, out var systemCode))
			{
				string familyAndType = CodeTrackerUtils.GetFamilyAndType(item);
				// Elements sharing a code go into one list, so three elements with the same code
				// give one key holding three labels.
				if (dictionary.ContainsKey(systemCode))
				{
					dictionary[systemCode].Add(familyAndType);
				}
				else
				{
					dictionary.Add(systemCode, new List<string> { familyAndType });
				}
			}
		}
        stopwatch.Stop();
        // TotalSeconds counts whole minutes too, so a scan of 75 seconds shows 75.
        var seconds = (int)stopwatch.Elapsed.TotalSeconds;

        MessageBox.Show(dictionary.Keys.Count.ToString() + " unique codes found in " + seconds.ToString());
    }
}
