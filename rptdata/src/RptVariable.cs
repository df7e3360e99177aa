/*
 * Shows the value of a named report variable as a report object. GetData looks the name up in
 * Report.Variable and returns a DataTable as is, or any other value as its string. UseBorderStyle
 * and CalcDrawRect switch to table handling only outside design mode, and only when that same
 * lookup yields a DataTable. The variable name is the one piece of own state: it is set through
 * SetValueByString or the "Variable" property and stored in an "OBJVARIABLE" element.
 */
using System;
using System.Xml.Linq;
using System.Drawing;
using System.Data;
using cysafen;

namespace rptdata
{
    public class RptVariable : RptObject
    {
        public string sVariable;

        // constructor
        public RptVariable( GlobalVars gv ) : base( gv )
        {
        }

        /// <summary>
        /// Returns "" for an empty name or a null lookup result, so callers get a string unless the
        /// variable holds a DataTable. For example, a variable holding the integer 42 comes back as
        /// "42".
        /// </summary>
        public override Object GetData()
        {
            if ( string.IsNullOrEmpty( sVariable ) )
                return "";

            object obj;
            obj = Report.Variable[ sVariable ];
            if ( obj == null )
                return "";

            if ( obj is System.Data.DataTable )
                return Report.Variable[ sVariable ];

            return Report.Variable[ sVariable ].ToString();
        }

        //---------------------------------------------------------------
        // get design text to put plus name under cursor during drag & drop
        //
        public override string GetDesignText()
        {
            return sVariable;
        }

        //---------------------------------------------------------------
        // put a string to describe 
        //
        public override string ToString()
        {
            return sVariable;
        }

        //---------------------------------------------------------------
        // set value by a string
        //
        public override void SetValueByString(string sValue)
        {
            sVariable = sValue;
        }

        /// <summary>
        /// The border style applies only at run time, and only to DataTable values. In design mode
        /// the variable's value is never looked up.
        /// </summary>
        public override bool UseBorderStyle(bool bDesignMode)
        {
            if ( bDesignMode )
                return false;

            object obj;
            obj = Report.Variable[ sVariable ];
            if ( obj == null )
                return false;

            if ( obj is System.Data.DataTable )
                return true;

            return false;
        }

        //---------------------------------------------------------------
        // calculate draw rect - convert rel to actual pixel position
        //
        public override RectangleF CalcDrawRect(bool bDesignMode)
        {
            // In design mode the stored inch values are returned directly, with no base
            // conversion. For example, position (1, 2) and size 3 x 0.5 give RectangleF(1, 2, 3,
            // 0.5).
            if ( bDesignMode )
                return new RectangleF( (float) dXPosInches, (float) dYPosInches, (float) dWidthInches, (float) dHeightInches );

            RectangleF rect;
            rect = base.CalcDrawRect( bDesignMode );

            // At run time the rect from the base class is passed by ref, so the DataTable
            // adjustment can change it before it is returned.
            CalcAndAdjustDrawRectForDataTable( ref rect );
            return rect;
        }

        //---------------------------------------------------------------
        // get object value - return a string or null if not found
        //
        public override Object GetPropertyObjectValue(string sProperty)
        {
            if ( sProperty == "Variable" )
                return sVariable;

            return base.GetPropertyObjectValue( sProperty );
        }

        //---------------------------------------------------------------
        // set object value
        //
        public override void SetPropertyObjectValue(string sProperty, Object obj)
        {
            Double d;
            d = Globals.StringToDouble( obj as string );

            if ( obj is Double )
                d = (double) obj;

            // Only "Variable" is handled here; every other property name falls through to the base
            // class.
            if ( sProperty == "Variable" )
            {
                // A value that is not a string sets the name to null, so GetData then returns "".
                sVariable = obj as string;
                return;
            }

            base.SetPropertyObjectValue( sProperty, obj );
        }

        //---------------------------------------------------------------
        // get choice list for a property - this can be used with keyword "COMBO_CHOICES_EXTENDED" in the name
        //
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            return base.GetPropertyComboBoxListChoices( sProperty, bAddAllOption, bAddNoneOption );
        }

        //---------------------------------------------------------------
        // load object
        //
        public override bool Load( XElement XElement, ref string sError )
        {
            // Base fields are loaded first; if that fails, false is returned before the variable
            // name is read.
            if ( !base.Load( XElement, ref sError ) )
                return false;

            try
            {
                RptReport.GetXlmValue( XElement, "VARIABLE", out sVariable );
                return true;
            }
            catch ( Exception ex )
            {
                sError += ex.Message;
                return false;
            }
        }

        //----------------------------------------------------------
        // save to XML
        //
        public override XElement Save()
        {
            // A null name is written as an empty VARIABLE element, and the base elements are
            // appended after it.
            XElement xElement = new XElement("OBJVARIABLE");

            // add variable specific elements
            xElement.Add( 
                new XElement( "VARIABLE", sVariable == null ? "" : sVariable ) );

            // add base elements
            base.AddElements( xElement );

            return xElement;
        }
    }
}
