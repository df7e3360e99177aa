/*
 * Three indexer classes give report templates access by string name to an RptReport: values from
 * the current data row, special field texts, and report variables. Each needs its Report field set
 * first. While Report is null, getters return an empty string, but setters use Report directly.
 * Reading or writing a field also records the column name in Report.FieldNames, so the designer
 * learns which columns a template uses.
 */
using System;
using System.Runtime.Serialization;
using cysafen;

namespace rptdata
{
    /// <summary>
    /// RptFields
    /// </summary>
    public class IndexerFields
    {
        /// <summary>
        /// IgnoreDataMember keeps the report reference out of serialized output.
        /// </summary>
        [IgnoreDataMember]
        public RptReport Report = null;

        /// <summary>
        /// indexer for reading only
        /// </summary>
        public object this[string sFullColumn]
        {
            get
            {
                if (Report == null) return "";
                else
                {
                    // mark this for the designer to remember - in case our SQL experession includes some special fields that we must look into
                    string sTable = "[NOTABLE]", sColumn = "[NOCOLUMN]";
                    BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
                    // The IndexOf check skips duplicates, so each column name is listed once, in
                    // the order it is first used.
                    if (Report.FieldNames.IndexOf(sFullColumn) < 0) Report.FieldNames.Add(sFullColumn);

                    string sRet = "";
                    object oRet = BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, sFullColumn);
                    // Both null and DBNull give "", so a NULL or missing column reads as an empty
                    // string rather than null.
                    if ((oRet != null) && !(oRet is DBNull)) sRet = oRet.ToString();
                    return sRet;
                }
            }
            set // at least so the template designer will find it out and remember it
            {
                if (Report.FieldNames.IndexOf(sFullColumn) < 0) Report.FieldNames.Add(sFullColumn);
            }
        }
    } //IndexerFields



    public class IndexerSpecials
    {
        [IgnoreDataMember]
        public RptReport Report = null;

        public object this[string sName]
        {
            get
            {
                if (Report == null) return "";
                else
                {
                    string sRet;
                    // The name is first mapped to a special field type number, and the text is
                    // then looked up by that number.
                    int i = Report.GetSpecialFieldType(sName);
                    sRet = Report.GetSpecialFieldText(i);
                    return sRet;
                }
            }
            set
            {
                // save it to the dictionary for replacement later
                int i = Report.GetSpecialFieldType(sName);
                // The value must not be null, because ToString is called on it.
                Report.SetSpecialFieldText(i, value.ToString(), true);
            }
        }
    }  //IndexerSpecials



    public class IndexerVariables
    {
        [IgnoreDataMember]
        public RptReport Report = null;

        public object this[string sName]
        {
            get
            {
                if (Report == null) return "";
                else
                {
                    object o = Report.GetVariableAsObject(sName);
                    // Strings are read back through GetVariableAsString, and other values are
                    // returned as the stored object.
                    if ((o != null) && (o is string)) return Report.GetVariableAsString(sName);
                    else return o;
                }
            }
            set
            {
                // Strings go to string storage, and everything else, null included, goes to object
                // storage.
                if ((value != null) && (value is string))
                {
                    string s = "";
                    if ((value != null) && !(value is System.DBNull)) s = value.ToString();
                    Report.SetVariableAsString(sName, s);
                }
                else Report.SetVariableAsObject(sName, value);
            }
        } //Item

    }  //IndexerVariables

} //namespace
