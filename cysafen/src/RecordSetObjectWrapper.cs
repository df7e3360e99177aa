/*
 * Exposes the columns of a BaseDataSet record to property grids and other data-bound UI through
 * the ComponentModel type-descriptor system. RecordSetObjectWrapper answers property requests by
 * asking its record set for RecordsetPropertyDescriptor objects, optionally narrowed to a subset
 * and stripped of excluded kinds, and passes every other descriptor request to the default
 * TypeDescriptor metadata. Each descriptor maps a display property to a database column and reads,
 * types and writes the value through the record set, saving after each edit while bAutoSave is
 * set. Small attribute classes carry per-property display and typing hints that the descriptor
 * reads back. ResAllocationSet is one concrete record set: it wires OleDb select, insert, update
 * and delete commands for the ResAllocation table and offers filtered queries that refill it and
 * return the row count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using cysafen;

namespace cysafen {

//Allow a dataset edit or list view for a single bound view object
[TypeConverter(typeof(PropertySorter))]
public class RecordSetObjectWrapper : ICustomTypeDescriptor
{
   /// <summary>
   /// Record set whose columns become the wrapper's properties. GetPropertyDescriptors returns null
   /// while it is null, but GetProperties uses it without a check, so it must be set before the
   /// wrapper is bound.
   /// </summary>
   public BaseDataSet RecordSet;
   /// <summary>
   /// Optional subset handed to the record set when descriptors are built; the single-argument
   /// constructor leaves it null.
   /// </summary>
   public ArrayList PropertyDescriptorSubset;
   /// <summary>
   /// Kinds handed to ExcludePropertiesByKind to drop properties from the list; no constructor sets
   /// it, so callers assign it after construction when needed.
   /// </summary>
   public ArrayList PropertyDescriptorExcludeKinds;
   /// <summary>
   /// Returned by ToString, so this is the text shown wherever the wrapper is displayed as a
   /// string.
   /// </summary>
   public string Text="Click to edit...";

   public RecordSetObjectWrapper (BaseDataSet obj)
   {
      RecordSet = obj;
   }

   public RecordSetObjectWrapper(BaseDataSet obj, ArrayList SelectPropertyDescriptorSubset)
   {
      RecordSet = obj;
      PropertyDescriptorSubset = SelectPropertyDescriptorSubset;
   }

   /// <summary>
   /// Builds the list in two steps, first asking the record set for the selected subset and then
   /// removing excluded kinds, and returns null when no record set is attached.
   /// </summary>
   public List<RecordsetPropertyDescriptor> GetPropertyDescriptors ()
   {
      if (RecordSet != null) {
         List<RecordsetPropertyDescriptor> Properties = RecordSet.GetPropertyDescriptors (PropertyDescriptorSubset);
         Properties = RecordSet.ExcludePropertiesByKind (Properties, PropertyDescriptorExcludeKinds);
         return Properties;
      }
      return null;
   }

   /// <summary>
   /// Attribute filters are ignored; every call yields the same subset-and-exclusion list as the
   /// parameterless overload.
   /// </summary>
   public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
   {
       return GetProperties();
   }

   /// <summary>
   /// Repeats the two-step build of GetPropertyDescriptors and wraps the result as read-only (the
   /// true argument), so callers cannot add or remove descriptors in the returned collection.
   /// </summary>
   public PropertyDescriptorCollection GetProperties()
   {
      List<RecordsetPropertyDescriptor> Properties = RecordSet.GetPropertyDescriptors (PropertyDescriptorSubset);
      Properties = RecordSet.ExcludePropertiesByKind (Properties, PropertyDescriptorExcludeKinds);
      PropertyDescriptor[] newProps = Properties.ToArray();
      return new PropertyDescriptorCollection(newProps,true);
   }

   /// <summary>
   /// This member and the ones below pass the wrapper to TypeDescriptor with noCustomTypeDesc set
   /// to true, which returns the plain reflected metadata of this class instead of calling back
   /// into this ICustomTypeDescriptor implementation and recursing.
   /// </summary>
   public AttributeCollection GetAttributes()
   {
      return TypeDescriptor.GetAttributes(this, true);
   }

   public string GetClassName()
   {
      return TypeDescriptor.GetClassName(this, true);
   }

   public string GetComponentName()
   {
      return TypeDescriptor.GetComponentName(this, true);
   }

   public TypeConverter GetConverter()
   {
      return TypeDescriptor.GetConverter(this, true);
   }

   public EventDescriptor GetDefaultEvent()
   {
      return TypeDescriptor.GetDefaultEvent(this, true);
   }

   public PropertyDescriptor GetDefaultProperty()
   {
      return TypeDescriptor.GetDefaultProperty(this, true);
   }

   public object GetEditor(Type editorBaseType)
   {
       return TypeDescriptor.GetEditor(this, editorBaseType, true);
   }

   public EventDescriptorCollection GetEvents(Attribute[] attributes)
   {
      return TypeDescriptor.GetEvents(this, attributes, true);
   }

   public EventDescriptorCollection GetEvents()
   {
      return TypeDescriptor.GetEvents(this, true);
   }

   /// <summary>
   /// Returning the wrapper makes it the component handed to each descriptor's GetValue and
   /// SetValue; RecordsetPropertyDescriptor ignores that argument and works on its own Recordset.
   /// </summary>
   public object GetPropertyOwner(PropertyDescriptor pd)
   {
      return this;
   }

   public override string ToString()
   {
      return Text;
   }
}

//Support one or more recordsort edit views for multiple recordsets including bound views
//Each table is a sub view there is one object view wrapper class for each
public class RecordSetPropertyGroup
{
   public BaseDataSet      RecordSet;
   /// <summary>
   /// Built from the same record set and subset; its PropertyDescriptorExcludeKinds starts null, so
   /// no kinds are excluded unless a caller sets them later.
   /// </summary>
   public RecordSetObjectWrapper Wrapper;
   /// <summary>
   /// Returned by ToString as the group's display text.
   /// </summary>
   public string Text="Click to edit...";

   public RecordSetPropertyGroup (BaseDataSet obj, ArrayList SelectPropertyDescriptorSubset)
   {
      RecordSet = obj;
      Wrapper = new RecordSetObjectWrapper(obj, SelectPropertyDescriptorSubset);
   }

   public override string ToString ()
   {
      return Text;
   }
}

//This class exposes one table property in a recordset for dynamic binding to a property grid or other UI
//different subset of properties can be binding by associating each one with a table view
//this object allow both bound and unbound views to be attached to the same record at the same time

public class RecordsetPropertyDescriptor : PropertyDescriptor
{
   /// <summary>
   /// Record set holding the column. While it is null, values read as null, the type reads as
   /// string, the property is editable and writes are ignored.
   /// </summary>
   public BaseDataSet   Recordset;
   /// <summary>
   /// Display name used by PropertiesToString and FindPropertyByName; only the constructors that
   /// take a name set it, so the MemberDescriptor-only constructor leaves it empty.
   /// </summary>
   public string        sProperty = "";
   /// <summary>
   /// Column key handed to the record set for reads, writes, read-only checks and dropdown choices;
   /// an empty value makes the descriptor inert in the same way as a null record set.
   /// </summary>
   public string        sDbColumn = "";
   /// <summary>
   /// When true, each SetValue is followed by a save of the whole record set.
   /// </summary>
   public bool          bAutoSave=true;

   // The category count CategorySorterAttribute pads to, by kind of property list. Both use the
   // full 15 places, so their categories sort together and "Values" (15 of 15) comes last.
   public enum CategoryTypeEnum
   {
      RELATIONSHIP = 15,
      VALUES = 15
   }

   /// <summary>
   /// Takes name and attributes from an existing descriptor; sProperty stays empty here.
   /// </summary>
   public RecordsetPropertyDescriptor (BaseDataSet Record, string DbColumn, MemberDescriptor descr) : base(descr)
   {
      Recordset = Record;
      sDbColumn=DbColumn;
   }

   /// <summary>
   /// Uses name both as the MemberDescriptor name and as sProperty.
   /// </summary>
   public RecordsetPropertyDescriptor (BaseDataSet Record, string name, string DbColumn, params Attribute[] attrs) : base(name, attrs)
   {
      Recordset = Record;
      sProperty = name;
      sDbColumn=DbColumn;
   }

   /// <summary>
   /// Takes the name from descr and combines descr's attributes with attrs, then stores name
   /// separately as sProperty.
   /// </summary>
   public RecordsetPropertyDescriptor(BaseDataSet Record, string name, string DbColumn, MemberDescriptor descr, Attribute[] attrs) : base(descr, attrs)
   {
      Recordset = Record;
      sProperty = name;
      sDbColumn=DbColumn;
   }

   /// <summary>
   /// Reports the value's own type rather than the wrapper or record set type, so ComponentType
   /// changes with the stored value just as PropertyType does.
   /// </summary>
   public override Type ComponentType
   {
      get { return PropertyType; }
   }

   /// <summary>
   /// An explicit ReadOnlyAttribute decides in both directions: ReadOnly(false) makes the column
   /// editable even where the record set would lock it; only without the attribute does the record
   /// set decide per column.
   /// </summary>
   public override bool IsReadOnly
   {
      get {
         // Respect explicit [ReadOnly(true)] attribute
         ReadOnlyAttribute ro = Attributes.OfType<ReadOnlyAttribute>().FirstOrDefault();
         if (ro != null) {
            return ro.IsReadOnly;
         }
         // Fall back to recordset logic for non-explicitly-readonly properties
         if (Recordset == null) {
            return false;
         }
         if (string.IsNullOrEmpty(sDbColumn)) {
            return false;
         }
         return Recordset.GetPropertyReadOnly(sDbColumn);
      }
   }

   /// <summary>
   /// Derives the type from the current value: a stored double reports typeof(double), while null
   /// or DBNull falls back to a PropertyTypeAttribute or string. The reported type can therefore
   /// change as the record's value changes.
   /// </summary>
   public override Type PropertyType
   {
      get {
         if (Recordset == null) {
            return typeof(string);
         }
         if (string.IsNullOrEmpty(sDbColumn)) {
            return typeof(string);
         }
         object val=Recordset.GetPropertyObjectValue(sDbColumn);
         if (val == null || val is DBNull)
         {
             // If there's a PropertyTypeAttribute, return that type
             PropertyTypeAttribute propTypeAttr = Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
             if (propTypeAttr != null)
             {
                 return propTypeAttr.PropertyType;
             }
             // Otherwise fall back to string
             return typeof(string);
         }
         return val.GetType();
      }
   }

   /// <summary>
   /// Reset and serialization are turned off for these properties: CanResetValue and
   /// ShouldSerializeValue return false and ResetValue does nothing.
   /// </summary>
   public override bool CanResetValue(object component)
   {
      return false;
   }

   /// <summary>
   /// The component argument is ignored and the value is always read from Recordset by column name,
   /// which is why the helper methods below can pass null.
   /// </summary>
   public override object GetValue(object component)
   {
      if (Recordset == null) {
         return null;
      }
      if (string.IsNullOrEmpty(sDbColumn)) {
         return null;
      }
      object v=Recordset.GetPropertyObjectValue(sDbColumn);
      // Handle DBNull (SQL NULL) - create default value based on PropertyTypeAttribute
      if (v == null || v is DBNull)
      {
         // Check if there's a PropertyTypeAttribute that tells us what type to create
         PropertyTypeAttribute propTypeAttr = Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
         if (propTypeAttr != null)
         {
            // Create a default instance of the specified type
            Type targetType = propTypeAttr.PropertyType;
            // Replaces the NULL with a new object built from the attribute type's full name and
            // the record set's GlobalVars; with no attribute the null or DBNull is returned as
            // read.
            v = Globals.CreateObjectFromTypeWithGlobalVars(targetType.ToString(), Recordset.GlobalVars);
         }
      }
      return v;
   }

   public override void ResetValue(object component)
   {
   }

   /// <summary>
   /// Writes through the record set by column. With bAutoSave false the value is only set in the
   /// record set and saving is left to the caller.
   /// </summary>
   public override void SetValue(object component, object value)
   {
      if (Recordset == null) {
         return;
      }
      if (String.IsNullOrEmpty(sDbColumn)) {
         return;
      }
      Recordset.SetPropertyObjectValue(sDbColumn, value);
      if (bAutoSave) {
         // The hint is assigned before Update so the save sees it.
         Recordset.sHistoryHint="PR";
         Recordset.Update();
      }
   }

   public override bool ShouldSerializeValue(object component)
   {
      return false;
   }

   /// <summary>
   /// Null becomes an empty string; DBNull also yields an empty string because DBNull's ToString
   /// returns one.
   /// </summary>
   public string GetStringValue()
   {
      object v=GetValue(null);
      if (v!= null) {
         return v.ToString();
      }
      return "";
   }

   /// <summary>
   /// Produces a date-only SQL literal: a DateTime is used directly, any other value must pass
   /// IsValidDate as text and is parsed with StringToDateTime. Null or unparsable values yield an
   /// empty string, so callers can tell a missing date from a real one before building a query.
   /// </summary>
   public string GetSqlDateOnlyStringValue()
   {
      object v=GetValue(null);
      if (v==null) {
         return "";
      }
      if (v is DateTime) {
         return Globals.BuildSQLQueryDateString(Recordset.GlobalVars, (DateTime)v, true);
      }
      string sValue = v.ToString();
      if (!Globals.IsValidDate(sValue)) {
         return "";
      }
      DateTime dv = Globals.StringToDateTime(sValue);
      return Globals.BuildSQLQueryDateString(Recordset.GlobalVars, dv, true);
   }

   /// <summary>
   /// Same path as GetSqlDateOnlyStringValue, but the literal keeps the time of day through
   /// BuildSQLQueryDateTimeString.
   /// </summary>
   public string GetSqlDateTimeStringValue()
   {
      object v=GetValue(null);
      if (v==null) {
         return "";
      }
      if (v is DateTime) {
         return Globals.BuildSQLQueryDateTimeString(Recordset.GlobalVars, (DateTime)v, true);
      }
      string sValue = v.ToString();
      if (!Globals.IsValidDate(sValue)) {
         return "";
      }
      DateTime dv = Globals.StringToDateTime(sValue);
      return Globals.BuildSQLQueryDateTimeString(Recordset.GlobalVars, dv, true);
   }

   public string GetDbColumn()
   {
      return sDbColumn;
   }

   /// <summary>
   /// Returns the record set as a plain object, or null when none is attached.
   /// </summary>
   public object GetObject()
   {
      return Recordset;
   }

   public Type GetObjectType()
   {
      if (Recordset != null) {
         return Recordset.GetType();
      }
      return null;
   }

   /// <summary>
   /// Predicates for List.Find and similar calls. This one compares the descriptor Name exactly and
   /// case-sensitively, whereas FindPropertyByName trims the input and compares sProperty
   /// case-insensitively.
   /// </summary>
   public static Predicate<RecordsetPropertyDescriptor> ByFieldName(string sName)
   {
      return pd => pd.Name == sName;
   }

   /// <summary>
   /// Compares sDbColumn exactly and case-sensitively, unlike FindPropertyByDbColumn.
   /// </summary>
   public static Predicate<RecordsetPropertyDescriptor> ByDbName(string sName)
   {
      return pd => pd.sDbColumn == sName;
   }



   /// <summary>
   /// Virtual so subclasses can supply their own choices; without a record set or column it returns
   /// an empty collection rather than null, so callers can enumerate the result directly.
   /// </summary>
   public virtual TypeConverter.StandardValuesCollection GetDropdownListChoices (bool bAddAllOption, bool bAddNoneOption) {
      if (Recordset != null && !String.IsNullOrEmpty(sDbColumn)) {
         return Recordset.GetPropertyComboBoxListChoices (sDbColumn, bAddAllOption, bAddNoneOption);
      }
      return new TypeConverter.StandardValuesCollection(new List<string>());
   }


   /// <summary>
   /// Wraps the array from AppendAttributes in a new AttributeCollection.
   /// </summary>
   public static AttributeCollection AppendAttributeCollection (AttributeCollection existing, params Attribute[] newAttrs)
   {
      return new AttributeCollection(RecordsetPropertyDescriptor.AppendAttributes(existing, newAttrs));
   }

   /// <summary>
   /// Throws ArgumentNullException for a null existing collection. Because newAttrs is replaced by
   /// an empty array straight away, the merge loop below does not run and the result is a new array
   /// holding existing's attributes in their order, whatever the caller passes.
   /// </summary>
   public static Attribute[] AppendAttributes(AttributeCollection existing, params Attribute[] newAttrs)
   {
      if (existing == null) {
         throw new ArgumentNullException("existing");
      }

      //! force no attribues to be appended
      newAttrs = new Attribute[0];

      Attribute[] attributes;
      // Sized for the case of no duplicates; e.g. 3 existing and 2 new attributes where one new
      // one replaces an existing type leaves newIndex at 4 in a 5-slot array, trimmed to 4 below.
      Attribute[] array = new Attribute[existing.Count + newAttrs.Length];
      int newIndex = existing.Count;
      existing.CopyTo(array, 0);
      //replace duplicates in place
      for (int index = 0; index < newAttrs.Length; index++) {
         if (newAttrs[index] == null) {
            throw new ArgumentNullException("newAttrs");
         }

         //never duplicate attributes
         bool match = false;
         for (int index2 = 0; index2 < existing.Count; index2++) {
            // Matching is by TypeId, so a new attribute overwrites the existing one of the same
            // type in its original position instead of being appended.
            if (array[index2].TypeId.Equals(newAttrs[index].TypeId)) {
               match = true;
               array[index2] = newAttrs[index];
               break;
            }
         }

         if (!match) {
            array[newIndex++] = newAttrs[index];
         }
      }

      // Trims the unused tail left by replacements; with no replacements the full array is
      // returned as it is.
      if (newIndex < array.Length)
      {
         attributes = new Attribute[newIndex];
         Array.Copy(array, 0, attributes, 0, newIndex);
         return attributes;
      }

      attributes = array;
      return attributes;
   }

   /// <summary>
   /// Joins the sProperty names sorted with the default string comparer, putting sSep between them;
   /// e.g. names B and A with ", " give "A, B". An empty list returns an empty string.
   /// </summary>
   public static string  PropertiesToString (List<RecordsetPropertyDescriptor> Properties, string sSep)
   {
      string sResult="";
      List<string> snames=new List<string>();
      foreach (RecordsetPropertyDescriptor p in Properties) {
         snames.Add(p.sProperty);
      }
      snames.Sort();
      foreach (string n in snames) {
         if (!String.IsNullOrEmpty(sResult)) {
            sResult+=sSep;
         }
         sResult+=n;
      }
      return sResult;
   }

   /// <summary>
   /// Trims the search name but not the stored names and compares case-insensitively; null or empty
   /// input returns null without scanning, and the first match wins when names repeat.
   /// </summary>
   public static RecordsetPropertyDescriptor FindPropertyByName(List<RecordsetPropertyDescriptor> Properties, string sProperty)
   {
      if (String.IsNullOrEmpty(sProperty)) {
         return null;
      }
      foreach (RecordsetPropertyDescriptor p in Properties) {
         if (String.Compare(sProperty.Trim(), p.sProperty, true) == 0) {
            return p;
         }
      }
      return null;
   }

   /// <summary>
   /// Compares case-insensitively without trimming; the first matching descriptor wins and null is
   /// returned when none matches.
   /// </summary>
   public static RecordsetPropertyDescriptor FindPropertyByDbColumn(List<RecordsetPropertyDescriptor> Properties, string sDbColumn)
   {
      foreach (RecordsetPropertyDescriptor p in Properties) {
         if (String.Compare(sDbColumn, p.sDbColumn, true) == 0) {
            return p;
         }
      }
      return null;
   }

   /// <summary>
   /// Resolves a display name to its column through FindPropertyByName, returning an empty string
   /// rather than null when nothing matches.
   /// </summary>
   public static string FindDbColumnByPropertyName (List<RecordsetPropertyDescriptor> Properties, string sProperty)
   {
      RecordsetPropertyDescriptor pd = FindPropertyByName(Properties, sProperty);
      if (pd != null) {
         return pd.sDbColumn;
      }
      return "";
   }

   /// <summary>
   /// Returns an empty string rather than null when no record set is attached.
   /// </summary>
   public string GetRecordsetTableName()
   {
      if (Recordset != null) {
         return Recordset.sDbTable;
      }
      return "";
   }

   /// <summary>
   /// Returns an empty string rather than null when no record set is attached.
   /// </summary>
   public string GetRecordsetGuid()
   {
      if (Recordset != null) {
         return Recordset.GetGUID ();
      }
      return "";
   }

   //is this a Y/N property
   public bool IsYesNo
   {
      // True for a bool-typed value, or when the TypeConverterAttribute's type name contains
      // YesNoConverter's full name; Contains is used because ConverterTypeName usually holds an
      // assembly-qualified name that starts with the full type name. Since PropertyType follows
      // the stored value, a NULL bool column counts only through the converter attribute or a
      // PropertyTypeAttribute.
      get {
            Type propType = PropertyType;
            if (propType == typeof(bool) || propType == typeof(bool)) {
                return true;
            }
            TypeConverterAttribute tca = Attributes.OfType<TypeConverterAttribute>().FirstOrDefault();
            if (tca != null)
            {
                string sname = tca.ConverterTypeName;
                string sname2 = typeof(YesNoConverter).ToString();
                return sname.Contains(sname2);
            }
            return false;
      }
   }

   //use this format string for double fields
   public string DoubleFormatString
   {
      // Takes the format from FormattedDoubleFormatString when present; the fallback F2 gives two
      // decimals, e.g. 3.14159 formats as 3.14.
      get {
         FormattedDoubleFormatString fdfs = Attributes.OfType<FormattedDoubleFormatString>().FirstOrDefault();
         if (fdfs!= null) {
            return fdfs.FormatString;
         }
         return "F2";
      }
   }
}

//Format string for double value that will be formatted for output
[AttributeUsage(AttributeTargets.Property)]
class FormattedDoubleFormatString : Attribute
{
    /// <summary>
    /// Set once by the constructor; the setter is private, so the format cannot change after the
    /// attribute is built.
    /// </summary>
    public string FormatString { get; private set; }
    public FormattedDoubleFormatString(string formatString)
    {
        FormatString = formatString;
    }
}

//Attribute so we can change the actual data type that underlies a property
public class PropertyTypeAttribute : Attribute {
    /// <summary>
    /// Read by PropertyType and GetValue only when the stored value is null or DBNull; a non-null
    /// value's runtime type always takes precedence.
    /// </summary>
    public Type PropertyType;
   public PropertyTypeAttribute(Type Type)
   {
      PropertyType = Type;
   }
}

//Filterable lists of which properties are ok to show in the listing
public class PropertyKindFilterListAttribute :Attribute
{
    public ArrayList FilterProperties = new ArrayList();
    public PropertyKindFilterListAttribute (ArrayList Filters)
    {
        FilterProperties = Filters;
    }
    /// <summary>
    /// An empty kind, or a null or empty filter list, counts as a match, so an attribute with no
    /// filters passes every kind; otherwise the kind must appear in the list, found by IndexOf and
    /// so by case-sensitive string equality.
    /// </summary>
    public bool HasFilter (string sFilter)
    {
        if (String.IsNullOrEmpty(sFilter)) {
            return true;
        }
        if (FilterProperties == null) {
            return true;
        }
        if (FilterProperties.Count == 0) {
            return true;
        }
        return (FilterProperties.IndexOf (sFilter) >= 0);
    }
    /// <summary>
    /// True if any kind matches; an empty FilterKinds list returns false even though a single empty
    /// kind string would return true. Every element must be a string or the foreach cast throws.
    /// </summary>
    public bool HasFilter (ArrayList FilterKinds )
    {
        foreach (string sFilterKind in  FilterKinds) {
            if (HasFilter (sFilterKind)) {
                return true;
            }
        }
        return false;
    }
}

//Pixels width to make a property display column in the data grid
public class PropertyWidthAttribute : Attribute
{
    /// <summary>
    /// Column width in pixels, stored as given with no range check.
    /// </summary>
    public int nWidth;

    public PropertyWidthAttribute(int w)
    {
        nWidth = w;
    }


}

//Horizontal column alignment for data grid views
public class ColumnHorzAlignAttribute: Attribute
{
    /// <summary>
    /// Alignment code stored as given; its meaning is left to the grid code that reads it.
    /// </summary>
    public int hAlign { get; set; }
    public ColumnHorzAlignAttribute(int align) {
        hAlign=align;
    }
}

//Column total type for data grid views
public class ColumnTotalTypeAttribute: Attribute
{
    /// <summary>
    /// Each constructor sets only one of the two properties, so TotalType keeps its default value
    /// when built from a property name, and sRecordsetProperty stays null when built from a total
    /// type.
    /// </summary>
    public GridColumn.GRID_TOTAL TotalType { get; set; }
    public string sRecordsetProperty { get; set; }
    public ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL type) {
        TotalType = type;
    }
    public ColumnTotalTypeAttribute(string propertyname) {
        sRecordsetProperty=propertyname;
    }

}


//Explicitly define the type of value that can be entered into  column without parsing it.
//Even if the underlying type is supported sometimes we need to force it to the right type.
public class ColumnValueTypeAttribute: Attribute
{
    /// <summary>
    /// Type the column's values are forced to, stored as given.
    /// </summary>
    public Type ValueType { get; set; }
    public ColumnValueTypeAttribute(Type type) {
        ValueType=type;
    }
}



//Property descriptor for barcode defaults
public class BarcodeDefaultsPropertyDescriptor:RecordsetPropertyDescriptor
{
   /// <summary>
   /// Each constructor forwards its arguments unchanged to the matching base constructor; the class
   /// adds no behavior of its own.
   /// </summary>
   public BarcodeDefaultsPropertyDescriptor (BaseDataSet Record, string DbColumn, MemberDescriptor descr) : base (Record, DbColumn, descr)
   {
   }

   public BarcodeDefaultsPropertyDescriptor (BaseDataSet Record, string name, string DbColumn, Attribute[] attrs) : base (Record, name, DbColumn, attrs)
   {
   }

   public BarcodeDefaultsPropertyDescriptor(BaseDataSet Record, string name, string DbColumn, MemberDescriptor descr, Attribute[] attrs) : base(Record, name, DbColumn, descr, attrs)
   {
   }
}



/// <summary>
/// Holds a record set together with a column name and a prefix; it has no logic of its own.
/// </summary>
public class RelatedEntityBinding {
   public BaseDataSet EntitySet;
   public string sFkColumn;
   public string sPrefix;
}
}


namespace cysafen {

/// <summary>
/// Record set bound to the ResAllocation table; the constructor wires the adapter's commands, and
/// each Query method replaces SelectCommand and refills the set.
/// </summary>
public class ResAllocationSet: BaseDataSet
{
   //----------- SUPPORT -------------------------

   //constructor
   public ResAllocationSet(GlobalVars gv) : base(gv)
   {
      //set the table name this recordset object is connected to
      sDbTable = "ResAllocation";

      // Default query loads every row ordered by PeriodStart; each Query method below replaces
      // SelectCommand, so this one applies only until the first of them runs.
      SelectCommand = new System.Data.OleDb.OleDbCommand ("SELECT * FROM ResAllocation ORDER BY PeriodStart");
      SelectCommand.Connection=Connection;
      SelectCommand.CommandTimeout = 30;
      DataAdapter.SelectCommand=SelectCommand;
      // OleDb parameters are positional, so the order of the Parameters.Add calls must match the ?
      // markers: the ten SET values, then GUID for the WHERE clause. The last constructor argument
      // names the source column the adapter copies from each changed row.
      UpdateCommand = new System.Data.OleDb.OleDbCommand ("UPDATE ResAllocation SET Modified = ?, PeriodStart = ?, PeriodEnd = ?, PeriodLabel = ?, UserID = ?, ProjectID = ?, ValueType = ?, ActualValue = ?, NominalValue = ?, NominalValuePerUser = ? WHERE (GUID = ?)");
      UpdateCommand.Connection=Connection;
      UpdateCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("Modified",  System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
      UpdateCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("PeriodStart",  System.Data.OleDb.OleDbType.DBTimeStamp, 8, "PeriodStart"));
      UpdateCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("PeriodEnd",  System.Data.OleDb.OleDbType.DBTimeStamp, 8, "PeriodEnd"));
      UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("PeriodLabel",  System.Data.OleDb.OleDbType.VarWChar, 255, "PeriodLabel"));
      UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID",  System.Data.OleDb.OleDbType.VarWChar, 255, "UserID"));
      UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectID",  System.Data.OleDb.OleDbType.VarWChar, 255, "ProjectID"));
      UpdateCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("ValueType",  System.Data.OleDb.OleDbType.Integer, 4, "ValueType"));
      UpdateCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("ActualValue",  System.Data.OleDb.OleDbType.Double, 8, "ActualValue"));
      UpdateCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("NominalValue",  System.Data.OleDb.OleDbType.Double, 8, "NominalValue"));
      UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("NominalValuePerUser",  System.Data.OleDb.OleDbType.Double, 8, "NominalValuePerUser"));
      UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",  System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
      // The insert also writes GUID and Created, which the update leaves untouched; its twelve
      // parameters follow the column list order.
      InsertCommand = new System.Data.OleDb.OleDbCommand ("INSERT INTO ResAllocation ([GUID], [Created], [Modified], [PeriodStart], [PeriodEnd], [PeriodLabel], [UserID], [ProjectID], [ValueType], [ActualValue], [NominalValue], [NominalValuePerUser]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");
      InsertCommand.Connection=Connection;
      InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",  System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
      InsertCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("Created",  System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
      InsertCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("Modified",  System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
      InsertCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("PeriodStart",  System.Data.OleDb.OleDbType.DBTimeStamp, 8, "PeriodStart"));
      InsertCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("PeriodEnd",  System.Data.OleDb.OleDbType.DBTimeStamp, 8, "PeriodEnd"));
      InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("PeriodLabel",  System.Data.OleDb.OleDbType.VarWChar, 255, "PeriodLabel"));
      InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID",  System.Data.OleDb.OleDbType.VarWChar, 255, "UserID"));
      InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectID",  System.Data.OleDb.OleDbType.VarWChar, 255, "ProjectID"));
      InsertCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("ValueType",  System.Data.OleDb.OleDbType.Integer, 4, "ValueType"));
      InsertCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("ActualValue",  System.Data.OleDb.OleDbType.Double, 8, "ActualValue"));
      InsertCommand.Parameters.Add (new System.Data.OleDb.OleDbParameter("NominalValue",  System.Data.OleDb.OleDbType.Double, 8, "NominalValue"));
      InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("NominalValuePerUser",  System.Data.OleDb.OleDbType.Double, 8, "NominalValuePerUser"));
      DataAdapter.UpdateCommand=UpdateCommand;
      DataAdapter.InsertCommand=InsertCommand;
      // Rows are deleted by GUID alone, matching the update's WHERE clause.
      DeleteCommand = new System.Data.OleDb.OleDbCommand ("DELETE FROM ResAllocation WHERE ([GUID] = ?)");
      DeleteCommand.Connection=Connection;
      DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",  System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
      DataAdapter.DeleteCommand=DeleteCommand;
   }

   protected override BaseDataSet CreateInstance()
   {
      // Returns a new ResAllocationSet sharing this set's GlobalVars.
      return new ResAllocationSet (this.GlobalVars);
   }

   //----------- QUERIES -------------------------

   //query possible conflicting or duplicate records matching an allocation
   public int QueryByValues (DateTime PeriodStart, DateTime PeriodEnd, string sUserId, string sProjectId, int nValueType)
   {
      // Builds an AND filter from whichever constraints are given: a non-empty user id and project
      // id go in as parameters in that order, each date later than 1970 goes in as a literal, and
      // the value type is always added. E.g. only a user id with a value type of 2 gives "UserID =
      // ? AND ValueType = '2'" with one parameter.
      string sFilter="";
      List<System.Data.OleDb.OleDbParameter> FilterParams = new List<System.Data.OleDb.OleDbParameter>();
      //user id constraint
      if (sUserId != null && sUserId.Length > 0) {
         if (sFilter != null && sFilter.Length > 0) {
            sFilter+=" AND ";
         }
         sFilter+="UserID = ?";
         System.Data.OleDb.OleDbParameter UserParam = new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, 255);
         UserParam.Value = sUserId;
         FilterParams.Add(UserParam);
      }
      //project id
      if (sProjectId != null && sProjectId.Length > 0) {
         if (sFilter != null && sFilter.Length > 0) {
            sFilter+=" AND ";
         }
         sFilter+="ProjectID = ?";
         System.Data.OleDb.OleDbParameter ProjectParam = new System.Data.OleDb.OleDbParameter("ProjectID", System.Data.OleDb.OleDbType.VarWChar, 255);
         ProjectParam.Value = sProjectId;
         FilterParams.Add(ProjectParam);
      }
      //start and end date constraints
      if (PeriodStart.Year > 1970)
      {
         if (sFilter != null && sFilter.Length > 0) {
            sFilter+=" AND ";
         }
         string sPeriodStart=Globals.BuildSQLQueryDateString(GlobalVars, PeriodStart, true);
         string sSegment="PeriodStart = " + sPeriodStart;
         sFilter+=sSegment;
      }
      if (PeriodEnd.Year > 1970) {
         if (sFilter != null && sFilter.Length > 0) {
            sFilter+=" AND ";
         }
         string sPeriodEnd=Globals.BuildSQLQueryDateString(GlobalVars, PeriodEnd, true);
         string sSegment="PeriodEnd = " + sPeriodEnd;
         sFilter+=sSegment;
      }
      //value type constraint
      if (sFilter != null && sFilter.Length > 0) {
         sFilter+=" AND ";
      }
      sFilter+="ValueType = '" + nValueType.ToString() + "'";
      SelectCommand = new System.Data.OleDb.OleDbCommand ("SELECT * FROM ResAllocation WHERE " + sFilter);
      SelectCommand.Connection=Connection;
      // Parameters are added in the order their ? markers appear in the filter, which OleDb
      // requires.
      foreach (System.Data.OleDb.OleDbParameter p in FilterParams) {
         SelectCommand.Parameters.Add(p);
      }
      DataAdapter.SelectCommand=SelectCommand;

      // After Fill the count is read from the ResAllocation table, and is 0 if that table is
      // absent.
      Fill();
      int nRowcount=0;
      DataTable dt=this.Tables["ResAllocation"];
      if (dt!= null) {
         nRowcount=dt.Rows.Count;
      }
      return nRowcount;
   }

   //query future capacity within just forward form current month within a year
   public int QueryFutureRecords(DateTime Start, DateTime End, int nTimePeriod)
   {
      // Selects rows with PeriodStart in the half-open range from Start up to but not including
      // End, ValueType 0 and a non-zero NominalValue, in PeriodStart order. An nTimePeriod of 0
      // keeps periods ending exactly one day after they start; any other value keeps longer
      // periods.
      string sFilter="";
      string sStart=Globals.BuildSQLQueryDateString(GlobalVars, Start, true);
      string sEnd=Globals.BuildSQLQueryDateString(GlobalVars, End, true);
      string sSeg="PeriodStart >= " + sStart + " AND PeriodStart < " + sEnd;
      sFilter+=sSeg;

      if (nTimePeriod !=0) {
         sFilter+="AND (DATEDIFF(day, PeriodStart, PeriodEnd) > 1)";
      } else {
         sFilter+="AND (DATEDIFF(day, PeriodStart, PeriodEnd) = 1)";
      }

      sFilter+="AND (ValueType = 0 AND NominalValue <> 0)";
      SelectCommand = new System.Data.OleDb.OleDbCommand ("SELECT * FROM ResAllocation WHERE " + sFilter + " ORDER BY PeriodStart ASC");
      SelectCommand.Connection=Connection;
      DataAdapter.SelectCommand=SelectCommand;

      Fill();
      int nRowcount=0;
      DataTable dt=this.Tables["ResAllocation"];
      if (dt!= null) {
         nRowcount=dt.Rows.Count;
      }
      return nRowcount;
   }

   //query of anything later than the specified period start date point
   public int QueryLaterThan(DateTime PeriodStart)
   {
      // Selects rows starting strictly after PeriodStart, with no ordering clause, so row order is
      // left to the database.
      string sFilter="";
      string sStart=Globals.BuildSQLQueryDateString(GlobalVars, PeriodStart, true);
      string sSeg="PeriodStart > " + sStart;
      sFilter+=sSeg;
      SelectCommand = new System.Data.OleDb.OleDbCommand ("SELECT * FROM ResAllocation WHERE " + sFilter);
      SelectCommand.Connection=Connection;
      DataAdapter.SelectCommand=SelectCommand;

      Fill();
      int nRowcount=0;
      DataTable dt=this.Tables["ResAllocation"];
      if (dt!= null) {
         nRowcount=dt.Rows.Count;
      }
      return nRowcount;
   }

   //query allocations from the start of today onward
   public int QueryUnderAllocated()
   {
      string sFilter="";
      // thisMonth holds midnight at the start of the current day, not the first of the month; e.g.
      // any time on the 17th gives the 17th at 00:00.
      System.DateTime thisMonth=new System.DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
      string sStart=Globals.BuildSQLQueryDateString(GlobalVars, thisMonth, true);
      string sFSeg = "PeriodStart >= " + sStart;
      sFilter+=sFSeg;

      // Rows starting on or after that midnight are loaded in PeriodStart order and counted.
      SelectCommand = new System.Data.OleDb.OleDbCommand ("SELECT * FROM ResAllocation WHERE " + sFilter + " ORDER BY PeriodStart ASC");
      SelectCommand.Connection=Connection;
      DataAdapter.SelectCommand=SelectCommand;

      Fill();
      int nRowcount=0;
      DataTable dt=this.Tables["ResAllocation"];
      if (dt!= null) {
         nRowcount=dt.Rows.Count;
      }
      return nRowcount;
   }

   public override void InitRowEnd(ref DataRow NewRow)
   {
      // New rows get zero in the four numeric columns, each assigned as the string "0".
      NewRow["ValueType"]="0";
      NewRow["ActualValue"]="0";
      NewRow["NominalValue"]="0";
      NewRow["NominalValuePerUser"]="0";
   }

}

}
