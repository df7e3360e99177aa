/*
 * Report settings: a report file path plus a page-numbers flag, with inactive records shown by
 * default from either constructor. The path reaches the property grid wrapped in a
 * FileOpenPathProperty and is unwrapped on the way back. It is saved as the Report-path XML
 * attribute and read back from that attribute or from the same JSON key. Each override handles the
 * path and passes every other name to the base, and the loaders run the base first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace cysafen
{
    public class ReportDisplayOptions : BaseDisplayOptions
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ReportDisplayOptions(GlobalVars gv) : base(gv)
        { bShowInactiveRecords = true; }

        /// <summary>
        /// Copies the filter entries into a new dictionary, so later filter changes on either
        /// object do not affect the other; a null source or null dictionary keeps the base's
        /// filter.
        /// </summary>
        public ReportDisplayOptions(GlobalVars gv, BaseDisplayOptions FromBase) : base(gv)
        {
            bShowInactiveRecords = true;
            if (FromBase != null && FromBase.FilterDictionary != null)
                this.FilterDictionary = new Dictionary<string, string>(FromBase.FilterDictionary);
        }

        /// <summary>
        /// Starts empty; filled from the property grid, the XML attribute, the JSON key or
        /// SetPropertyValue.
        /// </summary>
        public string sRptPathname = "";
        public bool bIncludePageNumbers = true;

        #region Overridden Functions

        public const string PROP_RPTPATHNAME = "Report path";
        public override object ReturnPropertyObjectValue(string property)
        {
            if (property == PROP_RPTPATHNAME)
            { 
                // The grid gets a FileOpenPathProperty rather than the bare string, and a new
                // wrapper is built on every call.
                return new FileOpenPathProperty(sRptPathname, "");
            }
            return base.ReturnPropertyObjectValue(property);
        }

        public override void ProcessNewPropertyObjectValue(string property, object value)
        {
            if (property == PROP_RPTPATHNAME)
            {
                // Accepts either a plain string or a FileOpenPathProperty, whose Text is used; any
                // other type makes both casts fail and stores null.
                string filepath = value as string;
                if (value is FileOpenPathProperty)
                    filepath = ((FileOpenPathProperty)value).Text;
                sRptPathname = filepath;
            }
            else
                base.ProcessNewPropertyObjectValue(property, value);
        }

        public const string PROP_RPTPATHNAMEXML = "Report-path";
        /// <summary>
        /// Return an xml representation of this object
        /// </summary>
        /// <returns></returns>
        public override XElement PropertiesToXmlElement()
        {
            XElement xml = base.PropertiesToXmlElement();
            if (xml == null) return null;

            // The path is written verbatim, with no trimming or existence check.
            xml.Add(new XAttribute(PROP_RPTPATHNAMEXML, sRptPathname));

            return xml;
        }

        public override string GetPropertiesPersistString()
        {
            XElement xml = PropertiesToXmlElement();
            if (xml != null) return xml.ToString();
            return "";
        }

        public override void BuildFilterFromXElement(XElement xmlElement)
        {
            if (xmlElement == null) return;
            base.BuildFilterFromXElement(xmlElement);
        }

        public override void BuildPropertiesFromXElement(XElement xmlElement)
        {
            if (xmlElement == null) return;

            base.BuildPropertiesFromXElement(xmlElement);

            foreach (XAttribute attr in xmlElement.Attributes())
            {
                string name = attr.Name.LocalName;
                string value = attr.Value;
                // Unlike the JSON loader, the attribute value is stored untrimmed, so surrounding
                // spaces survive an XML round trip.
                if (name == PROP_RPTPATHNAMEXML)
                    sRptPathname = value;
            }
        }

        /// <summary>
        /// Process a json string containing properties
        /// </summary>
        /// <param name="PropertiesJsonString"></param>
        public override void BuildPropertiesFromJsonString(string PropertiesJsonString)
        {
            // Null or empty input returns before the base is called.
            if (string.IsNullOrEmpty(PropertiesJsonString)) return;

            base.BuildPropertiesFromJsonString(PropertiesJsonString);

            Dictionary<string, object> dic = Globals.ParseJSON(PropertiesJsonString);
            foreach (string key in dic.Keys)
            {
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(key.Trim()))
                {
                    string name = key.Trim(); // Incoming name

                    string value = "";
                    List<Object> valueList = dic[key] as List<Object>;
                    string valueString = dic[key] as string;
                    if (valueString != null) value = valueString;
                    // A list value contributes only its first element, e.g. ["a.rpt","b.rpt"]
                    // keeps "a.rpt"; other non-string values leave the path empty.
                    if (valueList != null && valueList.Count > 0) value = valueList[0].ToString();

                    if (value == null) value = "";
                    value = value.Trim(); // Incoming value
                    bool bResult = Globals.StringToBool(value);

                    // The JSON key is the hyphenated XML name, and the path is stored after
                    // trimming.
                    if (name == PROP_RPTPATHNAMEXML)
                        sRptPathname = value;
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
            // The base sees every name first; the path is matched by its display name and stored
            // untrimmed.
            base.SetPropertyValue(sPropertyName, sValue);

            bool b = Globals.StringToBool(sValue);
            if (sPropertyName == PROP_RPTPATHNAME)
                sRptPathname = sValue;
        }

        public override List<ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
        {
            List<ContentPropertyDescriptor> list = base.GetSettingsPropertyDescriptors();
            if (list == null) list = new List<ContentPropertyDescriptor>();

            ContentPropertyDescriptor cpd = null;
            // Only four attributes here: unlike the boolean settings there is no value-type or
            // converter attribute.
            Attribute[] attrarr = new Attribute[4];

            attrarr[0] = new CategorySorterAttribute("Display", 1, 1);
            attrarr[1] = new DescriptionAttribute("Location of report file");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(0);
            cpd = new ContentPropertyDescriptor(this, PROP_RPTPATHNAME, attrarr);
            list.Add(cpd);

            return list;
        }
        #endregion Overridden Functions
    }
}
