/*
 * Static text item in a report. The stored string is returned unchanged as its formatted text,
 * design text and ToString result. It is edited as the "Text" property and saved to and loaded
 * from an OBJTEXT element. RptSubreport also builds one on the fly to show its error messages.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
	#region RptText

	public class RptText : RptObject
	{
		#region Global variables
		public String sText;
		
		#endregion
		#region Constructors
		public RptText(GlobalVars gv) : base(gv)
		{
		}
		#endregion

		#region Overridden functions
		/// <summary>
		/// No formatting is applied, and a null text stays null.
		/// </summary>
		public override string GetFormattedText()
		{
			return sText;
		}

		public override string GetDesignText()
		{
			return sText;
		}
		public override string ToString()
		{
			return sText;
		}

		#endregion

		#region GUI function
		public override object GetPropertyObjectValue(string sProperty)
		{
			switch (sProperty)
			{
				case "Text":
					return sText;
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
				case "Text":
					// A value that is not a string sets the text to null.
					sText = obj as String;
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
				// Base fields load first; an exception while reading TEXT is appended to sError
				// and fails the load.
				RptReport.GetXlmValue(XElement, "TEXT", out sText);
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
			XElement XElement = new XElement("OBJTEXT");
			// Null text is written as an empty element, with the base elements added after it.
			XElement.Add(new XElement("TEXT", sText != null ? sText : ""));
			base.AddElements(XElement);
			return XElement;			
		}
		#endregion
	}
	#endregion
}
