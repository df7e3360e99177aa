/*
 * Gathers what a task-link dialog displays. For one task it can collect its name, start date,
 * predecessor and successor names, and HTML tables of its links. For a single
 * predecessor-to-successor link it can collect the link type, the lag and the type choices.
 * Callers set the id fields first and then call BuildLinkDetails or BuildLinkType. Each of these
 * reloads GlobalVars from the session and reads task sets through BaseDataSet. When the main task
 * can't be loaded, the label fields get fallback text instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using FenmeNex_Web.Models;
using cysafen;
using System.Data;

namespace FenmeNex_Web.Models
{
    public class ModelDialogTaskLinkDetails
    {
        public List<TreeListItem> LinkTypes { get; set; }

        public string sProjectTaskId;
        public string sProjectTaskPredecessorId;
        public string sProjectTaskSuccessorId;

        public string sProjectTaskNameLabel = "";
        public string sProjectTaskStartLabel = "";
        public string sPredecessorNameLabel = "";
        public string sSuccessorNameLabel = "";

        public string sPredecessors = "";
        public string sSuccessors = "";

        public string sPredecessorsTableHtml = "";
        public string sSuccessorsTableHtml = "";

        /// <summary>
        /// Starts as "FS" and is reset to "FS" when the link lookup yields an empty type; if
        /// BuildLinkType returns early, it keeps whatever value it already had.
        /// </summary>
        public string sLinkType = "FS";
        public string sLagCalendarDays = "";

        /// <summary>
        /// Loaded from the session at the start of each Build method rather than in a constructor,
        /// so it is null until one of them runs.
        /// </summary>
        GlobalVars GlobalVars;

        public ProjectTaskSet ProjectTaskSet;
        public ProjectTaskSet PredecessorTaskSet;
        public ProjectTaskSet SuccessorTaskSet;

        public DataTable PredecessorsDataTable;
        public DataTable SuccessorsDataTable;

        /// <summary>
        /// Needs sProjectTaskId set beforehand; fills the labels and both link tables for that
        /// task.
        /// </summary>
        public void BuildLinkDetails()
        {
            GlobalVars = SessionData.GetStGlobalVarsFromSession();

            ProjectTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(
                sProjectTaskId, true);

            // On an unknown task both data tables stay null and both table HTML strings stay
            // empty, so the view gets only the fallback labels.
            if (ProjectTaskSet == null)
            {
                sProjectTaskNameLabel = "Unknown task: " + sProjectTaskId;
                sPredecessors = "No predecessors";
                sSuccessors = "No successors";
                sSuccessors = "No successors";
                sProjectTaskStartLabel = "No Start Date";
                return;
            }

            // An empty start date becomes "No Start Date" and is then embedded in the name label,
            // e.g. "Design (No Start Date)".
            sProjectTaskStartLabel = ProjectTaskSet.GetStartDateAsString();

            if (String.IsNullOrEmpty(sProjectTaskStartLabel))
            {
                sProjectTaskStartLabel = "No Start Date";
            }

            sProjectTaskNameLabel = ProjectTaskSet.GetName() + " (" + sProjectTaskStartLabel + ")";

            sPredecessors = ProjectTaskSet.GetPredecessorNames();
            sSuccessors = ProjectTaskSet.GetSuccessorNames();

            if (String.IsNullOrEmpty(sPredecessors))
                sPredecessors = "No predecessors";

            if (String.IsNullOrEmpty(sSuccessors))
                sSuccessors = "No successors";

            // The first argument picks the direction: true reads predecessor links and false reads
            // successor links; the other three flags are the same in both calls.
            PredecessorsDataTable = ProjectTaskSet.GetLinksDataTable(
                true, true, true, true);

            SuccessorsDataTable = ProjectTaskSet.GetLinksDataTable(
                false, true, true, true);

            // The bool passed here also decides the order of the two ids in each row's onclick
            // call.
            sPredecessorsTableHtml = BuildLinkGridHtml(PredecessorsDataTable, true);
            sSuccessorsTableHtml = BuildLinkGridHtml(SuccessorsDataTable, false);
        }

        /// <summary>
        /// Reads the link between sProjectTaskPredecessorId and sProjectTaskSuccessorId and needs
        /// sProjectTaskId set as well. The name labels start as "[Unknown]" and get real names only
        /// when all three tasks load. Any failed lookup returns early and leaves sLinkType,
        /// sLagCalendarDays and LinkTypes untouched.
        /// </summary>
        public void BuildLinkType()
        {
            sPredecessorNameLabel = "[Unknown]";
            sSuccessorNameLabel = "[Unknown]";

            GlobalVars = SessionData.GetStGlobalVarsFromSession();

            ProjectTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(
                sProjectTaskId, true);

            if (ProjectTaskSet == null)
            {
                sProjectTaskNameLabel = "Unknown task: " + sProjectTaskId;
                sPredecessors = "No predecessors";
                sSuccessors = "No successors";
                return;
            }

            PredecessorTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(
                sProjectTaskPredecessorId, true);

            if (PredecessorTaskSet == null)
                return;

            SuccessorTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(
                sProjectTaskSuccessorId, true);

            if (SuccessorTaskSet == null)
                return;

            sPredecessorNameLabel = PredecessorTaskSet.GetName();
            sSuccessorNameLabel = SuccessorTaskSet.GetName();

            // Starts at 0, so the lag text reads "0" if the lookup doesn't set it.
            double LagCalendarDays = 0;

            PredecessorTaskSet.GetSuccessorLinkType(SuccessorTaskSet,
                ref sLinkType, ref LagCalendarDays);

            if (String.IsNullOrEmpty(sLinkType))
                sLinkType = "FS";

            // double.ToString uses the current culture, so a lag of 1.5 may render as "1,5".
            sLagCalendarDays = LagCalendarDays.ToString();

            LinkTypes = PredecessorTaskSet.GetLinkTypeChoices();
        }

        /// <summary>
        /// Renders a links table as HTML, with one header cell per column and one body row per data
        /// row. Each column's width, alignment, title hiding and click handler come from its
        /// extended properties. Every row needs a "GUID" column, otherwise row["GUID"] throws.
        /// </summary>
        protected string BuildLinkGridHtml(DataTable LinksDataTable, bool bPredecessors)
        {
            string sHtml = "";

            sHtml += "<table style=\"width:100%; \">\r\n";

            sHtml += "    <thead>\r\n";
            sHtml += "        <tr>\r\n";

            // Each cell is inline-block with a percentage width from "WidthPercent", so these
            // properties, not the table layout, size the columns.
            foreach (DataColumn col in LinksDataTable.Columns)
            {
                double flWidthPercent = BaseDataSet.GetDataColumnExtendedPropertyAsDouble(col, "WidthPercent");
                bool bHideTitle = BaseDataSet.GetDataColumnExtendedPropertyAsBool(col, "HideTitle");
                    
                string sColTitle = col.ColumnName;

                // A hidden title keeps the header cell and its width but shows a non-breaking
                // space, so the header stays aligned with the body cells.
                if (bHideTitle)
                    sColTitle = "&nbsp;";
              
                sHtml += "            <th nowrap style=\"width:" + flWidthPercent.ToString() + 
                    "%; overflow:hidden; display: inline-block; background-color:lightgray;\">" +
                    sColTitle + "</th>\r\n";
            }
            
            sHtml += "        </tr>\r\n";
            sHtml += "    </thead>\r\n";
            sHtml += "    <tbody>\r\n";

            foreach (DataRow row in LinksDataTable.Rows)
            {
                sHtml += "        <tr>\r\n";

                foreach (DataColumn col in LinksDataTable.Columns)
                {
                    double flWidthPercent = BaseDataSet.GetDataColumnExtendedPropertyAsDouble(col, "WidthPercent");
                    string sTextAlign = BaseDataSet.GetDataColumnExtendedPropertyAsString(col, "text-align");
                    string sOnClick = BaseDataSet.GetDataColumnExtendedPropertyAsString(col, "onclick");
                    string sGuid = row["GUID"].ToString();

                    // Predecessor rows put the linked task's GUID first and the current task
                    // second; successor rows flip this, so the handler gets (predecessor,
                    // successor). Example: on task T, predecessor A gives ('1', 'A', 'T') and
                    // successor B gives ('0', 'T', 'B').
                    string sRecordId1 = EncodeScriptArgument(bPredecessors ? sGuid : sProjectTaskId);
                    string sRecordId2 = EncodeScriptArgument(bPredecessors ? sProjectTaskId : sGuid); 

                    if (String.IsNullOrEmpty(sTextAlign))
                        sTextAlign = "left";

                    // Only columns with an "onclick" property get a handler; the named function
                    // receives the direction flag "1" or "0" and the two encoded ids.
                    if (!String.IsNullOrEmpty(sOnClick))
                        sOnClick = "onclick=\"" + sOnClick + "('" + 
                            (bPredecessors ? "1" : "0") + 
                            "', '" + sRecordId1 + "', '" + sRecordId2 + "')\"";

                    // Text is HTML-encoded; an image column then replaces it with an img tag
                    // holding a base64 data URL.
                    string sValue = HttpUtility.HtmlEncode(row[col].ToString());
                    
                    if (col.DataType == typeof(System.Drawing.Image))
                    {
                        string sBase64Url = Images.GetBase64UrlString(row[col] as System.Drawing.Image);
                        sValue = "<img src=\"" + sBase64Url + "\">";
                    }

                    sHtml += "            <td nowrap style=\"width:" + flWidthPercent.ToString() +
                        "%; text-align: " + sTextAlign +
                        "; overflow:hidden; display: inline-block;\"" + sOnClick + ">" + 
                        sValue + "</td>\r\n";
                }

                sHtml += "        </tr>\r\n";
            }

            sHtml += "    </tbody>\r\n";
            sHtml += "</table>\r\n";

            return sHtml;
        }

        /// <summary>
        /// The value is first encoded as a JavaScript string, for the single-quoted script
        /// argument, and then HTML-attribute encoded, for the double-quoted onclick attribute. This
        /// order matches the nesting, with the script string inside the attribute. A null value
        /// becomes an empty string.
        /// </summary>
        private static string EncodeScriptArgument(string sValue)
        {
            return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(sValue ?? ""));
        }
    }
}
