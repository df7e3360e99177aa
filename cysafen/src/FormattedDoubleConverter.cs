using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace cysafen
{
    /// <summary>
    /// Displays numbers with the format string from the property's FormattedDoubleFormatString
    /// attribute. Text input is parsed by Globals.StringToDouble.
    /// </summary>
    public class FormattedDoubleConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(double);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || destinationType == typeof(double);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is double)
            {
                return value;
            }
            string s = value as string;
            if (s != null)
            {
                return Globals.StringToDouble(s);
            }
            // Input that is neither a double nor a string converts to null.
            return null;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only string output is produced here. Any other destination type gets null.
            if (destinationType != typeof(string))
            {
                return null;
            }
            if (value != null)
            {
                Type type = value.GetType();
            }
            if (value is double || value is decimal || value is float)
            {
                // The context may be null here, as with the plain ConvertToString overload.
                PropertyDescriptor pd = context != null ? context.PropertyDescriptor : null;
                if (pd != null || context == null)
                {
                    // Get the double value from the input object.
                    double val = 0;
                    if (value is double || value is float)
                    {
                        val = Convert.ToDouble(value);
                    }
                    else if (value is decimal)
                    {
                        val = (double)(decimal)value;
                    }

                    // Get our format string form the attribute on the PropertyDescriptor.
                    var attr = pd != null ? pd.Attributes.OfType<FormattedDoubleFormatString>().FirstOrDefault() : null;
                    if (attr != null)
                    {
                        // Formatting uses the current culture, so "N2" shows 1234.5 as "1,234.50"
                        // under en-US.
                        return val.ToString(attr.FormatString);
                    }
                    return val.ToString();
                }
            }
            // With a context but no descriptor, or for a non-numeric value, the object is returned as it is, not
            // as a string.
            return value;
        }
    }
}
