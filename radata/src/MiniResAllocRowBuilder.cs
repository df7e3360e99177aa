using System;
using System.Data;
using System.Collections;
using System.Drawing;
using System.Text.Json;
using cysafen;

namespace radata
{
	/// <summary>
	/// Builds the "Team Capacity" virtual header row for a timegrid page. The row is a frozen,
	/// pinned row whose resource allocation cell carries a JSON payload of weekly bars.
	/// Pure server helpers plus one DataTable mutation (InsertRow).
	/// </summary>
	public static class MiniResAllocRowBuilder
	{
		private const int HORIZON_WEEKS = 8;
		private const int MAX_BARS = 8;
		private const int MAX_PROJECTS = 5;

		public static bool IsEnabled(RecordsetGridDisplayOptions DisplayOptions)
		{
			return DisplayOptions != null && DisplayOptions.MiniResAllocPosition != 0; // MiniResAllocPositionConverter: 0 No, 1 Top, 2 Bottom
		}

		private static bool IsSpecificUserSelected(RecordsetGridDisplayOptions DisplayOptions, GlobalVars GlobalVars)
		{
			string userId = DisplayOptions.GetFilterValue("Users");
			if (string.IsNullOrEmpty(userId) || userId == "All users")
				return false;
			UserSet users = new UserSet(GlobalVars);
			if (users.QueryById(userId) != 1)
				return false;
			// A user id that resolves to a workgroup counts as no specific person, so the project
			// rule decides instead.
			return !Globals.StringToBool(users.GetValue("Workgroup")); // not a workgroup = a specific user
		}

		/// <summary>True when the selected filter supports real rendering (one person, or 1..MAX_PROJECTS projects).</summary>
		public static bool CanRenderData(RecordsetGridDisplayOptions DisplayOptions, GlobalVars GlobalVars)
		{
			if (!IsEnabled(DisplayOptions))
				return false;
			if (IsSpecificUserSelected(DisplayOptions, GlobalVars))
				return true;
			ArrayList selectedProjects = DisplayOptions.GetSelectedProjects();
			return selectedProjects != null && selectedProjects.Count >= 1 && selectedProjects.Count <= MAX_PROJECTS;
		}

		/// <summary>
		/// Human-readable reason the row cannot show data, or "" when it can.
		/// </summary>
		public static string BuildGuidanceMessage(RecordsetGridDisplayOptions DisplayOptions, GlobalVars GlobalVars)
		{
			// Empty text means the row can show data; the null check below only matters when the
			// display options are null.
			if (CanRenderData(DisplayOptions, GlobalVars))
				return "";
			if (DisplayOptions == null)
				return "";
			ArrayList selectedProjects = DisplayOptions.GetSelectedProjects();
			int nProjectCount = selectedProjects != null ? selectedProjects.Count : 0;
			// Too many projects gets its own wording with the actual count, e.g. 7 selected reads
			// "you have 7".
			if (nProjectCount > MAX_PROJECTS)
				return "Team Capacity needs up to " + MAX_PROJECTS.ToString()
					+ " projects (you have " + nProjectCount.ToString()
					+ ") or one specific person selected. Narrow the filter to see it.";
			return "Filter this page to up to " + MAX_PROJECTS.ToString()
				+ " projects, or one specific person, to see Team Capacity.";
		}

		/// <summary>
		/// Inserts the virtual row into GridDataTable at the configured position (top or bottom),
		/// unless the row is already there. Safe to call with a null or empty grid table (no-op).
		/// </summary>
		public static void InsertRow(DataTable GridDataTable, RecordsetGridDisplayOptions DisplayOptions, GlobalVars GlobalVars)
		{
			if (GridDataTable == null || GridDataTable.Rows.Count == 0)
				return;
			if (!IsEnabled(DisplayOptions))
				return;
			bool bTopmost = DisplayOptions.MiniResAllocPosition == 1; // Top
			// Only the row at the configured edge is checked, so a repeat call on the same table
			// sees its own earlier row there and adds nothing.
			DataRow EdgeRow = GridDataTable.Rows[bTopmost ? 0 : GridDataTable.Rows.Count - 1];
			if (EdgeRow["GUID"].ToString() == BaseDataSet.ROW_GUID_MINIRESALLOC)
				return;
			if (GridDataTable.Columns[BaseDataSet.COL_RESALLOC] == null)
				GridDataTable.Columns.Add(BaseDataSet.COL_RESALLOC);
			if (GridDataTable.Columns[BaseDataSet.COL_RESALLOCMSG] == null)
				GridDataTable.Columns.Add(BaseDataSet.COL_RESALLOCMSG);
			if (GridDataTable.Columns[BaseDataSet.COL_FROZENROWTYPE] == null)
				GridDataTable.Columns.Add(BaseDataSet.COL_FROZENROWTYPE);

			// The payload is only built when the filter is narrow enough; otherwise the row still
			// appears, carrying an empty bar list and the guidance text instead.
			string sPayloadJson = CanRenderData(DisplayOptions, GlobalVars) ? BuildPayloadJson(DisplayOptions, GlobalVars) : "[]";
			string sGuidanceMessage = BuildGuidanceMessage(DisplayOptions, GlobalVars);

			DataRow row = GridDataTable.NewRow();
			// The row is placed in the table before its fields are set, so each field is written
			// on a row the table already holds.
			if (bTopmost)
				GridDataTable.Rows.InsertAt(row, 0);
			else
				GridDataTable.Rows.Add(row);

			row["Name"] = "Team Capacity";
			// Hierarchy and level name both take the display name, and level GUID takes the row
			// GUID, so the row reads as a level-0 group of its own.
			row[BaseDataSet.COL_HIERARCHY] = row["Name"].ToString();
			row["GUID"] = BaseDataSet.ROW_GUID_MINIRESALLOC;
			row[BaseDataSet.COL_GROUP] = true;
			row[BaseDataSet.COL_LEVEL] = 0;
			row[BaseDataSet.COL_LEVELNAME] = row["Name"].ToString();
			row[BaseDataSet.COL_LEVELGUID] = row["GUID"].ToString();
			row[BaseDataSet.COL_FROZENROW] = true;
			row[BaseDataSet.COL_FROZENROWTYPE] = "miniresalloc";
			row[BaseDataSet.COL_ROWRESIZABLE] = true;
			// Height range for the resizable row, 120 to 400.
			row[BaseDataSet.COL_ROWMINHEIGHT] = 120;
			row[BaseDataSet.COL_ROWMAXHEIGHT] = 400;
			row[BaseDataSet.COL_RESALLOC] = sPayloadJson;
			row[BaseDataSet.COL_RESALLOCMSG] = sGuidanceMessage;
		}

		/// <summary>
		/// Queries weekly allocation for the selected user and projects over the horizon and
		/// returns up to MAX_BARS bars as JSON, or "[]" when the query fails.
		/// </summary>
		public static string BuildPayloadJson(RecordsetGridDisplayOptions DisplayOptions, GlobalVars GlobalVars)
		{
			try {
				RaData allocData = new RaData(GlobalVars);
				allocData.nViewType = RaData.VIEWTYPE.RESALLOCBAR;
				string userId = DisplayOptions.GetFilterValue("Users");
				// With no user filter, admins see the top-level group and everyone else sees only
				// themselves.
				if (!string.IsNullOrEmpty(userId) && userId != "All users") {
					allocData.sSelectedUserId = userId;
				} else if (GlobalVars.UserLogin.bAdmin) {
					allocData.sSelectedUserId = new UserSet(GlobalVars).QueryTopLevelGroup();
				} else {
					allocData.sSelectedUserId = GlobalVars.UserLogin.sUserId;
				}
				allocData.SelectedProjectIds = DisplayOptions.GetSelectedProjects();
				allocData.QueryStart = DateTime.Now.Date;
				// Eight weeks from today's midnight, e.g. a start on the 1st gives an end 56 days
				// later.
				allocData.QueryEnd = allocData.QueryStart.AddDays(HORIZON_WEEKS * 7.0);
				allocData.nTimePeriod = RaData.TIMEPERIOD.WEEK;
				allocData.bIncludeBeforeValue = false;
				allocData.bIncludeAfterValue = false;
				allocData.Query();

				string sResourceLabel = new UserSet(GlobalVars).GetUserName(allocData.sSelectedUserId);
				string sTimePeriodLabel = "Weeks";

				ArrayList barTokens = new ArrayList();
				DataTable results = allocData.TableResults;
				if (results != null) {
					foreach (DataRow rowIter in results.Rows) {
						TimePeriod tp = rowIter[allocData.TimePeriodColm] as TimePeriod;
						// Before and after buckets are skipped; with both flags off they should
						// not appear, but the check keeps them out of the bar count.
						if (tp == null || tp.bBefore || tp.bAfter)
							continue;
						if (barTokens.Count >= MAX_BARS)
							break;

						string allocatedStr = rowIter[allocData.YValueMembers].ToString();
						double allocated = Globals.StringToDouble(allocatedStr);
						string colorStr = rowIter[allocData.BarColorColm].ToString();
						int argbLong = Globals.StringToLong(colorStr);
						Color c = Color.FromArgb(argbLong);
						// Rounded to the nearest whole percent, e.g. 30.5 of 40 hours gives 76.25
						// + 0.5, truncated to 76; zero capacity gives 0 rather than dividing by
						// zero.
						int pct = tp.dNominalValue > 0 ? (int)((allocated * 100.0 / tp.dNominalValue) + 0.5) : 0;
						// Marks the week containing the current moment; the end date is exclusive.
						bool isCurrent = DateTime.Now >= tp.StartDate && DateTime.Now < tp.EndDate;

						// Collect the GUIDs of the tasks that contribute to this bar.
						string recordIds = "";
						ArrayList barTasks = rowIter[allocData.BarTasksColm] as ArrayList;
						if (barTasks != null) {
							foreach (TaskContribution ti in barTasks) {
								if (!string.IsNullOrEmpty(recordIds))
									recordIds += ",";
								recordIds += ti.sGuid;
							}
						}

						MiniResAllocBar bar = new MiniResAllocBar();
						bar.ResourceLabel = sResourceLabel;
						bar.TimePeriodLabel = sTimePeriodLabel;
						bar.Label = rowIter[allocData.XValueMember].ToString();
						bar.AllocatedHours = allocated.ToString("F1");
						bar.CapacityHours = tp.dNominalValue.ToString("F1");
						bar.PercentAllocated = pct.ToString();
						// Alpha is dropped, so the bar colour is always opaque.
						bar.Color = "rgb(" + c.R.ToString() + ", " + c.G.ToString() + ", " + c.B.ToString() + ")";
						bar.Tooltip = rowIter[allocData.ToolTipColm].ToString();
						bar.IsCurrent = isCurrent ? "true" : "false";
						bar.RecordIds = recordIds;
						barTokens.Add(bar);
					}
				}

				return cysafen.Globals.ToJson(barTokens);
			}
			catch (Exception) {
				return "[]";
			}
		}
	}
}
