/*
 * Holds a dialog title, a display name and a list of TreeListItem choices; ToString returns the
 * display name, and the list passed in is stored by reference, not copied.
 */
using System.Collections.Generic;

namespace cysafen
{
	public class CheckListProperty
	{
		public string sTitle = "Select choices below";
		public string sDisplayText = "Items";
		public List<TreeListItem> Items = new List<TreeListItem>();

		public CheckListProperty(string title, string name, List<TreeListItem> items)
		{
			sTitle = title;
			sDisplayText = name;
			Items = items;
		}
		public override string ToString()
		{
			return sDisplayText;
		}
	}
}
