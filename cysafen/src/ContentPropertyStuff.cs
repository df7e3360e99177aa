/*
 * Exposes named values of any object as property-grid properties through reflection. Each
 * descriptor holds that object and a property name. It reads the type, read-only state, value and
 * dropdown choices, and writes the value, by calling public methods found by name on the object
 * (GetPropertyObjectValue, GetPropertyReadOnly, SetPropertyObjectValue,
 * GetPropertyComboBoxListChoices). The component argument the framework passes in is ignored;
 * Content is used instead. The wrapper presents a list of these descriptors as the properties of
 * one object and forwards every other query to TypeDescriptor's default lookups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Linq;

namespace cysafen
{
    public class ContentPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The object whose methods are invoked for every read and write; when null, the getters
        /// fall back to string type, editable and a null value.
        /// </summary>
        public object Content;
        /// <summary>
        /// Passed as the first argument to each reflected method; an empty name gives the same
        /// fallbacks as a null Content.
        /// </summary>
        public string sProperty = "";

        /// <summary>
        /// The name comes from descr here, so sProperty may differ from the descriptor's own Name.
        /// </summary>
        public ContentPropertyDescriptor(object content, string name, MemberDescriptor descr)
            : base(descr)
        {
            this.Content = content;
            this.sProperty = name;
        }

        public ContentPropertyDescriptor(object content, string name, Attribute[] attrs)
            : base(name, attrs)
        {
            this.Content = content;
            this.sProperty = name;
        }

        public ContentPropertyDescriptor(object content, string name, MemberDescriptor descr, Attribute[] attrs)
            : base(descr, attrs)
        {
            this.Content = content;
            this.sProperty = name;
        }

        public override Type ComponentType
        {
            // Returns the value's type rather than an owner type, so it changes with the stored
            // value just as PropertyType does.
            get { return this.PropertyType; }
        }

        public override Type PropertyType
        {
            get
            {
                if (null == this.Content)
                {
                    return typeof(string);
                }
                if (string.IsNullOrEmpty(sProperty))
                {
                    return typeof(string);
                }
                // There is no HasMethod check here, unlike GetValue, so a Content without this
                // method makes InvokeMethod throw.
                object obj = InvokeMethod(Content, "GetPropertyObjectValue", new object[] { sProperty });
                if (null == obj || obj is System.DBNull)
                {
                    // For a null or DBNull value the declared PropertyTypeAttribute decides the
                    // type, and string is used when there is none.
                    var attr = this.Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
                    if (attr != null)
                    {
                        return attr.PropertyType;
                    }
                    return typeof(string);
                }
                // The runtime type of the current value, e.g. an int value gives Int32.
                return obj.GetType();
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                // An explicit ReadOnlyAttribute takes precedence over asking Content.
                var attr = this.Attributes.OfType<ReadOnlyAttribute>().FirstOrDefault();
                if (attr != null)
                {
                    return attr.IsReadOnly;
                }
                if (null == this.Content)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(sProperty))
                {
                    return false;
                }
                object obj = InvokeMethod(Content, "GetPropertyReadOnly", new object[] { sProperty });
                // Only a boxed true makes the property read-only; null or any non-bool result
                // counts as editable.
                return (obj != null && obj is bool && ((bool)obj));
            }
        }

        /// <summary>
        /// Together with the empty ResetValue, this means the grid never offers a reset.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            if (null == this.Content)
            {
                return null;
            }
            if (string.IsNullOrEmpty(sProperty))
            {
                return null;
            }
            // A Content without this method yields null here instead of the exception InvokeMethod
            // would raise.
            if (!HasMethod(Content, "GetPropertyObjectValue"))
            {
                return null;
            }
            object obj = InvokeMethod(Content, "GetPropertyObjectValue", new object[] { sProperty });
            if (null == obj || obj is System.DBNull)
            {
                // Create an empty instance of the correct object type.
                // This works for strings by setting it to empty and numbers to zero (for example).
                var attr = this.Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
                if (attr != null)
                {
                    // String is special-cased because Activator.CreateInstance needs a
                    // parameterless constructor, which string lacks; for a value type such as int
                    // this gives its default, 0.
                    obj = attr.PropertyType == typeof(string) ? "" : Activator.CreateInstance(attr.PropertyType);
                }
            }
            return obj;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            if (null == this.Content)
            {
                return;
            }
            if (string.IsNullOrEmpty(sProperty))
            {
                return;
            }
            if (!HasMethod(Content, "SetPropertyObjectValue"))
            {
                return;
            }
            // The value is passed unconverted and the method's return value is discarded.
            InvokeMethod(Content, "SetPropertyObjectValue", new object[] { sProperty, value });
        }

        /// <summary>
        /// Always false, so values are never marked as changed for serialization.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Returns null when Content, the name or the method is missing, but returns an empty
        /// collection when the method returns anything other than a StandardValuesCollection, null
        /// included.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetDropdownListChoices(bool bAddAllOption, bool bAddNoneOption)
        {
            if (null == this.Content)
            {
                return null;
            }
            if (string.IsNullOrEmpty(sProperty))
            {
                return null;
            }
            if (!HasMethod(Content, "GetPropertyComboBoxListChoices"))
            {
                return null;
            }
            TypeConverter.StandardValuesCollection obj = InvokeMethod(Content, "GetPropertyComboBoxListChoices", new object[] { sProperty, bAddAllOption, bAddNoneOption }) as TypeConverter.StandardValuesCollection;
            if (null != obj)
            {
                return obj;
            }
            return new TypeConverter.StandardValuesCollection(new List<string>());
        }

        public static bool HasMethod(object objectToCheck, string methodName)
        {
            return (GetMethod(objectToCheck, methodName) != null);
        }

        /// <summary>
        /// Type.GetMethod(name) finds only public methods, and throws AmbiguousMatchException when
        /// the name is overloaded; a null objectToCheck throws at GetType.
        /// </summary>
        public static MethodInfo GetMethod(object objectToCheck, string methodName)
        {
            Type type = objectToCheck.GetType();

            if (type == null)
            {
                return null;
            }
            return type.GetMethod(methodName);
        }

        public static object InvokeMethod(object objectToCheck, string methodName, object[] parameters)
        {
            MethodInfo method = GetMethod(objectToCheck, methodName);
            if (method == null)
            {
                // A missing method is an exception rather than a null result, which is why the
                // instance members check HasMethod first where they need a quiet failure.
                throw new ArgumentNullException("Method does not exist: " + methodName);
            }

            // Exceptions thrown inside the invoked method arrive wrapped in
            // TargetInvocationException.
            return method.Invoke(objectToCheck, parameters);
        }
    }

    /// <summary>
    /// Makes the descriptor list look like the properties of a single object to
    /// TypeDescriptor-based consumers; ToString supplies the text shown for the object itself.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class ContentPropertyListWrapper : ICustomTypeDescriptor
    {
        public List<ContentPropertyDescriptor> List;
        /// <summary>
        /// Returned by ToString as the object's displayed text.
        /// </summary>
        public string Text = "Click to edit...";

        public ContentPropertyListWrapper(List<ContentPropertyDescriptor> list)
        {
            List = list;
        }

        public List<ContentPropertyDescriptor> GetPropertyDescriptors()
        {
            return List;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, so all descriptors are returned.
            return GetProperties();
        }

        public PropertyDescriptorCollection GetProperties()
        {
            if (null == List)
            {
                // A null list gives an empty read-only collection rather than null.
                return new PropertyDescriptorCollection(new PropertyDescriptor[0], true);
            }
            // ToArray snapshots the list, so descriptors added later do not appear in a collection
            // already returned.
            PropertyDescriptor[] props = List.ToArray();
            return new PropertyDescriptorCollection(props, true);
        }

        public AttributeCollection GetAttributes()
        {
            // Passing true skips this class's own ICustomTypeDescriptor implementation, which
            // keeps these forwarding calls from re-entering themselves.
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

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // The wrapper is reported as the owner of every property, so the framework passes it
            // as the component; the descriptors ignore it and use their Content.
            return this;
        }

        public override string ToString()
        {
            return Text;
        }
    }

}
