/*
 * Holds one table join as two full column names. It parses the join from text such as A.x = B.y,
 * saves and loads it as XML, and renders lists of joins as LEFT OUTER JOIN lines for a FROM
 * clause.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Runtime.Serialization;

using cysafen;

namespace rptdata
{
  public class RptJoin
  {
    [IgnoreDataMember]
    public RptReport Report = null;

    public string sColumnFrom, sColumnTo;
    public int iType = 0;
    public bool bShowProps = false;

    public string JoinToString()
    {
      return sColumnFrom + " = " + sColumnTo;
    } // end JoinToString()

    /// <summary>
    /// Example: " Orders.CustId = Customers.Id " sets sColumnFrom to Orders.CustId and sColumnTo to
    /// Customers.Id and returns true. Text without "=" sets only sColumnFrom, so the result depends
    /// on the existing sColumnTo, and parts after a second "=" are ignored.
    /// </summary>
    public bool StringToJoin(string sJoin)
    {
      sJoin = sJoin.Trim();
      if (string.IsNullOrEmpty(sJoin)) return false;

      string[] split = sJoin.Split(new[] { '=' });
      if (split == null || split.Length == 0) return false;

      if (split.Length > 0) sColumnFrom = (split[0].Trim());
      if (split.Length > 1) sColumnTo = (split[1].Trim());
      bool bOkay = !string.IsNullOrEmpty(sColumnFrom) && !string.IsNullOrEmpty(sColumnTo);
      return bOkay;
    } // end StringToJoin

    public virtual bool Load(XElement XElement, ref string sError)
    {
      try
      {
        RptReport.GetXlmValue(XElement, "COLUMNFROM", out sColumnFrom);
        RptReport.GetXlmValue(XElement, "COLUMNTO", out sColumnTo);
        // ToList writes LEFT OUTER JOIN for every join, whatever iType holds.
        RptReport.GetXlmValue(XElement, "TYPE", out iType);

        return true;
      }
      catch (System.Exception se) { sError += se.Message; }

      return false;
    } // end Load()

    public XElement Save()
    {
      // root element
      XElement XElement = new XElement("OBJJOIN");
      XElement.Add(new XElement("COLUMNFROM", (null != sColumnFrom ? sColumnFrom : ""))); 
      XElement.Add(new XElement("COLUMNTO", (null != sColumnTo ? sColumnTo : ""))); 
      XElement.Add(new XElement("TYPE", iType)); 

      return XElement;
    } // end Save()

    // join sql
    public static List<string> ToList(List<RptJoin> RptJoins)
    {
      List<string> Data = new List<string>();
      foreach(var Join in RptJoins)
      {
        // These placeholders stay in the SQL whenever SplitTableAndColumn does not set a part.
        string sTableFrom = "[NOTABLE]", sColumnFrom = "[NOCOLUMN]";
        string sTableTo = "[NOTABLE]", sColumnTo = "[NOCOLUMN]";
        string sFromFull = Join.sColumnFrom, sToFull = Join.sColumnTo;
        BaseDataSet.SplitTableAndColumn(sFromFull, ref sTableFrom, ref sColumnFrom);
        BaseDataSet.SplitTableAndColumn(sToFull, ref sTableTo, ref sColumnTo);

        string sColumnFromFull = sTableFrom + "." + sColumnFrom;
        string sColumnToFull = sTableTo + "." + sColumnTo;

        string sJoinText = "";

        // Example: when the split gives Orders/CustId and Customers/Id, the text is LEFT OUTER
        // JOIN [Customers] ON ([Orders].[CustId] = [Customers].[Id]), indented over two lines.
        sJoinText += "    LEFT OUTER JOIN [" + sTableTo + "] ON";
        sJoinText += "\r\n        ([" + sTableFrom + "].[" + sColumnFrom + "] = [" + sTableTo + "].[" + sColumnTo + "])";


        Data.Add(sJoinText);
      }
      
      return Data;
    }
  } // end class Join
} // rptdat
