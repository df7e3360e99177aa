/*
 * Lets boolean properties accept the exact strings "No" and "Yes" as false and true, compared
 * case-sensitively. Any other input is passed on to BooleanConverter.
 */
using System.ComponentModel;
using System.Globalization;

namespace cysafen
{
    public class YesNoConverter : BooleanConverter
    {
        /// <summary>
        /// Index 0 maps to false and index 1 to true; ConvertTo is not overridden, so output text
        /// comes from BooleanConverter.
        /// </summary>
        readonly string[] YesNoValues = new string[2] { "No", "Yes" };


        public override object ConvertFrom(ITypeDescriptorContext context,
           CultureInfo culture, object value)
        {
            string s = value as string;
            if (this.YesNoValues[0] == s)
            {
                return false;
            }
            else if (this.YesNoValues[1] == s)
            {
                return true;
            }
            return base.ConvertFrom(context, culture, value);
        }

    }
}
