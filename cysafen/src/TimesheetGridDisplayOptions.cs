/*
 * Timesheet grid settings layered on the recordset grid options. They hold a date window taken
 * from the Date range filter, and seven boolean flags that place totals at right and place
 * scheduled, exceeds-schedule and overtime rows at top or bottom. The seven flags move through the
 * same paths: property-grid get and set, XML attributes, JSON keys and SetPropertyValue, each
 * handling its own names and deferring the rest to the base. Spaced display names serve the grid
 * and SetPropertyValue, and hyphenated names serve XML and JSON. The two date fields hold default
 * DateTime values until SetupTimesheetDates runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace cysafen
{
    public class TimesheetGridDisplayOptions : RecordsetGridDisplayOptions
    {
        #region Display Mode Properties

        public bool bIncludeTimelogs = true;
        public Periods DisplayPeriods;
        public DateTime TimesheetStartDate;
        public DateTime TimesheetEndDate;
        public bool bIncludeExpenses = false;
        public bool bIncludeTimeoff = false;

        /// <summary>
        /// Defaults to true; the six top and bottom flags below default to false.
        /// </summary>
        public bool bTotalsAtRight = true;

        /// <summary>
        /// Top and bottom flags are independent; nothing here stops both of a pair from being true.
        /// </summary>
        public bool bScheduledAtTop = false;
        public bool bScheduledAtBot = false;

        public bool bExceedsScheduleAtTop = false;
        public bool bExceedsScheduleAtBot = false;

        public bool bOvertimeTotalsAtTop = false;
        public bool bOvertimeTotalsAtBot = false;
        #endregion

        public TimesheetGridDisplayOptions(GlobalVars gv) : base(gv) { }

        /// <summary>
        /// Resolves the timesheet window from the Date range filter value, falling back to the
        /// current week when the resolved start is before 1970.
        /// </summary>
        public void SetupTimesheetDates()
        {
            TimesheetStartDate = DateTime.Now;
            TimesheetEndDate = DateTime.Now;

            GetWhereClauseDates(GetFilterValue("Date range"), "xxx", out TimesheetStartDate, out TimesheetEndDate);
            // A start year before 1970, e.g. an unset DateTime in year 1, counts as no usable
            // range; only the start is checked, so a valid start keeps whatever end was resolved.
            if (TimesheetStartDate.Year < 1970)
            {
                TimesheetStartDate = Globals.ThisWeek(WeekStart);
                // The end is exactly seven days after the week start at the same time of day, e.g.
                // a start on the 3rd gives an end on the 10th.
                TimesheetEndDate = TimesheetStartDate.AddDays(7);
            }
        }

        #region BaseDisplayGrid Overridden Implementations

        /// <summary>
        /// Display names for the property grid and SetPropertyValue; each maps to one of the seven
        /// flags and is matched ordinally and case-sensitively.
        /// </summary>
        public const string PROP_TOTALSRIGHT = "Totals at right";
        public const string PROP_TOTALSSCHEDTOP = "Scheduled totals at top";
        public const string PROP_TOTALSSCHEDBOT = "Scheduled totals at bottom";
        public const string PROP_TOTALSEXSCHEDTOP = "Exceeds schedule at top";
        public const string PROP_TOTALSEXSCHEDBOT = "Exceeds schedule at bottom";
        public const string PROP_TOTALSOVERTIMETOP = "Overtime totals at top";
        public const string PROP_TOTALSOVERTIMEBOT = "Overtime totals at bottom";

        /// <summary>
        /// Checks the seven display names in order and returns the boxed bool; any other name goes
        /// to the base.
        /// </summary>
        public override object ReturnPropertyObjectValue(string property)
        {
            if (property == PROP_TOTALSRIGHT)
                return bTotalsAtRight;
            else if (property == PROP_TOTALSSCHEDTOP)
                return bScheduledAtTop;
            else if (property == PROP_TOTALSSCHEDBOT)
                return bScheduledAtBot;
            else if (property == PROP_TOTALSEXSCHEDTOP)
                return bExceedsScheduleAtTop;
            else if (property == PROP_TOTALSEXSCHEDBOT)
                return bExceedsScheduleAtBot;
            else if (property == PROP_TOTALSOVERTIMETOP)
                return bOvertimeTotalsAtTop;
            else if (property == PROP_TOTALSOVERTIMEBOT)
                return bOvertimeTotalsAtBot;
            return base.ReturnPropertyObjectValue(property);
        }

        public override void ProcessNewPropertyObjectValue(string property, object value)
        {
            // The conversion runs before the name check, but a name not matched here reaches the
            // base with the original object, not the converted bool.
            bool b = Globals.StringToBool(value);
            if (property == PROP_TOTALSRIGHT)
                bTotalsAtRight = b;
            else if (property == PROP_TOTALSSCHEDTOP)
                bScheduledAtTop = b;
            else if (property == PROP_TOTALSSCHEDBOT)
                bScheduledAtBot = b;
            else if (property == PROP_TOTALSEXSCHEDTOP)
                bExceedsScheduleAtTop = b;
            else if (property == PROP_TOTALSEXSCHEDBOT)
                 bExceedsScheduleAtBot = b;
            else if (property == PROP_TOTALSOVERTIMETOP)
                 bOvertimeTotalsAtTop = b;
            else if (property == PROP_TOTALSOVERTIMEBOT)
                 bOvertimeTotalsAtBot = b;
            else
                base.ProcessNewPropertyObjectValue(property, value);
        }

        /// <summary>
        /// Return an xml representation of this object
        /// </summary>
        /// <returns></returns>
        public const string PROP_TOTALSRIGHTXML = "Totals-at-right";
        /// <summary>
        /// Hyphenated XML attribute names, also used as JSON keys; saved settings are keyed by
        /// these, so renaming one stops older saved values from loading.
        /// </summary>
        public const string PROP_TOTALSSCHEDTOPXML = "Scheduled-totals-at-top";
        public const string PROP_TOTALSSCHEDBOTXML = "Scheduled-totals-at-bottom";
        public const string PROP_TOTALSEXSCHEDTOPXML = "Exceeds-schedule-at-top";
        public const string PROP_TOTALSEXSCHEDBOTXML = "Exceeds-schedule-at-bottom";
        public const string PROP_TOTALSOVERTIMETOPXML = "Overtime-totals-at-top";
        public const string PROP_TOTALSOVERTIMEBOTXML = "Overtime-totals-at-bottom";

        public override XElement PropertiesToXmlElement()
        {
            // The base builds the element and its own attributes; null from the base is passed up,
            // and GetPropertiesPersistString then returns an empty string.
            XElement xml = base.PropertiesToXmlElement();
            if (xml == null) return null;

            // Each flag is written as lowercase "true" or "false" after the base's attributes.
            xml.Add(new XAttribute(PROP_TOTALSRIGHTXML, bTotalsAtRight));
            xml.Add(new XAttribute(PROP_TOTALSSCHEDTOPXML, bScheduledAtTop));
            xml.Add(new XAttribute(PROP_TOTALSSCHEDBOTXML, bScheduledAtBot));
            xml.Add(new XAttribute(PROP_TOTALSEXSCHEDTOPXML, bExceedsScheduleAtTop));
            xml.Add(new XAttribute(PROP_TOTALSEXSCHEDBOTXML, bExceedsScheduleAtBot));
            xml.Add(new XAttribute(PROP_TOTALSOVERTIMETOPXML, bOvertimeTotalsAtTop));
            xml.Add(new XAttribute(PROP_TOTALSOVERTIMEBOTXML, bOvertimeTotalsAtBot));

            return xml;
        }

        public override void BuildPropertiesFromXElement(XElement xmlElement)
        {
            if (xmlElement == null) return;
            // The base loads first; the loop then sees every attribute, base ones included, and
            // changes only the flags whose names appear, so a string lacking a flag leaves that
            // flag as it was.
            base.BuildPropertiesFromXElement(xmlElement);

            foreach (XAttribute attr in xmlElement.Attributes())
            {
                string name = attr.Name.LocalName;
                string value = attr.Value;
                bool b = Globals.StringToBool(value);

                if      (name == PROP_TOTALSRIGHTXML)           bTotalsAtRight = b;
                else if (name == PROP_TOTALSSCHEDTOPXML)        bScheduledAtTop = b;
                else if (name == PROP_TOTALSSCHEDBOTXML)        bScheduledAtBot = b;
                else if (name == PROP_TOTALSEXSCHEDTOPXML)      bExceedsScheduleAtTop = b;
                else if (name == PROP_TOTALSEXSCHEDBOTXML)      bExceedsScheduleAtBot = b;
                else if (name == PROP_TOTALSOVERTIMETOPXML)     bOvertimeTotalsAtTop = b;
                else if (name == PROP_TOTALSOVERTIMEBOTXML)     bOvertimeTotalsAtBot = b;
            }
        }

        /// <summary>
        /// Process a json string containing properties
        /// </summary>
        /// <param name="PropertiesJsonString"></param>
        public override void BuildPropertiesFromJsonString(string PropertiesJsonString)
        {
            // Null or empty input returns before the base is called, so nothing changes.
            if (string.IsNullOrEmpty(PropertiesJsonString)) return;

            base.BuildPropertiesFromJsonString(PropertiesJsonString);

            Dictionary<string, object> dic = Globals.ParseJSON(PropertiesJsonString);
            foreach (string key in dic.Keys)
            {
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(key.Trim()))
                {
                    // Keys are trimmed before matching and blank keys are skipped, so "
                    // Totals-at-right " still matches.
                    string name = key.Trim(); // Incoming name

                    string value = "";
                    // A string value is taken as is, and a list gives its first element's
                    // ToString, e.g. ["true","false"] gives "true"; any other value type leaves
                    // the text empty before StringToBool.
                    List<Object> valueList = dic[key] as List<Object>;
                    string valueString = dic[key] as string;
                    if (valueString != null) value = valueString;
                    if (valueList != null && valueList.Count > 0) value = valueList[0].ToString();

                    if (value == null) value = "";
                    value = value.Trim(); // Incoming value
                    bool b = Globals.StringToBool(value);

                    // Matching uses the hyphenated XML names; after the seven flags, two inherited
                    // settings, bFitCols100Perc and bAltRowColors, are also set from their keys.
                    if (name == PROP_TOTALSRIGHTXML)        bTotalsAtRight = b;
                    else if (name == PROP_TOTALSSCHEDTOPXML)       bScheduledAtTop = b;
                    else if (name == PROP_TOTALSSCHEDBOTXML)       bScheduledAtBot = b;
                    else if (name == PROP_TOTALSEXSCHEDTOPXML)     bExceedsScheduleAtTop = b;
                    else if (name == PROP_TOTALSEXSCHEDBOTXML)     bExceedsScheduleAtBot = b;
                    else if (name == PROP_TOTALSOVERTIMETOPXML)    bOvertimeTotalsAtTop = b;
                    else if (name == PROP_TOTALSOVERTIMEBOTXML)    bOvertimeTotalsAtBot = b;
                    else if (name == PROP_FITCOLS100XML)           bFitCols100Perc = b;
                    else if (name == PROP_ALTROWCLRSXML)           bAltRowColors = b;
                }
            }
        }

        /// <summary>
        ///  Set the value of a member property based on string name and a string value
        ///  This is used for object serialization.
        ///  This should be overridden in a child class to process child property members.
        /// </summary>
        /// <param name="sPropertyName"></param>
        /// <param name="sValue"></param>
        public override void SetPropertyValue(string sPropertyName, string sValue)
        {
            // The base sees every name, these seven included, before the display names are matched
            // here; unmatched names change nothing in this class.
            base.SetPropertyValue(sPropertyName, sValue);

            bool b = Globals.StringToBool(sValue);
            if (sPropertyName == PROP_TOTALSRIGHT)              bTotalsAtRight = b;
            else if (sPropertyName == PROP_TOTALSSCHEDTOP)      bScheduledAtTop = b;
            else if (sPropertyName == PROP_TOTALSSCHEDBOT)      bScheduledAtBot = b;
            else if (sPropertyName == PROP_TOTALSEXSCHEDTOP)    bExceedsScheduleAtTop = b;
            else if (sPropertyName == PROP_TOTALSEXSCHEDBOT)    bExceedsScheduleAtBot = b;
            else if (sPropertyName == PROP_TOTALSOVERTIMETOP)   bOvertimeTotalsAtTop = b;
            else if (sPropertyName == PROP_TOTALSOVERTIMEBOT)   bOvertimeTotalsAtBot = b;
        }

        /// <summary>
        /// Serializes through the override chain, so the string holds the base attributes plus the
        /// seven flags, or is empty when no element is built.
        /// </summary>
        public override string GetPropertiesPersistString()
        {
            XElement xml = PropertiesToXmlElement();
            if (xml != null) return xml.ToString();
            return "";
        }

        /// <summary>
        /// Only a null guard is added before delegating; the timesheet flags play no part in the
        /// filter.
        /// </summary>
        public override void BuildFilterFromXElement(XElement xmlElement)
        {
            if (xmlElement == null) return;
            base.BuildFilterFromXElement(xmlElement);
        }

        /// <summary>
        /// List setting property descriptors
        /// </summary>
        public override List<ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
        {
            // The seven descriptors are appended after the base's; a null base list becomes an
            // empty one.
            List<ContentPropertyDescriptor> list = base.GetSettingsPropertyDescriptors();
            if (list == null) list = new List<ContentPropertyDescriptor>();

            ContentPropertyDescriptor cpd = null;
            // Each descriptor gets a freshly allocated six-element array, so attributes already
            // handed to an earlier descriptor are not overwritten if it keeps that array.
            Attribute[] attrarr = new Attribute[6];

            // The totals-at-right flag sits alone in the Totals category, with PropertyOrder 50.
            attrarr[0] = new CategorySorterAttribute("Totals", 2, 15);
            attrarr[1] = new DescriptionAttribute("Show record totals at top");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(50);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            // Each descriptor is named with the display-name constant that the get and set
            // overrides match on.
            cpd = new ContentPropertyDescriptor(this, PROP_TOTALSRIGHT, attrarr);
            list.Add(cpd);

            attrarr = new Attribute[6];
            // The four scheduled-hours flags share one category with the same arguments and take
            // orders 1 to 4.
            attrarr[0] = new CategorySorterAttribute("Scheduled hours", 5, 15);
            attrarr[1] = new DescriptionAttribute("Show scheduled hours at top");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(1);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            cpd = new ContentPropertyDescriptor(this, PROP_TOTALSSCHEDTOP, attrarr);
            list.Add(cpd);

            attrarr = new Attribute[6];
            attrarr[0] = new CategorySorterAttribute("Scheduled hours", 5, 15);
            attrarr[1] = new DescriptionAttribute("Show scheduled hours at bottom");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(2);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            cpd = new ContentPropertyDescriptor(this, PROP_TOTALSSCHEDBOT, attrarr);
            list.Add(cpd);

            attrarr = new Attribute[6];
            attrarr[0] = new CategorySorterAttribute("Scheduled hours", 5, 15);
            attrarr[1] = new DescriptionAttribute("Exceeding scheduled hours at top");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(3);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            cpd = new ContentPropertyDescriptor(this, PROP_TOTALSEXSCHEDTOP, attrarr);
            list.Add(cpd);

            attrarr = new Attribute[6];
            attrarr[0] = new CategorySorterAttribute("Scheduled hours", 5, 15);
            attrarr[1] = new DescriptionAttribute("Exceeding scheduled hours at bottom");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(4);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            cpd = new ContentPropertyDescriptor(this, PROP_TOTALSEXSCHEDBOT, attrarr);
            list.Add(cpd);

            attrarr = new Attribute[6];
            // The two overtime flags form their own category, with orders restarting at 1 and 2.
            attrarr[0] = new CategorySorterAttribute("Overtime hours", 6, 15);
            attrarr[1] = new DescriptionAttribute("Show overtime hours at top");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(1);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            cpd = new ContentPropertyDescriptor(this, PROP_TOTALSOVERTIMETOP, attrarr);
            list.Add(cpd);

            attrarr = new Attribute[6];
            attrarr[0] = new CategorySorterAttribute("Overtime hours", 6, 15);
            attrarr[1] = new DescriptionAttribute("Show overtime hours at bottom");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(2);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            cpd = new ContentPropertyDescriptor(this, PROP_TOTALSOVERTIMEBOT, attrarr);
            list.Add(cpd);

            return list;
        }

        #endregion BaseDisplayGrid Overridden Implementations
    }
}
