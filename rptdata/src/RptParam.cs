/*
 * Holds the string fields of a named parameter: name, current value, default value, prompt and
 * help text. Callers read and write these fields through label keys in GetPropertyObjectValue and
 * SetPropertyObjectValue, and any other key is passed to the base class. Load reads the same five
 * fields from child elements once the base load succeeds. Save writes them back under an OBJPARAM
 * element, so the element names in Load and Save must stay matched.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace rptdata
{
    public class RptParam : RptObject
    {
        public string sName = "";

        public string sValue = "";

        public string sDefValue = "";

        /// <summary>
        /// sTempValue is not loaded, saved or exposed as a property; it only appears in ToString
        /// and stays null unless set elsewhere.
        /// </summary>
        public string sTempValue;

        public string sPrompt = "";

        public string sHelp = "";

        public RptParam(cysafen.GlobalVars gv)
          : base(gv)
        {
        }

        public override string GetDesignText()
        {
            return "Parameter: " + sName;
        }

        public override string GetFormattedText()
        {
            return sValue;
        }

        public override string ToString()
        {
            // Null fields concatenate as empty text, so an unset sTempValue yields two adjacent
            // commas; a comma follows every field, including the last.
            return sName + "," + sValue + "," + sDefValue + "," + sTempValue + "," + sPrompt + "," + sHelp + ",";
        }

        public override object GetPropertyObjectValue(string sProperty)
        {
            // Keys are exact display labels; the same five strings appear in
            // SetPropertyObjectValue and must match them.
            switch (sProperty)
            {
                case "Parameter name":
                    return sName;
                case "Parameter value":
                    return sValue;
                case "Parameter default value":
                    return sDefValue;
                case "Parameter prompt":
                    return sPrompt;
                case "Parameter help msg":
                    return sHelp;
                default:
                    return base.GetPropertyObjectValue(sProperty);
            }
        }

        public override void SetPropertyObjectValue(string sProperty, object obj)
        {
            cysafen.Globals.StringToDouble(sValue);
            switch (sProperty)
            {
                case "Parameter name":
                    // "as string" gives null for a non-string obj, so the field becomes null
                    // rather than the call throwing.
                    sName = obj as string;
                    return;
                case "Parameter value":
                    sValue = obj as string;
                    return;
                case "Parameter default value":
                    sDefValue = obj as string;
                    return;
                case "Parameter prompt":
                    sPrompt = obj as string;
                    return;
                case "Parameter help msg":
                    sHelp = obj as string;
                    return;
                default:
                    base.SetPropertyObjectValue(sProperty, obj);
                    return;
            }
        }

        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
        }

        public override bool Load(XElement XElement, ref string sError)
        {
            // Base data is read first; if it fails, no parameter field is touched.
            if (!base.Load(XElement, ref sError))
            {
                return false;
            }
            try
            {
                RptReport.GetXlmValue(XElement, "NAME", out sName);
                RptReport.GetXlmValue(XElement, "VALUE", out sValue);
                RptReport.GetXlmValue(XElement, "DEFVALUE", out sDefValue);
                RptReport.GetXlmValue(XElement, "PROMPT", out sPrompt);
                RptReport.GetXlmValue(XElement, "HELP", out sHelp);
                return true;
            }
            catch (Exception ex)
            {
                // The message is appended, so any text already in sError is kept.
                sError += ex.Message;
                return false;
            }
        }

        public override XElement Save()
        {
            XElement xElement = new XElement("OBJPARAM");
            // The ?? "" writes an empty element for a null field, such as a value set from a
            // non-string through SetPropertyObjectValue.
            xElement.Add(new XElement("NAME", (object)(sName ?? "")));
            xElement.Add(new XElement("VALUE", (object)(sValue ?? "")));
            xElement.Add(new XElement("DEFVALUE", (object)(sDefValue ?? "")));
            xElement.Add(new XElement("PROMPT", (object)(sPrompt ?? "")));
            xElement.Add(new XElement("HELP", (object)(sHelp ?? "")));
            // Base-class elements follow the five parameter children.
            AddElements(xElement);
            return xElement;
        }
    }
}
