/*
 * Describes a join between two report columns. It converts to and from "from = to" text, loads
 * from and saves to an OBJJOIN XML element, and turns a list of joins into SQL LEFT OUTER JOIN
 * clauses.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
  public class RptJoin
  {
    /// <summary>
    /// Back-reference to the owning report, kept out of data-contract serialization.
    /// </summary>
    [System.Runtime.Serialization.IgnoreDataMember]
    public RptReport Report;

    public string sColumnFrom;
    public string sColumnTo;
    public int iType;
    public bool bShowProps;

    #region Navigator-Datastring

    public string JoinToString()
    {
      return sColumnFrom + " = " + sColumnTo;
    }

    public bool StringToJoin(string sJoin)
    {
      sJoin = sJoin.Trim();
      if (string.IsNullOrEmpty(sJoin))
        return false;
      // For "A.x = B.y" the parts are "A.x " and " B.y", both trimmed; parts after a second '='
      // are ignored, and without any '=' sColumnTo keeps its earlier value.
      string[] StringParts = sJoin.Split('=');
      if (StringParts == null || StringParts.Length == 0)
        return false;
      if (StringParts.Length > 0)
        sColumnFrom = StringParts[0].Trim();
      if (StringParts.Length > 1)
        sColumnTo = StringParts[1].Trim();
      // True only when both columns end up non-empty.
      return (!string.IsNullOrEmpty(sColumnFrom) && !string.IsNullOrEmpty(sColumnTo));
    }

    #endregion

    public virtual bool Load(XElement XElement, ref string sError)
    {
      try
      {
        RptReport.GetXlmValue(XElement, "COLUMNFROM", out sColumnFrom);
        RptReport.GetXlmValue(XElement, "COLUMNTO", out sColumnTo);
        RptReport.GetXlmValue(XElement, "TYPE", out iType);
        return true;
      }
      catch (System.Exception ex)
      {
        // The exception message is appended to the caller's sError, and any fields read before the
        // failure keep their new values.
        sError = sError + ex.Message;
      }
      return false;
    }

    public XElement Save()
    {
      XElement objXElement = new XElement("OBJJOIN");
      // Null columns are written as empty strings, so both elements are always present.
      objXElement.Add(new XElement("COLUMNFROM", sColumnFrom == null ? "" : sColumnFrom));
      objXElement.Add(new XElement("COLUMNTO", sColumnTo == null ? "" : sColumnTo));
      objXElement.Add(new XElement("TYPE", iType));
      return objXElement;
    }

    public static List<string> ToList(List<RptJoin> RptJoins)
    {
      List<string> sJoins = new List<string>();
      foreach (RptJoin objJoin in RptJoins)
      {
        // Placeholder names are the starting values that SplitTableAndColumn receives by
        // reference.
        string TableName = "[NOTABLE]";
        string ColumnName = "[NOCOLUMN]";
        string TableNameTo = "[NOTABLE]";
        string ColumnNameTo = "[NOCOLUMN]";
        string sColumnFrom = objJoin.sColumnFrom;
        string sColumnTo = objJoin.sColumnTo;
        BaseDataSet.SplitTableAndColumn(sColumnFrom, ref TableName, ref ColumnName);
        BaseDataSet.SplitTableAndColumn(sColumnTo, ref TableNameTo, ref ColumnNameTo);
        string sJoin = "";
        // Each entry becomes "    LEFT OUTER JOIN [B] ON\r\n        ([A].[x] = [B].[y])".
        sJoin = sJoin + "    LEFT OUTER JOIN [" + TableNameTo + "] ON";
        sJoin = sJoin + "\r\n        ([" + TableName + "].[" + ColumnName + "] = [" + TableNameTo + "].[" + ColumnNameTo + "])";
        sJoins.Add(sJoin);
      }
      return sJoins;
    }
  }

}
