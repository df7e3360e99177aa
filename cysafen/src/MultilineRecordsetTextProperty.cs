/*
 * Exposes one column of a BaseDataSet as a string Text property, alongside a plain-string holder
 * and subclasses that carry the same data. Every read and write goes through GetValue and
 * SetValue. These return "" or do nothing when no set or column is given. When the set's column
 * accessor throws, they fall back to its property-object accessor. The subclasses add no members
 * and only pass their arguments to the base constructors.
 */
using System;

namespace cysafen
{
    public class MultilineRecordsetTextProperty
    {
        public BaseDataSet RecordSet;

        /// <summary>
        /// Width and height default to 0 when the constructor is called without them.
        /// </summary>
        public int nDisplayWidth;
        public int nDisplayHeight;

        public string sDbColumn = "";

        // Display sizes named by comment level; level zero (0) lets the editor size itself.
        public static class CommentLevel
        {
            public const int LEVEL_ZERO = 0;
        }

        public MultilineRecordsetTextProperty(BaseDataSet Set, string sDbCol, int width = 0, int height = 0)
        {
            RecordSet = Set;
            sDbColumn = sDbCol;
            nDisplayWidth = width;
            nDisplayHeight = height;
        }

        /// <summary>
        /// Each access goes straight to the record set and nothing is cached, so ToString also
        /// reads the set every time.
        /// </summary>
        public string Text
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Returns "" for a missing set or column. If RecordSet.GetValue throws, the value comes
        /// from GetPropertyObjectValue instead, and the as cast yields null when that value is not
        /// a string.
        /// </summary>
        public string GetValue()
        {
            if (RecordSet == null)
            {
                return "";
            }

            if (String.IsNullOrEmpty(sDbColumn))
            {
                return "";
            }

            try
            {
                return RecordSet.GetValue(sDbColumn);
            }
            catch (Exception exc)
            {
                string sMsg = exc.Message;

                return RecordSet.GetPropertyObjectValue(sDbColumn) as string;
            }
        }

        /// <summary>
        /// Mirrors GetValue: without a set or column it returns silently. When RecordSet.SetValue
        /// throws, the text is written through SetPropertyObjectValue instead.
        /// </summary>
        public void SetValue(string sText)
        {
            if (RecordSet == null)
            {
                return;
            }
            if (String.IsNullOrEmpty(sDbColumn))
            {
                return;
            }
            try
            {
                RecordSet.SetValue(sDbColumn, sText);
            }
            catch (Exception exc)
            {
                string sMsg = exc.Message;
                RecordSet.SetPropertyObjectValue(sDbColumn, sText);
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class MultilineTextProperty
    {
        public string Text;

        public MultilineTextProperty(string sValue)
        {
            Text = sValue;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class MultilineModalDialogTextProperty : MultilineTextProperty
    {
        public MultilineModalDialogTextProperty(string sValue)
            : base(sValue)
        {
        }
    }

    /// <summary>
    /// Adds nothing to MultilineRecordsetTextProperty and forwards all four arguments unchanged;
    /// only the type differs.
    /// </summary>
    public class MultilineDialogRecordsetTextProperty : MultilineRecordsetTextProperty
    {
        public MultilineDialogRecordsetTextProperty(BaseDataSet Set, string sDbCol, int width = 0, int height = 0)
            : base(Set, sDbCol, width, height)
        {
        }
    }

    public class ProjectOutlineProperty : MultilineDialogRecordsetTextProperty
    {
        public ProjectOutlineProperty(BaseDataSet Set, string sDbCol, int width = 0, int height = 0)
            : base(Set, sDbCol, width, height)
        {


        }
    }
}
