/*
 * Holds the display settings for a record grid: grouping and totals switches, column fitting, row
 * colouring, a group-by mode and where each of nine special summary rows is placed, plus the
 * grid's column layout. Each setting has two names. The display name is used by the settings
 * editor paths: descriptors, read and write by property name, and combo-box choices. The XML-style
 * name is used when the settings are saved to an XML attribute set and loaded back from XML or
 * JSON. Every override hands names it does not list to the base class. Adding a setting means
 * adding it to every switch and list below under the right name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace cysafen
{
    /// <summary>
    /// Extends the base recordset options with grid-only settings. The public fields are the live
    /// state; each method below reads or writes them by name.
    /// </summary>
    public class RecordsetGridDisplayOptions : RecordsetDisplayOptions
    {
        // GroupBy values (GroupByMode): 0 by project, 1 by client.
        public static class ReportGroupByChoice { public const int ByProject = 0, ByClient = 1; }
        /// <summary>
        /// Starts true, so a new options object groups records until a loaded or edited value turns
        /// grouping off. Every other flag starts false and every int starts at 0.
        /// </summary>
        public bool bGroupRecords = true;
        public bool bTotalsAtTop;
        public bool bTotalsAtBot;
        public bool bFitCols100Perc;
        public bool bAltRowColors;
        /// <summary>
        /// Holds a ReportGroupByChoice value. It is stored as given, with no range check, and shown
        /// through GroupByModeConverter.
        /// </summary>
        public int GroupBy;
        /// <summary>
        /// Each Position field holds the int chosen in the drop-down of its matching converter,
        /// with 0 as the default. None is range-checked here, so a loaded number outside the
        /// converter's list is kept as is.
        /// </summary>
        public int MiniMapPosition;
        public int MiniWipPosition;
        public int ClockedInOutPosition;
        public int MiniResAllocPosition;
        public int NextDeadlinePosition;
        public int LowStockPosition;
        public int MilestoneRunwayPosition;
        public int MiniApAgingPosition;

        /// <summary>
        /// Display names, shown in the settings editor. They are the keys matched by
        /// ReturnPropertyObjectValue, ProcessNewPropertyObjectValue, SetPropertyValue and
        /// GetPropertyComboBoxListChoices, and the names given to the descriptors. Renaming one
        /// changes what those methods match.
        /// </summary>
        public const string PROP_GROUPRECS = "Group records";
        public const string PROP_TOTALSTOP = "Totals at top";
        public const string PROP_TOTALSBOT = "Totals at bottom";
        public const string PROP_FITCOLS100 = "Fit columns 100%";
        public const string PROP_ALTROWCLRS = "Alternating colors";
        public const string PROP_GROUPBY = "Group by";
        public const string PROP_MINIMAP = "Mini Gantt map";
        public const string PROP_MINIWIP = "Mini WIP";
        public const string PROP_CLOCKEDINOUT = "Mini clocked-in/out";
        public const string PROP_MINIRESALLOC = "Mini resource allocation";
        public const string PROP_NEXTDEADLINE = "Mini next deadline";
        public const string PROP_LOWSTOCK = "Mini low stock";
        public const string PROP_MILESTONERUNWAY = "Mini milestone runway";
        public const string PROP_MINIAPAGING = "Mini AP aging";

        /// <summary>
        /// Persisted names, used as attribute names in the saved XML and as keys in JSON input.
        /// Changing one stops older saved settings from loading into that field, because unmatched
        /// names are skipped on load.
        /// </summary>
        public const string PROP_GROUPRECSXML = "Group-records";
        public const string PROP_TOTALSTOPXML = "Totals-at-top";
        public const string PROP_TOTALSBOTXML = "Totals-at-bottom";
        public const string PROP_FITCOLS100XML = "Fit-columns-100";
        public const string PROP_ALTROWCLRSXML = "Alternating-colors";
        public const string PROP_GROUPBYXML = "Group-by";
        public const string PROP_MINIMAPXML = "Gantt-mini-map";
        public const string PROP_MINIWIPXML = "Mini-WIP-row";
        public const string PROP_CLOCKEDINOUTXML = "Clocked-in-clocked-out-row";
        public const string PROP_MINIRESALLOCXML = "Resource-allocation-mini-chart";
        public const string PROP_NEXTDEADLINEXML = "Next-deadline-row";
        public const string PROP_LOWSTOCKXML = "Low-stock-row";
        public const string PROP_MILESTONERUNWAYXML = "Milestone-runway-row";
        public const string PROP_MINIAPAGINGXML = "Mini-ap-aging-row";

        /// <summary>
        /// Column layout for the grid. It is created here, and BuildDisplayColumnsFromLayoutString
        /// and SetAllColumns re-create it if it has been set to null.
        /// </summary>
        public GridColumns Columns = new GridColumns();

        public RecordsetGridDisplayOptions(GlobalVars gv):base(gv)
        {
            
        }

        /// <summary>
        /// Read-only view of bGroupRecords for code that works through the base type. Setting the
        /// flag has to go through the field or one of the by-name setters.
        /// </summary>
        public override bool GroupRecords { get => bGroupRecords;}

        /// <summary>
        /// Returns the current value for a display name, in the form the settings editor reads.
        /// Flags come back as boxed bools. Drop-down settings come back as a TreeListItem that
        /// pairs the converter's text with the stored int, and that item is the form
        /// ProcessNewPropertyObjectValue unwraps.
        /// </summary>
        public override object ReturnPropertyObjectValue(string property)
        {
            switch (property)
            {
                case PROP_GROUPRECS:
                    return bGroupRecords;
                case PROP_TOTALSTOP:
                    return bTotalsAtTop;
                case PROP_TOTALSBOT:
                    return bTotalsAtBot;
                case PROP_FITCOLS100:
                    return bFitCols100Perc;
                case PROP_ALTROWCLRS:
                    return bAltRowColors;
                case PROP_GROUPBY:
                    // For example, GroupBy 1 becomes a TreeListItem with GroupByModeConverter's
                    // text for 1 and the int 1. A new converter is built on each call, so nothing
                    // is cached between reads.
                    return new TreeListItem(new GroupByModeConverter().FromIntToString(GroupBy), GroupBy);
                case PROP_MINIMAP:
                    return new TreeListItem(new GanttMiniMapPositionConverter().FromIntToString(MiniMapPosition), MiniMapPosition);
                case PROP_MINIWIP:
                    return new TreeListItem(new MiniWipPositionConverter().FromIntToString(MiniWipPosition), MiniWipPosition);
                case PROP_CLOCKEDINOUT:
                    return new TreeListItem(new ClockedInOutPositionConverter().FromIntToString(ClockedInOutPosition), ClockedInOutPosition);
                case PROP_MINIRESALLOC:
                    return new TreeListItem(new MiniResAllocPositionConverter().FromIntToString(MiniResAllocPosition), MiniResAllocPosition);
                case PROP_NEXTDEADLINE:
                    return new TreeListItem(new NextDeadlinePositionConverter().FromIntToString(NextDeadlinePosition), NextDeadlinePosition);
                case PROP_LOWSTOCK:
                    return new TreeListItem(new LowStockPositionConverter().FromIntToString(LowStockPosition), LowStockPosition);
                case PROP_MILESTONERUNWAY:
                    return new TreeListItem(new MilestoneRunwayPositionConverter().FromIntToString(MilestoneRunwayPosition), MilestoneRunwayPosition);
                case PROP_MINIAPAGING:
                    return new TreeListItem(new MiniApAgingPositionConverter().FromIntToString(MiniApAgingPosition), MiniApAgingPosition);
                // Names not listed here, such as base filter settings, are answered by the base
                // class.
                default:
                    return base.ReturnPropertyObjectValue(property);
            }
        }

        /// <summary>
        /// Writes a value coming back from the settings editor. Any TreeListItem is reduced to its
        /// int first, so each drop-down case below converts a plain int rather than the item
        /// itself.
        /// </summary>
        public override void ProcessNewPropertyObjectValue(string property, object value)
        {
            if (value is TreeListItem) value = ((TreeListItem)value).IntValue; // a drop-down setting's chosen item
            switch (property)
            {
                case PROP_GROUPRECS:
                    // StringToBool takes the object as given, whether it arrived as a bool or as
                    // text.
                    bGroupRecords = Globals.StringToBool(value);
                    break;
                case PROP_TOTALSTOP:
                    bTotalsAtTop = Globals.StringToBool(value);
                    break;
                case PROP_TOTALSBOT:
                    bTotalsAtBot = Globals.StringToBool(value);
                    break;
                case PROP_FITCOLS100:
                    bFitCols100Perc = Globals.StringToBool(value);
                    break;
                case PROP_ALTROWCLRS:
                    bAltRowColors = Globals.StringToBool(value);
                    break;
                case PROP_GROUPBY:
                    // After the unwrapping above, a drop-down pick such as the TreeListItem for 1
                    // arrives here as the int 1 and is stored through StringToLong.
                    GroupBy = Globals.StringToLong(value);
                    break;
                case PROP_MINIMAP:
                    MiniMapPosition = Globals.StringToLong(value);
                    break;
                case PROP_MINIWIP:
                    MiniWipPosition = Globals.StringToLong(value);
                    break;
                case PROP_CLOCKEDINOUT:
                    ClockedInOutPosition = Globals.StringToLong(value);
                    break;
                case PROP_MINIRESALLOC:
                    MiniResAllocPosition = Globals.StringToLong(value);
                    break;
                case PROP_NEXTDEADLINE:
                    NextDeadlinePosition = Globals.StringToLong(value);
                    break;
                case PROP_LOWSTOCK:
                    LowStockPosition = Globals.StringToLong(value);
                    break;
                case PROP_MILESTONERUNWAY:
                    MilestoneRunwayPosition = Globals.StringToLong(value);
                    break;
                case PROP_MINIAPAGING:
                    MiniApAgingPosition = Globals.StringToLong(value);
                    break;
                // Names this class does not list are passed to the base.
                default:
                    base.ProcessNewPropertyObjectValue(property, value);
                    break;
            }
        }

        /// <summary>
        /// Builds the Properties element that is saved for this grid. It has one attribute for each
        /// of the fourteen settings, under the XML names, which are the names
        /// BuildPropertiesFromXElement and BuildPropertiesFromJsonString read back. Nothing from
        /// the base class is added here.
        /// </summary>
        public override XElement PropertiesToXmlElement()
        {
            XElement Node = new XElement("Properties");
            if (Node == null) return null;
            // XAttribute writes the bools in their XML text form and the ints as their decimal
            // text.
            Node.Add(new XAttribute(PROP_GROUPRECSXML, bGroupRecords), new XAttribute(PROP_TOTALSTOPXML, bTotalsAtTop), new XAttribute(PROP_TOTALSBOTXML, bTotalsAtBot), new XAttribute(PROP_FITCOLS100XML, bFitCols100Perc), new XAttribute(PROP_ALTROWCLRSXML, bAltRowColors), new XAttribute(PROP_GROUPBYXML, GroupBy));
            Node.Add(new XAttribute(PROP_MINIMAPXML, MiniMapPosition));
            Node.Add(new XAttribute(PROP_MINIWIPXML, MiniWipPosition));
            Node.Add(new XAttribute(PROP_CLOCKEDINOUTXML, ClockedInOutPosition));
            Node.Add(new XAttribute(PROP_MINIRESALLOCXML, MiniResAllocPosition));
            Node.Add(new XAttribute(PROP_NEXTDEADLINEXML, NextDeadlinePosition));
            Node.Add(new XAttribute(PROP_LOWSTOCKXML, LowStockPosition));
            Node.Add(new XAttribute(PROP_MILESTONERUNWAYXML, MilestoneRunwayPosition));
            Node.Add(new XAttribute(PROP_MINIAPAGINGXML, MiniApAgingPosition));
            return Node;
        }

        /// <summary>
        /// Returns the saved form as XML text, or an empty string when no element is built.
        /// </summary>
        public override string GetPropertiesPersistString()
        {
            XElement Node = PropertiesToXmlElement();
            if (Node != null) return Node.ToString();
            return "";
        }

        /// <summary>
        /// Ignores a null element; otherwise filter loading is left entirely to the base class.
        /// </summary>
        public override void BuildFilterFromXElement(XElement xmlElement)
        {
            if (xmlElement == null) return;
            base.BuildFilterFromXElement(xmlElement);
        }

        /// <summary>
        /// Loads settings from a saved Properties element. A null element changes nothing.
        /// </summary>
        public override void BuildPropertiesFromXElement(XElement xmlElement)
        {
            if (xmlElement == null) return;
            // The base reads its own attributes first; the loop below then sets this class's
            // fields from the attributes under its XML names.
            base.BuildPropertiesFromXElement(xmlElement);
            // Attributes are taken in document order, and any attribute whose name is not listed
            // leaves all fields unchanged. An attribute that is missing keeps the field's current
            // value, not its default.
            foreach (XAttribute attr in xmlElement.Attributes())
            {
                string name = attr.Name.LocalName;
                string content = attr.Value;
                // Parsed once for every attribute, but only the five flag cases use it; the int
                // cases parse the raw text instead.
                bool BoolContent = Globals.StringToBool(content);

                switch (name)
                {
                    case PROP_GROUPRECSXML:
                        bGroupRecords = BoolContent;
                        break;
                    case PROP_TOTALSTOPXML:
                        bTotalsAtTop = BoolContent;
                        break;
                    case PROP_TOTALSBOTXML:
                        bTotalsAtBot = BoolContent;
                        break;
                    case PROP_FITCOLS100XML:
                        bFitCols100Perc = BoolContent;
                        break;
                    case PROP_ALTROWCLRSXML:
                        bAltRowColors = BoolContent;
                        break;
                    case PROP_GROUPBYXML:
                        GroupBy = Globals.StringToLong(content);
                        break;
                    case PROP_MINIMAPXML:
                        MiniMapPosition = Globals.StringToLong(content);
                        break;
                    case PROP_MINIWIPXML:
                        MiniWipPosition = Globals.StringToLong(content);
                        break;
                    case PROP_CLOCKEDINOUTXML:
                        ClockedInOutPosition = Globals.StringToLong(content);
                        break;
                    case PROP_MINIRESALLOCXML:
                        MiniResAllocPosition = Globals.StringToLong(content);
                        break;
                    case PROP_NEXTDEADLINEXML:
                        NextDeadlinePosition = Globals.StringToLong(content);
                        break;
                    case PROP_LOWSTOCKXML:
                        LowStockPosition = Globals.StringToLong(content);
                        break;
                    case PROP_MILESTONERUNWAYXML:
                        MilestoneRunwayPosition = Globals.StringToLong(content);
                        break;
                    case PROP_MINIAPAGINGXML:
                        MiniApAgingPosition = Globals.StringToLong(content);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Loads settings from a JSON object whose keys are the XML names, so the same keys as the
        /// saved attributes apply. A null or empty string changes nothing, and the base is given
        /// the string before this class's fields are set.
        /// </summary>
        public override void BuildPropertiesFromJsonString(string PropertiesJsonString)
        {
            if (string.IsNullOrEmpty(PropertiesJsonString)) return;
            base.BuildPropertiesFromJsonString(PropertiesJsonString);

            // ParseJSON is expected to give a key-to-value map; each entry is matched separately,
            // so keys can appear in any order.
            Dictionary<string, object> dictResult = Globals.ParseJSON(PropertiesJsonString);

            foreach (string key in dictResult.Keys)
            {
                // Keys that are blank or only whitespace are skipped. Others are trimmed before
                // matching, so a key of " Group-by " still sets GroupBy.
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(key.Trim()))
                {
                    string name = key.Trim();
                    string content = "";
                    // A value may arrive as text or as a list. For a list only the first item is
                    // used, so ["1","0"] gives "1". A value that is neither text nor a non-empty
                    // list leaves content empty, and that empty text is what gets converted.
                    List<object> results = dictResult[key] as List<object>;
                    string Sresults = dictResult[key] as string;
                    if (Sresults != null)
                    {
                        content = Sresults;
                    }
                    if (results != null && results.Count > 0)
                    {
                        content = results[0].ToString();
                    }
                    // Guards the Trim call below against a null result from the steps above.
                    if (content == null) content = "";
                    content = content.Trim();
                    bool BoolContent = Globals.StringToBool(content);

                    // Same names and conversions as the XML loader, with unknown keys ignored.
                    switch (name)
                    {
                        case PROP_GROUPRECSXML:
                            bGroupRecords = BoolContent;
                            break;
                        case PROP_TOTALSTOPXML:
                            bTotalsAtTop = BoolContent;
                            break;
                        case PROP_TOTALSBOTXML:
                            bTotalsAtBot = BoolContent;
                            break;
                        case PROP_FITCOLS100XML:
                            bFitCols100Perc = BoolContent;
                            break;
                        case PROP_ALTROWCLRSXML:
                            bAltRowColors = BoolContent;
                            break;
                        case PROP_GROUPBYXML:
                            GroupBy = Globals.StringToLong(content);
                            break;
                        case PROP_MINIMAPXML:
                            MiniMapPosition = Globals.StringToLong(content);
                            break;
                        case PROP_MINIWIPXML:
                            MiniWipPosition = Globals.StringToLong(content);
                            break;
                        case PROP_CLOCKEDINOUTXML:
                            ClockedInOutPosition = Globals.StringToLong(content);
                            break;
                        case PROP_MINIRESALLOCXML:
                            MiniResAllocPosition = Globals.StringToLong(content);
                            break;
                        case PROP_NEXTDEADLINEXML:
                            NextDeadlinePosition = Globals.StringToLong(content);
                            break;
                        case PROP_LOWSTOCKXML:
                            LowStockPosition = Globals.StringToLong(content);
                            break;
                        case PROP_MILESTONERUNWAYXML:
                            MilestoneRunwayPosition = Globals.StringToLong(content);
                            break;
                        case PROP_MINIAPAGINGXML:
                            MiniApAgingPosition = Globals.StringToLong(content);
                            break;
                        default:
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Sets one setting from text under its display name. The base is called first for every
        /// name, and then the name is matched here, so a name listed in both places ends with this
        /// class's value.
        /// </summary>
        public override void SetPropertyValue(string sPropertyName, string sValue)
        {
            base.SetPropertyValue(sPropertyName, sValue);
            // Parsed before the switch whatever the name is; only the flag cases read it.
            bool BoolContent = Globals.StringToBool(sValue);
            switch (sPropertyName)
            {
                case PROP_GROUPRECS:
                    bGroupRecords = BoolContent;
                    break;
                case PROP_TOTALSTOP:
                    bTotalsAtTop = BoolContent;
                    break;
                case PROP_TOTALSBOT:
                    bTotalsAtBot = BoolContent;
                    break;
                case PROP_FITCOLS100:
                    bFitCols100Perc = BoolContent;
                    break;
                case PROP_ALTROWCLRS:
                    bAltRowColors = BoolContent;
                    break;
                // The text goes straight to StringToLong; no TreeListItem unwrapping happens on
                // this path, unlike ProcessNewPropertyObjectValue.
                case PROP_GROUPBY:
                    GroupBy = Globals.StringToLong(sValue);
                    break;
                case PROP_MINIMAP:
                    MiniMapPosition = Globals.StringToLong(sValue);
                    break;
                case PROP_MINIWIP:
                    MiniWipPosition = Globals.StringToLong(sValue);
                    break;
                case PROP_CLOCKEDINOUT:
                    ClockedInOutPosition = Globals.StringToLong(sValue);
                    break;
                case PROP_MINIRESALLOC:
                    MiniResAllocPosition = Globals.StringToLong(sValue);
                    break;
                case PROP_NEXTDEADLINE:
                    NextDeadlinePosition = Globals.StringToLong(sValue);
                    break;
                case PROP_LOWSTOCK:
                    LowStockPosition = Globals.StringToLong(sValue);
                    break;
                case PROP_MILESTONERUNWAY:
                    MilestoneRunwayPosition = Globals.StringToLong(sValue);
                    break;
                case PROP_MINIAPAGING:
                    MiniApAgingPosition = Globals.StringToLong(sValue);
                    break;
                // Names not listed here were already passed to the base above, so nothing more is
                // done.
                default:
                    break;
            }
        }
        /// <summary>
        /// Rebuilds the display columns from a CSV-style layout string. An empty or null string
        /// returns before Columns is touched. SourceRecordset is optional and is passed on
        /// unchanged with the inherited GlobalVars.
        /// </summary>
        public void BuildDisplayColumnsFromLayoutString(string LayoutString, BaseDataSet SourceRecordset = null)
        {
            if (string.IsNullOrEmpty(LayoutString)) return;
            if (Columns == null)
            {
                Columns = new GridColumns();
            }
            Columns.BuildDisplayColumnsFromCsvLayoutString(
                GlobalVars: GlobalVars,
                LayoutString: LayoutString,
                SourceRecordset: SourceRecordset);
        }
        /// <summary>
        /// Returns the column layout text from Columns, or an empty string when there are no
        /// columns.
        /// </summary>
        public string GetDbColumnCsvLayoutString()
        {
            if (Columns == null) return "";
            return Columns.GetDbColumnCsvLayoutString();
        }
        /// <summary>
        /// Lists the editor entries for this grid: the base entries first, followed by fourteen
        /// added here. Each name must match a case in ReturnPropertyObjectValue and
        /// ProcessNewPropertyObjectValue for the editor to read and write it.
        /// </summary>
        public override List<ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
        {
            List<ContentPropertyDescriptor> Properties = base.GetSettingsPropertyDescriptors();
            // A null list from the base is replaced, so the entries below are still returned.
            if (Properties == null) Properties = new List<ContentPropertyDescriptor>();

            // Flag entries carry a bool value type and YesNoConverter. Drop-down entries below
            // carry their own converter and no value type.
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_GROUPRECS,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Grouping", 1, 15),
                            new DescriptionAttribute("Display records in a hierarchy"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(1),
                            new ColumnValueTypeAttribute(typeof(bool)),
                            new TypeConverterAttribute(typeof(YesNoConverter)) }));

            // Added second, but PropertyOrder 6 places it after Fit columns within the numbering.
            // It shares the Grouping category with Group records.
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_GROUPBY,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Grouping", 1, 15),
                            new DescriptionAttribute("Group by Project, or by Client then Project"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(6),
                            new TypeConverterAttribute(typeof(GroupByModeConverter))}));

            // Category arguments group the entries; the Totals pair share one category and take
            // orders 2 and 3.
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_TOTALSTOP,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Totals", 2, 15),
                            new DescriptionAttribute("Show record totals at top"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(2),
                            new ColumnValueTypeAttribute(typeof(bool)),
                            new TypeConverterAttribute(typeof(YesNoConverter)) }));

            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_TOTALSBOT,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Totals", 2, 15),
                            new DescriptionAttribute("Show record totals at bottom"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(3),
                            new ColumnValueTypeAttribute(typeof(bool)),
                            new TypeConverterAttribute(typeof(YesNoConverter)) }));

            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_ALTROWCLRS,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Rows", 4, 15),
                            new DescriptionAttribute("Alternate row colors for readability"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(4),
                            new ColumnValueTypeAttribute(typeof(bool)),
                            new TypeConverterAttribute(typeof(YesNoConverter)) }));
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_FITCOLS100,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Columns", 5, 15),
                            new DescriptionAttribute("Auto-resize all columns to fit 100% of window space"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(5),
                            new ColumnValueTypeAttribute(typeof(bool)),
                            new TypeConverterAttribute(typeof(YesNoConverter)) }));
            // Each special-row entry uses the converter whose choices
            // GetPropertyComboBoxListChoices returns for the same name, with orders 7 to 14.
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_MINIMAP,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Special rows", 7, 15),
                            new DescriptionAttribute("Show a compressed full-project overview row for panning"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(7),
                            new TypeConverterAttribute(typeof(GanttMiniMapPositionConverter)) }));
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_MINIWIP,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Special rows", 7, 15),
                            new DescriptionAttribute("Show a compact shop-floor WIP summary row for the current date filter"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(8),
                            new TypeConverterAttribute(typeof(MiniWipPositionConverter)) }));
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_CLOCKEDINOUT,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Special rows", 7, 15),
                            new DescriptionAttribute("Show a row of who's clocked in (or not) right now"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(9),
                            new TypeConverterAttribute(typeof(ClockedInOutPositionConverter)) }));
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_MINIRESALLOC,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Special rows", 7, 15),
                            new DescriptionAttribute("Show a compact team-capacity bar strip for the currently filtered project(s)"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(10),
                            new TypeConverterAttribute(typeof(MiniResAllocPositionConverter)) }));
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_NEXTDEADLINE,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Special rows", 7, 15),
                            new DescriptionAttribute("Show a countdown strip of tasks due in the next 48 hours"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(11),
                            new TypeConverterAttribute(typeof(NextDeadlinePositionConverter)) }));
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_LOWSTOCK,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Special rows", 7, 15),
                            new DescriptionAttribute("Show a strip of active inventory items at or below their reorder level"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(12),
                            new TypeConverterAttribute(typeof(LowStockPositionConverter)) }));
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_MILESTONERUNWAY,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Special rows", 7, 15),
                            new DescriptionAttribute("Show a runway timeline of upcoming project task milestones"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(13),
                            new TypeConverterAttribute(typeof(MilestoneRunwayPositionConverter)) }));
            Properties.Add(new ContentPropertyDescriptor(
                    content: this,
                    name: PROP_MINIAPAGING,
                    attrs: new Attribute[] {
                            new CategorySorterAttribute("Special rows", 7, 15),
                            new DescriptionAttribute("Show a strip aging the outstanding invoice balances by how late they are"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(14),
                            new TypeConverterAttribute(typeof(MiniApAgingPositionConverter)) }));

            return Properties;
        }
        /// <summary>
        /// Supplies the drop-down choices for a setting. The group-by mode and the nine special-row
        /// positions come from their own converters, and every other name is answered by the base.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string property, bool bAddAllOption, bool bAddNoneOption)
        {
            // based on the property we're either using the base class, or our own converters
            if (property == PROP_GROUPBY) return new GroupByModeConverter().GetStandardValues(null);
            // For these ten names bAddAllOption and bAddNoneOption are not used; the list is
            // exactly the converter's standard values.
            if (property == PROP_MINIMAP) return new GanttMiniMapPositionConverter().GetStandardValues(null);
            if (property == PROP_MINIWIP) return new MiniWipPositionConverter().GetStandardValues(null);
            if (property == PROP_CLOCKEDINOUT) return new ClockedInOutPositionConverter().GetStandardValues(null);
            if (property == PROP_MINIRESALLOC) return new MiniResAllocPositionConverter().GetStandardValues(null);
            if (property == PROP_NEXTDEADLINE) return new NextDeadlinePositionConverter().GetStandardValues(null);
            if (property == PROP_LOWSTOCK) return new LowStockPositionConverter().GetStandardValues(null);
            if (property == PROP_MILESTONERUNWAY) return new MilestoneRunwayPositionConverter().GetStandardValues(null);
            if (property == PROP_MINIAPAGING) return new MiniApAgingPositionConverter().GetStandardValues(null);

            // Only names not matched above reach the base, which is given both flags.
            return base.GetPropertyComboBoxListChoices(property, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Replaces the full column list. A null list is ignored, leaving the current columns in
        /// place.
        /// </summary>
        public void SetAllColumns(List<GridColumn> ColumnList)
        {
            if (ColumnList == null) return;

            if (Columns == null)
            {
                // Columns may have been set to null elsewhere, so it is re-created before the list
                // is assigned.
                Columns = new GridColumns();
            }
            Columns.AllGridColumns = ColumnList;
        }
    }
}
