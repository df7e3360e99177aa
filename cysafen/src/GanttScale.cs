/*
 * Turns a start date, a cell interval and a pixels-per-day zoom into a row of dated cells for a
 * Gantt timeline header, and then into HTML div markup. The settings come from defaults, from a
 * saved JSON string, or from the SetInterval, SetPixelsPerDay and SetStart calls, and
 * GetValuesAsJsonString writes them back under the keys the JSON constructor reads. Build must run
 * before BuildGanttHtmlScaleDivs, because the HTML is written from the GanttScaleCells list that
 * Build fills. The cell text is chosen by GetCellText from the same CellScale that sets the cell
 * boundaries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cysafen
{
    public class GanttScale
    {
        [IgnoreDataMember]
        public GlobalVars GlobalVars;

        /// <summary>
        /// Midnight two days before today, so a new scale begins a little in the past.
        /// </summary>
        public DateTime Start = DateTime.Now.Date.AddDays(-2);
        /// <summary>
        /// Horizontal zoom in pixels per calendar day; 10 is the same value
        /// ResetPixelsPerDayFromScaleInterval gives WEEKS, so the default zoom and the default
        /// scale agree.
        /// </summary>
        public double dPixelsPerDay = 10;
        public CELLSCALE CellScale = CELLSCALE.WEEKS;
        /// <summary>
        /// Empty until Build replaces it; BuildGanttHtmlScaleDivs only reads it.
        /// </summary>
        private List<GanttScaleCell> GanttScaleCells = new List<GanttScaleCell>();

        // ---------------
        public GanttScale(GlobalVars gv)
        {
            if (gv == null)
            {
                throw new Exception("GanttScale ctor GlobalVars is null");
            }

            this.GlobalVars = gv;
        }

        /// <summary>
        /// Each JSON key is optional, and a missing key keeps its field default.
        /// ResetPixelsPerDayFromScaleInterval is not called here, so a saved zoom survives
        /// alongside the saved CellScale.
        /// </summary>
        public GanttScale(GlobalVars gv, string sGanttScaleJsonString)
        {
            if (gv == null)
            {
                throw new Exception("GanttScale ctor GlobalVars is null");
            }

            this.GlobalVars = gv;

            // -----
            if (string.IsNullOrEmpty(sGanttScaleJsonString) == false)
            {
                Dictionary<string, object> DictJson = Globals.ParseJSON(sGanttScaleJsonString);
                if (DictJson != null)
                {
                    if (DictJson.ContainsKey("Start"))
                    {
                        Start = Globals.StringToDateTime(DictJson["Start"]);
                    }

                    if (DictJson.ContainsKey("CellScale"))
                    {
                        // The stored value is the enum's integer, as GetValuesAsJsonString writes
                        // it.
                        CellScale = (CELLSCALE)Globals.StringToLong(DictJson["CellScale"]);
                    }

                    if (DictJson.ContainsKey("PixelsPerDay"))
                    {
                        dPixelsPerDay = Globals.StringToDouble(DictJson["PixelsPerDay"]);
                    }

                    // Read after PixelsPerDay, so when both keys are present this one wins.
                    if (DictJson.ContainsKey("dPixelsPerDay"))
                    {
                        dPixelsPerDay = Globals.StringToDouble(DictJson["dPixelsPerDay"]);
                    }

                }
            }

        }


        // ---------------
        public enum CELLSCALE
        {
            /// <summary>
            /// NONE has no case in ResetPixelsPerDayFromScaleInterval or in Build's boundary tests,
            /// so the zoom is left as it was and each Build cell runs the inner loop's full 1000
            /// days.
            /// </summary>
            NONE = -1,

            DAYS = 0,
            WEEKS = 1,
            MONTHS = 2,
            QTRS = 3,
            YEARS = 4
        };

        // ---------------
        public bool SetInterval(string GanttInterval)
        {
            try
            {
                CELLSCALE eCellScale;

                // Enum.TryParse matches member names as cased, and it also accepts numeric
                // strings, including numbers with no named member. A null or unknown string gives
                // false and leaves CellScale unchanged.
                var b = Enum.TryParse<CELLSCALE>(GanttInterval, out eCellScale);
                if (b == true)
                {
                    CellScale = eCellScale;
                    // This overwrites any zoom set earlier by SetPixelsPerDay, so a custom zoom
                    // has to be applied after the interval.
                    ResetPixelsPerDayFromScaleInterval();
                }

                return b;
            }
            catch (Exception)
            {
            }

            return false;
        }

        // ---------------
        public void SetPixelsPerDay(string GanttPixelsPerDay)
        {
            // Whatever StringToDouble yields becomes the zoom, with no range check.
            dPixelsPerDay = Globals.StringToDouble(GanttPixelsPerDay);
        }

        // ---------------
        public bool SetStart(string GanttStart, BaseDataSet SelectedRecordset)
        {
            try
            {
                // Keyword matching is case-sensitive, and any string that is not a keyword is
                // tried as a date in the default branch.
                switch (GanttStart)
                {
                    case "TODAY":
                        {
                            Start = Globals.GetToday();
                            return true;
                        }

                    case "YESTERDAY":
                        {
                            Start = Globals.GetYesterday();
                            return true;
                        }

                    case "LASTWEEK":
                        {
                            // The week keywords read GlobalVars.UserLogin. If it is null, the
                            // NullReferenceException is caught below and the method returns false.
                            Start = Globals.LastWeek(GlobalVars.UserLogin.WeekStart);
                            return true;
                        }

                    case "THISWEEK":
                        {
                            Start = Globals.ThisWeek(GlobalVars.UserLogin.WeekStart);
                            return true;
                        }

                    case "NEXTWEEK":
                        {
                            Start = Globals.NextWeek(GlobalVars.UserLogin.WeekStart);
                            return true;
                        }

                    case "LASTMONTH":
                        {
                            Start = Globals.LastMonth();
                            return true;
                        }

                    case "THISMONTH":
                        {
                            Start = Globals.ThisMonth();
                            return true;
                        }

                    case "NEXTMONTH":
                        {
                            Start = Globals.NextMonth();
                            return true;
                        }

                    // EARLIEST returns true even without a recordset. In that case Start keeps its
                    // previous value, subject to the 1970 check below.
                    case "EARLIEST":
                        {
                            // special "EARLIEST" case
                            if (SelectedRecordset != null)
                            {
                                // set Gantt to the day before the earliest date of the selected recordset
                                Start = SelectedRecordset.GetEarliestStartDate();
                                Start = Start.AddDays(-1);
                            }

                            // Any start before 1970 falls back to today, including a value left
                            // over from an earlier call.
                            if (Start.Year < 1970)
                            {
                                Start = Globals.GetToday();
                            }
                            return true;
                        }

                    default:
                        {
                            // A string that is neither a keyword nor a valid date breaks out to
                            // return false and leaves Start untouched.
                            if (Globals.IsValidDate(GanttStart) == true)
                            {
                                Start = Globals.StringToDateTime(GanttStart);
                                return true;
                            }

                            break;
                        }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        // ---------------
        public void ResetPixelsPerDayFromScaleInterval()
        {
            // Each interval gets a default zoom, so a full cell has a similar width across scales:
            // a 7-day week at 10 px is 70 px, and a 365-day year at 0.3 px is about 109 px. NONE
            // has no case and keeps its current value.
            switch (this.CellScale)
            {
                case CELLSCALE.DAYS: { this.dPixelsPerDay = 60; break; }
                case CELLSCALE.WEEKS: { this.dPixelsPerDay = 10; break; }
                case CELLSCALE.MONTHS: { this.dPixelsPerDay = 4; break; }
                case CELLSCALE.QTRS: { this.dPixelsPerDay = 1; break; }
                case CELLSCALE.YEARS: { this.dPixelsPerDay = 0.3; break; }
            }
        }
        // ---------------
        public void Build(System.Drawing.Rectangle rCellBounds)
        {
            // Build place holders to draw the Gantt Scale
            GanttScaleCells = new List<GanttScaleCell>();

            // X is kept as a double so fractional zooms such as 0.3 px per day add up without
            // drift. Only the rectangles are truncated to int.
            DateTime StartDateTime = Start;
            double X = rCellBounds.Left;
            // At most 1000 cells are built; normally the right-edge test below ends the loop
            // first.
            for (int i = 0; i < 1000; i++)
            {
                GanttScaleCell Cell = new GanttScaleCell();
                Cell.CellStartDate = StartDateTime;
                Cell.sText = this.GetCellText(StartDateTime);
                // The width here is only a placeholder, since the cell's end is not known yet. It
                // is replaced after the inner loop.
                Cell.rCell = new System.Drawing.Rectangle((int)X, rCellBounds.Top, (int)X, rCellBounds.Height);
                this.GanttScaleCells.Add(Cell);

                // --------
                // loop
                double dDays = 0.0;
                // The loop advances one day at a time and stops on the first day that starts a new
                // cell. With WEEKS and a Wednesday start, days are added through Thursday, Friday,
                // Saturday and Sunday and the loop stops on Monday, so the first cell has dDays 5
                // and is 50 px wide at 10 px per day. Later cells start on Monday and span 7 days.
                for (int ii = 0; ii < 1000; ii++)
                {
                    StartDateTime = StartDateTime.AddDays(1);
                    X = X + this.dPixelsPerDay;
                    dDays++;

                    if (this.CellScale == CELLSCALE.DAYS)
                    {
                        break;
                    }
                    else
                    if (this.CellScale == CELLSCALE.WEEKS)
                    {
                        // Week cells always break on Monday, independent of the
                        // UserLogin.WeekStart that SetStart uses for the week keywords.
                        if (StartDateTime.DayOfWeek == DayOfWeek.Monday)
                        {
                            break;
                        }
                    }
                    else
                    if (this.CellScale == CELLSCALE.MONTHS)
                    {
                        if (StartDateTime.Day == 1)
                        {
                            break;
                        }
                    }
                    else
                    if (this.CellScale == CELLSCALE.QTRS)
                    {
                        // A quarter boundary is the 1st of January, April, July or October, so a
                        // start in mid-February gives a short first cell ending at the 1st of
                        // April.
                        if (StartDateTime.Day == 1)
                        {
                            if (StartDateTime.Month == 1 || // Jan
                                StartDateTime.Month == 4 || // Apr
                                StartDateTime.Month == 7 || // Jul
                                StartDateTime.Month == 10)  // Oct
                            {
                                break;
                            }
                        }
                    }
                    else
                    if (this.CellScale == CELLSCALE.YEARS)
                    {
                        // The next 1st of January ends a year cell. For example, a start on 31
                        // December gives a first cell of one day.
                        if (StartDateTime.Year > Cell.CellStartDate.Year && StartDateTime.Month == 1 && StartDateTime.Day == 1)
                        {
                            break;
                        }
                    }

                } // next day in CellScale

                // -----
                int nCellWidth = (int)(X - Cell.rCell.Left);
                // Width is the truncated distance from the truncated left edge. With 0.3 px per
                // day, a 365-day cell running from X 0 to 109.5 is 109 px wide, and the next
                // cell's left edge is also 109, so no gaps open between cells.
                Cell.rCell = new System.Drawing.Rectangle(Cell.rCell.Left, rCellBounds.Top, nCellWidth, rCellBounds.Height);
                Cell.dDays = dDays;

                // -----
                if (X > rCellBounds.Right)
                {
                    // The cell that crosses the right bound is kept, so the last cell may extend
                    // past rCellBounds.Right.
                    break;
                }

            } // next
        }

        /// <summary>
        /// DAYS and WEEKS use the current culture's short date format. MONTHS and QTRS give an
        /// unpadded month number, a slash and the year. YEARS gives the year alone. Only NONE keeps
        /// the month/day default.
        /// </summary>
        private string GetCellText(DateTime CellStartDate)
        {
            // "Months/Day"
            string sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Day.ToString();

            if (this.CellScale == CELLSCALE.DAYS)
            {
                sText = CellStartDate.ToShortDateString();
            }
            else
            if (this.CellScale == CELLSCALE.WEEKS)
            {
                sText = CellStartDate.ToShortDateString();
            }
            else
            if (this.CellScale == CELLSCALE.MONTHS)
            {
                sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Year.ToString(); // "Month/Year"
            }
            else
            if (this.CellScale == CELLSCALE.QTRS)
            {
                sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Year.ToString(); // "Month/Year"
            }
            else
            if (this.CellScale == CELLSCALE.YEARS)
            {
                sText = CellStartDate.Year.ToString(); // "Year"
            }

            return sText;
        }

        // ---------------
        public string BuildGanttHtmlScaleDivs(bool bHeader)
        {
            // This reads the cells from the last Build; before any Build the list is empty, and
            // only whitespace and the wrapper are returned.
            string sHtml = "";

            // ---
            string sCols = "";
            // Builds a grid-template-columns value of 200 columns, each 0 px wide.
            for (int i = 0; i < 200; i++)
            {
                sCols += " 0px";
            }

            string sCellWidth = "grid-template-columns: " + sCols + "; ";

            string sStartText = "title=\"Gantt Start: " + this.Start.ToShortDateString() + "\"";
            // Only header mode gets the tooltip and the wrapping grid div. Row mode returns bare
            // cell divs for a container supplied by the caller.
            if (bHeader == false)
            {
                sStartText = "";
            }

            sHtml += "\r\n";
            if (bHeader == true)
            {
                sHtml += "      <div class=\"ganttscale\" style=\"width:100%; min-height:24px; overflow:hidden; display:grid; " + sCellWidth + "/*background-color:whitesmoke;*/\"" + sStartText + ">\r\n";

            }
            sHtml += "        ";

            // div render each cell in table
            for (int i = 0; i < this.GanttScaleCells.Count; i++)
            {
                GanttScaleCell Cell = this.GanttScaleCells[i];
                if (Cell != null)
                {
                    string sClassStyle = "class=\"" + (bHeader == true ? "ganttscaleheadercell" : "ganttscalerowcell") + "\"";
                    // Row cells carry a non-breaking space rather than the date text, so each div
                    // still has content.
                    string sCellText = bHeader == true ? Cell.sText : "&nbsp;";

                    // Left is the absolute X from Build, which already includes rCellBounds.Left.
                    string sLeft = "left:" + Cell.rCell.Left.ToString() + "px; ";

                    string sWidth = "width:" + Cell.rCell.Width.ToString() + "px; ";
                    string sStyle = "style=\"position:relative; " + sLeft + sWidth + "\"";

                    sHtml += "<div " + sClassStyle + sStyle + ">" + sCellText + "</div>";
                }
            }
            sHtml += "\r\n";
            if (bHeader == true)
            {
                sHtml += "      </div>\r\n";
            }

            return sHtml;
        }

        // -------------------
        public string GetValuesAsJsonString()
        {
            // The keys and formats match what the JSON constructor parses. CellScale is written as
            // its integer in quotes, and Start uses the current culture's short date format.
            string sJson = "";

            sJson += @"{ ";
            sJson += @"""Start"": """ + this.Start.ToShortDateString() + @""", ";
            sJson += @"""CellScale"": """ + ((int)this.CellScale).ToString() + @""", ";
            sJson += @"""PixelsPerDay"": """ + this.dPixelsPerDay.ToString() + @""" ";
            sJson += @" }";

            return sJson;
        }

    } // C GanttScale


    public class GanttScaleCell
    {
        public DateTime CellStartDate = DateTime.Now;
        public double dDays = 0.0;
        /// <summary>
        /// Holds the cell's left edge, top, pixel width and height, as set by Build.
        /// </summary>
        public System.Drawing.Rectangle rCell;   // contains its own Right and Bottom XY
        public string sText = "";
    }


    public class CustomFieldValuesCacheEntry
    {
        public DateTime CreatedAtDateTime = DateTime.Now;
        public List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();
    }

}
