/*
 * Draws either a line or a rectangle, and a rectangle is rounded when its corner radius is above
 * zero. The two stored fields, bRect and dRoundRadiusInches, encode a type code: 0 line, 1
 * rectangle, 2 rounded rectangle. GetTypeAsInt derives that code and SetType applies one back; the
 * same codes appear with their names in the "Type" choice list. Only rectangles use the border
 * style, and Load and Save keep just the two fields as RECT and ROUND inside OBJLINE.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
   public class RptGraphicLine : RptObject
   {

      public bool bRect = false;
      /// <summary>
      /// Corner radius in inches; it only affects the type when bRect is true.
      /// </summary>
      public double dRoundRadiusInches = 0;

      public RptGraphicLine(GlobalVars gv)
         : base(gv)
      {
      }

      /// <summary>
      /// The rect argument sets bRect; SetType or Load can change it later.
      /// </summary>
      public RptGraphicLine(GlobalVars gv, bool rect)
         : base(gv)
      {
         this.bRect = rect;
      }

      public override string GetDesignText()
      {
         if(!bRect)
            return "Line";
         else
            return "Rectangle";
      }

      public override string ToString()
      {
         return this.bRect.ToString() + "," + this.dRoundRadiusInches.ToString();
      }

      /// <summary>
      /// Maps each display name to its type code as a string; a new dictionary is built on every
      /// call.
      /// </summary>
      public static Dictionary<string, string> GetTypeDbValueTranslation()
      {
         return new Dictionary<string, string>()
         {
            {"Line", "0"},
            {"Rectangle", "1"},
            {"Rounded rectangle", "2"},
         };
      }

      public static TypeConverter.StandardValuesCollection GetTypeChoices()
      {
         var d = GetTypeDbValueTranslation();

         ArrayList choices = new ArrayList();

         foreach (string key in d.Keys)
         {
            string value = d[key];

            // Each choice shows the name and carries the code, so a selected item's Value can be
            // passed straight to SetType.
            choices.Add(new TreeListItem(key, value));
         }

         return new TypeConverter.StandardValuesCollection(choices);
      }

      public string GetTypeAsString()
      {
         // Looks up the display name of the current code in the same choice list.
         return Report.GetItemChoiceAsText(GetTypeChoices(), GetTypeAsInt().ToString(), "Unknown");
      }

      public int GetTypeAsInt()
      {
         // With bRect true and a negative radius, neither rectangle branch matches and the code
         // falls to 0, so a radius of -0.5 reads as a line.
         if(!bRect)
            return 0;
         else if(bRect && dRoundRadiusInches == 0)
            return 1;
         else if(bRect && dRoundRadiusInches > 0)
            return 2;

         return 0;
      }

      public void SetType(object obj)
      {
         if (obj == null)
         {
            return;
         }

         // Starting from the current code means an argument of any other type applies the current
         // type again.
         string value = GetTypeAsInt().ToString();

         if (obj is TreeListItem)
         {
            value = ((TreeListItem)obj).Value.ToString();
         }
         else if (obj is string)
         {
            value = (string)obj;
         }

         // Codes outside 0 to 2 match no case, so the fields stay as they were.
         int nLong = Globals.StringToLong(value);

         switch (nLong)
         {
            case 0:
               // A line keeps its radius; the radius is ignored while bRect is false.
               this.bRect = false;
               break;

            case 1:
               this.bRect = true;
               // Zeroing the radius is what makes code 1 read back as a plain rectangle.
               this.dRoundRadiusInches = 0;
               break;

            case 2:
               this.bRect = true;
               // Choosing a rounded rectangle always resets the radius to 0.1 inch, replacing any
               // earlier radius.
               this.dRoundRadiusInches = 0.1;
               break;
         }
      }

      public void SetTypeUpdate(object obj)
      {
         int n = GetTypeAsInt();

         this.SetType(obj);

         int n2 = GetTypeAsInt();
      }

      public override bool UseBorderStyle(bool bDesignMode)
      {
         // The design mode flag is ignored; only rectangles report a border style.
         return bRect;
      }

      public override object GetPropertyObjectValue(string sProperty)
      {
         switch (sProperty)
         {
            case "Type":
               return new TreeListItem(GetTypeAsString(), GetTypeAsInt().ToString());
            case "Rounding raduis":
               // F3 gives three decimals, so 0.1 shows as "0.100".
               return this.dRoundRadiusInches.ToString("F3");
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
            case "Type":
               this.SetType(obj);
               break;
            case "Rounding raduis":
               // A radius above zero turns a rectangle into a rounded one and zero turns it back
               // into a plain one; a line's type is unaffected.
               this.dRoundRadiusInches = Globals.StringToDouble(obj);
               break;
            default:
               base.SetPropertyObjectValue(sProperty, obj);
               break;
         }
      }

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
            // RECT defaults to false here, so a saved object without it loads as a line.
            RptReport.GetXlmValue(XElement, "RECT", false, out this.bRect);
            RptReport.GetXlmValue(XElement, "ROUND", out this.dRoundRadiusInches);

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
         XElement elem = new XElement("OBJLINE");
         // The flag is saved as "1" or "0" and read back by Load's boolean overload.
         elem.Add(new XElement("RECT", this.bRect ? "1" : "0"));
         elem.Add(new XElement("ROUND", this.dRoundRadiusInches));

         base.AddElements(elem);

         return elem;
      }
   }
}
