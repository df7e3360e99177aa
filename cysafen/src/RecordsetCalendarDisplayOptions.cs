/*
 * Adds two boolean calendar settings, show detail and show groups, on top of the recordset display
 * options. Every override handles its own two names and passes the rest to the base class, so base
 * and subclass share one property-name space. Two name sets are kept: spaced display names for the
 * property grid and SetPropertyValue, and hyphenated names for XML attributes and JSON keys.
 * GetPropertiesPersistString turns the element from PropertiesToXmlElement into text. Loading runs
 * the base first, then overwrites only the two fields whose names appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Forms;

namespace cysafen
{
    public class RecordsetCalendarDisplayOptions : RecordsetDisplayOptions
    {
        /// <summary>
        /// Defaults to true; a load that lacks the Show-detail entry leaves the current value
        /// untouched.
        /// </summary>
        public bool bShowDetail = true;
        public bool bShowGroups = false;

        public RecordsetCalendarDisplayOptions(GlobalVars gv) : base(gv) { }

        #region Overridden Functions

        /// <summary>
        /// Display names matched by the property-grid get and set overrides and by
        /// SetPropertyValue, and used to name the descriptors below.
        /// </summary>
        public const string PROP_SHOWDETAIL = "Show detail";
        public const string PROP_SHOWGROUPS = "Show groups";
        public override object ReturnPropertyObjectValue(string property)
        {
            // String == is an ordinal, case-sensitive compare, so "show detail" in lower case
            // would fall through to the base.
            if (property == PROP_SHOWDETAIL)
                return bShowDetail;
            else if (property == PROP_SHOWGROUPS)
                return bShowGroups;
            return base.ReturnPropertyObjectValue(property);
        }

        /// <summary>
        /// Unlike SetPropertyValue, this checks its own names first, so the base never sees Show
        /// detail or Show groups.
        /// </summary>
        public override void ProcessNewPropertyObjectValue(string property, object value)
        {
            // These two names are handled here; other names go to the base.
            if (property == PROP_SHOWDETAIL)
                bShowDetail = Globals.StringToBool(value);
            else if (property == PROP_SHOWGROUPS)
                bShowGroups = Globals.StringToBool(value);
            else
                base.ProcessNewPropertyObjectValue(property, value);
        }

        /// <summary>
        /// Hyphenated names used as XML attribute names and JSON keys; saved strings carry these,
        /// so renaming one stops older saved settings from loading into the field.
        /// </summary>
        public const string PROP_SHOWDETAILXML = "Show-detail";
        public const string PROP_SHOWGROUPSXML = "Show-groups";
        /// <summary>
        /// Return an xml representation of this object
        /// </summary>
        /// <returns></returns>
        public override XElement PropertiesToXmlElement()
        {
            // The base creates the element; when it returns null nothing is added and null is
            // passed up, which GetPropertiesPersistString turns into an empty string.
            XElement xml = base.PropertiesToXmlElement();
            if (xml == null) return null;

            // XAttribute formats a bool as lowercase "true" or "false", which is the text
            // BuildPropertiesFromXElement later hands to StringToBool.
            xml.Add(new XAttribute(PROP_SHOWDETAILXML, bShowDetail));
            xml.Add(new XAttribute(PROP_SHOWGROUPSXML, bShowGroups));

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

            // Base attributes are read first; the loop then walks every attribute, including the
            // base's, and ignores names other than the two below.
            base.BuildPropertiesFromXElement(xmlElement);

            foreach (XAttribute attr in xmlElement.Attributes())
            {
                string name = attr.Name.LocalName;
                string value = attr.Value;
                bool bResult = Globals.StringToBool(value);
                if (name == PROP_SHOWGROUPSXML)
                    bShowGroups = bResult;
                else if (name == PROP_SHOWDETAILXML)
                    bShowDetail = bResult;
            }
        }

        /// <summary>
        /// Process a json string containing properties
        /// </summary>
        /// <param name="PropertiesJsonString"></param>
        public override void BuildPropertiesFromJsonString(string PropertiesJsonString)
        {
            // Null or empty input returns before the base is called, so no property changes at
            // all.
            if (string.IsNullOrEmpty(PropertiesJsonString)) return;

            base.BuildPropertiesFromJsonString(PropertiesJsonString);

            // Keys are trimmed before matching, so " Show-detail " still matches; blank keys are
            // skipped.
            Dictionary<string, object> dic = Globals.ParseJSON(PropertiesJsonString);
            foreach (string key in dic.Keys)
            {
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(key.Trim()))
                {
                    string name = key.Trim(); // Incoming name
                    string value = "";
                    // A string value is used as is, and a list contributes only its first
                    // element's ToString, e.g. ["yes","no"] gives "yes"; any other value type
                    // leaves the value empty before conversion.
                    List<Object> valueList = dic[key] as List<Object>;
                    string valueString = dic[key] as string;
                    if (valueString != null) value = valueString;
                    if (valueList != null && valueList.Count > 0) value = valueList[0].ToString();
                    if (value == null) value = "";
                    value = value.Trim(); // Incoming value
                    bool b = Globals.StringToBool(value);

                    if (name == PROP_SHOWDETAILXML)
                        bShowDetail = b;
                    else if (name == PROP_SHOWGROUPSXML)
                        bShowGroups = b;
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
            // The base receives every name, including these two, before the display names are
            // matched here.
            base.SetPropertyValue(sPropertyName, sValue);

            bool b = Globals.StringToBool(sValue);
            if (sPropertyName == PROP_SHOWDETAIL)
                bShowDetail = b;
            else if (sPropertyName == PROP_SHOWGROUPS)
                bShowGroups = b;
        }

        public override List<ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
        {
            List<ContentPropertyDescriptor> list = base.GetSettingsPropertyDescriptors();
            if (list == null) list = new List<ContentPropertyDescriptor>();

            ContentPropertyDescriptor cpd = null;
            Attribute[] attrarr = new Attribute[6];

            attrarr[0] = new CategorySorterAttribute("Display", 1, 1);
            attrarr[1] = new DescriptionAttribute("Display detail records");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(1);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            // The descriptor is named with the same display-name constant that
            // ReturnPropertyObjectValue and ProcessNewPropertyObjectValue match on.
            cpd = new ContentPropertyDescriptor(this, PROP_SHOWDETAIL, attrarr);
            list.Add(cpd);

            // A fresh array is allocated instead of refilling the first, so attributes already
            // given to the Show detail descriptor are not overwritten if it keeps that array.
            attrarr = new Attribute[6];
            attrarr[0] = new CategorySorterAttribute("Display", 1, 1);
            attrarr[1] = new DescriptionAttribute("Display record groups in addition to the actual records");
            attrarr[2] = new BrowsableAttribute(true);
            attrarr[3] = new PropertyOrderAttribute(2);
            attrarr[4] = new ColumnValueTypeAttribute(typeof(bool));
            attrarr[5] = new TypeConverterAttribute(typeof(YesNoConverter));
            cpd = new ContentPropertyDescriptor(this, PROP_SHOWGROUPS, attrarr);
            list.Add(cpd);

            return list;
        }
        #endregion Overridden Functions
    }
}
