using System;
using System.ComponentModel;
using System.Collections;
using cysafen;

namespace wip
{
    /// <summary>
    /// PropertyGrid converter that orders properties by PropertyOrderAttribute. Untagged properties
    /// get 0, 1, 2… in discovery order, so they mix with tagged ones. For example, an untagged
    /// first property (0) sorts before a tagged Order 1.
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Indicate support for custom sorting of properties to the PropertyGrid
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Get actual properties of the object,
            // with any filter attributes specified to the GetProperties method
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);

            ArrayList orderedProperties = new ArrayList();
            int defaultOrder = 0;

            // For each PropertyDescriptor of the actual object, 
            // get its Order attribute and create a PropertyOrderPair 
            foreach (PropertyDescriptor pd in pdc)
            {
                Attribute attr = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attr != null)
                {
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attr;
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, poa.Order));
                }
                else
                {
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, defaultOrder++));
                }
            }

            // Sort the PropertyOrderPairs using the IComparable implementation
            orderedProperties.Sort();

            ArrayList propertyNames = new ArrayList();
            foreach (PropertyOrderPair pop in orderedProperties)
            {
                propertyNames.Add(pop.Name);
            }

            // Pass in the ordered list of property names to the base
            // TypeConverter.PropertyDescriptorCollection.Sort implementation
            return pdc.Sort((string[])propertyNames.ToArray(typeof(string)));
        }
    }

    // Use to specify property order
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        private int _order;

        /// <summary>
        /// Order may be any int, including negative or repeated values. Nothing here checks it.
        /// </summary>
        public PropertyOrderAttribute(int order)
        {
            _order = order;
        }

        public int Order
        {
            get { return _order; }
        }
    }
}
