/*
 * A report element bound to one database column, named by a combined table-and-column string in
 * sFullColumn. When a document is built, GetData reads that column from the report's current build
 * data row. In design view it shows the column string, or a placeholder when none is set. The
 * property grid reads and writes the binding through the "Column" property and offers the report's
 * database column choices. Load and Save round-trip the binding through an OBJFIELD element with a
 * COLUMN child, and Load also splits it into table and column parts.
 */
using System;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Web;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI.DataVisualization.Charting;
using cysafen;

namespace rptdata
    {
    public class RptField : RptObject
        {
        public string sFullColumn;
        public string sColumnOnly;
        public string sTableOnly;
        ArrayList DataArray;

        public RptField(GlobalVars gv) : base(gv)
            {
            }
        public override object GetData()
            {
            // With no owning report there is no current data row, so an empty string is returned
            // as the value.
            if (Report == null) return "";
            object o = BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, sFullColumn);
            return o;
            }
        public override string GetDesignText()
            {
            string s = sFullColumn;
            if (string.IsNullOrEmpty(s)) s = "[no db column]";
            return s;
            }
        public void SetFullColumn(object obj)
            {
            string s = obj as string;
            // A TreeListItem from the column picker supplies its Value; any other non-string input
            // leaves s null.
            if (obj is TreeListItem) s = ((TreeListItem)obj).Value.ToString();
            // Null or empty input is ignored, so the existing column binding stays in place.
            if (!string.IsNullOrEmpty(s)) sFullColumn = s;
            }
        public override string ToString()
            {
            return sFullColumn;
            }
        public override void SetValueByString(string sValue)
            {
            sFullColumn = sValue;
            }
        public override object GetPropertyObjectValue(string sProperty)
            {
            switch (sProperty)
                {
                // The column is wrapped with the same text and value so the combo box editor can
                // match it against its choices.
                case "Column": return new TreeListItem(sFullColumn, sFullColumn);
                default: return base.GetPropertyObjectValue(sProperty);
                }
            }
        public override void SetPropertyObjectValue(string sProperty, object obj)
            {
            string sString = obj as string;
            double dValue = Globals.StringToDouble(sString);
            if (obj is double) dValue = (double)obj;
            switch (sProperty)
                {
                case "Column":
                    SetFullColumn(obj);
                    break;
                default: base.SetPropertyObjectValue(sProperty, obj); break;
                }
            }
        public override StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
            {
            switch (sProperty)
                {
                case "Column": return Report.GetDatabaseColumnChoices();
                }
            return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        public override bool Load(XElement XElement, ref string sError)
            {
            bool bOk = base.Load(XElement, ref sError);
            if (!bOk) return false;
            try
                {
                RptReport.GetXlmValue(XElement, "COLUMN", out sFullColumn);

                // Defaults are set first because SplitTableAndColumn takes both parts by ref, so
                // any part it leaves unchanged keeps these markers.
                sTableOnly = "[NOTABLE]";
                sColumnOnly = "[NOCOLUMN]";
                BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTableOnly, ref sColumnOnly);
                return true;
                }
            catch (Exception ex)
                {
                // The message is appended, so any text the caller already put in sError is kept.
                sError += ex.Message;
                return false;
                }
            }
        public override XElement Save()
            {
            XElement xe = new XElement("OBJFIELD");
            // A null column is saved as an empty COLUMN element.
            xe.Add(new XElement("COLUMN", sFullColumn != null ? sFullColumn : ""));
            base.AddElements(xe);
            return xe;
            }
        }
    }
