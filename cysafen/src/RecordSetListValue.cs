/*
 * Provides number wrappers used as cell values. RecordSetListValue holds a double, or a string
 * shown in its place, plus lists of the recordsets and values it was built from. Add and the +
 * operators sum the numbers and append the source lists in order, and GetJsonValues turns the
 * recordset list into table/ID JSON. Both it and FormattedDouble implement IConvertible over their
 * double, and their display text is formatted with sValueFmt. RecordSetListValueConverter,
 * attached by attribute, turns typed text into a RecordSetListValue flagged as entered by the
 * user.
 */
using System;
using System.Collections;

namespace cysafen
{
    /// <summary>
    /// Links the type to RecordSetListValueConverter for conversions made through TypeDescriptor.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(RecordSetListValueConverter))]
    public class RecordSetListValue : System.IConvertible
    {
        public double DoubleValue;
        /// <summary>
        /// Chooses whether Text shows StringValue or DoubleValue; the number is kept in both modes.
        /// </summary>
        public bool bUseStringValue;
        public string StringValue = "";
        public bool bValuesQueried = false;
        public bool bValuesEntered = false;
        /// <summary>
        /// Holds BaseDataSet items. AddRecordset casts each element to BaseDataSet, so any other
        /// element type throws InvalidCastException when it is copied.
        /// </summary>
        public ArrayList Recordsets = new ArrayList();
        /// <summary>
        /// AddRecordset reads these elements back as Double.
        /// </summary>
        public ArrayList Values = new ArrayList();
        /// <summary>
        /// A standard numeric format string; 'F2' shows 2.5 as 2.50, using the current culture's
        /// decimal separator.
        /// </summary>
        public string sValueFmt = "F2";
        public string Text
        {
            get
            {
                if (bUseStringValue)
                    return StringValue;
                return DoubleValue.ToString(sValueFmt);
            }
        }

        // ctor   
        public RecordSetListValue() 
        {
        }

        /// <summary>
        /// The text is parsed into DoubleValue in both modes, so arithmetic still works on a value
        /// in string mode.
        /// </summary>
        public RecordSetListValue(string sValue, bool bStringValue) 
        {
            bUseStringValue = bStringValue;
            StringValue = sValue;
            DoubleValue = Globals.StringToDouble(sValue);
        }

        public RecordSetListValue(double dValue)
        {
            DoubleValue = dValue;
        }

        /// <summary>
        /// Copies the number, both source lists and the two flags. StringValue, bUseStringValue and
        /// sValueFmt keep their defaults, so the copy always displays as a number.
        /// </summary>
        public RecordSetListValue(RecordSetListValue Src)
        {
            this.DoubleValue = Src.DoubleValue;
            this.AddRecordset(Src);
            this.bValuesQueried = Src.bValuesQueried;
            this.bValuesEntered = Src.bValuesEntered;
        }

        /// <summary>
        /// Accumulates in place: adding 2 to 3 leaves DoubleValue at 5 and appends x's recordsets
        /// and values after the existing ones.
        /// </summary>
        public void Add(RecordSetListValue x)
        {
            DoubleValue += x.DoubleValue;
            AddRecordset(x);
        }

        // operators
        public static implicit operator decimal(RecordSetListValue x)
        {
            // The cast from double to decimal throws OverflowException for NaN, infinity, or
            // values outside decimal's range.
            return (decimal)x.DoubleValue;
        }
        public static implicit operator RecordSetListValue(decimal x)
        {
            // The result starts with empty source lists.
            return new RecordSetListValue() { DoubleValue = (double)x };
        }

        public static explicit operator string (RecordSetListValue x)
        {
            return x.Text;
        }

        /// <summary>
        /// Builds a value in string mode, which also parses the text into DoubleValue.
        /// </summary>
        public static explicit operator RecordSetListValue(string x)
        {
            return new RecordSetListValue(x, true);
        }


        // composite plus operators
        public static RecordSetListValue operator +(RecordSetListValue x, RecordSetListValue y)
        {
            // The sum starts with empty lists, then x's sources and after them y's are appended;
            // neither operand is changed.
            RecordSetListValue rslv = new RecordSetListValue() { DoubleValue = x.DoubleValue + y.DoubleValue };
            rslv.AddRecordset(x);
            rslv.AddRecordset(y);
            return rslv;
        }

        public static decimal operator +(RecordSetListValue x, decimal y)
        {
            // Returns a plain decimal, so the result carries no recordset list.
            RecordSetListValue rslv = new RecordSetListValue() { DoubleValue = (double)((decimal)x.DoubleValue + y) };
            rslv.AddRecordset(x);
            return (decimal) rslv.DoubleValue;
        }

        public static decimal operator +(decimal x, RecordSetListValue y)
        {
            RecordSetListValue rslv = new RecordSetListValue() { DoubleValue = (double)(x + (decimal)y.DoubleValue) };
            // The decimal operand passes through the implicit conversion above and contributes no
            // sources.
            rslv.AddRecordset((RecordSetListValue)x);
            rslv.AddRecordset(y);
            return (decimal)rslv.DoubleValue;
        }


        private void AddRecordset(RecordSetListValue x)
        {
            foreach (BaseDataSet ds in x.Recordsets)
                this.Recordsets.Add(ds);

            foreach (Double d in x.Values)
                this.Values.Add(d);
        }

        public override string ToString()
        {
            return this.Text;
        }

        private double GetDoubleValue()
        {
            return DoubleValue;
        }

        /// <summary>
        /// Emits one object per recordset, holding its sDbTable and GetGUID values, in list order.
        /// With no recordsets it gives an empty array, and the Values list is not included.
        /// </summary>
        public string GetJsonValues()
        {

            string sJson = "{ \"Values\": [";
            string sInner = "";
            foreach (BaseDataSet ds in Recordsets)
            {
                if (!string.IsNullOrEmpty(sInner)) sInner += ", ";
                sInner += "{ ";
                sInner += "\"Table\": \"" + ds.sDbTable + "\", ";
                sInner += "\"ID\": \"" + ds.GetGUID() + "\"";
                sInner += " }";
            }

            sJson += " " + sInner;
            sJson += " ] }";
            return sJson;

        }

        /// <summary>
        /// The explicit IConvertible members below convert DoubleValue through Convert. Integer
        /// targets round a tie to the even number (2.5 gives 2) and throw OverflowException when
        /// the value is out of range; Convert.ToChar on a double always throws
        /// InvalidCastException.
        /// </summary>
        public System.TypeCode GetTypeCode() { return TypeCode.Object; }
        byte System.IConvertible.ToByte(IFormatProvider provider) { return Convert.ToByte(GetDoubleValue()); }
        char System.IConvertible.ToChar(IFormatProvider provider) { return Convert.ToChar(GetDoubleValue()); }
        DateTime System.IConvertible.ToDateTime(IFormatProvider provider)
        {
            // Text that Globals.IsValidDate rejects yields default(DateTime), that is
            // DateTime.MinValue, instead of an exception.
            if (!Globals.IsValidDate(Text)) return new DateTime();
            return Convert.ToDateTime(Text);
        }
        decimal System.IConvertible.ToDecimal(IFormatProvider provider) { return Convert.ToDecimal(GetDoubleValue()); }
        double System.IConvertible.ToDouble(IFormatProvider provider) { return GetDoubleValue(); }
        short System.IConvertible.ToInt16(IFormatProvider provider) { return Convert.ToInt16(GetDoubleValue()); }
        int System.IConvertible.ToInt32(IFormatProvider provider) { return Convert.ToInt32(GetDoubleValue()); }
        long System.IConvertible.ToInt64(IFormatProvider provider) { return Convert.ToInt64(GetDoubleValue()); }
        sbyte System.IConvertible.ToSByte(IFormatProvider provider) { return Convert.ToSByte(GetDoubleValue()); }
        float System.IConvertible.ToSingle(IFormatProvider provider) { return Convert.ToSingle(GetDoubleValue()); }
        /// <summary>
        /// Uses a fixed 'F2' format and the number even in string mode, unlike Text and ToType.
        /// </summary>
        string System.IConvertible.ToString(IFormatProvider provider) { return DoubleValue.ToString("F2"); }
        /// <summary>
        /// Converts Text, so string mode hands over StringValue and numeric mode hands over the
        /// formatted number.
        /// </summary>
        object System.IConvertible.ToType(Type conversionType, IFormatProvider provider) { return Convert.ChangeType(Text, conversionType); }
        ushort System.IConvertible.ToUInt16(IFormatProvider provider) { return Convert.ToUInt16(GetDoubleValue()); }
        uint System.IConvertible.ToUInt32(IFormatProvider provider) { return Convert.ToUInt32(GetDoubleValue()); }
        ulong System.IConvertible.ToUInt64(IFormatProvider provider) { return Convert.ToUInt64(GetDoubleValue()); }
        /// <summary>
        /// True only for a positive number; zero and negative values give false.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider) { return DoubleValue > 0; }
    }

    /// <summary>
    /// A double that formats itself with sValueFmt and converts implicitly to and from decimal,
    /// double, float and string.
    /// </summary>
    public class FormattedDouble : System.IConvertible
    {
        public FormattedDouble() { DoubleValue = 0; }
        public FormattedDouble(decimal x) { DoubleValue = (double)x; }
        public FormattedDouble(double x) { DoubleValue = x; }
        public FormattedDouble(string x) { DoubleValue = Globals.StringToDouble(x); }
        public double DoubleValue { get; set; }
        public string sValueFmt = "F2";

        public override string ToString()
        {
            return DoubleValue.ToString(sValueFmt);
        }

        public string ToString(IFormatProvider provider)
        {
            return DoubleValue.ToString(sValueFmt);
        }
        public static implicit operator decimal(FormattedDouble x)
        {
            return (decimal)x.DoubleValue;
        }
        public static implicit operator double(FormattedDouble x)
        {
            return x.DoubleValue;
        }
        public static implicit operator float(FormattedDouble x)
        {
            return (float)x.DoubleValue;
        }
        /// <summary>
        /// Always formats with 'F2' and ignores sValueFmt, unlike ToString.
        /// </summary>
        public static implicit operator string(FormattedDouble x)
        {
            return x.DoubleValue.ToString("F2");
        }
        public static implicit operator FormattedDouble(decimal x)
        {
            return new FormattedDouble() { DoubleValue = (double)x };
        }
        public static implicit operator FormattedDouble(double x)
        {
            return new FormattedDouble() { DoubleValue = x };
        }
        public static implicit operator FormattedDouble(float x)
        {
            return new FormattedDouble() { DoubleValue = x };
        }
        /// <summary>
        /// Parses the text with Globals.StringToDouble.
        /// </summary>
        public static implicit operator FormattedDouble(string x)
        {
            return new FormattedDouble() { DoubleValue = Globals.StringToDouble(x) };
        }
        public System.TypeCode GetTypeCode() { return TypeCode.Object; }
        bool System.IConvertible.ToBoolean(IFormatProvider provider) { return DoubleValue > 0; }
        byte System.IConvertible.ToByte(IFormatProvider provider) { return Convert.ToByte(DoubleValue); }
        char System.IConvertible.ToChar(IFormatProvider provider) { return Convert.ToChar(DoubleValue); }
        /// <summary>
        /// Conversion to DateTime is never supported.
        /// </summary>
        DateTime System.IConvertible.ToDateTime(IFormatProvider provider) { throw new InvalidCastException(); }
        decimal System.IConvertible.ToDecimal(IFormatProvider provider) { return Convert.ToDecimal(DoubleValue); }
        double System.IConvertible.ToDouble(IFormatProvider provider) { return DoubleValue; }
        short System.IConvertible.ToInt16(IFormatProvider provider) { return Convert.ToInt16(DoubleValue); }
        int System.IConvertible.ToInt32(IFormatProvider provider) { return Convert.ToInt32(DoubleValue); }
        long System.IConvertible.ToInt64(IFormatProvider provider) { return Convert.ToInt64(DoubleValue); }
        sbyte System.IConvertible.ToSByte(IFormatProvider provider) { return Convert.ToSByte(DoubleValue); }
        float System.IConvertible.ToSingle(IFormatProvider provider) { return Convert.ToSingle(DoubleValue); }
        /// <summary>
        /// Converts the formatted text rather than the raw double, so the target gets the rounded
        /// value: 1.236 with 'F2' arrives as '1.24'.
        /// </summary>
        object System.IConvertible.ToType(Type conversionType, IFormatProvider provider) { return Convert.ChangeType(DoubleValue.ToString(sValueFmt), conversionType); }
        ushort System.IConvertible.ToUInt16(IFormatProvider provider) { return Convert.ToUInt16(DoubleValue); }
        uint System.IConvertible.ToUInt32(IFormatProvider provider) { return Convert.ToUInt32(DoubleValue); }
        ulong System.IConvertible.ToUInt64(IFormatProvider provider) { return Convert.ToUInt64(DoubleValue); }
    }

    /// <summary>
    /// Text typed into a grid cell of this type becomes a value marked as entered by the user, as
    /// FormRecordsetGridView's CellParsing handler builds it: Mono's grid raises no CellParsing
    /// and parses the text through this converter.
    /// </summary>
    public class RecordSetListValueConverter : System.ComponentModel.TypeConverter
    {
        /// <summary>
        /// Accepting strings lets a grid pass typed text to ConvertFrom.
        /// </summary>
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Typed text becomes a value in numeric mode, with the text parsed into DoubleValue and
        /// bValuesEntered set. Other source types are left to the base converter.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
                return new RecordSetListValue((string)value, false) { bValuesEntered = true };
            return base.ConvertFrom(context, culture, value);
        }
    }
}
