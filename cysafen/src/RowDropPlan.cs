using System;
using System.Collections.Generic;
using System.Text;

namespace cysafen
{
    // ===================================================================================
    // RowDropPlan
    // Computes and applies a manual-order move for one or more dropped
    // recordsets.
    //
    // Built in two phases: plan first, then apply:
    //
    //     var plan = RowDropPlan.Build(gv, recordsets, sTargetKind, sTargetId, sTargetName);
    //     // ... review plan.Items[i].Blocker ...
    //     int affected = plan.Apply();
    //
    // Apply() commits every WillMove item and returns the count committed
    // (each one is saved via Update()).
    // ===================================================================================
    public class RowDropItem
    {
        public BaseDataSet Recordset;

        // True when the source is already in the target — counted, not moved.
        public bool AlreadyThere;

        // Optional follow-up: clear links on ProjectTaskSet sources.
        public bool ClearLinks;

        // (column, value) pairs applied to the recordset by Apply().
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> Changes
            = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

        // Non-empty when this source can't make the move at all.
        public string Blocker = "";
        public RowDropItem(BaseDataSet Recordset)      { this.Recordset = Recordset; }


        // When set, a ProjectTaskSet source is moved before this id by Apply().
        public string OrderBeforeId = "";

        // Short per-row explanation
        public string Note  = "";
        /// <summary>
        /// An item moves only when it has no blocker, is not already in the target, and has
        /// something to write: column changes or a new order. An item with neither falls into none
        /// of the plan's counts.
        /// </summary>
        public bool WillMove { get { return string.IsNullOrEmpty(Blocker) && !AlreadyThere
                                          && (Changes.Count > 0 || !string.IsNullOrEmpty(OrderBeforeId)); } }
    }

    public class RowDropPlan
    {
        public const int MAX_ROWS = 500;

        // Target descriptor, passed on to each recordset's PlanRowDrop().
        public string TargetKind = "";
        public string TargetId   = "";
        public string TargetName = "";

        public System.Collections.Generic.List<RowDropItem> Items
            = new System.Collections.Generic.List<RowDropItem>();

        /// <summary>
        /// The three counts are disjoint because blocked items are excluded from the other two.
        /// They can sum to less than Items.Count.
        /// </summary>
        public int CountMove    { get { int n = 0; foreach (var it in Items) if (it.WillMove)       n++; return n; } }
        public int CountAlready { get { int n = 0; foreach (var it in Items) if (it.AlreadyThere && string.IsNullOrEmpty(it.Blocker))
                                                             n++; return n; } }
        public int CountBlocked { get { int n = 0; foreach (var it in Items) if (!string.IsNullOrEmpty(it.Blocker)) n++; return n; } }

        /// <summary>
        /// Null target values become empty strings. Every recordset yields exactly one item, in
        /// input order.
        /// </summary>
        public static RowDropPlan Build(GlobalVars GlobalVars,
                                        System.Collections.Generic.List<BaseDataSet> Recordsets,
                                        string sTargetKind, string sTargetId, string sTargetName)
        {
            RowDropPlan plan = new RowDropPlan();
            plan.TargetKind = sTargetKind ?? "";
            plan.TargetId   = sTargetId   ?? "";
            plan.TargetName = sTargetName ?? "";

            foreach (var ds in Recordsets)
            {
                // Refused recordsets still get an item carrying the refusal text, so they appear
                // in the blocked count and in the summary.
                if (!ds.SupportsRowDrop() || !ds.CanLoggedInUserRowDrop())
                {
                    RowDropItem item = new RowDropItem(ds);
                    item.Blocker = ds.GetRowDropRefusal();
                    plan.Items.Add(item);
                    continue;
                }
                plan.Items.Add(ds.PlanRowDrop(plan.TargetKind, plan.TargetId));
            }
            return plan;
        }

        // Commit every WillMove item. Returns the count actually written.
        public int Apply()
        {
            // Per item, the order is: clear links, set columns, reorder, then a single Update, so
            // everything is saved together. n counts the saved items.
            int n = 0;
            foreach (var item in Items)
            {
                if (!item.WillMove) continue;
                // Only ProjectTaskSet sources can clear links; for other types the flag is
                // ignored.
                if (item.ClearLinks)
                {
                    ProjectTaskSet pts = item.Recordset as ProjectTaskSet;
                    if (pts != null) pts.ClearAllLinks(true, true);
                }
                foreach (var c in item.Changes)
                    item.Recordset.SetPropertyObjectValue(c.Key, c.Value);
                if (!string.IsNullOrEmpty(item.OrderBeforeId))
                {
                    // OrderBeforeId only affects ProjectTaskSet sources. Other types are still
                    // updated and counted.
                    ProjectTaskSet pred = item.Recordset as ProjectTaskSet;
                    if (pred != null)
                        pred.MoveBefore(item.OrderBeforeId);
                }
                item.Recordset.sHistoryHint = "PR";
                item.Recordset.Update();
                n++;
            }
            return n;
        }
        // The HTML encoder is passed in from the caller.
        public string BuildSummaryHtml(System.Func<string, string> Encode,
                                       string sDestinationText,
                                       string sVerb = "Move to")
        {
            // Counts and markup are emitted as they are. Only the destination text and the reasons
            // pass through Encode; sVerb is not encoded. The "will be moved" line appears even
            // when the count is 0.
            int iWouldMove = CountMove;
            int iAlready   = CountAlready;
            int iBlocked   = CountBlocked;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(sVerb + " " + Encode(sDestinationText) + ".<br><br>");
            sb.Append("&bull; " + iWouldMove.ToString() + " will be moved<br>");
            if (iAlready > 0) sb.Append("&bull; " + iAlready.ToString() + " already there (skipped)<br>");
            if (iBlocked > 0) sb.Append("&bull; " + iBlocked.ToString() + " cannot be moved<br>");
            System.Collections.Generic.Dictionary<string, int> dicByReason =
                new System.Collections.Generic.Dictionary<string, int>();
            foreach (var item in Items)
            {
                // A blocker takes precedence over a note, and already-there or idle rows add no
                // reason. Three rows blocked with 'Locked' and two moving with the note
                // 'Reordered' yield 'Locked (3)' and 'Reordered (2)'.
                string sR = !string.IsNullOrEmpty(item.Blocker) ? item.Blocker
                          : (item.WillMove ? item.Note : "");
                if (string.IsNullOrEmpty(sR)) continue;
                dicByReason[sR] = dicByReason.ContainsKey(sR) ? dicByReason[sR] + 1 : 1;
            }
            if (dicByReason.Count > 0) sb.Append("<br>");
            foreach (var kv in dicByReason) sb.Append(Encode(kv.Key) + " (" + kv.Value.ToString() + ")<br>");
            return sb.ToString();
        }
    }
}
