/*
 * Presents a DisplayObject to property-grid style consumers through ICustomTypeDescriptor. It
 * exposes only the property descriptors that the wrapped object picks with the optional subset
 * list and then filters by the excluded kinds. GetProperties and GetPropertyDescriptors build that
 * list in the same two steps. Every other descriptor query is forwarded to TypeDescriptor with
 * noCustomTypeDesc set to true, so it reports this wrapper's own static metadata instead of
 * calling back into these overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using cysafen;

namespace rptdata
{
   /// <summary>
   /// This attribute is where TypeDescriptor.GetConverter below finds the PropertySorter converter
   /// for this type.
   /// </summary>
   [TypeConverterAttribute(typeof(PropertySorter))]
   public class RptDisplayObjectWrapper : ICustomTypeDescriptor
   {
      public DisplayObject DisplayObject;
      
      /// <summary>
      /// Passed unchanged to DisplayObject.GetPropertyDescriptors; only the two-argument
      /// constructor sets it, so it stays null otherwise.
      /// </summary>
      public ArrayList PropertyDescriptorSubset;

      /// <summary>
      /// No constructor sets this; callers assign it before asking for properties, and it is
      /// applied after the subset has been chosen.
      /// </summary>
      public ArrayList PropertyDescriptorExcludeKinds;

      /// <summary>
      /// Returned by ToString, so this is the text shown wherever the wrapper is displayed as a
      /// string.
      /// </summary>
      public string Text = "Click to edit...";

      public RptDisplayObjectWrapper(DisplayObject obj)
      {
         this.DisplayObject = obj;
      }

      public RptDisplayObjectWrapper(DisplayObject obj, ArrayList SelectPropertyDescriptorSubset)
      {
         this.DisplayObject = obj;
         this.PropertyDescriptorSubset = SelectPropertyDescriptorSubset;
      }

      /// <summary>
      /// Returns null rather than an empty list when no DisplayObject is wrapped.
      /// </summary>
      public List<ContentPropertyDescriptor> GetPropertyDescriptors()
      {
         if(DisplayObject != null)
         {
            List<ContentPropertyDescriptor> list = DisplayObject.GetPropertyDescriptors(PropertyDescriptorSubset);
            // Exclusion runs on the already selected subset, so a property named in the subset is
            // still dropped if its kind is excluded.
            list = DisplayObject.ExcludePropertiesByKind(list, PropertyDescriptorExcludeKinds);

            return list;
         }
         else
         {
            return null;
         }
      }



      /// <summary>
      /// The attribute filter is ignored; the same list comes back whatever attributes are passed.
      /// </summary>
      public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
      {
         return GetProperties();
      }

      public PropertyDescriptorCollection GetProperties()
      {
         List<ContentPropertyDescriptor> list = DisplayObject.GetPropertyDescriptors(PropertyDescriptorSubset);
         list = DisplayObject.ExcludePropertiesByKind(list, PropertyDescriptorExcludeKinds);

         PropertyDescriptor[] props = list.ToArray();
         // The true argument makes the collection read-only, so callers cannot add or remove
         // descriptors from it.
         return new PropertyDescriptorCollection(props, true);
      }

      public AttributeCollection GetAttributes()
      {
         // Passing true for noCustomTypeDesc makes TypeDescriptor read this type's own attributes
         // instead of calling back into this method.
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
         // The wrapper itself, not the DisplayObject, is reported as the owner of every
         // descriptor.
         return this;
      }

      public override string ToString()
      {
         return Text;
      }
   }
}
