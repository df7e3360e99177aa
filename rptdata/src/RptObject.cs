/*
 * Base behaviour for one item placed on a report: its position and size in inches, its text
 * formatting flags and its style, with derived item types supplying the data through GetData.
 * GetFormattedText turns that data into display text. CreateNewDisplayObject snapshots the item,
 * with its colours, font and possibly grown height, into a DisplayObject for rendering. The
 * property editor reads and writes fields through string-keyed get, set and choice-list methods,
 * and AddElements writes the XML elements that Load reads back. Duplicate round-trips through Save
 * and Load. Report must be assigned before Load, SetStyle, Duplicate or any display call, because
 * those dereference it.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using System.Drawing;
using System.Drawing.Printing;

using cysafen;

namespace rptdata
{
    /// <summary>
    /// Subclasses override GetData, GetDesignText, Save, CalcDrawRect and the property methods, and
    /// CreateNewDisplayObject picks the display type by testing for several of these subclasses at
    /// run time.
    /// </summary>
    public class RptObject
    {
        /// <summary>
        /// Back-reference to the owning report, left out of data-contract serialization; almost
        /// every method that reaches styles, sections, variables or choice lists goes through it
        /// without a null check.
        /// </summary>
        [IgnoreDataMember]
        public RptReport Report;

        /// <summary>
        /// Owning section, assigned by Load when a section matches by id or name; it can stay null,
        /// in which case GetSectionName and GetSectionId return empty strings and the height
        /// setters skip the section reset.
        /// </summary>
        [IgnoreDataMember]
        public RptSection Section;

        /// <summary>
        /// Resolved style object; sStyle keeps its name, which is what AddElements writes and what
        /// Load uses to look the style up again.
        /// </summary>
        public RptStyle Style;

        /// <summary>
        /// Position relative to the section, in inches; CreateNewDisplayObject adds the build
        /// offset to the Y value, not to this field.
        /// </summary>
        public double dXPosInches;
        public double dYPosInches;
        public double dWidthInches;
        public double dHeightInches;
        public bool bSelected;

        /// <summary>
        /// Alignment codes 0, 1 and 2 map to near, centre and far in the getters below; any other
        /// value is treated as 0.
        /// </summary>
        public int nHorzAlign;
        public int nVertAlign;
        public bool bWrapText;
        /// <summary>
        /// When true and not in design mode, CalcDrawRect measures the text and may enlarge the
        /// height; Load defaults it to true when the element is missing.
        /// </summary>
        public bool bGrowVert;
        /// <summary>
        /// GetFormattedText checks these in a fixed order (number, hours, currency), so the first
        /// true flag wins; bFmtDateTime is saved and loaded but the text formatting does not
        /// consult it, since dates are formatted whenever the data is a DateTime.
        /// </summary>
        public bool bFmtNumber;
        public bool bFmtHours ;
        public bool bFmtCurrency;
        public bool bFmtDateTime;
        public bool bHideIfEmpty;

        /// <summary>
        /// nFmtDates selects a date pattern code in GetFormattedDate; any nDateEach other than
        /// DONTSPLIT replaces all formatting with a report date label; iDecPoints is the digit
        /// count for the fixed-point format.
        /// </summary>
        public int nFmtDates;
        public RptReport.FOREACH nDateEach;
        public int iDecPoints;

        /// <summary>
        /// sSection is the section name used as a fallback when sSectionId finds no section;
        /// sSystemType is set by Load to the runtime type name.
        /// </summary>
        public string sSection;
        public string sStyle;
        public string sSystemType;

        /// <summary>
        /// Identifier of the object; Load fills in a new upper-case GUID when none was stored, and
        /// Duplicate always replaces it.
        /// </summary>
        public string sGuid = "";
        public string sSectionId = "";

        public Rectangle rPerOut;
        public Rectangle rPerIn;
        public Rectangle rTL;
        public Rectangle rT;
        public Rectangle rTR;
        public Rectangle rR;
        public Rectangle rBR;
        public Rectangle rB;
        public Rectangle rBL;
        public Rectangle rL;
        
        public int       nTrackType;
        public Point     ptStartDrag;
        public double    dOrigXPos;
        public double    dOrigYPos;
        public double    dOrigHeight;
        public double    dOrigWidth;        
        public bool bCalRectangle;
        public Rectangle rDraw;
        /// <summary>
        /// Not read by CreateFont or CreateNewDisplayObject; it is only copied into the sample text
        /// item that CalcAndAdjustDrawRectForDataTable measures.
        /// </summary>
        public Font Font;

        /// <summary>
        /// The argument is not used here, so every field keeps its default and Report and Section
        /// have to be assigned afterwards; Duplicate creates instances through a factory that
        /// passes the report's GlobalVars.
        /// </summary>
        public RptObject(GlobalVars gv)
        {

        }

        /// <summary>
        /// Registers this item with the report's display list; virtual so subclasses can add more
        /// than one display entry.
        /// </summary>
        public virtual void AddToDisplayDocument()
        {
            Report.AddDisplayObject(this);
        }

        public void SetXPosInches(double XPosInches)
        {
            dXPosInches = XPosInches;
        }

        /// <summary>
        /// Changing Y moves the bottom edge, so the owning section recalculates its maximum height;
        /// SetXPosInches has no such effect on the section.
        /// </summary>
        public void SetYPosInches(double YPosInches)
        {
            dYPosInches = YPosInches;
            if (Section != null)
            {
                Section.ResetMaxHeightInches();
            }
        }

        /// <summary>
        /// No-op in the base; subclasses that accept typed-in values override it.
        /// </summary>
        public virtual void SetValueByString(string sValue)
        {

        }

        /// <summary>
        /// Base data is an empty string; every GetDataAs method and GetFormattedText go through
        /// this override point.
        /// </summary>
        public virtual object GetData()
        {
            return "";
        }

        /// <summary>
        /// Null and DBNull become an empty string; other values use their own ToString, so a
        /// DateTime yields its culture-dependent text.
        /// </summary>
        public object GetDataAsRawString()
        {
            object obj = GetData();
            if (obj == null || obj is System.DBNull) return "";
            return obj.ToString();
        }

        public System.DateTime GetDataAsDate()
        {
            object obj = GetData();
            // Anything that is not a DateTime yields the default date (year 1); GetFormattedDate
            // then produces empty text because that year is not after 1970.
            if (obj == null || obj is System.DBNull || !(obj is System.DateTime)) return new System.DateTime(); //01/01/0001 12:00:00 AM            
            return (System.DateTime)obj;
        }

        public bool IsDate()
        {
            object obj = GetData();
            return (obj is System.DateTime);
        }

        /// <summary>
        /// The value is parsed from its string form, so numeric data round-trips through ToString
        /// before Globals.StringToDouble converts it.
        /// </summary>
        public double GetDataAsDouble()
        {
            return Globals.StringToDouble(GetDataAsRawString());
        }

        public string GetDataAsString()
        {
            object obj = GetData();
            if (obj == null || obj is System.DBNull) return "";
            return obj.ToString();
        }


        /// <summary>
        /// Dates with year 1970 or earlier, including the default returned for non-dates, give an
        /// empty string. Codes: 0 short date plus short time, 1 short date, 2 long date, 3 short
        /// time, any other code short date, all in the current culture.
        /// </summary>
        private String GetFormattedDate( int iFmt )
        {
            string sText = "";

            System.DateTime dDate = GetDataAsDate();
            if (dDate.Year > 1970)
            {
                switch (iFmt)
                {
                    case 0: sText = dDate.ToShortDateString() + " " + dDate.ToShortTimeString(); break;
                    case 1: sText = dDate.ToShortDateString(); break;
                    case 2: sText = dDate.ToLongDateString(); break;
                    case 3: sText = dDate.ToShortTimeString(); break;
                    default: sText = dDate.ToShortDateString() ; break;
                }
            }

            return sText;
        }

        private String GetFormattedHours()
        {
            // The value is taken as seconds: for example 5400 becomes 1.5 hours and is shown as
            // "1.50".
            double dHour = this.GetDataAsDouble() / 3600.0;
            return dHour.ToString("F2");
        }

        private String GetFormattedNumber(int iDecPoints)
        {                        
            // Builds a fixed-point format string from the digit count: with iDecPoints 2, the
            // value 3.14159 gives format "F2" and text "3.14".
            return this.GetDataAsDouble().ToString("F" + iDecPoints.ToString());
        }

        public virtual String GetFormattedText()
        {            
            string sText;
            // In DONTSPLIT mode the first matching format applies: number, hours, currency, then
            // date detection by runtime type, else plain string.
            if (nDateEach == RptReport.FOREACH.DONTSPLIT)
            {
                if (bFmtNumber == true)
                {
                    sText = this.GetFormattedNumber(iDecPoints);
                }
                else if (bFmtHours == true)
                {
                    sText = this.GetFormattedHours();
                }
                else if (bFmtCurrency == true)
                {
                    // The "c" format uses the current culture's currency symbol and decimal rules.
                    sText = this.GetDataAsDouble().ToString("c");
                }
                else if (IsDate() == true)
                {
                    sText = this.GetFormattedDate(nFmtDates);
                }
                else
                {
                    sText = this.GetDataAsString();
                }
            }
            else
            {
                System.DateTime dDate = GetDataAsDate();
                // Split mode ignores all the format flags and asks the report for a period label
                // for the date; this needs Report and its GlobalVars to be set.
                sText = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, dDate, nDateEach);
            }

            return sText;
        }

        public virtual String GetDesignText()
        {            
            return "";
        }

        /// <summary>
        /// Accepts a style GUID as a plain string, a TreeListItem or an RptStylesProperty, and
        /// takes the GUID from the item's Value. An empty GUID or one the report does not know
        /// returns null and leaves the current style unchanged. On success it also copies the style
        /// name into sStyle, so the choice survives Save and Load.
        /// </summary>
        public RptStyle SetStyle(object obj)
        {
            string sGuid = obj as string;

            TreeListItem tli = obj as TreeListItem;
            RptStylesProperty rsp = obj as RptStylesProperty;

            if (rsp != null)
            {
                sGuid = rsp.Value as String;
            }
            else if (tli != null)
            {
                sGuid = tli.Value as String;
            }

            if (string.IsNullOrEmpty(sGuid))
            {
                return null;
            }

            RptStyle rs = Report.GetStyleById(sGuid);

            if (rs == null)
            {
                return null;
            }

            this.Style = rs;
            this.sStyle = this.Style.sName;
            return rs;
        }

        /// <summary>
        /// Clears Style only when its GUID matches the given one, ignoring case; sStyle keeps the
        /// old name, so a later Load can resolve the style again by that name.
        /// </summary>
        public virtual void RemoveStyle(RptStyle RemoveStyle)
        {
            if (RemoveStyle == null)
            {
                return ;
            }

            if (this.Style == null)
            {
                return ;
            }

            if (string.Compare(this.Style.sGuid, RemoveStyle.sGuid, true) == 0)
            {
                this.Style = null;
            }
                       
            return ;
        }

        /// <summary>
        /// Takes a string or a TreeListItem whose Value is the code as text. It returns -1 and
        /// changes nothing when no text is found, and otherwise stores and returns the parsed code;
        /// out-of-range codes are stored as given and read back as near alignment.
        /// </summary>
        public int SetHorizontalAlignment(object obj)
        {
            string sValue = obj as string;

            TreeListItem tli = obj as TreeListItem;            
            if (tli != null)
            {
                sValue = tli.Value as String;
            }

            if (string.IsNullOrEmpty(sValue))
            {
                return -1;
            }

            int nAlign = Globals.StringToLong(sValue);

            nHorzAlign = nAlign;

            return nAlign;
        }

        /// <summary>
        /// Same contract as SetHorizontalAlignment, applied to the vertical code.
        /// </summary>
        public int SetVerticalAlignment(object obj)
        {
            string sValue = obj as string;

            TreeListItem tli = obj as TreeListItem;
            if (tli != null)
            {
                sValue = tli.Value as String;
            }

            if (string.IsNullOrEmpty(sValue))
            {
                return -1;
            }

            int nAlign = Globals.StringToLong(sValue);

            nVertAlign = nAlign;

            return nAlign;
        }

        /// <summary>
        /// The name comes from the section's GetDesignIDText rather than from the sSection field.
        /// </summary>
        public string GetSectionName()
        {
            if (Section == null)
            {
                return "";
            }

            return Section.GetDesignIDText();
        }


        public string GetSectionId()
        {
            if (Section == null)
            {
                return "";
            }

            return Section.sGuid;
        }        

        /// <summary>
        /// Maps 0, 1 and 2 to Near, Center and Far; every other code falls back to Near.
        /// </summary>
        public StringAlignment GetHorzStringAlignment()
        {
            switch (nHorzAlign)
            {
                case 0: return (StringAlignment.Near); break;
                case 1: return (StringAlignment.Center); break;
                case 2: return (StringAlignment.Far); break;
                default: return (StringAlignment.Near);
            }
        }

        public StringAlignment GetVertStringAlignment()
        {
            switch (nVertAlign)
            {
                case 0: return (StringAlignment.Near); break;
                case 1: return (StringAlignment.Center); break;
                case 2: return (StringAlignment.Far); break;
                default: return (StringAlignment.Near);
            }
        }

        /// <summary>
        /// Builds a DisplayObject for one placement of the item. The Y position is offset by
        /// dBuildYPosInches, so an item at 0.5 in built at 3.0 in lands at 3.5 in. The font
        /// defaults to Arial 9, foreground to black and background to transparent unless the style
        /// supplies them.
        /// </summary>
        public DisplayObject CreateNewDisplayObject(bool bDesignMode, double dBuildYPosInches)
        {
            string sText;

            Font font;
            Color foreColor;
            Color backColor;
            
            sText = GetFormattedText();

            double dXPos = dXPosInches;
            double dYPos = dYPosInches;

            dYPos += dBuildYPosInches;

            font = CreateFont();
            foreColor = Color.Black;
            backColor = Color.Transparent;
            if (this.Style != null)
            {
                if (this.Style.Font != null)
                {
                    font = this.Style.Font;
                }

                foreColor = this.Style.TextColor;
                backColor = this.Style.BackColor;
            }


            // TEXT is the fallback; each subclass test picks its own display type, and lines and
            // rectangles take their foreground from the style's line colour instead of its text
            // colour.
            DisplayObject.DISPLAYTYPE Type = DisplayObject.DISPLAYTYPE.TEXT;
            if (this is RptGraphicLine)
            {
                if ((this as RptGraphicLine).bRect)
                {
                    Type = DisplayObject.DISPLAYTYPE.RECT;
                }
                else
                {
                    Type = DisplayObject.DISPLAYTYPE.LINE;
                }

                if (this.Style != null)
                {
                    foreColor = this.Style.LineColor;
                }
            }
            else if (this is RptChart)
            {
                Type = DisplayObject.DISPLAYTYPE.CHART;
            }
            else if (this is RptGrid)
            {
                Type = DisplayObject.DISPLAYTYPE.GRID;
            }
            else if (this is RptFilter)
            {
                Type = DisplayObject.DISPLAYTYPE.FILTER;
            }
            else if (this is RptSubreport)
            {
                Type = DisplayObject.DISPLAYTYPE.SUBREPORT;
            }
            else if (this is RptGraphicImage)
            {
                Type = DisplayObject.DISPLAYTYPE.IMAGE;
            }


            // At run time the height comes from CalcDrawRect, so grow-vertically items can be
            // taller than stored; design mode keeps the stored height. Only the height is taken
            // from that rectangle, and X and Y still come from the fields.
            double dHeightInches = this.dHeightInches;
            RectangleF rObjectInches = new RectangleF();
            if (bDesignMode == false)
            {
                rObjectInches = CalcDrawRect(false);
                dHeightInches = rObjectInches.Height;
            }


            DisplayObject d = new DisplayObject();

            d.sGuid = sGuid;
            // Design mode shows the subclass's design text, such as a field name, instead of
            // formatted data.
            d.sText = bDesignMode ? GetDesignText() : GetFormattedText();            
            d.Type = Type;
            d.dXPosInches = dXPos;
            d.dYPosInches = dYPos;
            d.dWidthInches = this.dWidthInches;
            d.dHeightInches = dHeightInches;
            
            // Built from the values just assigned, so it includes the Y offset and any grown
            // height.
            d.rObjectInches = new RectangleF((float)d.dXPosInches,
                                             (float)d.dYPosInches,
                                             (float)d.dWidthInches,
                                             (float)d.dHeightInches);
            
            d.Font = font;
            d.ForeColor = foreColor;
            d.BackColor = backColor;

            d.nHorzAlign = nHorzAlign;
            d.nVertAlign = nVertAlign;

            d.bDesignMode = bDesignMode;

            d.sSectionName = GetSectionName();
            d.sSectionId = sSectionId;
            d.Object = this;
            d.Section = this.Section;
            d.Style = this.Style;
            d.Report = Report;

            // Line weight and style are only copied from a style; without one the DisplayObject
            // keeps its own defaults.
            if (this.Style != null)
            {
                d.dLineWeightInches = this.Style.dLineWeightInches;
                d.iLineStyle = this.Style.iLineStyle;
            }

            if (this is RptGraphicLine)
            {
                d.dRoundRadiusInches = ((RptGraphicLine)this).dRoundRadiusInches;
            }

            // A variable whose current report value is a DataTable hands that table to the display
            // object for drawing.
            if (this is RptVariable)
            {
                object obj = Report.Variable[((RptVariable)this).sVariable];
                if (obj is DataTable)
                {
                    d.DrawObject = (DataTable)obj;
                }
            }
            return d;
        }

        /// <summary>
        /// Returns a new Arial 9 font unless the style has a font, in which case the style's own
        /// Font instance is returned and shared with it.
        /// </summary>
        public Font CreateFont()
        {
            Font font = new Font("Arial", 9);

            Color foreColor = Color.Black;
            Color backColor = Color.Transparent;
            if (this.Style != null)
            {
                if (this.Style.Font != null)
                {
                    font = this.Style.Font;
                }

                foreColor = this.Style.TextColor;
                backColor = this.Style.BackColor;
            }

            return font;
        }

        /// <summary>
        /// Returns the stored rectangle unless the item grows vertically and this is not design
        /// mode. In that case the formatted text is measured at the item's width, and the height
        /// becomes the larger of the stored height and the text height, so the item never shrinks.
        /// For example, a 2 inch wide item at 96 DPI is measured in a 192 by 480 pixel area; a 40
        /// pixel text height becomes about 0.417 in, which replaces a stored 0.25 in.
        /// </summary>
        public virtual RectangleF CalcDrawRect(bool bDesignMode)
        {
            if (bGrowVert == false || bDesignMode == true)
            {
                return new RectangleF((float)dXPosInches, (float)dYPosInches, (float)dWidthInches, (float)dHeightInches);
            }

            // Caps the layout height at 5 inches, which limits how tall the measured text can
            // report itself.
            const float BIGNUMBER = 5;

            SizeF size = new SizeF((float)dWidthInches, BIGNUMBER);

            string sText ;
            sText = GetFormattedText();
            // Empty text has nothing to measure, so the stored rectangle is kept.
            if ( string.IsNullOrEmpty(sText) )
            {
                return new RectangleF((float)dXPosInches, (float)dYPosInches, (float)dWidthInches, (float)dHeightInches);
            }            

            System.Drawing.StringFormat stringFormat = new StringFormat();
            stringFormat.LineAlignment = GetVertStringAlignment();
            stringFormat.Alignment = GetHorzStringAlignment();

            Font font = CreateFont();

            // A 1x1 bitmap only supplies a Graphics object and its DPI for measuring.
            Bitmap bitMap = new Bitmap(1, 1);
            System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bitMap);
            // Measured in pixels and turned into inches, the unit of the position and size fields
            // (Mono's MeasureString does not honour an inch page unit).
            graph.PageUnit = System.Drawing.GraphicsUnit.Pixel;

            SizeF sizeText = graph.MeasureString(sText, font, new SizeF(size.Width * graph.DpiX, size.Height * graph.DpiY), stringFormat);
            // Converts pixels back to inches with the same DPI used to scale the layout area.
            sizeText = new SizeF(sizeText.Width / graph.DpiX, sizeText.Height / graph.DpiY);

            double dHeight = Math.Max(dHeightInches, sizeText.Height);

            return new RectangleF((float)dXPosInches, (float)dYPosInches, (float)dWidthInches, (float)dHeight);
        }

        /// <summary>
        /// For a variable bound to a DataTable, sets the rectangle height to one row per data row
        /// plus a header row. The row height is measured from a sample single-line RptText with
        /// this item's style, width and grow flag. Each row gets 0.05 in of spacing, and 0.1 in is
        /// added below the table. For example, a 0.2 in text height and 4 data rows give 0.25 times
        /// 5 plus 0.1, which is 1.35 in. Other items leave the rectangle unchanged.
        /// </summary>
        public void CalcAndAdjustDrawRectForDataTable(ref RectangleF rRptObjectDraw)
        {
            if (this is RptVariable)
            {
                object obj = Report.Variable[((RptVariable)this).sVariable];
                if (obj is DataTable)
                {
                    DataTable dt = obj as DataTable;
                    if (dt == null)
                    {
                        return;
                    }

                    RptText rt = new RptText(Report.GlobalVars)
                    {
                        Report = this.Report,
                        Section = this.Section,                        
                        sGuid = System.Guid.NewGuid().ToString(),
                        Font = this.Font,
                        Style = this.Style,
                        sText = "This is a single line of text",
                        dXPosInches = this.dXPosInches,
                        dYPosInches = this.dYPosInches,
                        dWidthInches = this.dWidthInches,
                        dHeightInches = this.dHeightInches,
                        bGrowVert = this.bGrowVert
                    };

                    // If bGrowVert is false the sample is not measured, so the row height is this
                    // item's stored height.
                    RectangleF rTextRect = rt.CalcDrawRect(false);

                    float rowHeight = Math.Max(rTextRect.Height, 0.01f); // no negative row height;
                    rowHeight += 0.05f;                                  // make some white space inbetween rows in the data table sheath like an excel spread sheet

                    const int HeaderRow = 1;
                    int iRowCount = dt.Rows.Count + HeaderRow;
                    rRptObjectDraw.Height = iRowCount * rowHeight;
                    rRptObjectDraw.Height += 0.1f; // add some white space under the table
                }
            }
        }

        /// <summary>
        /// Same variable lookup as CreateNewDisplayObject: true only for an RptVariable whose
        /// report value is currently a DataTable.
        /// </summary>
        public bool IsVariableDataTable()
        {
            if ( this is RptVariable)
            {
                object obj = Report.Variable[((RptVariable)this).sVariable];
                if (obj is DataTable)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Looks the numeric code up in the report's group-period choices and falls back to
        /// "Unknown" when no choice matches.
        /// </summary>
        public string GetDateEachAsString()
        {
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetDateEachAsInt().ToString(), "Unknown");
        }

        public int GetDateEachAsInt()
        {
            return ((int)nDateEach);
        }        

        /// <summary>
        /// Null is ignored. A TreeListItem supplies its Value text and a string is used as is; any
        /// other type re-parses the current code, leaving it unchanged. The parsed number is cast
        /// to FOREACH without a range check.
        /// </summary>
        public void SetDateEach(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sValue = GetDateEachAsInt().ToString();

            TreeListItem tli = obj as TreeListItem;
            if (tli != null)
            {
                sValue = tli.Value.ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }

            nDateEach = (RptReport.FOREACH)Globals.StringToLong(sValue);
        }


        public void SetDateEachUpdate(object obj)
        {
            int iOldValue = GetDateEachAsInt();
            SetDateEach(obj);
            int iNewValue = GetDateEachAsInt();            
        }

        /// <summary>
        /// Same lookup as GetDateEachAsString, against the date format choices.
        /// </summary>
        public string GetDateFmtAsString()
        {
            return Report.GetItemChoiceAsText(RptReport.GetDateFmtChoices(), GetDateFmtAsInt().ToString(), "Unknown");
        }

        public int GetDateFmtAsInt()
        {
            return nFmtDates;
        }

        /// <summary>
        /// Same input rules as SetDateEach, storing the parsed code in nFmtDates.
        /// </summary>
        public void SetDateFmt(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sValue = GetDateFmtAsInt().ToString();

            TreeListItem tli = obj as TreeListItem;
            if (tli != null)
            {
                sValue = tli.Value.ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }

            nFmtDates = Globals.StringToLong(sValue);
        }


        public void SetDateFmtUpdate(object obj)
        {
            int iOldValue = GetDateFmtAsInt();
            SetDateFmt(obj);
            int iNewValue = GetDateFmtAsInt();            
        }

        public void SetWidthInches(double dValue)
        {
            dWidthInches = dValue;
        }

        /// <summary>
        /// Height changes the item's extent, so the section recalculates its maximum height;
        /// SetWidthInches does not touch the section.
        /// </summary>
        public void SetHeightInches(double dValue)
        {
            dHeightInches = dValue;
            if (Section != null)
            {
                Section.ResetMaxHeightInches();
            }            
        }

        /// <summary>
        /// Rounded to three decimals for the property editor, for example 1.23456 becomes 1.235;
        /// the stored field keeps full precision.
        /// </summary>
        public double GetXPosAsRoundedDouble()
        {
            return Math.Round(GetXPos(), 3) ;
        }

        public double GetYPosAsRoundedDouble()
        {
            return Math.Round(GetYPos(), 3);
        }

        public double GetXPos()
        {
            return dXPosInches;
        }

        public double GetYPos()
        {
            return dYPosInches;
        }

        public double GetWidthAsRoundedDouble()
        {
            return Math.Round(dWidthInches, 3);            
        }

        public double GetHeightAsRoundedDouble()
        {
            return Math.Round(dHeightInches, 3);
        }

        public string GetStyleAsText()
        {
            if ( Style != null )
            {
                return Style.sName;
            }
            return "";
        }

        public string GetStyleId()
        {
            if ( Style != null )
            {
                return Style.sGuid;
            }
            return "";
        }


        /// <summary>
        /// Built from the style's font fields, not from its Font object, for example "Arial, 10,
        /// Bold, Italic"; without a style the result is empty.
        /// </summary>
        public string GetFontAsText()
        {
            string sText = "";
            if (Style != null)
            {
                sText = sText + Style.sFontName;
                sText = sText + ", " + Style.dFontSize.ToString();
                if (Style.bBold == true)
                {
                    sText += ", Bold";
                }

                if (Style.bItalic == true)
                {
                    sText += ", Italic";
                }

                if (Style.bUnderline == true)
                {
                    sText += ", Underline";
                }

                if (Style.bStrikeout == true)
                {
                    sText += ", Strikeout";
                }

                return sText;
            }
            return "";
        }

        /// <summary>
        /// These getters use the same Arial 9, black, not-bold defaults as CreateFont when no style
        /// is set.
        /// </summary>
        public string GetFontName()
        {
            string sFontName = "Arial" ;
            if (Style != null)
            {
                sFontName = Style.sFontName ;
            }
            return sFontName ;
        }

        public double GetFontSize()
        {
            double dFontSize = 9 ;
            if (Style != null)
            {
                dFontSize = Style.dFontSize ;
            }
            return dFontSize ;
        }

        public Color GetTextColor()
        {
            Color color = Color.Black ;
            if (Style != null)
            {
                color = Style.TextColor ;
            }
            return color ;
        }

        public bool GetFontBold()
        {
            if (Style != null)
            {
                return Style.bBold ;
            }
            return false ;
        }

        public bool GetFontItalic()
        {
            if (Style != null)
            {
                return Style.bItalic ;
            }
            return false ;
        }

        public bool GetFontUnderline()
        {
            if (Style != null)
            {
                return Style.bUnderline ;
            }
            return false ;
        }

        public bool GetFontStrikeThrough()
        {
            if (Style != null)
            {
                return Style.bStrikeout ;
            }
            return false ;
        }


        /// <summary>
        /// Codes 0, 1 and 2 read as Left, Center and Right; other codes read as Left, matching
        /// GetHorzStringAlignment.
        /// </summary>
        public string GetHorizontalAlignmentAsText()
        {            
            switch (nHorzAlign)
            {                
                case 0 : return "Left" ; break ;
                case 1 : return "Center" ; break ;
                case 2 : return "Right" ; break ;
                default : return "Left" ;
            }
        }

        /// <summary>
        /// Codes 0, 1 and 2 read as Top, Middle and Bottom.
        /// </summary>
        public string  GetVerticalAlignmentAsText()
        {
            switch (nVertAlign)
            {
                case 0 : return "Top" ; break ;
                case 1 : return "Middle" ; break ;
                case 2 : return "Bottom" ; break ;
                default : return "Left" ;
            }
        }

        /// <summary>
        /// Base items draw no border; subclasses can opt in.
        /// </summary>
        public virtual bool UseBorderStyle(bool bDesignMode)
        {
            return false;
        }

        /// <summary>
        /// Base items produce no HTML and no error text; subclasses override it.
        /// </summary>
        public virtual string ObjectToHtml(DisplayObject DisplayObject, out string sError)
        {
            sError = "";
            return "";
        }

        /// <summary>
        /// Property names here must match SetPropertyObjectValue and GetPropertyComboBoxListChoices
        /// exactly, including the "Horzontal" spelling. Choice properties return a TreeListItem
        /// pairing display text with the numeric code, so the editor shows the text and hands the
        /// code back on set. Unknown names return null, which lets overrides handle their own names
        /// and defer the rest to this method.
        /// </summary>
        public virtual object GetPropertyObjectValue(string sProperty)
        {
            switch (sProperty)
            {
                case "X Position":        return this.GetXPosAsRoundedDouble();
                case "Y Position":        return this.GetYPosAsRoundedDouble();
                case "Width":             return this.GetWidthAsRoundedDouble();
                case "Height":            return this.GetHeightAsRoundedDouble();

                case "Decimal points":    return this.iDecPoints.ToString();

                case "Style":             return new RptStylesProperty(Report, GetStyleId());
                
                case "Horzontal":         return new TreeListItem(GetHorizontalAlignmentAsText(), this.nHorzAlign.ToString());
                case "Vertical":          return new TreeListItem(GetVerticalAlignmentAsText(), this.nVertAlign.ToString());
                case "Wrap text":         return this.bWrapText;


                case "Grow vertically":   return this.bGrowVert;

                case "Hours":             return this.bFmtHours;
                case "Number":            return this.bFmtNumber;
                case "Currency":          return this.bFmtCurrency;

                // The item pairs the period's display text with its FOREACH code as a string.
                case "Date label":        string sDateEach = this.GetDateEachAsString(); int iDateEach = this.GetDateEachAsInt();
                                          return new TreeListItem(sDateEach, iDateEach.ToString());

                case "Date format":       string sDateFmt = this.GetDateFmtAsString();
                                          int nDateFmt = this.GetDateFmtAsInt();
                                          return new TreeListItem(sDateFmt, nDateFmt.ToString());


                // Returns the stored section name, which SetPropertyObjectValue has no case to
                // change.
                case "Section":           return this.sSection;


                // Font is read-only through this interface; it is derived from the style.
                case "Font":              return GetFontAsText();

                default:                  return null ;
            }
        }

        /// <summary>
        /// A double is precomputed for the geometry cases: strings are parsed and a boxed double is
        /// used directly. The other cases convert obj themselves through the Globals helpers or the
        /// dedicated setters. Names with no case, such as Section and Font, are ignored.
        /// </summary>
        public virtual void SetPropertyObjectValue(string sProperty, object obj)
        {
            double dValue = Globals.StringToDouble( obj as String);
            if (obj is double)
            {
                dValue = (double)obj;
            }

            switch (sProperty)
            {
                case "X Position":         SetXPosInches(dValue); break;
                case "Y Position":         SetYPosInches(dValue); break;
                case "Width":              SetWidthInches(dValue); break;
                case "Height":             SetHeightInches(dValue); break;

                case "Horzontal":          SetHorizontalAlignment(obj); break;
                case "Vertical":           SetVerticalAlignment(obj); break;
                case "Style":              SetStyle(obj); break;

                case "Number":             bFmtNumber = Globals.StringToBool(obj); break;
                case "Currency":           bFmtCurrency = Globals.StringToBool(obj); break;
                case "Hours":              bFmtHours = Globals.StringToBool(obj); break;

                case "Decimal points":     iDecPoints = Globals.StringToLong(obj); break;

                case "Wrap text":          bWrapText = Globals.StringToBool(obj); break;
                case "Grow vertically":    bGrowVert = Globals.StringToBool(obj); break;
                
                case "Date format":        this.SetDateFmt(obj); break;
                case "Date label":         this.SetDateEach(obj); break;
            }
        }

        /// <summary>
        /// Returns the choice list for a dropdown property or null for free-entry properties; "Date
        /// label" and "Group for every" share the same period list.
        /// </summary>
        public virtual System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sProperty)
            {
                case "Column":            return Report.GetDatabaseColumnChoices();

                case "Style":             return Report.GetStyleChoices(bAddNoneOption);
                
                case "Horzontal":         return Report.GetHorzontalAlignmentChoices();
                case "Vertical":          return Report.GetVerticalAlignmentChoices();

                case "Group for every":   return RptReport.GetEachChoices();

                case "Date format":       return RptReport.GetDateFmtChoices();

                case "Date label":        return RptReport.GetEachChoices();

                case "Type":              return RptGraphicLine.GetTypeChoices();                    
            }

            return null;
        }

        /// <summary>
        /// Reads each field from its child element. GROWVERT defaults to true and the other flags
        /// to false when absent. A missing GUID is generated, and negative sizes are clamped to 0.
        /// The style is resolved by name, and the section by id and then by name; a found section
        /// gets this item appended to its Items and supplies the canonical id. Any exception
        /// appends its message to sError and returns false, keeping whatever fields were already
        /// read.
        /// </summary>
        public virtual bool Load(XElement XElement, ref string sError)
        {
            int temp;

            try
            {

                RptReport.GetXlmValue(XElement, "GUID", out this.sGuid);
                RptReport.GetXlmValue(XElement, "XPOS", out this.dXPosInches);
                RptReport.GetXlmValue(XElement, "YPOS", out this.dYPosInches);
                RptReport.GetXlmValue(XElement, "WIDTH", out this.dWidthInches);
                RptReport.GetXlmValue(XElement, "HEIGHT", out this.dHeightInches);
                RptReport.GetXlmValue(XElement, "STYLE", out this.sStyle);
                RptReport.GetXlmValue(XElement, "SECTION", out this.sSection);

                RptReport.GetXlmValue(XElement, "HALIGN", out this.nHorzAlign);
                RptReport.GetXlmValue(XElement, "VALIGN", out this.nVertAlign);

                RptReport.GetXlmValue(XElement, "GROWVERT", true, out this.bGrowVert);
                RptReport.GetXlmValue(XElement, "WRAPTEXT", false, out this.bWrapText);

                RptReport.GetXlmValue(XElement, "FMTCURR", false, out this.bFmtCurrency);
                RptReport.GetXlmValue(XElement, "FMTDTIME", false, out this.bFmtDateTime);
                RptReport.GetXlmValue(XElement, "FMTNUMBER", false, out this.bFmtNumber);
                RptReport.GetXlmValue(XElement, "FMTHOURS", false, out this.bFmtHours);

                RptReport.GetXlmValue(XElement, "DECPOINTS", out this.iDecPoints);
                RptReport.GetXlmValue(XElement, "FMTDATES", out this.nFmtDates);
                RptReport.GetXlmValue(XElement, "SECTIONID", out this.sSectionId);

                RptReport.GetXlmValue(XElement, "HIDEEMPTY", false, out this.bHideIfEmpty);

                if (string.IsNullOrEmpty(this.sGuid))
                {
                    this.sGuid = System.Guid.NewGuid().ToString().ToUpper();
                }

                this.dWidthInches = Math.Max(this.dWidthInches, 0);
                this.dHeightInches = Math.Max(this.dHeightInches, 0);
                this.Style = Report.FindStyleByName(sStyle);

                RptSection rptSection = Report.FindSectionByGuid(this.sSectionId);
                if ( rptSection == null)
                {
                    rptSection = Report.FindSection(sSection);
                }

                if ( rptSection != null )
                {
                    rptSection.Items.Add(this);
                    this.Section = rptSection;
                    this.sSectionId = rptSection.sGuid;
                }

                
                // The period code is read as an integer and cast to FOREACH without a range check.
                RptReport.GetXlmValue(XElement, "DATEEACH", out temp);
                nDateEach = (RptReport.FOREACH)temp ;

                sSystemType = this.GetType().ToString();
               
                return true;
            }
            catch( Exception ex )
            {
                sError = sError + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Base returns null; subclasses build their own element and call AddElements. Duplicate
        /// returns null when this yields no element.
        /// </summary>
        public virtual XElement Save()
        {
            return null;
        }

        /// <summary>
        /// Writes every element Load reads, booleans as "1" or "0" and null names as empty text, so
        /// Load restores the same values. The style is written by name, while the section is
        /// written both by name and by id.
        /// </summary>
        public virtual void AddElements(XElement xmlElement)
        {
            xmlElement.Add(
                new XElement("GUID", this.sGuid ),
                new XElement("XPOS", this.dXPosInches),
                new XElement("YPOS", this.dYPosInches),
                new XElement("WIDTH", this.dWidthInches),
                new XElement("HEIGHT", this.dHeightInches),
                new XElement("STYLE", this.sStyle == null ? "" : this.sStyle),
                new XElement("SECTION", this.sSection == null ? "" : this.sSection),

                new XElement("HALIGN", nHorzAlign),
                new XElement("VALIGN", nVertAlign),
                
                new XElement("WRAPTEXT", bWrapText == true ? "1" : "0"),
                new XElement("GROWVERT", bGrowVert == true ? "1" : "0"),

                new XElement("FMTCURR", bFmtCurrency == true ? "1" : "0"),
                new XElement("FMTDTIME", bFmtDateTime == true ? "1" : "0"),
                new XElement("FMTNUMBER", bFmtNumber == true ? "1" : "0"),
                new XElement("FMTHOURS", bFmtHours == true ? "1" : "0"),

                new XElement("DECPOINTS", iDecPoints),
                new XElement("FMTDATES", nFmtDates),
                new XElement("DATEEACH", (int)nDateEach),
                
                new XElement("HIDEEMPTY", bHideIfEmpty == true ? "1" : "0"),

                new XElement("SECTIONID", this.sSectionId)
            );
        }

        /// <summary>
        /// Clones by creating the same runtime type through the factory, then saving this item and
        /// loading the XML into the new instance. The copy joins the same section's Items during
        /// Load and then gets a fresh upper-case GUID. It returns null if Report is missing,
        /// creation fails, Save returns null or Load fails.
        /// </summary>
        public virtual RptObject Duplicate()
        {
            if (Report == null)
            {
                return null;
            }

            object obj = Globals.CreateObjectFromTypeWithGlobalVars(GetType().ToString(), Report.GlobalVars);

            if (obj == null)
            {
                return null;
            }

            RptObject rptObj = obj as RptObject;
            if (rptObj == null)
            {
                return null;
            }

            rptObj.Report = Report;

            string sError = "";
            XElement xElement = this.Save();

            if (xElement != null)
            {
                if (rptObj.Load(xElement, ref sError))
                {
                    string sNewGuid = System.Guid.NewGuid().ToString().ToUpper();
                    rptObj.sGuid = sNewGuid;

                    return rptObj;
                }
            }

            return null;
        }

        /// <summary>
        /// 255 sets all eight low bits.
        /// </summary>
        public int GetDragHandleBits()
        {
            return 255;
        }
    }
}
