/*
 * Represents one of several built-in report fields (company, title, subtitle, print date, page
 * numbering, user filter) and turns its stored kind into text. At design time it shows a bracketed
 * tag. When rendering, GetFormattedText reads the matching value from the owning report, and the
 * "Special" property setter writes edited text back into that report. The kind is parsed from a
 * tag string without regard to case. It is saved as an integer TYPE element under OBJSPECIAL and
 * restored by Load after the base object has loaded its own elements.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
    public class RptSpecial : RptObject
    {
        public enum SPECIAL_TYPE
        {
            SPECIAL_NONE = 0,
            SPECIAL_COMPANY,
            SPECIAL_TITLE,
            SPECIAL_SUBTITLE,
            SPECIAL_PRINTDATE,
            SPECIAL_PAGENUMS,
            SPECIAL_USERFILTER
        };

        /// <summary>
        /// Defaults to SPECIAL_NONE, for which both the design text and the formatted text are
        /// empty strings.
        /// </summary>
        public SPECIAL_TYPE nType = SPECIAL_TYPE.SPECIAL_NONE;

        /// <summary>
        /// Literal placeholder placed in the page-number text where the total page count would go.
        /// </summary>
        public const string TAG_TOTALPAGES = "[TOTALPAGES]";

        public RptSpecial(GlobalVars gv) : base(gv) { }

        public override string ToString()
        {
            return GetDesignText();
        }

        /// <summary>
        /// An unrecognised string sets the type to SPECIAL_NONE rather than failing.
        /// </summary>
        public override void SetValueByString(string sValue)
        {
            nType = GetSpecialFieldType(sValue);
        }

        public override string GetFormattedText()
        {
            return GetSpecialFieldText(Report, nType);
        }

        /// <summary>
        /// These tags are the same ones GetSpecialFieldType parses, so
        /// SetValueByString(GetDesignText()) gives back the same kind.
        /// </summary>
        public override string GetDesignText()
        {
            string sText = "";
            switch (nType)
            {
                case SPECIAL_TYPE.SPECIAL_COMPANY:
                    return "<SPECIAL_COMPANY>";
                case SPECIAL_TYPE.SPECIAL_TITLE:
                    return "<SPECIAL_TITLE>";
                case SPECIAL_TYPE.SPECIAL_SUBTITLE:
                    return "<SPECIAL_SUBTITLE>";
                case SPECIAL_TYPE.SPECIAL_PRINTDATE:
                    return "<SPECIAL_PRINTDATE>";
                case SPECIAL_TYPE.SPECIAL_PAGENUMS:
                    return "<SPECIAL_PAGENUMS>";
                case SPECIAL_TYPE.SPECIAL_USERFILTER:
                    return "<SPECIAL_USERFILTER>";
            }

            return sText;
        }

        /// <summary>
        /// Reads each kind's value from the report at call time, so the result follows the report's
        /// current state rather than a copy held by this object.
        /// </summary>
        public static string GetSpecialFieldText(RptReport Report, SPECIAL_TYPE Type)
        {
            string sText = "";
            switch (Type)
            {
                case SPECIAL_TYPE.SPECIAL_COMPANY:
                    return Report.sCompany;
                case SPECIAL_TYPE.SPECIAL_TITLE:
                    return Report.sTitle;
                case SPECIAL_TYPE.SPECIAL_SUBTITLE:
                    return Report.sSubtitle;
                case SPECIAL_TYPE.SPECIAL_PRINTDATE:
                    // Uses the clock at call time and the current culture's short date format.
                    return DateTime.Now.ToShortDateString();
                case SPECIAL_TYPE.SPECIAL_PAGENUMS:
                    // The page number is the count of pages already in DisplayObjectPages. With
                    // two pages added, this gives "Page 2 of [TOTALPAGES]".
                    return "Page " + Report.DisplayObjectPages.Count.ToString() + " of " + TAG_TOTALPAGES;
                case SPECIAL_TYPE.SPECIAL_USERFILTER:
                    return Report.sDisplayUserFilter;
            }

            return sText;
        }

        /// <summary>
        /// Only company, title and subtitle can be written; for the other kinds the value is
        /// ignored.
        /// </summary>
        public static void SetSpecialFieldText(RptReport Report, SPECIAL_TYPE Type, string sValue)
        {
            switch (Type)
            {
                case SPECIAL_TYPE.SPECIAL_COMPANY:
                    Report.sCompany = sValue;
                    break;
                case SPECIAL_TYPE.SPECIAL_TITLE:
                    Report.sTitle = sValue;
                    break;
                case SPECIAL_TYPE.SPECIAL_SUBTITLE:
                    Report.sSubtitle = sValue;
                    break;
            }
        }

        /// <summary>
        /// The comparison ignores case, so "&lt;special_title&gt;" gives SPECIAL_TITLE, and any
        /// other name falls through to SPECIAL_NONE.
        /// </summary>
        public static SPECIAL_TYPE GetSpecialFieldType(string sName)
        {

            if (string.Compare(sName, "<SPECIAL_COMPANY>", true) == 0)
                return SPECIAL_TYPE.SPECIAL_COMPANY;
            else if (string.Compare(sName, "<SPECIAL_TITLE>", true) == 0)
                return SPECIAL_TYPE.SPECIAL_TITLE;
            else if (string.Compare(sName, "<SPECIAL_SUBTITLE>", true) == 0)
                return SPECIAL_TYPE.SPECIAL_SUBTITLE;
            else if (string.Compare(sName, "<SPECIAL_PRINTDATE>", true) == 0)
                return SPECIAL_TYPE.SPECIAL_PRINTDATE;
            else if (string.Compare(sName, "<SPECIAL_PAGENUMS>", true) == 0)
                return SPECIAL_TYPE.SPECIAL_PAGENUMS;
            else if (string.Compare(sName, "<SPECIAL_USERFILTER>", true) == 0)
                return SPECIAL_TYPE.SPECIAL_USERFILTER;

            return SPECIAL_TYPE.SPECIAL_NONE;
        }

        public bool IsPageNumsType()
        {
            return (nType == SPECIAL_TYPE.SPECIAL_PAGENUMS);
        }

        public override object GetPropertyObjectValue(string sProperty)
        {
            switch (sProperty)
            {
                case "Special":
                    return GetFormattedText();
            }

            return base.GetPropertyObjectValue(sProperty);
        }

        public override void SetPropertyObjectValue(string sProperty, object obj)
        {
            // A value that is not a string leaves sValue null, and that null is what gets passed
            // on for "Special".
            string sValue = obj as string;
            double dValue = Globals.StringToDouble(sValue);
            if (obj is double dd)
                dValue = dd;

            switch (sProperty)
            {
                case "Special":
                    // Writes the report-wide value for this object's kind, so other special
                    // objects of the same kind on this report read the new text too.
                    SetSpecialFieldText(Report, nType, sValue);
                    break;
                default:
                    base.SetPropertyObjectValue(sProperty, obj);
                    break;
            }
        }

        /// <summary>
        /// Adds no choices of its own; every property goes to the base class.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sProperty)
            {
                default:
                    return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        }

        public override bool Load(XElement XElement, ref string sError)
        {
            // The base elements must load first; if they fail, TYPE is never read.
            if (!base.Load(XElement, ref sError))
                return false;

            try
            {
                int nValue = 0;
                RptReport.GetXlmValue(XElement, "TYPE", out nValue);
                // Casts by enum order (1 is COMPANY through 6 is USERFILTER), so reordering the
                // enum would change the meaning of saved reports.
                nType = (SPECIAL_TYPE)nValue;

                return true;
            }
            catch (Exception ex)
            {
                // The exception message is appended to any earlier error text, and the method
                // returns false.
                sError += ex.Message;
            }

            return false;
        }

        public override XElement Save()
        {
            // TYPE is written before the base elements that AddElements appends.
            XElement XElement = new XElement("OBJSPECIAL");
            // add the special type element
            XElement.Add(new XElement("TYPE", (int)nType));

            // now add the base objects
            AddElements(XElement);
            return XElement;
        }
    }
}
