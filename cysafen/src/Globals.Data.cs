using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace cysafen
	{
	// The members of Globals that take the library's own types (GlobalVars, TreeListItem), kept
	// apart so that Globals.cs builds on its own.
	public static partial class Globals
		{
		// SQL Server date literals ('yyyy-MM-dd', 'yyyy-MM-dd HH:mm:ss'); MS Access takes #...#.
		// bUtc tells whether the caller passes a UTC time ("UTC Date Passed In"); the date is written as given.
		public static string BuildSQLQueryDateString(GlobalVars GlobalVars, DateTime Date, bool bUtc = true)
		 {
			return SqlDateLiteral(GlobalVars, Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
		 }
		public static string BuildSQLQueryDateTimeString(GlobalVars GlobalVars, DateTime Date, bool bUtc = true)
		 {
			return SqlDateLiteral(GlobalVars, Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
		 }
		static string SqlDateLiteral(GlobalVars GlobalVars, string sDate)
		 {
			string sDelim = (GlobalVars != null && GlobalVars.bMsAccess) ? "#" : "'";
			return sDelim + sDate + sDelim;
		 }

		public static TypeConverter.StandardValuesCollection GetMonthChoices()
		 {
			ArrayList Items = new ArrayList();
			for(int i = 1; i <= 12; i++)
				Items.Add(new TreeListItem(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i), i.ToString()));
			return new TypeConverter.StandardValuesCollection(Items);
		 }

		// from st CreateObjectFromType, handing the GlobalVars to a constructor that takes them.
		public static object CreateObjectFromTypeWithGlobalVars(string sType, GlobalVars GlobalVars)
		 {
			if(string.IsNullOrEmpty(sType))
				return null;
			Type type = Type.GetType(sType);
			if(type == null)
			 {
				// the compiled assemblies might not actually be in this executing assembly, so
				// construct a long type name that includes the last assembly
				if (sType.IndexOf('.') > 0)
				 {
					string sAssembly = sType.Split(new char[] { ',', '.' })[0];
					try
					 {
						Assembly cysafenAssembly = Assembly.Load(sAssembly);
						if (cysafenAssembly != null)
							type = cysafenAssembly.GetType(sType);
					 }
					catch(Exception)
					 { }
				 }
			 }
			if(type == null)
				return null;
			if(type.GetConstructor(new Type[] { typeof(GlobalVars) }) != null)
				return Activator.CreateInstance(type, GlobalVars);
			return Activator.CreateInstance(type);
		 }

		// from st
		public static int FindAndSelectByValue(ComboBox ComboBox, string sValue)
		 {
			if (string.IsNullOrEmpty(sValue))
				return -1;

			int n = ComboBox.Items.Count;
			// first try and find by sValue
			for (int i = 0; i < n; i++)
			{
				TreeListItem Item = (TreeListItem)ComboBox.Items[i];
				if (Item != null && string.Compare(sValue, (string)Item.Value, true)== 0)
				{
					ComboBox.SelectedIndex = i;
					return i;
				}
			}

			return -1;
		}
		public static int FindAndSelectByValue(ComboBox ComboBox, int nValue)
		 {
			// first try and find by nValue
			int n = ComboBox.Items.Count;
			for(int i = 0; i < n; i++)
			 {
				TreeListItem Item = (TreeListItem)ComboBox.Items[i];
				if(Item != null && nValue == (int)Item.Value)
				 {
					ComboBox.SelectedIndex = i;
					return i;
				 }
			 }

			return -1;
		}
		// Active users, each under its parent, indented by level (the traversal of bc's
		// FillUserDropDown); the items are TreeListItems so FindAndSelectByValue finds them.
		public static void FillUserDropDown(UserSet UserSet, System.Windows.Forms.ComboBox DropDown)
		 {
			DropDown.Items.Clear();
			if (UserSet.Tables["Users"] == null)
				return;
			AddUsersByParent(UserSet, DropDown, "", 0);
		 }
		static void AddUsersByParent(UserSet UserSet, System.Windows.Forms.ComboBox DropDown, string sFindParentId, int nLevel)
		 {
			foreach (System.Data.DataRow row in UserSet.Tables["Users"].Rows)
			 {
				string sActive = row["Active"].ToString().ToLower();
				string sParent = row["ParentUID"].ToString();
				if ((sActive == "1" || sActive == "true") && String.Compare(sParent, sFindParentId, true) == 0)
				 {
					DropDown.Items.Add(new TreeListItem(new string(' ', nLevel * 2) + row["User"].ToString(), row["GUID"].ToString()));
					AddUsersByParent(UserSet, DropDown, row["GUID"].ToString(), nLevel + 1);
				 }
			 }
		 }

		// "start - end" as DateRange.ToString writes it; false (and a null range) when either
		// date is not valid.
		public static bool ParseDateRange(string sDateRange, out DateRange DateRange)
		 {
			DateRange = null;
			string[] Parts = (sDateRange ?? "").Split(new string[] { " - " }, StringSplitOptions.None);
			if (Parts.Length != 2 || !IsValidDate(Parts[0].Trim()) || !IsValidDate(Parts[1].Trim()))
				return false;
			DateRange = new DateRange(Parts[0].Trim(), Parts[1].Trim());
			return true;
		 }
		public static bool IsValidDateRange(string sDateRange)
		 {
			DateRange DateRange;
			return ParseDateRange(sDateRange, out DateRange);
		 }

		// The program's grids keep numbers as text: a column is numeric when its GridColumn has
		// a numeric value type or the hours (F2) or currency (C) format.
		public static bool IsStColumnNumeric(System.Data.DataColumn Column)
		 {
			GridColumn GC = Column == null ? null : BaseDataSet.GetDataTableGridColumn(Column);
			if (GC == null)
				return false;
			return IsNumericType(GC.ValueType) || GC.sColmFmt == "F2" || GC.sColmFmt == "C";
		 }
		}
	}
