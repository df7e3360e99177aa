using System;
using System.ComponentModel;
using System.Globalization;

namespace cysafen
{
    public class HoursConverter : Int32Converter
    {
        // overriding the ConvertTo method shows the seconds as hours with 2 decimal places
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The stored int is seconds, shown as hours: 5400 displays as "1.50".
            if (value is int && destinationType == typeof(string))
            {
                // return string with 2 decimal formatting here
                return ((((int)value) / (60.0 * 60.0)).ToString("F2"));
            }
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Typed text is hours and is stored as seconds: "1.5" becomes 5400. The result
                // is rounded to an int.
                return (int)Math.Round(Globals.StringToDouble((string)value) * 60.0 * 60.0);
            }
            else
                return base.ConvertFrom(context, culture, value);
        }
    }
}
