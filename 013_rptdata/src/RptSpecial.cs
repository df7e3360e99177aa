/*
 * Represents a report object whose text comes from one of several sources, chosen by nType: a
 * report-wide value (company, title, subtitle or user filter), the current date, or a page
 * counter. The type is held in three forms. It is the enum in nType, the angle-bracket token shown
 * in the design grid and parsed back by GetSpecialFieldType, and the integer written under TYPE in
 * the OBJSPECIAL XML element. GetFormattedText resolves the type against the owning Report on
 * every call, so the output follows later changes to the report's fields. Edits made through the
 * "Special" property are written into the Report, not into this object.
 */
using cysafen;
using System;
using System.Xml.Linq;

namespace rptdata
{
    public class RptSpecial : RptObject
    {
        // Report types of special objects
        public enum SPECIAL_TYPE
        {
            SPECIAL_NONE = 0,
            SPECIAL_COMPANY,
            SPECIAL_TITLE,
            SPECIAL_SUBTITLE,
            SPECIAL_PRINTDATE,
            SPECIAL_PAGENUMS,
            SPECIAL_USERFILTER,
        }
        /// <summary>
        /// Selected kind of value, set by SetValueByString, by Load or directly, and read by every
        /// text method; SPECIAL_NONE gives empty text in both design and formatted output.
        /// </summary>
        public SPECIAL_TYPE nType;

        /// <summary>
        /// Literal placeholder left inside page-number text; this class never replaces it with a
        /// count.
        /// </summary>
        public const string TAG_TOTALPAGES = "[TOTALPAGES]";

        // -------------------
        // CONSTRUCTOR 
        // -------------------
        public RptSpecial(GlobalVars gv)
            : base(gv)
        {
        }

        /*****************************************************/
        // Return string for display
        /*****************************************************/
        public override string ToString()
        {
            // Returns the design token rather than the resolved value, so a title object lists as
            // "<SPECIAL_TITLE>" and not as the report's title.
            return GetDesignText();
        }

        /*****************************************************
          Convert from text to object properties
        *****************************************************/
        public override void SetValueByString(string sValue)
        {
            // Matching ignores case, and any unknown text, empty included, sets SPECIAL_NONE; for
            // example "<special_title>" selects SPECIAL_TITLE.
            nType = GetSpecialFieldType(sValue);
        }
        /*****************************************************
          Convert from object properties to text
        *****************************************************/

        public override string GetFormattedText()
        {
            return GetSpecialFieldText(Report, nType);

        }
        /*****************************************************/
        // Return text for design grid
        /*****************************************************/
        public override string GetDesignText()
        {
            string sField = "";
            // These tokens are the exact strings GetSpecialFieldType recognises, so feeding the
            // result back through SetValueByString restores the same type.
            switch (nType)
            {
                case SPECIAL_TYPE.SPECIAL_COMPANY: return "<SPECIAL_COMPANY>";
                case SPECIAL_TYPE.SPECIAL_TITLE: return "<SPECIAL_TITLE>";
                case SPECIAL_TYPE.SPECIAL_SUBTITLE: return "<SPECIAL_SUBTITLE>";
                case SPECIAL_TYPE.SPECIAL_PRINTDATE: return "<SPECIAL_PRINTDATE>";
                case SPECIAL_TYPE.SPECIAL_PAGENUMS: return "<SPECIAL_PAGENUMS>";
                case SPECIAL_TYPE.SPECIAL_USERFILTER: return "<SPECIAL_USERFILTER>";
            }
            return sField;
        }


        /*****************************************************/
        // Return the value of a certain System field
        /*****************************************************/
        public static string GetSpecialFieldText(RptReport Report, SPECIAL_TYPE Type)
        {
            string sField = "";
            // Company, title, subtitle and user filter are returned exactly as the report holds
            // them, so a null report field comes back as null rather than as empty text;
            // SPECIAL_NONE and any unlisted value give empty text.
            switch (Type)
            {
                case SPECIAL_TYPE.SPECIAL_COMPANY: return Report.sCompany;
               
                case SPECIAL_TYPE.SPECIAL_TITLE: return Report.sTitle;
               
                case SPECIAL_TYPE.SPECIAL_SUBTITLE: return Report.sSubtitle;
                
                case SPECIAL_TYPE.SPECIAL_PRINTDATE:
                    // Uses the machine's local date and current culture at the moment of
                    // formatting, not a date stored in the report.
                    return System.DateTime.Now.ToShortDateString();

                case SPECIAL_TYPE.SPECIAL_PAGENUMS:
                    // The number is the count of entries in Report.DisplayObjectPages at the time
                    // of the call, so with three pages built this gives "Page 3 of [TOTALPAGES]",
                    // with the total still left as the tag.
                    return "Page " + Report.DisplayObjectPages.Count.ToString() + " of " + TAG_TOTALPAGES;

                case SPECIAL_TYPE.SPECIAL_USERFILTER:
                    return Report.sDisplayUserFilter;
             }
            return sField;
        }

        /*****************************************************/
        // Set the value of a certain System field
        /*****************************************************/
        public static void SetSpecialFieldText(RptReport Report, SPECIAL_TYPE Type, string sValue)
        {
            // Only the three report text fields can be written; for print date, page numbers, user
            // filter and none the value is ignored.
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

        /*****************************************************/
        // Return the type matching the name passed in
        /*****************************************************/
        public static SPECIAL_TYPE GetSpecialFieldType(string sName)
        {
            // Names are checked in order with a case-insensitive compare; a null name matches none
            // of them and gives SPECIAL_NONE.
            if (string.Compare(sName, "<SPECIAL_COMPANY>", true) == 0) return SPECIAL_TYPE.SPECIAL_COMPANY;
            else
            if (string.Compare(sName, "<SPECIAL_TITLE>", true) == 0) return SPECIAL_TYPE.SPECIAL_TITLE;
            else
            if (string.Compare(sName, "<SPECIAL_SUBTITLE>", true) == 0) return SPECIAL_TYPE.SPECIAL_SUBTITLE;
            else
            if (string.Compare(sName, "<SPECIAL_PRINTDATE>", true) == 0) return SPECIAL_TYPE.SPECIAL_PRINTDATE;
            else
            if (string.Compare(sName, "<SPECIAL_PAGENUMS>", true) == 0) return SPECIAL_TYPE.SPECIAL_PAGENUMS;
            else
            if (string.Compare(sName, "<SPECIAL_USERFILTER>", true) == 0) return SPECIAL_TYPE.SPECIAL_USERFILTER;
            else
                return SPECIAL_TYPE.SPECIAL_NONE;
        }
        /// <summary>
        /// True only for page-number objects, whose formatted text carries TAG_TOTALPAGES.
        /// </summary>
        public bool IsPageNumsType()
        {
            return (nType == SPECIAL_TYPE.SPECIAL_PAGENUMS);
        }

        /*****************************************************/
        // Return value of property value as native type
        /*****************************************************/
        public override object GetPropertyObjectValue(string sProperty)
        {
            switch (sProperty)
            {
                // The property reads the resolved value, so a grid shows the report's actual
                // title, for example, rather than the token.
                case "Special":
                    return GetFormattedText();
                default:
                    // RptObjects
                    return base.GetPropertyObjectValue(sProperty);
            }
        }

        /*****************************************************/
        // Set value of property value as native type
        /*****************************************************/
        public override void SetPropertyObjectValue(string sProperty, object obj)
        {
            // Only a string reaches SetSpecialFieldText; any other object type arrives there as
            // null.
            string sValue = obj as string;

            double dValue = Globals.StringToDouble(sValue);
            if (obj is double) dValue = (double)obj;

            switch (sProperty)
            {
                case "Special":
                    // Writes into the owning Report, so every special object of the same type on
                    // that report shows the new text afterwards.
                    SetSpecialFieldText(Report, nType, sValue);
                    break;
                default:
                    // RptObjects
                    base.SetPropertyObjectValue(sProperty, obj);
                    break;
             }
        }

        /*****************************************************/
        /* return default comboboxlist for a property */
        /*****************************************************/
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sProperty)
            {
                default:
                    // RptObjects
                    return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        }

        // SAVE AND LOAD

        /*****************************************************/
        // Load
        /*****************************************************/
        public override bool Load(XElement XElement, ref string sError)
        {
            // The base class reads its elements first; if that fails, TYPE is not read and nType
            // keeps its prior value.
            bool bRes = base.Load(XElement, ref sError);
            if (!bRes) return false;

            try
            {
                // OBJSPECIAL block
                int n=0;
                RptReport.GetXlmValue(XElement, "TYPE", out n);
                // The stored integer is cast straight to the enum, the reverse of Save, which
                // writes (int)nType.
                nType = (SPECIAL_TYPE)n;
            }
            catch (Exception ex)
            {
                // Appends to any message the base Load already left in sError instead of replacing
                // it.
                sError += ex.Message;
                return false;
            }
            return true;
        }

        /*****************************************************/
        // Convert RptSpecial to xml
        /*****************************************************/
        public override XElement Save()
        {
            // The element name and the TYPE child are what Load reads back; the base object's
            // elements are added after TYPE, inside the same element.
            XElement XElement = new XElement("OBJSPECIAL");

            // SPECIAL_TYPE.
            XElement.Add(new XElement("TYPE", (int)nType));

            // Core class object
            base.AddElements(XElement);

            return XElement;

        }
    }
}
