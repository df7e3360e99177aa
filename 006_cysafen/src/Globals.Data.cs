using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace cysafen
	{
	// The members of Globals that take the library's own types (GlobalVars, TreeListItem), kept
	// apart so that Globals.cs builds on its own.
	public static partial class Globals
		{
		// SQL Server date literals ('yyyy-MM-dd', 'yyyy-MM-dd HH:mm:ss'); MS Access takes #...#.
		// bQuotes false leaves the delimiters off, for SQL that has its own.
		public static string BuildSQLQueryDateString(GlobalVars GlobalVars, DateTime Date, bool bQuotes = true)
		 {
			return SqlDateLiteral(GlobalVars, Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), bQuotes);
		 }
		public static string BuildSQLQueryDateTimeString(GlobalVars GlobalVars, DateTime Date, bool bQuotes = true)
		 {
			return SqlDateLiteral(GlobalVars, Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), bQuotes);
		 }
		static string SqlDateLiteral(GlobalVars GlobalVars, string sDate, bool bQuotes)
		 {
			if(!bQuotes)
				return sDate;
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

		// from 010_st CreateObjectFromType, handing the GlobalVars to a constructor that takes them.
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
		}
	}
