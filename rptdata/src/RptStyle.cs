/*
 * Holds one report style (font, text, line and fill settings) and moves it between three forms:
 * grid property values, an OBJSTYLE XML element and a flat JSON string. The property grid reads
 * and writes values through string keys in GetPropertyObjectValue and SetPropertyObjectValue, and
 * any key the style does not handle is passed on to the owning RptReport, so Report must be set
 * before those calls. Load and Save round-trip the same fields through XML, and Load rebuilds the
 * Font from them. RptStylesProperty is the grid value for picking a style: it shows the name but
 * stores the GUID, and resolves both through the Report on each access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
    /// <summary>
    /// Named text, line and fill style that is edited in the property grid and saved as an OBJSTYLE
    /// element.
    /// </summary>
    public class RptStyle
    {
        /// <summary>
        /// Excluded from data-contract serialization; it is the back reference used for the
        /// property fallbacks and choice lists below.
        /// </summary>
        [IgnoreDataMember]
        public RptReport Report;

        /// <summary>
        /// Stable id that other objects store to refer to this style; Load fills it in when it is
        /// missing.
        /// </summary>
        public string sGuid = "";
        public string sName;
        public string sFontName = "Arial";
        public double dFontSize = 9;

        public bool bBold;
        public bool bItalic;
        public bool bUnderline;
        public bool bStrikeout;

        /// <summary>
        /// Font and TextColor are set together by SetFont; the separate flag fields mirror the font
        /// so Save and the grid can work without reading Font.
        /// </summary>
        public Color TextColor = Color.Black;
        public Color LineColor = Color.LightBlue;
        public Color BackColor = Color.Transparent;

        public Color EndColor = Color.White;

        public int iLineStyle = 0;
        public int iLineWeight;
        public double dLineWeightInches = 0.25;

        /// <summary>
        /// Only SetFont and Load assign this; editing the name, size or flags through
        /// SetPropertyObjectValue changes the fields but leaves this Font object as it was.
        /// </summary>
        public Font Font = new Font("Arial", 9);

        public bool bDrawLine = false;

        public bool bFillBack = false;
        /// <summary>
        /// Written to and read from XML and JSON but not listed in the grid descriptors, so it is
        /// only changed in code or by Load.
        /// </summary>
        public int nFillStyle = 0;

        /// <summary>
        /// A null font or family leaves the style unchanged; otherwise the flags and name are
        /// copied from the font so Save writes what was chosen.
        /// </summary>
        public void SetFont(Font NewFont, Color NewTextColor)
        {
            // Both checks return before any field is touched, so a rejected font leaves TextColor
            // unchanged as well.
            if (NewFont == null) return;
            if (NewFont.FontFamily == null) return;

            Font = NewFont;
            TextColor = NewTextColor;
            // For example, a 12pt bold italic font sets sFontName to its family name, dFontSize to
            // 12, bBold and bItalic to true and the other two flags to false.
            sFontName = NewFont.FontFamily.Name;
            dFontSize = NewFont.Size;
            bBold = NewFont.Bold;
            bItalic = NewFont.Italic;
            bUnderline = NewFont.Underline;
            bStrikeout = NewFont.Strikeout;
        }

        /// <summary>
        /// Returns a CSS font-weight keyword; only the bold flag is considered, and italic and the
        /// other flags do not affect it.
        /// </summary>
        public string GetFontWeightAsHtml()
        {
            if (bBold) return "bold";
            return "normal";
        }

        /// <summary>
        /// Every value, including numbers and flags, is written as a quoted string, and names are
        /// inserted without escaping, so a quote in a name breaks the output.
        /// </summary>
        public string ToJsonString()
        {
            // The string is built by concatenation in a fixed key order, with a ", " separator on
            // every pair except the last, FillStyle.
            string sJson = "";
            sJson += "{ ";
            sJson += "\"Name\": \"" + sName + "\", ";
            sJson += "\"GUID\": \"" + sGuid + "\", ";
            sJson += "\"Font\": \"" + sFontName + "\", ";
            // Number formatting follows the current culture, so a comma decimal separator can
            // appear here.
            sJson += "\"Size\": \"" + dFontSize.ToString() + "\", ";
            sJson += "\"Bold\": \"" + bBold.ToString() + "\", ";
            sJson += "\"Italic\": \"" + bItalic.ToString() + "\", ";
            sJson += "\"Underline\": \"" + bUnderline.ToString() + "\", ";
            sJson += "\"Strikeout\": \"" + bStrikeout.ToString() + "\", ";
            // The three colors go through the hex formatter, while Save uses a different color
            // formatter, so the JSON and XML color text can differ.
            sJson += "\"TextColor\": \"" + Globals.ColorToHexString(TextColor) + "\", ";
            sJson += "\"LineColor\": \"" + Globals.ColorToHexString(LineColor) + "\", ";
            sJson += "\"BackColor\": \"" + Globals.ColorToHexString(BackColor) + "\", ";
            sJson += "\"LineStyle\": \"" + iLineStyle.ToString() + "\", ";
            sJson += "\"LineWeightInches\": \"" + dLineWeightInches.ToString() + "\", ";
            sJson += "\"DrawLine\": \"" + bDrawLine.ToString() + "\", ";
            sJson += "\"FillBack\": \"" + bFillBack.ToString() + "\", ";
            sJson += "\"FillStyle\": \"" + nFillStyle.ToString() + "\"";

            sJson += " }";
            return sJson;
        }

        /// <summary>
        /// Strings are parsed as HTML color names or hex; any other type leaves the color
        /// unchanged.
        /// </summary>
        public void SetObjectColor(object obj, ref Color ObjectColor)
        {
            if (obj is string s)
            {
                // ColorTranslator.FromHtml throws on text it cannot parse, and the exception is
                // not caught here, so it reaches the caller of SetPropertyObjectValue.
                Color color = System.Drawing.ColorTranslator.FromHtml(s);
                ObjectColor = color;
                return;
            }

            // A Color value, such as the one a color editor returns, is copied as is.
            if (obj is Color c)
            {
                ObjectColor = c;
                return;
            }
        }

        /// <summary>
        /// Accepts either a plain string or the TreeListItem the grid hands back; returns -1 and
        /// keeps the old style when no value is found.
        /// </summary>
        public int SetLineStyle(object obj)
        {
            // A non-string, non-TreeListItem object gives a null value and so the -1 path.
            string value = obj as string;
            if (obj is cysafen.TreeListItem item)
            {
                value = item.Value as string;
            }

            if (string.IsNullOrEmpty(value))
                return -1;

            // For example, the item built for "Dotted" carries "2", so iLineStyle becomes 2 and 2
            // is returned.
            int id = Globals.StringToLong(value);
            iLineStyle = id;
            return id;
        }

        /// <summary>
        /// Unknown values fall back to "Solid", as 0 does.
        /// </summary>
        public string GetLineStyleAsText()
        {
            // The ids match those Save writes to LINESTYLE, so for example a loaded value of 1
            // shows as "Dashed"; a value of 7 shows as "Solid".
            switch (iLineStyle)
            {
                case 0:
                    return "Solid";
                case 1:
                    return "Dashed";
                case 2:
                    return "Dotted";
            }

            return "Solid";
        }

        /// <summary>
        /// These strings are both the grid labels and the keys matched in the switches below, so
        /// changing one text changes the key every switch and descriptor uses.
        /// </summary>
        public const string PROP_STYLE_NAME = "Name";
        public const string PROP_STYLE_FONT = "Font";
        public const string PROP_STYLE_SIZE = "Size";
        public const string PROP_STYLE_BOLD = "Bold";
        public const string PROP_STYLE_ITAL = "Italics";
        public const string PROP_STYLE_UNDR = "Underline";
        public const string PROP_STYLE_STRK = "Strikethrough";
        public const string PROP_STYLE_TCLR = "Text color";
        public const string PROP_STYLE_FCLR = "Fill color";
        public const string PROP_STYLE_LCLR = "Line color";
        public const string PROP_STYLE_LWGT = "Line weight";
        public const string PROP_STYLE_LSTL = "Line style";

        /// <summary>
        /// Values are returned in their field types (string, double, bool, Color), and the grid's
        /// converters from the descriptors turn them into display text.
        /// </summary>
        public virtual object GetPropertyObjectValue(string sProperty)
        {
            switch (sProperty)
            {
                case PROP_STYLE_NAME:
                    return sName;
                case PROP_STYLE_FONT:
                    return sFontName;
                case PROP_STYLE_SIZE:
                    return dFontSize;
                case PROP_STYLE_BOLD:
                    return bBold;
                case PROP_STYLE_ITAL:
                    return bItalic;
                case PROP_STYLE_UNDR:
                    return bUnderline;
                case PROP_STYLE_STRK:
                    return bStrikeout;
                case PROP_STYLE_TCLR:
                    return TextColor;
                case PROP_STYLE_FCLR:
                    return BackColor;
                case PROP_STYLE_LCLR:
                    return LineColor;
                case PROP_STYLE_LWGT:
                    return dLineWeightInches;
                case PROP_STYLE_LSTL:
                    // The grid gets both the display text and the numeric id so SetLineStyle can
                    // read the id back from Value.
                    return new TreeListItem(GetLineStyleAsText(), iLineStyle.ToString());
                default:
                    // Names not handled by the style fall through to the report.
                    return Report.GetPropertyObjectValue(sProperty);
            }
        }

        /// <summary>
        /// Every conversion is tried up front whatever the property; only the one matching the
        /// property is used.
        /// </summary>
        public virtual void SetPropertyObjectValue(string sProperty, object obj)
        {
            // For a non-string obj, such as a Color or a double, value is null, so Name or Font
            // set this way become null.
            string value = obj as string;
            double d = Globals.StringToDouble(value);
            // A double passed by the grid's converter takes priority over parsing the string.
            if (obj is double dd)
                d = dd;
            // Bold, Italic, Underline and Strikeout all take this parsed flag, so a bool object
            // from the grid is only read through its string form here.
            bool dValue = Globals.StringToBool(value);

            switch (sProperty)
            {
                case PROP_STYLE_NAME:
                    sName = value;
                    break;
                case PROP_STYLE_FONT:
                    sFontName = value;
                    break;
                case PROP_STYLE_SIZE:
                    dFontSize = d;
                    break;
                case PROP_STYLE_BOLD:
                    bBold = dValue;
                    break;
                case PROP_STYLE_ITAL:
                    bItalic = dValue;
                    break;
                case PROP_STYLE_UNDR:
                    bUnderline = dValue;
                    break;
                case PROP_STYLE_STRK:
                    bStrikeout = dValue;
                    break;
                case PROP_STYLE_TCLR:
                    // Colors are passed by reference so SetObjectColor can write the field
                    // directly or leave it unchanged.
                    SetObjectColor(obj, ref TextColor);
                    break;
                case PROP_STYLE_FCLR:
                    SetObjectColor(obj, ref BackColor);
                    break;
                case PROP_STYLE_LCLR:
                    SetObjectColor(obj, ref LineColor);
                    break;
                case PROP_STYLE_LWGT:
                    dLineWeightInches = d;
                    break;
                case PROP_STYLE_LSTL:
                    // The returned id is ignored; a -1 result means the style was left unchanged.
                    SetLineStyle(obj);
                    break;
                default:
                    // This includes the "GUID" descriptor, which no case here handles.
                    Report.SetPropertyObjectValue(sProperty, obj);
                    break;
            }
        }

        /// <summary>
        /// Every property, including Name, is editable, since the switch only has a default case.
        /// </summary>
        public virtual bool GetPropertyReadOnly(string sProperty)
        {
            switch (sProperty)
            {
                default:
                    return false;
            }
        }

        public System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sProperty)
            {
                // The bAddAllOption and bAddNoneOption flags are not passed for line style; the
                // report's own line-style list is used.
                case PROP_STYLE_LSTL:
                    // Line Style
                    return Report.GetLineStyleChoices();
                default:
                    return Report.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        }

        /// <summary>
        /// The GUID is listed but hidden from the grid so it can be kept without being edited.
        /// </summary>
        public virtual List<ContentPropertyDescriptor> GetPropertyDescriptors()
        {
            // The list has 13 entries, and each property name must match a PROP_STYLE key so the
            // grid's get and set calls reach the right case.
            List<ContentPropertyDescriptor> items = new List<ContentPropertyDescriptor>();

            items.Add(new ContentPropertyDescriptor(this, "GUID",
                   new Attribute[] {

                        new CategorySorterAttribute("Base", 1, 6),
                        new DescriptionAttribute ("GUID"),
                        new BrowsableAttribute(false),
                        new PropertyOrderAttribute(0)} ));
            
            // PropertyOrderAttribute orders items within their category, which is why several
            // categories each start again at 1.
            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_NAME, 
                    new Attribute[] {

                        new CategorySorterAttribute ("Style", 1, 10),
                        new DescriptionAttribute ("Name of the style"),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (1)
                        } ));

            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_FONT,
                    new Attribute[] {

                        new CategorySorterAttribute (PROP_STYLE_FONT, 2, 10),
                        new DescriptionAttribute ("Font name"),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (1)
                        } ));

            // FormattedDoubleConverter is used here and for line weight, the two double-valued
            // properties.
            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_SIZE,
                    new Attribute[] {

                        new CategorySorterAttribute (PROP_STYLE_FONT, 2, 10),
                        new DescriptionAttribute ("Bold text style"),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (2),
                        new TypeConverterAttribute (typeof(FormattedDoubleConverter))
                    } ));

            // Each flag is declared as a bool column and shown through YesNoConverter, and its
            // value comes back through SetPropertyObjectValue's StringToBool path.
            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_BOLD,
                   new Attribute[] {
                       
                        new CategorySorterAttribute (PROP_STYLE_FONT, 2, 10),
                        new DescriptionAttribute ("Bold text style"),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (3),
                        new ColumnValueTypeAttribute (typeof (bool)),
                        new TypeConverterAttribute (typeof(YesNoConverter))
                    } ));

            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_ITAL,
                   new Attribute[] {

                        new CategorySorterAttribute (PROP_STYLE_FONT, 2, 10),
                        new DescriptionAttribute ("Italic text style"),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (4),
                        new ColumnValueTypeAttribute (typeof (bool)),
                        new TypeConverterAttribute (typeof(YesNoConverter))
                    } ));

            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_UNDR,
                   new Attribute[] {

                        new CategorySorterAttribute (PROP_STYLE_FONT, 2, 10),
                        new DescriptionAttribute ("Underline text style"),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (5),
                        new ColumnValueTypeAttribute (typeof (bool)),
                        new TypeConverterAttribute (typeof(YesNoConverter))
                    } ));

            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_STRK,
                   new Attribute[] {

                        new CategorySorterAttribute (PROP_STYLE_FONT, 2, 10),
                        new DescriptionAttribute ("Strikethrough text style"),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (6),
                        new ColumnValueTypeAttribute (typeof (bool)),
                        new TypeConverterAttribute (typeof(YesNoConverter))
                    } ));

            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_TCLR,
                   new Attribute[] {

                        new CategorySorterAttribute (PROP_STYLE_FONT, 2, 10),
                        new DescriptionAttribute (PROP_STYLE_TCLR),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (7)
                    } ));

            // The "Fill color" entry edits BackColor, and the "Fill" category holds only this
            // property.
            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_FCLR,
                   new Attribute[] {
                       
                        new CategorySorterAttribute ("Fill", 3, 10),
                        new DescriptionAttribute (PROP_STYLE_FCLR),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (1)
                    } ));

            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_LCLR,
                   new Attribute[] {

                        new CategorySorterAttribute ("Outline", 4, 10),
                        new DescriptionAttribute (PROP_STYLE_LCLR),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (1)
                    } ));

            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_LWGT,
                   new Attribute[] {

                        new CategorySorterAttribute ("Outline", 4, 10),
                        new DescriptionAttribute (PROP_STYLE_LWGT),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (2),
                        new TypeConverterAttribute (typeof(FormattedDoubleConverter))
                    } ));

            items.Add(new ContentPropertyDescriptor(this, PROP_STYLE_LSTL,
                   new Attribute[] {

                        new CategorySorterAttribute ("Outline", 4, 10),
                        new DescriptionAttribute (PROP_STYLE_LSTL),
                        new BrowsableAttribute (true),
                        new PropertyOrderAttribute (3)
                    } ));

            return items;
        }

        /// <summary>
        /// Elements are read before the font is rebuilt, since Font depends on name, size and the
        /// four style flags.
        /// </summary>
        public bool Load(XElement XElement, out string sError)
        {
            // sError stays empty on success and holds the exception message when false is
            // returned.
            sError = "";
            try
            {
                // Fields are read straight into the members, so a failure part way leaves those
                // already read changed even though Load returns false.
                RptReport.GetXlmValue(XElement, "GUID", out sGuid);
                RptReport.GetXlmValue(XElement, "NAME", out sName);
                RptReport.GetXlmValue(XElement, "FONTNAME", out sFontName);
                RptReport.GetXlmValue(XElement, "FONTSIZE", out dFontSize);
                RptReport.GetXlmValue(XElement, "FONTBOLD", false, out bBold);
                RptReport.GetXlmValue(XElement, "FONTITAL", false, out bItalic);
                RptReport.GetXlmValue(XElement, "FONTUNDL", false, out bUnderline);
                RptReport.GetXlmValue(XElement, "FONTSTKE", false, out bStrikeout);
                RptReport.GetXlmValue(XElement, "TEXTCOLOR", Color.Black, out TextColor);
                RptReport.GetXlmValue(XElement, "LINEWEIGHT", out dLineWeightInches);
                RptReport.GetXlmValue(XElement, "LINECOLOR", Color.Black, out LineColor);
                RptReport.GetXlmValue(XElement, "LINESTYLE", out iLineStyle);
                RptReport.GetXlmValue(XElement, "BACKCOLOR", Color.Transparent, out BackColor);
                RptReport.GetXlmValue(XElement, "BACKFILL", false, out bFillBack);
                RptReport.GetXlmValue(XElement, "DRAWLINE", false, out bDrawLine);
                RptReport.GetXlmValue(XElement, "ENDCOLOR", Color.White, out EndColor);
                RptReport.GetXlmValue(XElement, "FILLSTYLE", out nFillStyle);

                // Older or hand-made styles without a GUID get a new upper-case one so style
                // references by id still resolve.
                if (string.IsNullOrEmpty(sGuid))
                    sGuid = Guid.NewGuid().ToString().ToUpper();

                // Negative sizes are clamped to 0.
                dFontSize = Math.Max(dFontSize, 0);
                if (string.IsNullOrEmpty(sFontName))
                    sFontName = "Arial";

                // For example, bold and underline set gives FontStyle.Bold | FontStyle.Underline;
                // with no flags the font stays Regular.
                FontStyle fs = FontStyle.Regular;
                if (bBold)
                    fs |= FontStyle.Bold;
                if (bItalic)
                    fs |= FontStyle.Italic;
                if (bUnderline)
                    fs |= FontStyle.Underline;
                if (bStrikeout)
                    fs |= FontStyle.Strikeout;

                // A size of 0 or an unknown font name may make the Font constructor throw; that
                // lands in the catch and Load returns false with the message.
                Font = new Font(sFontName, (float)dFontSize, fs);

                // Only reached once the Font has been built, so true means every field and Font
                // were set.
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Writes the same element names that Load reads, so a saved element loads back into the
        /// same fields.
        /// </summary>
        public XElement Save()
        {
            XElement XElement = new XElement("OBJSTYLE");
            XElement.Add(new XElement("GUID", sGuid));
            // Null names and font names are written as empty strings so the element still exists
            // on load.
            XElement.Add(new XElement("NAME", sName != null ? sName : ""));
            XElement.Add(new XElement("FONTNAME", sFontName != null ? sFontName : ""));
            // A double added to an XElement is formatted with XmlConvert, so the size is written
            // with a dot decimal separator whatever the current culture.
            XElement.Add(new XElement("FONTSIZE", dFontSize));
            // Flags are saved as "1"/"0".
            XElement.Add(new XElement("FONTBOLD", bBold ? "1" : "0"));
            XElement.Add(new XElement("FONTITAL", bItalic ? "1" : "0"));
            XElement.Add(new XElement("FONTUNDL", bUnderline ? "1" : "0"));
            XElement.Add(new XElement("FONTSTKE", bStrikeout ? "1" : "0"));
            // Colors are written through ColorToStringAllowResultZero, the form Load's Color
            // overload reads back.
            XElement.Add(new XElement("TEXTCOLOR", Globals.ColorToStringAllowResultZero(TextColor)));
            XElement.Add(new XElement("LINEWEIGHT", dLineWeightInches));
            XElement.Add(new XElement("LINECOLOR", Globals.ColorToStringAllowResultZero(LineColor)));
            // Written as the raw id, such as 2 for Dotted, not the display text.
            XElement.Add(new XElement("LINESTYLE", iLineStyle));
            XElement.Add(new XElement("BACKCOLOR", Globals.ColorToStringAllowResultZero(BackColor)));
            XElement.Add(new XElement("BACKFILL", bFillBack ? "1" : "0"));
            XElement.Add(new XElement("DRAWLINE", bDrawLine ? "1" : "0"));

            XElement.Add(new XElement("ENDCOLOR", Globals.ColorToStringAllowResultZero(EndColor)));
            XElement.Add(new XElement("FILLSTYLE", nFillStyle));

            return XElement;
        }
    }

    /// <summary>
    /// Grid value that picks a style by name but stores the style's GUID, so renaming a style keeps
    /// the link.
    /// </summary>
    public class RptStylesProperty
    {
        /// <summary>
        /// Every lookup in this class goes through this report; with it null, GetStyleName returns
        /// "" and SetStyleByName does nothing.
        /// </summary>
        public RptReport Report;

        /// <summary>
        /// Set to the selected style id by SetStyleByName, so it holds the GUID, not the name.
        /// </summary>
        public object Value { get; set; }

        public string sSelectedStyleId = "";
        public string sSelectedStyleName = "";

        public RptStylesProperty(RptReport report, string styleid)
        {
            Report = report;
            sSelectedStyleId = styleid;
        }

        /// <summary>
        /// Copies the report reference and current selection; both copies refer to the same report
        /// and its styles.
        /// </summary>
        public RptStylesProperty(RptStylesProperty Src)
        {
            Report = Src.Report;
            sSelectedStyleId = Src.sSelectedStyleId;
            sSelectedStyleName = Src.sSelectedStyleName;
            Value = Src.Value;
        }

        public string GetStyleName()
        {
            if (Report == null)
                return "";

            // The name is looked up on each call, so a renamed style shows its new name and a
            // deleted one shows "".
            RptStyle rs = Report.GetStyleById(sSelectedStyleId);
            if (rs != null)
                return rs.sName;
            return "";
        }

        /// <summary>
        /// If no style has this name the previous id is kept, but the name is still recorded.
        /// </summary>
        public void SetStyleByName(string sName)
        {
            if (Report == null)
                return;

            // The name lookup happens once, here; after that only the GUID is kept to identify the
            // style.
            RptStyle rs = Report.FindStyleByName(sName);
            if (rs != null)
                sSelectedStyleId = rs.sGuid;
            Value = sSelectedStyleId;
            sSelectedStyleName = sName;
        }

        /// <summary>
        /// Reading gives the current name for the stored id, and writing a name stores that style's
        /// id, so the text shown can differ from sSelectedStyleName after a rename.
        /// </summary>
        public virtual string Text
        {
            get
            {
                return GetStyleName();
            }

            set
            {
                SetStyleByName(value);
            }
        }

        /// <summary>
        /// Returns the resolved style name so the grid displays the style by name.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
