/*
 * Maps an object to a grouping id and display text; the base class answers empty strings for both,
 * and the subclass uses the object's ToString as the id and turns an int into a view-type name
 * through ColumnSet.
 */
using System;

namespace cysafen
{
    public class RecordsetPropertyGrouper
    {
        public GlobalVars GlobalVars;

        public RecordsetPropertyGrouper(GlobalVars gv)
        {
            this.GlobalVars = gv;
        }

        public virtual string GetUniqueId(object obj)
        {
            return "";
        }


        public virtual String GetTextValue(object obj)
        {
            return "";
        }
    }


    public class CustomColumnViewTypePropertyGrouper : RecordsetPropertyGrouper
    {
        public CustomColumnViewTypePropertyGrouper(GlobalVars gv) : base(gv)
        { }

        public override string GetUniqueId(object obj)
        {
            if (obj == null) return "";
            return obj.ToString();
        }


        public override String GetTextValue(object obj)
        {
            if (obj == null) return "";

            int Id = 0;
            // A non-null object that is not an int keeps Id 0, so it gets the text of view type 0
            // rather than an empty string.
            if (obj is int) Id = (int)obj;

            ColumnSet.VIEW_TYPE Type = (ColumnSet.VIEW_TYPE)Id;
            return new ColumnSet(this.GlobalVars).ViewTypeToString(Type);
            
        }

    }
}
