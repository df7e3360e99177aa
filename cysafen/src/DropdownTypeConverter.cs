/*
 * Gives string properties described by RecordsetPropertyDescriptor an editable dropdown. The
 * choices come from the descriptor's GetDropdownListChoices with the "none" option and without the
 * "all" option. The list is not exclusive, so free text is accepted. Typed text is completed to
 * the first choice that starts with it, compared case-insensitively. With no context, or with
 * another descriptor type, StringConverter's behavior applies.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace cysafen
{
    public class DropdownTypeConverter : StringConverter
    {
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context == null || context.PropertyDescriptor == null)
            {
                return base.GetStandardValues(context);
            }
            RecordsetPropertyDescriptor descr = context.PropertyDescriptor as RecordsetPropertyDescriptor;
            if (descr != null)
            {
                // The arguments mean no "all" entry and an added "none" entry; ConvertFrom asks
                // for the same list so typed text matches what is shown.
                return descr.GetDropdownListChoices(false, true);
            }
            return base.GetStandardValues(context);
        }

        // GetStandardValuesExclusive specifies whether the list is an examplar of values or whether the value must come from the list.
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            if (context == null || context.PropertyDescriptor == null)
            {
                return base.GetStandardValuesExclusive(context);
            }
            if (context.PropertyDescriptor is RecordsetPropertyDescriptor)
            {
                // False lets the user type a value that is not in the list.
                return false;
            }
            return base.GetStandardValuesExclusive(context);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            if (context == null || context.PropertyDescriptor == null)
            {
                return base.GetStandardValuesSupported(context);
            }
            if (context.PropertyDescriptor is RecordsetPropertyDescriptor)
            {
                return true;
            }
            return base.GetStandardValuesSupported(context);
        }

        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return base.IsValid(context, value);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            string sValue = "";
            if (value != null)
            {
                sValue = value.ToString();
            }
            // Lowercased once so the prefix test below ignores case; ToLower uses the current
            // culture.
            string sLowerValue = sValue.ToLower();
            // The text is taken before this check, and a null value becomes an empty string.
            if (context == null || context.PropertyDescriptor == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            RecordsetPropertyDescriptor descr = context.PropertyDescriptor as RecordsetPropertyDescriptor;
            if (descr != null)
            {
                // <Recordset hack> Iterate thru items and find one that starts with the edit value.
                TypeConverter.StandardValuesCollection items = descr.GetDropdownListChoices(false, true);
                if (items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        object item = items[i];
                        // The first non-empty choice wins, e.g. "ma" against "Main", "Marketing"
                        // gives "Main"; an empty input matches the first non-empty item, since
                        // every string starts with "".
                        if (item != null && !String.IsNullOrEmpty(item.ToString()) && item.ToString().ToLower().StartsWith(sLowerValue))
                        {
                            return item;
                        }
                    }
                }
                // When nothing matches, the typed text is kept as the result.
                return value;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value != null)
            {
                string sType = value.ToString();
            }
            // Display conversion is left entirely to StringConverter.
            return base.ConvertTo(context, culture, value, destinationType);

        }
    }
}
