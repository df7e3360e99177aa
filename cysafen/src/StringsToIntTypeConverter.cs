/*
 * Maps integer values to display strings by array position: StringValues[n] is the name for value
 * n. FromIntToString and FromStringToInt convert in both directions. GetStandardValues builds one
 * TreeListItem per string, plus an optional unknown entry first, and chooses each icon from
 * ImageNames by the same index. The subclasses only set StringValues; for the "No", "Top",
 * "Bottom" ones the values are 0, 1 and 2.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;

namespace cysafen
{
    public class StringsToIntTypeConverter : TypeConverter
    {
        /// <summary>
        /// The default single empty entry keeps StringValues[0], used for null input, valid.
        /// </summary>
        public string[] StringValues = new string[] { "" };
        /// <summary>
        /// When this is shorter than StringValues, the remaining entries use sDefaultImageName.
        /// </summary>
        public string[] ImageNames = new string[] {};
        public string sDefaultImageName = "";

        /// <summary>
        /// Returned for an index outside StringValues, and used as the text of the optional unknown
        /// list entry.
        /// </summary>
        public string sUnknownValueName = "Unknown";
        public int nUnknownValue = -1;

        public bool bAddUnknowValueToValueList = false;


        public StringsToIntTypeConverter() 
        {
        }


        /// <summary>
        /// Null or DBNull gives the first string, not sUnknownValueName.
        /// </summary>
        public string FromIntToString(object value)
        {
            if (value == null || value is System.DBNull)
            {
                return StringValues[0];
            }
            Type t = value.GetType();
            // The value is parsed from its text, and a TreeListItem supplies IntValue instead;
            // e.g. 2 with "No", "Top", "Bottom" gives "Bottom".
            int n = Globals.StringToLong(value.ToString());
            TreeListItem item = value as TreeListItem;
            if (item != null)
            {
                n = item.IntValue;
            }
            // E.g. -1 or 5 against three strings gives sUnknownValueName.
            if (n < 0 || n >= StringValues.Length)
            {
                return this.sUnknownValueName;
            }
            return StringValues[n];
        }

        /// <summary>
        /// Exact, case-sensitive search that returns the first matching index, e.g. "Top" gives 1
        /// and "top" gives -1; a non-string value becomes null and gives -1.
        /// </summary>
        public int FromStringToInt(object value)
        {
            string s = value as string;
            int n = 0;
            foreach (string p in StringValues)
            {
                if (p == s)
                {
                    return n;
                }
                n++;
            }
            return -1;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<TreeListItem> list = new List<TreeListItem>();

            // The unknown entry comes first, carrying nUnknownValue and the default image.
            if (this.bAddUnknowValueToValueList)
            {
                var item = new TreeListItem(this.sUnknownValueName, this.nUnknownValue, Images.GetImageStatic(sDefaultImageName), 0);
                list.Add(item);
            }

            int n = 0;
            foreach (string s in StringValues)
            {
                String sIcon = sDefaultImageName;
                if (n < ImageNames.Length)
                {
                    sIcon = ImageNames[n];
                }
                // The item's value comes from FromStringToInt, so a repeated string gets the index
                // of its first occurrence.
                var item = new TreeListItem(s, this.FromStringToInt(s), Images.GetImageStatic(sIcon), 0);
                list.Add(item);
                n++;
            }

            return new TypeConverter.StandardValuesCollection(list);
        }
    }

    public class GroupByModeConverter : StringsToIntTypeConverter
    {
        public GroupByModeConverter()
        {
            // 0 means Project and 1 means Client.
            this.StringValues = new string[] { "Project", "Client" };
        }
    }

    public class GanttMiniMapPositionConverter : StringsToIntTypeConverter
    {
        public GanttMiniMapPositionConverter()
        {
            // 0 means No, 1 means Top and 2 means Bottom; the same mapping is used by each
            // subclass below.
            this.StringValues = new string[] { "No", "Top", "Bottom" };
        }
    }

    public class MiniWipPositionConverter : StringsToIntTypeConverter
    {
        public MiniWipPositionConverter()
        {
            this.StringValues = new string[] { "No", "Top", "Bottom" };
        }
    }

    public class ClockedInOutPositionConverter : StringsToIntTypeConverter
    {
        public ClockedInOutPositionConverter()
        {
            this.StringValues = new string[] { "No", "Top", "Bottom" };
        }
    }

    public class MiniResAllocPositionConverter : StringsToIntTypeConverter
    {
        public MiniResAllocPositionConverter()
        {
            this.StringValues = new string[] { "No", "Top", "Bottom" };
        }
    }

    public class NextDeadlinePositionConverter : StringsToIntTypeConverter
    {
        public NextDeadlinePositionConverter()
        {
            this.StringValues = new string[] { "No", "Top", "Bottom" };
        }
    }

    public class LowStockPositionConverter : StringsToIntTypeConverter
    {
        public LowStockPositionConverter()
        {
            this.StringValues = new string[] { "No", "Top", "Bottom" };
        }
    }

    public class MilestoneRunwayPositionConverter : StringsToIntTypeConverter
    {
        public MilestoneRunwayPositionConverter()
        {
            this.StringValues = new string[] { "No", "Top", "Bottom" };
        }
    }

    public class MiniApAgingPositionConverter : StringsToIntTypeConverter
    {
        public MiniApAgingPositionConverter()
        {
            this.StringValues = new string[] { "No", "Top", "Bottom" };
        }
    }
}
