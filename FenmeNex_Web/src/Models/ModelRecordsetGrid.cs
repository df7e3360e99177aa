/*
 * Builds the server-side model for an Infragistics grid that shows a recordset, and also handles
 * file export of that recordset and timesheet submission. The typical path is
 * BuildGridModelFromRecordset: it cleans the request strings, calls BuildDisplayOptions to turn
 * content type, layout, filter and settings JSON into display options, asks the Recordset for a
 * DataTable, then calls BuildGridModelColumns to map each data column to a grid column with an
 * HTML template. Export and the two timesheet methods also start from BuildDisplayOptions, so the
 * string fields and Recordset must be filled before any of them runs. FinishSubmitTimesheet calls
 * SetupSubmitTimesheet first and relies on the timesheet dates, manager id and pay period it
 * leaves in the fields.
 */
using System;
using System.Data;
using System.Collections.Generic;
using cysafen;
using Infragistics.Web.Mvc;
using System.IO;
using System.Web.Mvc;
using System.Web;
using Newtonsoft.Json;
using FenmeNex_Web.Controllers;
using GridColumn = Infragistics.Web.Mvc.GridColumn;
using StGridColumn = cysafen.GridColumn;

namespace FenmeNex_Web.Models
{
    /// <summary>
    /// View model for one grid instance; the caller fills Recordset, TheHomeController and the
    /// request string fields, then calls one of the build, export or timesheet methods, each of
    /// which reads the session's GlobalVars itself.
    /// </summary>
    public class ModelRecordsetGrid
    {
        public HomeController TheHomeController;
        /// <summary>
        /// Source of the grid rows and of the db table name written into every template; it must be
        /// set before BuildGridModelFromRecordset, BuildDisplayOptions or Export runs, since all of
        /// them dereference it.
        /// </summary>
        public BaseDataSet Recordset;
        /// <summary>
        /// Table actually bound to the grid; BuildGridModelColumns renames some of its columns and
        /// appends FILLERCOLUMN, so it differs from what the Recordset returned.
        /// </summary>
        public DataTable GridDataTable;
        public GridModel GridModel;
        public RecordsetGridDisplayOptions DisplayOptions;
        public FilterStatus FilterStatus;
        public string ContentType;
        public string LayoutString;
        public string FilterJsonString;
        public string SettingsJsonString;
        /// <summary>
        /// The layout, filter and settings strings above, and this value, are raw request input;
        /// BuildGridModelFromRecordset strips script tags from them before use, while Export and
        /// the timesheet methods read them as they are.
        /// </summary>
        public string ValueString;

        /// <summary>
        /// Element id for the header area, derived from the grid id; for an ID of
        /// "StGrid-&lt;guid&gt;" it gives "StGrid-&lt;guid&gt;_headers". GridModel must already
        /// exist or this throws.
        /// </summary>
        public string HeaderID
        {
            get
            {
                return GridModel.ID + "_headers";
            }
        }

        /// <summary>
        /// Period covered by a timesheet submit; SetupSubmitTimesheet sets both and
        /// FinishSubmitTimesheet reads them afterwards.
        /// </summary>
        public DateTime TimesheetStartDate;
        public DateTime TimesheetEndDate;

        public string sTimesheetManagerUsername;
        /// <summary>
        /// Filled by SetupSubmitTimesheet from the global user set and passed to SubmitTimesheet as
        /// the approver; empty manager name if no user record is found for the id.
        /// </summary>
        public string sTimesheetManagerId;
        public string sFilteredUsername;

        /// <summary>
        /// Non-null only when the selected timesheet week falls in a pay period; it then widens the
        /// submitted range and makes FinishSubmitTimesheet rewrite the stored dates.
        /// </summary>
        public PayPeriodSet PayPeriodSet;

        /// <summary>
        /// Receives the SQL used to load the grid, as reported by BuildGridDataTable.
        /// </summary>
        public string sResultsSql = "";
        public string sError = "";
        /// <summary>
        /// Only read as the count shown in the "Specific records (n)" filter label; left empty, the
        /// label reads "Specific records ()".
        /// </summary>
        public string sNumRecords = "";
        public string sRowStylesJsonString = "";


        /// <summary>
        /// Gives DisplayOptions and FilterStatus defaults from the session globals so they are
        /// non-null even before BuildDisplayOptions replaces DisplayOptions.
        /// </summary>
        public ModelRecordsetGrid()
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            DisplayOptions = new RecordsetGridDisplayOptions(GlobalVars);
            FilterStatus = new FilterStatus(GlobalVars); 
        }//public ModelRecordsetGrid()


        public void BuildGridModelFromRecordset()
        {
            try
            {
                // The full-size flag decides below whether a single click can start a cell edit.
                bool bFullSizeApp = SessionData.GetFullSizeAppFromSession();
                GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

                // prevent xss
                ContentType = HomeController.OutputEncodeValue(this.ContentType);
                // Cleaning happens before BuildDisplayOptions because that call parses these same
                // strings into the display options.
                LayoutString = HomeController.StripJavaScriptTag(this.LayoutString);
                FilterJsonString = HomeController.StripJavaScriptTag(this.FilterJsonString);
                SettingsJsonString = HomeController.StripJavaScriptTag(this.SettingsJsonString);
                ValueString = HomeController.StripJavaScriptTag(this.ValueString);

                // Must run before BuildGridDataTable, which reads the columns, filter and
                // properties it builds; it replaces the DisplayOptions object set in the
                // constructor.
                BuildDisplayOptions();

                bool bResizeAndFixCols = false;
                // With fit-to-100% on, every visible column gets an equal percentage width below
                // and the column-fixing feature is left out.
                if (DisplayOptions != null) bResizeAndFixCols = DisplayOptions.bFitCols100Perc;

                GridDataTable = Recordset.BuildGridDataTable(DisplayOptions, out sResultsSql);

                // Rewrites image and list-value cells in place so the client templates can use
                // them as image URLs and JSON attributes.
                BaseDataSet.ConvertBitmapColumnsToBase64UrlImages(GridDataTable);
                BaseDataSet.ConvertRecordSetListValueColumnsToJson(GridDataTable);

                FilterStatus.FillStatus(DisplayOptions);


                GridModel = new GridModel();
                // A fresh GUID per build keeps several grids on one page from sharing an element
                // id; HeaderID and the data-gridid attribute derive from it.
                GridModel.ID = "StGrid-" + Guid.NewGuid().ToString();

                // Columns are built before DataSource and DataBind because BuildGridModelColumns
                // renames DataTable columns and adds FILLERCOLUMN; binding first would use the old
                // names.
                BuildGridModelColumns(GridDataTable, GridModel);

                GridModel.AutoGenerateColumns = false;
                // Rows are keyed on the GUID column, which BuildGridModelColumns keeps as a hidden
                // column so it stays in the client data.
                GridModel.PrimaryKey = "GUID";
                GridModel.DataSource = GridDataTable;
                GridModel.DataBind();

                GridModel.AlternateRowStyles = false;
                GridModel.AutoCommit = true;

                GridModel.FixedHeaders = true;
                GridModel.FixedFooters = true;

                GridModel.Width = "100%";
                GridModel.Height = "100%";

                GridModel.AutofitLastColumn = false;

                // The function names here and in the feature settings below refer to client-side
                // script handlers the page must define.
                GridModel.ClientEvents = new Dictionary<string, string> { { "rendered", "OnGridRendered" } };

                GridModel.Features.Add(
                    new GridSelection()
                    {
                        MultipleSelection = true,
                        Mode = SelectionMode.Row,
                        TouchDragSelect = true,
                        ClientEvents = new Dictionary<string, string>
                        {
                            { "rowSelectionChanged", "GridRowSelectionChanged" },
                            { "cellSelectionChanged", "GridCellSelectionChanged"},
                            { "activeCellChanged", "GridActiveCellChanged"}
                        }
                    }
                );


                GridModel.Features.Add(
                    new GridUpdating()
                    {
                        EditMode = GridEditMode.Cell,
                        StartEditTriggers = bFullSizeApp ? GridStartEditTriggers.Click | GridStartEditTriggers.DblClick | GridStartEditTriggers.F2 | GridStartEditTriggers.Enter : GridStartEditTriggers.F2 | GridStartEditTriggers.Enter,
                        EnableAddRow = false,
                        EnableDeleteRow = false,
                        WrapAround = false,
                        ShowDoneCancelButtons = false,
                        ClientEvents = new Dictionary<string, string>
                        {
                            { "editCellStarted", "GridEditCellStarted" },
                            { "editCellEnded", "GridEditCellEnded" }
                        },
                        ColumnSettings = new List<ColumnUpdatingSetting>
                        {
                            new ColumnUpdatingSetting { ColumnKey = "AttachmentsObjectHtml_Property", ReadOnly = true },
                            new ColumnUpdatingSetting { ColumnKey = "AttachmentsPreview_Property", ReadOnly = true },
                            new ColumnUpdatingSetting { ColumnKey = "Gantt_Property", ReadOnly = true }
                        }
                    }
                );

                GridModel.Features.Add(
                    new GridResizing()
                    {
                        AllowDoubleClickToResize = true,
                        ClientEvents = new Dictionary<string, string>
                        {
                            { "columnResized", "GridColumnResized" },
                            { "columnResizing", "GridColumnResizing" }
                        }
                    }
                );

                GridColumnFixing ColumnFixingFeature = 
                    new GridColumnFixing()
                    {
                        ShowFixButtons = true,
                        SyncRowHeights = true,
                        ClientEvents = new Dictionary<string, string>
                        {
                            { "columnFixed", "GridColumnFixed" },
                            { "columnUnfixed", "GridColumnUnfixed" }
                        },

                        ColumnSettings = new List<ColumnFixingSetting>
                        {
                            new ColumnFixingSetting { ColumnKey = "Name", AllowFixing = true }
                        }
                    };

                // Counts visible columns, including FILLERCOLUMN, which is not hidden; hidden
                // helper columns such as GUID are left out of the width split.
                int iNumUnhiddenCols = 0;
                foreach (GridColumn IGColm in GridModel.Columns)
                {
                    if (IGColm.Hidden == true) continue;
                    iNumUnhiddenCols += 1;
                }

                foreach (GridColumn IGColm in GridModel.Columns)
                {
                    if (IGColm.Hidden == true) continue;

                    // Compares the header text, which is what users see, rather than the key; a
                    // column keyed differently but headed "Name" keeps fixing enabled.
                    if (IGColm.HeaderText != "Name")
                    {
                        ColumnFixingFeature.ColumnSettings.Add(new ColumnFixingSetting { ColumnKey = IGColm.Key, AllowFixing = false });
                    }

                    if (bResizeAndFixCols)
                    {
                        // Integer division drops the remainder: with 7 visible columns each gets
                        // 100 / 7 = 14, so "14%", and the total is 98% rather than 100%.
                        IGColm.Width = (100 / iNumUnhiddenCols).ToString() + "%";
                    }
                }

                // Fixed columns and percentage widths are not combined: the fixing feature is only
                // attached when the fit-to-100% option is off.
                if (!bResizeAndFixCols)
                {
                    GridModel.Features.Add(ColumnFixingFeature);
                }


                if (this.GridModel.HtmlAttributes == null) this.GridModel.HtmlAttributes = new Dictionary<string, object>();
                // These data attributes are rendered on the grid element so client script can find
                // the grid, its id, its content type and its db table.
                this.GridModel.HtmlAttributes.Add("data-grid", "true");

                this.GridModel.HtmlAttributes.Add("data-gridid", this.GridModel.ID);

                this.GridModel.HtmlAttributes.Add("data-gridcontenttype", "cysafen.BaseDataSet");
                this.GridModel.HtmlAttributes.Add("data-dbtable", this.Recordset.sDbTable);

                // Built last, from the final DataTable and display options, so the row styles
                // match the rows the grid shows.
                sRowStylesJsonString = HomeController.BuildRowStylesJsonString(GridDataTable, DisplayOptions);
            }
            catch (Exception ex)
            {
                // On failure the half-built model is discarded; the message is shown as the
                // caption text.
                GridModel = new GridModel();
                // The exception text is HTML-encoded before going into the caption, since it can
                // contain input values.
                GridModel.Caption = HttpUtility.HtmlEncode(ex.Message);
            }
        }//public void BuildGridModelFromRecordset()



        /// <summary>
        /// Walks every DataTable column in order and either skips it, adds it as a hidden helper
        /// column, or hands it to CreateColumnTemplateByType; columns without a GridColumn extended
        /// property and without a helper name get no grid column at all but stay in the table.
        /// </summary>
        public void BuildGridModelColumns(DataTable GridDataTable, GridModel GridModel)
        {
            for (int dt = 0; dt < GridDataTable.Columns.Count; dt++)
            {
                DataColumn DataColumn = GridDataTable.Columns[dt];
                if (DataColumn == null) { continue; }

                // The object and recordset columns are never added to the grid model, not even as
                // hidden columns.
                if (DataColumn.ColumnName == BaseDataSet.COL_OBJECT) { continue; }
                if (DataColumn.ColumnName == BaseDataSet.COL_RECORDSET) { continue; }

                // GUID, any column whose name starts with COL_ or VG_, the summary and the row
                // background colour column become hidden 0px columns so templates and row styles
                // can read their values per row.
                if (DataColumn.ColumnName == "GUID" || DataColumn.ColumnName.StartsWith("COL_") || DataColumn.ColumnName.StartsWith("VG_")
                    || DataColumn.ColumnName == BaseDataSet.COL_SUMMARY || DataColumn.ColumnName == BaseDataSet.COL_ROWBKCOLOR)
                {
                    GridColumn ExtraIGColm = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "0px");
                    ExtraIGColm.Hidden = true;
                    GridModel.Columns.Add(ExtraIGColm);
                    continue;
                }

                object StGridColumnObject = BaseDataSet.GetDataColumnExtendedProperty(DataColumn, "GridColumn");
                StGridColumn StGridColumn = StGridColumnObject as StGridColumn;
                if (StGridColumn != null)
                {
                    string sDataColumnHeader = DataColumn.ColumnName;
                    // Reverses ConvertDataTableColumnNamesToTags for display: a name
                    // "StartTAG-CRLFDate" becomes the header "Start<br>Date", and "TAG-SLASH"
                    // turns back into "/".
                    sDataColumnHeader = sDataColumnHeader.Replace("TAG-CRLF", "<br>");
                    sDataColumnHeader = sDataColumnHeader.Replace("TAG-SLASH", "/");

                    string sDbColumnName = StGridColumn.sDbColumn;
                    // The DataTable column is renamed to the tagged form of its db column so the
                    // grid key comes from the db column rather than the display header; if that
                    // conversion gives nothing, the restored header text is used as the name.
                    string sTaggedText = BaseDataSet.ConvertDbColumnToTaggedText(sDbColumnName);
                    if (string.IsNullOrEmpty(sTaggedText)) sTaggedText = sDataColumnHeader;
                    DataColumn.ColumnName = sTaggedText;

                    CreateColumnTemplateByType(DataColumn, StGridColumn, sDataColumnHeader);
                }
            }

            // Runs after all real columns so the filler is always the rightmost grid column.
            AddRightMostFillerColumn(GridDataTable);
        }//public void BuildGridModelColumns(DataTable DataTable, GridModel GridModel)



        /// <summary>
        /// Chooses width and template from the first matching case in this order: the name column,
        /// image columns, ObjectHtml columns, Gantt, Boolean, DateTime, then all others; an image
        /// column named like a Gantt column is therefore treated as an image.
        /// </summary>
        private void CreateColumnTemplateByType(DataColumn DataColumn, StGridColumn StGridColumn,
            string sDataColumnHeader)
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            GridColumn IGColm = null;

            if (StGridColumn.sHeader == BaseDataSet.COL_NAME)
            {
                IGColm = new GridColumn(sDataColumnHeader, DataColumn.ColumnName, "", "400px");
                IGColm.Template = CreateHierarchyNameGridColumnTemplate(IGColm, StGridColumn, DataColumn);
            }
            else if (DataColumn.ExtendedProperties["Base64UrlImage"] != null)
            {
                IGColm = new GridColumn(sDataColumnHeader, DataColumn.ColumnName, DataColumn.DataType.ToString(), "150px");
                IGColm.Template = CreateImageGridColumnTemplate(IGColm, StGridColumn, DataColumn);
            }
            else if (StGridColumn.sDbColumn.Contains("ObjectHtml_Property"))
            {
                // ObjectHtml columns get no template here; SetGridClientFormatterFunction is not
                // reached for them on this path either, because only CreateTextGridColumnTemplate
                // calls it.
                IGColm = new GridColumn(sDataColumnHeader, DataColumn.ColumnName, DataColumn.DataType.ToString(), "150px");
            }
            else if (DataColumn.ColumnName == "Gantt_Property" || sDataColumnHeader == "Gantt")
            {
                IGColm = new GridColumn(sDataColumnHeader, DataColumn.ColumnName, DataColumn.DataType.ToString(), "600px");
                IGColm.Template = CreateGanttJsonValuesGridColumnTemplate(IGColm, StGridColumn, DataColumn);
            }
            else if (DataColumn.DataType == typeof(Boolean))
            {
                IGColm = new GridColumn(sDataColumnHeader, DataColumn.ColumnName, DataColumn.DataType.ToString(), "50px");
                IGColm.Template = CreateCheckboxGridColumnTemplate(IGColm, StGridColumn, DataColumn);
            }
            else if (DataColumn.DataType == typeof(System.DateTime))
            {
                IGColm = new GridColumn(sDataColumnHeader, DataColumn.ColumnName, DataColumn.DataType.ToString(), "50px");
                IGColm.Template = CreateTextGridColumnTemplate(IGColm, StGridColumn, DataColumn);
                IGColm.Format = "dd/mm/yyyy";
            }
            else
            {
                // Time-period columns, as reported by BaseDataSet, get the narrower 100px width;
                // every other remaining column gets 150px.
                bool bTimePeriodColumn = new BaseDataSet(GlobalVars).IsTimePeriodColumn(StGridColumn.sDbColumn);
                string sColWidth = bTimePeriodColumn ? "100px" : "150px";
                IGColm = new GridColumn(sDataColumnHeader, DataColumn.ColumnName, DataColumn.DataType.ToString(), sColWidth);
                IGColm.Template = CreateTextGridColumnTemplate(IGColm, StGridColumn, DataColumn);
                IGColm.Format = "dd/mm/yyyy";
            }

            // Every column built here is declared as string to the grid, whatever the DataTable
            // type passed to the constructor above.
            IGColm.DataType = "string";
            GridModel.Columns.Add(IGColm);

        }//private void CreateColumnTemplateByType()



        /// <summary>
        /// Adds an empty 16px column both to the DataTable and to the grid model, so the bound data
        /// has a matching field for the key.
        /// </summary>
        private void AddRightMostFillerColumn(DataTable GridDataTable)
        {
            GridDataTable.Columns.Add("FILLERCOLUMN");

            GridColumn IGColm = new GridColumn("", "FILLERCOLUMN", "", "16px");
            IGColm.DataType = "string";
            GridModel.Columns.Add(IGColm);
        }
        /// <summary>
        /// Builds the client template for the hierarchy name column; ${X} placeholders are filled
        /// per row from column X, and {{if}} picks group rows by the group column holding 'True'.
        /// </summary>
        protected string CreateHierarchyNameGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)
        {
            // Each level indents by this many pixels: a row at level 2 gets margin-left calc(24px
            // * 2), so 48px.
            int iIndentPerLevel = 24; // pixels

            string sOnePxInvisibleImg = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");

            string sTemplate = "";

            sTemplate = sTemplate + "{{if ${" + BaseDataSet.COL_GROUP + "} == 'True' }}\r\n";
            sTemplate += "<div class=\"d-flex align-items-center container\" style=\"white-space: nowrap;  /*background-color:lightsteelblue*/;\">\r\n";
            sTemplate = sTemplate + "    <div style=\"display: inline; margin-left: calc(" + iIndentPerLevel.ToString() + "px * ${" + BaseDataSet.COL_LEVEL + "}); \"  >&nbsp;</div>\r\n";
            // Only group rows get the collapse/expand image; it starts as a 1px placeholder and
            // FillImageFromAttributes loads the real image named in data-image, while the db
            // column, table and row GUID let OnToggleCollapseExpand find the row.
            sTemplate = sTemplate + "    <img src=\"" + sOnePxInvisibleImg + "\" data-image=\"" + Images.ROCKER_COLLAPSE + "\" data-image-size=\"16\" onload=\"FillImageFromAttributes(this)\" onclick=\"OnToggleCollapseExpand(this)\"" +
                "  data-dbcolumn=\"" + StGridColumn.sDbColumn + "\" data-dbtable=\"" + this.Recordset.sDbTable + "\"" + "  data-guid=\"${" + BaseDataSet.COL_GUID + "}\"" + " class=\"CollapseExpandImg\" style=\"margin-right: 2px; \"" + " width=\"16\" height=\"16\" >\r\n";
            sTemplate += "{{else}}\r\n";
            sTemplate += "<div class=\"d-flex align-items-center container\" style=\"white-space: nowrap; \">\r\n";
            sTemplate = sTemplate + "    <div style=\"display: inline; margin-left: calc(" + iIndentPerLevel.ToString() + "px * ${" + BaseDataSet.COL_LEVEL + "}); \"  >&nbsp;</div>\r\n";
            // The {{if}} ends before the row image and label, so group and plain rows both render
            // them; only the opening div and the toggle image differ.
            sTemplate += "{{/if}}\r\n";
            sTemplate = sTemplate + "    <img src=\"" + sOnePxInvisibleImg + "\" data-image=\"${" + BaseDataSet.COL_IMAGENAME + "}\" data-image-size=\"16\" onload=\"FillImageFromAttributes(this)\"   width=\"16\" height=\"16\">\r\n";
            // The searchableitem span carries db column, table, GUID and level so client code can
            // locate the record behind the visible text.
            sTemplate = sTemplate + "    <span class=\"searchableitem\" data-dbcolumn=\"" + StGridColumn.sDbColumn + "\" data-dbtable=\"" + this.Recordset.sDbTable + "\" data-guid=\"${" + BaseDataSet.COL_GUID + "}\" data-level=\"${" + BaseDataSet.COL_LEVEL + "}\">${" +
                InfragisticsGridColumn.Key + "}</span>\r\n";
            sTemplate += "</div>";

            return sTemplate;
        }//protected string CreateHierarchyNameGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)



        /// <summary>
        /// Builds the cell template for ordinary text columns: alignment from the column's HAlign,
        /// extra CSS classes for timesheet time-period cells, and data attributes naming the
        /// record; it also sets the column's client formatter.
        /// </summary>
        protected string CreateTextGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            string Template = "";
            string sInlineStyle = "";

            // Any HAlign other than centre or right leaves the inline style empty, so the cell
            // keeps the default alignment.
            if (StGridColumn.HAlign == (int)PreferenceStyles.GRALIGN.ALIGN_CENTER)
            {
                sInlineStyle = "text-align:center;";
            }
            else if (StGridColumn.HAlign == (int)PreferenceStyles.GRALIGN.ALIGN_RIGHT)
            {
                sInlineStyle = "text-align:right;";
            }

            bool bTimePeriodColumn = new BaseDataSet(GlobalVars).IsTimePeriodColumn(StGridColumn.sDbColumn);

            string sAdditionalCssClasses = "";
            if (bTimePeriodColumn)
            {
                sAdditionalCssClasses = "timesheettimeperiodcell starteditonclick";
                bool bTodayColumn = new BaseDataSet(GlobalVars).IsTimesheetTodayColumn(StGridColumn.sDbColumn);
                // The today column's class replaces the general time-period class rather than
                // adding to it; both keep starteditonclick.
                if (bTodayColumn)
                {
                    sAdditionalCssClasses = "timesheettodaycolumncell starteditonclick";
                }
            }
            string sDataDbColumn = " data-dbcolumn=\"" + StGridColumn.sDbColumn + "\"";
            string sDataDbTable = " data-dbtable=\"" + this.Recordset.sDbTable + "\"";
            string sDataGuid = " data-guid=\"${" + BaseDataSet.COL_GUID + "}\"";
            string sDataLevel = " data-level=\"${" + BaseDataSet.COL_LEVEL + "}\"";

            string sDataRecordSetListValueJson = "";
            // List-value cells also carry JSON from a companion column named
            // COL_RECORDSET_LIST_VALUE_JSON + "_" + this column's name, read per row through its
            // ${} placeholder.
            bool bIsRecordSetListValueColm = DataColumn.DataType == typeof(RecordSetListValue);
            if (bIsRecordSetListValueColm)
            {
                string sRecordSetListValueJsonColmName = BaseDataSet.COL_RECORDSET_LIST_VALUE_JSON + "_" + DataColumn.ColumnName;
                sDataRecordSetListValueJson = " data-recordsetlistvaluejson=\"${" + sRecordSetListValueJsonColmName + "}\"";
            }


            // Group and non-group rows currently produce the same opening div; the branch only
            // keeps the template's shape in line with the other builders.
            Template = Template + "{{if ${" + BaseDataSet.COL_GROUP + "} == 'True' }}\r\n";
            Template = Template + "<div class=\"" + sAdditionalCssClasses + "\" style=\"white-space: nowrap;  " + sInlineStyle + "\">&nbsp;\r\n";
            Template += "{{else}}\r\n";
            Template = Template + "<div class=\"" + sAdditionalCssClasses + "\" style=\"white-space: nowrap;  " + sInlineStyle + "\">&nbsp;\r\n";
            Template += "{{/if}}\r\n";
            Template = Template + "    <span class=\"searchableitem\" " + sDataDbColumn + sDataDbTable + sDataGuid + sDataLevel + sDataRecordSetListValueJson + " >${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            Template += "</div>";

            // Setting the formatter here means every column using this template also gets its
            // FormatterFunction decided by the column's format string.
            SetGridClientFormatterFunction(InfragisticsGridColumn, StGridColumn, DataColumn);

            return Template;
        }//protected string CreateTextGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)


        protected string CreateImageGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)
        {
            string Template = "";

            string sInlineStyle = "";

            string sCellClickFunction = "";
            if (!string.IsNullOrEmpty(StGridColumn.sCellClickFunction))
            {
                // The cell click handler is called with content type, db table and row GUID; only
                // content type goes through EncodeJsStringForAttribute because it sits inside a
                // quoted JavaScript string inside an HTML attribute.
                sCellClickFunction = "onclick=\"" + StGridColumn.sCellClickFunction + "('" + EncodeJsStringForAttribute(this.ContentType) + "', '" + this.Recordset.sDbTable + "', '${" + BaseDataSet.COL_GUID + "}');\"";
            }

            Template = Template + "{{if ${" + BaseDataSet.COL_GROUP + "} == 'True' }}\r\n";
            Template = Template + "<div class=\"\" style=\"white-space: nowrap; " + sInlineStyle + "\">\r\n";
            Template += "{{else}}\r\n";
            Template = Template + "<div class=\"\" style=\"white-space: nowrap; " + sInlineStyle + "\">\r\n";
            Template += "{{/if}}\r\n";

            // The cell value is used directly as the image src; images are centred with
            // display:block and auto margins.
            Template = Template + "    <img src=\"${" + InfragisticsGridColumn.Key + "}\" style=\"display:block; margin:auto;\"  " + sCellClickFunction + ">\r\n";
            Template += "</div>";

            return Template;
        }//protected string CreateImageGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)



        /// <summary>
        /// Builds the Boolean template: group rows render only an empty div, while other rows get a
        /// checkbox whose click sends the new checked state to AjaxSetContentPropertyValue for this
        /// db column and row.
        /// </summary>
        protected string CreateCheckboxGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)
        {
            string Template = "";

            string sInlineStyle = "";

            string sOnePxInvisibleImg = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");

            string sInvokeScript = "AjaxSetContentPropertyValue($(this).is(':checked'), '', '" + StGridColumn.sDbColumn + "', '" + EncodeJsStringForAttribute(this.ContentType) + "', '" + this.Recordset.sDbTable + "', '${" + BaseDataSet.COL_GUID + "}');";
            string sCheckboxClickScript = "onclick=\"" + sInvokeScript + "\"";

            Template = Template + "{{if ${" + BaseDataSet.COL_GROUP + "} == 'True' }}\r\n";
            Template = Template + "<div class=\"\" style=\"white-space: nowrap; " + sInlineStyle + "\">\r\n";
            Template += "{{else}}\r\n";
            Template = Template + "<div class=\"\" style=\"white-space: nowrap; " + sInlineStyle + "\">\r\n";

            // The checkbox id joins the db column, with dots turned into hyphens, and the row
            // GUID, so "Task.Done" gives "Task-Done-<guid>" and each cell's id is distinct per
            // column and row.
            Template = Template + "    <input type=\"checkbox\" data-value=\"${" + InfragisticsGridColumn.Key + "}\" id=\"" + StGridColumn.sDbColumn.Replace(".", "-") + "-${" + BaseDataSet.COL_GUID + "}\" style=\"display:block; margin:auto;\" " + sCheckboxClickScript + " >\r\n";
            // The hidden 1px image's onload runs once the row renders and ticks the checkbox when
            // its data-value is the text 'true'; the cell value is not set as the checked state by
            // the input markup itself.
            Template = Template + "    <img src=\"" + sOnePxInvisibleImg + "\" onload=\"new function() { if ($('#" + StGridColumn.sDbColumn.Replace(".", "-") + "-${" + BaseDataSet.COL_GUID + "}').attr('data-value') == 'true') $('#" + StGridColumn.sDbColumn.Replace(".", "-") + "-${" + BaseDataSet.COL_GUID + "}')[0].checked = true; }\"  " +
                         " style=\"visibility: hidden; display: block;\" >\r\n";

            Template += "{{/if}}\r\n";
            Template += "</div>";

            return Template;
        }//protected string CreateCheckboxGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)


        private static string EncodeJsStringForAttribute(string sValue)
        {
            // JavaScript-escapes first, then HTML-attribute-escapes, matching the browser's order
            // of decoding an onclick attribute before parsing the script; null becomes an empty
            // string.
            return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(sValue ?? ""));
        }


        /// <summary>
        /// The Gantt cell is an empty div holding the row's Gantt values and the scale serialized
        /// from the session for this content type; client script draws the chart from these two
        /// attributes.
        /// </summary>
        protected string CreateGanttJsonValuesGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)
        {
            GanttScale GanttScale = SessionData.GetGanttScaleFromSession(this.ContentType);
            string GanttScaleJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(GanttScale);

            string Template = "";

            Template = Template + "<div class=\"ganttcelldiv\" style=\"\" data-gantt-values='${" + InfragisticsGridColumn.Key + "}' data-gantt-scale='" + GanttScaleJsonString + "'>\r\n"; // container for gantt
            Template += "</div>";

            return Template;
        }//protected string CreateGanttJsonValuesGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)



        /// <summary>
        /// A plain template with a viewport-scaled font size and the same searchable span data
        /// attributes as the text template, without group handling or formatter.
        /// </summary>
        protected string CreateSimpleGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)
        {
            string Template = "";
            string sInlineStyle = "";

            Template = Template + "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw); " + sInlineStyle + "\">\r\n";
            Template = Template + "    <span class=\"searchableitem\" data-dbcolumn=\"" + StGridColumn.sDbColumn + "\" data-dbtable=\"" + this.Recordset.sDbTable + "\" data-guid=\"${" + BaseDataSet.COL_GUID + "}\" data-level=\"${" + BaseDataSet.COL_LEVEL + "}\">${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            Template += "</div>";

            return Template;
        }//protected string CreateSimpleGridColumnTemplate(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)



        /// <summary>
        /// Sets a client formatter by column: ObjectHtml columns always get the HTML-decoding
        /// formatter and return early; otherwise "F2" must match exactly while "c" matches in any
        /// case; any other format leaves the formatter unset.
        /// </summary>
        private void SetGridClientFormatterFunction(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn, DataColumn DataColumn)
        {
            if (InfragisticsGridColumn == null) return;
            if (StGridColumn == null) return;

            if (StGridColumn.sDbColumn.Contains("ObjectHtml_Property"))
            {
                InfragisticsGridColumn.FormatterFunction = "FormatGridCellHtmlDecode";
                return;
            }

            if (string.IsNullOrEmpty(StGridColumn.sColmFmt)) return;

            if (StGridColumn.sColmFmt == "F2")
            {
                InfragisticsGridColumn.FormatterFunction = "FormatGridCellDoubleF2";
            }
            else if (StGridColumn.sColmFmt.ToLower() == "c")
            {
                InfragisticsGridColumn.FormatterFunction = "FormatGridCellDoubleC";
            }
        }//private void SetGridClientFormatterFunction(GridColumn InfragisticsGridColumn, StGridColumn StGridColumn)



        /// <summary>
        /// Turns characters that are awkward in column keys into tags: "Start\r\nDate" becomes
        /// "StartTAG-CRLFDate" and "A/B" becomes "ATAG-SLASHB"; BuildGridModelColumns undoes this
        /// for header text.
        /// </summary>
        public static void ConvertDataTableColumnNamesToTags(DataTable DataTable)
        {
            for (int dt = 0; dt < DataTable.Columns.Count; dt++)
            {
                DataColumn DataColumn = DataTable.Columns[dt];
                if (DataColumn == null) continue;

                var sColName = DataColumn.ColumnName;
                sColName = sColName.Replace("\r\n", "TAG-CRLF");
                sColName = sColName.Replace("/", "TAG-SLASH");
                DataColumn.ColumnName = sColName;
            }

        }//public static void ConvertDataTableColumnNamesToTags(DataTable DataTable)


        public void BuildDisplayOptions()
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            // The content type decides the concrete options class; if the result is not a
            // RecordsetGridDisplayOptions, defaults from the session are used instead.
            DisplayOptions = HomeController.CreateDisplayOptionsFromContentType(this.ContentType, this.FilterJsonString, this.SettingsJsonString) as RecordsetGridDisplayOptions;
            if (DisplayOptions == null) DisplayOptions = new RecordsetGridDisplayOptions(GlobalVars);

            // Timesheet content takes its columns from ProjectTaskSet rather than the Recordset;
            // the comparison ignores case.
            if (ContentType != null && ContentType.ToUpper() == "TIMESHEET")
            {
                DisplayOptions.Columns = new ProjectTaskSet(GlobalVars).InitializeGridColumns(DisplayOptions);
                // With no layout string the timesheet starts with an empty display column list.
                if (string.IsNullOrEmpty(this.LayoutString)) DisplayOptions.Columns.DisplayGridColumns = new List<StGridColumn>(); // fix for no display columns;      
            }
            else
            {
                DisplayOptions.Columns = Recordset.InitializeGridColumns(DisplayOptions);
            }

            // Layout, then filter, then settings are applied in this order on top of the
            // initialised columns.
            DisplayOptions.BuildDisplayColumnsFromLayoutString(this.LayoutString);
            DisplayOptions.BuildFilterFromJsonString(this.FilterJsonString);
            DisplayOptions.BuildPropertiesFromJsonString(this.SettingsJsonString);

            // Tag for last viewed records
            if (ContentType == BaseDataSet.CONTENTTYPE.SPECIFICRECORDSGRID.ToString())
            {
                DisplayOptions.SetSpecialPurposeFilter("Specific records (" + sNumRecords + ")");
            }

        }//public void BuildDisplayOptions()


        /// <summary>
        /// Rebuilds display options and the DataTable, then picks an exporter by file extension;
        /// returns the exporter's result, or false with the preset "not available" error if no
        /// extension matches.
        /// </summary>
        public bool Export(string ExportType, string ExportFileExt, string ContentTitle,
           out byte[] ExportData, out string sExportFilename, out string sExportResults, out string sExportError)
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            ExportData = new byte[] { };
            sExportError = $"Export is not available for: {ExportType}, {ExportFileExt}";
            sExportResults = "";

            // The filename is title plus the short date; characters that are invalid in file names
            // or paths, such as the "/" a short date can contain, are replaced with "-" below.
            sExportFilename = ContentTitle + " " + DateTime.Now.ToShortDateString();
            sExportFilename = Path.ChangeExtension(sExportFilename, ExportFileExt);

            bool bResult = false;

            string sInvalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            foreach (char c in sInvalidChars) { sExportFilename = sExportFilename.Replace(c.ToString(), "-"); }

            this.BuildDisplayOptions();
            GridDataTable = this.Recordset.BuildGridDataTable(DisplayOptions, out sResultsSql);
            // Stores the session's Gantt scale on the Gantt column so exporters can read it from
            // the column's extended properties.
            CheckSetGanttColumnValues(GridDataTable);


            if (ExportFileExt == "xlsx")
            {
                bResult = new DataTableExporter(GlobalVars).ExportWithSimpleMsExcel(GlobalVars, GridDataTable, out ExportData, out sExportResults, out sExportError);
            }

            // This chain starts a new if; for "xlsx" none of its branches match, so the Excel
            // result above is kept.
            if (ExportFileExt == "docx")
            {
                bResult = new DataTableExporter(GlobalVars).ExportWithSimpleMsWord(GlobalVars, GridDataTable, out ExportData, out sExportResults, out sExportError);
            }

            else if (ExportFileExt == "csv")
            {
                bResult = new DataTableExporter(GlobalVars).ExportToValueSeparatedText(GridDataTable, ",", out ExportData, out sExportResults, out sExportError);
            }
            else if (ExportFileExt == "txt")
            {
                bResult = new DataTableExporter(GlobalVars).ExportToValueSeparatedText(GridDataTable, "\t", out ExportData, out sExportResults, out sExportError);
            }
            else if (ExportFileExt == "html")
            {
                bResult = new DataTableExporter(GlobalVars).ExportToHtml(GridDataTable, out ExportData, out sExportResults, out sExportError);
            }


            else if (ExportFileExt == "xml" && ExportType.ToLower().Contains("project"))
            {
                bResult = new DataTableExporter(GlobalVars).ExportWithSimpleMsProject(GlobalVars, GridDataTable, out ExportData, out sExportResults, out sExportError);
            }
            else if (ExportFileExt == "mpp")
            {
                // The project file is written to a uniquely named temp file and read back as bytes
                // only when the export reports success.
                string sMppPathname = System.IO.Path.Combine(cysafen.Globals.GetTempDirectory("ST Export Files"), Guid.NewGuid().ToString().ToUpper() + ".mpp");
                bResult = new MsProject(GlobalVars).ExportDataTable(GridDataTable, sMppPathname, out sExportResults, out sExportError);
                if (bResult) ExportData = System.IO.File.ReadAllBytes(sMppPathname);
            }


            else if (ExportFileExt == "iif")  // Quickbooks - check the client set for the ipp tag
            {
                // Placeholders kept only until the company's own client record is found; if it is
                // missing the method returns false before they are used.
                string sClientCompanyName = "YourCompanyName";
                string sClientApiTag = "1000";
                string sClientId = new ClientSet(GlobalVars).QueryThisCompanyId();
                ClientSet ClientSet = new BaseDataSet(GlobalVars).GetClientSet(sClientId, true);
                if (ClientSet != null)
                {
                    sClientCompanyName = ClientSet.GetName();
                    sClientApiTag      = ClientSet.GetValue("Description");

                    // Commas, dots and spaces are removed from both values, so "Acme Co., Ltd."
                    // becomes "AcmeCoLtd".
                    sClientCompanyName = sClientCompanyName.Replace(",", "");
                    sClientCompanyName = sClientCompanyName.Replace(".", "");
                    sClientCompanyName = sClientCompanyName.Replace(" ", "");

                    sClientApiTag = sClientApiTag.Replace(",", "");
                    sClientApiTag = sClientApiTag.Replace(".", "");
                    sClientApiTag = sClientApiTag.Replace(" ", "");
                }
                else
                {
                    sExportError = "Set up a client for own company. Put the QB company number into the description field. See Tools, Clients"; 
                    return false;
                }
 
                // The QuickBooks export works from the Recordset itself, not from the
                // GridDataTable built above.
                bResult = new QuickBooks(GlobalVars).Export(this.Recordset, 
                    sClientCompanyName, sClientApiTag, 
                    out ExportData, out sExportResults, out sExportError);
            }

            return bResult;
        }//public bool Export(string ExportType, string ContentTitle, out byte[] ExportData, out string sExportFilename)


        /// <summary>
        /// Adds or overwrites the "GanttScaleJsonString" extended property on a column named
        /// "Gantt"; nothing changes if the table, the column or the session scale is missing.
        /// </summary>
        protected void CheckSetGanttColumnValues(DataTable GridDataTable)
        {
            if (GridDataTable == null) return;

            DataColumn Gantt = GridDataTable.Columns["Gantt"];
            if (Gantt != null)
            {
                GanttScale GanttScale = SessionData.GetGanttScaleFromSession(this.ContentType);
                if (GanttScale != null)
                {
                    string GanttScaleJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(GanttScale);

                    object ExtendedPropertyValue = BaseDataSet.GetDataColumnExtendedProperty(Gantt, "GanttScaleJsonString");
                    if (ExtendedPropertyValue == null)
                    {
                        Gantt.ExtendedProperties.Add("GanttScaleJsonString", GanttScaleJsonString);
                    }
                    else
                    {
                        Gantt.ExtendedProperties["GanttScaleJsonString"] = GanttScaleJsonString;
                    }
                }
            }

        }//protected void CheckSetGanttColumnValues(DataTable GridDataTable)



        /// <summary>
        /// Works out the timesheet's user, manager and date range, stores them in fields for
        /// FinishSubmitTimesheet, and returns a confirmation prompt as JSON; it fails with a
        /// message when the options are not timesheet options or user records are missing.
        /// </summary>
        public JsonResult SetupSubmitTimesheet()
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            this.BuildDisplayOptions();

            TimesheetGridDisplayOptions TimesheetGridDisplayOptions = this.DisplayOptions as TimesheetGridDisplayOptions;
            if (TimesheetGridDisplayOptions == null)
            {
                return TheHomeController.AjaxCreateNewJsonResult(new { success = false, message = "No TimesheetGridDisplayOptions" }, JsonRequestBehavior.AllowGet);
            }
            TimesheetGridDisplayOptions.SetupTimesheetDates();

            // If no week start date, use by default this week       
            if (TimesheetGridDisplayOptions.TimesheetStartDate.Year < 1970)
            {
                TimesheetGridDisplayOptions.TimesheetStartDate = DateTime.Now.Date;
                TimesheetGridDisplayOptions.TimesheetStartDate = Globals.GetFirstDayOfWeek(GlobalVars.UserLogin.WeekStart, TimesheetGridDisplayOptions.TimesheetStartDate);
                TimesheetGridDisplayOptions.TimesheetEndDate = TimesheetGridDisplayOptions.TimesheetStartDate.AddDays(7);
            }

            BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
            UserSet GlobalUserSet = BaseDataSet.GetGlobalUserSet(false);
            if (GlobalUserSet == null)
            {
                return TheHomeController.AjaxCreateNewJsonResult(new { success = false, message = "No GlobalUserSet" }, JsonRequestBehavior.AllowGet);
            }

            string sFilteredUserId = GlobalVars.UserLogin.sUserId;
            string sFilteredUsername = "";
            // GetFilteredUser replaces both values, so the login user id set above applies only as
            // far as that call keeps it.
            TimesheetGridDisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out sFilteredUserId, out sFilteredUsername);

            UserSet FilteredUserSet = BaseDataSet.GetUserSet(sFilteredUserId, true);
            if (FilteredUserSet == null)
            {
                return TheHomeController.AjaxCreateNewJsonResult(new { success = false, message = "No logged-in user record" }, JsonRequestBehavior.AllowGet);
            }

            sFilteredUsername = FilteredUserSet.GetName();
            this.sTimesheetManagerUsername = "";
            this.sTimesheetManagerId = GlobalUserSet.GetTimesheetManagerId(sFilteredUserId);
            UserSet UserSet = BaseDataSet.GetUserSet(this.sTimesheetManagerId, false);
            if (UserSet != null)
            {
                this.sTimesheetManagerUsername = UserSet.GetName();
            }

            // Week-aligned dates first; a pay period found for the options replaces them with the
            // period's own start and end, and otherwise the options' dates are used as they are.
            TimesheetStartDate = Globals.GetFirstDayOfWeek(GlobalVars.UserLogin.WeekStart, TimesheetGridDisplayOptions.TimesheetStartDate);
            TimesheetEndDate = TimesheetStartDate.AddDays(7);
            string sDate = TimesheetStartDate.ToShortDateString();

            PayPeriodSet = TimesheetGridDisplayOptions.IsInPayPeriod();
            if (PayPeriodSet != null)
            {
                TimesheetStartDate = PayPeriodSet.GetStartDate();
                TimesheetEndDate = PayPeriodSet.GetEndDate();
            }
            else
            {
                TimesheetStartDate = TimesheetGridDisplayOptions.TimesheetStartDate;
                TimesheetEndDate = TimesheetGridDisplayOptions.TimesheetEndDate;
            }
            sDate = TimesheetStartDate.ToShortDateString() + " - " + TimesheetEndDate.ToShortDateString();


            // If the range is still unset, last week is used.
            if (TimesheetStartDate.Year < 1970)
            {
                TimesheetStartDate = Globals.LastWeek(GlobalVars.UserLogin.WeekStart);
                TimesheetEndDate = TimesheetStartDate.AddDays(7);
            }

            string msgtemplate = "Timesheet: {0}\n\n" +
                   "You are about to submit this timesheet for approval. You will only need to do this once, after reviewing the time.\n\n" +
                   "Are you sure you want to continue?";

            string msg = string.Format(msgtemplate, sDate);

            // The confirmation text shows the range string built before the last-week fallback.
            return TheHomeController.AjaxCreateNewJsonResult(new { success = true, @checked = true, title = "Submit Timesheet", message = msg, approver = "" }, JsonRequestBehavior.AllowGet);
        }//public JsonResult SetupSubmitTimesheet()



        /// <summary>
        /// Calls SetupSubmitTimesheet for the fields it sets (dates, manager id, pay period) and
        /// discards its JSON result; then checks status, submits, adjusts pay period dates and
        /// sends the manager notification.
        /// </summary>
        public JsonResult FinishSubmitTimesheet()
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            this.BuildDisplayOptions();
            SetupSubmitTimesheet();

            TimesheetGridDisplayOptions TimesheetGridDisplayOptions = this.DisplayOptions as TimesheetGridDisplayOptions;
            if (TimesheetGridDisplayOptions == null)
            {
                return TheHomeController.AjaxCreateNewJsonResult(new { success = false, message = "No TimesheetGridDisplayOptions" }, JsonRequestBehavior.AllowGet);
            }

            string sFilteredUserId = GlobalVars.UserLogin.sUserId;
            string sFilteredUsername = "";
            TimesheetGridDisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out sFilteredUserId, out sFilteredUsername);

            BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
            UserSet GlobalUserSet = BaseDataSet.GetGlobalUserSet(false);
            if (GlobalUserSet == null)
            {
                return TheHomeController.AjaxCreateNewJsonResult(new { success = false, message = "No GlobalUserSet" }, JsonRequestBehavior.AllowGet);
            }

            string sResult = "Could not submit timesheet for approval";

            string sActualApproverUserId = "";
            bool bActuallyIsSubmittedForApproval = false;
            int iNumApprovedHours = 0;
            int iNumNotApprovedHours = 0;
            bool bIsTimesheetLocked = false;
            string sTimesheetRecordLevel = "";
            string sIdxInWholeTimesheet = "";
            string sSubmittedDateByClient = "";
            string sDateApproved = "";
            string sActualApprover = "";
            string sApproverCapability = "";

            TimesheetSet TimesheetSet = new TimesheetSet(GlobalVars);
            // Only the submitted flag and approved hour count from the status are used below; the
            // other outputs are collected but not read.
            TimesheetSet.GetStatus(
                          this.TimesheetStartDate, sFilteredUserId, false,
                          out sActualApproverUserId, ref bActuallyIsSubmittedForApproval,
                          ref iNumApprovedHours, ref iNumNotApprovedHours, ref bIsTimesheetLocked,
                          ref sTimesheetRecordLevel, ref sIdxInWholeTimesheet,
                          ref sSubmittedDateByClient, ref sDateApproved,
                          ref sActualApprover, ref sApproverCapability);

            // A timesheet that was submitted and already has approved hours is not submitted
            // again.
            if (bActuallyIsSubmittedForApproval && iNumApprovedHours > 0)
            {
                return TheHomeController.AjaxCreateNewJsonResult(new
                {
                    success = true,
                    title = "Submit Timesheet",
                    message = "This timesheet had already been submitted and approved earlier!",
                    approver = ""
                }, JsonRequestBehavior.AllowGet);
            }

            // Whether the user has the submit-lock feature is passed to SubmitTimesheet.
            bool bHasSubmitLockFeature = GlobalUserSet.HasFeature(sFilteredUserId, Globals.UF_SUBMIT_LOCK, true);

            TimesheetSet TimesheetSet_ = new TimesheetSet(GlobalVars);
            bool bSuccess = TimesheetSet_.SubmitTimesheet(this.TimesheetStartDate, 0,
                                  sFilteredUserId, sFilteredUserId,
                                  this.sTimesheetManagerId, "",
                                  true,
                                  true,
                                  0, 0,
                                  bHasSubmitLockFeature,
                                  "Submitted by " + sFilteredUsername);

            // For pay periods, the stored dates for this user are rewritten to the period's start
            // and end.
            if (PayPeriodSet != null)
            {
                TimesheetSet TimesheetSet__ = new TimesheetSet(GlobalVars);
                TimesheetSet__.ReplaceDates(sFilteredUserId, this.TimesheetStartDate, new DateTime(), this.TimesheetStartDate, this.TimesheetEndDate);
            }


            // send notification to the timesheet manager
            string sEmailError = "";
            EmailNotifications EmailNotifications = new EmailNotifications(GlobalVars);
            // The email is attempted whether or not the submit succeeded.
            bool bIsEmailSent = EmailNotifications.CheckSendTimesheetHasBeenSubmittedEmail(GlobalVars.UserLogin,
                                   this.TimesheetStartDate, this.TimesheetEndDate,
                                   out sEmailError);

            if (bSuccess)
            {
                // Success text shows the submitted range; the default failure text stays when
                // bSuccess is false.
                sResult = "Your timesheet was submitted for approval!" + "\r\n\r\n" + this.TimesheetStartDate.ToShortDateString() +
                          " - " + this.TimesheetEndDate.ToShortDateString();
            }

            // If not sent, add error msg
            if (bIsEmailSent == false && !string.IsNullOrEmpty(sEmailError))
            {
                // An email error message takes the place of the success or failure text.
                sResult = sEmailError;
            }

            if (string.IsNullOrEmpty(sResult))
            {
                sResult = "Unknown result from timesheet submit processes!";
            }

            // success is true on this path in every case; the outcome is carried only in message.
            return TheHomeController.AjaxCreateNewJsonResult(new
            {
                success = true,
                title = "Submit Timesheet",
                message = sResult,
                approver = ""
            }, JsonRequestBehavior.AllowGet);
        }//public JsonResult FinishSubmitTimesheet()



    }//public class ModelRecordsetGrid
}//namespace FenmeNex_Web.Models
