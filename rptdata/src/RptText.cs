using System;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
    /// <summary>
    /// Static text element; also used for the placeholder text that RptSubreport shows.
    /// </summary>
    public class RptText : RptObject
    {
        public string sText;

        // constructor
        public RptText( GlobalVars gv ) : base( gv )
        {
        }

        //---------------------------------------------------------------
        // display method - to get display text as is
        //
        public override string GetFormattedText()
        {
            return sText;
        }

        //---------------------------------------------------------------
        // get design text to put plus name under cursor during drag & drop
        //
        public override string GetDesignText()
        {
            return sText;
        }

        //---------------------------------------------------------------
        // put a string to describe 
        //
        public override string ToString()
        {
            return sText;
        }

        //---------------------------------------------------------------
        // get object value - return a string or null if not found
        //
        public override Object GetPropertyObjectValue(string sProperty)
        {
            if ( sProperty == "Text" )
                return sText;

            return base.GetPropertyObjectValue( sProperty );
        }

        //---------------------------------------------------------------
        // set object value
        //
        public override void SetPropertyObjectValue(string sProperty, Object obj)
        {
            Double d;
            // The parsed number is not used; only the Text property is handled here.
            d = Globals.StringToDouble( obj as string );

            if ( obj is Double )
                d = (double) obj;

            if ( sProperty == "Text" )
            {
                // A value that is not a string sets the text to null, which Save writes as an
                // empty TEXT element.
                sText = obj as string;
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
            if ( !base.Load( XElement, ref sError ) )
                return false;

            try
            {
                RptReport.GetXlmValue( XElement, "TEXT", out sText );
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
            XElement xElement = new XElement("OBJTEXT");

            // add text specific elements
            xElement.Add( 
                new XElement( "TEXT", sText == null ? "" : sText ) );

            // add base elements
            base.AddElements( xElement );

            return xElement;
        }
    }
}
