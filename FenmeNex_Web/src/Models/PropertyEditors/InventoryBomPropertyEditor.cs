/*
 * Builds a grid model that lists the BOM items of one inventory record for a property editor.
 * Build creates the record set for SelectedTable and loads SelectedRecordId. When that set is an
 * InventorySet, it takes both the BOM DataTable and an HTML fragment for the object from it.
 * Columns are then made from that table: the item name is visible, id columns are hidden, quantity
 * is an editable number input and any other column is an image button. The quantity template reads
 * the hidden id columns, so the client change handler can tell which BOM row changed.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Infragistics.Web.Mvc;
using GridColumn = Infragistics.Web.Mvc.GridColumn;

using cysafen;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class InventoryBomPropertyEditor
    {
        public cysafen.GlobalVars GlobalVars;

        public Infragistics.Web.Mvc.GridModel InventoryItemsGridModel;


        /// <summary>
        /// Inputs set by the caller before Build: SelectedTable picks the record set,
        /// SelectedRecordId the record, and PropertyId goes to the BOM table builder.
        /// </summary>
        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";

        /// <summary>
        /// Filled by Build only when the record set is an InventorySet; otherwise it stays empty.
        /// </summary>
        public string sInventoryBomObjectHtml = "";


        public System.Drawing.Image AttachmentsImage = null;




        public InventoryBomPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv;
        }


        public void Build()
        {

            try
            {
                InventoryItemsGridModel = new Infragistics.Web.Mvc.GridModel();
                // A GUID suffix keeps the id unique when several editors are on one page.
                InventoryItemsGridModel.ID = "InventoryItemsGrid-" + System.Guid.NewGuid().ToString();



                BaseDataSet bds = new BaseDataSet(GlobalVars).CreateRecordSetFromTable(SelectedTable);
                // An unknown table leaves a grid model with an id but no columns or data.
                if (bds == null)
                {
                    return;
                }
                bds.QueryById(SelectedRecordId);


                DataTable dt = null;

                // Any other record set type leaves dt null, so no columns are built.
                InventorySet si = bds as InventorySet;
                if (si != null)
                {
                    dt = si.BuildInventoryBomEditorDataTable(PropertyId, SelectedRecordId);
                    sInventoryBomObjectHtml = si.GetnventoryBomObjectHtml(500);
                }


                // Build the grid columns
                BuildInventoryItemsGridModelColumns(dt, InventoryItemsGridModel);




                InventoryItemsGridModel.AutoGenerateColumns = false;
                // The visible item name acts as the row key.
                InventoryItemsGridModel.PrimaryKey = "Inventory Item";

                InventoryItemsGridModel.DataSource = dt;
                InventoryItemsGridModel.DataBind();
            }
            catch (Exception dbex)
            {
                InventoryItemsGridModel = new Infragistics.Web.Mvc.GridModel();
                // Any failure replaces the model with an empty one whose caption is the
                // HTML-encoded message.
                InventoryItemsGridModel.Caption = HttpUtility.HtmlEncode(dbex.Message);
            }

        }



        /// <summary>
        /// Widths are 65% for the item, 15% for quantity and 5% for each other column, which shows
        /// as a headerless button. Id columns stay in the model, hidden at 0%, so templates can
        /// read them per row.
        /// </summary>
        public void BuildInventoryItemsGridModelColumns(DataTable GridDataTable, Infragistics.Web.Mvc.GridModel GridModel)
        {
            // If the grid table didn't come in, there are no columns to build
            if (GridDataTable == null)
            {
                return;
            }


            // Build the grid columns from those in the DataTable
            for (int i = 0; i < GridDataTable.Columns.Count; i++)
            {
                DataColumn DataColumn = GridDataTable.Columns[i];
                if (DataColumn != null)
                {
                    // Handle known columns
                    if (DataColumn.ColumnName == "Inventory Item")
                    {
                        GridColumn GridColumn = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "65%");
                        GridColumn.Template = CreateTextGridColumnTemplate(GridColumn, DataColumn);
                        GridColumn.DataType = "string";
                        GridModel.Columns.Add(GridColumn);

                    }
                    else if (
                        (DataColumn.ColumnName == "GUID") ||
                        (DataColumn.ColumnName == "INVID") ||
                        (DataColumn.ColumnName == "INVBOMITEMID") ||
                        (DataColumn.ColumnName == "INVITEMID") ||
                        (DataColumn.ColumnName == "SystemType"))
                    {
                        GridColumn GridColumn2 = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "0%");
                        GridColumn2.Hidden = true;
                        GridColumn2.DataType = "string";
                        GridModel.Columns.Add(GridColumn2);
                    }
                    else if (DataColumn.ColumnName == "Qty")
                    {
                        GridColumn GridColumn = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "15%");
                        GridColumn.Template = CreateInputNumberGridColumnTemplate(GridColumn, DataColumn);
                        GridColumn.DataType = "string";
                        GridModel.Columns.Add(GridColumn);

                    }
                    else
                    {
                        GridColumn GridColumn = new GridColumn("", DataColumn.ColumnName, "", "5%");
                        GridColumn.Template = CreateButtonGridColumnTemplate(GridColumn, DataColumn);
                        GridColumn.DataType = "string";
                        GridModel.Columns.Add(GridColumn);
                    }
                }
            }
        }



        protected string CreateTextGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string sTemplate = "";

            sTemplate += "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";
            // The table name is encoded, so quotes and "$" in it are written as entities in the
            // attribute.
            sTemplate += "    <span class=\"searchableitem\" data-dbcolumn=\"" + DataColumn.ColumnName + "\" data-dbtable=\"" + EncodeAttributeValue(SelectedTable) + "\">${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            sTemplate += "</div>";

            return sTemplate;
        }

        protected string CreateButtonGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string sTemplate = "";

            sTemplate += "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";

            // Figure out the absolute url of the one-pixel-invisible.png image
            string sInvisibleImagePathname = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");

            // The image starts as a transparent pixel; OnLoadPropertyEditorButton gets the
            // element, with the row's value for this column in data-rowkey.
            sTemplate += "<img data-rowkey=\"${" + InfragisticsGridColumn.Key + "}\" src=\"" + sInvisibleImagePathname + "\" onload=\"OnLoadPropertyEditorButton(this)\">";
            sTemplate += "</div>";

            return sTemplate;
        }



        /// <summary>
        /// Renders quantity as a whole-number input (step 1, minimum 1) that calls
        /// OnChangeInventoryBomItemQty on change. Its data attributes copy the same row's item
        /// name, INVID, INVBOMITEMID and INVITEMID, which is why those hidden columns must exist in
        /// the table.
        /// </summary>
        protected string CreateInputNumberGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string sTemplate = "";

            string sHandlers = "onchange=\"OnChangeInventoryBomItemQty(this)\"";

            sTemplate += "<div class=\"\" style=\"font-size: calc(8pt + 0.25vw);\">\r\n";


            sTemplate += "    <input type=\"number\" class=\"searchableitem\" data-dbcolumn=\"" + DataColumn.ColumnName + "\" data-dbtable=\"" + EncodeAttributeValue(SelectedTable) + "\"  data-invname=\"${Inventory Item}\" data-invid=\"${INVID}\" data-invbomitemid=\"${INVBOMITEMID}\" data-invitemid=\"${INVITEMID}\"  value=\"${" + InfragisticsGridColumn.Key + "}\" step=\"1\" min=\"1\" style=\"width: 90%; height: 90%; border: none;\"" + sHandlers + " >\r\n";

            sTemplate += "</div>";

            return sTemplate;
        }

        /// <summary>
        /// HTML-attribute-encodes the value and turns "$" into "&amp;#36;", so a literal "${" is
        /// not read by the grid template as a placeholder; null becomes an empty string. Example:
        /// "a$b" becomes "a&amp;#36;b".
        /// </summary>
        private static string EncodeAttributeValue(string sValue)
        {
            return HttpUtility.HtmlAttributeEncode(sValue ?? "").Replace("$", "&#36;");
        }




        /// <summary>
        /// Builds four attribute strings ready to insert into a property input. One call text is
        /// written with the marker FUNCTIONNAME, which is then swapped for an event name, so
        /// onfocusout and onchange both run the same AjaxSetContentPropertyValueByElement call with
        /// the property, data type, table and record.
        /// </summary>
        protected void BuildJavaScriptEventFunctions(
                string PropertyName,
                string PropertyId,
                string sDbColumn,
                string sRecordTableName,
                string sRecordId,
                out string sOnEnterEvent,
                out string sOnChange,
                out string sOnFocusIn,
                out string sOnFocusOut)
        {
            sOnEnterEvent = "";
            sOnChange = "";
            sOnFocusIn = "";
            sOnFocusOut = "";

            string sFunctionBody = " FUNCTIONNAME=\"AjaxSetContentPropertyValueByElement(this, '" + PropertyName + "', '" + PropertyId + "', '" + SelectedDataType + "', '" + sRecordTableName + "', '" + sRecordId + "')\"";


            // TextArea requires onfocusin/onfocusout, not onblur since it would
            //  be on blur when you click on a button, etc.
            sOnFocusIn = "onfocus=\"this.oldvalue = this.value;\"";
            sOnFocusOut = sFunctionBody.Replace("FUNCTIONNAME", "onfocusout");

            // The Enter key goes through a separate keydown function that takes the same
            // arguments.
            sOnEnterEvent = " onkeydown=\"SetContentPropertyValueOnEnterKey(this, '" + PropertyName + "', '" + PropertyId + "', '" + SelectedDataType + "', '" + sRecordTableName + "', '" + sRecordId + "')\"";


            // This is needed for drop-down for the enter key to call the property value change handler
            sOnChange = sFunctionBody.Replace("FUNCTIONNAME", "onchange");
        }

    }
}
