using System;
using System.ComponentModel;
using System.Linq;
using cysafen;

namespace FenmeNex_Web.Models
{
    /// <summary>
    /// Property grid row of a QuickBooks query or export setting: shows its name and reads, writes and
    /// lists choices through the ModelQuickBooks' GetPropertyObjectValue, SetPropertyObjectValue and
    /// GetPropertyComboBoxListChoices keyed by sDbColumn (e.g. "Active_Property"); as a content property
    /// its edits go to the property-set action as sProperty = sDbColumn of the grid's data type.
    /// </summary>
    public class ModelQuickBooksPropertyDescriptor : ContentPropertyDescriptor
    {
        public ModelQuickBooks QuickBooks;
        public string sDbColumn = "";

        public ModelQuickBooksPropertyDescriptor(ModelQuickBooks QuickBooks, string name, string DbColumn, Attribute[] attrs)
            : base(QuickBooks, name, attrs)
        {
            this.QuickBooks = QuickBooks;
            this.sProperty = DbColumn;
            this.sDbColumn = DbColumn;
        }

        public override Type ComponentType
        {
            get { return this.PropertyType; }
        }

        public override bool IsReadOnly
        {
            get
            {
                var attr = this.Attributes.OfType<ReadOnlyAttribute>().FirstOrDefault();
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

        public new TypeConverter.StandardValuesCollection GetDropdownListChoices(bool bAddAllOption, bool bAddNoneOption)
        {
            return QuickBooks == null ? null : QuickBooks.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }
    }
}
