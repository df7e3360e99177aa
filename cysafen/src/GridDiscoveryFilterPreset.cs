using System.Collections.Generic;

namespace cysafen
{
    // A named filter "scenario" used by FindWorkingFilterPresets. FilterValues is a
    // column/filter-name -> filter-value dictionary (e.g. { "Date range" = "This month" })
    // that is applied via RecordsetGridDisplayOptions.SetFilterValue.
    public class GridDiscoveryFilterPreset
    {
        /// <summary>
        /// Label is the text a suggestion shows. FilterValues keys go to SetFilterValue unchanged.
        /// </summary>
        public string Label;
        public Dictionary<string, string> FilterValues;

        public GridDiscoveryFilterPreset(string sLabel, Dictionary<string, string> filterValues)
        {
            Label = sLabel;
            FilterValues = filterValues;
        }
    }
}
