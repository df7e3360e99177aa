/*
 * Builds an editable grid of one inventory item's stock locations. Build loads the inventory set
 * named by SelectedRecordId, asks it for a locations DataTable and maps its known columns to grid
 * columns. It then binds the table and adds single-row selection and cell editing with named page
 * handlers. Location and Qty cells render as text inputs on rows that have a GUID, and as plain
 * text on rows that do not. A missing set leaves an empty grid captioned with the encoded id.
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
    public class InventoryLocationsPropertyEditor
    {
        public GlobalVars GlobalVars;
        public GridModel LocationsGridModel;
        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        /// <summary>
        /// Build uses this id, not SelectedTable, to load the inventory set.
        /// </summary>
        public string SelectedRecordId = "";
        // constructor
        // 
        public InventoryLocationsPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv; // constructor(s)
        }
        //
        public void Build()
        {
            try
            {
                // A new GUID in the ID keeps each build's grid id distinct.
                LocationsGridModel = new GridModel { ID = "InventoryLocationsGrid-" + Guid.NewGuid().ToString() };
                InventorySet inventorySet = new BaseDataSet(GlobalVars).GetInventorySet(SelectedRecordId, true);
                if (inventorySet == null)
                {
                    // The id is HTML-encoded before it goes into the caption.
                    LocationsGridModel.Caption = "Inventory item cannot be loaded: " + HttpUtility.HtmlEncode(SelectedRecordId);
                    return;
                }
                DataTable LocationsDataTable = inventorySet.BuildLocationsEditorDataTable();
                BuildInventoryLocationsModelColumns(LocationsDataTable, LocationsGridModel);

                LocationsGridModel.AutoGenerateColumns = false;
                // PrimaryKey "GUID" matches the hidden column, so rows are keyed by that value.
                LocationsGridModel.PrimaryKey = "GUID";
                LocationsGridModel.DataSource = LocationsDataTable;
                LocationsGridModel.DataBind();
                // Single-row selection only, with touch drag selection turned off.
                LocationsGridModel.Features.Add(new GridSelection
                {
                    MultipleSelection = false,
                    Mode = SelectionMode.Row,
                    TouchDragSelect = false
                });
                // Cell editing starts on click, double-click, F2 or Enter, with no adding or
                // deleting of rows and no done or cancel buttons. The two ClientEvents values name
                // page JavaScript functions that run when a cell edit starts and ends.
                LocationsGridModel.Features.Add(new GridUpdating
                {
                    EditMode = GridEditMode.Cell,
                    StartEditTriggers = GridStartEditTriggers.Click | GridStartEditTriggers.DblClick | GridStartEditTriggers.F2 | GridStartEditTriggers.Enter,
                    EnableAddRow = false,
                    EnableDeleteRow = false,
                    WrapAround = false,
                    ShowDoneCancelButtons = false,
                    ClientEvents = new Dictionary<string, string>
                    {
                        { "editCellStarted", "InventoryLocationsGridEditCellStarted" },
                        { "editCellEnded", "InventoryLocationsGridEditCellEnded" }
                    }
                });
            }
            catch (Exception error)
            {
                // Any exception replaces the grid with an unbound one whose caption shows the
                // message.
                LocationsGridModel = new GridModel { Caption = HttpUtility.HtmlEncode(error.Message) };
            }
        }

        // Build Inventory locations grid model columns.
        public void BuildInventoryLocationsModelColumns(DataTable GridDataTable, GridModel GridModel)
        {
            String GridColumnKey;
            String GridColumnHeaderText;

            // Columns become grid columns by exact name: GUID hidden, Location 80%, Qty 10%,
            // Action 5%, together 95% of the width; any other column is left out. Example: GUID,
            // Location, Qty, Action, Notes yields four grid columns.
            for (int iColumn = 0; iColumn < GridDataTable.Columns.Count; iColumn++)
            {
                DataColumn DataColumn = GridDataTable.Columns[iColumn];
                if (DataColumn == null)
                {
                    continue;
                }

                if (DataColumn.ColumnName == "GUID")
                {
                    // Hidden GUID bound to locations grid
                    GridColumnKey = DataColumn.ColumnName;
                    GridColumnHeaderText = DataColumn.ColumnName;
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "0%");
                    // Hidden with 0% width, the GUID stays in each row's data, both for the key
                    // and for the ${GUID} used by the input templates.
                    InfragisticsGridColumn.Hidden = true;
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);
                }
                else if (DataColumn.ColumnName == "Location")
                {
                    GridColumnKey = DataColumn.ColumnName;
                    GridColumnHeaderText = DataColumn.ColumnName;
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "80%");
                    // Location and Qty share one input template, which tells the cell apart by its
                    // data-column value.
                    InfragisticsGridColumn.Template = CreateInputGridColumnTemplate(DataColumn);
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);
                }
                else if (DataColumn.ColumnName == "Qty")
                {
                    //
                    GridColumnKey = DataColumn.ColumnName;
                    GridColumnHeaderText = DataColumn.ColumnName;
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "10%");
                    InfragisticsGridColumn.Template = CreateInputGridColumnTemplate(DataColumn);
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);
                }
                else if (DataColumn.ColumnName == "Action")
                {
                    //
                    GridColumnKey = "";
                    GridColumnHeaderText = DataColumn.ColumnName;
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "5%");
                    // The button column has an empty key; its template's row key is the Action cell.
                    InfragisticsGridColumn.Template = CreateButtonGridColumnTemplate(InfragisticsGridColumn, DataColumn);
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);
                }
            }
        }

        // A location's row (it has a GUID) edits its value in place (AjaxUpdateInventoryLocation); the add row shows its text
        protected string CreateInputGridColumnTemplate(DataColumn DataColumn)
        {
            // Worked rows: GUID empty and Location "Shelf" renders the text Shelf. GUID "g1" and
            // Location "Shelf" renders an input with value Shelf, data-guid g1 and data-column
            // Location, whose change calls OnChangeInventoryLocation. The ${...} parts are filled
            // per row by the grid template; the column name outside them is fixed when the
            // template is built.
            return "{{if ${GUID} == '' }}${" + DataColumn.ColumnName + "}{{else}}<input type=\"text\" value=\"${" + DataColumn.ColumnName + "}\" data-guid=\"${GUID}\" data-column=\"" +
                DataColumn.ColumnName + "\" style=\"width:90%\" onchange=\"OnChangeInventoryLocation(this)\">{{/if}}";
        }

        protected string CreateButtonGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            var HtmlDiv = "";
            //
            HtmlDiv = HtmlDiv + "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";
            //
            string imageUrl = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");
            // ${Action} is filled per row, so data-rowkey holds that row's Action cell value, and
            // onload passes the image to OnLoadPropertyEditorButton.
            HtmlDiv = HtmlDiv + "<img data-rowkey=\"${" + DataColumn.ColumnName + "}\" src=\"" + imageUrl + "\" onload=\"OnLoadPropertyEditorButton(this)\">";
            HtmlDiv = HtmlDiv + "</div>";
            //
            return HtmlDiv;
        }

        protected string GetHtmlElementIdAttrString(DataColumn DataColumn)
        {
            // Example: column "Qty" gives id="QtyId" with a space before and after, so it can be
            // placed straight inside a tag.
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
