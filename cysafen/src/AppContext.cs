using System;
using System.Collections.Generic;

namespace cysafen
{
    /// <summary>
    /// Shared application state available to UI and non-UI code.
    /// </summary>
    public class AppContext
    {
        public DateTime SelectedDate;

        /// <summary>
        /// Starts empty rather than null, so readers can test or append without a null check.
        /// </summary>
        public string sClipboardCsv = "";

        /// <summary>
        /// Recordsets currently selected.
        /// </summary>
        public List<BaseDataSet> SelectedRecordsets = new List<BaseDataSet>();
    }
}
