/*
 * Wraps an OLE DB query in a DataSet and turns its flat records into a grouped, subtotalled grid
 * table named "ViewGridRecordset". Fill asks the owning IViewGrid to adjust the column list and
 * then builds SELECT, FROM, WHERE and ORDER BY text from the Columns and Groups lists. After
 * loading the result it runs a fixed chain of passes: add marker columns, record their indexes,
 * let the owner set row objects and levels, insert group header rows and an optional top Totals
 * row, and compute subtotals from the bottom up. It then renames the VG_COLUMNn aliases to headers
 * and gathers hidden-column, shading, alignment and format data into DataGridViewAttributes. The
 * m_idx fields and each ViewGridColumn's m_iColumnIdx are set by SetColumnIndexes and read by
 * every later pass, so the step order in Fill matters.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace cysafen{
    //**********************************************************************
    public class ViewGridRecordset : DataSet{
        //------------------------------------------------------------------
        public static string COL_HIERARCHY    = "VG_HIERARCHY";
        /// <summary>
        /// Prefix of the SELECT alias for each entry of Columns, numbered from 1 by list position,
        /// so entry 0 comes back as VG_COLUMN1; SetColumnIndexes and FindColumnByGridName rely on
        /// this numbering.
        /// </summary>
        public static string COL_COLUMN       = "VG_COLUMN";
        /// <summary>
        /// Name of the marker column for group rows, and also the prefix of the aliases given to
        /// the Groups entries (VG_GROUP1, VG_GROUP2, ...).
        /// </summary>
        public static string COL_GROUP        = "VG_GROUP";
        /// <summary>
        /// Marker column holding a row's depth in the hierarchy; level 0 is the top, and
        /// TotalGroupRow ends a group's block at the first row whose level is not deeper than the
        /// group's.
        /// </summary>
        public static string COL_LEVEL        = "VG_LEVEL";
        public static string COL_LEVELNAME    = "VG_LEVELNAME";
        /// <summary>
        /// Marker column read by CreateGroupRows; consecutive rows with the same value here are
        /// treated as belonging to the same group path.
        /// </summary>
        public static string COL_LEVELGUID    = "VG_LEVELGUID";
        public static string COL_HIDDEN       = "VG_HIDDEN";
        /// <summary>
        /// GUID given to the grand-total row that CreateGroupRows inserts at index 0 when
        /// bTotalsAtTop is set; TotalGroups and BuildGridViewAttributes recognise that row by this
        /// value.
        /// </summary>
        public static string ROW_GUID_TOTALS_TOP	= "TOTALS_TOP_ROW";

        /// <summary>
        /// Callback target for every pass of Fill; most passes dereference it without a null check,
        /// so it must be set before Fill runs.
        /// </summary>
        public IViewGrid Owner=null;
        public ViewGrid ViewGrid=null;

		private OleDbDataAdapter    DataAdapter=null;
		private OleDbConnection     Connection=null;
		private OleDbCommand        SelectCommand=null;

        /// <summary>
        /// Full query text built by BuildSQL from the four parts below; FillSimple runs whatever
        /// text is stored here without rebuilding it.
        /// </summary>
        public string m_sSQL="";
		public string m_sSelect="";
		public string m_sFrom="";
		public string m_sWhere="";
		public string m_sOrderBy="";
		public string m_sTable="";

        public string m_sDbHierarchy="";

        /// <summary>
        /// Database column name whose matching sortable entry in Columns is appended to ORDER BY;
        /// the match is case-sensitive.
        /// </summary>
        public string m_sSortDbColumn="";

        public string m_sError="";

        /// <summary>
        /// Table column indexes of the marker columns; they stay -1 until SetColumnIndexes runs,
        /// and CreateGroupRows does nothing while the hierarchy, GUID, group or level index is
        /// negative.
        /// </summary>
        public int m_idxGroupCol=          -1;
        public int m_idxLevelCol=          -1;
        public int m_idxLevelNameCol=      -1;
        public int m_idxLevelGuidCol=      -1;
        public int m_idxHiddenCol=         -1;
        public int m_idxHierarchyCol=      -1;
        public int m_idxGuidCol=           -1;

        /// <summary>
        /// Grid columns in display order; an entry's position decides both its SELECT alias and its
        /// key in the alignment and format dictionaries.
        /// </summary>
        public ArrayList Columns=new ArrayList();		// ViewGridColumn
        public ArrayList Groups=new ArrayList();

        public string sViewName="";

        public ArrayList CheckBoxColumns=new ArrayList();

		/// <summary>
		/// When true, a "Totals" row sits at index 0 of the table and TotalGroups starts its scan
		/// at row 1.
		/// </summary>
		public bool bTotalsAtTop=true;

        public DataGridViewAttributes DataGridViewAttributes=new DataGridViewAttributes();

        public ViewGridRecordset(){
            InitializeConnection();
        }
        //--------------------------
        private void InitializeConnection(){
            Connection=new System.Data.OleDb.OleDbConnection("");
            SelectCommand=new System.Data.OleDb.OleDbCommand("SELECT * FROM XXX",Connection);
            SelectCommand.CommandTimeout=30;
            // Fill and FillSimple reuse this adapter and only swap its SelectCommand for one built
            // from m_sSQL.
            DataAdapter= new System.Data.OleDb.OleDbDataAdapter();
            DataAdapter.SelectCommand=SelectCommand;
            throw new Exception("ViewGridRecordset cannot initialize without SQL connection string");
        }
        //--------------------------
        public void Fill(){
            // Cleared first so that after a successful Fill m_sError is empty and after a failure
            // it holds only the latest message.
            m_sError="";
            
            // The owner may add or remove entries in Columns here, and BuildSQL numbers the
            // aliases from the list as it stands after this call.
            Owner.InsertRemoveDataColumns(Columns);
            
            m_sTable=Owner.GetDbTable();

            BuildSQL();
            
            try{
                SelectCommand=new System.Data.OleDb.OleDbCommand(m_sSQL,Connection);
                SelectCommand.CommandTimeout=30;
                DataAdapter.SelectCommand=SelectCommand;
                
                // Loads the query result into this DataSet's "ViewGridRecordset" table; every
                // later step reads that table.
                Fill(this);
                
                // The steps below depend on each other: indexes need the marker columns, group
                // rows need the levels set by the owner, totals need the group rows, and
                // ReplaceColumnNames must come after every step that finds columns by their
                // VG_COLUMNn name.
                AddSpecialColumns();
                
                SetColumnIndexes();
                
                SetRowObjects();
                
                SetRowLevels();
                
                SetPreGroupRowColumnText();
                
                CreateGroupRows();
                
                SetRowColumnObjects();
                
                TotalGroups();
                
                SetRowColumnText();
                
                ReplaceColumnNames();
                
                BuildHiddenColumnArray();
                
                BuildGridViewAttributes();
                
                BuildColumnAlignArray();
                
                BuildColumnFmtArray();
            }
            catch(System.Exception e){
                // The message is kept for callers and the exception is thrown again, so a failure
                // both stops the caller and leaves m_sError set.
                m_sError=e.Message;
                throw(e);
            }
        }
        //--------------------------
        public void FillSimple(){
            try{
                // Runs m_sSQL as stored, with none of the post-processing passes, so no marker
                // columns, group rows or attributes are built.
                SelectCommand=new System.Data.OleDb.OleDbCommand(m_sSQL,Connection);
                SelectCommand.CommandTimeout=30;
                DataAdapter.SelectCommand=SelectCommand;
                Fill(this);
            }
            catch(System.Exception e){
                m_sError=e.Message;
                throw(e);
            }
        }
        //--------------------------
        public int Fill(DataSet dataset){
            // Existing rows are cleared before loading so that a repeated fill replaces the
            // previous result instead of appending to it.
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt!=null){
                dt.Rows.Clear();
			}
            DataAdapter.Fill(dataset, "ViewGridRecordset");
            dt=Tables["ViewGridRecordset"];
           // The count is read from this DataSet's own table, which matches the result only when
           // the dataset passed in is this object.
           return dt.Rows.Count;
        }
        //--------------------------
        public DataTable GetDataTable(){
            return Tables["ViewGridRecordset"];
        }
        //--------------------------
        public void BuildSQL(){
            // Each builder writes its own m_s field; the parts are then joined with newlines, and
            // an empty WHERE or ORDER BY part leaves only a blank line.
            BuildSelectString();
            BuildFromString();
            BuildWhereString();
            BuildOrderByString();
			
			m_sSQL="";
			m_sSQL+=m_sSelect;
			m_sSQL+="\n"+m_sFrom;
			m_sSQL+="\n"+m_sWhere;
			m_sSQL+="\n"+m_sOrderBy;
		}
		//--------------------------
		private void BuildSelectString(){
			m_sSelect="SELECT ";
			// The record GUID is always selected first, which is why SetColumnIndexes fixes the
			// GUID column at index 0.
			m_sSelect += m_sTable+".GUID";

			{
				int iCount=Columns.Count;
				for(int i=0;i<iCount;i++){
					ViewGridColumn C=(ViewGridColumn)Columns[i];
                    // Columns that are not queried still get a NULL alias so that the VG_COLUMNn
                    // numbering keeps matching list positions.
                    if(!C.bQuery){
						m_sSelect+=", ";
						m_sSelect+=	"NULL AS "+COL_COLUMN+(i+1).ToString();
                    }
					else if(C.sDbSql.Length>0){
						m_sSelect+=", ";
						m_sSelect+=	C.sDbSql+" AS "+COL_COLUMN+(i+1).ToString();
					}
					else if(C.sDbColumn.Length>0){
						string sColumn=C.sDbColumn;
                        string sEntireColumn="";
						string [] sCol=sColumn.Split(new char[]{'.'});
						// A bare field name is qualified with the main table, so with table Orders
						// the value "Name" becomes "[Orders].[Name] AS VG_COLUMN2" when it is the
						// second entry.
						if(sCol.Length==1){
                            sEntireColumn="[" + m_sTable + "].[" + sCol[0] + "]";
						}
						else{
							string sTable=sCol[0];
                            string sColField=sCol[1];
                            sEntireColumn = "[" + sTable + "].[" + sColField + "]";
						}
						m_sSelect += ", ";
						m_sSelect +=	sEntireColumn+" AS "+COL_COLUMN+(i+1).ToString();
					}
				}
			}
            //----------
			{
				int iCount=Groups.Count;
				for(int i=0;i<iCount;i++){
					ViewGridColumn C=(ViewGridColumn)Groups[i];
					if(C.bQuery){
						string sColumn=C.sDbColumn;
                        string sGuidColumn = C.sDbGuidColumn;

                        string sTable = "";
                        string sColField = "";
                        string sExpress = "";
                        // A queried group column must be written as "Table.Field"; a value without
                        // a dot leaves sCol with one element, and reading sCol[1] throws.
                        string[] sCol = sColumn.Split(new char[] { '.' });
                        sTable = sCol[0];
                        sColField = sCol[1];
                        sExpress = sTable + "." + sColField;

                        // Text that already contains a bracket is used as written; otherwise both
                        // parts are bracketed, so "Cust.Region" becomes "[Cust].[Region]".
                        if (sExpress.IndexOf('[') < 0)
                        {
                            sExpress = "[" + sTable + "].[" + sColField + "]";
                        }

                        string sExpress2 = "";
                        // sDbGuidColumn is split the same way, so it must also contain a dot.
                        string[] sCol2 = sGuidColumn.Split(new char[] { '.' });
                        string sTable2 = sCol2[0];
                        string sColField2 = sCol2[1];
                        sExpress2 = sTable2 + "." + sColField2;

                        if (sExpress2.IndexOf('[') < 0)
                        {
                            sExpress2 = "[" + sTable2 + "].[" + sColField2 + "]";
                        }

						m_sSelect += ", ";
						m_sSelect +=	sExpress+" AS "+COL_GROUP+(i+1).ToString();
					}
				}
			}
        }
		//--------------------------
		private void BuildFromString(){
			// Collects the join definitions from Groups first and then Columns, keeping one entry
			// per distinct sColumnFrom value; with no joins the query reads from the main table
			// alone.
			m_sFrom="FROM";
            ArrayList FroList=new ArrayList();
            ArrayList FroNames = new ArrayList();
            {
                for (int i = 0; i < Groups.Count; i++)
                {
                    ViewGridColumn C = (ViewGridColumn)Groups[i];
                    // Globals.StringInArray returns a negative value when the text is absent, so a
                    // repeated sColumnFrom is skipped and its join is emitted only once.
                    if (C.sColumnFrom.Length > 0 && Globals.StringInArray(FroNames, C.sColumnFrom) < 0)
                    {
                        FroNames.Add(C.sColumnFrom);
                        FroList.Add(C);
                    }
                }
            }
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    ViewGridColumn C = (ViewGridColumn)Columns[i];
                    if (C.sColumnFrom.Length > 0 && Globals.StringInArray(FroNames, C.sColumnFrom) < 0)
                    {
                        FroNames.Add(C.sColumnFrom);
                        FroList.Add(C);
                    }
                }
            }

			FroNames=new ArrayList();
            if (FroList.Count > 0)
            {
                for (int i = 0; i < FroList.Count; i++)
                {
                    ViewGridColumn C = (ViewGridColumn)FroList[i];
                    if (C.sColumnFrom.Length > 0 && Globals.StringInArray(FroNames, C.sColumnFrom) < 0)
                    {
                        FroNames.Add(C.sColumnFrom);
                        string sColumnFrom = C.sColumnFrom;
                        string sColumnTo = C.sColumnTo;
                        // sColumnFrom and sColumnTo must both be "Table.Field"; the left side
                        // names the table already in the FROM list and the right side names the
                        // table being joined.
                        string[] cFro = sColumnFrom.Split(new char[] { '.' });
                        string[] cTo = sColumnTo.Split(new char[] { '.' });

                        string sTableFro = cFro[0];
                        string sColFro = cFro[1];
                        string sTableTo = cTo[0];
                        string sColTo = cTo[1];
                        // The first join's left table becomes the base of FROM, preceded by one
                        // opening parenthesis for every join after the first, so the joins nest
                        // left to right.
                        if (i == 0)
                        {
                            m_sFrom += "\n    ";
                            for (int k = 1; k < FroList.Count; k++)
                            {
                                m_sFrom += "(";
                            }
                            m_sFrom += " [" + sTableFro + "]";
                        }

                        m_sFrom += "\n    LEFT OUTER JOIN [" + sTableTo + "] ON";
                        m_sFrom += "\n        ([" + sTableFro + "].[" + sColFro + "] = [" + sTableTo + "].[" + sColTo + "])";
                        // Every join but the last closes one parenthesis; with three joins the
                        // text is "(( [A] LEFT OUTER JOIN [B] ON (...) ) LEFT OUTER JOIN [C] ON
                        // (...) ) LEFT OUTER JOIN [D] ON (...)".
                        if (i < FroList.Count - 1)
                        {
                            m_sFrom += " )";
                        }
                    }
                }
            }
            else{
                m_sFrom += "\n    [" + m_sTable + "]";
            }
		}
		//--------------------------
		private void BuildWhereString(){
            if (Owner == null) return;
			string sWhere="";
			m_sWhere="";
            // The owner supplies the condition text without the WHERE keyword; an empty result
            // leaves the query without a WHERE part.
            Owner.BuildWhereString(ref sWhere);
			if(sWhere.Length>0){
				m_sWhere="WHERE "+sWhere;
			}
		}
		//--------------------------
		private void BuildOrderByString(){
            // Order by the groups first, then by the matching sort column if requested.
			
            int iCount=Groups.Count;
			m_sOrderBy="";
			ArrayList Orders=new ArrayList();
			{
				for(int i=0;i<iCount;i++){
					ViewGridColumn C=(ViewGridColumn)Groups[i];
					// A custom order expression wins; otherwise "[Table].[Field]" is built from
					// sDbColumn with Globals.StripParentheses applied to each part.
					string sCol=C.sDbSqlOrderBy;

					string sColumn=C.sDbColumn;
                    string[] cCol = sColumn.Split(new char[] { '.' });
                    string sTable = cCol[0];
                    string sColF = cCol[1];

                    Globals.StripParentheses(ref sTable);
                    Globals.StripParentheses(ref sColF);
					if(sCol.Length<=0){
						sCol = "[" + sTable + "].[" + sColF + "]";
					}
					// The trimmed text is compared with the texts already added, so a group that
					// orders by the same expression as an earlier one adds nothing.
					if(Globals.StringInArray(Orders,sCol.Trim())<0){
                        Orders.Add(sCol);
						if(m_sOrderBy.Length>0){
							m_sOrderBy+=",";
						}
						m_sOrderBy+="\n    "+sCol;
					}
				}
			}
			{
                bool bAsc = true;  // <---- should always be true. No other options
                int iPostCount = Columns.Count;
                for (int i=0; i<iPostCount; i++){
                    ViewGridColumn C = (ViewGridColumn)Columns[i];
                    if(C.bCanSortBy) {
                        // Only the entry that is marked sortable and whose sDbColumn equals
                        // m_sSortDbColumn is added, after all group orderings, so sorting happens
                        // within groups.
                        if (string.Compare(C.sDbColumn, m_sSortDbColumn) == 0) {
                            string sCol = C.sDbSqlOrderBy;
                            string sColumn = C.sDbColumn;
                            string[] cCol = sColumn.Split(new char[] { '.' });
                            // A name without a dot is qualified with the main table, as in
                            // BuildSelectString.
                            string sTable = cCol.Length > 1 ? cCol[0] : m_sTable;
                            string sColFld = cCol.Length > 1 ? cCol[1] : cCol[0];

                            Globals.StripParentheses(ref sTable);
                            Globals.StripParentheses(ref sColFld);
                            if (sCol.Length <= 0) {
                                sCol = "[" + sTable + "].[" + sColFld + "] "; 
                            }
                            // Skipped when a group already orders by the same expression; for
                            // groups Region and sort column Amount the result is "ORDER BY\n
                            // [Orders].[Region],\n    [Orders].[Amount]  ASC".
                            if (Globals.StringInArray(Orders, sCol.Trim()) < 0) {
                                Orders.Add(sCol);
                                sCol += bAsc ? " ASC" : " DESC";
                                if (m_sOrderBy.Length > 0) {
                                    m_sOrderBy += ",";
                                }
                                m_sOrderBy += "\n    " + sCol;
                            }
                        }
                    }
				}
			}
			if(m_sOrderBy.Length>0){
				m_sOrderBy="ORDER BY "+m_sOrderBy;
			}
		}
		//--------------------------
		public int GetNumRecords(){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return 0;
            }

			return dt.Rows.Count;
		}
		//--------------------------
		private void AddSpecialColumns(){
            // Adds the marker columns the grid passes rely on when the query did not return them;
            // DataColumnCollection.Add(string) creates string columns, so the flags and levels are
            // stored and compared as text such as "1".
            DataTable dt = Tables["ViewGridRecordset"];
            if (dt == null)
            {
                return;
            }
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string s = dt.Columns[i].ToString();
            }
			if(dt.Columns[COL_GROUP]==null){
				dt.Columns.Add(COL_GROUP);
			}
			if(dt.Columns[COL_LEVEL]==null){
				dt.Columns.Add(COL_LEVEL);
			}
			if(dt.Columns[COL_LEVELNAME]==null){
				dt.Columns.Add(COL_LEVELNAME);
			}
            if (dt.Columns[COL_LEVELGUID] == null)
            {
                dt.Columns.Add(COL_LEVELGUID);
            }
			if(dt.Columns[COL_HIDDEN]==null){
				dt.Columns.Add(COL_HIDDEN);
			}
            // Called after the markers exist, so the owner can add its own columns next to them.
            Owner.OnAddSpecialColumns();
		}
		//--------------------------
		public void SetColumnIndexes(){
            DataTable dt = Tables["ViewGridRecordset"];
            if (dt == null)
            {
                return;
            }
            int i;
            for (int k = 0; k < dt.Columns.Count; k++)
            {
                string s = dt.Columns[k].ToString();
            }

			{
				// The GUID column is taken as index 0 because BuildSelectString always selects it
				// first.
				m_idxGuidCol      = 0;
				m_idxGroupCol     = dt.Columns.IndexOf(COL_GROUP);
				m_idxLevelCol     = dt.Columns.IndexOf(COL_LEVEL);
				m_idxLevelNameCol = dt.Columns.IndexOf(COL_LEVELNAME);
				m_idxLevelGuidCol = dt.Columns.IndexOf(COL_LEVELGUID);
				m_idxHiddenCol    = dt.Columns.IndexOf(COL_HIDDEN);

                this.DataGridViewAttributes.idxGuidCol		= 0;
                this.DataGridViewAttributes.idxGroupCol		= dt.Columns.IndexOf(COL_GROUP);
                this.DataGridViewAttributes.idxLevelCol		= dt.Columns.IndexOf(COL_LEVEL);
                this.DataGridViewAttributes.idxLevelNameCol	= dt.Columns.IndexOf(COL_LEVELNAME);
                this.DataGridViewAttributes.idxLevelGuidCol = dt.Columns.IndexOf(COL_LEVELGUID);
                this.DataGridViewAttributes.idxHiddenCol	= dt.Columns.IndexOf(COL_HIDDEN);
			}
            {
                int iCount = Columns.Count;
                for (i = 0; i < iCount; i++)
                {
                    ViewGridColumn C = (ViewGridColumn)Columns[i];
                    // Maps each grid column back to its table index through its VG_COLUMNn alias;
                    // this lookup only works before ReplaceColumnNames renames the aliases.
                    string sColumn = COL_COLUMN + (i + 1).ToString();
					C.m_iColumnIdx		= dt.Columns.IndexOf(sColumn);
					// If several columns are flagged as the hierarchy column, the last one wins.
					if(C.bHierarchyCol){
						m_idxHierarchyCol	= C.m_iColumnIdx;
					}
					if(C.bHierarchyCol){
						this.DataGridViewAttributes.idxHierarchyCol = C.m_iColumnIdx;
					}
				}
			}
            {
				int iCount=Groups.Count;
                for (i=0; i<iCount; i++){
                    ViewGridColumn C = (ViewGridColumn)Groups[i];
					string sColumn=COL_GROUP+(i+1).ToString();
					C.m_iColumnIdx		= dt.Columns.IndexOf(sColumn);
				}
			}
            
            // Runs last, so the owner sees every index already resolved.
            Owner.OnSetColumnIndexes();
        }
        //--------------------------
        public void CreateGroupRows(){
            DataTable dt = Tables["ViewGridRecordset"];
            if (dt == null) return;
            // Without a hierarchy, GUID, group or level column no header rows can be written, so
            // the table is left as loaded.
            if (m_idxHierarchyCol < 0 || m_idxGuidCol < 0 || m_idxGroupCol < 0 || m_idxLevelCol < 0){
                return;		// sanity
            }

            int iTotalGroups = Groups.Count;

            int iPrevRow = -1;
            for (int i = 0; i < dt.Rows.Count; i++){
                DataRow CurRow = dt.Rows[i];

                string sCheck = CurRow[m_idxHierarchyCol].ToString();

                int iCurLevel = -1;
                string sPrevLevel = "----";
                // The level and level GUID come from the owner's SetRowLevel pass, which Fill runs
                // before this method.
                iCurLevel = Globals.StringToLong(CurRow[m_idxLevelCol].ToString());
                string sCurLevelName = CurRow[m_idxLevelNameCol].ToString();
                string sCurLevelGuid = CurRow[m_idxLevelGuidCol].ToString();

                DataRow PrevRow = null;
                if (iPrevRow >= 0){
                    PrevRow = dt.Rows[iPrevRow];
                    int idx = Globals.StringToLong(CurRow[m_idxLevelCol].ToString());
                    string PrevLevelName = PrevRow[m_idxLevelNameCol].ToString();
                    sPrevLevel = PrevRow[m_idxLevelGuidCol].ToString();
                }

                // iPrevRow is set before any insertion at i and then shifted by iNumRows, so it
                // keeps pointing at this data row after headers are placed above it.
                iPrevRow = i;

                // A row on the same path as the previous row needs no new headers.
                if (sCurLevelGuid == sPrevLevel) continue;

                int iNumRows = 0;
                {
                    ArrayList CurPath = new ArrayList();
                    ArrayList CurPath2 = new ArrayList();

                    ArrayList PrevPath = new ArrayList();
                    ArrayList PrevPath2 = new ArrayList();

                    // The owner returns the row's ancestor names and GUIDs from the shallowest
                    // level to the deepest; for the first row PrevRow is null and the owner's
                    // handling of null decides the previous path.
                    Owner.GetGroupLevels(CurRow, ref CurPath, ref CurPath2);
                    Owner.GetGroupLevels(PrevRow, ref PrevPath, ref PrevPath2);
                    // Walks from the deepest level upward and stops at the first level whose GUID
                    // matches the previous row's path at the same depth, because every level above
                    // it is already headed.
                    for (int k = CurPath.Count - 1; k >= 0; k--)
                    {
                        string sPrevLevelName = "";
                        if (PrevPath.Count > k)
                        {
                            sPrevLevelName = (string)PrevPath[k];
                        }
                        string sPrevLevelGuid = PrevPath2.Count > k ? (string)PrevPath2[k] : "";
                        string sCurLevelName2 = CurPath.Count > k ? (string)CurPath[k] : "";
                        string sCurLevelGuid2 = CurPath2.Count > k ? (string)CurPath2[k] : "";
                        if (sCurLevelGuid2 != "" && sCurLevelGuid2 != sPrevLevelGuid)
                        {
                            DataRow NewRow = dt.NewRow();
                            // Each header is inserted at i, so a shallower header inserted later
                            // pushes the deeper one below it and the headers end up in top-down
                            // order.
                            dt.Rows.InsertAt(NewRow, i);
                            NewRow[m_idxHierarchyCol] = sCurLevelName2;
                            NewRow[m_idxGuidCol] = sCurLevelGuid2;
                            NewRow[m_idxGroupCol] = "1";
                            // Example: a data row at level 3 whose district and region both
                            // changed gets the district header at level 2 on the first pass and
                            // the region header at level 1 on the second.
                            NewRow[m_idxLevelCol] = iCurLevel - iNumRows - 1;
                            iNumRows++;
                            continue;
                        }
                        break;
                    }
                    // Skips over the inserted headers so the loop continues after the current data
                    // row.
                    i += iNumRows;

                    if (iPrevRow >= 0)
                    {
                        iPrevRow += iNumRows;
                    }
                }
            }

            // The grand-total row goes in last, at index 0 with level 0, above every group header.
            if (bTotalsAtTop && dt.Rows.Count > 0)
            {
                DataRow NewRow = dt.NewRow();
                dt.Rows.InsertAt(NewRow, 0);
                NewRow[m_idxHierarchyCol] = "Totals";
                NewRow[m_idxGuidCol] = ViewGridRecordset.ROW_GUID_TOTALS_TOP;
                NewRow[m_idxGroupCol] = "1";
                NewRow[m_idxLevelCol] = 0;
            }
        }
        //--------------------------
        public void CreateGroupRows_OLD() {
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            if (m_idxHierarchyCol < 0 || m_idxGuidCol < 0 || m_idxGroupCol < 0 || m_idxLevelCol < 0)
            {
                return;		// sanity
            }
            //
            int iTotalGroups=Groups.Count;

            int iPrevRow = -1;
            int iCurRow = 0;
            int iLeft = dt.Rows.Count;
            // Older header builder: it compares each group's value with the previous row and, when
            // it changes, inserts a header row and then headers for each parent GUID reported by
            // the group's GroupOwner.
            for(int i=0; i<iLeft; i++){
                DataRow CurRow=dt.Rows[i];
                DataRow PrevRow=null;
                if(iPrevRow>=0){
                    PrevRow=dt.Rows[iPrevRow];
                }
                for(int j=0; j<iTotalGroups; j++){
                    ViewGridColumn G=(ViewGridColumn)Groups[j];

                    string sValue1=CurRow[G.m_iColumnIdx].ToString();
					string sValue0="----";
                    if(PrevRow!=null){
                        sValue0=PrevRow[G.m_iColumnIdx].ToString();
                    }
                    if(sValue1!=sValue0){
                        string sGuid1=CurRow[G.m_iGuidIdx].ToString();
                        if(sGuid1.Length>0){
                            bool bTotal=true;
                            int iParentLevel=j;
                            if(G.GroupOwner!=null){
                                // GroupOwner may replace the header text, report the parent's
                                // depth, and turn off totalling for this GUID; with bGroupAtParent
                                // the header is built for the parent GUID instead.
                                G.GroupOwner.GetGroupLevelInfo(sGuid1, ref iParentLevel, ref sValue1, ref bTotal);
                                if(G.bGroupAtParent){
                                    sGuid1=G.GroupOwner.GetParentGuid(sGuid1);
                                    G.GroupOwner.GetGroupLevelInfo(sGuid1, ref iParentLevel, ref sValue1, ref bTotal);
                                }
                            }
                            iCurRow=j+iParentLevel+1;

                            if(bTotal){
                                int iNumRows2=0;
                                do{
                                    // A GUID that already has a row is not inserted again, so
                                    // shared ancestors get a single header.
                                    int iExists=FindRowGuid(sGuid1);
                                    if(iExists>=0){
                                        break;
                                    }
                                    DataRow NewRow=dt.NewRow();
                                    dt.Rows.InsertAt(NewRow, i);
                                    NewRow[m_idxHierarchyCol]=sValue1;
                                    NewRow[m_idxGuidCol]=sGuid1;
                                    NewRow[m_idxGroupCol]="1";
                                    NewRow[m_idxLevelCol]=j+iParentLevel;
                                    i++;
                                    //
                                    iNumRows2++;
                                    if(G.GroupOwner==null){
                                        break;
                                    }
                                    sGuid1=G.GroupOwner.GetParentGuid(sGuid1);
                                    G.GroupOwner.GetGroupLevelInfo(sGuid1, ref iParentLevel, ref sValue1, ref bTotal);
                                }
                                while(bTotal && sGuid1!=null && sGuid1.Length>0 && iParentLevel>=0);

                                iLeft+=iNumRows2;
                            }
                        }
                    }
                }

                // The data row itself is marked as a non-group row at the level just below its
                // deepest header.
                dt.Rows[i][m_idxGroupCol]="0";
                dt.Rows[i][m_idxLevelCol]=iCurRow;
                iPrevRow=i;
            }

            if(bTotalsAtTop && iLeft>0){
                DataRow NewRow=dt.NewRow();
                dt.Rows.InsertAt(NewRow, 0);
                NewRow[m_idxHierarchyCol]="Totals";
                NewRow[m_idxGuidCol]=ROW_GUID_TOTALS_TOP;
                NewRow[m_idxGroupCol]="1";
                NewRow[m_idxLevelCol]=0;
            }
        }
        //--------------------------
        private int FindRowGuid(string sGuid){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return -1;
            }
            
			if(m_idxGuidCol<0){
				return -1;		// something is wrong
			}

            int iFound=-1;
            int iNumRows=dt.Rows.Count;
            for(int i=0; i<iNumRows; i++){
                string sRowGuid=(string)dt.Rows[i][m_idxGuidCol];
                if(string.Compare(sGuid, sRowGuid, true)==0){
                    iFound=i;
                    break;
                }
            }
            return iFound;
        }
        //--------------------------
        public void TotalGroups(){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }

			int i=0;
			// Row 0 is the grand-total row, which is totalled separately at the end because its
			// range covers the whole table.
			if(bTotalsAtTop){
				i=1;
			}
            int iRows=dt.Rows.Count;
            for(; i<iRows; i++){
                DataRow Row=dt.Rows[i];
                string sGroup=Row[m_idxGroupCol].ToString();
                string sGuid=Row[m_idxGuidCol].ToString();
                if(sGroup=="1"){
                    int iNext=i+1;
                    // TotalGroupRow totals the whole block under this header, nested groups
                    // included, and returns the index after it; the loop resumes there so no row
                    // is totalled twice.
                    TotalGroupRow(Row, ref iNext);
                    i=iNext-1;
                }
            }

            if(bTotalsAtTop && iRows>0){
                DataRow Row=dt.Rows[0];
                // The grand total runs after every group below it has been totalled, starting its
                // range at row 1 with level 0.
                Owner.OnTotalGroupRow(dt.Rows, Row, 1, 0);
            }
        }
        //--------------------------
        public void TotalGroupRow(DataRow GroupRow, ref int iStartRow){
		// Sets values on the total row based on the rows beneath it
			
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            // Levels are stored as text and converted with Globals.StringToLong before comparing.
            string sLevel=GroupRow[m_idxLevelCol].ToString();
			string sGuid=GroupRow[m_idxGuidCol].ToString();
            int iLevel=Globals.StringToLong(sLevel);
            int iStartRow2=iStartRow;

            bool bAtTop=(sGuid==ROW_GUID_TOTALS_TOP);

            // subtotal all the groups below it
            int iRow;
            int iRowCount=dt.Rows.Count;
            // The block ends at the first row whose level is not deeper than the header's; e.g. a
            // level-1 header at row 2 with rows of levels 2, 3, 3, 2, 3, 1 ends at row 8.
            for (iRow=iStartRow; iRow<iRowCount; iRow++){
                DataRow Row2=dt.Rows[iRow];
                string sGroupN=Row2[m_idxGroupCol].ToString();
                string sLevelN=Row2[m_idxLevelCol].ToString();
                bool bIsGroup=(sGroupN=="1");
                int iLevel2=Globals.StringToLong(sLevelN);
                if(iLevel2<=iLevel){
                    break;
                }
                // Nested group headers are totalled first through recursion, so each parent's
                // callback runs after its children's totals are in place.
                if(bIsGroup){
                    int iNext2=iRow+1;
                    TotalGroupRow(Row2, ref iNext2);
                    iRow=iNext2-1;
                }
            }

            iStartRow=iRow;
            // The owner receives the block's first row and the header's level and computes the
            // group's values itself; on return iStartRow points past the block.
            Owner.OnTotalGroupRow(dt.Rows, GroupRow, iStartRow2, iLevel);
        }
        //--------------------------
        public void TotalRow(DataRow GroupRow, DataRow Row){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }

            for(int iCol=0; iCol<Columns.Count; iCol++){
                ViewGridColumn G=(ViewGridColumn)Columns[iCol];
				if(G.nTotal!=ViewGridColumn.GRID_TOTAL.GT_NONE){
					string sSubValue=GroupRow[(G.m_iColumnIdx)].ToString();
					string sDetailRow=Row[G.m_iColumnIdx].ToString();

					Type DataType=dt.Columns[G.m_iColumnIdx].DataType;
					sSubValue=TotalColumnValue(DataType,G.nTotal,sSubValue,sDetailRow);
                    // An empty result leaves the header cell as it was, which is how MIN and MAX
                    // skip values they cannot use.
                    if(sSubValue.Length>0){
                        GroupRow[G.m_iColumnIdx]=sSubValue;
				    }
				}
			}
		}
		//--------------------------
		private string TotalColumnValue(Type DataType, ViewGridColumn.GRID_TOTAL nTotal, string sGroup, string sValue){
            switch(nTotal){
            case ViewGridColumn.GRID_TOTAL.GT_SUM:{
                    double dGroup=Globals.StringToDouble(sGroup);
                    double dValue=Globals.StringToDouble(sValue);
                    dGroup+=dValue;
                    // For non-integer columns the sum is rewritten with two decimals in the current
                    // culture each time, so 12.5 plus 3 gives "15.50" and whole numbers become
                    // "15.00". Integer columns are written without decimals.
                    bool bInteger=DataType==typeof(int) || DataType==typeof(long) || DataType==typeof(short) || DataType==typeof(byte);
                    sGroup=bInteger ? dGroup.ToString("F0") : dGroup.ToString("F2");
                    return sGroup;
                }
            case ViewGridColumn.GRID_TOTAL.GT_MIN:
                // Only Int32 columns take the integer path; an empty header value is replaced by
                // the detail value, so the first detail row starts the minimum.
                if(DataType==System.Type.GetType("System.Int32")){
                    int iGroup=Globals.StringToLong(sGroup);
                    int iValue=Globals.StringToLong(sValue);
                    if(iGroup>iValue || sGroup.Length==0){
                        iGroup=iValue;
				    }
						sGroup=iGroup.ToString();
						return sGroup;
					}
					else if(Globals.IsValidDate(sGroup) && Globals.IsValidDate(sValue)){
						DateTime dtGroup=System.Convert.ToDateTime(sGroup);
						DateTime dtValue=System.Convert.ToDateTime(sValue);
						if(dtValue<dtGroup){
							dtGroup=dtValue;
						}
						if(dtGroup<new DateTime(1970,1,1)){
							return "";
						}
						sGroup=dtGroup.ToString();
						return sGroup;
					}
					else if(sGroup.Length==0 && Globals.IsValidDate(sValue)){
                        if(System.Convert.ToDateTime(sValue)<new DateTime(1970,1,1)){
                            return "";
                        }
                        return sValue;
					}
				break;
			case ViewGridColumn.GRID_TOTAL.GT_MAX:
				// Same structure as MIN with the comparison reversed; on the Int32 path the larger
				// value is kept.
				if(DataType==System.Type.GetType("System.Int32")){
						int dGroup=Globals.StringToLong(sGroup);
						int dValue=Globals.StringToLong(sValue);
						if(dGroup<dValue){
							dGroup=dValue;
						}
						sGroup=dGroup.ToString();
						return sGroup;
					}
					else if(Globals.IsValidDate(sGroup) && Globals.IsValidDate(sValue)){
						DateTime dtGroup=System.Convert.ToDateTime(sGroup);
						DateTime dtValue=System.Convert.ToDateTime(sValue);
						if(dtValue>dtGroup){
							dtGroup=dtValue;
						}
						if(dtGroup<new DateTime(1970,1,1)){
							return "";
						}
                        sGroup=dtGroup.ToString();
						return sGroup;
					}
					else if(sGroup.Length==0 && Globals.IsValidDate(sValue)){
                        if(System.Convert.ToDateTime(sValue)<new DateTime(1970,1,1)){
                            return "";
                        }
                        return sValue;
					}
				break;
			}
			// Unknown total types and values that fit no branch give "", which TotalRow treats as
			// no change.
			return "";
		}
		//--------------------------
		private void SetRowLevels(){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
			int iRows=dt.Rows.Count;
			for(int i=0; i<iRows; i++){
                DataRow CurRow=dt.Rows[i];
                // The owner fills each row's level, level name and level GUID, which
                // CreateGroupRows reads afterwards.
                Owner.SetRowLevel(CurRow);
			}
        }
        //--------------------------
        private void SetPreGroupRowColumnText(){
            // Skipped when the owner reports it has no text to set before grouping, so rows are
            // not walked for nothing.
            if(!Owner.HasPreGroupColumnText()){
                return;
            }

            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            int iRows=dt.Rows.Count;
            for(int i=0; i<iRows; i++){
                DataRow CurRow=dt.Rows[i];
                Owner.SetPreGroupRowColumnText(CurRow);
            }
        }
        //--------------------------
        private void SetRowObjects(){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            int iRows=dt.Rows.Count;
            // Runs before any header rows exist, so the owner sees only data rows here.
            for(int i=0; i<iRows; i++){
                DataRow CurRow=dt.Rows[i];
                Owner.SetRowObjects(CurRow);
            }
        }
        //--------------------------
        private void SetRowColumnObjects(){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            int iRows=dt.Rows.Count;
            // Runs after CreateGroupRows, so header rows are included in this walk.
            for(int i=0; i<iRows; i++){
                DataRow CurRow=dt.Rows[i];
                Owner.SetRowColumnObject(CurRow);
            }
            // Called once with the whole row collection after the per-row calls.
            Owner.AfterSetRowColumnObjects(dt.Rows);
        }
        //--------------------------
        private void SetRowColumnText(){
            // Runs after totals, so the owner can rewrite the text of both data and total cells.
            if(!Owner.HasSpecialColumnText()){
                return;
            }

            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            int iRows=dt.Rows.Count;
            for(int i=0; i<iRows; i++){
                DataRow CurRow=dt.Rows[i];
                Owner.SetRowColumnText(CurRow);
            }
        }
        //--------------------------
        private void ReplaceColumnNames(){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            int iCols=dt.Columns.Count;
            for(int i=0; i<iCols; i++){
                DataColumn col=dt.Columns[i];
                // Aliases are turned into display headers here; after this pass no column can be
                // found by its VG_COLUMNn name.
                if(col.ColumnName.StartsWith(COL_COLUMN)){
                    ViewGridColumn G=FindColumnByGridName(col.ColumnName);
                    col.ColumnName=G.sHeader;
                }
            }
		}
		//--------------------------
		private void BuildHiddenColumnArray(){
            // A fresh list is made on every build so that hidden indexes from an earlier fill do
            // not carry over.
            this.DataGridViewAttributes.HiddenColumns=new ArrayList();
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            int iCols=dt.Columns.Count;
            for(int i=0; i<iCols; i++){
                DataColumn col=dt.Columns[i];
                // The GUID and every marker column are hidden by index; the checks test name
                // prefixes, so an owner column whose name starts with a marker name is hidden as
                // well.
                if(col.ColumnName=="GUID"){
                    this.DataGridViewAttributes.HiddenColumns.Add(i);
                }
				else if(col.ColumnName.StartsWith(COL_GROUP)){
                    this.DataGridViewAttributes.HiddenColumns.Add(i);
                }
				else if(col.ColumnName.StartsWith(COL_HIDDEN)){
                    this.DataGridViewAttributes.HiddenColumns.Add(i);
                }
                else if(col.ColumnName.StartsWith(COL_HIERARCHY)){
                    this.DataGridViewAttributes.HiddenColumns.Add(i);
                }
                else if(col.ColumnName.StartsWith(COL_LEVEL)){
                    this.DataGridViewAttributes.HiddenColumns.Add(i);
				}
                else if(col.ColumnName.StartsWith(COL_LEVELNAME)){
                    this.DataGridViewAttributes.HiddenColumns.Add(i);
                }
                else if(col.ColumnName.StartsWith(COL_LEVELGUID)){
                    this.DataGridViewAttributes.HiddenColumns.Add(i);
                }
                else if(col.ColumnName.StartsWith(COL_LEVEL)){
                    this.DataGridViewAttributes.HiddenColumns.Add(i);
                }
            }

            // The owner can append more indexes to hide.
            Owner.OnAddToHiddenColumnArray(this.DataGridViewAttributes.HiddenColumns);
        }
		//--------------------------
		private void BuildGridViewAttributes(){
            // The collections are recreated before the early returns, so callers always get empty
            // collections rather than ones from an earlier fill.
            this.DataGridViewAttributes.ShadedCells=new Dictionary<string, long>();
            this.DataGridViewAttributes.ShadedRows=new Dictionary<string,long>();
            this.DataGridViewAttributes.WideRows=new ArrayList();

			if(this.DataGridViewAttributes.idxLevelCol<0){
				return;
			}
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return;
            }
            int iRows=dt.Rows.Count;
			for(int iRow=0; iRow<iRows; iRow++){
                DataRow CurRow=dt.Rows[iRow];
                string sGuid=CurRow[this.DataGridViewAttributes.idxGuidCol].ToString();

                // Only group and total rows are shaded; keys are the row index as text and values
                // are ARGB integers.
                if(Globals.StringToBool(CurRow[this.DataGridViewAttributes.idxGroupCol].ToString())){
					long lLevel=Globals.StringToLong(CurRow[this.DataGridViewAttributes.idxLevelCol].ToString());
					Color c=Color.FromArgb(200,200,255);
                    if(lLevel>0){
                        c=Color.FromArgb(240,240,255);
                    }
                    if(CurRow[this.DataGridViewAttributes.idxGuidCol].ToString()==ViewGridRecordset.ROW_GUID_TOTALS_TOP){
                        c=Color.FromArgb(255,128,64);
                    }

                    this.DataGridViewAttributes.ShadedRows.Add(iRow.ToString(),c.ToArgb());
                    // Top-level headers, the grand-total row included, are also listed as wide
                    // rows.
                    if(lLevel==0){
                        this.DataGridViewAttributes.WideRows.Add(iRow);
                    }
				}

                // Called for every row, data rows included, with the shared attribute object
                // passed by reference.
                Owner.AddGridViewAttributes(iRow, CurRow, sGuid, ref this.DataGridViewAttributes);
			}
		}
		//--------------------------
		private void BuildColumnAlignArray(){
            this.DataGridViewAttributes.ColAlign=new Dictionary<string,long>();
            int iGridCols=Columns.Count;
            for(int i=0; i<iGridCols; i++){
                ViewGridColumn G=(ViewGridColumn)Columns[i];
                // Keys are 1-based like the VG_COLUMNn aliases, and only columns with a non-zero
                // alignment are stored.
                if(G.HAlign!=0){
                    this.DataGridViewAttributes.ColAlign.Add((i+1).ToString(),G.HAlign);
                }
            }
		}
		//--------------------------
		private void BuildColumnFmtArray(){
            this.DataGridViewAttributes.ColFmt=new Dictionary<string,string>();
            int iGridCols=Columns.Count;
            for(int i=0; i<iGridCols; i++){
                ViewGridColumn G=(ViewGridColumn)Columns[i];
                // Same 1-based keys; columns without a format string are left out.
                if(!string.IsNullOrEmpty(G.sColmFmt)){
                    this.DataGridViewAttributes.ColFmt.Add((i+1).ToString(),G.sColmFmt);
                }
            }
		}
		//--------------------------
		public bool IsColumnCheckbox(int idx){
			int iGridCols=Columns.Count;
			for(int i=0; i<iGridCols; i++){
                ViewGridColumn G=(ViewGridColumn)Columns[i];
                if(idx==G.m_iColumnIdx){
                    return G.ColmType == ViewGridColumn.ColumnType.CheckBox;
                }
			}
			return false;
		}

		// Sorting
		//-----------------------
		public ViewGridColumn FindColumnByIndex(int idx){
			int iGridCols=Columns.Count;
			for(int i=0; i<iGridCols; i++){
				ViewGridColumn G=(ViewGridColumn)Columns[i];
				if(idx==G.m_iColumnIdx){
					return G;
				}
			}

			int iGrps=Groups.Count;
			for(int i=0; i<iGrps; i++){
				ViewGridColumn G=(ViewGridColumn)Groups[i];
				if(idx==G.m_iColumnIdx){
					return G;
				}
			}

			return null;
		}
        //-----------------------
        public bool GetRowInfo(int iRow, ref DataRow Row, ref string sGuid, ref bool bGroup, ref int iLevel){
            DataTable dt=Tables["ViewGridRecordset"];
            if (dt==null){
                Fill();
            }
            if (dt==null){
                return false;
            }
            if(iRow>=dt.Rows.Count){
                return false;
            }
            Row=dt.Rows[iRow];
            GetRowInfo(Row, ref sGuid, ref bGroup, ref iLevel);
            return true;
        }
		//-----------------------
        public void GetRowInfo(DataRow Row, ref string sGuid, ref bool bGroup, ref int iLevel){
			sGuid=Row[m_idxGuidCol].ToString();
			string sGroup=Row[m_idxGroupCol].ToString();
			string sColLevel=Row[m_idxLevelCol].ToString();
			// Group and total rows carry "1" in the group column.
			bGroup=sGroup=="1";
			iLevel=Globals.StringToLong(sColLevel);
		}
        //-----------------------
        public ViewGridColumn GetColumn(int idx){
            // idx is 1-based, matching the alias numbering and the attribute keys.
            idx--;
            return (ViewGridColumn)Columns[idx];
        }
        //-----------------------
        public ViewGridColumn FindColumn(string sDbColumn){
            int iGridCols=Columns.Count;
            for(int i=0; i<iGridCols; i++){
                ViewGridColumn G=(ViewGridColumn)Columns[i];
                // The database name is matched ignoring case; returns the first match or null.
                if(string.Compare(sDbColumn,G.sDbColumn,true)==0){
                    return G;
                }
            }
            return null;
        }
        //-----------------------
        public ViewGridColumn FindColumnByGridName(string sColumn){
            if(sColumn.IndexOf(COL_COLUMN)!=0){
                return null;
            }
            int iGridCols=Columns.Count;
            // "VG_COLUMN3" becomes "3" and then index 2; names without the prefix or out of range
            // give null.
            string sGridCol=sColumn.Replace(COL_COLUMN,"");
            int iColNo=Globals.StringToLong(sGridCol);
            iColNo--;	// convert into indexed
            if(iColNo<0 || iColNo>=Columns.Count){
                return null;
            }
            return (ViewGridColumn)Columns[iColNo];
        }
        //-----------------------
        public string GetValue(string sDbColumn){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return "";
            }
            if(dt.Rows.Count==0){
                return "";
            }
            // Reads only the first row of the table; an empty table gives "".
            return dt.Rows[0][sDbColumn].ToString();
        }
        //-----------------------
        public System.Type GetColumnType(string sDbColumn){
            DataTable dt=Tables["ViewGridRecordset"];
            if(dt==null){
                return typeof(string);
            }
            if(dt.Rows.Count==0){
                return typeof(string);
            }
            // Returns the runtime type of the first row's value, which for a database null is
            // DBNull rather than the column's type.
            return dt.Rows[0][sDbColumn].GetType();
        }
		//-----------------------
		public string GetDbColumn(int idxColumn){
			// idxColumn is a 0-based position in Columns; an out-of-range position gives an empty
			// string.
			if(idxColumn<0 || idxColumn>=Columns.Count){
				return "";
			}
			ViewGridColumn G=(ViewGridColumn)Columns[idxColumn];
			return G.sDbColumn;
		}
        //-----------------------
        public bool IsColumnHierarchy(int idxColumn){
            // Same 0-based position as GetDbColumn; out of range gives false.
            if(idxColumn<0 || idxColumn>=Columns.Count){
                return false;
            }
            ViewGridColumn G=(ViewGridColumn)Columns[idxColumn];
            return G.bHierarchyCol;
        }
    }
}
