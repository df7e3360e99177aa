// RptSubreport is used to put one report inside another one.
//

using System;
using System.Xml.Linq;
using cysafen;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace rptdata
{
    /// <summary>
    /// Report element that embeds another report file; SubReport is only set after LoadSubreport
    /// finds and loads the file, so it stays null when the path is empty or missing.
    /// </summary>
    public class RptSubreport : RptObject
    {
        public string        sPathname;      // path of subreport file (.pdf, .prp, etc.)
        public RptReport     SubReport;      // subreport object to use if this subreport is for a .prp file
        public bool          bApplyUserFilter;

        public string        sSubreportSQL;  // SQL statement to run instead of filter subreport SQL. The filter subreport SQL passed in will be ignored.

        // for display
        public bool          bFileExists;    // true if file exists

        //---------------------------------------------------------------
        // constructor
        //
        public RptSubreport( GlobalVars gv ) : base( gv )
        {
        }

        //---------------------------------------------------------------
        // put a string to describe variable
        //
        public override string ToString()
        {
            return sPathname + "," + sSubreportSQL;
        }

        //---------------------------------------------------------------
        // add to the display document
        //
        public override void AddToDisplayDocument()
        {
            // The filter is set before the subreport builds, so BuildDisplay below runs with it in
            // place.
            Report.SetSubreportFilter( this );

            // Advances the parent's Y position by this element's top offset before the subreport
            // or placeholder text is added beneath it.
            Report.AddDisplayDocumentYInches( dYPosInches );
            string sDetailSql, sGroupSql;

            // if subreport need to build report
            if ( SubReport != null )
            {
                sDetailSql = "";
                sGroupSql = "";
                // The detail SQL built by the subreport is recorded under its pathname; the group
                // SQL is not used here.
                SubReport.BuildDisplay( Report.ReportDisplayOptions, ref sDetailSql, ref sGroupSql );
                Report.AddSubprojectSql( sPathname, sDetailSql );
            }

            // gen missing file object
            else
            {
                // Without a loaded subreport a placeholder text block is shown instead, so the
                // designer still sees why nothing rendered.
                bool bExist;
                bExist = File.Exists( sPathname );

                string sText;
                sText = "";
                if ( !bExist )
                {
                    if ( string.IsNullOrEmpty( sPathname ) )
                        sText = "No pathname supplied";
                    else
                        sText = "Path does not exist: " + sPathname;
                }

                // The file exists but loading gave no report object, for example when
                // LoadFromFileOrRecord failed.
                if ( string.IsNullOrEmpty( sText ) )
                    sText = "SubReport has no report object";

                RptText rpttext;
                rpttext = new RptText( Report.GlobalVars );
                rpttext.Report = Report;
                rpttext.sText = sText;
                rpttext.dXPosInches = 0.0;
                rpttext.dYPosInches = 0.0;
                // The placeholder is a fixed 7 by 4 inch block at the origin, and its height is
                // added so later content starts below it.
                rpttext.dWidthInches = 7.0;
                rpttext.dHeightInches = 4.0;
                rpttext.AddToDisplayDocument();
                Report.AddDisplayDocumentYInches( rpttext.dHeightInches );
            }
        }

        //---------------------------------------------------------------
        // set path of subreport .prp file
        //
        public void SetPathname( Object obj )
        {
            // The old path is kept so that setting the same path again does not reload the
            // subreport.
            string sPathname0 = sPathname;

            // Accepts either a plain string or the property grid's FileOpenPathProperty; any other
            // type leaves the path null.
            sPathname = obj as string;
            if (obj is FileOpenPathProperty pathProperty)
                sPathname = pathProperty.Text;

            if ( sPathname0 ==  sPathname )
                return;

            string sError;
            // The load error is dropped; the result shows only through bFileExists and SubReport.
            LoadSubreport(out sError);
        }

        //---------------------------------------------------------------
        // get design text to put plus name under cursor during drag & drop
        //
        public override string GetDesignText()
        {
            if ( string.IsNullOrEmpty( sPathname ) )
                return "Subreport";

            return Path.GetFileName( sPathname );
        }

        //---------------------------------------------------------------
        // get object value - return a string or null if not found
        //
        public override Object GetPropertyObjectValue(string sProperty)
        {
            switch( sProperty )
            {
                case "Path":
                    return new FileOpenPathProperty(sPathname, Path.GetFileName(sPathname));
                case "Filter subreport SQL":
                    return new MultilineTextProperty(sSubreportSQL);
                case "Apply user filter":
                    return bApplyUserFilter;
            }

            return base.GetPropertyObjectValue( sProperty );
        }

        //---------------------------------------------------------------
        // set object value
        //
        public override void SetPropertyObjectValue(string sProperty, Object obj)
        {
            Double d;
            // The parsed number is not used by any property handled here.
            d = Globals.StringToDouble( obj as string );

            if ( obj is Double )
                d = (double) obj;

            switch ( sProperty )
            {
                case "Path":
                    SetPathname( obj );
                    return;

                case "Filter subreport SQL":
                    sSubreportSQL = obj as string;
                    return;

                case "Apply user filter":
                    bApplyUserFilter = Globals.StringToBool( obj );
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

        //-----------------------------------------------------------
        // get subreport as new object
        //
        // returns false and sets sError on failure.
        //
        // sets SubReport on success
        //
        public bool LoadSubreport( out string sError )
        {
            sError = "";

            string sFindError;
            // The location FindSubreport resolves replaces sPathname, so a saved report stores
            // where the file was actually found.
            string sFound = FindSubreport( out sFindError );
            if ( !string.IsNullOrEmpty( sFound ) )
                sPathname = sFound;

            bFileExists = File.Exists(sPathname);

            if ( bFileExists )
            {
                // load subreport into new report - can be .prp file or .htm file.
                SubReport = new RptReport( Report.GlobalVars );
                // The subreport shares the parent's connection and is linked to the parent through
                // AddToReport.
                SubReport.sSQLConnect = Report.sSQLConnect;
                SubReport.AddToReport = Report;
                string sError2 = "";
                if ( !SubReport.LoadFromFileOrRecord( sPathname, ref sError2 ) )
                {
                    sError += "Subreport load: " + sError2;
                    SubReport = null;
                    return false;
                }

                return true;
            }

            sError = "File does not exist: " + sPathname;
            SubReport = null;
            return false;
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
                RptReport.GetXlmValue( XElement, "PATHNAME", out sPathname );
                RptReport.GetXlmValue( XElement, "SQLSUB", out sSubreportSQL );
                RptReport.GetXlmValue( XElement, "APPLYUF", true, out bApplyUserFilter );
                // A failed subreport load still returns true, so the parent report loads and the
                // element shows a placeholder; the load message is left in sError.
                LoadSubreport( out sError );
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
            // Null strings are written as empty so every element is always present on save.
            XElement xElement = new XElement("OBJSUB");

            // add sub specific elements
            xElement.Add( 
                new XElement( "PATHNAME", sPathname == null ? "" : sPathname ),
                new XElement( "SQLSUB", sSubreportSQL == null ? "" : sSubreportSQL ),
                new XElement( "APPLYUF", bApplyUserFilter ) );

            // add base elements
            base.AddElements( xElement );

            return xElement;
        }

        //------------------------------------------------------------------------
        // find subreport filename
        //
        // if inputs are missing, return empty string and sets sError.
        //
        public string FindSubreport( out string sError )
        {
            // Search order: the path as given, the main report's folder, its subreports folder,
            // then a subreports folder one level up. Only the file name is kept from the stored
            // path.
            sError = "";

            // Without a report or its own path there is no folder to search from, so an empty
            // string is returned.
            if ( Report == null )
            {
                sError = "No report object";
                return "";
            }

            if ( string.IsNullOrEmpty( sPathname ) )
            {
                sError = "No path supplied";
                return "";
            }

            if ( string.IsNullOrEmpty( Report.sPathname ) )
            {
                sError = "No report path supplied";
                return "";
            }

            string sFileName;
            sFileName = Path.GetFileName( sPathname );
            if ( string.IsNullOrEmpty( sFileName ) )
            {
                sError = "No filename supplied";
                return "";
            }

            if ( File.Exists( sPathname ) )
                return sPathname;

            string sParentDir;
            string sFound;

            // check path where main report is
            sParentDir = Path.GetDirectoryName( Report.sPathname );
            sFound = Path.Combine( sParentDir, sFileName );
            if ( File.Exists( sFound ) )
                return sFound;

            // check path where main report is in subdir subreports
            sParentDir = Path.GetDirectoryName( Report.sPathname );
            sParentDir = Path.Combine( sParentDir, @"subreports" );
            sFound = Path.Combine( sParentDir, sFileName );
            if ( File.Exists( sFound ) )
                return sFound;

            // go up a level and check path where main report is in subdir subreports
            sParentDir = Path.GetDirectoryName( Report.sPathname );
            // GetParent returns null at a drive root, where there is no level up to search.
            DirectoryInfo parentDir = Directory.GetParent( sParentDir );
            if ( parentDir == null )
                return sPathname;
            sParentDir = parentDir.FullName;
            sParentDir = Path.Combine( sParentDir, @"subreports" );
            sFound = Path.Combine( sParentDir, sFileName );
            if ( File.Exists( sFound ) )
                return sFound;

            // Not found anywhere: the stored path is returned unchanged.
            return sPathname;
        }
    }
}
