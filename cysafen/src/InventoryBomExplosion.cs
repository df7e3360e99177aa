using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace cysafen
{
    /// <summary>
    /// One node of the explosion tree.
    /// </summary>
    public class InventoryBomNode
    {
        public string InventoryId = "";
        public string Name = "";
        public string UnitsType = "";
        public string ImageName = "";

        public int Level;
        public double QtyPerParent = 1.0;   // qty of this component needed per 1 of parent
        public double QtyExtended = 1.0;    // qty of this component per 1 of root assembly

        public bool IsBom;                  // has at least one BOM line
        public bool IsMissing;              // id not found in inventory
        public double Available;            // max(location qty, InventoryItems.QtyInStock)
        public double CostUnit;
        public double Labor;

        public bool IsCircular;             // recursing back into an ancestor, or a depth/size limit -> cut
        public List<string> UsedInOtherAssemblies = new List<string>(); // sorted names (other parents)

        public List<InventoryBomNode> Children = new List<InventoryBomNode>();
    }

    /// <summary>
    /// One distinct leaf part of a flattened explosion: quantities summed
    /// across every path at the chosen build qty, shortfall taken from
    /// netting against the shared available pool.
    /// </summary>
    public class InventoryBomFlatPart
    {
        public string InventoryId = "";
        public string Name = "";
        public string UnitsType = "";
        public double QtyNeeded;      // cumulative extended demand at the chosen build qty
        public double Available;      // availability of the first occurrence in tree order
        public double Shortfall;      // netted shortfall for this part
        public double CostUnit;
        public double Labor;
    }

    /// <summary>
    /// Result of one Net call. CircularShortfall sums the demand that reached cut nodes, each in
    /// that node's own units, so HasShortfall treats any demand stopped at a cut as a shortfall.
    /// </summary>
    public class InventoryBomNettedResult
    {
        // shortfall per distinct inventory id
        public Dictionary<string, double> ShortfallByInventoryId =
            new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        public double TotalShortfall;
        public double CircularShortfall;      // demand dropped at cut points

        public bool HasShortfall => TotalShortfall > 0 || CircularShortfall > 0;
    }

    public class InventoryBomSummary
    {
        public int DistinctParts;
        public double TotalCost;
        public double TotalLabor;
        public double ClearToBuild;   // max whole assemblies buildable from stock
        public bool Truncated;        // displayed tree was cut
    }

    /// <summary>
    /// Read-only recursive BOM explosion and analyses. All BOM rows are
    /// loaded once into memory, item info and location quantities are
    /// loaded in batches for the ids below the root, then the tree is
    /// built by in-memory recursion.
    /// </summary>
    public class InventoryBomExplosion
    {
        // safety rails
        public const int MAX_DEPTH = 50;
        /// <summary>
        /// Upper bound for ClearToBuild. A tree whose stock covers this many roots reports exactly
        /// this value.
        /// </summary>
        public const double CTB_CAP = 1000000.0;

        private const int BATCH_SIZE = 500;              // conservative value-list size
        private const int MAX_TOTAL_NODES = 500000;
        /// <summary>
        /// Demand at or below this counts as met, so rounding residue left by repeated
        /// multiplication and subtraction is neither reported as shortfall nor passed down.
        /// </summary>
        private const double EPSILON = 1e-9;

        private GlobalVars GlobalVars;

        // InventoryBomItems grouped by parent InventoryID, ordered by [Order]
        private Dictionary<string, List<BomLine>> Lines =
            new Dictionary<string, List<BomLine>>(StringComparer.OrdinalIgnoreCase);

        // InvItemID -> set of parents, for the "Used in" lists
        private Dictionary<string, HashSet<string>> ParentsOf =
            new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        // item info for the rolled-up tree (missing ids are simply absent -> shown as missing)
        private Dictionary<string, InvInfo> Info =
            new Dictionary<string, InvInfo>(StringComparer.OrdinalIgnoreCase);

        // actual available per item: summed InventoryLocations.Qty across all location rows
        private Dictionary<string, double> LocationQty =
            new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        // "Used in" gathered once per (id, excluded-parent) pair, shared by all
        // nodes (key = id + "|" + excludedParentId)
        private Dictionary<string, List<string>> UsedInCache =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Counts every BuildNode call since the last Explode, including leaves and cut nodes. It
        /// is checked against MAX_TOTAL_NODES.
        /// </summary>
        private int nNodesBuilt;

        private class BomLine
        {
            public string ItemId;
            public double Qty;
            public int Order;
        }

        private class InvInfo
        {
            public string Name = "(missing item)";
            public string UnitsType = "";
            public double QtyInStock;
            public double CostUnit;
            public double Labor;
            public bool Exists;
        }

        public InventoryBomExplosion( GlobalVars gv )
        {
            GlobalVars = gv;
        }

        /// <summary>
        /// Rebuilds the parent-to-lines and child-to-parents maps from every BOM row, not only rows
        /// under one root. Rows with an empty parent or child are dropped. Duplicate rows for the
        /// same parent and child stay as separate lines.
        /// </summary>
        private void LoadLines()
        {
            Lines.Clear();
            ParentsOf.Clear();

            InventoryBomItemSet itemSet = new InventoryBomItemSet( GlobalVars );
            itemSet.QueryAll();

            DataTable dataTable = itemSet.Tables[itemSet.sDbTable];
            if( dataTable == null ) return;

            foreach( DataRow row in dataTable.Rows )
            {
                string sParent = row["InventoryID"].ToString();
                string sChild = row["InvItemID"].ToString();
                if( String.IsNullOrEmpty( sParent ) || String.IsNullOrEmpty( sChild ) ) continue;
                // Dropping these also keeps an item out of its own Used In list.
                if( String.Compare( sParent, sChild, true ) == 0 ) continue;  // skip self-references

                BomLine line = new BomLine();
                line.ItemId = sChild;
                line.Qty = Globals.StringToDouble( row["Qty"].ToString() );
                line.Order = Globals.StringToLong( row["Order"].ToString() );

                List<BomLine> lines;
                if( !Lines.TryGetValue( sParent, out lines ) )
                {
                    lines = new List<BomLine>();
                    Lines[ sParent ] = lines;
                }
                lines.Add( line );

                HashSet<string> parents;
                if( !ParentsOf.TryGetValue( sChild, out parents ) )
                {
                    parents = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
                    ParentsOf[ sChild ] = parents;
                }
                parents.Add( sParent );
            }

            // ToList snapshots the keys, because assigning through the indexer while enumerating
            // Keys would throw. OrderBy is stable, so lines with equal Order keep the row order of
            // the query.
            foreach( string sKey in Lines.Keys.ToList() )
                Lines[sKey] = Lines[sKey].OrderBy( L => L.Order ).ToList();
        }

        /// <summary>
        /// Loads item rows and summed location quantities only for ids reachable from the root,
        /// plus their parents. It replaces anything loaded for an earlier root.
        /// </summary>
        private void LoadInventoryInfo( string sRootId )
        {
            Info.Clear();
            LocationQty.Clear();

            // 1) all child ids reachable below the root (BFS over the loaded edges)
            HashSet<string> Ids = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
            List<string> Queue = new List<string>();
            Ids.Add( sRootId );
            Queue.Add( sRootId );
            // The list grows while it is walked. Ids.Add returns false for an id already seen, so
            // each id is queued once and cycles in the BOM data still end.
            for( int i = 0; i < Queue.Count; i++ )
            {
                List<BomLine> lines;
                if( !Lines.TryGetValue( Queue[i], out lines ) ) continue;
                foreach( BomLine line in lines )
                    if( Ids.Add( line.ItemId ) )
                        Queue.Add( line.ItemId );
            }

            // 2) add every "Used in" parent id so the Used In lists can show
            //    the names of the other assemblies drawing on the same parts
            HashSet<string> AllIds = new HashSet<string>( Ids, StringComparer.OrdinalIgnoreCase );
            foreach( string id in Ids )
            {
                HashSet<string> parents;
                if( ParentsOf.TryGetValue( id, out parents ) )
                    foreach( string parent in parents )
                        AllIds.Add( parent );
            }

            // 3) bulk load items + per-location availability, in batches so the
            //    generated IN(...) lists stay short
            List<string> IdList = AllIds.ToList();
            for( int i = 0; i < IdList.Count; i += BATCH_SIZE )
            {
                // Example: 1203 ids give batches of 500, 500 and 203.
                List<string> Batch = IdList.GetRange( i, Math.Min( BATCH_SIZE, IdList.Count - i ) );

                InventorySet invSet = new InventorySet( GlobalVars );
                invSet.QueryByIdsIn( Batch );
                DataTable invTable = invSet.Tables[invSet.sDbTable];
                if( invTable != null )
                {
                    foreach( DataRow row in invTable.Rows )
                    {
                        InvInfo info = new InvInfo();
                        info.Exists = true;
                        info.Name = row["Name"].ToString();
                        info.QtyInStock = Globals.StringToDouble( row["QtyInStock"].ToString() );
                        info.CostUnit = Globals.StringToDouble( row["CostUnit"].ToString() );
                        info.Labor = Globals.StringToDouble( row["Labor"].ToString() );
                        info.UnitsType = row["UnitsType"].ToString();
                        // Keyed by the item's GUID, which is the value BOM lines hold in
                        // InventoryID and InvItemID. An id with no row stays absent and reads as
                        // missing.
                        Info[ row["GUID"].ToString() ] = info;
                    }
                }

                InventoryLocationSet locSet = new InventoryLocationSet( GlobalVars );
                locSet.QueryByInventoryIdsIn( Batch );
                DataTable locTable = locSet.Tables[locSet.sDbTable];
                if( locTable != null )
                {
                    foreach( DataRow row in locTable.Rows )
                    {
                        string sId = row["InventoryID"].ToString();
                        double dQty = Globals.StringToDouble( row["Qty"].ToString() );
                        double dSum;
                        LocationQty.TryGetValue( sId, out dSum );
                        // An item with several location rows gets their sum. On the first row,
                        // TryGetValue leaves dSum at 0.
                        LocationQty[ sId ] = dSum + dQty;
                    }
                }
            }
        }

        /// <summary>
        /// Never returns null. An unknown id gets a fresh InvInfo with Exists false and the
        /// placeholder name.
        /// </summary>
        private InvInfo GetInfo( string sId )
        {
            InvInfo info;
            if( Info.TryGetValue( sId, out info ) )
                return info;
            return new InvInfo();   // Exists=false
        }

        /// <summary>
        /// Available stock: the larger of the summed location quantities and
        /// QtyInStock; 0 for items that don't exist.
        /// </summary>
        private double GetAvailable( string sId, InvInfo Item )
        {
            if( !Item.Exists ) return 0.0;
            double dLoc;
            LocationQty.TryGetValue( sId, out dLoc );
            // Example: locations 3 and 4 sum to 7 and QtyInStock is 5, so 7 is available.
            return Math.Max( dLoc, Item.QtyInStock );
        }

        /// <summary>
        /// Explode the BOM tree of an inventory id. The root has quantity 1;
        /// every child carries its per-parent and extended quantities.
        /// </summary>
        public InventoryBomNode Explode( string sInventoryId )
        {
            // Every call reloads all BOM rows and item data, so the tree reflects the database at
            // call time. UsedInCache holds names from the previous load and must be cleared with
            // it.
            nNodesBuilt = 0;
            UsedInCache.Clear();
            LoadLines();
            LoadInventoryInfo( sInventoryId );
            HashSet<string> Path = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
            return BuildNode( sInventoryId, 1.0, 1.0, 0, null, Path );
        }

        /// <summary>
        /// Builds one node and, for an assembly, its subtree. Path holds the ids open on the chain
        /// from the root. Each id is added before its children and removed after, so a subassembly
        /// used under two branches is expanded in both, and only a true cycle is cut.
        /// </summary>
        private InventoryBomNode BuildNode( string sId, double dQtyPerParent, double dQtyExtended,
            int nLevel, string sPathParentId, HashSet<string> Path )
        {
            // Counted before the guards, so cut and leaf nodes also use up the MAX_TOTAL_NODES
            // budget.
            nNodesBuilt++;

            InvInfo info = GetInfo( sId );
            List<BomLine> lines;
            Lines.TryGetValue( sId, out lines );
            bool bBom = ( lines != null && lines.Count > 0 );

            InventoryBomNode node = new InventoryBomNode();
            node.InventoryId = sId;
            node.Name = info.Name;
            node.UnitsType = info.UnitsType;
            node.IsMissing = !info.Exists;
            node.Level = nLevel;
            node.QtyPerParent = dQtyPerParent;
            node.QtyExtended = dQtyExtended;
            node.IsBom = bBom;
            node.Available = GetAvailable( sId, info );
            node.CostUnit = info.CostUnit;
            node.Labor = info.Labor;
            node.ImageName = bBom ? Images.RECORD_INVBOM_ENABLED : Images.RECORD_INVENTORY_ENABLED;
            node.UsedInOtherAssemblies = GetUsedIn( sId, sPathParentId );

            // no BOM lines: a leaf
            if( !bBom ) return node;

            // circular ref (this id is already open on the current path) -> cut, flag it
            if( Path.Contains( sId ) )
            {
                node.IsCircular = true;
                return node;
            }

            // depth and node-count guard
            if( nLevel >= MAX_DEPTH || nNodesBuilt >= MAX_TOTAL_NODES )
            {
                node.IsCircular = true;
                return node;
            }

            Path.Add( sId );
            foreach( BomLine line in lines )
            {
                // Example: a parent with extended qty 2 and a line qty of 3 gives the child an
                // extended qty of 6.
                InventoryBomNode child = BuildNode( line.ItemId, line.Qty,
                    dQtyExtended * line.Qty, nLevel + 1, sId, Path );
                node.Children.Add( child );
            }
            Path.Remove( sId );

            return node;
        }

        /// <summary>
        /// Names of the existing parents of this id, EXCLUDING the immediate
        /// path-parent, sorted A-Z.
        /// </summary>
        private List<string> GetUsedIn( string sId, string sPathParentId )
        {
            // the exclusion depends on the immediate parent, so the key must include it
            string sKey = sId + "|" + sPathParentId;
            List<string> Result;
            if( UsedInCache.TryGetValue( sKey, out Result ) )
                return Result;

            Result = new List<string>();
            HashSet<string> parents;
            if( ParentsOf.TryGetValue( sId, out parents ) )
            {
                // Parents come from every BOM row in the database, not just this tree. Parents
                // with no item row are left out.
                foreach( string parent in parents )
                {
                    // The root has a null path parent, so all of its parents are listed.
                    if( sPathParentId != null &&
                        String.Compare( parent, sPathParentId, true ) == 0 ) continue;

                    InvInfo info = GetInfo( parent );
                    if( info.Exists ) Result.Add( info.Name );
                }
                Result.Sort( StringComparer.CurrentCultureIgnoreCase );
            }

            // The same list instance is handed to every node with this key, so callers must not
            // modify it.
            UsedInCache[sKey] = Result;
            return Result;
        }

        /// <summary>
        /// All unique non-BOM leaves in first-encounter order, with the
        /// extended quantity summed over every path at the build qty and the
        /// netted shortfall per part.
        /// </summary>
        public List<InventoryBomFlatPart> Flatten( InventoryBomNode Root, double dBuildQty )
        {
            // Leaves and netting are computed separately. QtyNeeded is gross demand that ignores
            // stock, while Shortfall comes from Net and stays 0 for parts Net never left short.
            Dictionary<string, InventoryBomFlatPart> Parts =
                new Dictionary<string, InventoryBomFlatPart>( StringComparer.OrdinalIgnoreCase );
            List<string> Order = new List<string>();
            CollectLeaves( Root, dBuildQty, Parts, Order );

            InventoryBomNettedResult netted = Net( Root, dBuildQty );

            List<InventoryBomFlatPart> Result = new List<InventoryBomFlatPart>();
            foreach( string sId in Order )
            {
                InventoryBomFlatPart part = Parts[sId];
                double dShortfall;
                if( netted.ShortfallByInventoryId.TryGetValue( sId, out dShortfall ) )
                    part.Shortfall = dShortfall;
                Result.Add( part );
            }
            return Result;
        }

        /// <summary>
        /// Gathers the non-BOM leaves, summing extended qty times build qty
        /// per id. Cut (circular) nodes are skipped.
        /// </summary>
        private void CollectLeaves( InventoryBomNode node, double dBuildQty,
            Dictionary<string, InventoryBomFlatPart> Parts, List<string> Order )
        {
            if( node.IsCircular ) return;

            if( !node.IsBom )
            {
                InventoryBomFlatPart part;
                if( !Parts.TryGetValue( node.InventoryId, out part ) )
                {
                    part = new InventoryBomFlatPart();
                    part.InventoryId = node.InventoryId;
                    part.Name = node.Name;
                    part.UnitsType = node.UnitsType;
                    part.Available = node.Available;
                    part.CostUnit = node.CostUnit;
                    part.Labor = node.Labor;
                    Parts[node.InventoryId] = part;
                    Order.Add( node.InventoryId );
                }
                // Example: a part with extended qty 6 on one path and 2 on another, at build qty
                // 10, needs 60 + 20 = 80.
                part.QtyNeeded += node.QtyExtended * dBuildQty;
                return;
            }

            foreach( InventoryBomNode child in node.Children )
                CollectLeaves( child, dBuildQty, Parts, Order );
        }

        /// <summary>
        /// Shortfall netting: walk the tree; each node draws its need from
        /// the remaining available pool of its id, shared by every occurrence
        /// of that id. Demand left on a BOM node is passed down to its
        /// children, demand left on a leaf is recorded as shortfall, and
        /// demand reaching a cut node counts as CircularShortfall.
        /// </summary>
        public InventoryBomNettedResult Net( InventoryBomNode Root, double dBuildQty )
        {
            // Remaining starts empty on each call, so stock drawn in one call never carries into
            // the next. ClearToBuild relies on this to test each qty fresh.
            InventoryBomNettedResult result = new InventoryBomNettedResult();
            Dictionary<string, double> Remaining =
                new Dictionary<string, double>( StringComparer.OrdinalIgnoreCase );

            Satisfy( Root, dBuildQty, Remaining, result );

            foreach( double d in result.ShortfallByInventoryId.Values )
                result.TotalShortfall += d;

            return result;
        }

        private void Satisfy( InventoryBomNode node, double dNeed,
            Dictionary<string, double> Remaining, InventoryBomNettedResult result )
        {
            // Checked first, so a zero-quantity line or fully met demand adds nothing, not even at
            // a cut node.
            if( dNeed <= EPSILON ) return;

            if( node.IsCircular )
            {
                result.CircularShortfall += dNeed;
                return;
            }

            // draw from the id's remaining pool, shared by every occurrence of the id
            double dAvail;
            // The first visit to an id seeds its pool with the node's availability. Later
            // occurrences see only what is left, so stock goes to whichever occurrence comes first
            // in tree order.
            if( !Remaining.TryGetValue( node.InventoryId, out dAvail ) )
                dAvail = node.Available;

            // An assembly draws on its own finished stock before its parts. Example: a need of 10
            // with 4 on hand passes 6 down, and each child gets 6 times its qty per parent.
            double dUse = Math.Min( dAvail, dNeed );
            Remaining[node.InventoryId] = dAvail - dUse;
            dNeed -= dUse;
            if( dNeed <= EPSILON ) return;

            if( !node.IsBom )
            {
                double dOld;
                result.ShortfallByInventoryId.TryGetValue( node.InventoryId, out dOld );
                result.ShortfallByInventoryId[node.InventoryId] = dOld + dNeed;
                return;
            }

            foreach( InventoryBomNode child in node.Children )
                Satisfy( child, dNeed * child.QtyPerParent, Remaining, result );
        }

        /// <summary>
        /// Clear-to-build: exponential ramp + bisection for the largest whole
        /// number of roots buildable from current stock, capped at CTB_CAP.
        /// CAVEAT: not monotonic for trees with circular cuts or duplicate
        /// ids under different nodes - treat as "max under this explosion".
        /// A non-BOM root returns its available stock.
        /// </summary>
        public double ClearToBuild( InventoryBomNode Root )
        {
            if( !Root.IsBom && !Root.IsCircular )
                return Root.Available;
            // Returns 0 when one root can't be built. This also holds for a cut root, since all of
            // its demand counts as CircularShortfall.
            if( !Net( Root, 1.0 ).HasShortfall )
            {
                // Invariant: lo always builds without shortfall, and hi is the first doubling that
                // fails, or the cap. Example: 1, 2, 4 and 8 pass and 16 fails, so bisection
                // searches between 8 and 16.
                double lo = 1.0, hi = 2.0;
                while( hi <= CTB_CAP && !Net( Root, hi ).HasShortfall )
                {
                    lo = hi;
                    hi *= 2.0;
                }
                // Doubling overshoots the cap (524288 passes, then 1048576 exceeds it), so the cap
                // itself is tested before bisecting below it.
                if( hi > CTB_CAP )
                {
                    if( !Net( Root, CTB_CAP ).HasShortfall ) return CTB_CAP;
                    hi = CTB_CAP;
                }
                // Stops when hi - lo is 1. Because mid is floored, only whole quantities are
                // tested, and lo is the answer.
                while( hi - lo > 1.0 )
                {
                    double mid = Math.Floor( ( lo + hi ) / 2.0 );
                    if( Net( Root, mid ).HasShortfall ) hi = mid; else lo = mid;
                }
                return lo;
            }
            return 0.0;
        }

        /// <summary>
        /// Cost and labour come only from flattened leaves at gross quantity. Subassembly cost and
        /// labour fields, stock on hand and cut subtrees add nothing. ClearToBuild ignores
        /// dBuildQty.
        /// </summary>
        public InventoryBomSummary Summarize( InventoryBomNode Root, double dBuildQty )
        {
            InventoryBomSummary s = new InventoryBomSummary();
            List<InventoryBomFlatPart> Parts = Flatten( Root, dBuildQty );
            s.DistinctParts = Parts.Count;
            foreach( InventoryBomFlatPart p in Parts )
            {
                s.TotalCost += p.QtyNeeded * p.CostUnit;
                s.TotalLabor += p.QtyNeeded * p.Labor;
            }
            s.ClearToBuild = ClearToBuild( Root );
            return s;
        }

        /// <summary>
        /// Copy the tree breadth-first, top levels complete, stopping once
        /// nMaxNodes nodes are materialized. Breadth-first avoids spending
        /// the whole budget on one deep path while sibling subtrees go unseen.
        /// </summary>
        public InventoryBomNode LimitForDisplay( InventoryBomNode Root, int nMaxNodes, out bool bTruncated )
        {
            bTruncated = false;
            int nCount = 0;

            // Returns copies, and the input tree is never changed. The count includes the root,
            // which is always copied.
            InventoryBomNode Copy = ShallowCopy( Root );
            nCount++;

            Queue<KeyValuePair<InventoryBomNode, InventoryBomNode>> Queue =
                new Queue<KeyValuePair<InventoryBomNode, InventoryBomNode>>();
            Queue.Enqueue( new KeyValuePair<InventoryBomNode, InventoryBomNode>( Root, Copy ) );

            while( Queue.Count > 0 )
            {
                KeyValuePair<InventoryBomNode, InventoryBomNode> pair = Queue.Dequeue();
                foreach( InventoryBomNode child in pair.Key.Children )
                {
                    // Truncated is set only when a child has to be skipped, so a tree of exactly
                    // nMaxNodes nodes comes back whole. The cut can fall partway through one
                    // node's children.
                    if( nCount >= nMaxNodes )
                    {
                        bTruncated = true;
                        return Copy;
                    }
                    InventoryBomNode childCopy = ShallowCopy( child );
                    nCount++;
                    pair.Value.Children.Add( childCopy );
                    Queue.Enqueue( new KeyValuePair<InventoryBomNode, InventoryBomNode>( child, childCopy ) );
                }
            }

            return Copy;
        }

        private InventoryBomNode ShallowCopy( InventoryBomNode N )
        {
            // Children is left as the fresh empty list from the field initializer. LimitForDisplay
            // fills it with copies.
            return new InventoryBomNode
            {
                InventoryId = N.InventoryId,
                Name = N.Name,
                UnitsType = N.UnitsType,
                ImageName = N.ImageName,
                Level = N.Level,
                QtyPerParent = N.QtyPerParent,
                QtyExtended = N.QtyExtended,
                IsBom = N.IsBom,
                IsMissing = N.IsMissing,
                Available = N.Available,
                CostUnit = N.CostUnit,
                Labor = N.Labor,
                UsedInOtherAssemblies = N.UsedInOtherAssemblies,  // shared, read-only
                IsCircular = N.IsCircular,
            };
        }

        /// <summary>
        /// Text breakdown of the children: each one as Name[ctb] where ctb is
        /// its clear-to-build divided by its qty per parent, followed by its
        /// own breakdown in parentheses when it has children; entries joined
        /// by ", ".
        /// </summary>
        public string BuildBreakdown( InventoryBomNode Node )
        {
            StringBuilder sb = new StringBuilder();
            foreach( InventoryBomNode child in Node.Children )
            {
                // Each child's figure comes from its own subtree with a fresh stock pool, so
                // siblings sharing parts are not netted against each other. Every level calls
                // ClearToBuild again, so a deep tree runs Net many times.
                double dCtb = ClearToBuild( child );
                // Example: a child buildable 10 times at 4 per parent gives 2.50. A qty of 0 or
                // less skips the division and shows the child's own figure.
                if( child.QtyPerParent > 0 ) dCtb /= child.QtyPerParent;
                // Clamps a negative figure, such as negative stock on a plain part, to 0.
                dCtb = Math.Max( dCtb, 0.0 );

                if( sb.Length > 0 ) sb.Append( ", " );
                // F2 formats with the current culture's decimal separator.
                sb.Append( child.Name + "[" + dCtb.ToString( "F2" ) + "]" );

                string childBreakdown = BuildBreakdown( child );
                if( !String.IsNullOrEmpty( childBreakdown ) )
                    sb.Append( " (" + childBreakdown + ")" );
            }
            return sb.ToString();
        }
    }
}
