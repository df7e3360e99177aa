/*
 * Supplies helpers that order entries in a property grid. PropertySorter lists an object's
 * properties sorted by PropertyOrderAttribute, numbering properties without the attribute in the
 * order they are enumerated. CategorySorterAttribute prefixes category names with tab characters
 * to control the order of categories, and FindCategorySorterName recovers such a padded name from
 * its plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Reflection;

namespace cysafen
{
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Properties without the attribute get 0, 1, 2 and so on as they are met, so they can
        /// share numbers with explicit orders, and ties then sort by name. For example, if Id and
        /// Size have no attribute and Name, between them, carries order 1, Id gets 0 and Size 1,
        /// and the result is Id, Name, Size.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
            ArrayList orderedProperties = new ArrayList();
            int nNextOrder = 0;
            foreach (PropertyDescriptor pd in pdc)
            {
                Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attribute != null)
                {
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, poa.Order));
                }
                else
                {
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, nNextOrder++));
                }
            }
            orderedProperties.Sort();

            ArrayList propertyNames = new ArrayList();
            foreach (PropertyOrderPair pop in orderedProperties)
                propertyNames.Add(pop.Name);
            return pdc.Sort((string[])propertyNames.ToArray(typeof(string)));
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        private int _order;

        public PropertyOrderAttribute(int order)
        {
            _order = order;
        }

        public int Order
        {
            get { return _order; }
        }
    }

    public class PropertyOrderPair : IComparable
    {
        private int _order;
        private string _name;

        public string Name
        {
            get { return _name; }
        }

        public PropertyOrderPair(string name, int order)
        {
            _order = order;
            _name = name;
        }

        /// <summary>
        /// A lower order sorts first, and equal orders fall back to a culture-sensitive name
        /// comparison. Comparing with anything that is not a PropertyOrderPair throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            int oOrder = ((PropertyOrderPair)obj)._order;
            if (oOrder == _order)
            {
                string oName = ((PropertyOrderPair)obj)._name;
                return string.Compare(_name, oName);
            }
            else
            {
                if (oOrder > _order) return -1;
                else return 1;
            }
        }
    }

    // instead of #1, #2, use tab prefixes (non visible) to order categories
    // this allows number prefixes up to 15
    public class CategorySorterAttribute : CategoryAttribute
    {
        const char NonPrintableChar = '\x0009';
        /// <summary>
        /// Adds totalCategories minus categoryPos leading tabs: position 1 of 15 gets 14 tabs and
        /// position 15 gets none, so earlier positions carry more invisible prefix characters.
        /// Positions above totalCategories add no tabs.
        /// </summary>
        public CategorySorterAttribute(string category, int categoryPos, int totalCategories = 15) :
            base(category.PadLeft(category.Length + (totalCategories - categoryPos), NonPrintableChar)) { }

        /// <summary>
        /// Returns the first category attribute, across all descriptors, whose text contains
        /// sFindCategory ignoring case. The returned name keeps its tab padding; an empty string
        /// comes back when nothing matches.
        /// </summary>
        public static string FindCategorySorterName(List<RecordsetPropertyDescriptor> Properties, string sFindCategory)
        {
            foreach (RecordsetPropertyDescriptor rsPD in Properties)
            {
                var attribs = rsPD.Attributes;
                foreach (Attribute attrib in attribs)
                {
                    CategoryAttribute sortCategory = attrib as CategoryAttribute;
                    if (sortCategory == null)
                        continue;
                    if (sortCategory.Category.ToLower().IndexOf(sFindCategory.ToLower()) < 0)
                        continue;
                    return sortCategory.Category;
                }

            }
            return "";
        }

    }
}
