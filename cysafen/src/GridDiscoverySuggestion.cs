/*
 * Pairs a preset label with the filter JSON string that FindWorkingFilterPresets produced for it.
 */
namespace cysafen
{
    public class GridDiscoverySuggestion
    {
        public string Label;
        public string FilterJsonString;

        public GridDiscoverySuggestion(string sLabel, string sFilterJsonString)
        {
            Label = sLabel;
            FilterJsonString = sFilterJsonString;
        }
    }
}
