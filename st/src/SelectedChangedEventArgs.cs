using System;
using cysafen;

namespace st
{
    /// <summary>
    /// A view's selected record changed: the record with its id and name.
    /// </summary>
    public class SelectedRecordChangedEventArgs : EventArgs
    {
        public BaseDataSet Record;
        public string sId;
        public string sName;

        public SelectedRecordChangedEventArgs(BaseDataSet Record, string sId, string sName)
        {
            this.Record = Record;
            this.sId = sId;
            this.sName = sName;
        }
    }

    /// <summary>
    /// A view's selected object (a time period, a report item...) changed, with its id and name.
    /// </summary>
    public class SelectedObjectChangedEventArgs : EventArgs
    {
        public object Object;
        public string sId;
        public string sName;

        public SelectedObjectChangedEventArgs(object Object, string sId, string sName)
        {
            this.Object = Object;
            this.sId = sId;
            this.sName = sName;
        }
    }
}
