/*
 * Holds one report filter: a name, a value, a data type number, and the database column, group
 * column and custom query it applies to. GetData and GetFormattedText return the value, while the
 * design view shows the name. Named properties map onto the string fields; "Filter data type"
 * reads as an empty string and is ignored on write, and any other name falls through to RptObject.
 * Load and Save round-trip the NAME, COLUMN, GROUPCOLUMN, QUERY and DATATYPE elements; sValue is
 * not among them.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using cysafen;


namespace rptdata
{
   public class RptFilter : RptObject
   {
      /// <summary>
      /// Starts empty, but the property setter stores null here when given a non-string value.
      /// </summary>
      public string sName = ""; 

      /// <summary>
      /// Only Load, Save and ToString touch this; property editing neither reads nor changes it.
      /// </summary>
      public int nDataType;
      public string sValue = "";
      public string sColumn = ""; 
      public string sGroupColumn = ""; 
      public string sQuery = ""; 

      public RptFilter(GlobalVars gv)
         : base(gv)
      {
      }

      public override object GetData()
      {
         return sValue;
      }

      /// <summary>
      /// Comma-joined in the order type, name, value, column, group column, query, with a trailing
      /// comma; type 2 named "Region" with all else empty gives "2,Region,,,,,".
      /// </summary>
      public override string ToString()
      {
         return
            nDataType.ToString() + "," +
            sName + "," +
            sValue + "," +
            sColumn + "," +
            sGroupColumn + "," +
            sQuery + ",";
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
            case "Filter name":
               return sName;
            case "Filter data type":
               // The data type is reported as empty text rather than the stored nDataType.
               return "";
            case "Filter database column":
               return sColumn;
            case "Filter group column":
               return sGroupColumn;
            case "Filter custom query":
               return sQuery;
            default:
               break;
         }

         return base.GetPropertyObjectValue(sProperty);
      }

      public override void SetPropertyObjectValue(string sProperty, object obj)
      {
         string text = obj as string;

         double d = Globals.StringToDouble(text);

         if (obj is double)
         {
            d = (double)obj;
         }

         switch (sProperty)
         {
            case "Filter name":
               // obj as string yields null for any non-string value, and that null replaces the
               // stored name; the same holds for the three cases below.
               sName = obj as string;
               break;
            case "Filter data type":
               // Setting the data type through properties is accepted but has no effect.
               break;
            case "Filter database column":
               sColumn = obj as string;
               break;
            case "Filter group column":
               sGroupColumn = obj as string;
               break;
            case "Filter custom query":
               sQuery = obj as string;
               break;
            default:
               // Names not handled here are passed to RptObject.
               base.SetPropertyObjectValue(sProperty, obj);
               break;
         }
      }

      /// <summary>
      /// There are no filter-specific choice lists; every property uses the base class's lists.
      /// </summary>
      public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
      {
            return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
      }

      public override bool Load(XElement XElement, ref string sError)
      {
         if (!base.Load(XElement, ref sError))
         {
            return false;
         }

         try
         {
            // Any exception from these reads ends the load with false and appends its message to
            // sError.
            RptReport.GetXlmValue(XElement, "NAME", out this.sName);
            RptReport.GetXlmValue(XElement, "COLUMN", out this.sColumn);
            RptReport.GetXlmValue(XElement, "GROUPCOLUMN", out this.sGroupColumn);
            RptReport.GetXlmValue(XElement, "QUERY", out this.sQuery); 
            // DATATYPE is read straight into the integer field.
            RptReport.GetXlmValue(XElement, "DATATYPE", out this.nDataType);

            return true;
         }
         catch (Exception ex)
         {
            sError += ex.Message;
            return false;
         }
      }

      public override XElement Save()
      {
         XElement elem = new XElement("OBJFILTER");

         // Null strings are written as empty elements, so every element is present in the saved
         // XML.
         elem.Add(new XElement("NAME", this.sName != null ? this.sName : ""));
         elem.Add(new XElement("COLUMN", this.sColumn != null ? this.sColumn : ""));
         elem.Add(new XElement("GROUPCOLUMN", this.sGroupColumn != null ? this.sGroupColumn : ""));
         elem.Add(new XElement("QUERY", this.sQuery != null ? this.sQuery : ""));
         // The data type number is written as element content and read back into an int by Load.
         elem.Add(new XElement("DATATYPE", this.nDataType));

         base.AddElements(elem);

         return elem;
      }
   }
}
