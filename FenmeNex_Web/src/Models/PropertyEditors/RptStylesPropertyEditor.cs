/*
 * Builds a grid model that lists the styles offered to one report display object in a property
 * editor. Build opens the report named by the escaped SelectedTable and reads the style id used by
 * display object SelectedRecordId. It then asks the report for the styles DataTable, passing that
 * id along. The Style column shows as clickable text whose onclick passes the row's SystemType and
 * GUID, taken from hidden columns, to OnPropertyEditorItemClicked; any other column becomes a
 * small image button. A failed report build or an empty table leaves a model that holds only an
 * error caption.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Infragistics.Web.Mvc;
using GridColumn = Infragistics.Web.Mvc.GridColumn;

using cysafen;
using rptdata;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class RptStylesPropertyEditor
    {
        public cysafen.GlobalVars GlobalVars;

        public Infragistics.Web.Mvc.GridModel RptStylesGridModel;


        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";

        /// <summary>
        /// Set by Build to the style id of the selected display object; it stays empty when that
        /// object is not found.
        /// </summary>
        public string sSelectedRptStyleId = "";



        public RptStylesPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv;
        }


        public void Build()
        {

            try
            {
                RptStylesGridModel = new Infragistics.Web.Mvc.GridModel();
                // A GUID suffix keeps the id unique per editor instance.
                RptStylesGridModel.ID = "RtpStylesGrid-" + System.Guid.NewGuid().ToString();


                DataTable dt = new DataTable();


                string sErrMsg = "";
                ModelReport mr = new ModelReport();
                // UnescapeDataString leaves "+" as it is, so it is mapped to a space separately:
                // "Sales+Q1%20Report" becomes "Sales Q1 Report".
                mr.sPathname = Uri.UnescapeDataString(SelectedTable).Replace("+", " ");   // the property grid sends the pathname escaped
                bool bReportBuildWorked = mr.Build(out sErrMsg);
                if ((bReportBuildWorked == true) && (mr.RptReport != null))
                {
                    DisplayObject dob = mr.GetRptDisplayObject(mr.sPathname, SelectedRecordId);
                    if (dob != null)
                    {
                        sSelectedRptStyleId = dob.GetStyleId();
                    }

                    dt = mr.RptReport.BuildRptStylesEditorDataTable(PropertyId, SelectedRecordId, sSelectedRptStyleId);
                }

                // One check covers a failed build, a missing table and a table with no columns;
                // the caption then shows the build's message or a default one.
                if ((bReportBuildWorked == false) || (dt == null) || (dt.Columns == null) || (dt.Columns.Count == 0))
                {
                    if (string.IsNullOrEmpty(sErrMsg))
                    {
                        sErrMsg = "Could not build report styles data table";
                    }

                    dt = new DataTable();

                    RptStylesGridModel = new Infragistics.Web.Mvc.GridModel();
                    RptStylesGridModel.Caption = sErrMsg;
                    return;
                }



                // Build the grid columns
                BuildRtpStylesGridModelColumns(dt, RptStylesGridModel);




                RptStylesGridModel.AutoGenerateColumns = false;
                // GUID is kept as a hidden column, so every row has its key.
                RptStylesGridModel.PrimaryKey = "GUID";

                RptStylesGridModel.DataSource = dt;
                RptStylesGridModel.DataBind();


            }
            catch (Exception dbex)
            {
                RptStylesGridModel = new Infragistics.Web.Mvc.GridModel();
                RptStylesGridModel.Caption = HttpUtility.HtmlEncode(dbex.Message);
            }
        }




        /// <summary>
        /// Widths are 90% for Style and 5% for each other column, which shows as a headerless
        /// button. GUID and SystemType are hidden at 0% but stay in the model for the templates'
        /// per-row placeholders.
        /// </summary>
        public void BuildRtpStylesGridModelColumns(DataTable GridDataTable, Infragistics.Web.Mvc.GridModel GridModel)
        {
            // If the grid table didn't come in, there are no columns to build
            if (GridDataTable == null)
            {
                return;
            }
            if (GridDataTable.Columns == null)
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
                    if (DataColumn.ColumnName == "Style")
                    {
                        GridColumn GridColumn = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "90%");
                        GridColumn.Template = CreateTextGridColumnTemplate(GridColumn, DataColumn);
                        GridColumn.DataType = "string";
                        GridModel.Columns.Add(GridColumn);

                    }
                    else if (
                        (DataColumn.ColumnName == "GUID") ||
                        (DataColumn.ColumnName == "SystemType"))
                    {
                        GridColumn GridColumn2 = new GridColumn(DataColumn.ColumnName, DataColumn.ColumnName, "", "0%");
                        GridColumn2.Hidden = true;
                        GridColumn2.DataType = "string";
                        GridModel.Columns.Add(GridColumn2);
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

            // Backslashes and single quotes in the pathname are replaced with escaped forms before
            // attribute encoding, so neither appears raw inside the single-quoted onclick
            // argument.
            string sPropertyTableName2 = EncodeAttributeValue(SelectedTable.Replace(@"\", @"\\\\").Replace("'", @"\\\\u0027"));

            // Generate a unique ID
            string sItemId = "ItemSpan-" + System.Guid.NewGuid().ToString();


            sTemplate += "<div class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw); cursor: default;\">\r\n";

            sTemplate += "    <span id=\"" + sItemId + "\" class=\"searchableitem\" data-dbcolumn=\"" + DataColumn.ColumnName + "\" data-dbtable=\"" + EncodeAttributeValue(SelectedTable) + "\"";
            // ${SystemType} and ${GUID} are filled per row from the hidden columns.
            sTemplate += " onclick=\"OnPropertyEditorItemClicked('" + sItemId  + "', '" + EncodeScriptArgument(PropertyId) + "', '${SystemType}', '" + sPropertyTableName2 + "', '" + EncodeScriptArgument(SelectedRecordId) + "', '${GUID}')\" ";
            sTemplate += ">";

            sTemplate += "${" + InfragisticsGridColumn.Key + "}";
            sTemplate += "</span>\r\n";


            sTemplate += "</div>";

            return sTemplate;
        }

        protected string CreateButtonGridColumnTemplate(GridColumn InfragisticsGridColumn, DataColumn DataColumn)
        {
            string sTemplate = "";

            // Generate a unique ID
            string sItemId = "ImgSpan-" + System.Guid.NewGuid().ToString();

            sTemplate += "<div id=\"" + sItemId + "\" class=\"\" style=\"white-space: nowrap; font-size: calc(8pt + 0.25vw);\">\r\n";

            // Figure out the absolute url of the one-pixel-invisible.png image
            string sInvisibleImagePathname = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");

            // The transparent image is handed to OnLoadPropertyEditorButton on load, with the
            // row's value for this column in data-rowkey.
            sTemplate += "<img data-rowkey=\"${" + InfragisticsGridColumn.Key + "}\" src=\"" + sInvisibleImagePathname + "\" onload=\"OnLoadPropertyEditorButton(this)\">";
            sTemplate += "</div>";

            return sTemplate;
        }

        private static string EncodeAttributeValue(string sValue)
        {
            // Null becomes empty, and "$" becomes "&#36;", so the grid template does not treat the
            // value as a placeholder.
            return HttpUtility.HtmlAttributeEncode(sValue ?? "").Replace("$", "&#36;");
        }

        private static string EncodeScriptArgument(string sValue)
        {
            // Escapes backslashes and single quotes for a single-quoted script argument, then
            // attribute-encodes the result; null is treated as empty.
            return EncodeAttributeValue((sValue ?? "").Replace(@"\", @"\\\\u005c").Replace("'", @"\\\\u0027"));
        }
    }
}
