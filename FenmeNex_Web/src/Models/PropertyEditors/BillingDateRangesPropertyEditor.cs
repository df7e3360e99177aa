/*
 * Builds an editable grid of the date ranges of one billing rate. Build loads the billing rate set
 * named by SelectedRecordId, asks it for a date-ranges DataTable and maps its known columns to
 * grid columns. It then binds the table and adds single-row selection and cell editing whose start
 * and end events call named page functions. A missing rate set leaves an empty grid with a caption
 * naming the id; an exception leaves an unbound grid captioned with the message.
 */
using cysafen;
using System;
using System.Collections.Generic;

using Infragistics.Web.Mvc;
using GridColumn = Infragistics.Web.Mvc.GridColumn;
using System.Data;
using System.Web;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class BillingDateRangesPropertyEditor
    {
        public GlobalVars GlobalVars;
        public GridModel DateRangesGridModel;
        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";
        // constructor
        // 
        public BillingDateRangesPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv; // constructor(s)
        }
        //
        public void Build()
        {
            try
            {
                DateRangesGridModel = new GridModel { ID = "BillingDateRangesGrid-" + Guid.NewGuid().ToString() };
                BillingRateSet billingRateSet = new BaseDataSet(GlobalVars).GetBillingRateSet(SelectedRecordId, true);
                if (billingRateSet == null)
                {
                    // The id is HTML-encoded before it is joined into the caption text.
                    DateRangesGridModel.Caption = "Billing date range cannot be loaded: " + HttpUtility.HtmlEncode(SelectedRecordId);
                    return;
                }
                DataTable DateRangesDataTable = billingRateSet.BuildDateRangesEditorDataTable();
                BuildBillingDateRangesModelColumns(DateRangesDataTable, DateRangesGridModel);

                DateRangesGridModel.AutoGenerateColumns = false;
                // "GUID" matches the hidden column built below, so each row is keyed by that
                // value.
                DateRangesGridModel.PrimaryKey = "GUID";
                DateRangesGridModel.DataSource = DateRangesDataTable;
                DateRangesGridModel.DataBind();
                // One row at a time can be selected, and drag selection by touch is off.
                DateRangesGridModel.Features.Add(new GridSelection
                {
                    MultipleSelection = false,
                    Mode = SelectionMode.Row,
                    TouchDragSelect = false
                });
                // Cells are edited one at a time, starting on click, double-click, F2 or Enter.
                // Rows cannot be added or deleted, and there are no done or cancel buttons. The
                // ClientEvents values are names of JavaScript functions the page must define; they
                // are called when a cell edit starts and ends.
                DateRangesGridModel.Features.Add(new GridUpdating
                {
                    EditMode = GridEditMode.Cell,
                    StartEditTriggers = GridStartEditTriggers.Click | GridStartEditTriggers.DblClick | GridStartEditTriggers.F2 | GridStartEditTriggers.Enter,
                    EnableAddRow = false,
                    EnableDeleteRow = false,
                    WrapAround = false,
                    ShowDoneCancelButtons = false,
                    ClientEvents = new Dictionary<string, string>
                    {
                        { "editCellStarted", "BillingDateRangesGridEditCellStarted" },
                        { "editCellEnded", "BillingDateRangesGridEditCellEnded" }
                    }
                });
            }
            catch (Exception error)
            {
                // Any exception replaces the grid with a caption holding the message.
                DateRangesGridModel = new GridModel { Caption = HttpUtility.HtmlEncode(error.Message) };
            }
        }

        // Build billing date ranges grid model columns.
        public void BuildBillingDateRangesModelColumns(DataTable GridDataTable, GridModel GridModel)
        {
            String GridColumnKey;
            String GridColumnHeaderText;

            // Only columns named GUID, Date Range, Action or Edit get grid columns; names match
            // exactly, and any other column is left out of the grid. Example: GUID, Date Range,
            // Edit, Notes gives a hidden key column, an 80% column, a 5% button column, and
            // nothing for Notes.
            for (int iColumn = 0; iColumn < GridDataTable.Columns.Count; iColumn++)
            {
                DataColumn DataColumn = GridDataTable.Columns[iColumn];
                if (DataColumn == null)
                {
                    continue;
                }

                if (DataColumn.ColumnName == "GUID")
                {
                    // Hidden GUID bound to date ranges grid
                    GridColumnKey = DataColumn.ColumnName;
                    GridColumnHeaderText = DataColumn.ColumnName;
                    // Width 0% and Hidden keep the key column in the row data without showing it.
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "0%");
                    InfragisticsGridColumn.Hidden = true;
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);
                }
                else if (DataColumn.ColumnName == "Date Range")
                {
                    GridColumnKey = DataColumn.ColumnName;
                    GridColumnHeaderText = DataColumn.ColumnName;
                    // No template here, so the cell shows the column's value as it is.
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "80%");
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);
                }
                else if (DataColumn.ColumnName == "Action" || DataColumn.ColumnName == "Edit")
                {
                    // Empty key: the column binds to no field, and the template's row key comes
                    // from the Action or Edit cell instead.
                    GridColumnKey = "";
                    GridColumnHeaderText = DataColumn.ColumnName;
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "5%");
                    InfragisticsGridColumn.Template = CreateButtonGridColumnTemplate(InfragisticsGridColumn, DataColumn);
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);
                }
            }
        }

        protected string CreateButtonGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            var HtmlDiv = "";
            //
            HtmlDiv = HtmlDiv + "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";
            //
            string imageUrl = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");
            // The ${ColumnName} placeholder is filled per row, so data-rowkey carries that row's
            // Action or Edit value; onload hands the one-pixel image to
            // OnLoadPropertyEditorButton.
            HtmlDiv = HtmlDiv + "<img data-rowkey=\"${" + DataColumn.ColumnName + "}\" src=\"" + imageUrl + "\" onload=\"OnLoadPropertyEditorButton(this)\">";
            HtmlDiv = HtmlDiv + "</div>";
            //
            return HtmlDiv;
        }

        protected string GetHtmlElementIdAttrString(DataColumn DataColumn)
        {
            // Example: column "GUID" gives the id "GUIDId", and the returned string is id="GUIDId"
            // with a space on each side, ready to drop into a tag.
            string elementId = GetColumnHtmlElementId(DataColumn);
            var elementIdAttr = "id=\"" + elementId + "\"";

            elementIdAttr = " " + elementIdAttr + " ";

            return elementIdAttr;
        }

        // Get normalized element id
        protected string GetColumnHtmlElementId(DataColumn DataColumn)
        {
            //
            string ColumnName = DataColumn.ColumnName;
            //
            return ColumnName + "Id";
        }
    }
}
