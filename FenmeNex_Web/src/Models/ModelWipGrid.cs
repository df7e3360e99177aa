/*
 * Builds the Infragistics grid model for a WIP view from strings that a caller sets on the public
 * fields before calling BuildGridModel. That call first cleans the inputs. It then rebuilds
 * DisplayOptions from the layout, filter and settings strings, prepares WipData, gets the
 * DataTable from it and saves WipData to session. Next it turns each DataTable column into a grid
 * column with an HTML row template and adds selection, row editing and resizing features. The
 * templates use the grid's ${...} and {{if}} syntax, so hidden bookkeeping columns such as the
 * group flag, level and GUID must stay in the bound table for rows to render. Any exception during
 * the build leaves a bare grid model whose caption carries the HTML-encoded error text.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Infragistics.Web.Mvc;
using GridColumn = Infragistics.Web.Mvc.GridColumn;

using Newtonsoft.Json;

using cysafen;
using wipdata;

using FenmeNex_Web.Controllers;


namespace FenmeNex_Web.Models
{
    public class ModelWipGrid
    {
        /// <summary>
        /// Receives the SQL text that BuildGridDataTable reports through its out parameter.
        /// </summary>
        public string sResultsSql = "";
        /// <summary>
        /// JSON for per-row styles, filled only as the last step of a successful BuildGridModel; it
        /// stays empty if the build throws before that point.
        /// </summary>
        public string sRowStylesJsonString = "";

        public WipData WipData;
        public DataTable GridDataTable;
        public Infragistics.Web.Mvc.GridModel GridModel;
        public WipGridDisplayOptions DisplayOptions;
        public FilterStatus FilterStatus;
        public UserLogin UserLogin;

        /// <summary>
        /// Read by SetupWipData, which copies it into both DisplayOptions.nWipGroup and
        /// WipData.nGroup, so it must be set before BuildGridModel is called.
        /// </summary>
        public WipData.WIP_GROUP WipGroup;

        /// <summary>
        /// ContentType and the strings below are set by the caller before BuildGridModel, which
        /// encodes ContentType and strips script tags from the rest before anything reads them.
        /// ContentType also ends up in the data-dbtable attributes of the grid and its templates.
        /// </summary>
        public string ContentType;
        public string FilterJsonString;
        public string SettingsJsonString;
        public string ValueString;

        public string LayoutString;

        // Constructor 
        public ModelWipGrid()
        {
            // Get the global vars
            GlobalVars gv = SessionData.GetStGlobalVarsFromSession();

            // All four helpers share the GlobalVars read from session; DisplayOptions is replaced
            // again later by BuildDisplayOptions.
            WipData = new WipData(gv);
            DisplayOptions = new WipGridDisplayOptions(gv);
            FilterStatus = new FilterStatus(gv);
            UserLogin = new UserLogin(gv);
        }

        public void BuildGridModel()
        {
            // The whole build sits in one try, so any failure in data access or grid setup yields
            // a captioned empty grid instead of an exception for the caller.
            try
            {
                // Cleaning comes first because the templates, filters and layout built below all
                // read these fields.
                ContentType = HomeController.OutputEncodeValue(ContentType);
                FilterJsonString = HomeController.StripJavaScriptTag(FilterJsonString);
                SettingsJsonString = HomeController.StripJavaScriptTag(SettingsJsonString);
                ValueString = HomeController.StripJavaScriptTag(ValueString);
                LayoutString = HomeController.StripJavaScriptTag(LayoutString);

                // This replaces Newtonsoft's process-wide default settings, so from here on every
                // JsonConvert call in the application that passes no explicit settings ignores
                // reference loops.
                JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

                // Sets the group from ContentType before the display options are built;
                // SetupWipData later assigns nGroup again from the WipGroup field.
                WipData.nGroup = WipData.StringToWipGroup(ContentType);

                // Build the display options
                BuildDisplayOptions();

                // Setup the WipData (and MySQL db) based on the passed parameters
                SetupWipData();

                // Read after BuildDisplayOptions, so it reflects the settings JSON; it stays false
                // if there are no options.
                bool bFitCols100Perc = false;
                if (DisplayOptions != null)
                {
                    bFitCols100Perc = DisplayOptions.bFitCols100Perc;
                }


                // Build the DataTable
                GridDataTable = WipData.BuildGridDataTable(DisplayOptions, out sResultsSql);
                // Runs after the DataTable is built and uses the same display options.
                FilterStatus.FillStatus(DisplayOptions);


                // Save the WipData in our session state so it can be retrieved later
                SessionData.SaveWipDataToSession(WipData);


                GridModel = new Infragistics.Web.Mvc.GridModel();


                // A new GUID on each build gives every grid a unique element id, so several grids
                // can share a page; the same id is exposed below as data-gridid.
                GridModel.ID = "StGrid-" + System.Guid.NewGuid().ToString();



                // Build the grid columns
                BuildGridModelColumns(GridDataTable, GridModel);



                // Columns come only from BuildGridModelColumns, so the object and recordset
                // columns it skips never appear.
                GridModel.AutoGenerateColumns = false;
                // BuildGridModelColumns always keeps GUID as a hidden column, so the key is
                // present in every row.
                GridModel.PrimaryKey = "GUID";


                // Bound after the columns are built, because BuildGridModelColumns renames
                // DataTable columns and the bound data has to carry the same new names.
                GridModel.DataSource = GridDataTable;
                GridModel.DataBind();

                GridModel.AlternateRowStyles = false;
                GridModel.AutoCommit = true;

                // Locking, fixed footer mode
                GridModel.FixedHeaders = true;
                GridModel.FixedFooters = true;

                // Sizing featuress
                GridModel.Width = "100%";
                GridModel.Height = "100%";
                GridModel.AutofitLastColumn = false;


                // Add client generated events to the grid model
                GridModel.ClientEvents.Add("rendered", "OnGridRendered");  // See home_index.js


                // For selecting rows
                GridSelection GridSelectionPart = new GridSelection();
                GridSelectionPart.MultipleSelection = true;
                // Cell mode with multiple selection and touch dragging lets users select ranges of
                // cells; changes to the row, cell and active cell are each reported to a client
                // function.
                GridSelectionPart.Mode = Infragistics.Web.Mvc.SelectionMode.Cell;
                GridSelectionPart.TouchDragSelect = true;

                GridSelectionPart.ClientEvents.Add("rowSelectionChanged", "GridRowSelectionChanged"); // See JavaScript function
                GridSelectionPart.ClientEvents.Add("cellSelectionChanged", "GridCellSelectionChanged"); // See JavaScript function
                GridSelectionPart.ClientEvents.Add("activeCellChanged", "GridActiveCellChanged"); // See JavaScript function

                // This is a feature for the Grid
                GridModel.Features.Add(GridSelectionPart);



                // For editing the grid
                GridUpdating GridUpdatingPart = new GridUpdating();
                GridUpdatingPart.EditMode = GridEditMode.Row;
                // Editing is per row and starts on a single or double click; adding and deleting
                // rows are turned off, so only existing rows can be edited.
                GridUpdatingPart.StartEditTriggers = GridStartEditTriggers.Click | GridStartEditTriggers.DoubleClick;
                GridUpdatingPart.EnableAddRow = false;
                GridUpdatingPart.EnableDeleteRow = false;
                GridUpdatingPart.WrapAround = false;
                GridUpdatingPart.ShowDoneCancelButtons = false;

                // Indicates a function that will be called when the
                //  an edit cell (editor) has been shown to the user.
                GridUpdatingPart.ClientEvents.Add("editCellStarted", "GridEditCellStarted");
                GridUpdatingPart.ClientEvents.Add("editCellEnded", "GridEditCellEnded");


                // This is a feature for the Grid
                GridModel.Features.Add(GridUpdatingPart);


                // For allowing column resizing in the grid
                GridResizing GridResizingPart = new GridResizing();
                // Double-clicking a column edge auto-sizes the column, and every resize is
                // reported through GridColumnResized.
                GridResizingPart.AllowDoubleClickToResize = true;

                GridResizingPart.ClientEvents.Add("columnResized", "GridColumnResized");

                // This is a feature for the Grid
                GridModel.Features.Add(GridResizingPart);


                // Count non-hidden columns
                int nVisibleGridColumns = 0;
                // GetValueOrDefault treats an unset Hidden flag as visible.
                foreach (GridColumn GridColumn in GridModel.Columns)
                {
                    if (!GridColumn.Hidden.GetValueOrDefault())
                    {
                        nVisibleGridColumns++;
                    }
                }
                // Set the width's of the grid columns
                foreach (GridColumn GridColumn in GridModel.Columns)
                {
                    if (!GridColumn.Hidden.GetValueOrDefault())
                    {
                        if (bFitCols100Perc == true)
                        {
                            // Integer division: with 3 visible columns each gets "33%", and with 7
                            // each gets "14%". The division only runs for a visible column, so the
                            // count is at least 1 here.
                            GridColumn.Width = (100 / nVisibleGridColumns).ToString() + "%";
                        }
                    }
                }

                // Data atributes needed by Javascript for Dialog (etc)
                if (GridModel.HtmlAttributes == null)
                {
                    // Created only when missing; Dictionary.Add throws on an existing key, which
                    // would send the build to the catch block.
                    GridModel.HtmlAttributes = new Dictionary<string, object>();
                }
                GridModel.HtmlAttributes.Add("data-grid", "true");
                GridModel.HtmlAttributes.Add("data-gridid", GridModel.ID);
                // data-gridcontenttype and data-dbtable both carry the encoded ContentType.
                GridModel.HtmlAttributes.Add("data-gridcontenttype", ContentType);
                GridModel.HtmlAttributes.Add("data-dbtable", ContentType);


                // Build the row styles JSON string
                sRowStylesJsonString = HomeController.BuildRowStylesJsonString(GridDataTable, DisplayOptions);

            }
            catch (Exception dbex)
            {
                // The partly built model is dropped; WipData may already have been saved to
                // session if the failure came after that step.
                GridModel = new Infragistics.Web.Mvc.GridModel();
                GridModel.Caption = HttpUtility.HtmlEncode(dbex.Message);
            }
        }


        /// <summary>
        /// Adds one grid column per DataTable column, in table order, and renames DataTable columns
        /// as it goes. COL_OBJECT and COL_RECORDSET get no grid column. GUID, level, group and the
        /// row style columns become hidden 0px columns, so templates and row styles can still read
        /// them. Every other column is renamed and gets a visible column with an HTML template.
        /// </summary>
        public void BuildGridModelColumns(DataTable GridDataTable, Infragistics.Web.Mvc.GridModel GridModel)
        {

            // Build the grid columns from those in the DataTable
            for (int i = 0; i < GridDataTable.Columns.Count; i++)
            {
                DataColumn DataColumn = GridDataTable.Columns[i];
                if (DataColumn != null)
                {
                    // Handle known columns
                    if ((DataColumn.ColumnName == BaseDataSet.COL_OBJECT) || (DataColumn.ColumnName == BaseDataSet.COL_RECORDSET))
                    {
                        continue;
                    }
                    else if (
                        (DataColumn.ColumnName == "GUID") ||
                        (DataColumn.ColumnName == BaseDataSet.COL_DBTABLE) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_LEVEL) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_GROUP) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_OBJECT) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_SUMMARY) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_ROWBKCOLOR) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_ROWHEIGHTMULT) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_ROWFONTSTYLE) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_ROWTEXTCOLOR) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_COLMBKCLRS) ||
                        (DataColumn.ColumnName == BaseDataSet.COL_IMAGENAME))
                    {
                        GridColumn GridColumn2 = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "0px");
                        GridColumn2.Hidden = true;
                        GridModel.Columns.Add(GridColumn2);
                    }
                    else
                    {
                        // The unchanged name is the fallback when conversion yields nothing, and
                        // it is the header argument for ordinary columns.
                        string sOrigDataColumnName = DataColumn.ColumnName;

                        // For the purposes of this grid's column key values, flavor any column ending with "%" so that it does not
                        //  accidently match some other column, such as "Qty", when searching by key
                        string sColumnName = DataColumn.ColumnName;
                        // Example: "Done%" becomes "DoneTAG-PERC" before conversion.
                        sColumnName = sColumnName.Replace("%", "TAG-PERC");
                        // The rename is made on the DataTable itself, so the data bound later uses
                        // the new name too.
                        DataColumn.ColumnName = sColumnName;

                        // Convert to simple column header text
                        string sColumnSimpleText = DataColumn.ColumnName;
                        string sColumnSimpleConvertedText = BaseDataSet.ConvertDbColumnToTaggedText(sColumnSimpleText);

                        // An empty conversion falls back to the original name, including any "%"
                        // replaced above.
                        if (string.IsNullOrEmpty(sColumnSimpleConvertedText))
                        {
                            sColumnSimpleConvertedText = sOrigDataColumnName;
                        }

                        DataColumn.ColumnName = sColumnSimpleConvertedText;




                        // Compared after conversion, so the name column is recognised by its
                        // converted name.
                        if (DataColumn.ColumnName == BaseDataSet.COL_NAME)
                        {
                            // The name column is wide (400px) and uses the indented hierarchy
                            // template.
                            GridColumn GridColumn = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "400px");
                            GridColumn.Template = CreateHierarchyNameGridColumnTemplate(GridColumn, DataColumn);
                            GridColumn.DataType = "string";
                            GridModel.Columns.Add(GridColumn);
                        }
                        else
                        {
                            // The original name goes in as header text and the converted name as
                            // key; the DataType string passed in is then overridden to "string",
                            // as it is for every column.
                            GridColumn GridColumn = new GridColumn(sOrigDataColumnName, DataColumn.ColumnName, DataColumn.DataType.ToString(), "100px");
                            GridColumn.Template = CreateTextGridColumnTemplate(GridColumn, DataColumn);
                            GridColumn.DataType = "string";
                            GridModel.Columns.Add(GridColumn);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds the row template for the name column. Group rows, whose group flag is 'True',
        /// render bold and larger with a collapse/expand image wired to OnToggleCollapseExpand;
        /// detail rows render smaller without it. Both indent by 24px per level, so a level-2 row
        /// shifts 48px. Both then show the row's own image and a searchable span that carries
        /// column, table, GUID and level for client scripts.
        /// </summary>
        protected string CreateHierarchyNameGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            int nIndentPerLevel = 24; // The number of pixels per level to indent


            // Figure out the absolute url of the one-pixel-invisible.png image
            string sInvisibleImagePathname = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");

            string sTemplate = "";


            // Group
            sTemplate += "{{if ${" + BaseDataSet.COL_GROUP + "} == 'True' }}\r\n";
            sTemplate += "<div class=\"d-flex align-items-center container\" style=\"white-space: nowrap; font-size: calc(11pt + 0.25vw); font-weight:700; /*background-color:lightsteelblue*/;\">\r\n";

            sTemplate += "    <div style=\"display: inline; margin-left: calc(" + nIndentPerLevel.ToString() + "px * ${" + BaseDataSet.COL_LEVEL + "}); \"  >&nbsp;</div>\r\n";
            sTemplate += "    <img src=\"" + sInvisibleImagePathname + "\" data-image=\"" + Images.ROCKER_COLLAPSE + "\" data-image-size=\"16\" onload=\"FillImageFromAttributes(this)\" onclick=\"OnToggleCollapseExpand(this)\"  data-dbcolumn=\"" + DataColumn.ColumnName + "\" data-dbtable=\"" + ContentType + "\"  data-guid=\"${" + BaseDataSet.COL_GUID + "}\" class=\"CollapseExpandImg\" style=\"margin-right: 2px; \" width=\"16\" height=\"16\" >\r\n";

            // Each branch opens one outer div, and the single closing div at the end closes
            // whichever one was opened.
            sTemplate += "{{else}}\r\n";

            // Detail
            sTemplate += "<div class=\"d-flex align-items-center container\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";
            sTemplate += "    <div style=\"display: inline; margin-left: calc(" + nIndentPerLevel.ToString() + "px * ${" + BaseDataSet.COL_LEVEL + "}); \"  >&nbsp;</div>\r\n";


            sTemplate += "{{/if}}\r\n";


            // Placed after the if, so group and detail rows both show their row image.
            sTemplate += "    <img src=\"" + sInvisibleImagePathname + "\" data-image=\"${" + BaseDataSet.COL_IMAGENAME + "}\" data-image-size=\"16\" onload=\"FillImageFromAttributes(this)\"   width=\"16\" height=\"16\">\r\n";

            sTemplate += "    <span class=\"searchableitem\" data-dbcolumn=\"" + DataColumn.ColumnName + "\" data-dbtable=\"" + ContentType + "\" data-guid=\"${" + BaseDataSet.COL_GUID + "}\" data-level=\"${" + BaseDataSet.COL_LEVEL + "}\">${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            sTemplate += "</div>";

            return sTemplate;
        }


        /// <summary>
        /// Uses the same group/detail split as the hierarchy template but with no indent and no
        /// images: group rows are bold at 11pt, detail rows 8pt, and both grow by 0.25vw.
        /// </summary>
        protected string CreateTextGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string sTemplate = "";

            // Empty, so it adds nothing to either style attribute.
            string sColorStyle = "";

            // Group
            sTemplate += "{{if ${" + BaseDataSet.COL_GROUP + "} == 'True' }}\r\n";
            sTemplate += "<div class=\"\" style=\"white-space: nowrap; font-size: calc(11pt + 0.25vw); font-weight:700;  " + sColorStyle + "\">\r\n";
            sTemplate += "{{else}}\r\n";

            // Detail
            sTemplate += "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw); " + sColorStyle + "\">\r\n";

            sTemplate += "{{/if}}\r\n";

            sTemplate += "    <span class=\"searchableitem\" data-dbcolumn=\"" + DataColumn.ColumnName + "\" data-dbtable=\"" + ContentType + "\" data-guid=\"${" + BaseDataSet.COL_GUID + "}\" data-level=\"${" + BaseDataSet.COL_LEVEL + "}\">${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            sTemplate += "</div>";

            return sTemplate;
        }

        /// <summary>
        /// A variant with no group branch: every row renders in larger blue text inside the same
        /// searchable span.
        /// </summary>
        protected string CreateSimpleGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string sColName = DataColumn.ColumnName;
            string sTableName = ContentType;
            string sTemplate = "";

            string sTextStyle = "";

            sTemplate += "<div class=\"\" style=\"white-space: nowrap; font-size: calc(12pt + 0.25vw); color:blue; " + sTextStyle + "\">\r\n";
            sTemplate += "    <span class=\"searchableitem\" data-dbcolumn=\"" + sColName + "\" data-dbtable=\"" + sTableName + "\" data-guid=\"${" + BaseDataSet.COL_GUID + "}\" data-level=\"${" + BaseDataSet.COL_LEVEL + "}\">${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            sTemplate += "</div>";

            return sTemplate;
        }

        /// <summary>
        /// Replaces DisplayOptions with a fresh instance and fills it in order: first the default
        /// columns from WipData, then the layout string, then the filter JSON, then the settings
        /// JSON.
        /// </summary>
        protected void BuildDisplayOptions()
        {
            // Get the global vars
            GlobalVars gv = SessionData.GetStGlobalVarsFromSession();

            DisplayOptions = new WipGridDisplayOptions(gv);


            // Initialize the grid columns
            DisplayOptions.Columns = WipData.InitializeGridColumns(DisplayOptions);

            // Build the display columns based on the layoutstring
            DisplayOptions.BuildDisplayColumnsFromLayoutString(LayoutString);


            // Build the Filter from the json string
            DisplayOptions.BuildFilterFromJsonString(FilterJsonString);
            // Checks for dafault filteres, build properties from json string
            DisplayOptions.BuildPropertiesFromJsonString(SettingsJsonString);
        }

        /// <summary>
        /// Adds a 30-day activity filter when no "Date range" filter is set, pushes WipGroup into
        /// both DisplayOptions and WipData, and then prepares the database.
        /// </summary>
        private void SetupWipData()
        {
            // Get the global vars
            GlobalVars gv = SessionData.GetStGlobalVarsFromSession();

            // BuildGridModel has already set DisplayOptions by the time it gets here; this check
            // keeps the method from failing if it is not set.
            if (DisplayOptions == null)
            {
                DisplayOptions = new WipGridDisplayOptions(gv);
            }




            // Apply any default filters
            string sDateRangeValue = DisplayOptions.GetFilterValue("Date range");
            if (string.IsNullOrEmpty(sDateRangeValue))
            {
                // The filter reads "Activity since: " followed by the date 30 days before now, in
                // the server's short date format.
                DisplayOptions.sAutoFilter = "Activity since: " + DateTime.Now.AddDays(-30).ToShortDateString();
            }

            DisplayOptions.nWipGroup = (int)WipGroup;
            WipData.nGroup = WipGroup;


            // Prep the database
            WipData.PrepDatabase();
        }



        /// <summary>
        /// Decides the WIP group for a view and returns its enum name. A group number in the
        /// settings JSON wins; otherwise ContentType, with every "RA_" removed, is parsed as an
        /// enum member name. The ContentType parameter hides the field of the same name, so only
        /// the local copy changes. Example: "RA_WIP_GROUP_PROJ" with no group in the settings
        /// returns "WIP_GROUP_PROJ".
        /// </summary>
        public string GetContentTypeFromPropertySettings(string ContentType, string SettingsJsonString, out WipData.WIP_GROUP ViewType)
        {
            // Get the global vars
            GlobalVars gv = SessionData.GetStGlobalVarsFromSession();

            ViewType = WipData.WIP_GROUP.WIP_GROUP_PROJ;

            ContentType = ContentType.Replace("RA_", ""); // This is because we use RA_ throughout the editing page

            WipGridDisplayOptions TempDisplayOptions = new WipGridDisplayOptions(gv);


            // -1 means "not set", so a group read from the settings can be told apart from no
            // group.
            TempDisplayOptions.nWipGroup = -1;
            TempDisplayOptions.BuildPropertiesFromJsonString(SettingsJsonString);

            if (TempDisplayOptions.nWipGroup >= 0)
            {
                ViewType = (WipData.WIP_GROUP)TempDisplayOptions.nWipGroup;
            }
            else
            {
                ViewType = WipData.WIP_GROUP.WIP_GROUP_PROJ;

                Enum.TryParse(ContentType, out ViewType);
            }

            // Returning the enum name gives one spelling of the content type whichever path chose
            // the group.
            ContentType = ViewType.ToString();

            return ContentType;
        }




    }
}
