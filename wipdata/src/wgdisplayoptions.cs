/*
 * Holds the display settings for a WIP grid: the display type, record grouping, where totals go,
 * fitting columns to the window, and alternating row colours. Settings arrive three ways: from a
 * property editor keyed by display names, from saved XML attributes, and from JSON whose keys are
 * the XML attribute names. Saved XML comes back out through PropertiesToXmlElement and
 * GetPropertiesPersistString. Several overrides call the base implementation first, so the base
 * class's own settings travel along. WIPGROUPConverter supplies the text choices for the integer
 * display type, and Columns holds a column layout built from or written to a CSV layout string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.ComponentModel;

namespace wipdata
{
    public class WipGridDisplayOptions : cysafen.BaseDisplayOptions
    {
        /// <summary>
        /// Integer display type. The property editor shows it as text through WIPGROUPConverter,
        /// and it is saved and loaded as a plain number.
        /// </summary>
        public int nWipGroup;
        /// <summary>
        /// Grouping and alternating colours default to on; the three other flags default to false.
        /// </summary>
        public bool bGroupRecords = true;
        public bool bTotalsAtTop;
        public bool bTotalsAtBot;
        public bool bFitCols100Perc;
        public bool bAltRowColors = true;

        /// <summary>
        /// Display names used as keys by ReturnPropertyObjectValue, ProcessNewPropertyObjectValue,
        /// SetPropertyValue and the property descriptors, so renaming one changes the key on all of
        /// these paths at once.
        /// </summary>
        public const string PROP_WIPGROUP = "Display type";
        public const string PROP_GROUPRECS = "Group records";
        public const string PROP_TOTALSTOP = "Totals at top";
        public const string PROP_TOTALSBOT = "Totals at bottom";
        public const string PROP_FITCOLS100 = "Fit columns 100%";
        public const string PROP_ALTROWCLRS = "Alternating colors";

        //XML
        public const string PROP_WIPGROUPXML = "WIP-Group-Type";
        /// <summary>
        /// These attribute names are written by PropertiesToXmlElement and matched by both the XML
        /// and the JSON readers. Renaming one means values saved under the old name are silently
        /// skipped on load.
        /// </summary>
        public const string PROP_GROUPRECSXML = "Group-records";
        public const string PROP_TOTALSTOPXML = "Totals-at-top";
        public const string PROP_TOTALSBOTXML = "Totals-at-bottom";
        public const string PROP_FITCOLS100XML = "Fit-columns-100";
        public const string PROP_ALTROWCLRSXML = "Alternating-colors";

        /// <summary>
        /// Stays null until BuildDisplayColumnsFromLayoutString first runs.
        /// </summary>
        public cysafen.GridColumns Columns;

        public WipGridDisplayOptions(cysafen.GlobalVars gv) : base( gv)
        {            
        }

        public override object ReturnPropertyObjectValue(String property)
        {
            switch (property)
            {
                // Wraps the integer in a TreeListItem with its converter text, so a combo box can
                // show the name while keeping the number. Property names not listed fall through
                // to null.
                case PROP_WIPGROUP: return new cysafen.TreeListItem(new WIPGROUPConverter().FromIntToString(nWipGroup), nWipGroup);
                case PROP_GROUPRECS: return bGroupRecords;
                case PROP_TOTALSTOP: return bTotalsAtTop;
                case PROP_TOTALSBOT: return bTotalsAtBot;
                case PROP_FITCOLS100: return bFitCols100Perc;
                case PROP_ALTROWCLRS: return bAltRowColors;
            }
            return null;
        }

        public override void ProcessNewPropertyObjectValue(String property, object value)
        {
            // The value is converted to an integer for every property, but only the display type
            // uses it. If the editor passed a TreeListItem, its IntValue replaces the converted
            // number, so a chosen combo item keeps its integer.
            int n = cysafen.Globals.StringToLong(value);

            cysafen.TreeListItem tli = value as cysafen.TreeListItem;
            if (tli != null)
                n = tli.IntValue;

            switch (property)
            {
                case PROP_WIPGROUP: nWipGroup = n; break;
                case PROP_GROUPRECS: bGroupRecords = cysafen.Globals.StringToBool(value); break;
                case PROP_TOTALSTOP: bTotalsAtTop = cysafen.Globals.StringToBool(value); break;
                case PROP_TOTALSBOT: bTotalsAtBot = cysafen.Globals.StringToBool(value); break;
                // Booleans are read through StringToBool, whatever type the incoming object is.
                case PROP_FITCOLS100: bFitCols100Perc = Globals.StringToBool(value); break;
                case PROP_ALTROWCLRS: bAltRowColors = Globals.StringToBool(value); break;
            }
        }

        public override XElement PropertiesToXmlElement()
        {
            // The base builds the element and this method appends six attributes to it, so one
            // element carries both levels. If the base returns null, nothing is written and null
            // is passed up.
            XElement xmlElement = base.PropertiesToXmlElement();
            if (xmlElement == null)
                return null;

                xmlElement.Add(new XAttribute(PROP_WIPGROUPXML, nWipGroup),
                new XAttribute(PROP_GROUPRECSXML, bGroupRecords),
                new XAttribute(PROP_TOTALSTOPXML, bTotalsAtTop),
                new XAttribute(PROP_TOTALSBOTXML, bTotalsAtBot),
                new XAttribute(PROP_FITCOLS100XML, bFitCols100Perc),
                new XAttribute(PROP_ALTROWCLRSXML, bAltRowColors)
                );
            return xmlElement;
        }

        public override string GetPropertiesPersistString()
        {
            XElement xmlElement = PropertiesToXmlElement();
            if (xmlElement != null)
            {
                // Returns the element's XML text. When no element was produced the result is an
                // empty string, never null.
                return xmlElement.ToString();
            }
            return "";
        }

        public override void BuildFilterFromXElement(XElement xmlElement)
        {
            if (xmlElement == null)
                return;

            // Adds only a null guard; the six settings here are read in
            // BuildPropertiesFromXElement.
            base.BuildFilterFromXElement(xmlElement);
        }

        public override void BuildFromXElement(XElement xmlElement)
        {
            if (xmlElement == null)
                return;

            // Adds only a null guard before delegating to the base.
            base.BuildFromXElement(xmlElement);
        }

        public override void BuildPropertiesFromXElement(XElement xmlElement)
        {
            if (xmlElement == null)
                return;

            base.BuildPropertiesFromXElement(xmlElement);
            // Walks every attribute, including ones the base already handled; unmatched names are
            // ignored. Any setting whose attribute is absent keeps its current value, so loading
            // never resets it to a default.
            foreach (XAttribute xa in xmlElement.Attributes())
            {
                string s = xa.Name.LocalName;
                string v = xa.Value;
                bool b = Globals.StringToBool(v);
                int n = Globals.StringToLong(v);

                switch (s)
                {
                    case PROP_WIPGROUPXML: nWipGroup = n;  break;
                    case PROP_GROUPRECSXML: bGroupRecords = b; break;
                    case PROP_TOTALSTOPXML: bTotalsAtTop = b; break;
                    case PROP_TOTALSBOTXML: bTotalsAtBot = b; break;
                    case PROP_FITCOLS100XML: bFitCols100Perc = b; break;
                    case PROP_ALTROWCLRSXML: bAltRowColors = b; break;
                }
            }
        }

        /// <summary>
        /// Loads filter state from persisted XML text; null or empty text leaves everything
        /// unchanged.
        /// </summary>
        public override void BuildFilterFromPersistString(string sPersist)
        {
            if (string.IsNullOrEmpty(sPersist))
                return;
            // Any exception inside the try, such as XElement.Parse rejecting malformed text, is
            // caught below. The method then returns with whatever was assigned before the failure.
            try
            {
                base.BuildFilterFromPersistString(sPersist);

                XElement xRoot = XElement.Parse(sPersist);
                foreach (XAttribute xa in xRoot.Attributes())
                {
                    string s = xa.Name.LocalName;
                    string v = xa.Value;
                    bool b = Globals.StringToBool(xa.Value);

                    switch (s)
                    {
                        // The only root attribute read here; other root attributes are ignored.
                        case "SupplyDefaultDatesWhenNone": bSupplyDefaultDatesWhenNone = b; break;
                    }
                }

                // FilterDictionary is replaced only when the root element is named Filter; any
                // other root leaves it as the base call set it.
                if (xRoot.Name.LocalName == "Filter")
                {
                    FilterDictionary = new Dictionary<string, string>();
                    // Descendants matches items at any depth under the root, not only direct
                    // children.
                    IEnumerable<XElement> xElmFilterItems = xRoot.Descendants("FilterDictionaryItem");
                    if (xElmFilterItems != null)
                    {
                        foreach (XElement xElmFilterItem in xElmFilterItems)
                        {
                            string sKey = "";
                            string sValue = "";

                            foreach (XAttribute xa in xElmFilterItem.Attributes())
                            {
                                string s = xa.Name.LocalName;
                                string v = xa.Value;

                                switch (s)
                                {
                                    case "Key": sKey = v; break;
                                    case "Value": sValue = v; break;
                                }
                            }
                            // Items without a Key are dropped. On duplicate keys the later item
                            // wins: Key="A" Value="1" followed by Key="A" Value="2" leaves
                            // FilterDictionary["A"] as "2".
                            if (!string.IsNullOrEmpty(sKey))
                                FilterDictionary[sKey] = sValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
        }

        /// <summary>
        /// Reads settings from a JSON object whose keys are the XML attribute names, after the base
        /// has processed the same string.
        /// </summary>
        public override void BuildPropertiesFromJsonString(String PropertiesJsonString)
        {
            if (string.IsNullOrEmpty(PropertiesJsonString))
                return;

            base.BuildPropertiesFromJsonString(PropertiesJsonString);

            Dictionary<string, object> jj = cysafen.Globals.ParseJSON(PropertiesJsonString);
            foreach (string js in jj.Keys)
            {
                // Blank or whitespace-only keys are skipped, and the rest are trimmed, so "
                // Totals-at-top " still matches.
                if (string.IsNullOrEmpty(js) || string.IsNullOrEmpty(js.Trim()))
                    continue;

                string s = js.Trim();
                string v = "";
                // The parsed value may be a string or a list; for a list only the first element is
                // used, so a multi-valued JSON entry keeps just its first item and an empty list
                // gives an empty value.
                List<Object> lv = jj[js] as List<object>;

                // see if this is a list - always return the first item if so
                string sv = jj[js] as string;
                // A value that is neither a string nor a list leaves v empty, and that empty text
                // is what the parsers receive.
                if (sv != null)
                    v = sv;
                // For example, ["true","false"] under Totals-at-top gives v = "true"; an empty
                // list leaves v as "".
                if (lv != null && lv.Count > 0)
                    v = lv[0].ToString();

                if (v == null)
                    v = "";
                // Trimming keeps surrounding spaces in the JSON value out of StringToBool and
                // StringToLong.
                v = v.Trim();

                bool b = Globals.StringToBool(v);
                int n = Globals.StringToLong(v);

                switch (s)
                {
                    case PROP_WIPGROUPXML: nWipGroup = n;  break;
                    case PROP_GROUPRECSXML: bGroupRecords = b; break;
                    case PROP_TOTALSTOPXML: bTotalsAtTop = b; break;
                        case PROP_TOTALSBOTXML: bTotalsAtBot = b; break;
                        case PROP_FITCOLS100XML: bFitCols100Perc = b; break;
                        case PROP_ALTROWCLRSXML: bAltRowColors = b; break;
                }
            }
        }

        /// <summary>
        /// Matches display names, not XML attribute names, so callers must pass the PROP_ constants
        /// without the XML suffix. The base is updated first.
        /// </summary>
        public override void SetPropertyValue(String sPropertyName, String sValue)
        {
            base.SetPropertyValue(sPropertyName, sValue);

            bool b = Globals.StringToBool(sValue);
            int n = Globals.StringToLong(sValue);

            switch (sPropertyName)
            {
                case PROP_WIPGROUP: nWipGroup = n; break;
                case PROP_GROUPRECS: bGroupRecords = b; break;
                case PROP_TOTALSTOP: bTotalsAtTop = b; break;
                case PROP_TOTALSBOT: bTotalsAtBot = b; break;
                case PROP_FITCOLS100: bFitCols100Perc = b; break;
                case PROP_ALTROWCLRS: bAltRowColors = b; break;
            }
        }

        /// <summary>
        /// Builds the editor's property list on top of the base list, or on a new list if the base
        /// returns null. Four settings are added here, and the two totals flags are not among them.
        /// </summary>
        public override List<cysafen.ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
        {
            List<cysafen.ContentPropertyDescriptor> propertyDescriptors = base.GetSettingsPropertyDescriptors();
            if (propertyDescriptors == null)
                propertyDescriptors = new List<cysafen.ContentPropertyDescriptor>();

            // The WIPGROUPConverter attribute lets the editor show the integer display type as one
            // of the converter's strings.
            propertyDescriptors.Add(new cysafen.ContentPropertyDescriptor(this, PROP_WIPGROUP,
                    new Attribute[] 
                    { 
                        new cysafen.CategorySorterAttribute("Display", 1, 10),
                        new DescriptionAttribute("Grid or chart type"),
                        new BrowsableAttribute(true),
                        new cysafen.PropertyOrderAttribute(1),
                        new TypeConverterAttribute(typeof(WIPGROUPConverter))
                    }));

            propertyDescriptors.Add(new cysafen.ContentPropertyDescriptor(this, PROP_GROUPRECS,
                    new Attribute[] 
                    { 
                        new cysafen.CategorySorterAttribute("Grouping", 2, 10),
                        new DescriptionAttribute("Display records in a hierarchy"),
                        new BrowsableAttribute(true),
                        new cysafen.PropertyOrderAttribute(1),
                        new TypeConverterAttribute(typeof(cysafen.YesNoConverter))
                    }));

            // Boolean settings are presented through YesNoConverter and tagged with a bool value
            // type.
            propertyDescriptors.Add(new cysafen.ContentPropertyDescriptor(this, PROP_ALTROWCLRS,
                    new Attribute[] 
                    { 
                        new cysafen.CategorySorterAttribute("Rows", 4, 10),
                        new DescriptionAttribute("Alternate row colors for readability"),
                        new BrowsableAttribute(true),
                        new cysafen.PropertyOrderAttribute(4),
                        new cysafen.ColumnValueTypeAttribute(typeof(bool)),
                        new TypeConverterAttribute(typeof(cysafen.YesNoConverter))
                    }));

            propertyDescriptors.Add(new cysafen.ContentPropertyDescriptor(this, PROP_FITCOLS100,
                    new Attribute[] 
                    { 
                        new cysafen.CategorySorterAttribute("Columns", 5, 10),
                        new DescriptionAttribute("Auto-resize all columns to fit 100% of window space"),
                        new BrowsableAttribute(true),
                        new cysafen.PropertyOrderAttribute(5),
                        new cysafen.ColumnValueTypeAttribute(typeof(bool)),
                        new TypeConverterAttribute(typeof(cysafen.YesNoConverter))
                    }));

            return propertyDescriptors;
        }

        #region COMBO OPTIONS
        /// <summary>
        /// Only the display type offers combo choices, taken from WIPGROUPConverter; every other
        /// property gets an empty collection.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(String sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            System.Collections.ArrayList alComboBoxItems = new System.Collections.ArrayList();
            if (sProperty == PROP_WIPGROUP)
                return new WIPGROUPConverter().GetStandardValues(null);

            return new TypeConverter.StandardValuesCollection(alComboBoxItems);
        }
        #endregion

        /// <summary>
        /// Creates Columns on first use, then fills it from the CSV layout string using the base
        /// class's GlobalVars.
        /// </summary>
        public void BuildDisplayColumnsFromLayoutString(string LayoutString)
        {
            if (Columns == null)
                Columns = new cysafen.GridColumns();

            Columns.BuildDisplayColumnsFromCsvLayoutString(GlobalVars, LayoutString, null);
        }

        /// <summary>
        /// Returns an empty string until a layout has been built, so callers never receive null.
        /// </summary>
        public string GetDbColumnCsvLayoutString()
        {
            if (Columns == null)
                return "";

            return Columns.GetDbColumnCsvLayoutString();
        }
    }

    /// <summary>
    /// Turns the integer display type into text and back for the property editor, offering the six
    /// choices set here.
    /// </summary>
    public class WIPGROUPConverter : cysafen.StringsToIntTypeConverter
    {
        public WIPGROUPConverter()
        {
            // The six choices offered for the display type, shown in this order.
            StringValues = new string[] { "Work In Progress", "Employee Status", "Employees On Jobs", "Assy Lines", "Top Jobs", "Upcoming jobs" };
            // Sets the default image shown with the converter's entries.
            sDefaultImageName = cysafen.Images.PROPERTIES_ENABLED;
        }
    }
}
