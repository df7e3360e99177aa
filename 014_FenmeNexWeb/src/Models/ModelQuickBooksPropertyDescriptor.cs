/*
 * Lets a property grid edit one ModelQuickBooks value as if it were a property. The component
 * passed to GetValue and SetValue is ignored, and every call goes to the QuickBooks object given
 * at construction. The value's type and read-only state come only from the attributes handed to
 * the constructor, so the caller decides them for each row. The grid can never reset or serialize
 * these values. With no QuickBooks object, reads and choice lists give null and writes are
 * dropped.
 */
using System;
using System.ComponentModel;
using System.Linq;
using cysafen;

namespace FenmeNex_Web.Models
{
    /// <summary>
    /// Property grid row of a QuickBooks query or export setting: shows sProperty and reads, writes and
    /// lists choices through the ModelQuickBooks' GetPropertyObjectValue, SetPropertyObjectValue and
    /// GetPropertyComboBoxListChoices keyed by sDbColumn (e.g. "Active_Property").
    /// </summary>
    public class ModelQuickBooksPropertyDescriptor : PropertyDescriptor
    {
        public ModelQuickBooks QuickBooks;
        public string sProperty = "";
        public string sDbColumn = "";

        public ModelQuickBooksPropertyDescriptor(ModelQuickBooks QuickBooks, string name, string DbColumn, Attribute[] attrs)
            : base(name, attrs)
        {
            this.QuickBooks = QuickBooks;
            this.sProperty = name;
            this.sDbColumn = DbColumn;
        }

        public override Type ComponentType
        {
            // Gives the value type rather than a component type, because this descriptor never
            // reads the component argument.
            get { return this.PropertyType; }
        }

        public override Type PropertyType
        {
            get
            {
                // A ColumnValueTypeAttribute wins over a PropertyTypeAttribute when both are
                // present. With neither, the row is edited as a string.
                var attr = this.Attributes.OfType<ColumnValueTypeAttribute>().FirstOrDefault();
                if (attr != null) return attr.ValueType;
                var typeAttr = this.Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
                if (typeAttr != null) return typeAttr.PropertyType;
                return typeof(string);
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                var attr = this.Attributes.OfType<ReadOnlyAttribute>().FirstOrDefault();
                // A row with no ReadOnlyAttribute is editable.
                return attr != null && attr.IsReadOnly;
            }
        }

        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }

        public override object GetValue(object component)
        {
            return QuickBooks == null ? null : QuickBooks.GetPropertyObjectValue(sDbColumn);
        }

        public override void SetValue(object component, object value)
        {
            if (QuickBooks != null) QuickBooks.SetPropertyObjectValue(sDbColumn, value);
        }

        public TypeConverter.StandardValuesCollection GetDropdownListChoices(bool bAddAllOption, bool bAddNoneOption)
        {
            return QuickBooks == null ? null : QuickBooks.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }
    }
}
