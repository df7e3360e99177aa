using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Tab and Shift+Tab step through the grid's entries one at a time.
    /// </summary>
    public class ExtendedPropertyGrid : PropertyGrid
    {
        /// <summary>
        /// Reads the private allGridEntries field of child control 2 by reflection. At the last
        /// entry going forward, or the first going back, base handling takes over. If the selection
        /// is not listed (idx -1), Tab selects the first entry.
        /// </summary>
        protected override bool ProcessTabKey(bool forward)
        {
            var aux = Controls[2];

            var entries = (aux.GetType().GetField("allGridEntries", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(aux) as System.Collections.IEnumerable)
                .Cast<GridItem>().ToList();

            var idx = entries.IndexOf(SelectedGridItem);

            if (forward && idx < entries.Count - 1)
            {
                entries[idx + 1].Select();
                return true;
            }
            else if (!forward && idx > 0)
            {
                entries[idx - 1].Select();
                return true;
            }

            return base.ProcessTabKey(forward);
        }
    }
}
