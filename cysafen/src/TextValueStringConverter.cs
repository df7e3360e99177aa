/*
 * Passes typed text through unchanged for properties described by RecordsetPropertyDescriptor,
 * returning the original object rather than a converted string. With no context, or with another
 * descriptor type, StringConverter's conversion applies.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace cysafen
{
    public class TextValueStringConverter : StringConverter
    {
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            string sValue = "";
            if (value != null)
            {
                sValue = value.ToString();
            }
            string sLowerValue = sValue.ToLower();
            if (context == null || context.PropertyDescriptor == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            RecordsetPropertyDescriptor descr = context.PropertyDescriptor as RecordsetPropertyDescriptor;
            if (descr != null)
            {
                // The value is returned exactly as received, so a null stays null and a non-string
                // is not turned into text.
                return value;
            }
            return base.ConvertFrom(context, culture, value);
        }

    }
}
