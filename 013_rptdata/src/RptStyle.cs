/*
 * Holds one named report style (font, text, line and fill colors, line style and weight, fill
 * flags) and moves it between four forms: a live Font, a string-keyed property layer, an XML
 * element and a JSON string. The property layer (GetPropertyObjectValue, SetPropertyObjectValue,
 * GetPropertyDescriptors, GetPropertyComboBoxListChoices) is keyed by the PROP_STYLE_* names and
 * hands any other key to the owning Report, so Report must be set before such keys are used. Save
 * writes an OBJSTYLE element whose child tags Load reads back, and Load then rebuilds Font from
 * the loaded name, size and flags. Only Load and SetFont replace Font; changing font fields
 * through SetPropertyObjectValue leaves Font as it was.
 */
using cysafen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace rptdata
{
    /// <summary>
    /// Style record whose public fields are read and written directly by the property, XML and JSON
    /// code below; defaults give 9 pt regular Arial, black text, light blue line, transparent back.
    /// </summary>
    public class RptStyle
    {
        /// <summary>
        /// Back-reference to the owning report; kept out of data contract serialization, null until
        /// assigned, and used by every default branch below.
        /// </summary>
        [IgnoreDataMember]
        public RptReport Report = null;
        /// <summary>
        /// Empty until Load reads a GUID or generates one; Save writes it as it stands.
        /// </summary>
        public string sGuid = "";
        /// <summary>
        /// Null by default; Save writes null as an empty element and ToJsonString concatenates it
        /// as an empty value.
        /// </summary>
        public string sName;
        public string sFontName = "Arial";
        public double dFontSize = 9;

        public Color TextColor = Color.Black;
        /// <summary>
        /// Load passes Color.Black, not this default, as its fallback for LINECOLOR.
        /// </summary>
        public Color LineColor = Color.LightBlue;
        public Color BackColor = Color.Transparent;
        /// <summary>
        /// Persisted only by Save and Load; it appears in neither the JSON nor the property list.
        /// </summary>
        public Color EndColor = Color.White;
        public bool bBold = false;
        public bool bItalic = false;
        public bool bUnderline = false;
        public bool bStrikeout = false;
        /// <summary>
        /// 0, 1 and 2 mean Solid, Dashed and Dotted in GetLineStyleAsText; any other number is kept
        /// but shown as Solid.
        /// </summary>
        public int iLineStyle = 0;
        public int iLineWeight = 0;
        public double dLineWeightInches = 0.25;

        /// <summary>
        /// These three fields are written to JSON and XML but have no entry in the property list.
        /// </summary>
        public bool bDrawLine = false;
        public bool bFillBack = false;
        public int nFillStyle = 0;

        /// <summary>
        /// Must be rebuilt by hand when font fields change; only SetFont and Load do so.
        /// </summary>
        public Font Font = new Font("Arial", 9);

        // TextProperty
        public const string PROP_STYLE_NAME = "Name";
        /// <summary>
        /// These strings are both the switch labels in Get/SetPropertyObjectValue and the
        /// descriptor names in GetPropertyDescriptors, so all three places must stay in step; a
        /// name matching none of them falls through to Report.
        /// </summary>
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

        /*****************************************************/
        /* Set the object font from an actual font */
        /*****************************************************/
        public void SetFont(Font NewFont, Color NewTextColor)
        {
            // A null font or family returns before anything changes, so the text color is not
            // applied either.
            if (NewFont == null) return;
            if (NewFont.FontFamily == null) return;

            // Keeps the caller's Font reference, then copies its name, size and flags into the
            // fields so Save and the property layer see the same values.
            Font = NewFont;
            TextColor = NewTextColor;
            sFontName = NewFont.FontFamily.Name;
            // Font.Size is in the font's own Unit, so a font not sized in points stores a size
            // Load will later treat as points.
            dFontSize = NewFont.Size;
            bBold = NewFont.Bold;
            bItalic = NewFont.Italic;
            bUnderline = NewFont.Underline;
            bStrikeout = NewFont.Strikeout;
        }

        /*****************************************************/
        // Return text style bold for text classes
        /*****************************************************/
        public string GetFontWeightAsHtml()
        {
            // Gives a CSS font-weight value: "bold" when bBold is set, otherwise "normal".
            if (bBold) return "bold";
            return "normal";
        }
 
        /*****************************************************/
        // Return style as a json string
        /*****************************************************/
        public string ToJsonString()
        {
            // Builds the object by plain concatenation, with every value quoted as a string:
            // booleans come out as "True" or "False", and doubles use the current culture, so a
            // size of 9.5 becomes "9,5" under a comma-decimal culture.
            string sJsonString = "";
            sJsonString += "{ ";
            sJsonString += "\"Name\": \"" + sName + "\", ";
            sJsonString += "\"GUID\": \"" + sGuid + "\", ";
            sJsonString += "\"Font\": \"" + sFontName + "\", ";
            sJsonString += "\"Size\": \"" + dFontSize + "\", ";
            sJsonString += "\"Bold\": \"" + bBold + "\", ";
            sJsonString += "\"Italic\": \"" + bItalic + "\", ";
            sJsonString += "\"Underline\": \"" + bUnderline + "\", ";
            sJsonString += "\"Strikeout\": \"" + bStrikeout + "\", ";
            // Colors go through Globals.ColorToHexString here, while Save uses a different Globals
            // formatter for the same fields.
            sJsonString += "\"TextColor\": \"" + Globals.ColorToHexString(TextColor) + "\", ";
            sJsonString += "\"LineColor\": \"" + Globals.ColorToHexString(LineColor) + "\", ";
            sJsonString += "\"BackColor\": \"" + Globals.ColorToHexString(BackColor) + "\", ";
            // Line style is written as its number, not as the Solid/Dashed/Dotted text.
            sJsonString += "\"LineStyle\": \"" + iLineStyle + "\", ";
            sJsonString += "\"LineWeightInches\": \"" + dLineWeightInches + "\", ";
            sJsonString += "\"DrawLine\": \"" + bDrawLine + "\", ";
            sJsonString += "\"FillBack\": \"" + bFillBack + "\", ";
            sJsonString += "\"FillStyle\": \"" + nFillStyle + "\"";

            sJsonString += " }";
            return sJsonString;
        }

        /*****************************************************/
        /* Return "ObjectValue" as color */
        /*****************************************************/
        public void SetObjectColor(object obj, ref Color ObjectColor)
        {
            // A string goes through ColorTranslator.FromHtml, which takes forms such as "#FF0000"
            // or "Red" and throws on text it cannot parse; a Color is copied as is; any other type
            // leaves the target untouched.
            if (obj is string)
            {
                string ss = obj.ToString();
                Color c = System.Drawing.ColorTranslator.FromHtml(ss);
                // The ref parameter lets SetPropertyObjectValue write straight into TextColor,
                // BackColor or LineColor.
                ObjectColor = c;
            }
            else
            if (obj is Color)
            {
                Color c = (Color)obj;
                ObjectColor = c;
            }
        }

        /*****************************************************/
        /* Return line style for item passed in */
        /*****************************************************/
        public int SetLineStyle(object obj)
        {
            // Accepts either the number as text or a TreeListItem, whose Value is read instead; a
            // null or other-typed object leaves the string null.
            string sLineStyle = obj as string;

            TreeListItem item = obj as TreeListItem;
            if (item != null) sLineStyle = item.Value as string;

            // Empty or missing input returns -1 and leaves iLineStyle unchanged.
            if (string.IsNullOrEmpty(sLineStyle)) return -1;

            Int32 iStyle = Globals.StringToLong(sLineStyle);
            iLineStyle = iStyle;
            return iStyle;
        }

        public string GetLineStyleAsText()
        {
            // Maps the stored number to display text without changing iLineStyle;
            // GetPropertyObjectValue pairs this text with the number.
            switch (iLineStyle)
            {
                case 0: return "Solid";
                case 1: return "Dashed";
                case 2: return "Dotted";
            }
            return "Solid";
        }
        
        
        /*****************************************************/
        // Return value of property value as native type
        /*****************************************************/
        public virtual  object GetPropertyObjectValue(string sProperty)
        {
            // Returns native types for the grid: string, double, bool, Color, or a TreeListItem
            // for line style.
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
                    // The item carries the display text and the number as a string, the shape
                    // SetLineStyle accepts back.
                    return new TreeListItem(GetLineStyleAsText(), iLineStyle.ToString());
                default:
                    // RptReport
                    return Report.GetPropertyObjectValue(sProperty);
            }
        }

        /*****************************************************/
        // Set value of property value as native type
        /*****************************************************/
        public virtual void SetPropertyObjectValue(string sProperty, object obj)
        {
            // Every conversion is done up front whatever the property: a non-string obj gives a
            // null sValue, and a double obj overrides dValue, so size and weight accept either
            // numeric text or a double.
            string sValue = obj as string;
            double dValue = Globals.StringToDouble(sValue);
            if (obj is double) dValue = (double)obj;
            // Only the string form feeds bValue; a Boolean passed in as obj does not reach it.
            Boolean bValue = Globals.StringToBool(sValue);
 
            switch (sProperty)
            {
                case PROP_STYLE_NAME:
                    // A non-string obj makes sValue null, which becomes the new name.
                    sName = sValue;
                    break;
                case PROP_STYLE_FONT:
                    sFontName = sValue;
                    break;
                case PROP_STYLE_SIZE:
                    // Only the field changes here; Font keeps its old size until SetFont or Load
                    // rebuilds it.
                    dFontSize = dValue;
                    break;
                case PROP_STYLE_BOLD:
                    bBold = bValue;
                    break;
                case PROP_STYLE_ITAL:
                    bItalic = bValue;
                    break;
                case PROP_STYLE_UNDR:
                    bUnderline = bValue;
                    break;
                case PROP_STYLE_STRK:
                    bStrikeout = bValue;
                    break;
                case PROP_STYLE_TCLR:
                    // Colors accept a color string or a Color; any other type leaves the color
                    // unchanged.
                    SetObjectColor(obj, ref TextColor);
                    break;
                case PROP_STYLE_FCLR:
                    SetObjectColor(obj, ref BackColor);
                    break;
                case PROP_STYLE_LCLR:
                    SetObjectColor(obj, ref LineColor);
                    break;
                case PROP_STYLE_LWGT:
                    dLineWeightInches = dValue;
                    break;
                case PROP_STYLE_LSTL:
                    // The returned style number is not used; empty input leaves iLineStyle as it
                    // was.
                    SetLineStyle(obj);
                    break;
                default:
                    // RptReport
                    Report.SetPropertyObjectValue(sProperty, obj);
                    break;
             }
        }

        /*****************************************************/
        // Return if property is read only (name)
        /*****************************************************/
        public virtual bool GetPropertyReadOnly(string sProperty)
        {
            // Every property is editable at this level; being virtual, a derived style can lock
            // some by name.
            return false;
        }

        /*****************************************************/
        /* return default comboboxlist for a property */
        /*****************************************************/
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            // Line style choices come from Report's shared list; every other property gets
            // Report's choices for the same name and flags.
            switch (sProperty)
            {
                case PROP_STYLE_LSTL:
                    return Report.GetLineStyleChoices();
                default:
                    // RptReport
                    return  Report.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        }

        /*****************************************************/
        /* Return the definitions of all the object properties */
        /*****************************************************/
       public virtual List<ContentPropertyDescriptor> GetPropertyDescriptors()
        {
            // The GUID entry is hidden from the grid, and since "GUID" is no case in
            // Get/SetPropertyObjectValue its value comes from Report.
            List<ContentPropertyDescriptor> list = new List<ContentPropertyDescriptor>();
            //--- BASE
            list.Add(new ContentPropertyDescriptor(this, "GUID", new System.Attribute[] {
            new CategorySorterAttribute("Base",1, 6),
            new DescriptionAttribute("GUID"),
                new BrowsableAttribute(false),
            new PropertyOrderAttribute(0),
            }));


             //--- STYLE 10
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_NAME, new Attribute[] {
                                        new CategorySorterAttribute("Style", 1, 10),
                                        new DescriptionAttribute("Name of the style"),
                                        new BrowsableAttribute(true),
                                        new PropertyOrderAttribute(1),
                                      })); 
             // Font, size, the four flags and text color share the Font category, ordered 1 to 7;
             // order numbers restart in each category.
             list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_FONT, new Attribute[] {
                                        new CategorySorterAttribute(PROP_STYLE_FONT, 2, 10),
                                        new DescriptionAttribute("Font name"),
                                        new BrowsableAttribute(true),
                                        new PropertyOrderAttribute(1),
                                      })); 
            // Size is shown through FormattedDoubleConverter and edited as a double, which
            // SetPropertyObjectValue accepts directly.
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_SIZE, new Attribute[] {
                                      new CategorySorterAttribute(PROP_STYLE_FONT, 2, 10),
                                      new DescriptionAttribute("Bold text style"),
                                      new BrowsableAttribute(true),
                                      new PropertyOrderAttribute(2),
                                      new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                                    }));
            // The four flags show as yes/no through YesNoConverter, and their column type is
            // Boolean.
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_BOLD, new Attribute[] {
                                      new CategorySorterAttribute(PROP_STYLE_FONT, 2, 10),
                                      new DescriptionAttribute("Bold text style"),
                                      new BrowsableAttribute(true),
                                      new PropertyOrderAttribute(3),
                                      new ColumnValueTypeAttribute(typeof(Boolean)),
                                      new TypeConverterAttribute(typeof(YesNoConverter)),
                                    }));
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_ITAL, new Attribute[] {
                                      new CategorySorterAttribute(PROP_STYLE_FONT, 2, 10),
                                      new DescriptionAttribute("Italic text style"),
                                      new BrowsableAttribute(true),
                                      new PropertyOrderAttribute(4),
                                      new ColumnValueTypeAttribute(typeof(Boolean)),
                                      new TypeConverterAttribute(typeof(YesNoConverter)),
                                    }));
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_UNDR, new Attribute[] {
                                      new CategorySorterAttribute(PROP_STYLE_FONT, 2, 10),
                                      new DescriptionAttribute("Underline text style"),
                                      new BrowsableAttribute(true),
                                      new PropertyOrderAttribute(5),
                                      new ColumnValueTypeAttribute(typeof(Boolean)),
                                      new TypeConverterAttribute(typeof(YesNoConverter)),
                                    }));
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_STRK, new Attribute[] {
                                      new CategorySorterAttribute(PROP_STYLE_FONT, 2, 10),
                                      new DescriptionAttribute("Strikethrough text style"),
                                      new BrowsableAttribute(true),
                                      new PropertyOrderAttribute(6),
                                      new ColumnValueTypeAttribute(typeof(Boolean)),
                                      new TypeConverterAttribute(typeof(YesNoConverter)),
                                    }));
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_TCLR, new Attribute[] {
                                        new CategorySorterAttribute(PROP_STYLE_FONT, 2, 10),
                                        new DescriptionAttribute(PROP_STYLE_TCLR),
                                        new BrowsableAttribute(true),
                                        new PropertyOrderAttribute(7),
                                      }));
            // Fill color sits alone in the Fill category; bFillBack and nFillStyle have no
            // entries.
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_FCLR, new Attribute[] {
                                        new CategorySorterAttribute("Fill", 3, 10),
                                        new DescriptionAttribute(PROP_STYLE_FCLR),
                                        new BrowsableAttribute(true),
                                        new PropertyOrderAttribute(1),
                                      }));
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_LCLR, new Attribute[] {
                                        new CategorySorterAttribute("Outline", 4, 10),
                                        new DescriptionAttribute(PROP_STYLE_LCLR),
                                        new BrowsableAttribute(true),
                                        new PropertyOrderAttribute(1),
                                      }));
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_LWGT, new Attribute[] {
                                        new CategorySorterAttribute("Outline", 4, 10),
                                        new DescriptionAttribute(PROP_STYLE_LWGT),
                                        new BrowsableAttribute(true),
                                        new PropertyOrderAttribute(2),
                                        new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                                      }));
            // Line style has no converter; its value is a TreeListItem and its list comes from
            // GetPropertyComboBoxListChoices.
            list.Add(new ContentPropertyDescriptor(this, PROP_STYLE_LSTL, new Attribute[] {
                                        new CategorySorterAttribute("Outline", 4, 10),
                                        new DescriptionAttribute(PROP_STYLE_LSTL),
                                        new BrowsableAttribute(true),
                                        new PropertyOrderAttribute(3),
                                      })); 
            return list;
        }

        /*****************************************************/
        // Read in style info
        /*****************************************************/
        public bool Load(XElement XElement, out string sError)
        {
            // Reads the tags that Save writes; flags and colors are given explicit fallbacks,
            // while the other reads rely on RptReport.GetXlmValue's own handling of a missing tag.
            sError = "";

            try
            {
                // GUID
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
 
                // A missing or empty GUID gets a fresh one in upper-case D format, so each loaded
                // style has a non-empty key.
                if (string.IsNullOrEmpty(sGuid)) sGuid = System.Guid.NewGuid().ToString().ToUpper();
                // A negative size is raised to 0, but a size of 0 still makes the Font constructor
                // throw ArgumentException, which ends in the catch below.
                dFontSize = Math.Max(dFontSize, 0);

                // An empty font name falls back to Arial before the Font is built.
                if  (string.IsNullOrEmpty(sFontName)) sFontName = "Arial"; 

                // Font
                FontStyle fFlags = FontStyle.Regular;
                if (bBold) fFlags |= FontStyle.Bold;
                if (bItalic) fFlags |= FontStyle.Italic;
                if (bUnderline) fFlags |= FontStyle.Underline;
                if (bStrikeout) fFlags |= FontStyle.Strikeout;
                // This constructor measures the size in points, matching the 9 pt default of the
                // Font field.
                Font = new Font(sFontName, (float)dFontSize, fFlags);
            }
            catch (Exception ex)
            {
                // On failure the message is returned with false; fields read before the exception
                // keep their new values, since nothing is rolled back.
                sError = ex.Message;
                return false;
            }

            return true;
        }

        /*****************************************************/
        // Convert RptStyle to xml
        /*****************************************************/
        public XElement Save()
        {
             // Writes one child per field under the tags Load reads, so a tag renamed in one
             // method must be renamed in the other.
             XElement XElement = new XElement("OBJSTYLE");

            XElement.Add(new XElement("GUID", sGuid));
            // Null strings are written as empty elements.
            XElement.Add(new XElement("NAME", sName!=null? sName : ""));

            // Text font properties
            XElement.Add(new XElement("FONTNAME", sFontName != null ? sFontName : ""));
            // LINQ to XML writes doubles in invariant format, unlike the culture-dependent text in
            // ToJsonString.
            XElement.Add(new XElement("FONTSIZE", dFontSize));
            // Booleans are stored as "1" or "0".
            XElement.Add(new XElement("FONTBOLD", bBold?"1":"0"));
            XElement.Add(new XElement("FONTITAL", bItalic ? "1" : "0"));
            XElement.Add(new XElement("FONTUNDL", bUnderline ? "1" : "0"));
            XElement.Add(new XElement("FONTSTKE", bStrikeout ? "1" : "0"));
            // Colors use Globals.ColorToStringAllowResultZero, with Load's own parsing reading
            // them back.
            XElement.Add(new XElement("TEXTCOLOR", Globals.ColorToStringAllowResultZero(TextColor)));
            XElement.Add(new XElement("LINEWEIGHT", dLineWeightInches));
            XElement.Add(new XElement("LINECOLOR", Globals.ColorToStringAllowResultZero(LineColor)));
            XElement.Add(new XElement("LINESTYLE", iLineStyle));
            XElement.Add(new XElement("BACKCOLOR", Globals.ColorToStringAllowResultZero(BackColor)));
            XElement.Add(new XElement("BACKFILL", bFillBack ? "1" : "0"));
            XElement.Add(new XElement("DRAWLINE", bDrawLine ? "1" : "0"));
            XElement.Add(new XElement("ENDCOLOR", Globals.ColorToStringAllowResultZero(EndColor)));
            XElement.Add(new XElement("FILLSTYLE", nFillStyle));

            // Returns a detached element for the caller to add to the report document.
            return XElement;

        }




    }
}
