/*
 * Report item that shows the value of a named report variable. At run time GetData looks the name
 * up in Report.Variable. A DataTable value is passed through whole and switches on border drawing
 * and table-based sizing, while any other value is shown as its string. The name is edited as the
 * "Variable" property, set directly by SetValueByString and stored in an OBJVARIABLE element.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
	#region RptVariable

	public class RptVariable : RptObject
	{
		#region Global variables
		public string sVariable;

		#endregion
		#region Constructors
		public RptVariable(GlobalVars gv) : base(gv)
		{
		}
		#endregion

		#region Overridden functions
		/// <summary>
		/// Returns an empty string when no name is set or the variable has no value. Otherwise a
		/// DataTable is returned as itself and any other value through ToString.
		/// </summary>
		public override Object GetData()
		{
			if (string.IsNullOrEmpty(sVariable))
				return "";
			
			object o = Report.Variable[sVariable];
			if (o == null)
				return "";

			if (o is DataTable)
				return Report.Variable[sVariable];
			return Report.Variable[sVariable].ToString();
		}
		public override string GetDesignText()
		{
			return sVariable;
		}
		public override string ToString()
		{
			return sVariable;
		}

		public override void SetValueByString(string sValue)
		{
			sVariable = sValue;
		}

		/// <summary>
		/// Borders are drawn only outside design mode and only while the variable holds a
		/// DataTable.
		/// </summary>
		public override bool UseBorderStyle(bool bDesignMode)
		{
			if (bDesignMode)
				return false;

			object o = Report.Variable[sVariable];
			if (o == null)
				return false;
			
			if (o is DataTable)
				return true;
			return false;
		}

		/// <summary>
		/// In design mode the stored position and size are used as they are. At run time the base
		/// rectangle is adjusted by CalcAndAdjustDrawRectForDataTable.
		/// </summary>
		public override RectangleF CalcDrawRect(bool bDesignMode)
		{
			if (bDesignMode)
				return new RectangleF((float)dXPosInches, (float)dYPosInches, (float)dWidthInches, (float)dHeightInches);

			RectangleF R = base.CalcDrawRect(bDesignMode);
			CalcAndAdjustDrawRectForDataTable(ref R);
			return R;
		}

		#endregion

		#region GUI functions

		public override object GetPropertyObjectValue(string sProperty)
		{
			switch (sProperty)
			{
				case "Variable":
					return sVariable;
				default:
					return base.GetPropertyObjectValue(sProperty);
			}
		}

		public override void SetPropertyObjectValue(string sProperty, object obj)
		{
			string sValue = obj as String;
			double d = Globals.StringToDouble(sValue);

			if (obj is double)
				d = (double)obj;

			switch (sProperty)
			{
				case "Variable":
					// A value that is not a string clears the name to null.
					sVariable = obj as String;
					break;
				default:
					base.SetPropertyObjectValue(sProperty, obj);
					break;
			}
		}
		#endregion

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
		{		
			return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
		}

		#region Load/save functions
		public override bool Load(XElement XElement, ref string sError)
		{
			bool bOK = base.Load(XElement, ref sError);
			if (!bOK)
				return false;

			try
			{
				RptReport.GetXlmValue(XElement, "VARIABLE", out sVariable);
				return true;
			}
			catch (Exception ex)
			{
				sError += ex.Message;
				return false;
			}
		}

		public override XElement Save()
		{
			XElement XElement = new XElement("OBJVARIABLE");
			// A null name is saved as empty, with the base elements added after it.
			XElement.Add(new XElement("VARIABLE", sVariable != null ? sVariable : ""));
			base.AddElements(XElement);
			return XElement;			
		}
		#endregion

	}
	#endregion
}
