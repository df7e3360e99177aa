/*
 * Adapts a single report item, a section or the whole report for the designer, and dispatches
 * every read, write, combo list, property list and menu request to whichever of those owners is
 * set. It also keeps cached copies of geometry, style, alignment and line style for display. The
 * position and size setters turn user edits into changes on the owner: X and Y are applied as
 * offsets, width and height as absolute values. A vertical drag on a section row becomes a height
 * change on a section. ObjectToHtml builds one HTML template full of TAG-* placeholders and fills
 * them from the cached fields, Style and Report. It then splits the result into a page-relative
 * copy and a copy shifted for a continuous multi-page document. The PROP_* strings connect the
 * property grid rows built by the Add*Properties helpers to the key lookups on RptObject,
 * RptSection and RptReport.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Drawing;
using System.Data.SqlTypes;

namespace rptdata
{
    /// <summary>
    /// Designer-side wrapper around one report item, one section or the whole report. Object,
    /// Section and Report are checked in that order: when Object is set it wins, otherwise Section,
    /// otherwise the report itself. Property reads and writes, combo choices, property lists and
    /// menus all follow this same precedence.
    /// </summary>
    public class DisplayObject
    {
        //
        // Used to hold relevent display information about a report object

        public const string PROP_XPOS = "X Position";
        /// <summary>
        /// These strings are both the property-grid labels and the keys passed to
        /// Get/SetPropertyObjectValue, so renaming one changes the key the owning objects must
        /// match.
        /// </summary>
        public const string PROP_YPOS = "Y Position";
        /// <summary>
        /// Width and height keys are listed for both objects and sections. The section list only
        /// gets Height, because a section has no width or position of its own in this designer.
        /// </summary>
        public const string PROP_WIDTH = "Width";
        public const string PROP_HEIGHT = "Height";
        /// <summary>
        /// The same key means two things. An RptField shows it as the database column to display,
        /// and a group-header section shows it as the grouping column. Which one applies depends on
        /// whether AddObjectProperties or AddSectionProperties built the row.
        /// </summary>
        public const string PROP_COLUMN = "Column";
        public const string PROP_VARIABLE = "Variable";
        public const string PROP_SPECIAL = "Special";
        public const string PROP_TEXT = "Text";
        /// <summary>
        /// This key is made read-only in two places: by the ReadOnlyAttribute on its descriptors
        /// and by GetPropertyReadOnly. If it ever needs to become editable, both places must change
        /// together.
        /// </summary>
        public const string PROP_SECTION = "Section";
        /// <summary>
        /// Besides being the key for an object's style row, this value is also the category title
        /// of the style-name row in AddStyleProperties.
        /// </summary>
        public const string PROP_STYLE = "Style";
        public const string PROP_HALIGN = "Horzontal";
        public const string PROP_VALIGN = "Vertical";
        public const string PROP_NUMBER = "Number";
        /// <summary>
        /// Field, chart and grid property lists all share this currency key, along with the hours
        /// and decimal-point keys, each under its own category.
        /// </summary>
        public const string PROP_CURRENCY = "Currency";
        public const string PROP_HOURS = "Hours";
        public const string PROP_DECPOINTS = "Decimal points";
        public const string PROP_DATEFMT = "Date format";
        public const string PROP_DATELBL = "Date label";
        public const string PROP_WRAP = "Wrap text";
        public const string PROP_GROW = "Grow vertically";
        /// <summary>
        /// The font value also serves as the category title for the font name, size and style rows
        /// in AddStyleProperties. GetPropertyReadOnly reports the font row itself as not editable.
        /// </summary>
        public const string PROP_FONT = "Font";
        public const string PROP_SCRIPT = "Script";
        /// <summary>
        /// Sections, charts, grids and subreports each add a row with this key, each with its own
        /// description. Reads and writes for all of them go through this one string.
        /// </summary>
        public const string PROP_SUBREPORTSQL = "Filter subreport SQL";
        public const string PROP_APPLYUSERFILTER = "Apply user filter";
        public const string PROP_TITLE = "Title";
        public const string PROP_SUBTITLE = "Subtitle";
        public const string PROP_ORIENTATION = "Orientation";
        /// <summary>
        /// Both the report list and the subreport list use this key. Only the report's row carries
        /// a ReadOnlyAttribute, so a subreport path can be edited and a report path cannot.
        /// </summary>
        public const string PROP_PATHNAME = "Path";
        /// <summary>
        /// Table joins appear in the report list, the chart list and the grid list under this one
        /// key.
        /// </summary>
        public const string PROP_JOINS = "Table joins";
        public const string PROP_LEFTMARGIN = "Left";
        public const string PROP_TOPMARGIN = "Top";
        public const string PROP_RIGHTMARGIN = "Right";
        public const string PROP_BOTMARGIN = "Bottom";
        public const string PROP_GROUPEVERY = "Group for every";
        public const string PROP_SORTASC = "Sort ascending";
        public const string PROP_BREAKBEFORE = "Page break before";
        public const string PROP_BREAKAFTER = "Page break after";
        public const string PROP_ORDERBY = "Order by SQL";
        public const string PROP_GRAPHICTYPE = "Type";
        public const string PROP_GRAPHICROUND = "Rounding raduis";
        public const string PROP_USERWHERESQL = "Record SQL filter";
        public const string PROP_USERBEFORESQL = "Run SQL before";
        public const string PROP_USERAFTERSQL = "Run SQL after";
        public const string PROP_CHARTTYPE = "Chart type";
        public const string PROP_CHART3D = "3D";
        public const string PROP_CHARTLEGEND = "Show legend";
        public const string PROP_CHARTVALUELABELS = "Show value labels";
        public const string PROP_CHARTSERIESCOL = "Series column";
        public const string PROP_CHARTGROUPCOL = "Group column";
        public const string PROP_CHARTVALUECOL = "Value column";
        public const string PROP_CHARTSERIESEACH = "Series each";
        public const string PROP_CHARTGROUPEACH = "Group each";
        public const string PROP_CHARTTITLE = "Chart title";
        public const string PROP_CHARTSUBTITLE = "Chart subtitle";
        public const string PROP_CHARTXTITLE = "X Axis";
        public const string PROP_CHARTYTITLE = "Y Axis";
        public const string PROP_CHARTSTACKED = "Stacked";
        public const string PROP_GRIDCOLUMNCOL = "Colunms column";
        public const string PROP_GRIDROWCOL = "Rows column";
        public const string PROP_GRIDVALUECOL = "Values column";
        public const string PROP_GRIDCOLUMNEVERY = "Column every";
        public const string PROP_GRIDROWEVERY = "Row every";
        public const string PROP_GRIDCOLUMNHEADERS = "Column headers";
        public const string PROP_GRIDCOLUMNTOTALS = "Column totals";
        public const string PROP_GRIDROWHEADERS = "Row headers";
        public const string PROP_GRIDROWTOTALS = "Row totals";
        public const string PROP_GRIDCOLUMNSTYLE = "Column style";
        public const string PROP_GRIDROWSTYLE = "Row style";
        public const string PROP_GRIDVALUESTYLE = "Value style";
        public const string PROP_IMAGEPATHNAME = "Image pathname";
        public const string PROP_IMAGECOLUMN = "Image column";
        /// <summary>
        /// The image upload row sits next to the path and column rows. The actual transfer goes
        /// through UploadImage and DeleteImage, not through SetPropertyObjectValue.
        /// </summary>
        public const string PROP_IMAGEUPLOAD = "Upload";
        public const string PROP_FILTERNAME = "Filter name";
        public const string PROP_FILTERTYPE = "Filter data type";
        public const string PROP_FILTERCOLM = "Filter database column";
        public const string PROP_FILTERGROUP = "Filter group column";
        public const string PROP_FILTERQUERY = "Filter custom query";

        /// <summary>
        /// Style property keys, used only by AddStyleProperties.
        /// </summary>
        public const string PROP_STYLENAME = "Name";
        public const string PROP_FONTNAME = "Font name";
        public const string PROP_FONTSIZE = "Font size";
        public const string PROP_FONTSTYLE = "Font style";
        public const string PROP_FORECOLOR = "Foreground color";
        public const string PROP_BACKCOLOR = "Background color";
        public const string PROP_LINEWEIGHT = "Line weight";
        public const string PROP_LINESTYLE = "Line style";

        /// <summary>
        /// Parameter and result keys; their spelling is the lookup key.
        /// </summary>
        public const string PROP_PARAMNAME = "Parameter name";
        public const string PROP_PARAMVALUE = "Parameter value";
        public const string PROP_PARAMDEFVALUE = "Parameter default value";
        public const string PROP_PARAMPROMPT = "Parameter prompt";
        public const string PROP_PARAMHELP = "Parameter help msg";
        /// <summary>
        /// The SQL script row and the rows-and-columns row are both added as read-only results at
        /// the end of the grid list.
        /// </summary>
        public const string PROP_SQLSCRIPT = "SQL script";
        public const string PROP_GRIDROWSCOLS = "Rows and columns";

        /// <summary>
        /// This GUID is written into the HTML data-guid attribute and into every menu command this
        /// class builds, apart from the report and style entries. The value "RptReportDesignObject"
        /// is special: it makes GetMenuCmdItems skip the per-item, per-section and per-report
        /// entries.
        /// </summary>
        public string sGuid = "";
        /// <summary>
        /// The raw text used for the HTML body when there is no DrawObject. ObjectToHtml escapes a
        /// local copy before use, and the section delete prompt quotes it without escaping.
        /// </summary>
        public string sText = "";

        /// <summary>
        /// Report and Section are the only fields here marked with IgnoreDataMember. Object and
        /// Style carry no such attribute.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]  // Don't serialize these
        public RptReport Report = null;

        [System.Runtime.Serialization.IgnoreDataMember]  // Don't serialize these
        public RptSection Section = null;

        /// <summary>
        /// When set, Object takes priority for geometry getters, alignment, style and property
        /// dispatch. Menus, HTML output and AddCreateNewReportItems still dereference Report as
        /// well, so Report is needed alongside Object.
        /// </summary>
        public RptObject Object = null;
        /// <summary>
        /// This cached style is what ObjectToHtml, GetFontAsText, GetStyleAsText and GetStyleId
        /// read. It can differ from Object.Style, which GetRptStyleMenuCmdItems reads instead.
        /// </summary>
        public RptStyle Style = null;
        /// <summary>
        /// Type is compared only in GetDisplayName and SetYPosInches. All other behaviour here is
        /// decided by the runtime type of Object or by whether Section is set.
        /// </summary>
        public DISPLAYTYPE Type = DISPLAYTYPE.TEXT;
        /// <summary>
        /// The cached geometry is what ObjectToHtml renders, while the getters return the owner's
        /// values whenever Object (and, for Y and height, Section) is set. The two sets of values
        /// can therefore diverge if the owner is edited directly.
        /// </summary>
        public double dXPosInches = 0;
        public double dYPosInches = 0;
        public double dWidthInches = 0;
        public double dHeightInches = 0;
        public System.Drawing.RectangleF rObjectInches;
        public System.Drawing.Font Font = new System.Drawing.Font("Arial", 9.0f);
        public System.Drawing.Color ForeColor = Color.Black;
        /// <summary>
        /// The default is transparent, so an item with no explicit background draws none. At render
        /// time a white value is also treated as transparent.
        /// </summary>
        public System.Drawing.Color BackColor = Color.Transparent;
        public System.Drawing.Image Img;
        public bool bSelected = false;
        /// <summary>
        /// The setters store only codes of 0 or more that the object returns. Every reader below
        /// maps 0, 1 and 2 and uses a fallback for anything else.
        /// </summary>
        public int nHorzAlign = 0; // RptField.HORZ_ALIGN_LEFT
        public int nVertAlign = 0; // RptField.VERT_ALIGN_TOP
        /// <summary>
        /// This flag is passed to Object.UseBorderStyle, so whether a border appears can depend on
        /// design mode. It also makes DrawObjectToHtml and GetDrawObjectAsText show the object's
        /// design text instead of its drawn data.
        /// </summary>
        public bool bDesignMode = false;
        public double dRoundRadiusInches = 0;
        /// <summary>
        /// Default line weight of 0.01 inch.
        /// </summary>
        public double dLineWeightInches = 0.010f;
        public string sSectionName = "";
        public string sSectionId = "";
        /// <summary>
        /// The codes 0, 1 and 2 become solid, dashed and dotted in both border-style helpers. Any
        /// other code gives none.
        /// </summary>
        public int iLineStyle = 0; // RptGraphicLine.LINE_STYLE_SOLID;
        /// <summary>
        /// When DrawObject is set, the generic div shows it instead of sText. Only a DataTable
        /// produces content, through DrawObjectToHtml or, for plain text, GetDrawObjectAsText.
        /// </summary>
        public object DrawObject = null;

        /// <summary>
        /// Alignment codes 0, 1 and 2 map to near, center and far. Any other value falls back to
        /// near, as do the text and HTML variants below.
        /// </summary>
        public System.Drawing.StringAlignment GetHorzStringAlignment()
        {
            switch(nHorzAlign)
            {
                case 0: return System.Drawing.StringAlignment.Near;
                case 1: return System.Drawing.StringAlignment.Center;
                case 2: return System.Drawing.StringAlignment.Far;
                default: return System.Drawing.StringAlignment.Near;
            }
        }

        /// <summary>
        /// This is the same mapping as the horizontal version, read from nVertAlign, so 1 centers
        /// vertically and 2 aligns to the bottom.
        /// </summary>
        public System.Drawing.StringAlignment GetVertStringAlignment()
        {
            switch(nVertAlign)
            {
                case 0: return System.Drawing.StringAlignment.Near;
                case 1: return System.Drawing.StringAlignment.Center;
                case 2: return System.Drawing.StringAlignment.Far;
                default: return System.Drawing.StringAlignment.Near;
            }
        }

        /// <summary>
        /// Every display returns the same report image, whatever its Type, Object or Section.
        /// </summary>
        public string GetImageName()
        {
            return cysafen.Images.REPORT;
        }
        public string GetDisplayName()
        {
            // This stays empty when neither Object nor Section is set. A report-level display then
            // falls through to the type-name branch, unless its Type is REPORTPROP.
            string sDisplayName = "";

            if (Object != null)
            {
                sDisplayName = Object.GetDesignText();
            }
            else if (Section != null)
            {
                sDisplayName = Section.GetDesignIDText();
            }

            // Report properties always take this fixed name, even when a design text exists.
            if (Type == DisplayObject.DISPLAYTYPE.REPORTPROP)
            {
                return "Report properties";
            }
            else if(string.IsNullOrEmpty(sDisplayName))
            {
                // With no design text, the display type name is used with its first letter
                // capitalized, for example TEXT becomes "TEXT" after FirstCharToUpper.
                return cysafen.Globals.FirstCharToUpper(Type.ToString());
            }
            else
            {
                return sDisplayName;
            }
        }
        /// <summary>
        /// The description is the same constant for every display, whatever Object, Section or Type
        /// is set.
        /// </summary>
        public string GetDisplayDesc()
        {
            return "Report design object";
        }

        /// <summary>
        /// This returns exactly what the parameterless overload returns. The IncludePropertyNames
        /// argument does not change the list.
        /// </summary>
        public virtual List<cysafen.ContentPropertyDescriptor> GetPropertyDescriptors(ArrayList IncludePropertyNames)
        {
            return GetPropertyDescriptors();
        }

        /// <summary>
        /// A null or empty exclusion list returns the same list instance, not a copy. Descriptors
        /// with no kind attribute are always kept.
        /// </summary>
        public virtual List<cysafen.ContentPropertyDescriptor> ExcludePropertiesByKind(List<cysafen.ContentPropertyDescriptor> List, ArrayList ExcludePropertyKinds)
        {
            // Exclude properties from the property descriptor list by a category
            // 
            if (ExcludePropertyKinds == null || ExcludePropertyKinds.Count == 0)
            {
                return List;
            }
            // A new list is built, so the caller's list stays unchanged whenever filtering
            // actually applies.
            List<cysafen.ContentPropertyDescriptor> FilteredList = new List<cysafen.ContentPropertyDescriptor>();
            foreach (cysafen.ContentPropertyDescriptor PropDesc in List)
            {
                // Only the first PropertyKindFilterListAttribute on a descriptor counts. Any
                // further ones are ignored.
                cysafen.PropertyKindFilterListAttribute Attr = PropDesc.Attributes.OfType<cysafen.PropertyKindFilterListAttribute>().FirstOrDefault();
                if (Attr == null || !Attr.HasFilter(ExcludePropertyKinds)) // Must pass at least one of the three categories - schema, user or internal
                {
                    // A descriptor is dropped only when its attribute's HasFilter reports a match
                    // against the excluded kinds. HasFilter decides what counts as a match.
                    FilteredList.Add(PropDesc);
                }
            }
            return FilteredList;
        }

        public void SetXPosInches(double dNewXInches)
        {
            // Unlike the Y setter, the old X is the cached dXPosInches. The object gets only the
            // difference, so if the cache and Object.dXPosInches differ, that difference survives
            // the move.
            double dOldXInches = dXPosInches;
            dXPosInches = dNewXInches;

            // Example: the cache holds 1.0 and the new value is 1.5, giving an offset of +0.5. An
            // object whose own X was 1.2 then ends up at 1.7, not at 1.5.
            double dOffsetXInches = dNewXInches - dOldXInches;

            if (Object != null)
            {
                // The object's field is written directly here, whereas the Y path goes through
                // Object.SetYPosInches. Any logic in an object-side X setter is therefore not run.
                Object.dXPosInches += dOffsetXInches;
            }
        }

        public void SetYPosInches(double dNewYInches)
        {
            // The old value comes from GetYPos, not dYPosInches. For an item that is the object's
            // Y; for a section display it is the section height. The difference is therefore
            // measured against what the user actually saw.
            double dOldYInches = GetYPos();
            // The cached Y is updated for every kind of display, including section rows, even
            // though GetYPos reports the section height for those rows.
            dYPosInches = dNewYInches;

            double dOffsetYInches = dNewYInches - dOldYInches;

            if (Object != null)
            {
                // The object is moved by the same offset, for example old 1.0, new 1.25 moves the
                // object from its own Y down by 0.25.
                Object.SetYPosInches(Object.dYPosInches + dOffsetYInches);
            }
            else if (Section != null) // For report headers it's the section that's resized larger or smaller so that the items inside it don't move
            {
                // For a section row the drag changes a height instead of a position. Header and
                // detail-top rows resize the section above them, so dragging such a row down by
                // 0.25in makes the previous section 0.25in taller. If there is no previous
                // section, nothing changes.
                RptSection HeightSection = Section;
                if (Type == DisplayObject.DISPLAYTYPE.SECTIONHDR || Type == DisplayObject.DISPLAYTYPE.SECTIONDETAILTOP)
                {
                    // This path dereferences Report, so a section display must have its Report set
                    // before a vertical drag is applied.
                    HeightSection = Report.GetPreviousSection(Section);
                }

                if(HeightSection != null)
                {
                    // The height change goes through the section's own SetHeightInches.
                    // SetHeightInches on this class instead assigns Section.dHeightInches directly
                    // for a section row.
                    HeightSection.SetHeightInches(HeightSection.dHeightInches + dOffsetYInches);
                }
            }
        }

        /// <summary>
        /// Width is absolute, not an offset, and has no section branch. A section or report display
        /// therefore changes only its cached width.
        /// </summary>
        public void SetWidthInches(double dValue)
        {
            dWidthInches = dValue;

            if (Object != null)
            {
                Object.dWidthInches = dValue;
            }
        }

        public void SetHeightInches(double dValue)
        {
            // The cache is updated first for every kind of display, before the code decides which
            // owner, if any, also receives the value.
            dHeightInches = dValue;

            if (Object != null)
            {
                // The object's field is assigned directly, so any object-side height setter is
                // bypassed. The section's ResetMaxHeightInches below runs afterwards to pick up
                // the change.
                Object.dHeightInches = dValue;

                if (Object.Section != null)
                {
                    // The section's tallest-item height is recomputed after any item height change
                    // so the section can grow or shrink to fit.
                    Object.Section.ResetMaxHeightInches();
                }
            }
            else if (Object == null && Section != null)
            {
                // A section row's height is the section's own height. A report-level display
                // changes only the cached value.
                Section.dHeightInches = dValue;
            }
        }

        /// <summary>
        /// Rounded to three decimals for display in the grid, for example 1.23456 becomes 1.235.
        /// </summary>
        public double GetXPosAsRoundedDouble()
        {
            return System.Math.Round(GetXPos(), 3);
        }

        /// <summary>
        /// This uses the same three-decimal rounding as X. Because it goes through GetYPos, a
        /// section row shows its section height here: 0.33333 becomes 0.333.
        /// </summary>
        public double GetYPosAsRoundedDouble()
        {
            return System.Math.Round(GetYPos(), 3);
        }

        /// <summary>
        /// X has no section branch, so a section row reports its cached X. Only an object display
        /// reads from its owner.
        /// </summary>
        public double GetXPos()
        {
            if (Object != null)
            {
                return Object.dXPosInches;
            }
            return dXPosInches;
        }

        /// <summary>
        /// For a section row the Y value shown is the section height, which is what SetYPosInches
        /// adjusts.
        /// </summary>
        public double GetYPos()
        {
            if (Object != null)
            {
                return Object.dYPosInches;
            }
            else if (Object == null && Section != null)
            {
                return Section.dHeightInches;
            }
            return dYPosInches;
        }

        /// <summary>
        /// Width has no section branch, unlike height. A section row shows its cached width
        /// rounded, and an object shows its own width: 2.0004 becomes 2.
        /// </summary>
        public double GetWidthAsRoundedDouble()
        {
            if (Object != null)
            {
                return System.Math.Round(Object.dWidthInches, 3);
            }
            return System.Math.Round(dWidthInches, 3);
        }

        /// <summary>
        /// This follows the same precedence as GetYPos. A section row therefore shows its section's
        /// height, and only a report-level display falls back to the cached height.
        /// </summary>
        public double GetHeightAsRoundedDouble()
        {
            if (Object != null)
            {
                return System.Math.Round(Object.dHeightInches, 3);
            }
            else if (Object == null && Section != null)
            {
                return System.Math.Round(Section.dHeightInches, 3);
            }
            return System.Math.Round(dHeightInches, 3);
        }

        /// <summary>
        /// Null, non-string or empty values are ignored. A field object and the section can both
        /// receive the same full column name.
        /// </summary>
        public void SetFieldColumn(object obj)
        {
            // The as cast turns any non-string value, such as a number or DBNull, into null, and
            // the empty check then rejects it without an exception.
            string sCol = obj as string;
            if (string.IsNullOrEmpty(sCol) == false)
            {
                //
                // Set database column to display
                // - If this is coming from a field object, set that
                // - If this is coming from a group section, set that sCol also - group expressions use the full column name
                // - database driver for search paths removes the table name
                //
                RptField Field = Object as RptField;
                if (Field != null)
                {
                    Field.sFullColumn = sCol;
                }

                if (Section != null)
                {
                    Section.sFullColumn = sCol;
                }
            }
        }

        /// <summary>
        /// The name comes from the cached Style field, not from Object.Style. An empty string means
        /// no style is cached.
        /// </summary>
        public string GetStyleAsText()
        {
            if (Style != null)
            {
                return Style.sName;
            }
            return "";
        }

        /// <summary>
        /// This returns the cached style's GUID, or an empty string when no style is cached. Like
        /// the name getter, it never reads Object.Style.
        /// </summary>
        public string GetStyleId()
        {
            if (Style != null)
            {
                return Style.sGuid;
            }
            return "";
        }

        public void SetStyle(object obj)
        {
            // Object must be set; there is no null check here. A null result from the object means
            // the value was not accepted, and the cached Style is left as it was.
            RptStyle NewStyle = Object.SetStyle(obj);
            if(NewStyle == null)
            {
                return;
            }
            // The cache is updated only after the object has accepted the value, so Style and the
            // object's style stay in step on success.
            Style = NewStyle;
        }

        /// <summary>
        /// Text such as "Arial, 9, Bold, Italic", with the size written in the current culture.
        /// With no Style it is empty.
        /// </summary>
        public string GetFontAsText()
        {
            string sFont = "";

            if (Style != null)
            {
                sFont += Style.sFontName;
                // Under a comma-decimal culture a 9.5 size appears as "9,5". ObjectToHtml formats
                // the same size with en-US for CSS.
                sFont += ", " + Style.dFontSize.ToString();

                if (Style.bBold)
                {
                    sFont += ", Bold";
                }
                if (Style.bItalic)
                {
                    sFont += ", Italic";
                }
                if (Style.bUnderline)
                {
                    sFont += ", Underline";
                }
                if (Style.bStrikeout)
                {
                    sFont += ", Strikeout";
                }
                return sFont;
            }
            return "";
        }

        /// <summary>
        /// These are human-readable labels for the property grid. Out-of-range codes read as Left,
        /// matching the StringAlignment fallback to near.
        /// </summary>
        public string GetHorizontalAlignmentAsText()
        {
            switch(nHorzAlign)
            {
                case 0: return "Left";
                case 1: return "Center";
                case 2: return "Right";
                default: return "Left";
            }
        }

        /// <summary>
        /// Labels for the vertical codes: 0 gives Top, 1 Middle and 2 Bottom.
        /// </summary>
        public string GetVerticalAlignmentAsText()
        {
            switch (nVertAlign)
            {
                case 0: return "Top";
                case 1: return "Middle";
                case 2: return "Bottom";
                default: return "Left";
            }
        }

        /// <summary>
        /// These lowercase CSS values fill TAG-TEXT-ALIGN. A code of 1 produces text-align: center.
        /// </summary>
        public string GetTextAlignAsHtmlValue()
        {
            switch (nHorzAlign)
            {
                case 0: return "left";
                case 1: return "center";
                case 2: return "right";
                default: return "left";
            }
        }

        /// <summary>
        /// CSS vertical-align values for TAG-VERTICAL-ALIGN. Codes 0 to 2 give top, middle and
        /// bottom.
        /// </summary>
        public string GetVerticalAlignAsHtmlValue()
        {
            switch (nVertAlign)
            {
                case 0: return "top";
                case 1: return "middle";
                case 2: return "bottom";
                default: return "left";
            }
        }

        /// <summary>
        /// A negative result from the object means the value was rejected, so the cached alignment
        /// keeps its old value. With no Object nothing changes.
        /// </summary>
        public void SetHorizontalAlignment(object obj)
        {
            if (Object != null)
            {
                // The object interprets obj and returns the code it stored. For example, if it
                // maps the input to 2, nHorzAlign becomes 2, so the cache always holds what the
                // object actually accepted.
                int nAlign = Object.SetHorizontalAlignment(obj);
                if (nAlign >= 0)
                {
                    nHorzAlign = nAlign;
                }
            }
        }

        /// <summary>
        /// This uses the same accept-or-keep rule as the horizontal setter, updating nVertAlign
        /// only when the object returns a code of 0 or more.
        /// </summary>
        public void SetVerticalAlignment(object obj)
        {
            if (Object != null)
            {
                int nAlign = Object.SetVerticalAlignment(obj);
                if (nAlign >= 0)
                {
                    nVertAlign = nAlign;
                }
            }
        }

        /// <summary>
        /// Transparent is returned both when there is no style and when the style does not fill its
        /// background.
        /// </summary>
        public System.Drawing.Color GetStyleBackgroundColor()
        {
            if (Style == null)
            {
                return Color.Transparent;
            }
            else if(Style.bFillBack == false)
            {
                return Color.Transparent;
            }
            return Style.BackColor;
        }

        //
        // Return true if this display object is some type of graphic - line, rectangle or image
        //
        public bool IsRptGraphic()
        {
            // This is true for any RptGraphicLine, whether it is drawn as a single line or as a
            // rectangle. It is false for all other objects.
            return (Object as RptGraphicLine) != null;
        }

        //
        // Return true if this display object is a single, vertical or horizontal line
        //
        public bool IsSingleGraphicLine()
        {
            // A RptGraphicLine with bRect false is drawn as a single line using only the top
            // border; bRect true is a rectangle.
            RptGraphicLine RptLine = Object as RptGraphicLine;
            if(RptLine != null)
            {
                return !RptLine.bRect;
            }
            return false;
        }

        /// <summary>
        /// The object decides whether to draw a border, and the decision can depend on bDesignMode.
        /// A display with no object never gets border rules in ObjectToHtml.
        /// </summary>
        public bool UseBorderStyle()
        {
            if(Object != null)
            {
                return Object.UseBorderStyle(bDesignMode);
            }
            return false;
        }

        //
        // Return true if this display object is a rectangle graphic
        //
        public bool IsGraphicRectangle()
        {
            // For an RptGraphicLine this is the opposite of IsSingleGraphicLine. Both are false
            // for any other object or when Object is null.
            RptGraphicLine RptLine = Object as RptGraphicLine;
            if (RptLine != null)
            {
                return RptLine.bRect;
            }
            return false;
        }

        /// <summary>
        /// These type tests on Object decide which renderer ObjectToHtml uses. With a null Object
        /// all three are false, so the generic div is produced.
        /// </summary>
        public bool IsChart()
        {
            return (Object as RptChart) != null;
        }

        public bool IsGrid()
        {
            return (Object as RptGrid) != null;
        }

        public bool IsGraphicImage()
        {
            return (Object as RptGraphicImage) != null;
        }

        public string GetBorderStyleAsHtmlValue()
        {
            // Whether a border is drawn is decided by the object for the current design mode.
            // Codes outside 0 to 2 give "none".
            if (Object != null && Object.UseBorderStyle(bDesignMode) == true)
            {
                // Codes outside 0 to 2 match no case and leave the switch, reaching the final
                // none.
                switch (iLineStyle)
                {
                    case 0: return "solid";
                    case 1: return "dashed";
                    case 2: return "dotted";
                }
            }
            return "none";
        }

        /// <summary>
        /// This maps iLineStyle without asking the object. ObjectToHtml uses it for single lines,
        /// whose top border is always emitted.
        /// </summary>
        public string GetNonObjectBorderStyleAsHtmlValue()
        {
            switch (iLineStyle)
            {
                case 0: return "solid";
                case 1: return "dashed";
                case 2: return "dotted";
                default: return "none";
            }
        }

        /// <summary>
        /// Builds the HTML for this item and hands out two copies. The single-page copy is
        /// positioned within its page, and the multi-page copy is shifted down by dPageTop. Every
        /// TAG-* placeholder except TAG-POS-TOP is filled in first, so the returned string still
        /// contains TAG-POS-TOP. If anything throws, sError holds the message, the out strings stay
        /// empty, nothing is appended to MultiPageHtml, and whatever HTML was built so far is
        /// returned.
        /// </summary>
        public string ObjectToHtml(double dPageTop, int nPage, out string sSinglePageHtml, ref System.Text.StringBuilder MultiPageHtml, out double dMaxDisplayObjectBottom, out string sError)
        {
            // The out values are assigned before the try block, so they are defined even when an
            // exception skips the rest of the work.
            sSinglePageHtml = "";
            dMaxDisplayObjectBottom = 0.0;
            sError = "";

            string sHtml = "";

            // Escaping must come before the newline swap; otherwise the inserted <br> tags would
            // themselves be escaped into visible text.
            string sText = System.Security.SecurityElement.Escape(this.sText);
            sText = sText.Replace("\n", "<br>");

            try
            {
                // The three flags are mutually exclusive in practice, because each tests a
                // different type. The first match picks between the generic div and the renderer
                // owned by that object.
                bool bChart = this.IsChart();
                bool bGrid = this.IsGrid();
                bool bImage = this.IsGraphicImage();

                // Charts, grids and images produce their own markup. Only the remaining kinds use
                // the generic absolutely positioned div with placeholders.
                if (bChart == false && bGrid == false && bImage == false)
                {
                    // Full border rules appear only when the object asks for a border. Single
                    // lines also get top-border rules. The data-draghandles attribute falls back
                    // to 0 when there is no object, and data-pathname reads Report.sPathname, so
                    // Report must be set.
                    sHtml +=
                    "<div class=\"searchableitem lightgrayhover\" style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; overflow: hidden; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;font-weight: TAG-FONT-WEIGHT;text-align: TAG-TEXT-ALIGN;" +
                    (this.UseBorderStyle() ? "border-width: TAG-BORDER-WIDTH;" : "") +
                    (this.UseBorderStyle() ? "border-color: TAG-BORDER-COLOR;" : "") +
                    (this.UseBorderStyle() ? "border-style: TAG-BORDER-STYLE;" : "") +
                    (this.IsSingleGraphicLine() ? "border-top-width: TAG-BORDER-WIDTH;" : "") + // inches causes problems
                    (this.IsSingleGraphicLine() ? "border-top-color: TAG-BORDER-COLOR;" : "") +
                    (this.IsSingleGraphicLine() ? "border-top-style: TAG-BORDER-STYLE;" : "") +
                    "\"" +
                    "onclick=\"OnClickReportObject(this)\"" +
                    "ondblclick=\"OnDoubleClickReportObject(this)\"" +
                    "oncontextmenu=\"OnRightClickReportObject(this)\"" +
                    "data-guid=\"" + this.sGuid + "\"" +
                    "data-pathname=\"" + this.Report.sPathname + "\"" +

                    "data-draghandles=\"" + (this.Object != null ? this.Object.GetDragHandleBits() : 0) + "\"" +
                    "draggable=\"true\"" +
                    "ondragstart=\"OnDragStartMoveReportObject(event)\"" +
                    ">";

                    // With no DrawObject, the escaped text is shown. Otherwise DrawObjectToHtml
                    // supplies the body, and that body can itself contain TAG-VERTICAL-ALIGN and
                    // TAG-LINE-HEIGHT placeholders that are filled below.
                    if (this.DrawObject == null)
                    {
                        // This sText is the escaped local copy with <br> line breaks, not the raw
                        // field.
                        sHtml += "<span style =\"display:inline-block; vertical-align: TAG-VERTICAL-ALIGN; line-height: 100%;\">" + sText + "</span>";
                    }
                    else
                    {
                        sHtml += this.DrawObjectToHtml();
                    }

                    sHtml += "</div>";
                }
                else if (bChart == true)
                {
                    RptChart Chart = this.Object as RptChart;
                    if (Chart != null)
                    {
                        // The chart renderer receives this display and sets sError itself. Its
                        // markup then goes through the same placeholder replacements below as the
                        // generic div.
                        sHtml = Chart.ObjectToHtml(this, out sError);
                    }
                }
                else if (bGrid == true)
                {
                    RptGrid Grid = this.Object as RptGrid;
                    if (Grid != null)
                    {
                        sHtml = Grid.ObjectToHtml(this, out sError);
                    }
                }
                else if (bImage == true)
                {
                    RptGraphicImage Image = this.Object as RptGraphicImage;
                    if (Image != null)
                    {
                        sHtml = Image.ObjectToHtml(this, out sError);
                    }
                }

                // A local copy is used, so swapping white for transparent never changes the stored
                // BackColor.
                System.Drawing.Color bkColor = this.BackColor;

                //
                // PDF's that are being generated cannot draw using white as a background color
                //
                if (bkColor.ToArgb() == Color.White.ToArgb())
                {
                    bkColor = Color.Transparent;
                }

                // A missing Style leaves the border at zero width. Zero also selects white as the
                // border color below.
                double dBorder = 0.0;
                if (this.Style != null)
                {
                    // The style weight is divided by 100 to get inches, for example a weight of
                    // 1.0 becomes a 0.01in border and 2.5 becomes 0.025in.
                    dBorder = this.Style.dLineWeightInches / 100;
                }

                // Each Replace call swaps every occurrence of its tag. A tag that a renderer did
                // not emit is simply left untouched.
                sHtml = sHtml.Replace("TAG-BK-COLOR", cysafen.Globals.ColorToHexString(bkColor));
                // Numbers are formatted with en-US so CSS always gets a dot as the decimal
                // separator. Under a comma-decimal culture, 1.5 would print as "1,5in", which a
                // browser rejects. Left is the item X plus the report's left margin, for example
                // 0.5 + 0.75 = 1.25in.
                sHtml = sHtml.Replace("TAG-POS-LEFT", (this.dXPosInches + this.Report.dLeftMarginInches).ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "in");
                // Width and height come from the cached fields, not from Object. The cache must be
                // current before rendering, or the HTML shows stale sizes.
                sHtml = sHtml.Replace("TAG-WIDTH", this.dWidthInches.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "in");
                sHtml = sHtml.Replace("TAG-HEIGHT", this.dHeightInches.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "in");
                // The color fallback applies only when no Style is set.
                sHtml = sHtml.Replace("TAG-COLOR", this.Style == null ? "#0" : cysafen.Globals.ColorToHexString(Style.TextColor));
                // With no style, the font family falls back to Arial and the size to 8pt. A style
                // size of 10.5 becomes "10.5pt" because of the en-US formatting.
                sHtml = sHtml.Replace("TAG-FONT-FAMILY", this.Style == null ? "Arial" : Style.sFontName);
                sHtml = sHtml.Replace("TAG-FONT-SIZE", this.Style == null ? "8pt" : this.Style.dFontSize.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "pt");
                sHtml = sHtml.Replace("TAG-FONT-WEIGHT", this.Style == null ? "normal" : this.Style.GetFontWeightAsHtml());
                sHtml = sHtml.Replace("TAG-TEXT-ALIGN", this.GetTextAlignAsHtmlValue());
                // With no style the border width is "0in". That value is still written into the
                // CSS whenever border rules were included in the template.
                sHtml = sHtml.Replace("TAG-BORDER-WIDTH", dBorder.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "in");
                // Reads Style.LineColor only when dBorder is non-zero, which can only happen when
                // Style is not null, so this line does not touch a missing Style.
                sHtml = sHtml.Replace("TAG-BORDER-COLOR", dBorder == 0.0 ? "#FFFFFF" : cysafen.Globals.ColorToHexString(Style.LineColor));
                // Single lines take their style from iLineStyle unconditionally, while other items
                // get "none" unless the object asks for a border.
                sHtml = sHtml.Replace("TAG-BORDER-STYLE", (IsSingleGraphicLine() ? this.GetNonObjectBorderStyleAsHtmlValue() : this.GetBorderStyleAsHtmlValue()));
                // This is filled after the div is fully assembled, so it also covers the
                // placeholder inside the design-mode span returned by DrawObjectToHtml.
                sHtml = sHtml.Replace("TAG-VERTICAL-ALIGN", this.GetVerticalAlignAsHtmlValue());
                // The line height is set to the full item height, so an item 0.25in tall gets a
                // line height of 0.25in in the design-mode span.
                sHtml = sHtml.Replace("TAG-LINE-HEIGHT", this.dHeightInches.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "in");

                // The page-one offset is read from AddToReport when that is set, otherwise from
                // this report.
                double dLeftMarginInches = Report.dTopMarginInches;
                if (Report.AddToReport != null)
                {
                    dLeftMarginInches = Report.AddToReport.dTopMarginInches;
                }

                // Only page 1 gets the offset added. For example, with Y = 0.5in and an offset of
                // 0.75in, page 1 puts the item at 1.25in, and later pages put it at 0.5in within
                // the page. In the multi-page copy, that value is then shifted by dPageTop.
                double dThisYInches = this.dYPosInches + (nPage == 1 ? dLeftMarginInches : 0.0);
                // The bottom uses the same page-relative Y. For example, 1.25in plus a 0.2in
                // height gives 1.45in for dMaxDisplayObjectBottom.
                double dBottom = dThisYInches + this.dHeightInches;
                // Example: with dPageTop at 11.0 and an item at Y 0.5 on page 2, the multi-page
                // copy sits at 11.5in while the single-page copy sits at 0.5in.
                double dMultiPageYPos = dThisYInches + dPageTop;

                // Because the out value starts at 0, this reports dBottom but never less than
                // zero. Callers use it to find how far the page content reaches.
                dMaxDisplayObjectBottom = System.Math.Max(dMaxDisplayObjectBottom, dBottom);

                // TAG-POS-TOP is replaced last and separately because it is the only value that
                // differs between the single-page and multi-page copies.
                string sSinglePage = sHtml.Replace("TAG-POS-TOP", dThisYInches.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "in");
                string sMultiPage = sHtml.Replace("TAG-POS-TOP", (dMultiPageYPos.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "in"));

                // sSinglePageHtml starts empty, so after this line it holds exactly one copy for
                // this item.
                sSinglePageHtml += sSinglePage;
                // The shared builder collects the items of every page into one document. This
                // append happens only when every earlier step succeeded.
                MultiPageHtml.Append(sMultiPage);
            }
            catch (System.Exception e)
            {
                // An error that a chart, grid or image renderer set earlier is overwritten only
                // when an exception occurs. Otherwise it is passed through unchanged.
                sError = e.Message;
            }
            return sHtml;
        }

        /// <summary>
        /// Gives the inner HTML for a DrawObject. Only a DataTable is rendered as a table; any
        /// other DrawObject type, or null, yields an empty string.
        /// </summary>
        public string DrawObjectToHtml()
        {
            if (this.DrawObject == null)
            {
                return "";
            }

            // When in design mode, reports render contents differently becasue the objects inside report objects can't be clicked on. 
            if (bDesignMode && Object != null)
            {
                // The design text is escaped before being wrapped. The span's TAG-VERTICAL-ALIGN
                // and TAG-LINE-HEIGHT are left for ObjectToHtml to fill.
                return "<span style =\"display:inline-block; vertical-align: TAG-VERTICAL-ALIGN; line-height: TAG-LINE-HEIGHT;\">" + System.Security.SecurityElement.Escape(Object.GetDesignText()) + "</span>";
            }

            DataTable dt = this.DrawObject as DataTable;
            if (dt != null)
            {
                // The class names passed here let CSS style the table, header row, footer row,
                // rows and columns separately.
                return cysafen.Globals.DataTableToHtml(dt, "reporttable", "reporttableheaderrow", "reporttablefooterrow", "reporttablerows", "reporttablecols");
            }
            return "";
        }

        /// <summary>
        /// Text counterpart of DrawObjectToHtml. In design mode it still returns the same HTML span
        /// rather than plain text.
        /// </summary>
        public string GetDrawObjectAsText()
        {
            if (this.DrawObject == null)
            {
                return "";
            }

            // When in design mode, reports render contents differently becasue the objects inside report objects can't be clicked on. 
            if (bDesignMode && Object != null)
            {
                return "<span style =\"display:inline-block; vertical-align: TAG-VERTICAL-ALIGN; line-height: TAG-LINE-HEIGHT;\">" + Object.GetDesignText() + "</span>";
            }

            DataTable dt = this.DrawObject as DataTable;
            if (dt != null)
            {
                return DataTableToText(dt);
            }
            return "";
        }

        /// <summary>
        /// Produces tab-separated text: a header line, then one CRLF-led line per row, ending with
        /// a final CRLF. Columns named exactly "GUID" are left out of both the header and the rows.
        /// With no rows the result is just the header line plus CRLF. A null table gives "".
        /// </summary>
        public string DataTableToText(DataTable DataTable)
        {
            if (DataTable == null)
            {
                return "";
            }

            // Example: columns GUID, Name and Amount with one row ("x", "A", 3.14159) give
            // "Name\tAmount\r\nA\t3.14\r\n". The GUID column is left out everywhere.
            string sText = "";

            // Create a line for column headers
            foreach (DataColumn dc in DataTable.Columns)
            {
                if (dc.ColumnName == "GUID")
                {
                    continue;
                }

                // The header uses "sText is still empty" as its first-column test, which works
                // because the header line is built before any row text.
                if (!string.IsNullOrEmpty(sText))
                {
                    sText += "\t";
                }
                sText += dc.ColumnName;
            }

            // Create a line for each row
            for (int r = 0; r < DataTable.Rows.Count; r++)
            {
                DataRow Row = DataTable.Rows[r];

                // Each row starts with CRLF, so the header ends without a trailing line break
                // until rows or the final CRLF add one.
                sText += "\r\n";
                bool bFirstCol = true;

                foreach (DataColumn Col in DataTable.Columns)
                {
                    if (Col.ColumnName == "GUID")
                    {
                        continue;
                    }

                    // Double columns are always shown with two decimals in the current culture,
                    // for example 3.14159 becomes "3.14" and 2 becomes "2.00". Other types use
                    // ToString as they are.
                    bool bIsDouble = Col.DataType == typeof(double);

                    // A DBNull value in a double column would not cast to double. Only non-null
                    // doubles reach the cast without error.
                    string sValue = Row[Col].ToString();
                    if(bIsDouble && !Row.IsNull(Col))
                    {
                        // F2 uses the current culture, so under a comma-decimal culture 3.14159 is
                        // written as "3,14".
                        sValue = ((double)Row[Col]).ToString("F2");
                    }

                    if (!bFirstCol)
                    {
                        sText += "\t";
                    }
                    bFirstCol = false;
                    sText += sValue;
                }
            }
            // The closing CRLF is added even with no rows, so an empty table gives the header line
            // plus one CRLF.
            sText += "\r\n";

            return sText;
        }

        /// <summary>
        /// Fails with a message when there is no object or when the object is not an image.
        /// Otherwise the image object does the upload and sets sError itself.
        /// </summary>
        public bool UploadImage(byte[] FileContents, string sFilename, out string sError)
        {
            // Out parameters must be assigned before any return. The success path then takes
            // whatever message the image object writes.
            sError = "";
            if (Object == null)
            {
                // The GUID is part of the message so the caller can tell which display had no
                // object.
                sError = "DisplayObject has no internal object: " + sGuid;
                return false;
            }

            RptGraphicImage Image = Object as RptGraphicImage;
            if (Image != null)
            {
                return Image.UploadImage(FileContents, sFilename, out sError);
            }
            else
            {
                // The runtime type name tells the caller which kind of object turned the image
                // down.
                sError = "DisplayObject type cannot accept image: " + Object.GetType().ToString();
                return false;
            }
        }

        /// <summary>
        /// Same checks as UploadImage before passing the delete on to the image object.
        /// </summary>
        public bool DeleteImage(out string sError)
        {
            sError = "";
            if (Object == null)
            {
                sError = "DisplayObject has no internal object: " + sGuid;
                return false;
            }

            RptGraphicImage Image = Object as RptGraphicImage;
            if (Image != null)
            {
                return Image.DeleteImage(out sError);
            }
            else
            {
                sError = "DisplayObject type cannot accept image: " + Object.GetType().ToString();
                return false;
            }


        }

        /// <summary>
        /// The design-object GUID skips the item, section or report entries, but the report-wide
        /// items are always appended, so Report must be set in every case.
        /// </summary>
        public List<cysafen.MenuCmdItem> GetMenuCmdItems()
        {
            // The list starts empty, so the design-wide display, which skips the branch below,
            // still has a list to append the report entries to.
            List<cysafen.MenuCmdItem> MenuCmdItems = new List<cysafen.MenuCmdItem>();
            
            // "RptReportDesignObject" marks the design-wide display, which gets only the report
            // items.
            if (this.sGuid != "RptReportDesignObject")
            {
                if (Object != null)
                {
                    // GetRpt*MenuCmdItems return null only when their own guard fails. The branch
                    // conditions here rule that out, so AddRange below gets a list.
                    MenuCmdItems = GetRptObjectMenuCmdItems();
                }
                else if (Section != null)
                {
                    MenuCmdItems = GetRptSectionMenuCmdItems();
                }
                else
                {
                    MenuCmdItems = GetRptReportMenuCmdItems();
                }
            }

            // The report-wide entries always come last, after any item, section or report entries.
            // A null Report throws here.
            List<cysafen.MenuCmdItem> ReportMenuCmdItems = Report.GetMenuCmdItems();
            MenuCmdItems.AddRange(ReportMenuCmdItems);

            return MenuCmdItems;
        }

        /// <summary>
        /// Builds one submenu named after the item. It holds properties, delete, duplicate, the
        /// add-new entries targeted at the item's section, nudges, resizes and z-order.
        /// </summary>
        public List<cysafen.MenuCmdItem> GetRptObjectMenuCmdItems()
        {
            RptObject RptObj = this.Object;
            if (RptObj == null)
            {
                return null;
            }

            List<cysafen.MenuCmdItem> MenuCmdItems = new List<cysafen.MenuCmdItem>();

            // Edit and clear need to be context sensitive        
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemSub = cysafen.MenuCmdItem.NewReportMenuCmdItem("Delete", cysafen.Images.DELETE, this.Report.sPathname, this.sGuid, 
                cysafen.Prompt.SimpleYesNoConfirmation("Delete Object", "Are you sure you want to delete the object?"));
            RptPropertiesMenuCmdItemSub.AcceleratorKey = cysafen.KeysEnum.Delete;

            // GetDisplayName already falls back to the type name. The later checks therefore
            // matter only when that fallback also comes out empty.
            string sObjName = this.GetDisplayName();
            // Falls back from display name to design text to "Item" so the submenu never has an
            // empty label.
            if (string.IsNullOrEmpty(sObjName))
            {
                sObjName = RptObj.GetDesignText();
            }
            if(string.IsNullOrEmpty(sObjName))
            {
                sObjName = "Item";
            }
            // Angle brackets are stripped so markup in design text does not end up in the menu
            // label.
            sObjName = sObjName.Replace("<", "");
            sObjName = sObjName.Replace(">", "");

           // The submenu header uses the cleaned name and carries no prompt. Its children hold the
           // actual commands.
           cysafen.MenuCmdItem RptPropertiesMenuCmdItem = cysafen.MenuCmdItem.NewReportMenuCmdItem(sObjName, cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, this.sGuid, null);
            // Properties, Delete and Duplicate all target this display's GUID, so the receiver
            // acts on the item that was right-clicked.
            RptPropertiesMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Properties", cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, this.sGuid, null));
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemSub);

            RptPropertiesMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Duplicate", null, this.Report.sPathname, this.sGuid, null));

            // An item labelled "-" with no path, GUID or prompt is how this menu expresses a
            // separator. The same pattern is used throughout these builders.
            RptPropertiesMenuCmdItem.Items.Add(new cysafen.MenuCmdItem("-", "", null, null, null, null));

            // New items are added to the section holding this item, not to the item itself.
            AddCreateNewReportItems(RptPropertiesMenuCmdItem, RptObj.GetSectionId());

            RptPropertiesMenuCmdItem.Items.Add(new cysafen.MenuCmdItem("-", "", null, null, null, null));

            // The labels already name their shortcut keys. The matching accelerator keys are
            // assigned a few lines below, after the items are created.
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemMove0 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Nudge right  (Right Arrow Key)", null, this.Report.sPathname, this.sGuid, null);
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemMove1 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Nudge left  (Left Arrow Key)", null, this.Report.sPathname, this.sGuid, null);
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemMove2 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Nudge up  (Up Arrow Key)", null, this.Report.sPathname, this.sGuid, null);
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemMove3 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Nudge down  (Down Arrow Key)", null, this.Report.sPathname, this.sGuid, null);

            // The resize labels name the Control shortcuts. Taller and Not so tall are bound to
            // Control with Up and Down, and Wider and Not so wide to Control with Right and Left.
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemResize0 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Taller (Control + ^)", null, this.Report.sPathname, this.sGuid, null);
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemResize1 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Wider (Control + >)", null, this.Report.sPathname, this.sGuid, null);
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemResize2 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Not so tall (Control + v)", null, this.Report.sPathname, this.sGuid, null);
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemResize3 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Not so wide (Control + <)", null, this.Report.sPathname, this.sGuid, null);
            RptPropertiesMenuCmdItemMove0.AcceleratorKey = cysafen.KeysEnum.Right;
            RptPropertiesMenuCmdItemMove1.AcceleratorKey = cysafen.KeysEnum.Left;
            RptPropertiesMenuCmdItemMove2.AcceleratorKey = cysafen.KeysEnum.Up;
            RptPropertiesMenuCmdItemMove3.AcceleratorKey = cysafen.KeysEnum.Down;

            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemMove0);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemMove1);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemMove2);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemMove3);

            RptPropertiesMenuCmdItem.Items.Add(new cysafen.MenuCmdItem("-", "", null, null, null, null));

            // Arrow keys alone nudge; Control plus an arrow resizes in the matching direction.
            RptPropertiesMenuCmdItemResize1.AcceleratorKey = cysafen.KeysEnum.Control | cysafen.KeysEnum.Right;
            RptPropertiesMenuCmdItemResize3.AcceleratorKey = cysafen.KeysEnum.Control | cysafen.KeysEnum.Left;
            RptPropertiesMenuCmdItemResize0.AcceleratorKey = cysafen.KeysEnum.Control | cysafen.KeysEnum.Up;
            RptPropertiesMenuCmdItemResize2.AcceleratorKey = cysafen.KeysEnum.Control | cysafen.KeysEnum.Down;

            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemResize0);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemResize1);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemResize2);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemResize3);

            RptPropertiesMenuCmdItem.Items.Add(new cysafen.MenuCmdItem("-", "", null, null, null, null));

            // The z-order entries come last, with no accelerator keys, so they are only reachable
            // through the menu.
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemZ0 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Bring to Front", null, this.Report.sPathname, this.sGuid, null);
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemZ1 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Send to Back", null, this.Report.sPathname, this.sGuid, null);

            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemZ0);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemZ1);

            // Everything is nested under the single item submenu, so the returned list has exactly
            // one entry.
            MenuCmdItems.Add(RptPropertiesMenuCmdItem);

            return MenuCmdItems;
        }

        /// <summary>
        /// Section menu. Delete is always shown, but sections that cannot be deleted get a version
        /// that only explains why with an OK prompt.
        /// </summary>
        public List<cysafen.MenuCmdItem> GetRptSectionMenuCmdItems()
        {
            if (Section == null)
            {
                return null;
            }

            bool bCanDelete = Section.CanDelete();
            // Any section that is not a report or page header or footer counts as a sub-section
            // and may get a new section added outside it.
            bool bIsSubSection = !Section.IsReportHeader() && !Section.IsReportFooter() && !Section.IsPageHeader() && !Section.IsPageFooter();
            // Every section except the detail can hold a new nested section.
            bool bCanAddSubSection = !Section.IsDetail();
            // true asks whether the section can move outward, false whether it can move inward.
            // The move submenu and its separator appear only if at least one is possible.
            bool bCanMoveSecOut = Report.CanMoveSection(Section, true);
            bool bCanMoveSecIn = Report.CanMoveSection(Section, false);
            
            List<cysafen.MenuCmdItem> MenuCmdItems = new List<cysafen.MenuCmdItem>();

            // Edit and clear need to be context sensitive        
            cysafen.MenuCmdItem DeleteMenuCmdItem = cysafen.MenuCmdItem.NewReportMenuCmdItem("Delete", cysafen.Images.DELETE, this.Report.sPathname, this.sGuid, 
                cysafen.Prompt.SimpleYesNoConfirmation("Delete Section", "Are you sure you want to delete the section?\r\n    " + this.sText +
                "\r\n\r\nThis will delete both the header and footer, and all the objects in them. This operation cannot be undone."));
            // A second Delete entry is built with an OK-only prompt. Only one of the two is added,
            // depending on bCanDelete, and both share the Delete accelerator.
            cysafen.MenuCmdItem DeleteMenuCmdItemNoop = cysafen.MenuCmdItem.NewReportMenuCmdItem("Delete", cysafen.Images.DELETE, this.Report.sPathname, this.sGuid, 
                cysafen.Prompt.SimpleOKConfirmation("Delete Section", "This type of section cannot be deleted.\r\n\r\nConsider deleting the objects inside the section and then setting the height to zero."));
            
            DeleteMenuCmdItem.AcceleratorKey = cysafen.KeysEnum.Delete;
            DeleteMenuCmdItemNoop.AcceleratorKey = cysafen.KeysEnum.Delete;

            // The section's header entry has no path or GUID, so it acts only as a parent for its
            // children.
            cysafen.MenuCmdItem RptPropertiesMenuCmdItem = new cysafen.MenuCmdItem(Section.GetDesignIDText(), cysafen.Images.PROPERTIES_ENABLED, null, null, null, null);
            RptPropertiesMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Properties", cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, this.sGuid, null));
            if (bCanDelete)
            {
                RptPropertiesMenuCmdItem.Items.Add(DeleteMenuCmdItem);
            }
            else
            {
                RptPropertiesMenuCmdItem.Items.Add(DeleteMenuCmdItemNoop);
            }

            //
            // Menu to case move section in or out of a group section
            //
            if (bCanMoveSecOut == true || bCanMoveSecIn == true)
            {
                // The separator is added only when a move entry follows it, so the menu never
                // shows two separators in a row from this block.
                RptPropertiesMenuCmdItem.Items.Add(new cysafen.MenuCmdItem("-", "", null, null, null, null));

                if (bCanMoveSecOut == true)
                {
                    RptPropertiesMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Move outward", cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, this.sGuid, null));
                }
                if (bCanMoveSecIn == true)
                {
                    RptPropertiesMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Move inward", cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, this.sGuid, null));
                }
            }

            RptPropertiesMenuCmdItem.Items.Add(new cysafen.MenuCmdItem("-", "", null, null, null, null));

            // Unlike the item menu, the target here is this display's own GUID.
            this.AddCreateNewReportItems(RptPropertiesMenuCmdItem, this.sGuid);

            // Example: a detail section counts as a sub-section but cannot hold nested sections,
            // so it gets only the outside entry. A report header gets only the inside entry.
            if (bIsSubSection == true || bCanAddSubSection == true)
            {
                RptPropertiesMenuCmdItem.Items.Add(new cysafen.MenuCmdItem("-", "", null, null, null, null));

                if (bIsSubSection == true)
                {
                    RptPropertiesMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add new section outside this one", cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, this.sGuid, null));
                }
                if (bCanAddSubSection == true)
                {
                    RptPropertiesMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add new section inside this one", cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, this.sGuid, null));
                }
            }

            RptPropertiesMenuCmdItem.Items.Add(new cysafen.MenuCmdItem("-", "", null, null, null, null));

            // Sections only get height changes, so there are no width or nudge entries.
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemResize0 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Taller (Control + ^)", null, this.Report.sPathname, this.sGuid, null);
            cysafen.MenuCmdItem RptPropertiesMenuCmdItemResize2 = cysafen.MenuCmdItem.NewReportMenuCmdItem("Not so tall (Control + v)", null, this.Report.sPathname, this.sGuid, null);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemResize0);
            RptPropertiesMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemResize2);

            // This returns a one-element list holding the section submenu. GetMenuCmdItems then
            // appends the report entries after it.
            MenuCmdItems.Add(RptPropertiesMenuCmdItem);

            return MenuCmdItems;
        }

        //
        // Add common items for Field, Variable, Line, Rectangle, Special, SubReport, Chart and Query objects
        // - Field: New Field, New Text, New Variable, New Line, New Rectangle, New Subreport, New Chart, New Query
        // - Special: New Field, New Text, New Variable, New Line, Ne: Rectangle, New Subreport, New Chart, New Query
        // - Text: New Field, New Text, New Variable, New Line, New Rpctangle, New Subreport, New Chart, New Query
        // - Chart: New Field, New Text, New Variable, New Line, New Rectangle, New Subreport, New Chart, New Query
        //
        public void AddCreateNewReportItems(cysafen.MenuCmdItem AddToMenu, string sTargetReportObjectGuid)
        {
            // All eleven entries share the same report path and target GUID and differ only in
            // label. Report must be set, since each entry reads Report.sPathname.
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Field", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Text", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Variable", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Line", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Rectangle", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Image", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Subreport", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Chart", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New Grid", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add New User Parameter", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
            AddToMenu.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Add User Filter", cysafen.Images.ADD, Report.sPathname, sTargetReportObjectGuid, null));
        }
        
        /// <summary>
        /// Returns null when there is no object or the object has no style. The delete and
        /// new-style entries target the object, while Properties targets the style.
        /// </summary>
        public List<cysafen.MenuCmdItem> GetRptStyleMenuCmdItems()
        {
            RptObject RptObj = this.Object;
            if (RptObj == null)
            {
                return null;
            }

            // This reads the object's own Style rather than the cached Style field, so the menu
            // can name a different style from the one the HTML output uses.
            RptStyle RptStyle = RptObj.Style;
            if (RptStyle == null)
            {
                return null;
            }

            List<cysafen.MenuCmdItem> MenuCmdItems = new List<cysafen.MenuCmdItem>();

            // Edit and clear need to be context sensitive        
            cysafen.MenuCmdItem RptStyleMenuCmdItem = new cysafen.MenuCmdItem("Style: " + RptStyle.sName, cysafen.Images.PROPERTIES_ENABLED, null, null, null, null);
            RptStyleMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Properties", cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, RptStyle.sGuid, null));
            RptStyleMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("New Style", cysafen.Images.ADD, this.Report.sPathname, RptObj.sGuid, null));

            cysafen.MenuCmdItem RptPropertiesMenuCmdItemClear = cysafen.MenuCmdItem.NewReportMenuCmdItem("Delete", cysafen.Images.DELETE, this.Report.sPathname, RptObj.sGuid, cysafen.Prompt.SimpleYesNoConfirmation("Delete Style", "Are you sure you want to delete the style?"));
            RptPropertiesMenuCmdItemClear.AcceleratorKey = cysafen.KeysEnum.Delete;
            RptStyleMenuCmdItem.Items.Add(RptPropertiesMenuCmdItemClear);

            MenuCmdItems.Add(RptStyleMenuCmdItem);

            return MenuCmdItems;
        }        

        public List<cysafen.MenuCmdItem> GetRptReportMenuCmdItems()
        {
            if (this.Report == null)
            {
                return null;
            }

            List<cysafen.MenuCmdItem> MenuCmdItems = new List<cysafen.MenuCmdItem>();

            // The report entry uses an empty GUID, meaning the report itself.
            cysafen.MenuCmdItem RptPropertiesMenuCmdItem = new cysafen.MenuCmdItem(Report.sTitle, cysafen.Images.PROPERTIES_ENABLED, null, null, null, null);
            RptPropertiesMenuCmdItem.Items.Add(cysafen.MenuCmdItem.NewReportMenuCmdItem("Properties", cysafen.Images.PROPERTIES_ENABLED, this.Report.sPathname, "", null));

            MenuCmdItems.Add(RptPropertiesMenuCmdItem);

            return MenuCmdItems;
        }
        /// <summary>
        /// Same precedence as the class: object, then section, then report. Report must be set for
        /// the last case.
        /// </summary>
        public virtual object GetPropertyObjectValue(string sProperty)
        {
            if(Object != null)
            {
                return Object.GetPropertyObjectValue(sProperty);
            }
            if(Section != null)
            {
                return Section.GetPropertyObjectValue(sProperty);
            }
            return Report.GetPropertyObjectValue(sProperty);
        }

        /// <summary>
        /// Exactly one owner receives the write, and the early returns stop it from reaching a
        /// lower level. The cached geometry, style and alignment fields here are not updated by
        /// this path.
        /// </summary>
        public virtual void SetPropertyObjectValue(string sProperty, object obj)
        {
            if (Object != null)
            {
                Object.SetPropertyObjectValue(sProperty, obj);
                return;
            }
            if (Section != null)
            {
                Section.SetPropertyObjectValue(sProperty, obj);
                return;
            }
            Report.SetPropertyObjectValue(sProperty, obj);
        }

        /// <summary>
        /// Section and font are shown but cannot be edited directly; font changes go through the
        /// style.
        /// </summary>
        public virtual bool GetPropertyReadOnly(string sProperty)
        {
            // This check ignores which owner is set. Other read-only keys, such as the report path
            // and grid results, rely on the ReadOnlyAttribute on their descriptors instead.
            switch(sProperty)
            {
                case DisplayObject.PROP_SECTION: return true;
                case DisplayObject.PROP_FONT: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Combo choices use the same object, section, report dispatch. The all and none flags are
        /// passed through to the owner unchanged.
        /// </summary>
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            if (Object != null)
            {
                return Object.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
            if (Section != null)
            {
                return Section.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
            return Report.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Type-specific groups are added first, and any number of the type checks can match. Only
        /// one of field, variable, special and text adds its main property, tested in that order.
        /// Position, section, style and font follow for every object.
        /// </summary>
        private void AddObjectProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            if (Object == null)
            {
                return;
            }

            // These are independent if statements, not an else chain, so an object that matched
            // several of these types would receive several groups.
            if (Object as RptGraphicLine != null)
            {
                AddGraphicLineProperties(Properties);
            }
            if (Object as RptGraphicImage != null)
            {
                AddGraphicImageProperties(Properties);
            }
            if (Object as RptChart != null)
            {
                AddRptChartProperties(Properties);
            }
            if (Object as RptGrid != null)
            {
                AddRptGridProperties(Properties);
            }
            if (Object as RptParam != null)
            {
                AddRptParamProperties(Properties);
            }
            if (Object as RptFilter != null)
            {
                AddRptFilterProperties(Properties);
            }
            if (Object as RptSubreport != null)
            {
                AddRptSubreportProperties(Properties);
            }
            // A field's column row goes under a Database category. The variable, special and text
            // rows use their own key as the category name.
            if (Object as RptField != null)
            {
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_COLUMN, new System.Attribute[]{
                    new cysafen.CategorySorterAttribute("Database", 7, 12),
                    new System.ComponentModel.DescriptionAttribute("Database column to display"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(0)}));
            }
            else if (Object as RptVariable != null)
            {
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_VARIABLE, new System.Attribute[]{
                    new cysafen.CategorySorterAttribute(DisplayObject.PROP_VARIABLE, 7, 12),
                    new System.ComponentModel.DescriptionAttribute("Variable name to display"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(0)}));
            }
            //
            // Might be able to set the special text and disable the category, or put it in a clean looking box with the about field
            //
            else if (Object as RptSpecial != null)
            {
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SPECIAL, new System.Attribute[]{
                    new cysafen.CategorySorterAttribute(DisplayObject.PROP_SPECIAL, 7, 12),
                    new System.ComponentModel.DescriptionAttribute("Special type"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(0)}));
            }
            else if (Object as RptText != null)
            {
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_TEXT, new System.Attribute[]{
                    new cysafen.CategorySorterAttribute(DisplayObject.PROP_TEXT, 7, 12),
                    new System.ComponentModel.DescriptionAttribute("Special type"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(0)}));
            }

            // Position and size rows are added for every object, including charts, grids, images,
            // filters and parameters, after any type-specific groups.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_XPOS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Size and Position", 8, 12),
                new System.ComponentModel.DescriptionAttribute("X location on the page in inches"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(0)}));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_YPOS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Size and Position", 8, 12),
                new System.ComponentModel.DescriptionAttribute("Y location on the page in inches"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_WIDTH, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Size and Position", 8, 12),
                new System.ComponentModel.DescriptionAttribute("Width on the page in inches"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_HEIGHT, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Size and Position", 8, 12),
                new System.ComponentModel.DescriptionAttribute("Height on the page in inches"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));
            // This row is read-only both through its attribute and through GetPropertyReadOnly.
            // Its description matches the section-level row in AddSectionProperties.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SECTION, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Size and Position", 8, 12),
                new System.ComponentModel.DescriptionAttribute("Grouping on the final report"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4),
                new System.ComponentModel.ReadOnlyAttribute(true) }));

            //
            // Field properties
            // 
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_STYLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Appearance", 9, 12),
                new System.ComponentModel.DescriptionAttribute("Font, size, and color"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(0) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FONT, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Appearance", 9, 12),
                new System.ComponentModel.DescriptionAttribute(DisplayObject.PROP_FONT),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));

            // Horz and Vert align property only applies to fields and texts
            if (Object as RptField != null || Object as RptText != null || Object as RptVariable != null || Object as RptSpecial != null || Object as RptParam != null)
            {
                // Besides fields and texts, variables, specials and parameters also get these two
                // alignment rows. Their values come from the owner through the HALIGN and VALIGN
                // keys.
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_HALIGN, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Alignment", 10, 12),
                    new System.ComponentModel.DescriptionAttribute("Left, right, center"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(0) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_VALIGN, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Alignment", 10, 12),
                    new System.ComponentModel.DescriptionAttribute("Top, bottom, middle"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(1) }));
            }

            // Format sets only display with field
            if (Object as RptField != null || Object as RptVariable != null || Object as RptParam != null)
            {
                // Fields, variables and parameters get these format rows. Charts and grids add
                // their own currency, hours and decimal rows inside their groups instead.
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_NUMBER, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Settings", 11, 12),
                    new System.ComponentModel.DescriptionAttribute("Format this as a number"),
                    new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(0) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CURRENCY, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Settings", 11, 12),
                    new System.ComponentModel.DescriptionAttribute("Format this as currency"),
                    new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(1) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_HOURS, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Settings", 11, 12),
                    new System.ComponentModel.DescriptionAttribute("Divide by 3600 and format as hours"),
                    new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(3) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_DECPOINTS, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Settings", 11, 12),
                    new System.ComponentModel.DescriptionAttribute("Digits after the decimal point"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(4) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_DATEFMT, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Settings", 11, 12),
                    new System.ComponentModel.DescriptionAttribute("How to format date and time"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(5) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_DATELBL, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Settings", 11, 12),
                    new System.ComponentModel.DescriptionAttribute("How to format date and time"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(6) }));

                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_WRAP, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Settings", 11, 12),
                    new System.ComponentModel.DescriptionAttribute("Allow text to display on multiple lines"),
                    new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(7) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GROW, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Settings", 11, 12),
                    new System.ComponentModel.DescriptionAttribute("Allow text to grow vertically"),
                    new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(8) }));            
            }
        }

        /// <summary>
        /// Column, grouping and sort settings appear only for group headers. Inside that branch the
        /// read-only flag always evaluates to false, so they stay editable.
        /// </summary>
        private void AddSectionProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            if (Section == null)
            {
                return;
            }

            // Only header groups show the grouping rows below. The footer-group flag is used only
            // inside the read-only expressions.
            bool bIsHdrGroup = (Section.nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP ? true : false);
            bool bIsFtrGroup = (Section.nType == RptSection.RPT_SECTION_TYPE.SCT_FTR_GROUP ? true : false);

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SECTION, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 6),
                new System.ComponentModel.DescriptionAttribute("Grouping on the final report"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1),
                new System.ComponentModel.ReadOnlyAttribute(true) }));
            if (bIsHdrGroup == true)
            {
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_COLUMN, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Properties", 1, 6), 
                    new System.ComponentModel.DescriptionAttribute("Group records on report with this database column"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(2),
                    new System.ComponentModel.ReadOnlyAttribute(bIsHdrGroup == false && bIsFtrGroup == false) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GROUPEVERY, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Properties", 1, 6), 
                    new System.ComponentModel.DescriptionAttribute("Group records using this rule"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(3),
                    new System.ComponentModel.ReadOnlyAttribute(bIsHdrGroup == false && bIsFtrGroup == false) }));
                Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SORTASC, new System.Attribute[] {
                    new cysafen.CategorySorterAttribute("Properties", 1, 6), 
                    new System.ComponentModel.DescriptionAttribute("Sort records in report in ascending order"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new cysafen.PropertyOrderAttribute(4),
                    new cysafen.ColumnValueTypeAttribute(typeof(bool)),
                    new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            }
            // The page-break rows are shown for every kind of section, as are the height, script
            // and extras rows that follow.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_BREAKBEFORE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 6),
                new System.ComponentModel.DescriptionAttribute("Start a new page before this section group"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(5),
                new cysafen.ColumnValueTypeAttribute(typeof(bool)),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_BREAKAFTER, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 6),
                new System.ComponentModel.DescriptionAttribute("Start a new page after this section group"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(6),
                new cysafen.ColumnValueTypeAttribute(typeof(bool)),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));

            /*
            Size and POs
            */
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_HEIGHT, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Size and Position", 2, 6),
                new System.ComponentModel.DescriptionAttribute("Height on the page in inches"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));

            /*
            Scripting
            */
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SCRIPT, new System.Attribute[] {
                new cysafen.CategorySorterAttribute(DisplayObject.PROP_SCRIPT, 3, 6),
                new System.ComponentModel.DescriptionAttribute("Run this script when the section group is encountered in the report"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(0) }));

            /*
            Other extra settings
            */
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SUBREPORTSQL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Extras", 4, 6),
                new System.ComponentModel.DescriptionAttribute("SQL script to filter subreport by"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));


            // The order-by row closes the Extras category, after the subreport filter row. Every
            // section kind gets both.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_ORDERBY, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Extras", 4, 6),
                new System.ComponentModel.DescriptionAttribute("SQL script to order section group records"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
        }

        /// <summary>
        /// This builds a style editor list of eight rows: name, three font rows, two colours and
        /// two line rows, all keyed by the style constants above.
        /// </summary>
        private void AddStyleProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_STYLENAME, new System.Attribute[] {
                new cysafen.CategorySorterAttribute(DisplayObject.PROP_STYLE, 1, 10),
                new System.ComponentModel.DescriptionAttribute("Name used by report objects for font and color information"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FONTNAME, new System.Attribute[] {
                new cysafen.CategorySorterAttribute(DisplayObject.PROP_FONT, 2, 10),
                new System.ComponentModel.DescriptionAttribute("Display report objects in this font"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FONTSIZE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute(DisplayObject.PROP_FONT, 2, 10),
                new System.ComponentModel.DescriptionAttribute("Display report objects in this font"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FONTSTYLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute(DisplayObject.PROP_FONT, 2, 10),
                new System.ComponentModel.DescriptionAttribute("Display report objects in this font"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FORECOLOR, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Color", 3, 10),
                new System.ComponentModel.DescriptionAttribute("Display report objects in this color"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_BACKCOLOR, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Color", 3, 10),
                new System.ComponentModel.DescriptionAttribute("Display report objects in this background color"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_LINEWEIGHT, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Lines", 4, 10),
                new System.ComponentModel.DescriptionAttribute("Display report lines in this thickness"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_LINESTYLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Lines", 4, 10),
                new System.ComponentModel.DescriptionAttribute("Display report lines in this style"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
        }

        /// <summary>
        /// The report-level rows are the read-only path, title, subtitle, orientation, four
        /// margins, three SQL script rows and the table joins, twelve in all.
        /// </summary>
        private void AddReportProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_PATHNAME, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 5),
                new System.ComponentModel.DescriptionAttribute("Location of this file on disk"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1),
                new System.ComponentModel.ReadOnlyAttribute(true) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_TITLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 5),
                new System.ComponentModel.DescriptionAttribute("Title of this report"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SUBTITLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 5),
                new System.ComponentModel.DescriptionAttribute("Subtitle of this report"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_ORIENTATION, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Display", 2, 5),
                new System.ComponentModel.DescriptionAttribute("Portrait or Landscape page orientation"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));

            // ObjectToHtml adds the report's left margin to every item's X, and uses the top
            // margin only as the page-one Y offset.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_LEFTMARGIN, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Margins", 3, 5),
                new System.ComponentModel.DescriptionAttribute("Left margin"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_TOPMARGIN, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Margins", 3, 5),
                new System.ComponentModel.DescriptionAttribute("Top margin"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_RIGHTMARGIN, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Margins", 3, 5),
                new System.ComponentModel.DescriptionAttribute("Right margin"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_BOTMARGIN, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Margins", 3, 5),
                new System.ComponentModel.DescriptionAttribute("Bottom margin"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4) }));

            // The three SQL rows form the Scripts category: a record filter plus the scripts run
            // before and after the report is drawn.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_USERWHERESQL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Scripts", 4, 5),
                new System.ComponentModel.DescriptionAttribute("Filter database records with this 'WHERE' script"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_USERBEFORESQL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Scripts", 4, 5),
                new System.ComponentModel.DescriptionAttribute("Run this SQL script before the report is drawn"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_USERAFTERSQL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Scripts", 4, 5),
                new System.ComponentModel.DescriptionAttribute("Run this SQL script after the report is drawn"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));

            // Joins are the last report row, alone in the Database category.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_JOINS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Database", 5, 5),
                new System.ComponentModel.DescriptionAttribute("Database joins for querying tables"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
        }

        /// <summary>
        /// These are the shape and corner-rounding rows for RptGraphicLine objects, which cover
        /// both single lines and rectangles.
        /// </summary>
        private void AddGraphicLineProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRAPHICTYPE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 9),
                new System.ComponentModel.DescriptionAttribute("Shape of graphic object"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRAPHICROUND, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 9),
                new System.ComponentModel.DescriptionAttribute("Size of rectangle corner rounding"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
        }

        /// <summary>
        /// The image rows let an image come from a file path or from a database column, with an
        /// upload row alongside.
        /// </summary>
        private void AddGraphicImageProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_IMAGEPATHNAME, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Image", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Location of this file on disk"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_IMAGECOLUMN, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Image", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Database column to extract image from. Example: Projects.Attachments"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            // The upload row sits with the path and column rows. The actual transfer goes through
            // UploadImage on this class.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_IMAGEUPLOAD, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Image", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Upload an image to the database"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));
        }

        /// <summary>
        /// The chart rows fall into the Chart, Series, Group, Values, Titles and Database
        /// categories, keyed by the PROP_CHART* constants plus shared format keys.
        /// </summary>
        private void AddRptChartProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTTYPE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Chart", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Style of chart to display (column, pie, line)"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHART3D, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Chart", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Three dimensional display"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTLEGEND, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Chart", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Display a box showing chart breakdown elements"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTVALUELABELS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Chart", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Show value labels on each element of the chart"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SUBREPORTSQL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Chart", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Filter this chart with additional WHERE clauses"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(5) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_JOINS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Chart", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Database joins for querying tables"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(6) }));

            // The series and group columns each have an "each" companion row that narrows how many
            // series or group items the chart shows.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTSERIESCOL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Series", 2, 12),
                new System.ComponentModel.DescriptionAttribute("Database column indicating the type of data to display in the chart"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTSERIESEACH, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Series", 2, 12),
                new System.ComponentModel.DescriptionAttribute("Grouping options to produce a smaller number of series items"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTGROUPCOL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Group", 3, 12),
                new System.ComponentModel.DescriptionAttribute("Database column used to group records for display in chart"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTGROUPEACH, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Group", 3, 12),
                new System.ComponentModel.DescriptionAttribute("Grouping options to produce a smaller number of group items"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTVALUECOL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Database column used to display values on each series item"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CURRENCY, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Format this as currency"),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_HOURS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Divide by 3600 and format as hours"),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_DECPOINTS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Digits after the decimal point"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTSTACKED, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Stack each series into columns"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(5) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTTITLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Titles", 5, 12),
                new System.ComponentModel.DescriptionAttribute("Main title over chart"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTSUBTITLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Titles", 5, 12),
                new System.ComponentModel.DescriptionAttribute("Secondary title over chart"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTXTITLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Titles", 5, 12),
                new System.ComponentModel.DescriptionAttribute("X axis title (bottom of chart)"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CHARTYTITLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Titles", 5, 12),
                new System.ComponentModel.DescriptionAttribute("Y axis title (left side of chart)"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_JOINS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Database", 6, 12),
                new System.ComponentModel.DescriptionAttribute("Database joins for querying tables"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
        }

        /// <summary>
        /// The grid rows mirror the chart's layout with Columns, Rows and Values groups, then add
        /// read-only Results rows for the generated SQL and the result size.
        /// </summary>
        private void AddRptGridProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SUBREPORTSQL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Grid", 1, 12),
                new System.ComponentModel.DescriptionAttribute("Filter this chart with additional WHERE clauses"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDCOLUMNCOL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Columns", 2, 12),
                new System.ComponentModel.DescriptionAttribute("Database column for each grid column"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDCOLUMNEVERY, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Columns", 2, 12),
                new System.ComponentModel.DescriptionAttribute("Group values by this choice"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDCOLUMNHEADERS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Columns", 2, 12),
                new System.ComponentModel.DescriptionAttribute("Show headers above each columnn"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDCOLUMNTOTALS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Columns", 2, 12),
                new System.ComponentModel.DescriptionAttribute("Show totals below each columnn"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDCOLUMNSTYLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Columns", 2, 12),
                new System.ComponentModel.DescriptionAttribute("Font and column style"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(5) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDROWCOL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Rows", 3, 12),
                new System.ComponentModel.DescriptionAttribute("Database column for each grid row"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDROWEVERY, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Rows", 3, 12),
                new System.ComponentModel.DescriptionAttribute("Group values by this choice"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDROWHEADERS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Rows", 3, 12),
                new System.ComponentModel.DescriptionAttribute("Show headers next to each row"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDROWTOTALS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Rows", 3, 12),
                new System.ComponentModel.DescriptionAttribute("Show totals after each row"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDROWSTYLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Rows", 3, 12),
                new System.ComponentModel.DescriptionAttribute("Font and column style"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(5) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDVALUECOL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Database column for grid values"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_CURRENCY, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Format this as currency"),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_HOURS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Divide by 3600 and format as hours"),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_DECPOINTS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Digits after the decimal point"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDVALUESTYLE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Values", 4, 12),
                new System.ComponentModel.DescriptionAttribute("Font and column style"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(5) }));

            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_JOINS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Database", 6, 12),
                new System.ComponentModel.DescriptionAttribute("Database joins for querying tables"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));

            // Both Results rows are read-only by attribute, so the grid shows them without letting
            // them be edited.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SQLSCRIPT, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Results", 7, 12),
                new System.ComponentModel.DescriptionAttribute("SQL Script for this object"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1),
                new System.ComponentModel.ReadOnlyAttribute(true) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_GRIDROWSCOLS, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Results", 7, 12),
                new System.ComponentModel.DescriptionAttribute("Number of rows and columns"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2),
                new System.ComponentModel.ReadOnlyAttribute(true) }));
        }

        /// <summary>
        /// The filter rows are name, data type, database column, group column and custom query, all
        /// in one Properties category.
        /// </summary>
        private void AddRptFilterProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FILTERNAME, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Name to display in the filter tree"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FILTERTYPE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("The type of data to display in filter tree choices"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FILTERCOLM, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Database column to use to fill filter choices"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FILTERGROUP, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Database column for grouping filter choices"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_FILTERQUERY, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Special custom SQL script to query database for choices"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(5) }));
        }

        /// <summary>
        /// Parameters get these five rows plus, through AddObjectProperties, the alignment and
        /// format rows that fields also get.
        /// </summary>
        private void AddRptParamProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_PARAMNAME, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Name to display in the popup prompt dialog"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_PARAMVALUE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Current value of this parameter, as entered by the user"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_PARAMDEFVALUE, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Default value when the user enters nothing"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_PARAMPROMPT, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Descriptive message displayed in the popup prompt dialog"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(4) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_PARAMHELP, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Descriptive message to help user understand the meaning of this parameter"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(5) }));
        }

        /// <summary>
        /// The subreport path here carries no read-only attribute, unlike the report's own path
        /// row.
        /// </summary>
        private void AddRptSubreportProperties(List<cysafen.ContentPropertyDescriptor> Properties)
        {
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_PATHNAME, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Location of this file on disk"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(1) }));
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_SUBREPORTSQL, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("SQL script to filter subreport by"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(2) }));

            // The apply-filter row uses the yes/no converter, so the grid shows it as a choice
            // between yes and no.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, DisplayObject.PROP_APPLYUSERFILTER, new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Properties", 1, 10),
                new System.ComponentModel.DescriptionAttribute("Apply teh user filter choices to this subreport when querying the database"),
                new System.ComponentModel.BrowsableAttribute(true),
                new cysafen.PropertyOrderAttribute(3),
                new System.ComponentModel.TypeConverterAttribute(typeof(cysafen.YesNoConverter)) }));
        }

        /// <summary>
        /// The hidden GUID entry is always first. Then exactly one of the object, section or report
        /// groups is added, in the same precedence used everywhere else.
        /// </summary>
        public virtual List<cysafen.ContentPropertyDescriptor> GetPropertyDescriptors()
        {
            List<cysafen.ContentPropertyDescriptor> Properties = new List<cysafen.ContentPropertyDescriptor>();

            // The GUID row is not browsable, so the grid hides it, but it stays in the list.
            // ExcludePropertiesByKind always keeps it because it has no kind attribute.
            Properties.Add(new cysafen.ContentPropertyDescriptor(this, "GUID", new System.Attribute[] {
                new cysafen.CategorySorterAttribute("Base", 1, 6),
                new System.ComponentModel.DescriptionAttribute("GUID"),
                new System.ComponentModel.BrowsableAttribute(false),
                new cysafen.PropertyOrderAttribute(0) }));

            // An object that belongs to a section still gets only object properties here.
            if (Object != null) // RptObject has a section
            {
                AddObjectProperties(Properties);
            }
            else if (Object == null && Section != null)
            {
                AddSectionProperties(Properties);
            }
            else
            {
                AddReportProperties(Properties);
            }

            return Properties;
        }

        /// <summary>
        /// The kind of designer row. SECTIONHDR and SECTIONDETAILTOP change which section a
        /// vertical drag resizes, and REPORTPROP fixes the display name.
        /// </summary>
        public enum DISPLAYTYPE
        {
            TEXT,
            LINE,
            RECT,
            IMAGE,
            SECTIONDETAILTOP,
            SECTIONDETAILBOT,
            SECTIONHDR,
            SECTIONFTR,
            GUIDE,
            CHART,
            GRID,
            REPORTPROP,
            FILTER,
            SUBREPORT,
            /// <summary>
            /// These three aliases share their values with SECTIONHDR, SECTIONFTR and
            /// SECTIONDETAILTOP, so comparisons treat them as equal. ToString on such a value may
            /// print either name in GetDisplayName's fallback.
            /// </summary>
            ObjectHeader = SECTIONHDR,
            ObjectFooter = SECTIONFTR,
            ObjectSectionLabel = SECTIONDETAILTOP
        }
        /// <summary>Alignment codes kept in nHorzAlign and nVertAlign (0 near, 1 center, 2 far).</summary>
        public enum HORZ_ALIGN
        {
            ALIGN_HORZ_LEFT = 0,
            ALIGN_HORZ_CENTER = 1,
            ALIGN_HORZ_RIGHT = 2
        }
        /// <summary>
        /// The vertical codes follow the same numbering for nVertAlign: 0 top, 1 middle and 2
        /// bottom, matching the CSS and StringAlignment helpers.
        /// </summary>
        public enum VERT_ALIGN
        {
            ALIGN_VERT_TOP = 0,
            ALIGN_VERT_MIDDLE = 1,
            ALIGN_VERT_BOTTOM = 2
        }
    }
}
