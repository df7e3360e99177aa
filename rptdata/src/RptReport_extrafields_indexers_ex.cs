/*
 * Three indexer classes let callers read and write report data by name through the RptReport held
 * in their Report field. Field lookups record each requested column name in the report's
 * FieldNames list, then return that column from the current build data row as text. Special names
 * are mapped to a type number that picks the text to get or set. Variables pass through as strings
 * or as objects. Getters return an empty string while Report is null, but setters use it directly,
 * so it must be assigned before any write.
 */
namespace rptdata
{
    using cysafen;
    using System;
    using System.Web;
    using System.Globalization;
    using System.Data.OleDb;
    using System.IO.Compression;
    using System.Runtime.Serialization;

    using SD = System.Drawing;
    using SG = System.Globalization;
    using SIOf = System.IO;

    public class IndexerFields
    {
        [IgnoreDataMember]
        public RptReport Report;
        public object this[string sFullColumn]
        {
            get
            {
                if (Report==null)
                    return "";
                string sTable = "[NOTABLE]";
                string sColumn = "[NOCOLUMN]";
                cysafen.BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
                // Reading a field also registers its full name, and the IndexOf check keeps
                // FieldNames free of duplicates.
                if (Report.FieldNames.IndexOf(sFullColumn) < 0)
                {
                    Report.FieldNames.Add(sFullColumn);
                }
                string sValue = "";
                object oValue = BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, sFullColumn);
                // A null or DBNull value yields an empty string, so this getter always returns a
                // string.
                if((oValue!=null) && (!(oValue is System.DBNull)))
                    sValue = oValue.ToString();
                return sValue;
            }
            set
            {
                // The assigned value is not stored; a write only registers the name in FieldNames.
                if (Report.FieldNames.IndexOf(sFullColumn) < 0)
                {
                    Report.FieldNames.Add(sFullColumn);
                }
            }
        }
    }
    public class IndexerSpecials
    {
        [IgnoreDataMember]
        public RptReport Report;
        public object this[string sName]
        {
            get
            {
                if (Report==null)
                    return "";
                // The name becomes a special-field type number, and that number selects the text
                // returned.
                int iType = Report.GetSpecialFieldType(sName);
                return Report.GetSpecialFieldText(iType);
            }
            set
            {
                int iType = Report.GetSpecialFieldType(sName);
                Report.SetSpecialFieldText(iType, value.ToString(), true);
            }
        }
    }
    public class IndexerVariables
    {
        [IgnoreDataMember]
        public RptReport Report;
        public object this[string sName]
        {
            get
            {
                if (Report==null)
                    return "";
                object oValue = Report.GetVariableAsObject(sName);
                // String variables are re-read through GetVariableAsString instead of returning
                // the object. Other values, including null, come back unchanged.
                if ((oValue!=null) && (oValue is string))
                    return Report.GetVariableAsString(sName);
                else
                    return oValue;
            }
            set
            {
                // Strings go to SetVariableAsString. Everything else, including null and DBNull,
                // goes to SetVariableAsObject.
                if ((value!=null) && (value is string))
                {
                    string sValue = "";
                    if((value!=null) && (!(value is System.DBNull)))
                        sValue = value.ToString();
                    Report.SetVariableAsString(sName, sValue);
                }
                else
                {
                    Report.SetVariableAsObject(sName, value);
                }
            }
        }
    }
}
