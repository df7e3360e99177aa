/*
 * Extends the standard PropertyGrid with a walk over all of its entries, and makes Tab and
 * Shift+Tab move between grid rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace st
{
    public class ExtendedPropertyGrid : PropertyGrid
    {
        /// <summary>
        /// Every entry of the grid, categories and sub-properties included, from the top down.
        /// </summary>
        public IEnumerable<GridItem> EnumerateAllItems()
        {
            // Climbs from the selected entry to the top, so nothing is produced when no entry is
            // selected.
            GridItem Root = SelectedGridItem;
            if (Root == null) yield break;
            while (Root.Parent != null) Root = Root.Parent;
            Stack<GridItem> Pending = new Stack<GridItem>();
            Pending.Push(Root);
            while (Pending.Count > 0)
            {
                GridItem Item = Pending.Pop();
                yield return Item;
                // Children are pushed last-first so the first child is popped next, giving a
                // depth-first walk in on-screen order.
                for (int i = Item.GridItems.Count - 1; i >= 0; i--) Pending.Push(Item.GridItems[i]);
            }
        }

        protected override bool ProcessTabKey(bool forward)
        {
            // Reads the private entry list of the grid's third child control by reflection, finds
            // the selected row in it and selects its neighbour. At either end, for example Tab on
            // the last of five rows, the base handling moves focus on.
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
