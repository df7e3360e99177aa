/*
 * Binds a report object to one database column. The full column name is edited through a "Column"
 * property and saved as a COLUMN element. When a report is attached, that name is used to fetch
 * the column's value from the report's current build data row. Load reads the full name and then
 * splits it into table and column parts; Save writes only the full name, so the parts are
 * recomputed on each load.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Xml.Linq;
using cysafen;



namespace rptdata
{
   public class RptField : RptObject
   {
      public  string sFullColumn;
      public string sColumnOnly;
      public string sTableOnly;

      ArrayList DataArray = null;


      public RptField(GlobalVars gv)
         : base(gv)
      {
      }

      public override object GetData()
      {
         // Without a report there is no current row to read, so an empty string is returned as the
         // data.
         if (Report == null)
         {
            return "";
         }
         else
         {
            // The value comes from whichever row the report is building at the moment of the call.
            return BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, sFullColumn);
         }
      }

      public override string GetDesignText()
      {
         string text = this.sFullColumn;

         // An unset column shows a placeholder in design view instead of a blank object.
         if (string.IsNullOrEmpty(text))
         {
            text = "[no db column]";
         }

         return text;
      }

      public void SetFullColumn(object obj)
      {
         string text = obj as string;

         // A TreeListItem comes from the column choice list, and its Value carries the chosen
         // column name.
         if (obj is TreeListItem)
         {
            text = ((TreeListItem)obj).Value.ToString();
         }

         // Null or empty input leaves the current column unchanged, so the column cannot be
         // cleared through this path.
         if (!string.IsNullOrEmpty(text))
         {
            this.sFullColumn = text;
         }
      }

      public override string ToString()
      {
         return sFullColumn;
      }

      public override void SetValueByString(string sValue)
      {
         // Unlike SetFullColumn, this assigns directly, so a null or empty string does clear the
         // column.
         this.sFullColumn = sValue;
      }

      public override object GetPropertyObjectValue(string sProperty)
      {
         if (sProperty == "Column")
         {
            // Both the display text and the value are the full column name.
            return new TreeListItem(this.sFullColumn, this.sFullColumn);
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

         if (sProperty == "Column")
         {
            // Column edits go through SetFullColumn, so both plain strings and chosen TreeListItem
            // entries are accepted.
            SetFullColumn(obj);
            return;
         }

         base.SetPropertyObjectValue(sProperty, obj);
      }



      public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
      {
         if (sProperty == "Column")
         {
           return this.Report.GetDatabaseColumnChoices();
         }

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
            RptReport.GetXlmValue(XElement, "COLUMN", out this.sFullColumn);
            // Placeholders are set first; whatever SplitTableAndColumn leaves in the ref arguments
            // becomes the table and column parts.
            this.sTableOnly = "[NOTABLE]";
            this.sColumnOnly = "[NOCOLUMN]";
            BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTableOnly, ref sColumnOnly);

            return true;
         }
         catch (Exception ex)
         {
            // Appends rather than replaces, so messages already collected in sError are kept.
            sError += ex.Message;
            return false;
         }
      }

      public override XElement Save()
      {
         XElement elem = new XElement("OBJFIELD");

         // A null column is written as an empty element, so COLUMN is always present in the saved
         // XML.
         elem.Add(new XElement("COLUMN", this.sFullColumn != null ? this.sFullColumn : ""));

         // The base class adds its shared elements after COLUMN.
         base.AddElements(elem);

         return elem;
      }
   }
}
