/*
 * Chart display settings kept as public fields with defaults: hours columns and nominal values on,
 * currency off, totals format F2.
 */
using System.Windows.Forms;

namespace cysafen
{
    public class RecordsetChartDisplayOptions : BaseDisplayOptions
    {
        public bool bColumnsInCurrency = false;
        public bool bColumnsInHours  = true;
        public bool bColumnsUseNominalValue = true;
        public string sTotalsFmt = "F2";

        public RecordsetChartDisplayOptions(GlobalVars gv) : base(gv) { }
    }
}
