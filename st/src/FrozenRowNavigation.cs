using System;
using cysafen;

namespace st
{
    /// <summary>
    /// Navigation helper the frozen-row overlays use to drive the app's shared Time Logs tab.
    /// </summary>
    public static class FrozenRowNavigation
    {
        /// <summary>Runs a filter against the "Time Logs" tab: if the caller is the Time Logs panel, filters
        /// it in place; otherwise shows the Time Logs view first and filters the panel found there (which may
        /// be null).</summary>
        public static void FilterTimeLogsToTarget(FormRecordsetDockContent owner, Action<FormRecordsetDockContent> applyFilter)
        {
            // Matches by content description text, the same key FindDockContentByDescription
            // searches on below.
            if (owner.sContentDescription == BaseDataSet.CONTENTTYPE.TIMELOGGRID.ToString())
            {
                applyFilter(owner);
                return;
            }
            owner.Form1.ShowTimelogGridView();
            FormRecordsetDockContent targetPage = owner.Form1.FindDockContentByDescription(BaseDataSet.CONTENTTYPE.TIMELOGGRID.ToString()) as FormRecordsetDockContent;
            // The view may fail to produce a matching panel, so applyFilter must accept null.
            applyFilter(targetPage);
        }
    }
}
