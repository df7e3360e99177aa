using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace wipdata
{
	// =======================================================================================
	// WipGridDisplayOptions CLASS: Stores all the display options and properties for displaying
	// the editing aspects of the snapshot view
	public class WipGridDisplayOptions : cysafen.BaseDisplayOptions
	{
		// fields - settings (visible under setttings: in Properties editor)
		public cysafen.GridColumns Columns;

		// Need to manage mapping of property names used for user display and editing, and the
		// property name for serialization from XML
		// ...then use helper functions to map between property and XML name
		public const string PROP_WIPGROUP = "Display type";
		public const string PROP_GROUPRECS = "Group records";
		public const string PROP_TOTALSTOP = "Totals at top";
		public const string PROP_TOTALSBOT = "Totals at bottom";
		public const string PROP_FITCOLS100 = "Fit columns 100%";
		public const string PROP_ALTROWCLRS = "Alternating colors";

		public const string PROP_WIPGROUPXML = "WIP-Group-Type";
		public const string PROP_GROUPRECSXML = "Group-records";
		public const string PROP_TOTALSTOPXML = "Totals-at-top";
		public const string PROP_TOTALSBOTXML = "Totals-at-bottom";
		public const string PROP_FITCOLS100XML = "Fit-columns-100";
		public const string PROP_ALTROWCLRSXML = "Alternating-colors";

		// Specific properties for this display
		public int nWipGroup = 0;
		public bool bGroupRecords = true;
		public bool bTotalsAtTop = false;
		public bool bTotalsAtBot = false;
		public bool bFitCols100Perc = false;
		public bool bAltRowColors = true;

		// ===================================================================================
		// CONSTRUCTOR
		//
		public WipGridDisplayOptions(cysafen.GlobalVars gv)
			: base(gv)
		{
		}

		// ===================================================================================
		// Used to retrieve properties and their values within a list on the design editor
		public override object ReturnPropertyObjectValue(string property)
		{
			// Keys here are the display names (PROP_*), not the XML names; an unknown key returns
			// null.
			switch (property)
			{
				// Properties specific to this class
				//--------------------------------------------------------
				case PROP_WIPGROUP:
					// The designer gets a TreeListItem pairing the converter's display text with
					// the integer, so the combo box shows the name while
					// ProcessNewPropertyObjectValue can read IntValue back.
					return new cysafen.TreeListItem((new wipdata.WIPGROUPConverter()).FromIntToString(nWipGroup), nWipGroup);
				case PROP_GROUPRECS:
					return bGroupRecords;
				case PROP_TOTALSTOP:
					return bTotalsAtTop;
				case PROP_TOTALSBOT:
					return bTotalsAtBot;
				case PROP_FITCOLS100:
					return this.bFitCols100Perc;
				case PROP_ALTROWCLRS:
					return this.bAltRowColors;
			}
			return null;
		}

		// ======================================================================================
		// Used to apply property changes that the user makes through the design editor
		public override void ProcessNewPropertyObjectValue(string property, object value)
		{
			// Convert general data to strings and ints for easy handling
			string strProp = value as string;
			// StringToLong runs on every value, including TreeListItem and bool values; for a
			// TreeListItem the result is replaced by its IntValue on the next lines, so nWipGroup
			// always gets the item's integer rather than a parse of its text.
			int nData = cysafen.Globals.StringToLong(value);
			cysafen.TreeListItem tli = value as cysafen.TreeListItem;
			if (tli != null) nData = tli.IntValue;

			switch (property)
			{
				// Properties specific to this class
				//--------------------------------------------------------
				case PROP_WIPGROUP:
					// Control the top-level grouping mode for the data
					this.nWipGroup = nData;
					break;
				case PROP_GROUPRECS:
					// Refresh the view to group or hierarchicalize the elements
					this.bGroupRecords = cysafen.Globals.StringToBool(value);
					break;
				case PROP_TOTALSTOP:
					this.bTotalsAtTop = cysafen.Globals.StringToBool(value);
					break;
				case PROP_TOTALSBOT:
					this.bTotalsAtBot = cysafen.Globals.StringToBool(value);
					break;
				case PROP_FITCOLS100:
					// Globals is used here without the cysafen prefix, unlike the cases above, so
					// it must resolve through a using or an enclosing namespace.
					this.bFitCols100Perc = Globals.StringToBool(value);
					break;
				case PROP_ALTROWCLRS:
					this.bAltRowColors = Globals.StringToBool(value);
					break;
			}
		}

		// ====================================================================================
		// Used to convert the display options to an XML string
		public override XElement PropertiesToXmlElement()
		{
			// First, get the base class properties converted
			System.Xml.Linq.XElement propEl = base.PropertiesToXmlElement();
			// A null base element means nothing is persisted; GetPropertiesPersistString then
			// returns an empty string.
			if (propEl == null)
				return null;

			// Now add subclass properties
			// CAREFUL: Here, we store PropertyName strings rather than the Display strings
			propEl.Add(new XAttribute(PROP_WIPGROUPXML, this.nWipGroup));
			// Booleans are written with XAttribute's default formatting, so StringToBool must
			// accept that form when reading back.
			propEl.Add(new XAttribute(PROP_GROUPRECSXML, this.bGroupRecords));
			propEl.Add(new XAttribute(PROP_TOTALSTOPXML, this.bTotalsAtTop));
			propEl.Add(new XAttribute(PROP_TOTALSBOTXML, this.bTotalsAtBot));
			propEl.Add(new XAttribute(PROP_FITCOLS100XML, this.bFitCols100Perc));
			propEl.Add(new XAttribute(PROP_ALTROWCLRSXML, this.bAltRowColors));
			return propEl;
		}

		// ====================================================================================
		// Used to convert any property elements to a string for storage and serialization
		public override string GetPropertiesPersistString()
		{
			System.Xml.Linq.XElement bodyEl = PropertiesToXmlElement();
			if (bodyEl != null)
				return bodyEl.ToString();
			else
				return "";
		}

		// ====================================================================================
		// Explicitly build data fields out of the passed XML Element for the Filter properties
		public override void BuildFilterFromXElement(XElement xmlElement)
		{
			if (xmlElement == null)
				return;

			// Process the base class stuff first
			base.BuildFilterFromXElement(xmlElement);
		}

		// ====================================================================================
		// Explicitly build data fields and lookup tables from the passed XML Element
		public override void BuildFromXElement(XElement xmlElement)
		{
			if (xmlElement == null)
				return;

			// Process the base class stuff first
			base.BuildFromXElement(xmlElement);
		}

		// ====================================================================================
		// Explicitly build data fields and lookup tables from the passed XML Element
		public override void BuildPropertiesFromXElement(XElement xmlElement)
		{
			// Properly derived
			if (xmlElement == null)
				return;

			// First process base class properties
			base.BuildPropertiesFromXElement(xmlElement);

			// Process the local properties
			foreach (XAttribute attr in xmlElement.Attributes())
			{
				// Get the name of the attribute and its value
				string key = attr.Name.LocalName;
				string val = attr.Value;

				// Convert to strings, numbers, whatever...
				bool bVal = cysafen.Globals.StringToBool(val);
				// Both conversions run for every attribute, including base-class ones; only the
				// matching case uses the result, and unknown attributes are ignored.
				int nVal = cysafen.Globals.StringToLong(val);

				// Switch based on the mapped XML version of the known properties
				switch (key)
				{
					// Properties specific to this class (from XML properties string)
					//--------------------------------------------------------
					case PROP_WIPGROUPXML:
						// nWipGroup is stored without range checks; a value outside the
						// converter's six entries is kept as is.
						this.nWipGroup = nVal;
						break;
					case PROP_GROUPRECSXML:
						this.bGroupRecords = bVal;
						break;
					case PROP_TOTALSTOPXML:
						this.bTotalsAtTop = bVal;
						break;
					case PROP_TOTALSBOTXML:
						this.bTotalsAtBot = bVal;
						break;
					case PROP_FITCOLS100XML:
						this.bFitCols100Perc = bVal;
						break;
					case PROP_ALTROWCLRSXML:
						this.bAltRowColors = bVal;
						break;
				}
			}
		}

		// ====================================================================================
		// Explicitly build data fields out of the passed XML string for the Filter properties
		public override void BuildFilterFromPersistString(string sPersist)
		{
			// Simple bail outs
			if (string.IsNullOrEmpty(sPersist))
				return;

			// Convert from the XML string to an element and use that to parse
			try
			{
				// Process the base class stuff first
				base.BuildFilterFromPersistString(sPersist);

				// Get the element and its properties
				XElement xmlElement = XElement.Parse(sPersist);

				// Process subclass properties
				foreach (XAttribute attr in xmlElement.Attributes())
				{
					// Get the name of the attribute and its value
					string key = attr.Name.LocalName;
					string val = attr.Value;
					// Only SupplyDefaultDatesWhenNone is read here; the display settings are not
					// taken from a filter string.
					bool bVal = cysafen.Globals.StringToBool(attr.Value);

					// Switch based on the known property to set its value in the element
					switch (key)
					{
						case "SupplyDefaultDatesWhenNone":
							this.bSupplyDefaultDatesWhenNone = bVal;
							break;
					}
				}

				// This is a filter
				if (xmlElement.Name.LocalName == "Filter")
				{
					// Build the filter dictionary from the children in the XML element (if found)
					this.FilterDictionary = new System.Collections.Generic.Dictionary<string, string>();
					// Descendants searches all depths, so FilterDictionaryItem elements nested
					// below direct children are collected too.
					System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> childElems = xmlElement.Descendants("FilterDictionaryItem");

					// Process all the children looking for our filters
					if (childElems != null)
					{
						// Loop through each child element
						foreach (System.Xml.Linq.XElement childEl in childElems)
						{
							string filterKey = "";
							string filterVal = "";

							// Get the name and value attributes from the child element
							foreach (System.Xml.Linq.XAttribute childAttr in childEl.Attributes())
							{
								// Get the name of the attribute and its value
								string childKey = childAttr.Name.LocalName;
								string childVal = childAttr.Value;

								// Switch based on the known property to set its value in the element
								switch (childKey)
								{
									case "Key":
										filterKey = childVal;
										break;
									case "Value":
										filterVal = childVal;
										break;
								}
							}

							// Key must have been found however; value can be empty
							if (!string.IsNullOrEmpty(filterKey))
								this.FilterDictionary[filterKey] = filterVal;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Parse errors are swallowed; anything assigned before the failure, including
				// FilterDictionary, keeps the partial state.
				string sErr = ex.Message;
			}
		}

		// ===================================================================================
		// METHOD: BuildPropertiesFromJsonString: Takes the passed JSON formatted string
		// and attempts to set named properties within the class from the values parsed from
		// the JSON string
		public override void BuildPropertiesFromJsonString(string PropertiesJsonString)
		{
			// Simple bail outs
			if (string.IsNullOrEmpty(PropertiesJsonString))
				return;

			// Now call the base class which will parse properties from the element
			base.BuildPropertiesFromJsonString(PropertiesJsonString);

			// Obtain the top level properties in a dictionary (array objects too; need to extract them as lists)
			System.Collections.Generic.Dictionary<string, object> dProps = cysafen.Globals.ParseJSON(PropertiesJsonString);

			// Iterate through all the supported subclass properties
			foreach (string key in dProps.Keys)
			{
				// Simple bail outs
				if (string.IsNullOrEmpty(key))
					continue;
				// Keys are trimmed before matching, so " Group-records" still matches the XML
				// name.
				if (string.IsNullOrEmpty(key.Trim()))
					continue;

				// Extract the property and string values from the parsed JSON information
				string sKey = key.Trim();

				// Simple props will be strings, but handle also inside a List 
				string sVal = "";
				// A value that is neither a string nor a list (for example a number or bool parsed
				// by ParseJSON) leaves sVal empty, so the property is set from an empty string.
				List<object> lVal = dProps[key] as List<object>;
				string oVal = dProps[key] as string;

				// Convert as needed (off the top)
				if (oVal != null) sVal = oVal;
				// A JSON array contributes only its first element; an empty array gives an empty
				// value.
				if (lVal != null && lVal.Count > 0) sVal = lVal[0].ToString();

				// Avoid errors
				if (sVal == null) sVal = "";
				sVal = sVal.Trim();

				// Attempt to convert any strings to their useful types
				bool bVal = cysafen.Globals.StringToBool(sVal);
				int nVal = cysafen.Globals.StringToLong(sVal);

				// Switch based on the mapped XML version of the known properties
				switch (sKey)
				{
					// Properties specific to this class (from XML properties string)
					//--------------------------------------------------------
					case PROP_WIPGROUPXML:
						this.nWipGroup = nVal;
						break;
					case PROP_GROUPRECSXML:
						this.bGroupRecords = bVal;
						break;
					case PROP_TOTALSTOPXML:
						this.bTotalsAtTop = bVal;
						break;
					case PROP_TOTALSBOTXML:
						this.bTotalsAtBot = bVal;
						break;
					case PROP_FITCOLS100XML:
						this.bFitCols100Perc = bVal;
						break;
					case PROP_ALTROWCLRSXML:
						this.bAltRowColors = bVal;
						break;
				}
			}
		}

		// ===================================================================================
		// METHOD: SetPropertyValue: Sets the known property by the passed key value
		public override void SetPropertyValue(string sPropertyName, string sValue)
		{
			// Base class properties
			base.SetPropertyValue(sPropertyName, sValue);

			// Simple conversions
			bool bVal = cysafen.Globals.StringToBool(sValue);
			int nVal = cysafen.Globals.StringToLong(sValue);

			// Subclass properties (assumes display value if setting)
			switch (sPropertyName)
			{
				// Properties specific to this class (from XML properties string)
				//--------------------------------------------------------
				case PROP_WIPGROUP:
					this.nWipGroup = nVal;
					break;
				case PROP_GROUPRECS:
					this.bGroupRecords = bVal;
					break;
				case PROP_TOTALSTOP:
					this.bTotalsAtTop = bVal;
					break;
				case PROP_TOTALSBOT:
					this.bTotalsAtBot = bVal;
					break;
				case PROP_FITCOLS100:
					this.bFitCols100Perc = bVal;
					break;
				case PROP_ALTROWCLRS:
					this.bAltRowColors = bVal;
					break;
			}
		}

		// ===============================================================================================================
		// Returns a collection of properties for the designer window: Property name, ControlType, Options
		// allows us to specify how the value of this property will be changed and edited
		public override List<cysafen.ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
		{
			// Subclass descriptors are appended after the base ones; a null base list is replaced
			// by an empty one.
			List<cysafen.ContentPropertyDescriptor> oPropDesc = base.GetSettingsPropertyDescriptors();

			// Add to the base class
			if (oPropDesc == null)
				oPropDesc = new List<cysafen.ContentPropertyDescriptor>();

			//--------------------------------------------------------
			oPropDesc.Add(new cysafen.ContentPropertyDescriptor(this, PROP_WIPGROUP,
			new Attribute[] {
							new cysafen.CategorySorterAttribute("Display", 1, 10),
							new DescriptionAttribute("Grid or chart type"),
							new BrowsableAttribute(true),
							new cysafen.PropertyOrderAttribute(1),
							new System.ComponentModel.TypeConverterAttribute(typeof(wipdata.WIPGROUPConverter))
			}));

			//--------------------------------------------------------
			oPropDesc.Add(new cysafen.ContentPropertyDescriptor(this, PROP_GROUPRECS,
			new Attribute[] {
							new cysafen.CategorySorterAttribute("Grouping", 2, 10),
							new DescriptionAttribute("Display records in a hierarchy"),
							new BrowsableAttribute(true),
							new cysafen.PropertyOrderAttribute(1),
							new TypeConverterAttribute(typeof(cysafen.YesNoConverter))
			}));

			//--------------------------------------------------------
			oPropDesc.Add(new cysafen.ContentPropertyDescriptor(this, PROP_ALTROWCLRS,
				new Attribute[] {
							new cysafen.CategorySorterAttribute("Rows", 4, 10),
							new DescriptionAttribute("Alternate row colors for readability"),
							new BrowsableAttribute(true),
							new cysafen.PropertyOrderAttribute(4),
							new cysafen.ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(cysafen.YesNoConverter))
				}));

			// Totals at top and Totals at bottom are not offered in the designer, though they are
			// persisted and settable by name.
			oPropDesc.Add(new cysafen.ContentPropertyDescriptor(this, PROP_FITCOLS100,
				new Attribute[] {
							new cysafen.CategorySorterAttribute("Columns", 5, 10),
							new DescriptionAttribute("Auto-resize all columns to fit 100% of window space"),
							new BrowsableAttribute(true),
							new cysafen.PropertyOrderAttribute(5),
							new cysafen.ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(cysafen.YesNoConverter))
				}));

			return oPropDesc;
		}

		// ====================================================================
		// Converts property name to the list of choices possible for that property
		public System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
		{
			// Container
			ArrayList oArr = new ArrayList();

			// To be populated
			switch (sProperty)
			{
				case PROP_WIPGROUP:
					// Only Display type has a choice list; bAddAllOption and bAddNoneOption are
					// not used, and other properties get an empty collection.
					return ((new wipdata.WIPGROUPConverter()).GetStandardValues());
				default:
					return (new System.ComponentModel.TypeConverter.StandardValuesCollection(oArr));
			}
		}

		// ===================================================================================
		public void BuildDisplayColumnsFromLayoutString(string LayoutString)
		{
			// Columns is created lazily so a layout string can be applied before any columns
			// exist.
			if (Columns == null)
				Columns = new cysafen.GridColumns();
			Columns.BuildDisplayColumnsFromCsvLayoutString(GlobalVars, LayoutString);
		}

		// ===================================================================================
		public string GetDbColumnCsvLayoutString()
		{
			// With no columns yet, an empty layout string is returned rather than null.
			if (Columns == null)
				return "";
			else
				return Columns.GetDbColumnCsvLayoutString();
		}

	}

}
