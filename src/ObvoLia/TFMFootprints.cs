/*
 * Scans the Revit document for element instances in the tracked categories, groups each one's
 * family-and-type string under its system-class shared parameter value, and reports how many
 * distinct classes it found and how long the scan took.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace ObvoLia
{
    internal class TFMFootprints
    {
        private Document Doc { get; set; }
        public TFMFootprints(Document doc)
        {
            Doc = doc;
        }

        public void FootPrintAsRuleset()
        {
            // Keyed by system class; a list keeps repeats, so two instances of the same family and
            // type add the same string twice.
            Dictionary<string, List<string>> refRuleLibrary = new Dictionary<string, List<string>>();
            FilteredElementCollector collector =
                new FilteredElementCollector(Doc).WhereElementIsNotElementType()
                .WherePasses(new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories));
            var watchTime = new Stopwatch();
            watchTime.Start();
            var count = collector.Count();
            foreach (var item in collector)
            {
                // Elements whose parameter read returns false are skipped and never reach the
                // dictionary.
                if(SharedParameterFactory.GetStringValueSafe(item,
                    SharedParamUtil.GuidRefPriSysClass,out string systemClass))
                {
                    string familyAndType = CodeTrackerUtils.GetFamilyAndType(item);
                    if (refRuleLibrary.ContainsKey(systemClass))
                    {
                        refRuleLibrary[systemClass].Add(familyAndType);
                    }
                    else
                    {
                        refRuleLibrary.Add(systemClass, new List<string>() { familyAndType });
                    }
                }
                
            }
            watchTime.Stop();
            // The whole duration in seconds, so a scan of 75 seconds shows 75.
            var time = (int)watchTime.Elapsed.TotalSeconds;
            // Shows the distinct class count and whole seconds joined by four underscores, e.g.
            // 12____75; the grouped lists themselves are not displayed.
            MessageBox.Show($"{refRuleLibrary.Keys.Count}" + "____" + $"{time}");

        }
    }
}
