/*
 * Holds one node of an item tree: display text, a value of any type, an optional image, an indent
 * level, a checked flag and a list of child nodes. Pixel offsets for the image and the text derive
 * from the indent level and the image width. The static helpers walk a list depth-first, each node
 * before its children, to find items by text or value, check the items named in a comma-separated
 * list, clear all checks and count nodes. Equality and hashing follow Value, while ordering
 * follows Text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace cysafen
{
    public class TreeListItem : ICloneable, IComparable, IComparable<TreeListItem>
    {
        public String Text { get; set; }
        public object Value { get; set; }
        public Image Image { get; set; }
        public int IndentLevel { get; set; }
        public string Description { get; set; }
        public Boolean Checked { get; set; }
        public string CheckedString
        {
            get
            {
                if (!this.Checked)
                {
                    return "off";
                }
                return "on";
            }
        }

        /// <summary>
        /// Each level adds 20 pixels; the image sits 2 pixels further in, and the text after the
        /// image plus a 4-pixel gap. E.g. level 2 with a 16-pixel image gives 40, 42 and 60.
        /// </summary>
        public int IndentPixels
        {
            get
            {
                return IndentLevel * 20;
            }
        }

        public int ImageIndentPixels
        {
            get
            {
                return IndentPixels + 2;
            }
        }
        public int TextIndentPixels
        {
            get
            {
                return IndentPixels + ((Image != null) ? Image.Width + 4 : 0);
            }
        }

        public TreeListItem Parent;
        public List<TreeListItem> ChildItems { get; set; } = new List<TreeListItem>();

        public TreeListItem This
        {
            get { return this; }
        }

        public TreeListItem ThisValue
        {
            get { return this; }
        }

        public string ValueText
        {
            get
            {
                if (Value == null)
                {
                    return "";
                }

                return Value.ToString();
            }
        }

        public string ValueType
        {
            get
            {
                if (Value == null)
                {
                    return "";
                }
                return Value.GetType().ToString();
            }
        }

        public string NativeId { get; set; }
        public string NativeType { get; set; }
        public object NativeObject { get; set; }
        /// <summary>
        /// Separator between NativeType and the value in ValueKey; ParseValueKey splits at its
        /// first occurrence.
        /// </summary>
        public const string VALUEKEYSEP = "|~|";

        // used to hold the other database info about a type for use in prepopulating an object edit page
        public string ValueKey
        {
            // Adds the type prefix only when both parts are non-empty, e.g. NativeType Project
            // with Value 42 gives Project|~|42; otherwise the key is just ValueText.
            get
            {
                string sValueKey = ValueText;
                if (!string.IsNullOrEmpty(this.NativeType) && !string.IsNullOrEmpty(ValueText))
                {
                    sValueKey = this.NativeType + VALUEKEYSEP + sValueKey;
                }
                return sValueKey;
            }
        }

        public string Base64ImageUrl { get; set; } = "";

        public TreeListItem()
        {

        }

        public TreeListItem(String sText, string sValue)
        {
            Text = sText;
            Value = sValue;
            Image = null;
            IndentLevel = 0;
        }
        public TreeListItem(String sText, int nValue)
        {
            Text = sText;
            Value = nValue;
            Image = null;
            IndentLevel = 0;
        }
        public TreeListItem(String sText, object SetValue, Image Img) : this(sText, SetValue, Img, 0)
        {
        }
        public TreeListItem(String sText, string sValue, Image Img, int IndLevel)
        {
            Text = sText;
            Value = sValue;
            Image = Img;
            IndentLevel = IndLevel;
        }

        public TreeListItem(String sText, object SetValue, Image Img, int IndLevel)
        {
            Text = sText;
            Value = SetValue;
            Image = Img;
            IndentLevel = IndLevel;
        }

        /// <summary>
        /// The indent is one level deeper than the parent's, but the item is not added to
        /// parent.ChildItems; the caller must add it.
        /// </summary>
        public TreeListItem(TreeListItem parent, String sText, string sValue, Image Img)
        {
            Parent = parent;
            Text = sText;
            Value = sValue;
            Image = Img;
            if (parent != null)
            {
                IndentLevel = parent.IndentLevel + 1;
            }
        }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// When both values are non-null, two strings are equal if they match ignoring case, and
        /// other values are compared with Value.Equals. When either value is null, equality falls
        /// back to reference identity.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((obj != null) && (obj is TreeListItem))
            {
                TreeListItem item = (TreeListItem)obj;

                if ((this.Value != null) && (item.Value != null))
                {
                    if ((this.Value is string) && (item.Value is string))
                    {
                        string sThis = this.Value.ToString();
                        string sItem = item.Value.ToString();

                        if (string.Compare(sThis, sItem, true) == 0)
                        {
                            return true;
                        }

                        return (string.Compare(sThis, sItem, true) == 0);
                    }

                    return this.Value.Equals(item.Value);
                }
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// All items with a null value share the hash of the empty string.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Value != null)
                return this.Value.GetHashCode();

            return "".GetHashCode();
        }

        /// <summary>
        /// Copies only Text, Value, Image and IndentLevel, sharing the same value and image
        /// objects. The copy starts unchecked, with no parent, an empty child list, and no
        /// description or Native fields.
        /// </summary>
        public object Clone()
        {
            return new TreeListItem(Text, Value, Image, IndentLevel)
            {
                IndentLevel = IndentLevel
            };
        }

        /// <summary>
        /// Null and DBNull give 0. The listed numeric types go through Convert.ToInt32, which
        /// rounds fractions (2.6 gives 3) and throws on overflow. Any other type, decimal included,
        /// is parsed from its string form by Globals.StringToLong.
        /// </summary>
        public int IntValue
        {
            get
            {
                if ((this.Value == null) || (this.Value is DBNull))
                {
                    return 0;
                }
                if ((this.Value is Int16) ||
                    (this.Value is Int32) || (this.Value is Int64) || (this.Value is Double) || (this.Value is Single))
                {
                    return Convert.ToInt32(this.Value);
                }
                return Globals.StringToLong(this.Value.ToString());
            }
        }

        /// <summary>
        /// Pre-order, case-insensitive search on Text where the first match wins, so a parent hides
        /// a child with the same text. Every visited item needs a non-null Text.
        /// </summary>
        public static TreeListItem FindItemByName(List<TreeListItem> Items, string sFindName)
        {

            foreach (TreeListItem item in Items)
            {
                if (string.Compare(sFindName, item.Text.ToString(), true) == 0)
                {
                    return item;
                }
                if (item.ChildItems != null)
                {
                    TreeListItem sub_item = FindItemByName(item.ChildItems, sFindName);
                    if (sub_item != null)
                    {
                        return sub_item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same walk, comparing Value's string form, so the integer 42 matches "42". Every visited
        /// item needs a non-null Value.
        /// </summary>
        public static TreeListItem FindItemByValue(List<TreeListItem> Items, string sValue)
        {

            foreach (TreeListItem item in Items)
            {
                if (string.Compare(sValue, item.Value.ToString(), true) == 0)
                {
                    return item;
                }

                if (item.ChildItems != null)
                {
                    TreeListItem sub_item = FindItemByValue(item.ChildItems, sValue);

                    if (sub_item != null)
                    {
                        return sub_item;
                    }
                }
            }

            return null;
        }

        public static object FindItemValueByName(List<TreeListItem> Items, string sFindName)
        {
            ///This function works on the basis of the item name
            TreeListItem item = FindItemByName(Items, sFindName);
            if (item != null)
            {
                return item.Value;
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string, not null, when no item has that text or its value is null.
        /// </summary>
        public static string FindItemValueStringByName(List<TreeListItem> Items, string sFindName)
        {
            object oValue;

            ///This function works on the basis of the item name
            oValue = FindItemValueByName(Items, sFindName);

            if (oValue != null)
            {
                return oValue.ToString();
            }

            return "";
        }

        /// <summary>
        /// Entries that are not TreeListItem objects are added as null.
        /// </summary>
        public static string FindItemValueStringByName(System.ComponentModel.TypeConverter.StandardValuesCollection Collection, string sFindName)
        {
            List<TreeListItem> ltl = new List<TreeListItem>();

            foreach (var obj in Collection)
            {
                ltl.Add(obj as TreeListItem);
            }

            return FindItemValueStringByName(ltl, sFindName);
        }

        /// <summary>
        /// Clears Checked at every depth of the tree.
        /// </summary>
        public static void UncheckAllItems(List<TreeListItem> Items)
        {
            foreach (TreeListItem item in Items)
            {
                item.Checked = false;

                if (item.ChildItems != null)
                {
                    UncheckAllItems(item.ChildItems);
                }
            }
        }

        /// <summary>
        /// Orders by Text ignoring case and places this item before null, and before any object
        /// that is not a TreeListItem.
        /// </summary>
        public int CompareTo(TreeListItem other)
        {
            if (other == null)
            {
                return -1;
            }
            return string.Compare(Text, other.Text, true);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            TreeListItem other = (obj as TreeListItem);
            if (other == null)
            {
                return -1;
            }

            return this.CompareTo(other);
        }
        /// <summary>
        /// Each trimmed, non-empty token is matched first by value and then by text anywhere in the
        /// tree, and a match becomes checked. Unmatched tokens are ignored and earlier checks stay,
        /// so an exact selection needs UncheckAllItems first. E.g. "12, Pumps" checks the item
        /// valued 12 and the one named Pumps.
        /// </summary>
        public static void CheckSelectedItems(List<TreeListItem> TreeListItems, string ValueList)
        {
            if (TreeListItems == null)
            {
                return;
            }
            if (TreeListItems.Count == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(ValueList))
            {
                return;
            }

            char[] StringSplitter = { ',' };
            string[] astrTokens = ValueList.Split(StringSplitter);
            if (astrTokens == null)
            {
                return;
            }
            if (astrTokens.Length == 0)
            {
                return;
            }

            foreach (string sParam in astrTokens)
            {
                string sTag = sParam.Trim();

                if (!string.IsNullOrEmpty(sTag))
                {
                    TreeListItem tlItem = TreeListItem.FindItemByValue(TreeListItems, sTag);

                    if (tlItem == null)
                    {
                        tlItem = TreeListItem.FindItemByName(TreeListItems, sTag);
                    }
                    if (tlItem != null)
                    {
                        tlItem.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// For tree item that link to other items in the system, there is a suffix to the value to allow prepopulation of a type drop down
        /// </summary>
        /// <param name="sValueKey"></param>
        /// <param name="sType"></param>
        public static void ParseValueKey(ref string sValueKey, ref string sType)
        {
            // Splits at the first separator: the part before becomes sType and the part after
            // becomes sValueKey, e.g. Project|~|42 gives Project and 42. If sType came in as one
            // of the three listed categories, that category is kept instead. A key without the
            // separator leaves both arguments unchanged.
            if (!string.IsNullOrEmpty(sValueKey))
            {
                if (sValueKey.IndexOf(VALUEKEYSEP) >= 0)
                {
                    string sTypeCategory = sType;

                    sType = sValueKey.Substring(0, sValueKey.IndexOf(VALUEKEYSEP));       // object type on whose page the selection was made
                    sValueKey = sValueKey.Substring(sValueKey.IndexOf(VALUEKEYSEP) + VALUEKEYSEP.Length);        //item id

                    if ((sTypeCategory == "Assembly lines") || (sTypeCategory == "Project managers") || (sTypeCategory == "Portfolios"))
                    {
                        sType = sTypeCategory;
                    }
                }
            }
        }

        /// <summary>
        /// Get the total number of items in the TreeListItems list and also the child items
        /// </summary>
        public static int GetTotalItems(List<TreeListItem> TreeListItems)
        {
            // Counts nodes at every depth, e.g. two roots, one of them with three children, give
            // 5.
            int nCount = TreeListItems.Count;

            foreach (TreeListItem tlItem in TreeListItems)
            {
                if (tlItem.ChildItems != null)
                {
                    nCount += GetTotalItems(tlItem.ChildItems);
                }
            }

            return nCount;
        }
    }
}
