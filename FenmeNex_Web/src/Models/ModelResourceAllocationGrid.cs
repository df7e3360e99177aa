/*
 * Builds an Infragistics grid model from resource allocation query results. BuildGridModel runs
 * everything in order: it applies the filter and settings JSON to DisplayOptions, copies the
 * chosen user, projects, dates, view type and time period into RaData, and runs the query. It then
 * turns the result table into grid columns with client-side row templates and adds selection, cell
 * editing and resizing features. ViewType, ContentType, FilterJsonString and SettingsJsonString
 * are read during that call, so their values at that moment shape both the query and the markup.
 * Any exception during the build leaves a bare GridModel whose caption carries the HTML-encoded
 * error message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

using radata;
using cysafen;
using Infragistics.Web.Mvc;
using GridColumn = Infragistics.Web.Mvc.GridColumn;


namespace FenmeNex_Web.Models
{
    /// <summary>
    /// Holds one grid's inputs, query helper and resulting model; the constructor takes its globals
    /// from the session, and BuildGridModel does all the work.
    /// </summary>
    public class ModelResourceAllocationGrid
    {
        /// <summary>
        /// Created in the constructor and recreated in SetupRaData if null; it carries the query
        /// parameters from SetupRaData into Query and holds the results afterwards.
        /// </summary>
        RaData RaData;                      // data class to handle resource alloction queries

        /// <summary>
        /// Set from RaData.TableResults after the query. BuildGridModelColumns passes it to
        /// ModelRecordsetGrid.ConvertDataTableColumnNamesToTags before it reads any column names.
        /// </summary>
        public DataTable GridDataTable;     // the datatable derived from our dataset
        /// <summary>
        /// Replaced on every BuildGridModel call; after a failure it is an empty model that shows
        /// only the error caption.
        /// </summary>
        public GridModel GridModel;         // the grid model/view/controller model (instantiated on player open, File|Open, toolbar, switch tabs)
        public string sResultsSql = "";     // the sql that was used to get our results

        // these will be passed in from ModelRecordsetChart
        public ResourceAllocationDisplayOptions DisplayOptions;
        public FilterStatus FilterStatus;
        /// <summary>
        /// A separate UserLogin built from the session globals. SetupRaData checks its bAdmin for
        /// the all-users fallback, while the non-admin fallback reads gs.UserLogin.sUserId instead.
        /// </summary>
        public UserLogin UserLogin;
        /// <summary>
        /// Copied as an int into DisplayOptions.nViewType in BuildDisplayOptions and directly into
        /// RaData.nViewType in SetupRaData.
        /// </summary>
        public RaData.VIEWTYPE ViewType;

        // input
        public string ContentType;
        /// <summary>
        /// Filter and settings JSON from the client; BuildDisplayOptions parses both on every
        /// build.
        /// </summary>
        public string FilterJsonString;
        public string SettingsJsonString;
        public string ValueString;

        /// <summary>
        /// Fetches the session globals once and builds all four helpers from that same instance.
        /// </summary>
        public ModelResourceAllocationGrid()
        {
            GlobalVars gs = SessionData.GetStGlobalVarsFromSession();
            RaData = new RaData(gs);
            DisplayOptions = new ResourceAllocationDisplayOptions(gs);
            FilterStatus = new FilterStatus(gs);
            UserLogin = new UserLogin(gs);
        }

        /// <summary>
        /// The order matters: SetupRaData reads filters, selected projects and nTimePeriod from
        /// DisplayOptions, so the options must be parsed first, and Query needs the parameters that
        /// SetupRaData sets.
        /// </summary>
        public void BuildGridModel() 
        {
            try
            {
                BuildDisplayOptions();                  // load user settings from saved client view
                SetupRaData();
                // Runs with the user, projects, dates, view type and period set just above; the
                // table it leaves in TableResults becomes the grid's data.
                RaData.Query();

                this.GridDataTable = RaData.TableResults;   // our main aggregate table

                // set our FilterStatus (ProjectNames, StartDate, EndDate string members)
                FilterStatus.FillStatus(DisplayOptions);

                // create our GridModel based on our GridDataTable
                GridModel = new GridModel();
                // A fresh Guid gives each build a unique id; the same id goes into the data-gridid
                // attribute, so client code can match the markup to this model.
                GridModel.ID = "StGrid-" + Guid.NewGuid().ToString();

                // create our dynamic Columns
                BuildGridModelColumns(GridDataTable, this.GridModel);

                // final setup - these must happen after adding columns
                GridModel.AutoGenerateColumns = false;
                // The result table needs a GUID column. BuildGridModelColumns keeps it as a hidden
                // column, so it is bound for row identity but never shown.
                GridModel.PrimaryKey = "GUID";
                GridModel.DataSource = GridDataTable;
                GridModel.DataBind();

                // and finally set our Model properties for selection, editing
                GridModel.AlternateRowStyles = false;
                GridModel.AutoCommit = true;
                GridModel.FixedHeaders = true;
                GridModel.FixedFooters = true;
                GridModel.Width = "100%";
                GridModel.Height = "100%";
                GridModel.AutofitLastColumn = false;
                GridModel.ClientEvents = new Dictionary<string, string>
                {
                    // note that this client side event is also defined for a grid selection feature below
                    { "rendered", "OnGridRendered" }
                };

                // add the grid selection feature for row, column, and cell selections
                GridModel.Features.Add(new GridSelection
                {
                    MultipleSelection = true,
                    Mode = SelectionMode.Row,
                    TouchDragSelect = true,
                    ClientEvents = new Dictionary<string, string>
                    {
                        { "rowSelectionChanged", "GridRowSelectionChanged" },
                        { "cellSelectionChanged", "GridCellSelectionChanged" },
                        { "activeCellChanged", "GridActiveCellChanged" }
                    }
                });

                // add our editing feature
                GridModel.Features.Add(new GridUpdating
                {
                    EditMode = GridEditMode.Cell,
                    StartEditTriggers = GridStartEditTriggers.F2 | GridStartEditTriggers.Enter,
                    EnableAddRow = false,
                    EnableDeleteRow = false,
                    WrapAround = false,
                    ShowDoneCancelButtons = false,
                    ClientEvents = new Dictionary<string, string>
                    {
                        { "editCellStarted", "GridEditCellStarted" },
                        { "editCellEnded", "GridEditCellEnded" },
                    }
                });

                // add our resizing feature - this allows us access to the columnResized client event (We manage the actual resizing in the template)
                GridModel.Features.Add(new GridResizing
                {
                    AllowDoubleClickToResize = true,
                    ClientEvents = new Dictionary<string, string>
                    {
                        { "columnResized", "GridColumnResized" },
                    }
                });

                // allow us special attributes to identify this grid object for resizing, filtering contextual menus
                if (GridModel.HtmlAttributes == null)
                {
                    // Created only when missing, so the Add calls below never run on null.
                    // Dictionary.Add throws on a key that already exists, and that exception is
                    // caught below.
                    GridModel.HtmlAttributes = new Dictionary<string, object>();
                }
                GridModel.HtmlAttributes.Add("data-grid", "true");                  // is this a grid?
                GridModel.HtmlAttributes.Add("data-gridid", GridModel.ID);
                // Records the full type name of BaseDataSet, not the ContentType input, whereas
                // the cell templates use ContentType for their data-dbtable.
                GridModel.HtmlAttributes.Add("data-gridcontenttype", typeof(BaseDataSet).ToString());
                GridModel.HtmlAttributes.Add("data-dbtable", "ProjectTasks");
            }

            catch (Exception ex)
            {
                // Catches failures from option parsing, the query and column building alike. The
                // partly built model is thrown away, and the message is HTML-encoded so it shows
                // as text rather than markup.
                GridModel = new GridModel();
                GridModel.Caption = HttpUtility.HtmlEncode(ex.Message);
            }
        }

        /// <summary>
        /// Adds one GridColumn per data column, in table order. Bookkeeping columns are added
        /// hidden instead of dropped, so the primary key and the row templates' ${...} references
        /// can still read their values.
        /// </summary>
        public void BuildGridModelColumns(DataTable GridDataTable, GridModel GridModel)
        {
            // Column names are converted before any header is built; the header text then reverses
            // two tags, so a key such as "HoursTAG-CRLFPlanned" shows as "Hours<br>Planned" while
            // the key stays unchanged.
            ModelRecordsetGrid.ConvertDataTableColumnNamesToTags(GridDataTable);

            for (int ncol = 0; ncol < GridDataTable.Columns.Count; ncol++)
            {
                DataColumn DataColumn = GridDataTable.Columns[ncol];
                if (DataColumn != null)
                {
                    // Matching columns get a 0px width and Hidden, so they stay bound but take no
                    // space.
                    if (DataColumn.ColumnName == "GUID"
                        || DataColumn.ColumnName.StartsWith("COL_")
                        || DataColumn.ColumnName.StartsWith("VG_")
                        || DataColumn.ColumnName == "Splitter"
                        || DataColumn.ColumnName == BaseDataSet.COL_SUMMARY
                        || DataColumn.ColumnName == BaseDataSet.COL_ROWBKCOLOR
                        )
                    {
                        // dataset columns we don't want to show are explicitly hidden
                        GridColumn InfragisticsGridColumn1 = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "0px");
                        InfragisticsGridColumn1.Hidden = true;
                        GridModel.Columns.Add(InfragisticsGridColumn1);
                    }
                    else
                    {
                        // Only the header text gets the tag replacements; the column name itself
                        // is still passed as the grid column's key.
                        string HeaderKey = DataColumn.ColumnName;
                        HeaderKey = HeaderKey.Replace("TAG-CRLF", "<br>");
                        HeaderKey = HeaderKey.Replace("TAG-SLASH", "/");

                        // The hierarchy name column is 300px wide, not 100px, and gets the
                        // template with level indent, icons and summary styling.
                        if (DataColumn.ColumnName == BaseDataSet.COL_NAME)
                        {
                            // special treatment of our hierarchy name column - has summary/collapsible handling
                            GridColumn InfragisticsGridColumn2 = new GridColumn(HeaderKey, DataColumn.ColumnName, "", "300px");
                            InfragisticsGridColumn2.Template = CreateHierarchyNameGridColumnTemplate(InfragisticsGridColumn2, DataColumn);
                            InfragisticsGridColumn2.DataType = "string";
                            GridModel.Columns.Add(InfragisticsGridColumn2);
                        }

                        else
                        {
                            // special treatment of other data columns
                            GridColumn InfragisticsGridColumn2 = new GridColumn(HeaderKey, DataColumn.ColumnName, DataColumn.DataType.ToString(), "100px");
                            InfragisticsGridColumn2.Template = CreateTextGridColumnTemplate(InfragisticsGridColumn2, DataColumn);
                            InfragisticsGridColumn2.DataType = "string";
                            GridModel.Columns.Add(InfragisticsGridColumn2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a client-side template evaluated for each row. Summary rows get bold grey text
        /// plus a collapse rocker icon; other rows get a smaller font. Each {{if}} branch opens its
        /// own outer div, and both are closed by the shared &lt;/div&gt; at the end.
        /// </summary>
        protected string CreateHierarchyNameGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            int nIndent = 24;
            // Resolves the app-relative path against the application's virtual root, so the
            // placeholder image URL works under any deployment path.
            string sTransparentImage = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");
            string sColumnName = DataColumn.ColumnName;
            string sContentType = ContentType;


            string s = "";
            // bold style for summary row
            s += "{{if ${" + BaseDataSet.COL_SUMMARY + "} == 'True' }}\r\n";
            s += "<div class=\"d-flex align-items-center container\" style=\"white-space: nowrap; font-size: calc(10pt + 0.25vw); font-weight:700; color:#707070; /*background-color:lightsteelblue*/;\">\r\n";
            // The indent is 24px times the row's level value, so a row at level 2 is pushed 48px
            // to the right; the same indent is repeated in the non-summary branch.
            s += "    <div style=\"display: inline; margin-left: calc(" + nIndent.ToString() + "px * ${" + BaseDataSet.COL_LEVEL + "}); \"  >&nbsp;</div>\r\n";
            // Each image starts as the transparent placeholder, and its onload calls
            // FillImageFromAttributes with the data-image name and size; only summary rows get
            // this rocker image.
            s += "    <img src=\"" + sTransparentImage + "\" data-image=\"" + Images.ROCKER_COLLAPSE + "\" data-image-size=\"16\" onload=\"FillImageFromAttributes(this)\"  style=\"margin-right: 2px; \" width=\"16\" height=\"16\" >\r\n";
            s += "{{else}}\r\n";
            s += "<div class=\"d-flex align-items-center container\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";
            s += "    <div style=\"display: inline; margin-left: calc(" + nIndent.ToString() + "px * ${" + BaseDataSet.COL_LEVEL + "}); \"  >&nbsp;</div>\r\n";
            s += "{{/if}}\r\n";
            // Placed after {{/if}}, so every row, summary or not, shows the icon named in its own
            // image-name column.
            s += "    <img src=\"" + sTransparentImage + "\" data-image=\"${" + BaseDataSet.COL_IMAGENAME + "}\" data-image-size=\"16\" onload=\"FillImageFromAttributes(this)\"   width=\"16\" height=\"16\">\r\n";
            // The span marks the cell text as searchable and records its column and ContentType as
            // its table, for client code to use; ${Key} inserts the row's value for this column.
            s += "    <span class=\"searchableitem\" data-dbcolumn=\"" + sColumnName + "\" data-dbtable=\"" + sContentType + "\">${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            s += "</div>";
            return s;
        }

        /// <summary>
        /// Uses the same summary and non-summary styling as the hierarchy template but without
        /// indent or icons; style is empty, so both branches add nothing extra.
        /// </summary>
        protected string CreateTextGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string sColumnName = DataColumn.ColumnName;
            string sContentType = ContentType;
            string s = "";
            string style = "";

            s += "{{if ${" + BaseDataSet.COL_SUMMARY + "} == 'True' }}\r\n";
            s += "<div class=\"\" style=\"white-space: nowrap; font-size: calc(10pt + 0.25vw); font-weight:700; color:#707070; " + style + "\">\r\n";
            s += "{{else}}\r\n";
            s += "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw); " + style + "\">\r\n";
            s += "{{/if}}\r\n";
            s += "    <span class=\"searchableitem\" data-dbcolumn=\"" + sColumnName + "\" data-dbtable=\"" + sContentType + "\">${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            s += "</div>";
            return s;
        }

        /// <summary>
        /// nViewType is assigned before the settings JSON is applied;
        /// GetContentTypeFromPropertySettings in the chart model shows that
        /// BuildPropertiesFromJsonString can set nViewType, so a value from the settings can
        /// replace it here.
        /// </summary>
        protected void BuildDisplayOptions()
        {
            DisplayOptions.nViewType = (int)ViewType;
            DisplayOptions.BuildFilterFromJsonString(FilterJsonString);
            DisplayOptions.BuildPropertiesFromJsonString(SettingsJsonString);
        }

        /// <summary>
        /// Turns the parsed display options into RaData query parameters: user, projects, date
        /// range, view type and time period. Query depends on these being set.
        /// </summary>
        private void SetupRaData()
        {
            // select a resource allocation query based on the users selections in the PropertiesEditor
            GlobalVars gs = SessionData.GetStGlobalVarsFromSession();

            // recreate our internal implementations
            if (RaData == null)
            {
                RaData = new RaData(gs);
            }
            if (DisplayOptions == null)
            {
                DisplayOptions = new ResourceAllocationDisplayOptions(gs);
            }

            // if users isn't specified, use the current users' logged in view
            RaData.sSelectedUserId = "";
            // An empty filter or "All users" falls back: admins get the id returned by
            // UserSet.QueryTopLevelGroup, and everyone else gets their own user id.
            string sUserId = DisplayOptions.GetFilterValue("Users");
            if (!string.IsNullOrEmpty(sUserId) && sUserId != "All users")
            {
                RaData.sSelectedUserId = sUserId;
            }
            else
            {
                if (UserLogin.bAdmin)        // allow admins to see all users
                {
                    UserSet Users = new UserSet(gs);
                    RaData.sSelectedUserId = Users.QueryTopLevelGroup();
                }
                else
                {
                    RaData.sSelectedUserId = gs.UserLogin.sUserId;      // regular user
                }
            }

            RaData.SelectedProjectIds = DisplayOptions.GetSelectedProjects();

            // get the date range - if none is set, use this month, next month
            string sAutoFilter = DisplayOptions.GetFilterValue("Date range");
            DateTime StartDate;
            DateTime EndDate;
            // The out dates count as unset when their year is before 1970, for example
            // DateTime.MinValue with year 1; each one is then replaced on its own.
            DisplayOptions.GetWhereClauseDates(out StartDate, out EndDate);       // find a match for our where clause and set our start and end dates
            if (StartDate.Year < 1970)     // leave it alone until query - 1/1/1969 kills the RaData.CreateWhereClause function)
            {
                StartDate = Globals.ThisMonth();
            }
            if (EndDate.Year < 1970)
            {
                // The default end date is one month after Globals.NextMonth().
                EndDate = Globals.NextMonth().AddMonths(1);
            }
            RaData.QueryStart = StartDate;
            RaData.QueryEnd = EndDate;

            // The auto filter text is written only when no "Date range" filter came in; it shows
            // the dates chosen above in the current culture's short date format.
            if (string.IsNullOrEmpty(sAutoFilter))
            {
                DisplayOptions.sAutoFilter = RaData.QueryStart.ToShortDateString() + " - " + RaData.QueryEnd.ToShortDateString();
            }

            // Takes the ViewType field directly, not DisplayOptions.nViewType, so a view type from
            // the settings JSON does not reach the query.
            RaData.nViewType = ViewType;
            RaData.nTimePeriod = (RaData.TIMEPERIOD)DisplayOptions.nTimePeriod;
            // With no period chosen, the span picks one: 30 days gives DAY, 45 gives WEEK, 90
            // gives MONTH and 400 gives YEAR. Exactly 32 still counts as DAY, and an end date
            // before the start gives a negative span, which also yields DAY.
            if (RaData.nTimePeriod == RaData.TIMEPERIOD.NONE)
            {
                // This preset is always overwritten, because the four branches below cover every
                // possible span.
                RaData.nTimePeriod = RaData.TIMEPERIOD.MONTH;
                TimeSpan ts = RaData.QueryEnd - RaData.QueryStart;      // set time period based on chart x-axis length
                if (ts.TotalDays <= 32)
                {
                    RaData.nTimePeriod = RaData.TIMEPERIOD.DAY;
                }
                else if (ts.TotalDays <= 64)
                {
                    RaData.nTimePeriod = RaData.TIMEPERIOD.WEEK;
                }
                else if (ts.TotalDays <= 366)
                {
                    RaData.nTimePeriod = RaData.TIMEPERIOD.MONTH;
                }
                else if (ts.TotalDays > 366)
                {
                    RaData.nTimePeriod = RaData.TIMEPERIOD.YEAR;
                }
            }
        }

    }
}
