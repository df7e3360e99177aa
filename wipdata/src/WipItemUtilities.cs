using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using cysafen;
using wipdata;

namespace wipdata
{
    // ---------------------------------------------------------------------------
	// wrapper object to allow creation of your own custom PropertyGrid or DataGridView dynamic properties 
	// ---------------------------------------------------------------------------
	[TypeConverter(typeof(PropertySorter))]
	public class WipItemObjectWrapper : ICustomTypeDescriptor
	{
		// this holds the actual data used by the wipdata class WipItem
		public WipItem WipItem;

		// which properties are to be included ? If null, include everything
		public ArrayList PropertyDescriptorSubset;

		//  which property KINDS are to be excluded ?
		public ArrayList PropertyDescriptorExcludeKinds;

		// description of what this class is
		public string Text = "Click to edit...";
		
		public WipItemObjectWrapper (WipItem obj)
		{
			this.WipItem = obj;
		}

		public WipItemObjectWrapper (WipItem obj, ArrayList SelectPropertyDescriptorSubset)
		{
			this.WipItem = obj;
			this.PropertyDescriptorSubset = SelectPropertyDescriptorSubset;
		}

		//get a list of PropertyDescriptors we will be using here
		public List<WipItemPropertyDescriptor> GetPropertyDescriptors ()
		{
			// Returns null when no item is set; GetProperties below has no such check and needs
			// WipItem to be set.
			if(this.WipItem != null)
			{
				//get ALL properties
				List<WipItemPropertyDescriptor> pdList = this.WipItem.GetPropertyDescriptors(this.PropertyDescriptorSubset);

				//now, get rid of those we don't want
				pdList = this.WipItem.ExcludePropertiesByKind(pdList, this.PropertyDescriptorExcludeKinds);

				return pdList;
			}

			return null;
		}
		
		//--ICustomTypeDescriptor impl
		public PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
		{
			return GetProperties();
		}

		public PropertyDescriptorCollection GetProperties()
		{
			// The subset is applied first and the excluded kinds are removed afterwards; a null
			// subset includes every property.
			List<WipItemPropertyDescriptor> pdList = this.WipItem.GetPropertyDescriptors(this.PropertyDescriptorSubset);

			//now, get rid of those we don't want
			pdList = this.WipItem.ExcludePropertiesByKind(pdList, this.PropertyDescriptorExcludeKinds);

			PropertyDescriptor[] propArray = pdList.ToArray();	// convert to array
			// The collection is created read-only, so callers cannot add or remove descriptors
			// from it.
			return new PropertyDescriptorCollection(propArray, true);
		}
		
		public AttributeCollection GetAttributes()     {return TypeDescriptor.GetAttributes(this, true);}
		public string GetClassName()                   {return TypeDescriptor.GetClassName(this, true);}
		public string GetComponentName()               {return TypeDescriptor.GetComponentName(this, true);}
		public TypeConverter GetConverter()            {return TypeDescriptor.GetConverter(this, true);}
		public EventDescriptor GetDefaultEvent()       {return TypeDescriptor.GetDefaultEvent(this, true);}
		public PropertyDescriptor GetDefaultProperty() {return TypeDescriptor.GetDefaultProperty(this, true);}
		public object GetEditor(System.Type editorBaseType) 	{return TypeDescriptor.GetEditor(this, editorBaseType, true);}
		public EventDescriptorCollection GetEvents() {return TypeDescriptor.GetEvents(this, true);}
		public EventDescriptorCollection GetEvents(System.Attribute[] attributes) {return TypeDescriptor.GetEvents(this, attributes, true);}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			// The wrapper itself is the owner, since the descriptors read and write through their
			// own WipItem reference and not through the component.
			return this;
		}
			
		//--overrides.
		public override string ToString() 
		{ 
			// The grid shows this text as the collapsed value of the object.
			return Text; 
		}
	}


	// ---------------------------------------------------------------------------
	//custom PropertyDescriptor class to be used by our WipItem
	public class WipItemPropertyDescriptor : PropertyDescriptor
	{
		// the wipdata class being queried
		public WipItem WipItem;

		public bool bAutoSave = false;				// should this attribute's updates be saved automatically
		public string sProperty = "";				// name of property, relevant if more than one row of data is represented
		public string sDbColumn = "";
		
		//--------
		public WipItemPropertyDescriptor (WipItem Item, string DbColumn, MemberDescriptor descr) : base(descr)
		{
			this.WipItem = Item;
			this.sDbColumn = DbColumn;
		}

		//--------
		public WipItemPropertyDescriptor(WipItem Item, string name, string DbColumn, System.Attribute[] attrs) : base(name, attrs)
		{
			this.WipItem = Item;
			this.sProperty = name;
			this.sDbColumn = DbColumn;
		}

		//--------
		public WipItemPropertyDescriptor(WipItem Item, string name, string DbColumn, MemberDescriptor descr, System.Attribute[] attrs) : base(descr, attrs)
		{
			this.WipItem = Item;
			this.sProperty = name;
			this.sDbColumn = DbColumn;
		}

		//--overrides.
		public override System.Type ComponentType
		{
			get
			{
				// ComponentType returns the property type rather than the owning component type.
				return PropertyType;
			}
		}

		//--------
		public override bool IsReadOnly
		{
			get
			{
				// With no item or no column there is nothing to protect, so the property is
				// reported as editable; SetValue then ignores writes.
				if(this.WipItem == null)
				{
					return false;
				}

				if(string.IsNullOrEmpty(this.sDbColumn))
				{
					return false;
				}

				return this.WipItem.GetPropertyReadOnly(this.sDbColumn);

			}
		}

		//--------
		public override System.Type PropertyType
		{
			get
			{
				if(this.WipItem == null)
				{
					return typeof(string);
				}

				if(string.IsNullOrEmpty(this.sDbColumn))
				{
					return typeof(string);
				}

				object value = this.WipItem.GetPropertyObjectValue(this.sDbColumn);
				if(value == null || value is System.DBNull)
				{
					// if the value isn't initialized yet, let's see if we can figure out its type from the attributes.
					PropertyTypeAttribute PropertyTypeAttr = Enumerable.FirstOrDefault(Enumerable.OfType<PropertyTypeAttribute>(this.Attributes));
					// Without a PropertyTypeAttribute an unset field is reported as string, so its
					// type can change once a value of another type is stored.
					if(PropertyTypeAttr != null)
					{
						return PropertyTypeAttr.PropertyType;
					}
					else
					{
						return typeof(string);
					}
				}

				// The type follows the stored value, so the same descriptor may report different
				// types over time.
				return value.GetType();
			}
		}

		//--------
		public override bool CanResetValue(object component)
		{
			// Reset is not supported, which matches the empty ResetValue below.
			return false;
		}
		
		//--------
		public override object GetValue(object component)
		{
			if (this.WipItem == null)
			{
				return null;
			}

			if (string.IsNullOrEmpty(this.sDbColumn))
			{
				return null;
			}

			object value = this.WipItem.GetPropertyObjectValue(this.sDbColumn);
			
			// if the value isn't initialized yet, let's see if we can figure out its type from the attributes.
			if(value == null || value is System.DBNull)
			{
				PropertyTypeAttribute PropertyTypeAttr = Enumerable.FirstOrDefault(Enumerable.OfType<PropertyTypeAttribute>(this.Attributes));
				if (PropertyTypeAttr != null)
				{
					// An unset value is replaced by a default instance of the declared type so
					// editors get a typed value; string, which has no parameterless constructor,
					// becomes an empty string.
					value = PropertyTypeAttr.PropertyType == typeof(string) ? "" : System.Activator.CreateInstance(PropertyTypeAttr.PropertyType);
				}
			}

			return value;
		}
		
		//--------
		public override void ResetValue(object component)
		{
		
		}
		
		//--------
		public override void SetValue(object component, object value)
		{
			// Writes without an item or column are dropped silently rather than raising an error.
			if ((this.WipItem == null) || (string.IsNullOrEmpty(this.sDbColumn)))
			{
				return;
			}

			this.WipItem.SetPropertyObjectValue(this.sDbColumn, value);
		}
		
		//--------
		public override bool ShouldSerializeValue(object component)
		{
			// Returning false keeps designers from treating any value as changed for
			// serialization.
			return false;
		}
		
		//used in the binding
		public string GetStringValue()
		{
			// GetValue ignores its component argument, so null is passed here; a null value
			// becomes an empty string.
			object ovalue = GetValue(null);
			if (ovalue != null)
			{
				return ovalue.ToString();
			}
			return "";
		}

		// get the sql friendly date string value only. Normally used in the binding by data sources
		public string GetSqlDateOnlyStringValue()
		{
			object ovalue = GetValue(null);

			if (ovalue == null)
			{
				return "";
			}

			if (ovalue is System.DateTime)
			{
				// The final true argument is passed in both the DateTime and parsed-string paths,
				// so both produce the same format.
				return cysafen.Globals.BuildSQLQueryDateString(this.WipItem.WipData.GlobalVars, (System.DateTime)ovalue, true);
			}

			string ovalueString = ovalue.ToString();
			// Non-DateTime values are accepted only if their text parses as a date; anything else
			// yields an empty string, as does null.
			if (Globals.IsValidDate(ovalueString) == false)
			{
				return "";
			}

			System.DateTime ovalueDateTime = Globals.StringToDateTime(ovalueString);
			return cysafen.Globals.BuildSQLQueryDateString(this.WipItem.WipData.GlobalVars, ovalueDateTime, true);
		}

		// get the sql friendly date and time string value. Normally used in the binding by data sources
		public string GetSqlDateTimeStringValue()
		{
			object ovalue = GetValue(null);

			if (ovalue == null)
			{
				return "";
			}

			if (ovalue is System.DateTime)
			{
				// Same handling as GetSqlDateOnlyStringValue, but the time part is kept.
				return cysafen.Globals.BuildSQLQueryDateTimeString(this.WipItem.WipData.GlobalVars, (System.DateTime)ovalue, true);
			}

			string ovalueString = ovalue.ToString();
			if (Globals.IsValidDate(ovalueString) == false)
			{
				return "";
			}

			System.DateTime ovalueDateTime = Globals.StringToDateTime(ovalueString);
			return cysafen.Globals.BuildSQLQueryDateTimeString(this.WipItem.WipData.GlobalVars, ovalueDateTime, true);
		}


		//--------
		public string GetDbColumn()
		{
			return this.sDbColumn;
		}

		public static System.Predicate<WipItemPropertyDescriptor> ByFieldName(string sName)
		{
			return pd => pd.Name == sName;
		}

		public static System.Predicate<WipItemPropertyDescriptor> ByDbName(string sName)
		{
			return pd => pd.sDbColumn == sName;
		}



		/// <summary>
		/// Get possible choices as a list of strings. Can be injected into a DataGridViewComboBoxColumn as a DataSource
		/// </summary>		
		public System.ComponentModel.TypeConverter.StandardValuesCollection GetDropdownListChoices(bool bAddAllOption, bool bAddNoneOption)
		{
			if (this.WipItem != null)
			{
				if (string.IsNullOrEmpty(this.sDbColumn) == false)
				{
					return this.WipItem.GetPropertyComboBoxListChoices(this.sDbColumn, bAddAllOption, bAddNoneOption);
				}
			}

			// in case of empty list, return empty list instead of null
			List<string> sl = new List<string>();
			// An empty collection is returned instead of null so it can be bound as a DataSource
			// without a null check.
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(sl);
		}

		//--------
		public static AttributeCollection AppendAttributeCollection(AttributeCollection existing, params System.Attribute[] newAttrs)
		{
			return new AttributeCollection(AppendAttributes(existing, newAttrs));
		}

		//--------
		public static System.Attribute[] AppendAttributes(AttributeCollection existing, params System.Attribute[] newAttrs)
		{
			// Perform sanity checks on parameters. 
			if (existing == null)
			{
				// A null collection is rejected up front because CopyTo and Count below would
				// otherwise fail with a less specific error.
				throw new System.ArgumentNullException("existing");
			}

			// temporarily overriden
			newAttrs = new System.Attribute[] { };

			System.Attribute[] arrayRet, arrayNew = new System.Attribute[existing.Count + newAttrs.Length];
			int indexLast = existing.Count;
			existing.CopyTo(arrayNew, 0);
			for (int i = 0; i < newAttrs.Length; i++)
			{
				if (newAttrs[i] == null)
				{
					throw new System.ArgumentNullException("newAttrs");
				}
				bool found = false;
				for (int j = 0; j < existing.Count; j++)
				{
					if (arrayNew[j].TypeId.Equals(newAttrs[i].TypeId))
					{
						found = true;
						// An attribute whose TypeId matches one already present replaces it in
						// place instead of being added, so each attribute type appears at most
						// once.
						arrayNew[j] = newAttrs[i]; // Replace
						break;
					}
				}
				if (!found)
				{
					arrayNew[indexLast++] = newAttrs[i];
				}
			}
			// The array was sized for the worst case of no replacements; when replacements left
			// trailing slots unused it is trimmed to the filled length.
			if (indexLast < arrayNew.Length)
			{
				arrayRet = new System.Attribute[indexLast];
				System.Array.Copy(arrayNew, 0, arrayRet, 0, indexLast);
			}
			else
			{
				arrayRet = arrayNew;
			}

			return arrayRet;
		}
	}
}
