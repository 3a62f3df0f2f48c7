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
		// Element types are left out, so only placed instances are read.
		FilteredElementCollector filteredElementCollector = new FilteredElementCollector(Doc).WhereElementIsNotElementType().WherePasses(new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories));
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();

        // The count is taken after the stopwatch starts, so its cost is part of the reported time.
        int num = filteredElementCollector.Count();

		foreach (Element item in filteredElementCollector)
		{
			if (SharedParameterFactory.GetStringValueSafe(item, IfcSharedParameters.SharedParameterGuid04, out var text))
			{
				string item2 = CodeTrackerUtils.GetFamilyAndType(item);
				// Each element adds one entry, so a list can hold the same family and type many
				// times.
				if (dictionary.ContainsKey(text))
				{
					dictionary[text].Add(item2);
				}
				else
				{
					dictionary.Add(text, new List<string> { item2 });
				}
			}
		}
        stopwatch.Stop();
        // TotalSeconds counts whole minutes too, so a scan of 75 seconds shows 75.
        var WhatIWant = (int)stopwatch.Elapsed.TotalSeconds;

        MessageBox.Show(dictionary.Keys.Count.ToString() + " unique codes found in " + WhatIWant.ToString());
    }
}
