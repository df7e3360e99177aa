/*
 * Turns a recordset's calendar query rows, plus holiday rows from a MeetingSet query, into one
 * JSON array of calendar event objects. BuildFromRecordset drives the work and must run after
 * Recordset, ContentType, FilterJsonString and SettingsJsonString are set, because it first
 * rebuilds DisplayOptions from them. It then appends detail items, optional project summary items
 * and holiday items, in that order, to the shared EventsList, and serializes the list into
 * EventsJsonString. Each event id joins ContentType, a table name and the row GUID with '~'.
 * Exceptions are caught and reported through the method's out error text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using FenmeNex_Web.Controllers;
using Intuit.Ipp.OAuth2PlatformClient;
using Newtonsoft.Json;
using cysafen;

namespace FenmeNex_Web.Models
{
	public class ModelRecordsetCalendar
	{
        public BaseDataSet Recordset;
        public string sResultsSql = "";
        public string sHolidaysSql = "";
        public string sError = "";
        public DataTable CalendarDataTable;
        public DataTable HolidayDataTable;
        public RecordsetCalendarDisplayOptions DisplayOptions;
        /// <summary>
        /// Collects event dictionaries from every BuildCalendarItems and BuildHolidayItems call in
        /// a build. Nothing here clears it, so a second BuildFromRecordset on the same instance
        /// appends to the events already present.
        /// </summary>
        List<Dictionary<string, object>> EventsList = new List<Dictionary<string, object>>();
        /// <summary>
        /// Holds the serialized EventsList after a successful build, or "{}" after an exception.
        /// </summary>
        public string EventsJsonString = "";
        public FilterStatus FilterStatus;
        public string ContentType;
        public string FilterJsonString;
        public string SettingsJsonString;

        /// <summary>
        /// Gives DisplayOptions and FilterStatus session-based defaults so both are non-null before
        /// BuildFromRecordset replaces DisplayOptions.
        /// </summary>
        public ModelRecordsetCalendar()
        {
            GlobalVars cGlobalVars = SessionData.GetStGlobalVarsFromSession();
            DisplayOptions = new RecordsetCalendarDisplayOptions(cGlobalVars);
            FilterStatus = new FilterStatus(cGlobalVars);
        }
        /// <summary>
        /// Returns true once EventsJsonString is filled. On any exception it returns false, with
        /// the message and stack trace joined by two HTML breaks. That text goes into the out
        /// parameter, which hides the sError field of the same name, so the field is not set here.
        /// </summary>
        public bool BuildFromRecordset(out string sError)
        {
            sError = "";
            try
            {
                GlobalVars cGlobalVars = SessionData.GetStGlobalVarsFromSession();
                // Must come first: it replaces DisplayOptions, and the bShowDetail and bShowGroups
                // flags read next come from that new object.
                BuildDisplayOptions();
                bool bShowDetail = true;                // for projects, show separate records for each project task
                bool bShowGroups = false;               // for projects, also show summary containers showing records from projects
                if (DisplayOptions != null && DisplayOptions != null)
                {
                    bShowDetail = DisplayOptions.bShowDetail;
                    bShowGroups = DisplayOptions.bShowGroups;
                }
                // Detail rows are built when bShowDetail is set, and also when both flags are off,
                // so some items are always queried. For example, detail off and groups on builds
                // only project summaries, while both off still builds the detail rows.
                if (bShowDetail || (!bShowDetail && !bShowGroups))
                {
                    // Also returns the query text the recordset used, which is kept in
                    // sResultsSql.
                    CalendarDataTable = Recordset.BuildCalendarDataTable(DisplayOptions, out sResultsSql);
                    BuildCalendarItems(Recordset, CalendarDataTable);
                }
                if (bShowGroups)
                {
                    // Summary containers apply only to project task and task sets; for other
                    // recordset types bShowGroups adds nothing.
                    if (Recordset is ProjectTaskSet || Recordset is TaskSet)
                    {
                        // show summary containers for projects
                        string sResultsSql2 = "";
                        ProjectSet cProjectSet = new ProjectSet(cGlobalVars);
                        DataTable ProjectCalendarDataTable = cProjectSet.BuildCalendarDataTable(DisplayOptions, out sResultsSql2);
                        // Appends to the same EventsList after the detail items; the ids of these
                        // items use the ProjectSet table name.
                        BuildCalendarItems(cProjectSet, ProjectCalendarDataTable);
                    }
                }
                // show holidays
                MeetingSet cMeetingSet = new MeetingSet(cGlobalVars);
                // Holidays are queried with the same DisplayOptions as the main items. The query
                // text is kept in sHolidaysSql.
                HolidayDataTable = cMeetingSet.BuildCalendarDataTable(DisplayOptions, out sHolidaysSql);
                BuildHolidayItems();

                //convert C# List to JSON array.
                EventsJsonString = JsonConvert.SerializeObject(EventsList);
                // Runs after all events are built, passing the final DisplayOptions to
                // FilterStatus.
                FilterStatus.FillStatus(DisplayOptions);
                return true;
            }
            catch (Exception e)
            {
                sError = e.Message + "<br><br>" + e.StackTrace;
                EventsJsonString = "{}";
                return false;
            }
        }
        /// <summary>
        /// Appends one event dictionary per row of ItemsDataTable to EventsList; a null table or
        /// one with no rows adds nothing. Rows are read by the COL_CALN_* column names of
        /// BaseDataSet plus "GUID". QueriedRecordset supplies the fallback image and the table name
        /// placed in every id.
        /// </summary>
        protected void BuildCalendarItems(BaseDataSet QueriedRecordset, DataTable ItemsDataTable)
        {
            GlobalVars cGlobalVars = SessionData.GetStGlobalVarsFromSession();
            if (ItemsDataTable == null)
            {
                return;
            }
            if (ItemsDataTable.Rows == null)
            {
                return;
            }
            if (ItemsDataTable.Rows.Count == 0)
            {
                return;
            }
            // Fallback for rows whose image name does not load through GetImage.
            Image DefaultImage = Images.GetImageStatic(QueriedRecordset.sImageName);
            string sDbTable = QueriedRecordset.sDbTable;
            // Both start at a default DateTime whose year is 1, which is why the Year < 1970 test
            // lets the first row's start become the minimum.
            DateTime daMinDate = new DateTime();
            DateTime daMaxDate = new DateTime();
            foreach (DataRow row in ItemsDataTable.Rows)
            {
                string sGUID = row["GUID"].ToString();
                string sItemName = row[BaseDataSet.COL_CALN_ITEMNAME].ToString();
                string sItemStart = row[BaseDataSet.COL_CALN_ITEMSTART].ToString();
                string sItemEnd = row[BaseDataSet.COL_CALN_ITEMEND].ToString();
                string sItemHours = row[BaseDataSet.COL_CALN_ITEMHOURS].ToString();
                string sItemEmpl = row[BaseDataSet.COL_CALN_ITEMEMPL].ToString();
                string sItemImage = row[BaseDataSet.COL_CALN_ITEMIMAGE].ToString();
                string sItemColor = row[BaseDataSet.COL_CALN_ITEMCOLOR].ToString();
                string sItemExtra = row[BaseDataSet.COL_CALN_ITEMEXTRA].ToString();
                string sItemToolTip = row[BaseDataSet.COL_CALN_ITEMTOOLTIP].ToString();
                string sItemDetail = row[BaseDataSet.COL_CALN_ITEMDETAIL].ToString();
                // The title is built in steps. For example, name "Design", employee "E1" and
                // detail "Phase 1" with bShowDetail on give "E1: Design (Phase 1)". An empty name
                // becomes "no description" before the prefix is added.
                if (string.IsNullOrEmpty(sItemName))
                {
                    sItemName = "no description";
                }
                if (!string.IsNullOrEmpty(sItemEmpl))
                {
                    sItemName = sItemEmpl + ": " + sItemName;
                }
                RecordsetCalendarDisplayOptions cOptions = DisplayOptions;
                if (cOptions != null && cOptions.bShowDetail && !string.IsNullOrEmpty(sItemDetail))
                {
                    sItemName = sItemName + " (" + sItemDetail + ")";
                }

                // Start and end fall back independently to today at 08:00 and 17:00 whenever their
                // text is not a valid date.
                DateTime daStart = DateTime.Now.Date + new TimeSpan(0, 8, 0, 0);   // default start time 8:00:00
                DateTime daEnd = DateTime.Now.Date + new TimeSpan(0, 17, 0, 0);   // default end time 17:00:00
                if (Globals.IsValidDate(sItemStart))
                {
                    daStart = Globals.StringToDateTime(sItemStart);
                }
                if (Globals.IsValidDate(sItemEnd))
                {
                    daEnd = Globals.StringToDateTime(sItemEnd);
                }
                if (daStart < daMinDate || daMinDate.Year < 1970)
                {
                    daMinDate = daStart;
                }
                if (daEnd > daMaxDate)
                {
                    daMaxDate = daEnd;
                }

                // get item color as a string
                Color cColor = Color.LightSteelBlue;
                // An empty color value or "0" keeps LightSteelBlue. Any other value is parsed by
                // StringToColor, which falls back to the same color.
                if (!string.IsNullOrEmpty(sItemColor) && sItemColor != "0")
                {
                    cColor = Globals.StringToColor(sItemColor, Color.LightSteelBlue);
                }
                // The one hex string is used for both the background and the border of the event.
                string sHexColor = Globals.ColorToHexString(cColor);

                string sItemImageBase64 = "";
                // A new BaseDataSet is created per row to resolve the row's image name.
                Image ItemImage = (new BaseDataSet(cGlobalVars)).GetImage(sItemImage);
                if (ItemImage == null)
                {
                    ItemImage = DefaultImage;
                }
                if (ItemImage != null)
                {
                    // The icon is sent inline as a base64 URL string. It stays empty when neither
                    // the row image nor the default image loads.
                    sItemImageBase64 = Images.GetBase64UrlString(ItemImage);
                }
                string ItemTable = sDbTable;
                BaseDataSet cNewRecordset = (new BaseDataSet(cGlobalVars)).GetRecordSetFromDataRow(row);

                // create item
                Dictionary<string, object> EventItem = new Dictionary<string, object>();
                // Id format is ContentType~table~GUID; for example, content type "C", table "T"
                // and GUID "G" give "C~T~G".
                EventItem.Add("id", ContentType + "~" + sDbTable + "~" + sGUID);
                EventItem.Add("start", daStart);
                EventItem.Add("end", daEnd);
                EventItem.Add("title", sItemName);
                EventItem.Add("textColor", "#000000");
                EventItem.Add("backgroundColor", sHexColor);
                EventItem.Add("borderColor", sHexColor);
                EventItem.Add("iconbase64url", sItemImageBase64);
                EventItem.Add("classNames", "searchableitem");

                EventsList.Add(EventItem);
            }
        }
        /// <summary>
        /// Adds two events per holiday row with the same id, dates and title: an all-day background
        /// band and a normal foreground event. A null HolidayDataTable or one with no rows adds
        /// nothing. Unlike BuildCalendarItems, the table in the id comes from the row's COL_DBTABLE
        /// value.
        /// </summary>
        protected void BuildHolidayItems()
        {
            GlobalVars cGlobalVars = SessionData.GetStGlobalVarsFromSession();
            if (HolidayDataTable == null)
            {
                return;
            }
            if (HolidayDataTable.Rows == null)
            {
                return;
            }
            if (HolidayDataTable.Rows.Count == 0)
            {
                return;
            }
            Image DefaultImage = Images.GetImageStatic(Images.RECORD_HOLIDAY_ENABLED);
            // Fallback table name for holiday rows whose COL_DBTABLE value is empty; this reads
            // Recordset, so Recordset must be non-null here.
            string sDbTable = Recordset.sDbTable;
            foreach (DataRow row in HolidayDataTable.Rows)
            {
                string sGUID = row["GUID"].ToString();
                string sItemName = row[BaseDataSet.COL_CALN_ITEMNAME].ToString();
                string sItemStart = row[BaseDataSet.COL_CALN_ITEMSTART].ToString();
                string sItemEnd = row[BaseDataSet.COL_CALN_ITEMEND].ToString();
                string sItemHours = row[BaseDataSet.COL_CALN_ITEMHOURS].ToString();
                string sItemEmpl = row[BaseDataSet.COL_CALN_ITEMEMPL].ToString();
                string sItemImage = row[BaseDataSet.COL_CALN_ITEMIMAGE].ToString();
                string sItemColor = row[BaseDataSet.COL_CALN_ITEMCOLOR].ToString();
                string sItemExtra = row[BaseDataSet.COL_CALN_ITEMEXTRA].ToString();
                string sItemToolTip = row[BaseDataSet.COL_CALN_ITEMTOOLTIP].ToString();
                string sItemTable = row[BaseDataSet.COL_DBTABLE].ToString();
                if (string.IsNullOrEmpty(sItemTable))
                {
                    sItemTable = sDbTable;
                }

                // The same per-date fallback as calendar items: today at 08:00 and 17:00 when the
                // text is not a valid date.
                DateTime daStart = DateTime.Now.Date + new TimeSpan(0, 8, 0, 0);   // default start time 8:00:00
                DateTime daEnd = DateTime.Now.Date + new TimeSpan(0, 17, 0, 0);   // default end time 17:00:00
                if (Globals.IsValidDate(sItemStart))
                {
                    daStart = Globals.StringToDateTime(sItemStart);
                }
                if (Globals.IsValidDate(sItemEnd))
                {
                    daEnd = Globals.StringToDateTime(sItemEnd);
                }

                // add background event
                Color cColor = Color.LightYellow;
                if (!string.IsNullOrEmpty(sItemColor) && sItemColor != "0")
                {
                    cColor = Globals.StringToColor(sItemColor, Color.LightYellow);
                }

                Image ItemImage = (new BaseDataSet(cGlobalVars)).GetImage(sItemImage);
                if (ItemImage == null)
                {
                    ItemImage = DefaultImage;
                }

                string ItemTable = sDbTable;
                BaseDataSet cNewRecordset = (new BaseDataSet(cGlobalVars)).GetRecordSetFromDataRow(row);  

                // background job item
                Dictionary<string, object> EventItem = new Dictionary<string, object>();
                // The background and foreground events share this id, so both point to the same
                // holiday record.
                EventItem.Add("id", ContentType + "~" + sItemTable + "~" + sGUID);
                EventItem.Add("start", daStart);
                EventItem.Add("end", daEnd);
                EventItem.Add("title", sItemName);
                // allDay with display "background" makes this copy a whole-day red band behind the
                // other events, rather than a normal event block.
                EventItem.Add("allDay", true);
                EventItem.Add("display", "background");
                EventItem.Add("backgroundColor", "red");
                EventItem.Add("classNames", "searchableitem");
                EventsList.Add(EventItem);

                // foreground log item
                EventItem = new Dictionary<string, object>();
                EventItem.Add("id", ContentType + "~" + sItemTable + "~" + sGUID);
                EventItem.Add("start", daStart);
                EventItem.Add("end", daEnd);
                EventItem.Add("title", sItemName);
                EventItem.Add("classNames", "searchableitem");
                EventsList.Add(EventItem);
            }
        }
        /// <summary>
        /// Asks HomeController for options matching ContentType. If the result is not a
        /// RecordsetCalendarDisplayOptions, the as-cast yields null and a session default is used
        /// instead.
        /// </summary>
        protected void BuildDisplayOptions()
        {
            GlobalVars cGlobalVars = SessionData.GetStGlobalVarsFromSession();
            DisplayOptions = HomeController.CreateDisplayOptionsFromContentType(ContentType, FilterJsonString, SettingsJsonString) as RecordsetCalendarDisplayOptions;
            if (DisplayOptions == null)
            {
                DisplayOptions = new RecordsetCalendarDisplayOptions(cGlobalVars);
            }
            // Filter and settings JSON are applied to whichever options object was chosen, after
            // the fallback.
            DisplayOptions.BuildFilterFromJsonString(FilterJsonString);
            DisplayOptions.BuildPropertiesFromJsonString(SettingsJsonString);
        }
    }
}
