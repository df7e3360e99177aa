/*
 * Binds a recordset to one column name and exposes that column as text. Text, GetValue and
 * SetValue are virtual so subclasses can compute or redirect it, and reads return empty text and
 * writes do nothing when the recordset or column name is missing.
 */
using System;
using System.Linq;

namespace cysafen
{
	public class RecordsetValueProperty
	{
		public BaseDataSet Recordset;
		public string sDbColumn = "";

		public RecordsetValueProperty(BaseDataSet Set, string sDbCol)
		{
			Recordset = Set;
			sDbColumn = sDbCol;
		}

		public virtual string Text
        {
			get
			{
				return GetValue();
			}
			set
			{
				SetValue(value);
			}
        }


		public virtual string GetValue()
		{
			if(Recordset==null)
			{
				return "";
			}
			if(string.IsNullOrEmpty(sDbColumn))
			{
				return "";
			}

			// Names containing "_Property" go through the recordset's property-object store
			// instead of a plain column, and a stored object that isn't a string reads as null.
			if(sDbColumn.Contains("_Property"))
			{
				return Recordset.GetPropertyObjectValue(sDbColumn) as string;
			}
			return Recordset.GetValue(sDbColumn);
		}


		public virtual void SetValue(string sText)
		{
			if(Recordset==null)
			{
				return;
			}
			if(string.IsNullOrEmpty(sDbColumn))
			{
				return;
			}

			if(sDbColumn.Contains("_Property"))
			{
				Recordset.SetPropertyObjectValue(sDbColumn, sText);
				return;
			}
			Recordset.SetValue(sDbColumn, sText);
		}


		public virtual void SetPropertyObjectValue(object obj)
		{
			if(Recordset==null)
			{
				return;
			}
			if(string.IsNullOrEmpty(sDbColumn))
			{
				return;
			}
			// Unlike SetValue, this passes any object and skips the "_Property" check.
			Recordset.SetPropertyObjectValue(sDbColumn, obj);
		}


		public override string ToString()
		{
			return Text;
		}
	}
}
