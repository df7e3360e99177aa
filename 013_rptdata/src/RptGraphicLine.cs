/*
 * Models a report line or rectangle whose shape is held in two fields: bRect and a corner radius
 * in inches. GetTypeAsInt maps those fields to a type code (0 line, 1 rectangle, 2 rounded
 * rectangle) and SetType maps a code back, so the "Type" choice built from
 * GetTypeDbValueTranslation round-trips through the same codes. Load and Save persist the two
 * fields as RECT and ROUND elements of an OBJLINE element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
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
    public class RptGraphicLine : RptObject
        {
        public bool bRect;
        /// <summary>
        /// A rectangle with a radius above zero reports the rounded type; on a line the radius does
        /// not affect the type code.
        /// </summary>
        public double dRoundRadiusInches = 0;

        public RptGraphicLine(GlobalVars gv) : base(gv)
            {

            }
        /// <summary>
        /// The rect argument sets bRect, so true builds a rectangle.
        /// </summary>
        public RptGraphicLine(GlobalVars gv, bool rect) : base(gv)
            {
            bRect = rect;
            }
        public override string GetDesignText()
            {
            return bRect ? "Rectangle" : "Line";
            }
        public override string ToString()
            {
            return bRect.ToString() + "," + dRoundRadiusInches.ToString();
            }
        public static Dictionary<string, string> GetTypeDbValueTranslation()
            {
            // Maps each display name to its type code as a string; GetTypeChoices turns each pair
            // into a TreeListItem with the name as text and the code as value.
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("Line", "0");
            d.Add("Rectangle", "1");
            d.Add("Rounded rectangle", "2");
            return d;
            }
        public static StandardValuesCollection GetTypeChoices()
            {
            Dictionary<string, string> d = GetTypeDbValueTranslation();
            ArrayList al = new ArrayList();
            foreach (string key in d.Keys)
                {
                string value = d[key];
                al.Add(new TreeListItem(key, value));
                }
            return new StandardValuesCollection(al);
            }
        public string GetTypeAsString()
            {
            // Looks up the display name for the current code, falling back to "Unknown" when no
            // choice has that value.
            return Report.GetItemChoiceAsText(RptGraphicLine.GetTypeChoices(), GetTypeAsInt().ToString(), "Unknown");
            }
        public int GetTypeAsInt() // returns 1 for rect, 2 for round rect, otherwise 0
            {
            if (!bRect) return 0;
            if(bRect && dRoundRadiusInches == 0) return 1;
            // A rectangle with a negative radius matches neither test and reaches the final
            // return, reporting 0, the line code.
            if (bRect && dRoundRadiusInches > 0) return 2;
            return 0;
            }
        public void SetType(object obj) // 0 = line
            {
            if (obj == null) return;
            // Starting from the current code means an object that is neither a TreeListItem nor a
            // string reapplies the current type.
            string s = GetTypeAsInt().ToString();
            if (obj is TreeListItem) s = ((TreeListItem)obj).Value.ToString();
            else if (obj is string) s = (string)obj;
            int n = Globals.StringToLong(s);
            // Codes other than 0, 1 and 2 leave both fields unchanged.
            switch (n)
                {
                case 0: // line
                    bRect = false;
                    break;
                case 1: // rect
                    bRect = true;
                    dRoundRadiusInches = 0;
                    break;
                case 2: // rounded
                    bRect = true;
                    // Choosing rounded sets the radius to 0.1 inches, replacing any earlier value,
                    // while choosing rectangle sets it to 0.
                    dRoundRadiusInches = 0.1;
                    break;
                }
            }
        public void SetTypeUpdate(object obj)
            {
            int m = GetTypeAsInt();
            SetType(obj);
            int n = GetTypeAsInt();
            if (m != n)
                {
                }
            }
        public override bool UseBorderStyle(bool bDesignMode)
            {
            // Only rectangles use the border style, in design mode and otherwise.
            return bRect;
            }
        public override object GetPropertyObjectValue(string sProperty)
            {
            switch (sProperty)
                {
                case "Type": return new TreeListItem(GetTypeAsString(), GetTypeAsInt().ToString());
                // Formatted to three decimals, so 0.1 shows as "0.100".
                case "Rounding raduis": return dRoundRadiusInches.ToString("F3");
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
                case "Type": SetType(obj); break;
                // Setting the radius directly also changes a rectangle's reported type: 0 gives
                // code 1 and any positive value gives code 2.
                case "Rounding raduis": dRoundRadiusInches = Globals.StringToDouble(obj); break;
                default: base.SetPropertyObjectValue(sProperty, obj); break;
                }
            }
        public override StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
            {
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
                // Element names match those written by Save.
                RptReport.GetXlmValue(XElement, "RECT", false, out bRect);
                RptReport.GetXlmValue(XElement, "ROUND", out dRoundRadiusInches);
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
            XElement xe = new XElement("OBJLINE");
            // RECT is written as "1" or "0" and ROUND as the radius value's text.
            xe.Add(
                    new XElement("RECT", bRect ? "1" : "0"),
                    new XElement("ROUND", dRoundRadiusInches));
            base.AddElements(xe);
            return xe;
            }
        }
    }
