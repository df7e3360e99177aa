using System;
using System.Drawing;

namespace cysafen
{
    /// <summary>
    /// DB Grid column
    /// </summary>
    public class GridColumn : IComparable, IComparable<GridColumn>
    {
        /// <summary>
        /// Must be set (the constructor does this), because the sDbSql getter reads it.
        /// </summary>
        public GlobalVars GlobalVars;

        #region Enums

        public enum ColumnType : int
        {
            NotSet = 0,
            CheckBox,
            HyperLink,     //Stored as hyplerlink (type http:\\...)
            FilesLink,     //Renamed from OpenFilesInformLink   //withan attachment table this is a link to files in attachment table for that record - used in emails
            ForumLink,     //Renamed from SeeAllDiscussionInformLink  //withan attachment table this is a link to the discussion forum in attachment table for that record - used in emails
            Image
        }

        public enum GRID_TOTAL
        {
            GT_NONE = 0,
            GT_SUM,
            GT_MIN,
            GT_MAX
        }
        #endregion

        #region Properties

        public string sHeader = "";
        public bool bHierarchyCol;                    //Column to shown if hierarchy is present
        public string sDbColumn = "";
        public string sDbGuidColumn = "";
        public string _sDbSql = "";
        public string sAliasName = "";
        public string sDbSqlOrderBy = "";
        public string sDbHierarchy = "";
        public string sSection = "";
        public string sDescription = "";
        public string sColmFmt = "";
        public string sColmIcon = "";
        public string sSort = "";
        public int iWidthAsPerc = 0;
        public int iUsePerc = 0;
        public int iWidthAsPixels = 0;                //width as measured from the column definition string
        public bool bUsePixelWidth = false;
        public ColumnType ColmType = ColumnType.NotSet;
        public bool bCheckbox = false;
        public int HAlign = 0;
        public int HAlignHeader = 0;
        public bool bWrap = false;
        public int m_iColumnIdx = -1;
        public bool bGroupAtParent = false;
        public bool bCustom = false;                  //true if this is a non tabular column used to link to another program
        public bool bReadOnly = false;
        public bool bFrozen = false;
        public bool bBuildHdrText = false;
        public bool bZeroValuesDbNull = false;        //convert emptyv alues to DB null values
        public bool bUserGuidType = false;            //assume teh colums name probably does not allow to determine the GUID type is a user - important to define properly
        public Type ValueType = typeof(System.String);
        public GRID_TOTAL TotalType = GRID_TOTAL.GT_NONE;
        public string sTotalProperty = "";            //Custom style class to be added to cell total display
        public string sCellClickFunction = "";        //Custom javascript function to be called if this cell is clicked in the schedule engine
        public string sColumnFrom = "";               //source column when col is people
        public string sColumnTo = "";                 //target column when col is a people column - used in scheduling
        public int nSetColWidthAsGroupId;
        public bool bCanSortBy = true;                //If the column can be sorted by define (calculated fields sort by the calculation and not the display)
        public bool bQuery = true;                    //If the column can be queried by define (calculated fields query by the calculation and not the display)
        public bool bEnabled = true;                  //If the column can be present - a control on whether to use the field definition
        #endregion


        /// <summary>
        /// Under MS Access, a FORMAT( expression has 'c' or 'C' rewritten to 'Currency' on read.
        /// The stored value is unchanged, so a get can differ from what was set.
        /// </summary>
        public string sDbSql
        {
            get
            {
                if (this.GlobalVars.bMsAccess)
                {
                    if (_sDbSql.ToUpper().Contains("FORMAT("))
                    {
                        return _sDbSql.Replace("'c'", "'Currency'").Replace("'C'", "'Currency'");
                    }
                }
                return _sDbSql;
            }
            set
            {
                _sDbSql = value;
            }
        }

        #region Public functions

        public GridColumn(GlobalVars gv)
        {
            this.GlobalVars = gv;
        }

        /// <summary>
        /// Image maps to Bitmap and CheckBox to Boolean. NotSet and every link type map to String.
        /// </summary>
        public Type GetDataColumnSystemType()
        {
            switch (ColmType)
            {
                case ColumnType.CheckBox:
                    return typeof(Boolean);

                case ColumnType.HyperLink:
                    return typeof(String);

                case ColumnType.FilesLink:
                    return typeof(String);

                case ColumnType.ForumLink:
                    return typeof(String);

                case ColumnType.Image:
                    return typeof(Bitmap);
            }
            return typeof(String);
        }

        #endregion

        #region Interface functions

        /// <summary>
        /// Ordered by header, case-insensitively. Null and non-GridColumn objects compare as equal
        /// (0).
        /// </summary>
        public int CompareTo(GridColumn other)
        {
            if (other == null)
            {
                return 0;
            }

            return string.Compare(this.sHeader, other.sHeader, true);
        }
        public int CompareTo(object obj)
        {
            if (obj is GridColumn)
            {
                return this.CompareTo((GridColumn)obj);
            }

            return 0;
        }
        #endregion
    }
}
