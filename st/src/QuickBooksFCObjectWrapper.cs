using System;
using System.ComponentModel;

namespace st
{
    /// <summary>
    /// What the QuickBooks import/export dialogs show in their property grid: the query and export
    /// choices of a QuickBooksFC, whose descriptors read and write its values.
    /// </summary>
    public class QuickBooksFCObjectWrapper : ICustomTypeDescriptor
    {
        public QuickBooksFC QuickBooksFC;

        public QuickBooksFCObjectWrapper(QuickBooksFC QB)
        {
            QuickBooksFC = QB;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) { return GetProperties(); }
        public PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(QuickBooksFC.GetPropertyDescriptors().ToArray(), true);
        }
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        public PropertyDescriptor GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
    }
}
