/*
 * Turns a task query into one printable HTML page: a two-column table of task names and date bars,
 * with an absolutely positioned SVG layer over the bar column that draws dependency curves. The
 * query's first column list is widened to *, loaded into a ProjectTaskSet, and flattened into
 * GanttRow objects. Group spans, summary milestone dates and critical flags are worked out at that
 * point. DeriveScale then fixes the date at x=0, the pixels per day and the tick granularity, and
 * every later builder reads that one PrintScale. The SVG places each row at its list index times
 * ROW_PITCH, so the row list, the GUID index and the emitted table rows must all keep the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    /// <summary>
    /// Builds a self-contained HTML file for printing the Gantt chart.
    /// The output uses an HTML table with an SVG overlay for the dependency
    /// links, at a fixed 960px content width with all styles inlined so no
    /// external stylesheets are needed.
    /// </summary>
    public static class GanttHtmlBuilder
    {
        // ---------------------------------------------------------------------------
        // Pixel constants
        // ---------------------------------------------------------------------------
        private const int LABEL_WIDTH = 200;   // left label column content width
        private const int BAR_AREA_WIDTH = 760; // gantt bar area content width
        /// <summary>
        /// The first body row starts this far below the table top, so SVG_TOP_OFFSET has to match
        /// it.
        /// </summary>
        private const int HEADER_ROW_HEIGHT = 30;  // <th> row height (at this content width)
        private const int ROW_HEIGHT = 26;  // each body row height
        private const int BAR_HEIGHT = 16;  // normal task bar height
        /// <summary>
        /// Normal bars run from 5px to 21px inside a 26px row. Baseline bars are placed just under
        /// them at BAR_TOP + 16.
        /// </summary>
        private const int BAR_TOP = 5;   // bar top within row
        private const int MILESTONE_SIZE = 12;  // diamond side
        /// <summary>
        /// A label's left padding is 4 + Indent * 16, so a level-2 row gets 36px.
        /// </summary>
        private const int INDENT_PX = 16;  // label indent per level

        // Derived pitch used by the SVG overlay
        private const int ROW_PITCH = 26;          // = ROW_HEIGHT
        /// <summary>
        /// The SVG is shifted down by the header height so that its y = 0 lines up with the top of
        /// the first body row.
        /// </summary>
        private const int SVG_TOP_OFFSET = 30; // = HEADER_ROW_HEIGHT

        // Link colors
        private const string COLOR_FS = "#555555";
        /// <summary>
        /// Start-to-start links use this colour. FS is the default for any unrecognised type and
        /// also colours plain milestones.
        /// </summary>
        private const string COLOR_SS = "#2196F3";
        private const string COLOR_FF = "#9C27B0";
        private const string COLOR_SF = "#FF9800";
        /// <summary>
        /// Critical colour overrides both the row colour and the link type, for bars, milestones
        /// and links whose two ends are both critical.
        /// </summary>
        private const string COLOR_CRITICAL = "#CC2200";

        // ---------------------------------------------------------------------------
        // Public entry point
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Builds a self-contained print-ready HTML file from a task SQL query.
        /// </summary>
        public static string BuildProjectTaskGanttHtml(
            GlobalVars GlobalVars,
            string sSqlQuery,
            string pageTitle = "Gantt Chart")
        {
            // Only the first SELECT's column list is rewritten, up to the first FROM outside any
            // parentheses, so subqueries keep their own columns. This ensures all the columns read
            // below (dates, Successors, baselines) are present.
            sSqlQuery = ReplaceSELECTColumnsWithAsterisk(sSqlQuery);

            // The first table of this set is what every later step reads as the task list.
            ProjectTaskSet taskSet = new ProjectTaskSet(GlobalVars);
            taskSet.QuerySql(sSqlQuery);

            // With no tasks, a short placeholder page is returned and the scale, table and SVG are
            // never built.
            if (taskSet.Tables[0].Rows.Count == 0)
                return BuildEmptyHtml(pageTitle);

            // Order matters here. The scale uses group-row spans that only exist after
            // BuildRowList, and the GUID index must map into this same list so that link rows
            // match table rows.
            List<GanttRow> rows = BuildRowList(taskSet);
            PrintScale scale = DeriveScale(rows);
            Dictionary<string, int> guidIndex = BuildGuidIndex(rows);

            // 200 + 760 = 960px, which becomes the fixed body width in the stylesheet.
            int contentW = LABEL_WIDTH + BAR_AREA_WIDTH;

            StringBuilder sb = new StringBuilder(65536);
            sb.Append("<!DOCTYPE html><html>");
            sb.Append(BuildHtmlHead(pageTitle, contentW));
            sb.Append("<body>");
            // This relative wrapper is the positioning parent of the SVG, so its left/top are
            // measured from the table's top-left corner.
            sb.Append("<div style=\"position:relative;display:inline-block;vertical-align:top\">");
            sb.Append("<table>");
            sb.Append(BuildScaleHeader(scale));
            sb.Append("<tbody>");
            foreach (GanttRow row in rows)
                sb.Append(BuildBarRow(row, scale));
            sb.Append("</tbody></table>");
            // The SVG comes after the table inside the same wrapper, so it paints on top of the
            // bars.
            sb.Append(BuildSvgOverlay(rows, scale, guidIndex));
            sb.Append("</div>");
            sb.Append("</body></html>");

            return sb.ToString();
        }

        // ---------------------------------------------------------------------------
        // Row list
        // ---------------------------------------------------------------------------

        public static string ReplaceSELECTColumnsWithAsterisk(string sql)
        {
            // Lazy match from the first SELECT to the first FROM outside parentheses. The
            // balancing group d counts open parentheses, and (?(d)(?!)) rejects a FROM while any
            // are open. In "SELECT a, (SELECT b FROM c) FROM t" the inner FROM is skipped and the
            // whole column list becomes *, and DISTINCT or TOP in that list is dropped with it.
            string pattern = @"(?i)(SELECT\s+)((?:[^()]|(?<d>\()|(?<-d>\)))*?(?(d)(?!)))(\s+FROM)";
            // The count of 1 limits the change to the first match. A string with no SELECT ...
            // FROM comes back unchanged.
            return new Regex(pattern, RegexOptions.Singleline).Replace(sql, "$1 * $3", 1);
        }

        // Private

        private static List<GanttRow> BuildRowList(ProjectTaskSet taskSet)
        {
            // Runs before the table is fetched, so the table read below reflects whatever columns
            // this call adds.
            taskSet.AddSpecialGroupColumns();


            DataTable tbl = taskSet.Tables[0];

            if (tbl != null)
            {
                // An int colour column is copied into a string-typed column. This lets the colour
                // read later through GetStringCol be tested against "" and "0".
                DataColumn col = tbl.Columns[BaseDataSet.COL_ROWBKCOLOR];
                if (col != null && col.DataType == typeof(int))
                {
                    // Clone the schema, changing only this column's type
                    DataTable newTbl = tbl.Clone();
                    newTbl.Columns[BaseDataSet.COL_ROWBKCOLOR].DataType = typeof(string);

                    foreach (DataRow row in tbl.Rows)
                    {
                        DataRow newRow = newTbl.NewRow();
                        foreach (DataColumn c in tbl.Columns)
                        {
                            if (c == col)
                            {
                                // DBNull and 0 both become "", meaning no colour. Any other value
                                // keeps its digits, so 255 becomes "255".
                                int iValue = Convert.IsDBNull(row[c]) ? 0 : (int)row[c];
                                newRow[c.ColumnName] = iValue == 0 ? "" : iValue.ToString();
                            }
                            else
                            {
                                // A cell that fails to copy is left at the new row's default, and
                                // the other cells still copy.
                                try { newRow[c.ColumnName] = row[c]; } catch { }
                            }
                        }
                        newTbl.Rows.Add(newRow);
                    }

                    // Swap the converted table into the dataset
                    string name = tbl.TableName;
                    taskSet.Tables.Remove(tbl);
                    // The converted table keeps the old name, so lookups by table name still find
                    // it.
                    newTbl.TableName = name;
                    taskSet.Tables.Add(newTbl);
                }
            }

            // Runs on the converted table, after the colour column has become a string.
            taskSet.RebuildRecordHierarchyByClientProjectSubproject("ProjectID", "SubsystemID");

            List<GanttRow> result = new List<GanttRow>();
            foreach (DataRow dr in taskSet.Tables[0].Rows)
            {
                bool bIsGroup = ReadIsGroupRow(dr);
                GanttRow row = new GanttRow();
                // Group rows are always treated as summaries. Their dates stay at the defaults
                // until the span pass below replaces them.
                row.IsGroupRow = bIsGroup;
                row.Indent = GetIntCol(dr, BaseDataSet.COL_LEVEL);
                row.Name = GetStringCol(dr, BaseDataSet.COL_NAME);
                row.IsSummary = bIsGroup;
                if (!bIsGroup)
                {
                    row.GUID = GetStringCol(dr, "GUID");
                    row.Start = GetDateCol(dr, "StartDate");
                    row.Finish = GetDateCol(dr, "FinishDate");
                    // A finish on or before the start is pushed one day past the start; start
                    // 10:00 and finish 10:00 become start plus 24 hours. Every task bar therefore
                    // has a positive width.
                    if (row.Finish <= row.Start)
                        row.Finish = row.Start.AddDays(1);
                    row.Percent = GetIntCol(dr, "PercentComplete");
                    // A missing or null Duration reads as 0, so such a row is drawn as a
                    // milestone.
                    row.IsMilestone = GetIntCol(dr, "Duration") <= 0;
                    row.IsSummary = GetBoolCol(dr, "Summary");
                    row.Successors = GetStringCol(dr, "Successors");
                    // The colour column holds the stored colour number; "" or "0" is no colour.
                    string sColor = GetStringCol(dr, BaseDataSet.COL_ROWBKCOLOR);
                    // The stored colour number is turned into a hex string, which BuildBarDiv and
                    // BuildMilestoneDiv use when the row is not critical.
                    row.HtmlColor = sColor == "" || sColor == "0" ? "" : Globals.ColorToHexString(Globals.StringToColor(sColor, System.Drawing.Color.Empty));
                    row.BaselineStart = GetNullableDateCol(dr, "BaselineStart");
                    row.BaselineFinish = GetNullableDateCol(dr, "BaselineFinish");

                    string projectId = GetStringCol(dr, "ProjectID");
                    if (!string.IsNullOrEmpty(row.GUID) && !string.IsNullOrEmpty(projectId))
                    {
                        // One calculator is fetched per project. EnsureComputed runs before
                        // IsCritical is queried, and this happens only when both a task GUID and a
                        // project ID are present.
                        CriticalPathCalculator calc = taskSet.GlobalVars.GetCriticalPathCalculator(projectId);
                        calc.EnsureComputed();
                        row.IsCriticalPath = calc.IsCritical(row.GUID);
                    }
                }
                else
                {
                    // A group row is indexed by its level GUID, so successor entries that name it
                    // can resolve to it.
                    row.GUID = GetStringCol(dr, BaseDataSet.COL_LEVELGUID);
                }
                result.Add(row);
            }

            // Derive group row date spans
            for (int i = 0; i < result.Count; i++)
            {
                if (!result[i].IsGroupRow) continue;
                int groupIndent = result[i].Indent;
                DateTime minStart = DateTime.MaxValue;
                DateTime maxFinish = DateTime.MinValue;
                for (int j = i + 1; j < result.Count; j++)
                {
                    if (result[j].Indent <= groupIndent) break;
                    if (result[j].IsGroupRow) continue;
                    if (result[j].Start < minStart) minStart = result[j].Start;
                    if (result[j].Finish > maxFinish) maxFinish = result[j].Finish;
                }
                // A group with no tasks under it shows today to tomorrow.
                result[i].Start = minStart == DateTime.MaxValue ? DateTime.Today : minStart;
                result[i].Finish = maxFinish == DateTime.MinValue ? DateTime.Today.AddDays(1) : maxFinish;
            }

            // Derive summary milestone dates
            for (int i = 0; i < result.Count; i++)
            {
                if (!result[i].IsSummary && !result[i].IsGroupRow) continue;
                int summaryIndent = result[i].Indent;
                List<DateTime> milestones = null;
                for (int j = i + 1; j < result.Count; j++)
                {
                    if (result[j].Indent <= summaryIndent) break;
                    if (result[j].IsMilestone)
                    {
                        if (milestones == null) milestones = new List<DateTime>();
                        milestones.Add(result[j].Start);
                    }
                }
                result[i].SummaryMilestoneDates = milestones;
            }

            return result;
        }

        // ---------------------------------------------------------------------------
        // Scale derivation
        // ---------------------------------------------------------------------------

        private static PrintScale DeriveScale(List<GanttRow> rows)
        {
            // Group rows already carry their derived span here, so they widen the range like any
            // task.
            DateTime minStart = DateTime.MaxValue;
            DateTime maxFinish = DateTime.MinValue;
            foreach (GanttRow r in rows)
            {
                if (r.Start < minStart) minStart = r.Start;
                if (r.Finish > maxFinish) maxFinish = r.Finish;
            }
            if (minStart == DateTime.MaxValue) minStart = DateTime.Today;
            if (maxFinish == DateTime.MinValue) maxFinish = DateTime.Today.AddDays(30);

            // One day of margin before the earliest start and 14 days after the latest finish. For
            // example, starts from the 10th and a finish 29 days later give 44 days, which is 760
            // / 44 ≈ 17.3 px per day on a DAYS scale.
            DateTime scaleStart = minStart.AddDays(-1);
            // .Days truncates partial days, and the Max keeps the divisor at least 1.
            int totalDays = Math.Max((maxFinish.AddDays(14) - scaleStart).Days, 1);
            double dPixelsPerDay = (double)BAR_AREA_WIDTH / totalDays;

            // The tick granularity follows the total span, under 60, 180 and 1095 days. QTRS is
            // never chosen here, although the tick helpers below handle it.
            GanttScale.CELLSCALE cellScale =
                totalDays < 60 ? GanttScale.CELLSCALE.DAYS :
                totalDays < 180 ? GanttScale.CELLSCALE.WEEKS :
                totalDays < 1095 ? GanttScale.CELLSCALE.MONTHS :
                    GanttScale.CELLSCALE.YEARS;

            return new PrintScale
            {
                Start = scaleStart,
                dPixelsPerDay = dPixelsPerDay,
                CellScale = cellScale,
            };
        }

        // ---------------------------------------------------------------------------
        // HTML builder
        // ---------------------------------------------------------------------------

        private static string BuildHtmlHead(string pageTitle, int contentWidthPx)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<head>");
            sb.Append("<meta charset=\"utf-8\">");
            sb.AppendFormat("<title>{0}</title>", HtmlEncode(pageTitle));
            sb.Append("<style>");

            // Print in landscape. The exact colour-adjust rule makes browsers print the bar
            // backgrounds instead of dropping them.
            sb.Append("@page{size:landscape;margin:1cm;}");

            sb.AppendFormat(
                "body{{font-family:Arial,sans-serif;font-size:11px;margin:0;padding:0;width:{0}px;}}",
                contentWidthPx);

            sb.Append("*{-webkit-print-color-adjust:exact;print-color-adjust:exact;}");
            // A fixed layout with explicit widths keeps each column at 200px and 760px, which the
            // pixel maths for bars and the SVG relies on.
            sb.Append("table{border-collapse:separate;border-spacing:0;table-layout:fixed;}");
            sb.Append("th,td{padding:0;overflow:hidden;box-sizing:border-box;}");

            sb.AppendFormat(
                "th.lbl{{width:{0}px;text-align:left;padding:4px;font-weight:bold;" +
                "border-bottom:2px solid #999;white-space:nowrap;}}", LABEL_WIDTH);
            sb.AppendFormat(
                "th.bar{{width:{0}px;position:relative;height:{1}px;border-bottom:2px solid #999;}}",
                BAR_AREA_WIDTH, HEADER_ROW_HEIGHT);
            sb.AppendFormat(
                "td.lbl{{width:{0}px;max-width:{1}px;vertical-align:middle;" +
                "border-bottom:1px solid #eee;white-space:nowrap;text-overflow:ellipsis;}}",
                LABEL_WIDTH, LABEL_WIDTH);
            // Bar cells are the positioning parent for the absolute bars. Overflow is visible
            // here, overriding the general hidden rule, so markers near the edges are not clipped.
            sb.AppendFormat(
                "td.bar{{width:{0}px;position:relative;height:{1}px;" +
                "border-bottom:1px solid #eee;overflow:visible;}}",
                BAR_AREA_WIDTH, ROW_HEIGHT);

            sb.Append(
                ".scale-lbl{position:absolute;font-size:9px;color:#555;" +
                "white-space:nowrap;top:8px;border-left:1px solid #ccc;padding-left:2px;}");

            sb.AppendFormat(
                ".ganttbar{{position:absolute;height:{0}px;top:{1}px;border-radius:3px;" +
                "background-color:#6495ED;}}", BAR_HEIGHT, BAR_TOP);
            sb.Append(".ganttbar.critical{background-color:#CC2200;}");
            // The !important orange beats the inline background colour from BuildBarDiv and the
            // .critical rule. Summary bars therefore stay orange, and only their end triangles
            // turn red when critical.
            sb.AppendFormat(
                ".ganttbar.summary{{background-color:orange !important;border-radius:0;" +
                "height:{0}px;top:{1}px;}}", MILESTONE_SIZE, BAR_TOP + 2);
            // This is a CSS border triangle: 7px side borders give 14px of width, and the 15px top
            // border draws a downward point.
            sb.Append(
                ".ganttsummarytriangle{position:absolute;width:0;height:0;padding:0;margin:0;" +
                "border:7px solid transparent;border-top:15px solid darkorange;border-bottom:0;" +
                "z-index:3;-webkit-print-color-adjust:exact;print-color-adjust:exact;}");
            sb.Append(".ganttsummarytriangle.critical{border-top-color:#CC2200;}");
            sb.Append(
                ".pctbar{position:absolute;bottom:0;left:0;height:3px;" +
                "border-radius:0 0 3px 3px;background-color:rgba(0,0,0,0.35);}");
            sb.AppendFormat(
                ".milestone{{position:absolute;width:{0}px;height:{0}px;" +
                "transform:rotate(45deg);background-color:#555;top:{1}px;}}",
                MILESTONE_SIZE, BAR_TOP + 2);
            sb.Append(
                ".milestone-summary{position:absolute;width:8px;height:8px;box-sizing:border-box;" +
                "transform:rotate(45deg);background-color:white;border:2px solid black;z-index:4;" +
                "-webkit-print-color-adjust:exact;print-color-adjust:exact;}");
            sb.Append(
                ".today{position:absolute;top:0;bottom:0;width:0;" +
                "border-right:2px solid #c2580a;pointer-events:none;}");
            // Baseline bars sit at top 21px, just under a normal bar that spans 5–21px.
            sb.AppendFormat(
                ".ganttbar-baseline{{position:absolute;height:4px;top:{0}px;border-radius:2px;" +
                "background-color:#888888;border:1px solid #888888;opacity:0.7;" +
                "-webkit-print-color-adjust:exact;print-color-adjust:exact;}}", BAR_TOP + 16);
            sb.AppendFormat(
                ".ganttbarmilestone-baseline{{position:absolute;box-sizing:border-box;" +
                "width:{0}px;height:{0}px;transform:rotate(45deg);background-color:transparent;" +
                "border:2px solid #888888;opacity:0.7;top:{1}px;}}", MILESTONE_SIZE, BAR_TOP + 2);
            sb.Append(
                ".gantt-svg{position:absolute;pointer-events:none;overflow:visible;}");

            sb.Append("</style>");
            sb.Append("</head>");
            return sb.ToString();
        }

        private static string BuildScaleHeader(PrintScale scale)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<thead><tr>");
            sb.Append("<th class=\"lbl\">Task</th>");
            sb.Append("<th class=\"bar\">");

            // The first tick can fall before the scale start, for example the Monday before it.
            // Ticks with a negative left are skipped below.
            DateTime tInterval = GetFirstIntervalStart(scale.Start, scale.CellScale);
            // The visible end date is the scale start plus 760 / pixels-per-day, which equals the
            // totalDays used in DeriveScale.
            DateTime tEnd = scale.Start.AddDays(BAR_AREA_WIDTH / scale.dPixelsPerDay);
            double dLastLabelRight = double.MinValue;

            while (tInterval <= tEnd)
            {
                double dLeft = (tInterval - scale.Start).TotalDays * scale.dPixelsPerDay;
                if (dLeft >= 0 && dLeft < BAR_AREA_WIDTH)
                {
                    string label = FormatScaleLabel(tInterval, scale.CellScale);
                    // Estimate label right edge: ~5.5px per char at 9px font + 6px padding + border
                    double dLabelRight = dLeft + (label.Length * 5.5) + 6;
                    if (dLeft >= dLastLabelRight)
                    {
                        sb.AppendFormat("<span class=\"scale-lbl\" style=\"left:{0:F0}px\">{1}</span>",
                            dLeft, HtmlEncode(label));
                        dLastLabelRight = dLabelRight;
                    }
                }
                tInterval = AdvanceInterval(tInterval, scale.CellScale);
            }

            sb.Append("</th></tr></thead>");
            return sb.ToString();
        }

        private static string BuildBarRow(GanttRow row, PrintScale scale)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<tr>");

            sb.AppendFormat("<td class=\"lbl\" style=\"padding-left:{0}px\">",
                4 + row.Indent * INDENT_PX);
            sb.Append(HtmlEncode(row.Name));
            sb.Append("</td>");

            sb.Append("<td class=\"bar\">");

            // Every x position is the number of days since the scale start times pixels per day.
            // The same formula appears in the SVG overlay, so bars and links line up.
            double dLeft = (row.Start - scale.Start).TotalDays * scale.dPixelsPerDay;
            double dWidth = (row.Finish - row.Start).TotalDays * scale.dPixelsPerDay;

            if (row.IsMilestone)
            {
                sb.Append(BuildMilestoneDiv(row, dLeft));

                if (row.BaselineStart.HasValue)
                {
                    DateTime tBL = row.BaselineStart.Value;
                    // A baseline diamond appears only when the baseline date differs from the
                    // start date. The 6 moves the 12px diamond so it is centred on the date.
                    if (tBL.Date != row.Start.Date)
                    {
                        double dBLLeft = (tBL - scale.Start).TotalDays * scale.dPixelsPerDay - 6;
                        sb.AppendFormat(
                            "<div class=\"ganttbarmilestone-baseline\" style=\"left:{0:F0}px\" title=\"Baseline: {1}\"></div>",
                            dBLLeft, HtmlEncode(tBL.ToShortDateString()));
                    }
                }
            }
            else
            {
                // Very short tasks are still drawn at least 4px wide.
                double dActualWidth = Math.Max(dWidth, 4);
                sb.Append(BuildBarDiv(row, dLeft, dActualWidth));

                if (row.IsSummary)
                {
                    // Triangles are centred on both ends of the drawn bar, including the 4px
                    // minimum width.
                    sb.Append(BuildSummaryTriangleDiv(dLeft, row.IsCriticalPath));
                    sb.Append(BuildSummaryTriangleDiv(dLeft + dActualWidth, row.IsCriticalPath));

                    if (row.SummaryMilestoneDates != null)
                    {
                        foreach (DateTime tSMS in row.SummaryMilestoneDates)
                        {
                            double dMSLeft = (tSMS - scale.Start).TotalDays * scale.dPixelsPerDay;
                            // Diamonds that fall outside the 0–760px bar area are dropped.
                            if (dMSLeft < 0 || dMSLeft > BAR_AREA_WIDTH) continue;
                            sb.Append(BuildSummaryMilestoneDiamond(dMSLeft));
                        }
                    }
                }

                // Both baseline dates must be present, and at least one must differ from the
                // actual dates by calendar day. Otherwise no baseline bar is drawn.
                if (row.BaselineStart.HasValue && row.BaselineFinish.HasValue)
                {
                    DateTime tBLStart = row.BaselineStart.Value;
                    DateTime tBLFinish = row.BaselineFinish.Value;
                    if (tBLStart.Date != row.Start.Date || tBLFinish.Date != row.Finish.Date)
                    {
                        double dBLLeft = (tBLStart - scale.Start).TotalDays * scale.dPixelsPerDay;
                        double dBLWidth = Math.Max(
                            (tBLFinish - tBLStart).TotalDays * scale.dPixelsPerDay, 6);

                        sb.AppendFormat(
                            "<div class=\"ganttbar-baseline\" style=\"left:{0:F0}px;width:{1:F0}px\" " +
                            "title=\"Baseline: {2} - {3}\"></div>",
                            dBLLeft, dBLWidth,
                            HtmlEncode(tBLStart.ToShortDateString()),
                            HtmlEncode(tBLFinish.ToShortDateString()));
                    }
                }
            }

            // Each row draws its own segment of the today marker, and the stacked segments form
            // one vertical line down the chart.
            double dTodayLeft = (DateTime.Today - scale.Start).TotalDays * scale.dPixelsPerDay;
            if (dTodayLeft >= 0 && dTodayLeft <= BAR_AREA_WIDTH)
                sb.AppendFormat("<div class=\"today\" style=\"left:{0:F0}px\"></div>", dTodayLeft);

            sb.Append("</td>");
            sb.Append("</tr>");
            return sb.ToString();
        }

        private static string BuildBarDiv(GanttRow row, double leftPx, double widthPx)
        {
            // Fill priority: critical red, then the row's stored colour, then the default blue.
            string sColor = row.IsCriticalPath ? COLOR_CRITICAL :
                !string.IsNullOrEmpty(row.HtmlColor) ? row.HtmlColor : "#6495ED";
            string sClass = "ganttbar" + (row.IsCriticalPath ? " critical" : "") + (row.IsSummary ? " summary" : "");

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(
                "<div class=\"{0}\" style=\"left:{1:F0}px;width:{2:F0}px;background-color:{3}\">",
                sClass, leftPx, widthPx, sColor);
            // Progress is a strip along the bottom of the bar, capped at 100%. Zero or negative
            // percents draw nothing.
            if (row.Percent > 0)
                sb.AppendFormat("<div class=\"pctbar\" style=\"width:{0}%\"></div>",
                    Math.Min(row.Percent, 100));
            sb.Append("</div>");
            return sb.ToString();
        }

        private static string BuildSummaryMilestoneDiamond(double centerPx)
        {
            int iTop = 9;
            return string.Format(
                "<div class=\"milestone-summary\" style=\"top:{0}px;left:{1:F0}px\"></div>",
                iTop, centerPx - 4); // 8px diamond - 4
        }

        private static string BuildSummaryTriangleDiv(double centerPx, bool isCritical)
        {
            int iTop = BAR_TOP + 2; // 7px for summary bars
            string sClass = "ganttsummarytriangle" + (isCritical ? " critical" : "");
            return string.Format(
                "<div class=\"{0}\" style=\"top:{1}px;left:{2:F0}px\"></div>",
                sClass, iTop, centerPx - 7); // 7 = half triangle width
        }

        private static string BuildMilestoneDiv(GanttRow row, double leftPx)
        {
            string sColor = row.IsCriticalPath ? COLOR_CRITICAL :
                !string.IsNullOrEmpty(row.HtmlColor) ? row.HtmlColor : COLOR_FS;

            // Moving left by half the 12px side centres the rotated square on the start date.
            double dBgLeft = leftPx - (MILESTONE_SIZE / 2.0);
            return string.Format(
                "<div class=\"milestone\" style=\"left:{0:F0}px;background-color:{1}\"></div>",
                dBgLeft, sColor);
        }

        // ---------------------------------------------------------------------------
        // SVG overlay
        // ---------------------------------------------------------------------------

        private static string BuildSvgOverlay(
            List<GanttRow> rows,
            PrintScale scale,
            Dictionary<string, int> guidToRowIndex)
        {
            // One 26px band per row, and the SVG sits right of the label column and below the
            // header. Each link's y is the middle of its row's band.
            int iSvgHeight = rows.Count * ROW_PITCH;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(
                "<svg class=\"gantt-svg\" style=\"left:{0}px;top:{1}px\"" +
                " width=\"{2}\" height=\"{3}\">",
                LABEL_WIDTH, SVG_TOP_OFFSET,
                BAR_AREA_WIDTH, iSvgHeight);

            // Each stem gets its own pair of markers, a circle for the start and an arrow for the
            // end. A path picks a pair by stem name.
            sb.Append("<defs>");
            AppendLinkMarkers(sb, "fs", COLOR_FS);
            AppendLinkMarkers(sb, "ss", COLOR_SS);
            AppendLinkMarkers(sb, "ff", COLOR_FF);
            AppendLinkMarkers(sb, "sf", COLOR_SF);
            AppendLinkMarkers(sb, "crit", COLOR_CRITICAL);
            sb.Append("</defs>");

            for (int iSrc = 0; iSrc < rows.Count; iSrc++)
            {
                GanttRow srcRow = rows[iSrc];
                if (string.IsNullOrEmpty(srcRow.Successors)) continue;

                List<SuccessorLink> successors = ParseSuccessors(srcRow.Successors);

                foreach (SuccessorLink link in successors)
                {
                    // Successor GUIDs that match no row are skipped, so links to tasks outside the
                    // query are not drawn.
                    if (!guidToRowIndex.TryGetValue(link.SuccessorGuid, out int iDst)) continue;

                    GanttRow dstRow = rows[iDst];
                    // A link is critical only when both of its ends are critical. It then uses the
                    // critical colour and markers whatever its type.
                    bool bCritLink = srcRow.IsCriticalPath && dstRow.IsCriticalPath;
                    string sMarkerStem = bCritLink ? "crit" : GetMarkerStem(link.LinkType);
                    string sLinkColor = bCritLink ? COLOR_CRITICAL : GetLinkColor(link.LinkType);

                    // Anchors come from the raw dates, not the widened 4px bar, so on tiny bars a
                    // link can start slightly inside the drawn edge.
                    double dSrcLeft = (srcRow.Start - scale.Start).TotalDays * scale.dPixelsPerDay;
                    double dSrcRight = (srcRow.Finish - scale.Start).TotalDays * scale.dPixelsPerDay;
                    double dDstLeft = (dstRow.Start - scale.Start).TotalDays * scale.dPixelsPerDay;
                    double dDstRight = (dstRow.Finish - scale.Start).TotalDays * scale.dPixelsPerDay;

                    double dFromX, dToX;
                    // SS joins start to start, FF finish to finish, SF source start to target
                    // finish. Anything else, including FS and unknown types, joins source finish
                    // to target start.
                    switch (link.LinkType)
                    {
                        case "SS": dFromX = dSrcLeft; dToX = dDstLeft; break;
                        case "FF": dFromX = dSrcRight; dToX = dDstRight; break;
                        case "SF": dFromX = dSrcLeft; dToX = dDstRight; break;
                        default: dFromX = dSrcRight; dToX = dDstLeft; break;
                    }

                    double dFromY = iSrc * ROW_PITCH + ROW_PITCH / 2.0;
                    double dToY = iDst * ROW_PITCH + ROW_PITCH / 2.0;

                    // Milestone ends are nudged right and 3px (BAR_TOP - 2) down to meet the
                    // diamond instead of the empty bar position.
                    if (srcRow.IsMilestone) { dFromX += 5; dFromY += BAR_TOP - 2; }
                    if (dstRow.IsMilestone) { dToX += 1; dToY += BAR_TOP - 2; }

                    sb.Append(BuildBezierPath(dFromX, dFromY, dToX, dToY, sLinkColor, sMarkerStem));
                }
            }

            sb.Append("</svg>");
            return sb.ToString();
        }

        private static string BuildBezierPath(
            double fromX, double fromY,
            double toX, double toY,
            string color, string markerStem)
        {
            // Control points 50px right of the start and 50px left of the end give horizontal
            // tangents at both ends. A target to the left of its source comes out as an S-shaped
            // loop.
            const double CP = 50.0;
            // Invariant culture keeps '.' as the decimal point, since SVG path data would break
            // with a comma.
            string d = string.Format(
                CultureInfo.InvariantCulture,
                "M {0:F1} {1:F1} C {2:F1} {3:F1}, {4:F1} {5:F1}, {6:F1} {7:F1}",
                fromX, fromY,
                fromX + CP, fromY,
                toX - CP, toY,
                toX, toY);

            return string.Format(
                "<path d=\"{0}\" stroke=\"{1}\" fill=\"none\" stroke-width=\"1.5\"" +
                " marker-start=\"url(#circle-{2})\" marker-end=\"url(#arrow-{2})\"/>",
                d, color, markerStem);
        }

        private static string BuildEmptyHtml(string pageTitle)
        {
            return string.Format(
                "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{0}</title>" +
                "<style>body{{font-family:Arial,sans-serif;padding:20px;}}</style></head>" +
                "<body><p>No tasks found.</p></body></html>",
                HtmlEncode(pageTitle));
        }

        // ---------------------------------------------------------------------------
        // Index builder
        // ---------------------------------------------------------------------------

        private static Dictionary<string, int> BuildGuidIndex(List<GanttRow> rows)
        {
            // The lookup ignores case, and the first row with a given GUID wins. Empty GUIDs are
            // left out, so rows without one can never be link targets.
            Dictionary<string, int> result = new Dictionary<string, int>(
                StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < rows.Count; i++)
            {
                if (!string.IsNullOrEmpty(rows[i].GUID) && !result.ContainsKey(rows[i].GUID))
                    result[rows[i].GUID] = i;
            }
            return result;
        }

        private static List<SuccessorLink> ParseSuccessors(string sSuccessors)
        {
            List<SuccessorLink> result = new List<SuccessorLink>();
            if (string.IsNullOrEmpty(sSuccessors)) return result;
            // Entries are comma-separated, as GUID or GUID[TYPE...]. Only the two characters after
            // '[' become the type, in upper case: "x[ss]" becomes SS. "x[F]" gives "F]", which
            // falls back to FS in the switches. A missing bracket means FS, and an entry with
            // nothing before '[' is dropped.
            foreach (string sEntry in sSuccessors.Split(','))
            {
                string sTrimmed = sEntry.Trim();
                if (string.IsNullOrEmpty(sTrimmed)) continue;
                int iBracket = sTrimmed.IndexOf('[');
                string sGuid = iBracket >= 0 ? sTrimmed.Substring(0, iBracket) : sTrimmed;
                string sType = "FS";
                if (iBracket >= 0 && sTrimmed.Length > iBracket + 2)
                    sType = sTrimmed.Substring(iBracket + 1, 2).ToUpperInvariant();
                if (!string.IsNullOrEmpty(sGuid))
                    result.Add(new SuccessorLink { SuccessorGuid = sGuid, LinkType = sType });
            }
            return result;
        }

        private static void AppendLinkMarkers(StringBuilder sb, string stem, string color)
        {
            // The marker sizes use user space units, so they do not scale with the 1.5px stroke.
            sb.AppendFormat(
                "<marker id=\"circle-{0}\" markerWidth=\"10\" markerHeight=\"10\"" +
                " refX=\"5\" refY=\"5\" orient=\"auto\" markerUnits=\"userSpaceOnUse\">" +
                "<circle cx=\"5\" cy=\"5\" r=\"4\" fill=\"{1}\"/></marker>",
                stem, color);
            // refX 8 puts the arrow's tip exactly on the end point of the path.
            sb.AppendFormat(
                "<marker id=\"arrow-{0}\" markerWidth=\"10\" markerHeight=\"10\"" +
                " refX=\"8\" refY=\"5\" orient=\"auto\" markerUnits=\"userSpaceOnUse\">" +
                "<path d=\"M0,0 L8,5 L0,10 z\" fill=\"{1}\"/></marker>",
                stem, color);
        }

        private static string GetLinkColor(string linkType)
        {
            switch (linkType)
            {
                case "SS": return COLOR_SS;
                case "FF": return COLOR_FF;
                case "SF": return COLOR_SF;
                default: return COLOR_FS;
            }
        }

        private static string GetMarkerStem(string linkType)
        {
            switch (linkType)
            {
                case "SS": return "ss";
                case "FF": return "ff";
                case "SF": return "sf";
                default: return "fs";
            }
        }

        /// <summary>
        /// DAYS and WEEKS both start on the Monday at or before the scale start. Sunday (0) steps
        /// back 6 days and Wednesday (3) steps back 2.
        /// </summary>
        private static DateTime GetFirstIntervalStart(DateTime scaleStart, GanttScale.CELLSCALE cellScale)
        {
            switch (cellScale)
            {
                case GanttScale.CELLSCALE.DAYS:
                case GanttScale.CELLSCALE.WEEKS:
                    int iDow = (int)scaleStart.DayOfWeek;
                    int iDaysFromMonday = iDow == 0 ? 6 : iDow - 1;
                    return scaleStart.Date.AddDays(-iDaysFromMonday);
                case GanttScale.CELLSCALE.MONTHS:
                    return new DateTime(scaleStart.Year, scaleStart.Month, 1);
                case GanttScale.CELLSCALE.QTRS:
                    // Rounds down to the quarter's first month, so May gives ((5-1)/3)*3+1 = 4,
                    // which is April.
                    int iQuarterStart = ((scaleStart.Month - 1) / 3) * 3 + 1;
                    return new DateTime(scaleStart.Year, iQuarterStart, 1);
                case GanttScale.CELLSCALE.YEARS:
                    return new DateTime(scaleStart.Year, 1, 1);
                default:
                    return scaleStart.Date;
            }
        }

        private static DateTime AdvanceInterval(DateTime current, GanttScale.CELLSCALE cellScale)
        {
            switch (cellScale)
            {
                // DAYS and WEEKS both advance by a week, so a short chart gets weekly ticks, not
                // daily ones.
                case GanttScale.CELLSCALE.DAYS:
                case GanttScale.CELLSCALE.WEEKS:
                    return current.AddDays(7);
                case GanttScale.CELLSCALE.MONTHS:
                    return current.AddMonths(1);
                case GanttScale.CELLSCALE.QTRS:
                    return current.AddMonths(3);
                case GanttScale.CELLSCALE.YEARS:
                    return current.AddYears(1);
                default:
                    return current.AddDays(7);
            }
        }

        private static string FormatScaleLabel(DateTime date, GanttScale.CELLSCALE cellScale)
        {
            switch (cellScale)
            {
                // Both use the "M/d" custom format. The separator and month names in the other
                // formats follow the current culture.
                case GanttScale.CELLSCALE.DAYS:
                case GanttScale.CELLSCALE.WEEKS:
                    return date.ToString("M/d");
                case GanttScale.CELLSCALE.MONTHS:
                    return date.ToString("MMM yyyy");
                case GanttScale.CELLSCALE.QTRS:
                    // The quarter number is (month-1)/3+1, so August gives Q3.
                    return "Q" + ((date.Month - 1) / 3 + 1) + " " + date.Year;
                case GanttScale.CELLSCALE.YEARS:
                    return date.Year.ToString();
                default:
                    return date.ToShortDateString();
            }
        }

        private static bool ReadIsGroupRow(DataRow dr)
        {
            try
            {
                // A missing column, null, or an unconvertible value all mean "not a group", so
                // tables without group columns are read as plain task lists.
                if (!dr.Table.Columns.Contains(BaseDataSet.COL_GROUP)) return false;
                object o = dr[BaseDataSet.COL_GROUP];
                if (o == null || o == DBNull.Value) return false;
                return Convert.ToBoolean(o);
            }
            catch { return false; }
        }

        private static string GetStringCol(DataRow dr, string colName)
        {
            try
            {
                if (!dr.Table.Columns.Contains(colName)) return "";
                object o = dr[colName];
                // Values are trimmed, and a missing column, null, or a read error all give "".
                return o == null || o == DBNull.Value ? "" : o.ToString().Trim();
            }
            catch { return ""; }
        }

        private static DateTime GetDateCol(DataRow dr, string colName)
        {
            try
            {
                // A missing, null or unparsable date falls back to today, so a task without dates
                // shows up at today's position.
                if (!dr.Table.Columns.Contains(colName)) return DateTime.Today;
                object o = dr[colName];
                if (o == null || o == DBNull.Value) return DateTime.Today;
                return Convert.ToDateTime(o);
            }
            catch { return DateTime.Today; }
        }

        private static DateTime? GetNullableDateCol(DataRow dr, string colName)
        {
            try
            {
                if (!dr.Table.Columns.Contains(colName)) return null;
                object o = dr[colName];
                if (o == null || o == DBNull.Value) return null;
                DateTime dt = Convert.ToDateTime(o);
                // A baseline year before 1970 is treated as no baseline at all.
                return dt.Year >= 1970 ? dt : (DateTime?)null;
            }
            catch { return null; }
        }

        private static int GetIntCol(DataRow dr, string colName)
        {
            try
            {
                if (!dr.Table.Columns.Contains(colName)) return 0;
                object o = dr[colName];
                if (o == null || o == DBNull.Value) return 0;
                return Convert.ToInt32(o);
            }
            catch { return 0; }
        }

        private static bool GetBoolCol(DataRow dr, string colName)
        {
            try
            {
                if (!dr.Table.Columns.Contains(colName)) return false;
                object o = dr[colName];
                if (o == null || o == DBNull.Value) return false;
                // Numeric flags count as true when non-zero. Other types go through
                // Convert.ToBoolean, and any failure gives false.
                if (o is short || o is int) return Convert.ToInt32(o) != 0;
                return Convert.ToBoolean(o);
            }
            catch { return false; }
        }

        /// <summary>
        /// '&amp;' is replaced first so the ampersands added by the later replacements are not
        /// escaped again. Single quotes are left alone, since all generated attributes use double
        /// quotes.
        /// </summary>
        private static string HtmlEncode(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;");
        }

        // ---------------------------------------------------------------------------
        // Internal data types
        // ---------------------------------------------------------------------------

        private class GanttRow
        {
            /// <summary>
            /// For groups this holds the level GUID; for tasks it holds the task GUID. The same
            /// field feeds the link index.
            /// </summary>
            public string GUID = "";
            public string Name = "";
            /// <summary>
            /// Defaults keep a row drawable even when its date columns are missing.
            /// </summary>
            public DateTime Start = DateTime.Today;
            public DateTime Finish = DateTime.Today.AddDays(1);
            public int Percent = 0;
            public bool IsMilestone = false;
            public bool IsSummary = false;
            public bool IsGroupRow = false;
            public bool IsCriticalPath = false;
            public int Indent = 0;
            public string HtmlColor = "";
            public string Successors = "";
            /// <summary>
            /// Null unless a summary or group has at least one milestone row below it.
            /// </summary>
            public List<DateTime> SummaryMilestoneDates = null;
            public DateTime? BaselineStart = null;
            public DateTime? BaselineFinish = null;
        }

        private struct PrintScale
        {
            /// <summary>
            /// The date at x = 0 of the bar area, one day before the earliest start.
            /// </summary>
            public DateTime Start;
            public double dPixelsPerDay;
            public GanttScale.CELLSCALE CellScale;
        }

        private struct SuccessorLink
        {
            public string SuccessorGuid;
            /// <summary>
            /// Two upper-cased characters from the successor entry, or "FS" when there is no
            /// bracket.
            /// </summary>
            public string LinkType;
        }

    }

}
