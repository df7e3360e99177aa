/*
 * Produces the attachments grid and the attachment-object HTML for one record. The caller sets
 * SelectedTable and SelectedRecordId, then calls Build. Build opens a record set for that table
 * and loads the record by id. It asks the set for an attachments DataTable, turns each column into
 * a templated grid column, binds the table to the grid and finally fetches the object HTML at size
 * 500. Any exception leaves an unbound grid whose caption carries the encoded message.
 */
using cysafen;
using System;

using Infragistics.Web.Mvc;
using GridColumn = Infragistics.Web.Mvc.GridColumn;
using System.Data;
using System.Web;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class AttachmentsPropertyEditor
    {
        public GlobalVars GlobalVars;
        /// <summary>
        /// Stays null until Build runs. After Build it is always a new GridModel: bound on success,
        /// unbound on failure or when no record set is returned.
        /// </summary>
        public GridModel AttachmentsGridModel;
        public System.Drawing.Image AttachmentsImage;
        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";
        //
        public string sAttachmentsObjectHtml = "";
        //
        // constructor
        // 
        public AttachmentsPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv; // constructor(s)
        }
        //
        public void Build()
        {
            try
            {
                AttachmentsGridModel = new GridModel() // recordset which will be bound to view grid	
                {
                    ID = "AttachmentsGrid-" + System.Guid.NewGuid().ToString(),

                };

                BaseDataSet baseDataSet = new BaseDataSet(GlobalVars).CreateRecordSetFromTable(SelectedTable);
                if (baseDataSet == null)
                {
                    // No record set for the table: the grid keeps its ID but has no columns or
                    // data, and sAttachmentsObjectHtml keeps its earlier value.
                    return;
                }

                // Loads the selected record into the set; the attachments table and the object
                // HTML below are both read from the set after this call.
                baseDataSet.QueryById(SelectedRecordId);
                //
                DataTable AttachmentsDataTable = baseDataSet.BuildAttachmentsEditorDataTable();
                BuildAttachmentsGridModelColumns(AttachmentsDataTable, AttachmentsGridModel);
                //
                AttachmentsGridModel.AutoGenerateColumns = false;
                // With AutoGenerateColumns off, only the columns built above appear. The key names
                // the one column whose grid key is its own name; the button columns have empty
                // keys.
                AttachmentsGridModel.PrimaryKey = "Attachments";
                //
                AttachmentsGridModel.DataSource = AttachmentsDataTable;
                AttachmentsGridModel.DataBind();
                //
                sAttachmentsObjectHtml = baseDataSet.GetAttachmentsObjectHtml(500);
            }
            catch (Exception error)
            {
                // On any failure a new, unbound grid replaces the partial one, and the error
                // message is shown as its caption.
                AttachmentsGridModel = new GridModel(); // recordset which will be bound to view grid
                // HTML-encoded so characters such as < in the message show as text in the caption.
                AttachmentsGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }
        //
        public void BuildAttachmentsGridModelColumns(DataTable GridDataTable, GridModel GridModel)
        {
            String GridColumnKey;
            String GridColumnHeaderText;

            // Grid columns are added in the table's column order, one per non-null column.
            // Example: columns "Attachments" and "Open" give a 90% text column keyed
            // "Attachments", then a 5% button column with an empty key.
            for (int iColumn = 0; iColumn < GridDataTable.Columns.Count; iColumn++)
            {
                DataColumn DataColumn = GridDataTable.Columns[iColumn];
                if (DataColumn == null)
                {
                    continue;
                }

                // Only the column named exactly "Attachments" (case-sensitive) becomes a text
                // column; every other column becomes a button column.
                if (DataColumn.ColumnName == "Attachments")
                {
                    //
                    GridColumnKey = DataColumn.ColumnName;
                    GridColumnHeaderText = DataColumn.ColumnName;
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "90%");
                    InfragisticsGridColumn.Template = CreateTextGridColumnTemplate(InfragisticsGridColumn, DataColumn);
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);

                }
                else
                {
                    //
                    GridColumnKey = "";
                    GridColumnHeaderText = DataColumn.ColumnName;
                    GridColumn InfragisticsGridColumn = new GridColumn(GridColumnKey, GridColumnHeaderText, "", "5%");
                    InfragisticsGridColumn.Template = CreateButtonGridColumnTemplate(InfragisticsGridColumn, DataColumn);
                    InfragisticsGridColumn.DataType = "string";
                    GridModel.Columns.Add(InfragisticsGridColumn);
                }
            }
        }

        /// <summary>
        /// The ${key} placeholder is filled per row by the grid template. The data-dbcolumn and
        /// data-dbtable attributes carry the column and SelectedTable names into the markup for
        /// page script.
        /// </summary>
        protected string CreateTextGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string HtmlDiv = "";
            HtmlDiv = HtmlDiv + "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";
            HtmlDiv = HtmlDiv + "    <span class=\"searchableitem\" data-dbcolumn=\"" + DataColumn.ColumnName + "\" data-dbtable=\"" + SelectedTable + "\">${" + InfragisticsGridColumn.Key + "}</span>\r\n";
            HtmlDiv = HtmlDiv + "</div>";

            return HtmlDiv;
        }

        /// <summary>
        /// The column key is empty, so the row key is the cell of the data column; the onload handler turns
        /// the invisible one-pixel image into the editor button on the client.
        /// </summary>
        protected string CreateButtonGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string HtmlDiv = "";
            //
            HtmlDiv = HtmlDiv + "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";
            //
            string sImageUrl = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");
            // The ${ColumnName} placeholder puts the row's value in this column into data-rowkey.
            HtmlDiv = HtmlDiv + "<img data-rowkey=\"${" + DataColumn.ColumnName + "}\" src=\"" + sImageUrl + "\" onload=\"OnLoadPropertyEditorButton(this)\">";
            HtmlDiv = HtmlDiv + "</div>";

            return HtmlDiv;
        }

    }
}
