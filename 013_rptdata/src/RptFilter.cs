/*
 * Holds a named report filter: its current value, a database column, a group column, custom query
 * text and an integer data type. GetData and GetFormattedText both return the value, while design
 * view shows the name. The property grid edits the name, column, group column and query by their
 * property names. The data type property reads as empty and ignores writes, so nDataType changes
 * only through Load. Load and Save round-trip every field except sValue through an OBJFILTER
 * element.
 */
using System;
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
    public class RptFilter : RptObject
        {
        public string sName = "";
        public string sValue = "";
        public string sColumn = "";
        public string sGroupColumn = "";
        public string sQuery = "";

        public int nDataType = 0;
        public RptFilter(GlobalVars gv) : base(gv)
            {
            }
        public override object GetData()
            {
            return sValue;
            }
        public override string ToString()
            {
            // Fields are joined in the order data type, name, value, column, group column, query,
            // each followed by a comma. For example, type 0, name "Region", value "North", column
            // "SALES.REGION" and empty group and query give "0,Region,North,SALES.REGION,,,".
            return nDataType.ToString()+","+sName + "," + sValue + "," + sColumn + "," + sGroupColumn + "," + sQuery + ",";
            }
        public override string GetDesignText()
            {
            return sName;
            }
        public override string GetFormattedText()
            {
            return sValue;
            }
        public override object GetPropertyObjectValue(string sProperty)
            {
            switch (sProperty)
                {
                case "Filter name": return sName;
                case "Filter data type":
                    // The data type property always displays as empty text, whatever nDataType
                    // holds.
                    return "";
                case "Filter database column": return sColumn;
                case "Filter group column": return sGroupColumn;
                case "Filter custom query": return sQuery;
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
                // Because of the "as string" cast, a non-string value sets the field to null; Save
                // later writes null fields as empty elements.
                case "Filter name": sName = obj as string; break;
                case "Filter data type":
                    // Writes to the data type property are accepted but change nothing.
                    break;
                case "Filter database column": sColumn = obj as string; break;
                case "Filter group column": sGroupColumn = obj as string; break;
                case "Filter custom query": sQuery = obj as string; break;
                default: base.SetPropertyObjectValue(sProperty, obj); break;
                }
            }
        public override StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
            {
            // No filter property supplies its own choices, so every request falls through to the
            // base class.
            switch (sProperty)
                {
                }
            return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        public override bool Load(XElement XElement, ref string sError)
            {
            bool bOk = base.Load(XElement, ref sError);
            if (!bOk) return false;
            try
                {
                RptReport.GetXlmValue(XElement, "NAME", out sName);
                RptReport.GetXlmValue(XElement, "COLUMN", out sColumn);
                RptReport.GetXlmValue(XElement, "GROUPCOLUMN", out sGroupColumn);
                RptReport.GetXlmValue(XElement, "QUERY", out sQuery);
                // DATATYPE is read through the integer overload into nDataType.
                RptReport.GetXlmValue(XElement, "DATATYPE", out nDataType);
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
            XElement xe = new XElement("OBJFILTER");
            xe.Add(new XElement("NAME", sName != null ? sName : ""));
            xe.Add(new XElement("COLUMN", sColumn != null ? sColumn : ""));
            xe.Add(new XElement("GROUPCOLUMN", sGroupColumn != null ? sGroupColumn : ""));
            xe.Add(new XElement("QUERY", sQuery != null ? sQuery : ""));
            // The data type is written as its decimal text.
            xe.Add(new XElement("DATATYPE", nDataType));
            base.AddElements(xe);
            return xe;
            }
        }
    }
