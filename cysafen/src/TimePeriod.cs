/*
 * Describes one time period for display in a property grid: a date range, a total value checked
 * against a nominal value, and lists of item guids and names. TimePeriod builds a fresh set of
 * TimePeriodPropertyDescriptor objects keyed by column name. Each descriptor reads and writes
 * through its TimePeriod using that key, so the component argument the grid passes is ignored.
 * TimePeriodObjectWrapper implements ICustomTypeDescriptor so a grid sees only those descriptors.
 * They are first narrowed to an optional subset of names and then to descriptors whose kind is not
 * excluded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Linq;

namespace cysafen {
	[TypeConverter(typeof(PropertySorter))]
	public class TimePeriod {
		/// <summary>
		/// Must be non-null with a non-null UserLogin, as the constructor enforces; it is later
		/// passed to BaseDisplayOptions and to the SQL date-string builders.
		/// </summary>
		public GlobalVars GlobalVars;
		public string sLabel = "";
		public string sAltValueText = "";
		public DateTime StartDate;
		public DateTime EndDate;
		public double dTotalValue;
		/// <summary>
		/// GetBarColor treats any value above 10000 here as if there were no nominal value.
		/// </summary>
		public double dNominalValue = 40;
		public double dNominalPerUser = 40;
		public string sValueFormat = "F2";
		public bool bBefore;
		public bool bAfter;
		public bool bVisible = true;
		/// <summary>
		/// Guids.Count is what the "Items" property reports; Names feeds GetToolTip.
		/// </summary>
		public ArrayList Guids = new ArrayList();
		public ArrayList Names = new ArrayList();
		public ArrayList RecordTables = new ArrayList();

		public TimePeriod( GlobalVars gv ) {
			if( gv == null ) {
				throw (new Exception("TimePeriod ctor GlobalVars is null"));
			}
			if( gv.UserLogin == null ) {
				throw (new Exception("TimePeriod ctor GlobalVars.UserLogin is null"));
			}
			GlobalVars = gv;
		}

		/// <summary>
		/// Colors the bar by how far dTotalValue is from the nominal value, with a 10% inclusive
		/// tolerance. With nominal 40: a total of 43 gives variance 0.075, which is green; 50 gives
		/// 0.25 above, the over color; 30 gives 0.25 below, the under color. A nominal of 0 or
		/// less, or above 10000, gives the uncertain color.
		/// </summary>
		public Color GetBarColor() {
			Color colZeroCert = Color.FromArgb( 0,128,0);
			Color colOver = Color.FromArgb(255,128,128);
			Color colUnder = Color.FromArgb(255,255,128);
			Color colUncert = Color.FromArgb(192,192,220);
			
			double nomValue = dNominalValue;
			
			if( nomValue> 10000 ) {
				nomValue=0;
			}
			
			var delta = dTotalValue-nomValue;
			double variance = 0;
			if( nomValue > 0 ) {
				variance = Math.Abs(delta)/nomValue;
			}
			
			Color color = variance <= 0.1 ? colZeroCert : (delta > 0 ? colOver : colUnder);
			
			// Needed because variance stays 0 when there is no nominal value, which would
			// otherwise select the green color.
			if( nomValue <= 0 ) {
				color = colUncert;
			}
			
			return color;
		}

		/// <summary>
		/// Joins names, each followed by sSep, so the result ends with a separator and is empty
		/// when Names is empty. Once the 21st name (index 20) is added, "..." and a separator are
		/// appended and the loop stops, even if no more names follow.
		/// </summary>
		public string GetToolTip( string sSep ) {
			string sToolTip="";
			for( int i = 0 ; i < Names.Count;i++ ) {
				string sName = (string)Names[i];
				sToolTip += sName;
				sToolTip += sSep;
				if( i >= 20 ) {
					sToolTip += "...";
					sToolTip += sSep;
					break;
				}
			}
			return sToolTip;
		}

		public string GetImageName() {
			return Images.CALENDAR_ENABLED;
		}

		public string GetDisplayName() {
			return sLabel;
		}

		/// <summary>
		/// ToShortDateString formats with the current culture.
		/// </summary>
		public string GetDisplayDesc() {
			return ("Items by time: "+
					StartDate.ToShortDateString()+" - "+
					EndDate.ToShortDateString());
		}

		/// <summary>
		/// These single-argument forms are the ones descriptors call; each builds a new
		/// BaseDisplayOptions from GlobalVars and forwards it.
		/// </summary>
		public virtual object GetPropertyObjectValue( string sDbColumn ) {
			BaseDisplayOptions opts = new BaseDisplayOptions(GlobalVars);
			return GetPropertyObjectValue(opts,sDbColumn);
		}
		public virtual void SetPropertyObjectValue( string sDbColumn, object obj ) {
			BaseDisplayOptions opts = new BaseDisplayOptions(GlobalVars);
			SetPropertyObjectValue(opts,sDbColumn,obj);
		}
		/// <summary>
		/// Maps a column key to its value. "TotalValue_Property" returns a string, e.g. 12.5 with
		/// "F2" gives "12.50", so the descriptor reports string as its type. Unknown keys give
		/// null.
		/// </summary>
		public virtual object GetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sProperty ) {
			switch( sProperty ){
			case "Start":
				return StartDate;
			case "End":
				return EndDate;
			case "TotalValue_Property":
				return dTotalValue.ToString(sValueFormat);
			case "Items":
				return Guids.Count;
			default:
				return null;
			}
		}
		/// <summary>
		/// Does nothing in this class, so descriptor writes are discarded unless a subclass
		/// overrides it.
		/// </summary>
		public virtual void SetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sProperty, object obj ) {
		}
		public virtual TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices( string sDbColumn, bool bAddAllOption, bool bAddNoneOption ) {
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(new ArrayList());
		}
		/// <summary>
		/// Every column is read-only in this class.
		/// </summary>
		public virtual bool GetPropertyReadOnly( string sDbColumn ) {
			return true;
		}
		/// <summary>
		/// A null or empty list returns every descriptor. Otherwise a descriptor is kept if the
		/// list holds either its column key or its display name. For example, "Total value" and
		/// "TotalValue_Property" both select the total. The original order is kept.
		/// </summary>
		public virtual List<TimePeriodPropertyDescriptor> GetPropertyDescriptors( ArrayList IncludePropertyNames ) {
			List<TimePeriodPropertyDescriptor> AllPropertyDescriptors = GetPropertyDescriptors();
			if( IncludePropertyNames == null || IncludePropertyNames.Count==0 ) {
				return AllPropertyDescriptors;
			}
			List<TimePeriodPropertyDescriptor> SubsetPropertyDescriptors = new List<TimePeriodPropertyDescriptor>();
			foreach( TimePeriodPropertyDescriptor item in AllPropertyDescriptors ) {
				if( (IncludePropertyNames.IndexOf(item.sDbColumn) >= 0) || (IncludePropertyNames.IndexOf(item.sProperty) >= 0) ) {
					SubsetPropertyDescriptors.Add(item);
				}
			}
			return SubsetPropertyDescriptors;
		}
		/// <summary>
		/// A descriptor is dropped only if it carries a PropertyKindFilterListAttribute whose
		/// HasFilter matches. Descriptors without that attribute, such as the four built below, are
		/// always kept.
		/// </summary>
		public virtual List<TimePeriodPropertyDescriptor> ExcludePropertiesByKind( List<TimePeriodPropertyDescriptor> List, ArrayList ExcludePropertyKinds ) {
			if( ExcludePropertyKinds == null || ExcludePropertyKinds.Count==0 ) {
				return List;
			}
			List<TimePeriodPropertyDescriptor> FilteredList = new List<TimePeriodPropertyDescriptor>();
			foreach( TimePeriodPropertyDescriptor item in List ) {
				PropertyKindFilterListAttribute attr = item.Attributes.OfType<PropertyKindFilterListAttribute>().FirstOrDefault();
				if( attr != null && attr.HasFilter(ExcludePropertyKinds) ) {
				} else {
					FilteredList.Add(item);
				}
			}
			return FilteredList;
		}
		//------------------------
		//utility functions below
		//------------------------

		public List<TimePeriodPropertyDescriptor> GetPropertyDescriptors() {
			// Builds a new list on each call, so callers can filter it without side effects. The
			// second argument is the display name used by the subset filter and ByFieldName. The
			// third is the key passed to GetPropertyObjectValue.
			List<TimePeriodPropertyDescriptor> AllPropertyDescriptors = new List<TimePeriodPropertyDescriptor>();

			AllPropertyDescriptors.Add(new TimePeriodPropertyDescriptor(this,"Start","Start",new Attribute[]{
				new CategorySorterAttribute("Dates",1,4),
				new DescriptionAttribute("First date of the time period"),
				new BrowsableAttribute(true),
				new ReadOnlyAttribute(true),
				new PropertyOrderAttribute(1)
			}));
			AllPropertyDescriptors.Add(new TimePeriodPropertyDescriptor(this,"End","End",new Attribute[]{
				new CategorySorterAttribute("Dates",1,4),
				new DescriptionAttribute("Last date of the time period"),
				new BrowsableAttribute(true),
				new ReadOnlyAttribute(true),
				new PropertyOrderAttribute(2)
			}));
			AllPropertyDescriptors.Add(new TimePeriodPropertyDescriptor(this,"Total value","TotalValue_Property",new Attribute[]{
				new CategorySorterAttribute("Value",2,4),
				new DescriptionAttribute("Total in this time period"),
				new BrowsableAttribute(true),
				new ReadOnlyAttribute(true),
				new PropertyOrderAttribute(1)
			}));
			AllPropertyDescriptors.Add(new TimePeriodPropertyDescriptor(this,"Items","Items",new Attribute[]{
				new CategorySorterAttribute("Items",3,4),
				new DescriptionAttribute("Number of items in this time period"),
				new BrowsableAttribute(true),
				new ReadOnlyAttribute(true),
				new PropertyOrderAttribute(1)
			}));

			return AllPropertyDescriptors;
		}
	}

	/// <summary>
	/// Tied to one TimePeriod instance; the component arguments of the PropertyDescriptor overrides
	/// are not used.
	/// </summary>
	public class TimePeriodPropertyDescriptor : PropertyDescriptor {
		public TimePeriod TimePeriod;
		public bool bAutoSave = false;
		public string sProperty = "";
		public string sDbColumn = "";

		/// <summary>
		/// Leaves sProperty empty, so subset filtering can match this descriptor only by sDbColumn.
		/// </summary>
		public TimePeriodPropertyDescriptor(TimePeriod period, string DbColumn, MemberDescriptor descr) : base(descr) {
			TimePeriod = period;
			sDbColumn = DbColumn;
		}
		public TimePeriodPropertyDescriptor(TimePeriod period, string name, string DbColumn, Attribute[] attrs) : base(name, attrs) {
			TimePeriod = period;
			sProperty = name;
			sDbColumn = DbColumn;
		}
		public TimePeriodPropertyDescriptor(TimePeriod period, string name, string DbColumn, MemberDescriptor descr, Attribute[] attrs) : base(descr, attrs) {
			TimePeriod = period;
			sProperty = name;
			sDbColumn = DbColumn;
		}
		/// <summary>
		/// Returns the property's own type rather than the TimePeriod type.
		/// </summary>
		public override Type ComponentType {
			get { return PropertyType; }
		}
		/// <summary>
		/// With no period or no column, the property reports as writable even though SetValue would
		/// then do nothing.
		/// </summary>
		public override bool IsReadOnly {
			get {
				if( TimePeriod == null ) {
					return false;
				}
				if( string.IsNullOrEmpty(sDbColumn) ) {
					return false;
				}
				return TimePeriod.GetPropertyReadOnly(sDbColumn);
			}
		}
		/// <summary>
		/// Inferred from the current value: "Start" gives DateTime, "Items" gives int, and the
		/// total gives string. A null value falls back to a PropertyTypeAttribute, then to string.
		/// </summary>
		public override Type PropertyType {
			get {
				if( TimePeriod == null ) {
					return typeof(string);
				}
				if( string.IsNullOrEmpty(sDbColumn) ) {
					return typeof(string);
				}
				object obj = TimePeriod.GetPropertyObjectValue(sDbColumn);
				if( obj == null || obj is DBNull ) {
					//get type from attribute
					PropertyTypeAttribute attr = Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
					if( attr != null ) {
						return attr.PropertyType;
					}
					return typeof(string);
				}
				return obj.GetType();
			}
		}
		public override bool CanResetValue(object component) {
			return false;
		}
		/// <summary>
		/// A null value is replaced by a new instance of the PropertyTypeAttribute type.
		/// Activator.CreateInstance needs that type to be a value type or to have a public
		/// parameterless constructor.
		/// </summary>
		public override object GetValue(object component) {
			if( TimePeriod == null ) {
				return null;
			}
			if( string.IsNullOrEmpty(sDbColumn) ) {
				return null;
			}
			object obj = TimePeriod.GetPropertyObjectValue(sDbColumn);
			if( obj == null || obj is DBNull ) {
				//construct type from attribute
				PropertyTypeAttribute attr = Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
				if( attr != null ) {
					obj= Activator.CreateInstance(attr.PropertyType);
				}
			}
			return obj;
		}
		public override void ResetValue(object component) {
		}
		public override void SetValue(object component, object value) {
			if( TimePeriod == null ) {
				return;
			}
			if( string.IsNullOrEmpty(sDbColumn) ) {
				return;
			}
			TimePeriod.SetPropertyObjectValue(sDbColumn,value);
		}
		/// <summary>
		/// Returning false means the grid treats no value as changed from its default.
		/// </summary>
		public override bool ShouldSerializeValue(object component) {
			return false;
		}
		public string GetStringValue() {
			// Passing null is fine because GetValue ignores the component.
			object val = GetValue(null);
			if( val != null ) {
				return val.ToString();
			} else {
				return "";
			}
		}
		/// <summary>
		/// A DateTime is formatted directly. Any other value is round-tripped through its string
		/// form and yields "" if Globals.IsValidDate rejects it.
		/// </summary>
		public string GetSqlDateOnlyStringValue() {
			object val = GetValue(null);
			if( val == null ) {
				return "";
			}
			if( val is DateTime ) {
				return Globals.BuildSQLQueryDateString(TimePeriod.GlobalVars,(DateTime)val,true);
			}
			string str = val.ToString();
			if( !Globals.IsValidDate(str) ) {
				return "";
			}
			DateTime tm = Globals.StringToDateTime(str);
			return Globals.BuildSQLQueryDateString(TimePeriod.GlobalVars,tm,true);
		}
		/// <summary>
		/// Same flow as GetSqlDateOnlyStringValue but formats date and time.
		/// </summary>
		public string GetSqlDateTimeStringValue() {
			object val = GetValue(null);
			if( val == null ) {
				return "";
			}
			if( val is DateTime ) {
				return Globals.BuildSQLQueryDateTimeString(TimePeriod.GlobalVars,(DateTime)val,true);
			}
			string str = val.ToString();
			if( !Globals.IsValidDate(str) ) {
				return "";
			}
			DateTime tm = Globals.StringToDateTime(str);
			return Globals.BuildSQLQueryDateTimeString(TimePeriod.GlobalVars,tm,true);
		}
		public string GetDbColumn() {
			return sDbColumn;
		}
		//------------------------
		//utility functions below
		//------------------------
		static public Predicate<TimePeriodPropertyDescriptor> ByFieldName( string sName ) {
			return delegate ( TimePeriodPropertyDescriptor pd ) {
				return (pd.Name == sName);
			};
		}
		static public Predicate<TimePeriodPropertyDescriptor> ByDbName( string sName ) {
			return delegate ( TimePeriodPropertyDescriptor pd ) {
				return (pd.sDbColumn == sName);
			};
		}
		public TypeConverter.StandardValuesCollection GetDropdownListChoices( bool bAddAllOption, bool bAddNoneOption ) {
			if( (TimePeriod != null) && (!string.IsNullOrEmpty(sDbColumn)) ) {
				return TimePeriod.GetPropertyComboBoxListChoices(sDbColumn,bAddAllOption,bAddNoneOption);
			}
			// Without a period or column, an empty choice list is returned instead of null.
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(new List<string>());
		}
		static public AttributeCollection AppendAttributeCollection( AttributeCollection existing, params Attribute[] newAttrs ) {
			return new AttributeCollection(AppendAttributes(existing,newAttrs));
		}
		/// <summary>
		/// Merges attributes by TypeId. Each new attribute replaces the first existing one with the
		/// same TypeId, or is appended, and the array is then trimmed. Example: existing
		/// {Description, ReadOnly} plus new {ReadOnly, Browsable} gives sum length 4. ReadOnly is
		/// replaced at index 1 and Browsable goes to index 2, so currentLength 3 is copied out. A
		/// null array counts as empty, but a null element throws.
		/// </summary>
		static public Attribute[] AppendAttributes( AttributeCollection existing, params Attribute[] newAttrs ) {
			Attribute[] added,
			sum;
			if( existing == null ) {
				throw new ArgumentNullException("existing");
			}
			if( newAttrs == null ) {
				newAttrs = new Attribute[]{};
			}
			sum = new Attribute[existing.Count + newAttrs.Length];
			// copy existing and look for replacements
			int currentLength = existing.Count;
			// copy collection into 'sum', which will
			// be an oversized array of attributes.
			existing.CopyTo(sum,0);
			for( int i = 0 ; i < newAttrs.Length ; i++ ) {
				if( newAttrs[i] == null ) {
					throw new ArgumentNullException("newAttrs");
				}
				bool found = false;
				// Only the original entries are searched, so two new attributes with the same
				// TypeId are both appended.
				for( int j = 0 ; j < existing.Count ; j++ ) {
					if( sum[j].TypeId.Equals(newAttrs[i].TypeId) ) {
						// Override existing attribute.
						found = true;
						sum[j] = newAttrs[i];
						break;
					}
				}
				// Add this attribute to the added array.
				if( !found ) {
					sum[currentLength++] = newAttrs[i];
				}
			}
			// Now check to see if our added array
			// is the exact size we need.
			if( (currentLength) < sum.Length ) {
				// No, allocate and return a correctly sized
				// return array.
				added = new Attribute[currentLength];
				Array.Copy(sum,0,added,0,currentLength);
			} else {
				added = sum;
			}
			return added;
		}
	}

	[TypeConverter(typeof(PropertySorter))]
	public class TimePeriodObjectWrapper : ICustomTypeDescriptor {
		public TimePeriod TimePeriod;
		public string Text = "Click to edit...";
		public ArrayList PropertyDescriptorSubset;
		/// <summary>
		/// Has no constructor parameter; set the field directly to exclude kinds.
		/// </summary>
		public ArrayList PropertyDescriptorExcludeKinds;
		public TimePeriodObjectWrapper( TimePeriod obj ) : base() {
			TimePeriod = obj;
		}
		public TimePeriodObjectWrapper( TimePeriod obj, ArrayList SelectPropertyDescriptorSubset ) : base() {
			TimePeriod = obj;
			PropertyDescriptorSubset = SelectPropertyDescriptorSubset;
		}
		/// <summary>
		/// Returns null when there is no period.
		/// </summary>
		public List<TimePeriodPropertyDescriptor> GetPropertyDescriptors() {
			if( TimePeriod != null ) {
				List<TimePeriodPropertyDescriptor> FilteredDescriptors = TimePeriod.GetPropertyDescriptors(PropertyDescriptorSubset);
				FilteredDescriptors = TimePeriod.ExcludePropertiesByKind(FilteredDescriptors,PropertyDescriptorExcludeKinds);
				return FilteredDescriptors;
			} else {
				return null;
			}
		}
		/// <summary>
		/// The attribute filter from the grid is ignored; only the subset and exclusion lists
		/// apply.
		/// </summary>
		public PropertyDescriptorCollection GetProperties( Attribute[] attributes ) {
			return GetProperties();
		}
		public PropertyDescriptorCollection GetProperties() {
			List<TimePeriodPropertyDescriptor> FilteredDescriptors = TimePeriod.GetPropertyDescriptors(PropertyDescriptorSubset);
			FilteredDescriptors = TimePeriod.ExcludePropertiesByKind(FilteredDescriptors,PropertyDescriptorExcludeKinds);
			TimePeriodPropertyDescriptor[] descrs = FilteredDescriptors.ToArray();
			// The true argument makes the returned collection read-only.
			return new PropertyDescriptorCollection(descrs,true);
		}
		/// <summary>
		/// These pass noCustomTypeDesc as true, so TypeDescriptor describes the wrapper's own type
		/// without calling back into this ICustomTypeDescriptor implementation.
		/// </summary>
		public AttributeCollection GetAttributes() {
			return TypeDescriptor.GetAttributes(this,true);
		}
		public string GetClassName() {
			return TypeDescriptor.GetClassName(this,true);
		}
		public string GetComponentName() {
			return TypeDescriptor.GetComponentName(this,true);
		}
		public TypeConverter GetConverter() {
			return TypeDescriptor.GetConverter(this,true);
		}
		public EventDescriptor GetDefaultEvent() {
			return TypeDescriptor.GetDefaultEvent(this,true);
		}
		public PropertyDescriptor GetDefaultProperty() {
			return TypeDescriptor.GetDefaultProperty(this,true);
		}
		public object GetEditor( Type editorBaseType ) {
			return TypeDescriptor.GetEditor(this,editorBaseType,true);
		}
		public EventDescriptorCollection GetEvents( Attribute[] attributes ) {
			return TypeDescriptor.GetEvents(this,attributes,true);
		}
		public EventDescriptorCollection GetEvents() {
			return TypeDescriptor.GetEvents(this,true);
		}
		/// <summary>
		/// Returning the wrapper as owner is harmless because the descriptors ignore the component
		/// they are given.
		/// </summary>
		public object GetPropertyOwner( PropertyDescriptor pd ) {
			return this;
		}
		public override string ToString() {
			return Text;
		}
	}
}
