/*
 * Exposes one database column of a WipItem as a PropertyDescriptor, so component-model consumers
 * can read, write and type that column through the standard descriptor API. Every read and write
 * goes to the WipItem by column name, and the component argument callers pass is ignored. When the
 * stored value is null or DBNull, a PropertyTypeAttribute in the descriptor's attributes supplies
 * the type and a default value. Further helpers render the value as plain or SQL date text through
 * Globals, build search predicates for lists of descriptors, and merge attribute arrays so that
 * new attributes replace existing ones with the same TypeId.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

using cysafen;


namespace wipdata
{
	/// <summary>
	/// Property descriptor for a single property of a WipItem object, backed by a database column.
	/// These property objects can also get and set their property's values through the WipItem.
	/// 
	/// See https://www.codeproject.com/Articles/19436/IDataErrorInfo-Validation-Pattern-with-a-Custom-Ty
	/// </summary>
	public class WipItemPropertyDescriptor : PropertyDescriptor
	{
		public WipItem WipItem = null;				// object to which this property belongs
		/// <summary>
		/// Stays empty when the first constructor is used; that one takes its name from the
		/// MemberDescriptor instead.
		/// </summary>
		public string sProperty = "";				// name of property
		public string sDbColumn = "";				// database column name for property
		public bool bAutoSave = false;  // is this a field which automatically saves itself to the db?

		/// <summary>
		/// Constructor
		/// </summary>
		public WipItemPropertyDescriptor(WipItem Item, string DbColumn, MemberDescriptor descr)
			: base(descr)
		{
			this.WipItem = Item;
			sDbColumn = DbColumn;
		}
		public WipItemPropertyDescriptor(WipItem Item, string name, string DbColumn, Attribute[] attrs)
			: base(name, attrs)
		{
			this.WipItem = Item;
			sProperty = name;
			sDbColumn = DbColumn;
		}
		public WipItemPropertyDescriptor(WipItem Item, string name, string DbColumn, MemberDescriptor descr, Attribute[] attrs)
			: base(descr, attrs)
		{
			this.WipItem = Item;
			sProperty = name;
			sDbColumn = DbColumn;
		}

		/// <summary>
		/// Reports the same type as PropertyType, so it follows the column's current value.
		/// </summary>
		public override Type ComponentType
		{
			get { return PropertyType; }
		}

		/// <summary>
		/// Without an item or column name the descriptor reports writable; otherwise the WipItem
		/// decides for each column.
		/// </summary>
		public override bool IsReadOnly
		{
			get {
				if (this.WipItem == null)
					return false;

				if (String.IsNullOrEmpty(sDbColumn))
					return false;

				bool bValue = this.WipItem.GetPropertyReadOnly(sDbColumn);
				return bValue;
			}
		}

		/// <summary>
		/// The type is taken from the current runtime value, so it can change as the value changes:
		/// a boxed int reports Int32, and DBNull with a DateTime PropertyTypeAttribute reports
		/// DateTime. With no attribute, the fallback is string.
		/// </summary>
		public override Type PropertyType
		{
			get {
				if (this.WipItem == null)
					return typeof(string);
				if (String.IsNullOrEmpty(sDbColumn))
					return typeof(string);
				var value = this.WipItem.GetPropertyObjectValue(sDbColumn);
				if (value == null || value is DBNull)
				{
					//try to get the type from the attribute
					var typeAccessor = this.Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
					if (typeAccessor != null)
						return typeAccessor.PropertyType;
					else
						return typeof(string);
				}
				else {
					Type type = value.GetType();
					return type;
				}
			}
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		/// <summary>
		/// For null or DBNull with a PropertyTypeAttribute, a string type yields "" and other types
		/// a default instance (int gives 0). Without the attribute, null or DBNull is returned
		/// unchanged.
		/// </summary>
		public override object GetValue(object component)
		{
			if (this.WipItem == null)
				return null;
			if (String.IsNullOrEmpty(sDbColumn))
				return null;
			var value = this.WipItem.GetPropertyObjectValue(sDbColumn);
			if(value == null || value is DBNull)
			{
				//try to get the type from the attribute
				var typeAccessor = this.Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
				if (typeAccessor != null)
					value = typeAccessor.PropertyType == typeof(string) ? "" : Activator.CreateInstance(typeAccessor.PropertyType);
			}
			return value; 
		}

		public override void ResetValue(object component)
		{
			//Have to implement.  Just do nothing.
		}

		/// <summary>
		/// The value is passed to the WipItem as given; with no item or column the call does
		/// nothing.
		/// </summary>
		public override void SetValue(Object component, Object value)
		{
			if (this.WipItem == null)
				return;
			if (String.IsNullOrEmpty(sDbColumn))
				return;

			this.WipItem.SetPropertyObjectValue( sDbColumn, value);
		}

		/// <summary>
		/// Together with CanResetValue returning false, this means the value is never reset or
		/// serialized through the descriptor.
		/// </summary>
		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}

		/// <summary>
		/// Null becomes "", and DBNull also gives "" through its ToString.
		/// </summary>
		public string GetStringValue()
		{
			var value = GetValue(null);
			if (value != null)
				return value.ToString();
			else
				return "";
		}

		/// <summary>
		/// A DateTime is formatted directly; any other value is read as text, and text that
		/// Globals.IsValidDate rejects gives "".
		/// </summary>
		public string GetSqlDateOnlyStringValue()
		{
			var value = GetValue(null);
			if (value == null)
				return "";
			else if (value is DateTime)
				return Globals.BuildSQLQueryDateString(this.WipItem.WipData.GlobalVars, (DateTime)value, true );
			else
			{
				var sTest = value.ToString();
				if (!Globals.IsValidDate(sTest))
					return "";
				var dateVal = Globals.StringToDateTime(sTest);

				return Globals.BuildSQLQueryDateString(this.WipItem.WipData.GlobalVars, dateVal, true);
			}
		}

		/// <summary>
		/// Same flow as GetSqlDateOnlyStringValue, but it builds a date-time string instead of a
		/// date-only one.
		/// </summary>
		public string GetSqlDateTimeStringValue()
		{
			var value = GetValue(null);
			if (value == null)
				return "";
			else if (value is DateTime)
				return Globals.BuildSQLQueryDateTimeString(this.WipItem.WipData.GlobalVars, (DateTime)value, true);
			else
			{
				var sTest = value.ToString();
				if (!Globals.IsValidDate(sTest))
					return "";
				var dateVal = Globals.StringToDateTime(sTest);

				return Globals.BuildSQLQueryDateTimeString(this.WipItem.WipData.GlobalVars, dateVal, true);
			}
		}

		public string GetDbColumn()
		{
			return sDbColumn;
		}

		/// <summary>
		/// Matches Name from the base MemberDescriptor, not sProperty, for use with list searches
		/// such as Find.
		/// </summary>
		public static Predicate<WipItemPropertyDescriptor> ByFieldName(string sName)
		{
			return delegate (WipItemPropertyDescriptor pd)
			{
				return (pd.Name == sName);
			};
		}
		/// <summary>
		/// Exact, case-sensitive comparison against the column name.
		/// </summary>
		public static Predicate<WipItemPropertyDescriptor> ByDbName(string sName)
		{
			return delegate (WipItemPropertyDescriptor pd)
			{
				return (pd.sDbColumn == sName);
			};
		}

		/// <summary>
		/// Callers always receive a collection; without an item or column it is empty, and the All
		/// and None flags are not applied.
		/// </summary>
		public TypeConverter.StandardValuesCollection GetDropdownListChoices( bool bAddAllOption, bool bAddNoneOption )
		{
			if (this.WipItem != null && !String.IsNullOrEmpty(sDbColumn))
				return this.WipItem.GetPropertyComboBoxListChoices( sDbColumn, bAddAllOption, bAddNoneOption );
			else
			{
				List<string> emptyChoice = new List<string>();
				return new TypeConverter.StandardValuesCollection(emptyChoice);
			}
		}

		public static AttributeCollection AppendAttributeCollection(AttributeCollection existing,
				params Attribute[] newAttrs)
		{
			return new AttributeCollection(AppendAttributes(existing, newAttrs));
		}

		/// <summary>
		/// Example: existing [A,B] with new [B2,C], where B2 shares B's TypeId, gives [A,B2,C].
		/// Only the original slots are searched, so two new attributes sharing a TypeId are both
		/// appended.
		/// </summary>
		public static Attribute[] AppendAttributes(AttributeCollection existing,
															params Attribute[] newAttrs)
		{
			if (existing == null)
			{
				throw new ArgumentNullException("existing");
			}
			if (newAttrs == null)
				newAttrs = new Attribute[0];

			Attribute[] updated;
			Attribute[] finalAttributes = new Attribute[existing.Count + newAttrs.Length];

			int i = existing.Count;
			existing.CopyTo(finalAttributes, 0);
			for (int k = 0; k < newAttrs.Length; k++)
			{
				if (newAttrs[k] == null)
				{
					// Throws after earlier new attributes have already been placed in the working
					// array.
					throw new ArgumentNullException("newAttrs");
				}

				bool found = false;
				for (int j = 0; j < existing.Count; j++)
				{
					if (finalAttributes[j].TypeId.Equals(newAttrs[k].TypeId))
					{
						found = true;
						finalAttributes[j] = newAttrs[k];
						break;
					}
				}
				if (!found)
				{
					finalAttributes[i++] = newAttrs[k];
				}
			}

			// Trims the unused tail left behind by replacements, e.g. a 4-slot array holding 3
			// attributes.
			if (i < finalAttributes.Length)
			{
				updated = new Attribute[i];
				Array.Copy(finalAttributes, 0, updated, 0, i);
			}
			else
			{
				updated = finalAttributes;
			}
			return updated;
		}

	}
}
