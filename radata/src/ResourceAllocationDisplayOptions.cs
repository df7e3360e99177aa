/*
 * Holds two resource-allocation display settings, a view type and a time period, as integers, and
 * moves them between a property grid, XML attributes, a JSON string and plain name/value strings.
 * Each override handles these two names and defers the rest to BaseDisplayOptions, usually calling
 * the base first. Grid and setter paths match on the spaced display names; XML and JSON paths
 * match on the hyphenated names. Text is turned into integers through Globals.StringToLong, and
 * the VIEWTYPEConverter and TIMEPERIODConverter classes map the integers to labels and choice
 * lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

using cysafen;

namespace radata
{
    public class ResourceAllocationDisplayOptions : BaseDisplayOptions
    {
        /// <summary>
        /// Display names, used as keys by the property grid, ReturnPropertyObjectValue,
        /// ProcessNewPropertyObjectValue and SetPropertyValue.
        /// </summary>
        public const string PROP_VIEWTYPE = "View type";
        public const string PROP_TIMEPERIOD = "Time period";

        /// <summary>
        /// Hyphenated names used as XML attribute names and JSON keys; these paths do not accept
        /// the spaced display names.
        /// </summary>
        public const string PROP_VIEWTYPEXML = "View-type";
        public const string PROP_TIMEPERIODXML = "Time-period";

        /// <summary>
        /// Default 0; the time period defaults to -1, and both keep their defaults when the
        /// persisted data has no matching attribute or key.
        /// </summary>
        public int    nViewType    = 0;
        public int    nTimePeriod  = -1;

        public string sSortDbColumn     = "";
        public bool   bSortAscending    = true;

        public ResourceAllocationDisplayOptions(GlobalVars gv) : base(gv)
        {
        }

        /// <summary>
        /// Wraps the integer in a TreeListItem whose label comes from the matching converter, so
        /// the grid shows text while keeping the number.
        /// </summary>
        public override Object ReturnPropertyObjectValue(string property)
        {
            switch (property)
            {
                case PROP_VIEWTYPE:
                    return new TreeListItem((new VIEWTYPEConverter()).FromIntToString(nViewType), nViewType);
                case PROP_TIMEPERIOD:
                    return new TreeListItem((new TIMEPERIODConverter()).FromIntToString(nTimePeriod), nTimePeriod);
                default:
                    return base.ReturnPropertyObjectValue(property);
            }
        }

        /// <summary>
        /// A TreeListItem value overrides the parsed number, so grid selections set the field from
        /// the item's IntValue rather than from its text.
        /// </summary>
        public override void ProcessNewPropertyObjectValue(string property, Object value)
        {
            string strValue = value as string;
            int nIntValue = cysafen.Globals.StringToLong(value);

            TreeListItem TLI = value as TreeListItem;
            if (TLI != null) nIntValue = TLI.IntValue;

            switch (property)
            {
                case PROP_VIEWTYPE:
                    nViewType = nIntValue; return;
                case PROP_TIMEPERIOD:
                    nTimePeriod = nIntValue; return;
            }
            // Unknown property names are passed to the base class, as in the getter.
            base.ProcessNewPropertyObjectValue(property, value);
            return;
        }

        public override XElement PropertiesToXmlElement()
        {
            // Extends the base element when there is one; otherwise a bare "Properties" element is
            // created, so the two attributes are always written.
            XElement xertl = base.PropertiesToXmlElement() ?? new XElement("Properties");
            if (xertl == null) return null;

            xertl.Add(
                new XAttribute(PROP_VIEWTYPEXML, this.nViewType),
                new XAttribute(PROP_TIMEPERIODXML, this.nTimePeriod)
            );

            return xertl;
        }

        /// <summary>
        /// Serialises the same element that PropertiesToXmlElement builds, so the persisted string
        /// and the XML element stay in step.
        /// </summary>
        public override string GetPropertiesPersistString()
        {
            XElement xertl = PropertiesToXmlElement();
            if (xertl != null) return xertl.ToString();
            return "";
        }

        public override void BuildFilterFromXElement(XElement xmlElement)
        {
            if (xmlElement == null) return;
            
            base.BuildFilterFromXElement(xmlElement);
        }

        /// <summary>
        /// Base properties are read before the attributes here, so these two fields are set by this
        /// class even if the base also reads those attributes.
        /// </summary>
        public override void BuildPropertiesFromXElement(XElement xmlElement)
        {
            if (xmlElement == null) return;

            base.BuildPropertiesFromXElement(xmlElement);

            var elements = xmlElement.Attributes();
            foreach (var attribute in elements)
            {
                String sAttributeName = attribute.Name.LocalName;
                string sValue = attribute.Value;

                bool   bValue = Globals.StringToBool(sValue);
                int    nValue = Globals.StringToLong(sValue);

                // Attributes with other names are ignored, as are elements with no such attribute,
                // which leave the field unchanged.
                switch (sAttributeName)
                {
                    case PROP_VIEWTYPEXML:
                        nViewType = nValue; 
                        continue;

                    case PROP_TIMEPERIODXML:
                        nTimePeriod = nValue; 
                        continue;
                }
            }

            return;
        }

        /// <summary>
        /// Values arrive as a string or a list. Any other JSON value, such as a bare number, leaves
        /// sValue empty before parsing.
        /// </summary>
        public override void BuildPropertiesFromJsonString(String PropertiesJsonString)
        {
            if (String.IsNullOrEmpty(PropertiesJsonString)) return;

            base.BuildPropertiesFromJsonString(PropertiesJsonString);

            Dictionary<string, object> dicJSON = cysafen.Globals.ParseJSON(PropertiesJsonString);

            foreach (string sName in dicJSON.Keys)
            {
                if (String.IsNullOrEmpty(sName)) continue;
                if (String.IsNullOrEmpty(sName.Trim())) continue;

                // Keys are trimmed before matching, so " View-type " still sets nViewType.
                string sAttributeName = sName.Trim();

                String           sValue  = "";
                // For {"Time-period": ["3","5"]}, lstVal holds two items, sValue becomes "3", and
                // that string is what is passed to StringToLong.
                List<object>     lstVal  = dicJSON[sName] as List<object>;
                string           strVal = dicJSON[sName] as string;
                if (strVal  != null) sValue = strVal;
                // Only the first element of a JSON array is used; an empty array gives an empty
                // value.
                if (lstVal  != null && lstVal.Count > 0) sValue = lstVal[0].ToString();
                if (sValue  == null) sValue = "";
                sValue = sValue.Trim();

                bool   bValue = Globals.StringToBool(sValue);
                int    nValue = Globals.StringToLong(sValue);

                switch (sAttributeName)
                {
                    case PROP_VIEWTYPEXML:
                        nViewType = nValue; continue;
                    case PROP_TIMEPERIODXML:
                        nTimePeriod = nValue; continue;
                }
            }

            return;
        }

        /// <summary>
        /// The base setter runs on every call, before the name is matched here by its display name.
        /// </summary>
        public override void SetPropertyValue(String sPropertyName, string sValue)
        {
            base.SetPropertyValue(sPropertyName, sValue);

            bool bValue = Globals.StringToBool(sValue);
            int  nValue = Globals.StringToLong(sValue);

            switch (sPropertyName)
            {
                case PROP_VIEWTYPE:
                    nViewType = nValue; return;
                case PROP_TIMEPERIOD:
                    nTimePeriod = nValue; return;
            }
            return;
        }

        /// <summary>
        /// Appends the two settings after the base descriptors in the "Display" category, at orders
        /// 1 and 2. Their converters supply the grid's labels and drop-down values.
        /// </summary>
        public override List<ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
        {
            List<ContentPropertyDescriptor> lstPD = base.GetSettingsPropertyDescriptors();
            if (lstPD == null) lstPD = new List<ContentPropertyDescriptor>();

            // View type  -> ViewType
            lstPD.Add(new ContentPropertyDescriptor(this, PROP_VIEWTYPE, new Attribute[] {
                (new CategorySorterAttribute("Display", 1, 15)),
                (new DescriptionAttribute("Chart or grid type")),
                (new BrowsableAttribute(true)),
                (new PropertyOrderAttribute(1)),
                (new TypeConverterAttribute(typeof(VIEWTYPEConverter))) }
            ));

            // Time period  -> TimePeriod
            lstPD.Add(new ContentPropertyDescriptor(this, PROP_TIMEPERIOD, new Attribute[] {
                (new CategorySorterAttribute("Display", 1, 15)),
                (new DescriptionAttribute("Bars or columns for each time period")),
                (new BrowsableAttribute(true)),
                (new PropertyOrderAttribute(2)),
                (new TypeConverterAttribute(typeof(TIMEPERIODConverter))) }
            ));

            return lstPD;
        }

        /// <summary>
        /// Choices for the two known properties come straight from their converters.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            ArrayList lstStringChoices = new ArrayList();

            switch (sProperty)
            {
                case PROP_VIEWTYPE:
                    return new VIEWTYPEConverter().GetStandardValues(null);

                case PROP_TIMEPERIOD:
                    return new TIMEPERIODConverter().GetStandardValues(null);
            }

            // Any other property name gets an empty collection.
            return new TypeConverter.StandardValuesCollection(lstStringChoices);
        }
    }
}
