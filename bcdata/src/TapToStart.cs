/*
 * Stores the data for one displayed list item (image, text, value and its id, tooltip, database
 * table, two Type references and a click function name) exactly as passed in; TapToStart holds
 * nothing.
 */
using System;

namespace bcdata
{
	public class TapToStart
	{
		public TapToStart ()
		{

		}

	}

	// Single item in list of items to display
	public class TapToStartItem
	{
		public string sImage = "";
		public string sText = "";
		public string sValue = "";
		public string sValueId = "";
		public string sDbTable = "";
		public string sToolTip = "";

		public Type ObjectType = null;
		public Type PropertyType = null;
		public string sClickFunction = "";

		public TapToStartItem (string img, string name, string value, string valueid, string tooltip, Type objtype, Type proptype, string dbtable, string onclick)
		{
			sImage = img;
			sText = name;
			sValue = value;
			sValueId = valueid;
			sDbTable = dbtable;
			// The tooltip is set from the tooltip argument.
			sToolTip = tooltip;

			ObjectType = objtype;
			PropertyType = proptype;
			sClickFunction = onclick;
		}

		/// <summary>
		/// Sets only the text, so every other string stays empty and both Type fields stay null.
		/// </summary>
		public TapToStartItem (string name)
		{
			sText = name;
		}
	}

}
