using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace cysafen
{
	public partial class ProjectTaskSet: BaseDataSet 
	{
		public static void UnlinkAllTasks(List<BaseDataSet> Records)
		{
			// A null or empty list is a no-op. Records that are not ProjectTaskSet are skipped in
			// both loops.
			if (Records == null || Records.Count == 0) { return; }

			// Every ordered pair is passed to UnlinkTasks, including each task paired with itself.
			// A list of n tasks makes n*n calls, so 10 tasks make 100 unlink and reload rounds.
			for (Int32 i = 0; i < Records.Count; i++)
			{
				ProjectTaskSet Task1 = Records[i] as ProjectTaskSet;
				if (Task1 != null)
				{
					// Remove any existing links
					for (Int32 j = 0; j < Records.Count; j++)
					{
						ProjectTaskSet Task2 = Records[j] as ProjectTaskSet;
						if (Task2 != null)
						{
							UnlinkTasks(Task1, Task2);
							// This is required to keep items in the List + Database in sync
							Task1 = new ProjectTaskSet(Task1.GlobalVars).GetProjectTaskSet(Task1.GetGUID(), true);
							Task2 = new ProjectTaskSet(Task1.GlobalVars).GetProjectTaskSet(Task2.GetGUID(), true);
							// Writing the reloaded objects back means callers holding the list see
							// the unlinked state once the method returns.
							Records[i] = Task1;
							Records[j] = Task2;
						}
					}
				}
			}
		}

		public static void ClearAllLinks(List<BaseDataSet> Records)
		{
			if (Records == null || Records.Count == 0) return;
			for (Int32 i = 0; i < Records.Count; i++)
			{
				ProjectTaskSet Task = Records[i] as ProjectTaskSet;
				if (Task != null)
				{
					// Each task clears its own links. The list is not reloaded here, unlike in
					// UnlinkAllTasks.
					Task.ClearAllLinks(true, true);
				}
			}
		}

		/// <summary>
		/// Returns a list of all successor IDs to this task, recursively
		/// </summary>
		/// <returns></returns>
		public List<String> GetDeepSuccessorIds()
		{
			List<String> Results = new List<String>();
			// The visited set compares GUIDs case-insensitively. It stops the walk on cycles and
			// keeps a task reached along two paths from being listed twice.
			HashSet<String> visited = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
			Queue<List<String>> queue = new Queue<List<String>>();

			// The walk starts from the direct successors, so this task appears in the result only
			// if a cycle leads back to it. Results come out breadth-first: direct successors
			// first, then their successors.
			queue.Enqueue(GetSuccessorIds());

			while (queue.Count > 0)
			{
				List<String> successorGuids = queue.Dequeue();
				foreach (String sSuccessorGuid in successorGuids)
				{
					if (!String.IsNullOrEmpty(sSuccessorGuid) && visited.Add(sSuccessorGuid))
					{
						Results.Add(sSuccessorGuid);
						// A GUID that no longer loads is still reported, but nothing beyond it is
						// followed.
						ProjectTaskSet Successor = GetProjectTaskSet(sSuccessorGuid, false);
						if (Successor != null)
						{
							queue.Enqueue(Successor.GetSuccessorIds());
						}
					}
				}
			}
			return Results;
		}

		/// <summary>
		/// Determines if the given SuccessorID (a GUID) is a successor of ours
		/// </summary>
		/// <param name="sSuccessorId"></param>
		/// <returns></returns>
		public bool IsDeepSuccessor(String sSuccessorId)
		{
			List<String> Successors = GetDeepSuccessorIds();
			return (Successors.IndexOf(sSuccessorId) >= 0);
		}

		// <summary>
		/// Validator: Determines if this task can safely add sAddSuccessorId as a successor, without
		/// creating a circular reference.
		/// </summary>
		/// <param name="sAddSuccessorId"></param>
		/// <param name="sReason">If the task cannot be added, then sReason contains the reason why</param>
		/// <returns></returns>
		public Boolean CanAddSuccessor(String sAddSuccessorId, out String sReason)
		{
			// On success sReason stays empty. It is set only on the false paths.
			sReason = "";

			// The addsuccessor task must exist
			ProjectTaskSet AddSuccessor = GetProjectTaskSet(sAddSuccessorId, false);
			if (AddSuccessor == null)
			{
				sReason = "The task does not exist in the database.";
				return false;
			}

			// The tasks cannot be the same
			if (String.Compare(sAddSuccessorId, GetGUID(), true) == 0)
			{
				sReason = "The two tasks are the same. Choose a different one.";
				return false;
			}
			// Both directions are computed before either is reported. If both hold, the "is a
			// successor" message wins.
			Boolean bIsMeDeepSuccessorYou = IsDeepSuccessor(sAddSuccessorId);
			Boolean bIsYouDeepSuccessorMe = AddSuccessor.IsDeepSuccessor(GetGUID());
			if (bIsMeDeepSuccessorYou)
			{
				sReason = "\"" + AddSuccessor.GetName() + "\" is a successor to \"" + GetName() + "\".\r\n\r\nLinking these tasks would create a circular link.";
				return false;
			}
			if (bIsYouDeepSuccessorMe)
			{
				sReason = "\"" + AddSuccessor.GetName() + "\" is a predecessor to \"" + GetName() + "\".\r\n\r\nLinking these tasks would create a circular link.";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the Gantt object of this task as a JSON string
		/// </summary>
		/// <returns></returns>
		public string BuildGanttValuesJsonString()
		{
			string sName = GetName() ?? "";
			GanttObject g = GetGanttObject();
			return Globals.ToJson(g);
		}

		/// <summary>
		/// Returns this task's start date if it is later than 1/1/1970.
		/// If it is not, it returns the later of the project's start date or now.
		/// For display purposes only.
		/// </summary>
		/// <returns></returns>
		public DateTime GetGanttComputedStartDate()
		{
			DateTime StartDate = GetStartDate();
			DateTime ProjectStartDate = GetProjectStartDate();
			// The project start is used only when it lies in the future. Otherwise an unset start
			// (year < 1970, including the DateTime default of year 1) falls through to now.
			if (StartDate.Year < 1970 && ProjectStartDate > DateTime.Now)
			{
				StartDate = ProjectStartDate;
			}
			if (StartDate.Year < 1970)
			{
				StartDate = DateTime.Now;
			}
			return StartDate;
		}
		public string GetGanttComputedStartDateAsString()
		{
			DateTime Date = GetGanttComputedStartDate();
			if (Date.Year < 1970) { return ""; }
			return Date.ToShortDateString() + " " + Date.ToString("HH:mm:ss");
		}

		public DateTime GetGanttComputedFinishDate()
		{
			DateTime FinishDate = GetFinishDate();
			DateTime ProjectFinishDate = GetProjectFinishDate();
			// With no stored finish, the finish is the computed start plus calendar days. For
			// example, a start of 3 Mar 09:00 plus 2.5 days gives 5 Mar 21:00.
			if (FinishDate.Year < 1970)
			{
				double Days = GetCalendarDurationDays();
				FinishDate = GetGanttComputedStartDate().AddDays(Days);
			}
			if (FinishDate.Year < 1970)
			{
				FinishDate = DateTime.Now;
			}
			return FinishDate;
		}
		public string GetGanttComputedFinishDateAsString()
		{
			DateTime Date = GetGanttComputedFinishDate();
			if (Date.Year < 1970) { return ""; }
			return Date.ToShortDateString() + " " + Date.ToString("HH:mm:ss");
		}

		public GanttObject GetGanttObject(System.Drawing.Color BarColor = new System.Drawing.Color())
		{
			String sName = GetName();
			if (String.IsNullOrEmpty(sName))
			{
				sName = "[No name]";
			}
			String sColor = GetObjectColorAsStringBase();
			// The parameter defaults to a Color with R=G=B=0, so pure black counts as "no
			// override" and the task's own colour is kept.
			if (BarColor.R != 0 || BarColor.G != 0 || BarColor.B != 0)
			{
				sColor = Globals.ColorToHexString(BarColor);
			}
			String sSuccessorNames = GetSuccessorNames();
			String sPredecessorNames = GetPredecessorNames();
			Boolean bIsMilestone = IsMilestone();
			
			
			GanttObject g = new GanttObject();
			g.GUID = GetGUID();
			g.Name = sName;
			g.ParentName = GetProjectName();
			g.Hours = GetDurationAsString();
			g.CalendarDays = GetCalendarDurationDays().ToString("F2");
			g.Start = GetGanttComputedStartDateAsString();
			g.Finish = GetGanttComputedFinishDateAsString();
			g.Percent = GetPercentComplete().ToString();
			g.Summary = IsSummary() ? "true" : "false";
			g.Milestone = IsMilestone() ? "true" : "false";
			g.DbTable = sDbTable;
			g.Successors = GetValue("Successors");
			g.Predecessors = GetValue("Predecessors");
			g.PredecessorNames = sPredecessorNames;
			g.SuccessorNames = sSuccessorNames;
			g.HtmlColor = sColor;
			g.Lane = "0";
			// Milestones show only the start line. Finish and percent are left out.
			g.ToolTip = g.ParentName + "\r\n" + g.Name + "\r\n" + g.Hours + " hrs (" + g.CalendarDays + " calendar days)\r\n" +  
				g.Start + ((bIsMilestone) ? "" : "\r\n" + g.Finish + "\r\n" + g.Percent + "%");
			g.DataType = this.GetType().ToString();
			g.End = "";
			g.IsCriticalPath = IsCriticalPath() ? "true" : "false";
			g.TotalFloat = GetTotalFloat().ToString("F2");
			g.ResourceNames = GetValue("Usernames");
			if (bIsMilestone)
			{
				g.ToolTip = "Milestone\r\n" + g.ToolTip;
			}
			if (!String.IsNullOrEmpty(sPredecessorNames))
			{
				g.ToolTip += "\r\nPredecessors: " + sPredecessorNames;
			}
			if (!String.IsNullOrEmpty(sSuccessorNames))
			{
				g.ToolTip += "\r\nSuccessors: " + sSuccessorNames;
			}
			if (!String.IsNullOrEmpty(g.ResourceNames))
			{
				g.ToolTip += "\r\nResources: " + g.ResourceNames;
			}
			// Surface criticality + slack to users.
			Boolean bIsCritical = IsCriticalPath();
			Double dFloat = GetTotalFloat();
			// Criticality and float are shown only for ordinary tasks, never for milestones or
			// summaries.
			if (!bIsMilestone && !IsSummary())
			{
				if (bIsCritical)
				{
					g.ToolTip += "\r\nCritical path — any slip delays the project";
				}
				else if (dFloat > 0.001)
				{
					// Float is truncated, not rounded. 10.5 days shows "1 wk", 13.9 shows "1 wk",
					// 1.9 shows "1 day", and 0.5 shows "0 days", because the 0.001 threshold lets
					// fractions below one day through.
					String sFloatLabel = (dFloat >= 7)
						? ((Int32)(dFloat / 7)).ToString() + " wk"
						: ((Int32)dFloat).ToString() + " day" + ((Int32)dFloat == 1 ? "" : "s");
					g.ToolTip += "\r\nFloat: " + sFloatLabel + " (can slip without delaying project)";
				}
			}
			g.BaselineStart = GetBaselineStartDateAsString();
			g.BaselineFinish = GetBaselineFinishDateAsString();
			g.BaselineDuration = GetBaselineDurationAsString();
			// CRLF must be replaced first. Otherwise each pair would become "[CR][LF]" instead of
			// one "[CRLF]" token. The three replacements leave no raw line breaks in the tooltip.
			g.ToolTip = g.ToolTip.Replace("\r\n", "[CRLF]");
			g.ToolTip = g.ToolTip.Replace("\r", "[CR]");
			g.ToolTip = g.ToolTip.Replace("\n", "[LF]");
			GanttObject.NormalizeDates(g);
			return g;
		}

		/// <summary>
		/// Updates the given successor task
		/// </summary>
		/// <param name="sSuccessorId"></param>
		public void UpdateSuccessorDates(String sSuccessorId, Boolean bPropagate)
		{
			ArrayList UpdatedSucessors = new ArrayList();
			UpdateSuccessorDates(sSuccessorId, bPropagate, ref UpdatedSucessors);
		}
		public void UpdateSuccessorDates(String sSuccessorId, Boolean bPropagate, ref ArrayList UpdatedSucessors)
		{
			List<String> SuccessorIds = new List<String>() { sSuccessorId };
			new ProjectTaskSet(GlobalVars).UpdateSuccessorDates(SuccessorIds, bPropagate, ref UpdatedSucessors);
		}
		private void UpdateSuccessorDates(List<String> SuccessorIds, Boolean bPropagate, ref ArrayList UpdatedSucessors)
		{
			// Each of this task's successors gets updated
			Int32 SuccessorIdsCount = SuccessorIds.Count;
			for (Int32 i = 0; i < SuccessorIdsCount; i++)
			{
				String sSuccessorId = SuccessorIds[i];
				ProjectTaskSet Successor = new ProjectTaskSet(GlobalVars);
				// QueryById must return exactly 1. Any other count leaves that successor
				// untouched.
				if (Successor.QueryById(sSuccessorId) == 1)
				{
					// Update the successor task dates from its predecessors
					UpdateDatesFromPredecessors(Successor, true, ref UpdatedSucessors);
				}
			}
		}
		public void UpdateSuccessorDates()
		{
			ArrayList UpdatedSucessors = new ArrayList();
			UpdateSuccessorDatesFromPredecessor(this, true, ref UpdatedSucessors);
		}

		public void UpdateSuccessorDatesFromPredecessor(ProjectTaskSet Predecessor, Boolean bPropagate, ref ArrayList UpdatedSuccessors)
		{
			List<String> SuccessorIds = Predecessor.GetSuccessorIds();
			Int32 SuccessorIdsCount = SuccessorIds.Count;
			for (Int32 i = 0; i < SuccessorIdsCount; i++)
			{
				String sSuccessorId = SuccessorIds[i];
				// Each GUID is marked before its dates are updated. When propagation comes back to
				// it through another path or a loop, it is skipped, and the recursion ends.
				if (UpdatedSuccessors.IndexOf(sSuccessorId) < 0)
				{
					UpdatedSuccessors.Add(sSuccessorId);
					ProjectTaskSet Successor = GetProjectTaskSet(sSuccessorId, true);
					if (Successor != null)
					{
						// Update the successor task dates from our dates
						UpdateDatesFromPredecessors(Successor, bPropagate, ref UpdatedSuccessors);
					}
				}
			}
		}

		/// <summary>
		/// Updates any associated succesors (Successor) with my dates, if needed.
		/// </summary>
		/// <param name="Successor"></param>
		public void UpdateDatesFromPredecessors(ProjectTaskSet Successor, Boolean bPropagate, ref ArrayList UpdatedSuccessors)
		{
			String sName = GetName();
			DateTime MyFinishDate = GetFinishDate();
			String sSuccName = Successor.GetName();
			DateTime EarliestStart = new DateTime();
			DateTime LatestStart = new DateTime();
			DateTime EarliestFinish = new DateTime();	
			DateTime LatestFinish = new DateTime();
			Double LinkLagDays = 0;
			GetAllPredecessorDates(Successor, ref EarliestStart, ref LatestStart, ref EarliestFinish, ref LatestFinish, ref LinkLagDays);

			// Update this task's start dates
			if (LatestStart.Year > 1970 || EarliestStart.Year > 1970)
			{
				Boolean IsEarliest = true;
				// LatestStart comes from FS links and is the latest predecessor finish plus lag.
				// EarliestStart comes from SS/AL links and is the earliest lagged predecessor
				// start. When both are set, the earlier one wins. For example, FS gives 10 Mar and
				// SS gives 8 Mar, so 8 Mar is used with IsEarliest = false.
				DateTime dtNewStartDate = LatestStart;
				if (EarliestStart.Year > 1970)
				{
					if (EarliestStart < LatestStart || LatestStart.Year < 1970)
					{
						dtNewStartDate = EarliestStart;
						IsEarliest = false;
					}
				}
				if (Successor.UpdateSuccessorStartDate(dtNewStartDate, IsEarliest, ref UpdatedSuccessors))
				{
					Successor.Update();
					// The successor is reloaded after saving, so propagation reads the stored
					// dates and links rather than the in-memory copy.
					Successor = GetProjectTaskSet(Successor.GetGUID(), true);
					DateTime t2 = Successor.GetStartDate();
					DateTime t1 = Successor.GetFinishDate();
					if (bPropagate)
					{
						UpdateSuccessorDatesFromPredecessor(Successor, bPropagate, ref UpdatedSuccessors);
					}
				}
			}

			if (LatestFinish.Year > 1970 || EarliestFinish.Year > 1970)
			{
				Boolean IsEarliest = true;
				DateTime dtNewFinishDate = LatestFinish;
				// Same rule for finishes: LatestFinish comes from FF/AL links, EarliestFinish from
				// SF links, and when both are set the earlier date is used.
				if (EarliestFinish.Year > 1970)
				{
					if (EarliestFinish < LatestFinish || LatestFinish.Year < 1970)
					{
						dtNewFinishDate = EarliestFinish;
						IsEarliest = false;
					}
				}
				if (Successor.UpdateSuccessorFinishDate(dtNewFinishDate, IsEarliest))
				{
					Successor.Update();
					GetProjectTaskSet(Successor.GetGUID(), true);
					if (bPropagate)
					{
						UpdateSuccessorDatesFromPredecessor(Successor, bPropagate, ref UpdatedSuccessors);
					}
				}
			}

			// If all dates are linked, then the successor start/finish are synched to my start/finish
			if (Successor.HasPredecessors("AL"))
			{
				// We don't need to add LatestLinkLagDays here, since we compare LHS=RHS
				DateTime dtNewDueDate = GetDueDate();
				Successor.SetDueDateUpdate(dtNewDueDate);
				Successor.Update();
				GetProjectTaskSet(Successor.GetGUID(), true);
				if (bPropagate)
				{
					UpdateSuccessorDatesFromPredecessor(Successor, bPropagate, ref UpdatedSuccessors);
				}
			}
		}

		/// <summary>
		/// This returns four dates - Earliest Start, Latest Start, Earliest Finish and Latest Finish of all predecessor tasks,
		/// taking their link type into account.
		/// </summary>
		/// <param name="Successor"></param>
		/// <param name="EarliestStart"></param>
		/// <param name="LatestStart"></param>
		/// <param name="EarliestFinish"></param>
		/// <param name="LatestFinish"></param>
		public void GetAllPredecessorDates(ProjectTaskSet Successor, ref DateTime EarliestStart, ref DateTime LatestStart, ref DateTime EarliestFinish, 
			ref DateTime LatestFinish, ref Double dLongestLinkLagDays)
		{
			// All outputs are reset first. A default DateTime on return means no predecessor with
			// that link type exists.
			EarliestStart = new DateTime();
			LatestStart = new DateTime();
			EarliestFinish = new DateTime();
			LatestFinish = new DateTime();
			dLongestLinkLagDays = 0;
			List<String> PredecessorIds = Successor.GetPredecessorIds();
			Int32 PredecessorIdsCount = PredecessorIds.Count;
			for (Int32 i = 0; i < PredecessorIdsCount; i++)
			{
				String sPredecessorId = PredecessorIds[i];
				ProjectTaskSet Predecessor = new ProjectTaskSet(GlobalVars);
				Int32 iFound = Predecessor.QueryById(sPredecessorId);
				if (iFound != 0)
				{
					String sLinkType = "";
					Double dLinkLagDays = 0;
					Predecessor.GetSuccessorLinkType(Successor, ref sLinkType, ref dLinkLagDays);
					// One variable tracks both signs, so the result depends on order. Lags +2 then
					// -3 give -3, and -3 then +2 give 2. Lags of a single sign give the largest
					// positive or the most negative value.
					if (dLinkLagDays != 0)
					{
						if (dLinkLagDays > 0)
						{
							dLongestLinkLagDays = Math.Max(dLongestLinkLagDays, dLinkLagDays);
						}
						else if (dLinkLagDays < 0)
						{
							dLongestLinkLagDays = Math.Min(dLongestLinkLagDays, dLinkLagDays);
						}
					}
					// An empty link type is treated as FS.
					if (sLinkType == "FS" || sLinkType == "")
					{
						DateTime FinishDate = Predecessor.GetFinishDateWithLag(Successor);
						if (FinishDate > LatestStart)
						{
							LatestStart = FinishDate;
						}
					}
					else if (sLinkType == "SS" || sLinkType == "AL")
					{
						DateTime PredecessorStart = Predecessor.GetStartDate();
						// AL ignores the lag. SS adds the lag in calendar terms and then snaps
						// forward to the next working hour.
						if (sLinkType != "AL") { PredecessorStart = Predecessor.AddCalendarDuration(PredecessorStart, dLinkLagDays); }
						Predecessor.SkipToNextWorkingHour(ref PredecessorStart, true);
						if (PredecessorStart < EarliestStart || EarliestStart.Year < 1970)
						{
							EarliestStart = PredecessorStart;
						}
					}
					// This is a separate if, not else-if. An AL link therefore feeds both the
					// start bounds above and the finish bounds here.
					if (sLinkType == "FF" || sLinkType == "AL")
					{
						DateTime LF = Predecessor.GetFinishDateWithLag(Successor);
						if (LF > LatestFinish)
						{
							LatestFinish = LF;
						}
					}
					else if (sLinkType == "SF")
					{
						DateTime EF = Predecessor.GetStartDate();
						EF = Predecessor.AddCalendarDuration(EF, dLinkLagDays);
						Predecessor.SkipToNextWorkingHour(ref EF, true);
						if (EF < EarliestFinish || EarliestFinish.Year < 1970)
						{
							EarliestFinish = EF;
						}
					}
				}
			}
		}

		/// <summary>
		/// This returns four dates - Earliest Start, Latest Start, Earliest Finish and Latest Finish of all successor tasks,
		/// taking their link type into account.
		/// </summary>
		/// <param name="Predecessor"></param>
		/// <param name="EarliestStart"></param>
		/// <param name="LatestStart"></param>
		/// <param name="EarliestFinish"></param>
		/// <param name="LatestFinish"></param>
		public void GetAllSuccessorDates(ProjectTaskSet Predecessor, ref DateTime EarliestStart, ref DateTime LatestStart, ref DateTime EarliestFinish, 
			ref DateTime LatestFinish, ref Double dLongestLinkLagDays)
		{
			string pn = Predecessor.GetName();
			EarliestStart = new DateTime();
			LatestStart = new DateTime();
			EarliestFinish = new DateTime();
			LatestFinish = new DateTime();
			dLongestLinkLagDays = 0;
			List<String> SuccessorIds = Predecessor.GetSuccessorIds();
			Int32 SuccessorIdsCount = SuccessorIds.Count;
			for (Int32 i = 0; i < SuccessorIdsCount; i++)
			{
				String sSuccessorId = SuccessorIds[i];
				ProjectTaskSet Successor = new ProjectTaskSet(GlobalVars);
				Int32 iFound = Successor.QueryById(sSuccessorId);
				if (iFound != 0)
				{
					string sn = Successor.GetName();
					String sLinkType = "";
					Double dLinkLagDays = 0;
					Predecessor.GetSuccessorLinkType(Successor, ref sLinkType, ref dLinkLagDays);
					if (dLinkLagDays != 0)
					{
						if (dLinkLagDays > 0)
						{
							dLongestLinkLagDays = Math.Max(dLongestLinkLagDays, dLinkLagDays);
						}
						else if (dLinkLagDays < 0)
						{
							dLongestLinkLagDays = Math.Min(dLongestLinkLagDays, dLinkLagDays);
						}
					}
					// Seen from the predecessor side, an FS successor's start caps how late the
					// predecessor may finish. The earliest such start is kept.
					if (sLinkType == "FS" || sLinkType == "")
					{
						DateTime SuccStart = Successor.GetStartDate();
						if (SuccStart < EarliestFinish || EarliestFinish.Year < 1970)
						{
							EarliestFinish = SuccStart;
						}
					}
					else if (sLinkType == "SS" || sLinkType== "AL")
					{
						DateTime SuccStart = Successor.GetStartDate();
						if (SuccStart < EarliestStart || EarliestStart.Year < 1970)
						{
							EarliestStart = SuccStart;
						}
					}
					// Unlike the predecessor side, AL feeds only the start bound here, not the
					// finish bounds.
					if (sLinkType == "FF")
					{
						DateTime SuccFinish = Successor.GetFinishDateWithLag(Predecessor);
						if (SuccFinish > LatestFinish)
						{
							LatestFinish = SuccFinish;
						}
					}
					else if (sLinkType == "SF")
					{
						DateTime SuccFinish = Successor.GetFinishDateWithLag(Predecessor);
						if (SuccFinish < LatestStart || LatestStart.Year < 1970)
						{
							LatestStart = SuccFinish;
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses its own visited list, separate from any successor propagation.
		/// </summary>
		public void UpdatePredecessorDates()
		{
			ArrayList UpdatedPredecessors = new ArrayList();
			UpdatePredecessorDatesFromSuccessor(this, true, ref UpdatedPredecessors);
		}

		/// <summary>
		/// Updates one predecessor from us
		/// </summary>
		/// <param name="sPredecessorId"></param>
		public void UpdatePredecessorDates(String sPredecessorId, Boolean bPropagate)
		{
			ArrayList UpdatedPredecessors = new ArrayList();
			UpdatePredecessorDates(sPredecessorId, bPropagate, ref UpdatedPredecessors);
		}
		public void UpdatePredecessorDates(String sPredecessorId, Boolean bPropagate, ref ArrayList UpdatedSucessors)
		{
			ProjectTaskSet Predecessor = GetProjectTaskSet(sPredecessorId, true);
			if (Predecessor != null)
			{
				UpdateDatesFromSuccessors(Predecessor, bPropagate, ref UpdatedSucessors);
			}
		}


		public void UpdatePredecessorDatesFromSuccessor(ProjectTaskSet Successor, Boolean bPropagate, ref ArrayList UpdatedPredecessors)
		{
			List<String> PredecessorIDs = Successor.GetPredecessorIds();
			Int32 PredecessorIDsCount = PredecessorIDs.Count;
			for (Int32 i = 0; i < PredecessorIDsCount; i++)
			{
				String sPredecessorId = PredecessorIDs[i];
				if (UpdatedPredecessors.IndexOf(sPredecessorId) < 0)
				{
					UpdatedPredecessors.Add(sPredecessorId);
					ProjectTaskSet Predecessor = GetProjectTaskSet(sPredecessorId, true);
					if (Predecessor != null)
					{
						UpdateDatesFromSuccessors(Predecessor, bPropagate, ref UpdatedPredecessors);
					}
				}
			}
		}

		public void UpdateDatesFromSuccessors(ProjectTaskSet Predecessor, Boolean bPropagate, ref ArrayList UpdatedSuccessors)
		{
			string pn = Predecessor.GetName();
			DateTime EarliestStart = new DateTime();
			DateTime LatestStart = new DateTime();
			DateTime EarliestFinish = new DateTime();
			DateTime LatestFinish = new DateTime();
			Double LongestLinkLagDays = 0;
			GetAllSuccessorDates(Predecessor, ref EarliestStart, ref LatestStart, ref EarliestFinish, ref LatestFinish, ref LongestLinkLagDays);

			// Update the Predecessor Finish Date if needed
			if (EarliestFinish.Year > 1970 || EarliestStart.Year > 1970)
			{
				Boolean IsLatest = true;
				// The finish comes from FS successors. An earlier SS/AL successor start replaces
				// it, flagged by IsLatest = false.
				DateTime dtNewFinishDate = EarliestFinish;
				if (EarliestStart.Year > 1970)
				{
					if (EarliestStart < EarliestFinish || EarliestFinish.Year < 1970)
					{
						dtNewFinishDate = EarliestStart;
						IsLatest = false;
					}
				}
				if (Predecessor.UpdatePredecessorFinishDate(dtNewFinishDate, IsLatest))
				{
					Predecessor.Update();
					GetProjectTaskSet(Predecessor.GetGUID(), true);
					if (bPropagate)
					{
						UpdatePredecessorDatesFromSuccessor(Predecessor, bPropagate, ref UpdatedSuccessors);
					}
				}
			}

			// Update the Predecesor Start Date if needed
			if (LatestStart.Year > 1970 || LatestFinish.Year > 1970)
			{
				Boolean IsLatest = true;
				DateTime dtNewStartDate = LatestStart;
				if (LatestFinish.Year > 1970)
				{
					if (LatestStart < LatestFinish || LatestStart.Year < 1970)
					{
						dtNewStartDate = LatestFinish;
						IsLatest = false;
					}
				}
				if (Predecessor.UpdatePredecessorStartDate(dtNewStartDate, IsLatest, ref UpdatedSuccessors))
				{
					Predecessor.Update();
					GetProjectTaskSet(Predecessor.GetGUID(), true);
					if (bPropagate)
					{
						UpdatePredecessorDatesFromSuccessor(Predecessor, bPropagate, ref UpdatedSuccessors);
					}
				}
			}
		}

		/// <summary>
		/// Determines the correct days to set for a predecessor link so that the predecessor link date aligns itself 
		/// with the passed date.
		/// </summary>
		/// <param name="MoveDate"></param>
		/// <returns></returns>
		public Double CalcLagDaysForMoveDate(DateTime MoveDate, Boolean bMoveStart, Boolean bMoveFinish)
		{
			DateTime EarliestSuccStart = DateTime.Now;
			DateTime LatestSuccStart = DateTime.Now;
			DateTime EarliestSuccFinish = DateTime.Now;
			DateTime LatestSuccFinish = DateTime.Now;
			Double dLongestLinkLagDays = 0;
			// The four locals start at now, but GetAllPredecessorDates always resets them. Any
			// link kind that is absent comes back as the year-1 default.
			GetAllPredecessorDates(this, ref EarliestSuccStart, ref LatestSuccStart, ref EarliestSuccFinish, ref LatestSuccFinish, ref dLongestLinkLagDays);

			// MoveDate is the new finish. We want to lag that date to the Latest Start of the succesor tasks.
			// Thus, we reverse the order of those dates. This will give us a negative value;
			Boolean bIsDatePositive = true;
			DateTime dt1 = DateTime.Now;
			DateTime dt2 = DateTime.Now;
			// Priority: the FS-derived start, then the SS-derived start, then the FF-derived
			// finish. The first one that is set and matches the move flags is used.
			if (bMoveStart && LatestSuccStart.Year > 1970)
			{
				dt1 = MoveDate;
				dt2 = LatestSuccStart;
				// dt1 is always the earlier date, so CalcCalendarDaysWorked gets an ordered range
				// and the sign is tracked separately.
				if (MoveDate > LatestSuccStart)
				{
					dt1 = LatestSuccStart;
					dt2 = MoveDate;
					bIsDatePositive = false;
				}
			}
			else if (bMoveStart && EarliestSuccStart.Year > 1970)
			{
				dt1 = MoveDate;
				dt2 = EarliestSuccStart;
				if (MoveDate > EarliestSuccStart)
				{
					dt1 = EarliestSuccStart;
					dt2 = MoveDate;
					bIsDatePositive = false;
				}
			}
			else if (bMoveFinish && LatestSuccFinish.Year > 1970)
			{
				dt1 = MoveDate;
				dt2 = LatestSuccFinish;
				if (MoveDate > LatestSuccFinish)
				{
					dt1 = LatestSuccFinish;
					dt2 = MoveDate;
					bIsDatePositive = false;
				}
			}

			ScheduleSet netSchedule = new ScheduleSet(GlobalVars);
			Double LinkLagDays = netSchedule.CalcCalendarDaysWorked("", dt1, dt2);
			// A move date at or before the reference gives a negative lag. For example, a
			// reference of 10 Mar and a move to 8 Mar, with two working days between, gives -2.
			// Moving after the reference keeps the positive count.
			if (bIsDatePositive)
			{
				LinkLagDays = 0 - LinkLagDays;
			}

			// Add in longest length of successor link to make sure it still works (we don't
			// recalculate longest lag because we may be editing a successor to do this)
			LinkLagDays += dLongestLinkLagDays;
			return LinkLagDays;
		}

		/// <summary>
		/// Returns a date equal to or later than NewStartDate that reflects the latest finish date
		/// taking all successor link lags into account.
		/// </summary>
		/// <param name="NewStartDate"></param>
		/// <returns></returns>
		public DateTime GetLatestPredecessorStartDate(DateTime NewStartDate)
		{
			DateTime EarliestStart = new DateTime();
			DateTime LatestStart = new DateTime();
			DateTime EarliestFinish = new DateTime();
			DateTime LatestFinish = new DateTime();
			Double LongestLinkLogDays = 0;

			GetAllPredecessorDates(this, ref EarliestStart, ref LatestStart, ref EarliestFinish, ref LatestFinish, ref LongestLinkLogDays);
			// The returned date is never earlier than the FS-derived start. If no FS predecessor
			// is set, the input comes back unchanged.
			if (LatestStart.Year > 1970 && LatestStart > NewStartDate)
			{
				NewStartDate = LatestStart;
			}
			return NewStartDate;
		}

		/// <summary>
		/// Goes through each of the parent's valid links, sets the SUCCESSORS link to the new link lag days, and updates
		/// succesors as needed.
		/// </summary>
		public void UpdateAllPredecessorLinkLags(Double dNewLinkLagDays)
		{
			// Update each of this task's predecessors. 
			// They, in turn, will update our dtes (this)
			List<String> PredecessorIDs = GetPredecessorIds();
			ArrayList UpdatedSuccessors;
			Int32 PredecessorIDsCount = PredecessorIDs.Count;
			for (Int32 i = 0; i < PredecessorIDsCount; i++)
			{
				String sPredecessorId = PredecessorIDs[i];
				ProjectTaskSet Predecessor = new ProjectTaskSet(GlobalVars);
				if (Predecessor.QueryById(sPredecessorId) != 0)
				{
					String sLinkType = "";
					Double dLagDays = 0;
					// Each link keeps its type and only the lag is replaced. The same lag is
					// written to every predecessor link.
					Predecessor.GetSuccessorLinkType(this, ref sLinkType, ref dLagDays);
					Predecessor.SetSuccessorLinkType(this, sLinkType, dNewLinkLagDays);
				}
			}
			// Dates are recomputed once, after all links are rewritten, so intermediate states are
			// not propagated.
			UpdatedSuccessors = new ArrayList();
			UpdateDatesFromPredecessors(this, true, ref UpdatedSuccessors);
		}

		/// <summary>
		/// Changes a link's lag between the SUCCESSOR set and this set.
		/// sNewLinkType's lag is removed if present, and then sNewLinkType + the dNewLinkLagDays are appended within [ and ] brackets,
		/// which is added to the task's LINK string if sNewLinkType is not blank. Then the dates are updated from the predecessors.
		/// </summary>
		/// <param name="sNewLinkType"></param>
		/// <param name="dLinkLagDays"></param>
		public void SetSuccessorLinkType(ProjectTaskSet SuccessorSet, String sLinkType, Double dLinkLagDays)
		{

			// A link is stored twice: in this task's Successors and in the successor's
			// Predecessors. Both are rewritten with the same text so the two sides agree.
			String sGuid = SuccessorSet.GetValue("GUID");
			if (String.IsNullOrEmpty(sGuid)) return;

			// If not already a successor, bail
			if (!IsSuccessor(sGuid)) return;

			// Replace the successors of this task
			String sNewLinkType = FormatLinkType(sLinkType, dLinkLagDays);
			String sSuccessors = GetValue("Successors");
			sSuccessors = ReplaceLinkType(sSuccessors, sGuid, sNewLinkType);
			SetValue("Successors", sSuccessors);
			Update();
			// Changing a lag changes the schedule network, so the cached critical path for the
			// project is discarded.
			GlobalVars.InvalidateCriticalPath(GetValue("ProjectID"));
			GetProjectTaskSet(GetGUID(), true);

			// Replace the predecessors of the successor task
			String sPredecessor = SuccessorSet.GetValue("Predecessors");
			sPredecessor = ReplaceLinkType(sPredecessor, GetValue("GUID"), sNewLinkType);
			SuccessorSet.SetValue("Predecessors", sPredecessor);
			SuccessorSet.Update();
			GetProjectTaskSet(SuccessorSet.GetGUID(), true);

			// Update dates accordingly
			if (GetCalcStartDate() == 0)
			{
				UpdateSuccessorDates();
			}
			else
			{
				UpdatePredecessorDates();
			}
		}

		String FormatLinkType(String sLinkType, Double dLinkLagDays)
		{
			String sLagString = "";
			// Examples: ("", 0) gives "", ("", 2.5) gives "FS+2.5", ("SS", -1.25) gives "SS-1.25",
			// and ("FF", 0) gives "FF". A lag is rounded to three decimals by F3 before trimming,
			// so 2.5 is "2.500" first.
			if (dLinkLagDays != 0 || !String.IsNullOrEmpty(sLinkType))
			{
				if (String.IsNullOrEmpty(sLinkType)) sLinkType = "FS";
				sLagString = dLinkLagDays.ToString("F3");
				sLagString = Globals.TrimTrailingZeros(sLagString);
				if (dLinkLagDays == 0) { sLagString = ""; }
				else if (dLinkLagDays > 0) { sLagString = "+" + sLagString; }
			}
			return sLinkType + sLagString;
		}

		/// <summary>
		/// Entries look like GUID or GUID[TYPE±lag]. Only the first occurrence of the GUID is
		/// handled. sPredecessorSuccessors must not be null, because IndexOf is called on it.
		/// </summary>
		String ReplaceLinkType(String sPredecessorSuccessors, String sGuid, String sNewLinkType)
		{
			if (String.IsNullOrEmpty(sGuid)) return sPredecessorSuccessors;
			Int32 iGuidStringLen = sGuid.Length;

			// Remove any existing GUID[...] string
			Int32 iStart = sPredecessorSuccessors.IndexOf(sGuid + "[");
			Int32 iEnd = 0;
			if (iStart >= 0)
			{
				iStart += iGuidStringLen;
				iEnd = sPredecessorSuccessors.IndexOf("]", iStart);
				if (iEnd > iStart)
				{
					// This removes from '[' through the matching ']' inclusive. For example,
					// "A[SS+2],B" becomes "A,B" before the new text is added.
					sPredecessorSuccessors = sPredecessorSuccessors.Remove(iStart, iEnd - iStart + 1);
				}
			}

			// Add the GUID[...] string
			iStart = sPredecessorSuccessors.IndexOf(sGuid);
			// If the GUID is absent, the string is returned unchanged and no link is added.
			if (iStart >= 0)
			{
				iEnd = iStart + iGuidStringLen;
				String sHead = sPredecessorSuccessors.Substring(0, iStart);
				String sTail = sPredecessorSuccessors.Substring(iEnd, sPredecessorSuccessors.Length - iEnd);
				// An empty link type leaves a bare GUID, which the date code reads as FS. Text
				// already containing ']' is inserted as is.
				if (!String.IsNullOrEmpty(sNewLinkType) && sNewLinkType.IndexOf("]") < 0)
				{
					sNewLinkType = "[" + sNewLinkType + "]"; 
				}
				String sMid = sGuid + sNewLinkType;
				sPredecessorSuccessors = sHead + sMid + sTail;
			}
			return sPredecessorSuccessors;
		}

		public string GetLinkTypeDefinition(String sLinkType)
		{
			// An empty type means FS, matching the date calculations. The switch is
			// case-sensitive, so "fs" gives "Unknown type".
			if (String.IsNullOrEmpty(sLinkType)) { sLinkType = "FS"; }
			switch (sLinkType)
			{
				case "FS":
					return "When the predecessor finishes, the successor will start";
				case "SS":
					return "When the predecessor starts, the successor will also start";
				case "FF":
					return "When the predecessor finishes, the successor will also finish";
				case "SF":
					return "When the predecessor starts, the successor will finish";
				case "AL":
					return "When the predecessor starts and finishes, the successor will also start and finish";
				default:
					return "Unknown type";
			}
		}
		/// <summary>
		/// The values must stay the exact codes the date calculations compare against.
		/// </summary>
		public List<TreeListItem> GetLinkTypeChoices()
		{
			return new List<TreeListItem>()
			{
				new TreeListItem("Finish-To-Start (FS)", "FS"),
				new TreeListItem("Start-To-Start (SS)", "SS"),
				new TreeListItem("Finish-To-Finish (FF)", "FF"),
				new TreeListItem("Start-To-Finish (SF)", "SF"),
				new TreeListItem("Link All Dates (AL)", "AL")
			};
		}

		/// <summary>
		/// Sets the current task's baseline fields to its current state.
		/// </summary>
		public void SetBaseline()
		{
			string guid = GetGUID();
			if (string.IsNullOrEmpty(guid)) return;

			// UserLogin and its sUserId must be set. Calling Replace on a null string throws.
			string userId = GlobalVars.UserLogin.sUserId;
			// Single quotes are doubled so each value stays inside its SQL string literal.
			string safeGuid = guid.Replace("'", "''");
			string safeUserId = userId.Replace("'", "''");
			string now = Globals.BuildSQLQueryDateTimeString(GlobalVars, DateTime.Now, true);

			// The baseline copies the stored columns, not unsaved values on this object. Call
			// Update first if in-memory edits should be captured.
			string sql = "UPDATE ProjectTasks" +
				" SET BaselineStart = StartDate, BaselineFinish = FinishDate, " +
				"BaselineDuration = Duration, BaselineCostClient = CostClient, " +
				"BaselineCostSalary = CostSalary, BaselinePercentComplete = PercentComplete, " +
				"BaselineTotalFloat = TotalFloat, BaselineSetDate = " + now +
				", BaselineSetBy = '" + safeUserId +
				"' WHERE GUID = '" + safeGuid + "'";
			ExecuteSql(sql);
		}

		/// <summary>
		/// Captures every ProjectTask row for the given project as its plan-time baseline. Used for
		/// "snapshot the project plan as the baseline" — capture-once-at-plan, then preview the impact
		/// of any edits without contaminating the baseline. The current UserId is recorded against
		/// every captured row so the audit trail shows who took the snapshot.
		/// </summary>
		public string SetBaseline(string sProjectId, string sUserId)
		{
			// The result of ExecuteSql is returned as is. Callers treat an empty string as
			// success, as RestoreFromBaseline does.
			if (string.IsNullOrEmpty(sProjectId)) return "Project ID is required";
			string safeProjectId = sProjectId.Replace("'", "''");
			string safeUserId = sUserId.Replace("'", "''");
			string now = Globals.BuildSQLQueryDateTimeString(GlobalVars, DateTime.Now, true);
			string sql = "UPDATE ProjectTasks" +
				" SET BaselineStart = StartDate, BaselineFinish = FinishDate, " +
				"BaselineDuration = Duration, BaselineCostClient = CostClient, " +
				"BaselineCostSalary = CostSalary, BaselinePercentComplete = PercentComplete, " +
				"BaselineTotalFloat = TotalFloat, BaselineSetDate = " + now +
				", BaselineSetBy = '" + safeUserId +
				"' WHERE ProjectID = '" + safeProjectId + "'";
			return ExecuteSql(sql);
		}

		/// <summary>
		/// Clears baseline fields for the current task.
		/// </summary>
		public void ClearBaseline()
		{
			string guid = GetGUID();
			if (string.IsNullOrEmpty(guid)) return;

			string safeGuid = guid.Replace("'", "''");
			string sql = "UPDATE ProjectTasks" +
				" SET BaselineStart = NULL, BaselineFinish = NULL, " +
				"BaselineDuration = NULL, BaselineCostClient = NULL, " +
				"BaselineCostSalary = NULL, BaselinePercentComplete = NULL, " +
				"BaselineTotalFloat = NULL, BaselineSetDate = NULL, BaselineSetBy = NULL " +
				"WHERE GUID = '" + safeGuid + "'";
			ExecuteSql(sql);
		}

		public string ClearBaseline(string sProjectId)
		{
			if (string.IsNullOrEmpty(sProjectId)) return "Project ID is required";
			string safeProjectId = sProjectId.Replace("'", "''");
			string sql = "UPDATE ProjectTasks" +
				" SET BaselineStart = NULL, BaselineFinish = NULL, " +
				"BaselineDuration = NULL, BaselineCostClient = NULL, " +
				"BaselineCostSalary = NULL, BaselinePercentComplete = NULL, " +
				"BaselineTotalFloat = NULL, BaselineSetDate = NULL, BaselineSetBy = NULL " +
				"WHERE ProjectID = '" + safeProjectId + "'";
			return ExecuteSql(sql);
		}

		/// <summary>
		/// Restores the current task's dates and metrics from its captured baseline values.
		/// </summary>
		public void RestoreFromBaseline()
		{
			string guid = GetGUID();
			if (string.IsNullOrEmpty(guid)) return;

			string safeGuid = guid.Replace("'", "''");
			// TotalFloat is not restored. It is recomputed through the critical path afterwards.
			string sql = "UPDATE ProjectTasks" +
				" SET StartDate = BaselineStart, FinishDate = BaselineFinish, " +
				"Duration = BaselineDuration, CostClient = BaselineCostClient, " +
				"CostSalary = BaselineCostSalary, PercentComplete = BaselinePercentComplete " +
				"WHERE GUID = '" + safeGuid + "' AND BaselineStart IS NOT NULL";
			ExecuteSql(sql);

			// Invalidate critical path so it recalculates
			string projectID = GetValue("ProjectID");
			if (!string.IsNullOrEmpty(projectID))
			{
				// A restore recomputes the critical path at once, whereas a lag change only
				// invalidates it.
				GlobalVars.GetCriticalPathCalculator(projectID).ForceCompute();
			}
		}

		public string RestoreFromBaseline(string sProjectId)
		{
			if (string.IsNullOrEmpty(sProjectId)) return "Project ID is required";
			string safeProjectId = sProjectId.Replace("'", "''");
			string sql = "UPDATE ProjectTasks" +
				" SET StartDate = BaselineStart, FinishDate = BaselineFinish, " +
				"Duration = BaselineDuration, CostClient = BaselineCostClient, " +
				"CostSalary = BaselineCostSalary, PercentComplete = BaselinePercentComplete " +
				"WHERE ProjectID = '" + safeProjectId + "' AND BaselineStart IS NOT NULL";
			string sStatus = ExecuteSql(sql);
			if (!string.IsNullOrEmpty(sStatus)) return sStatus;

			// The recompute runs only after the update reported no error.
			GlobalVars.GetCriticalPathCalculator(sProjectId).ForceCompute();
			return "";
		}

		/// <summary>
		/// Gets the baseline start date for the current task.
		/// </summary>
		public DateTime GetBaselineStartDate()
		{
			string val = GetValue("BaselineStart");
			// A missing or unparsable value gives the year-1 default, which the AsString methods
			// render as "".
			if (!Globals.IsValidDate(val)) return new DateTime();
			return Globals.StringToDateTime(val);
		}

		/// <summary>
		/// Gets the baseline finish date for the current task.
		/// </summary>
		public DateTime GetBaselineFinishDate()
		{
			string val = GetValue("BaselineFinish");
			if (!Globals.IsValidDate(val)) return new DateTime();
			return Globals.StringToDateTime(val);
		}

		/// <summary>
		/// Gets the baseline duration in hours for the current task.
		/// </summary>
		public double GetBaselineDuration()
		{
			// The stored value is divided by 3600, so 27000 becomes 7.5 hours.
			return Globals.StringToLong(GetValue("BaselineDuration")) / ((double)3600);
		}

		/// <summary>
		/// Gets the baseline start date formatted as a string.
		/// </summary>
		public string GetBaselineStartDateAsString()
		{
			DateTime d = GetBaselineStartDate();
			if (d.Year < 1970) return "";
			return d.ToShortDateString() + " " + d.ToString("HH:mm:ss");
		}

		/// <summary>
		/// Gets the baseline finish date formatted as a string.
		/// </summary>
		public string GetBaselineFinishDateAsString()
		{
			DateTime d = GetBaselineFinishDate();
			if (d.Year < 1970) return "";
			return d.ToShortDateString() + " " + d.ToString("HH:mm:ss");
		}

		/// <summary>
		/// Gets the baseline duration formatted as a string.
		/// </summary>
		public string GetBaselineDurationAsString()
		{
			double d = GetBaselineDuration();
			// Zero is shown as blank, so an unset baseline and a zero-hour baseline look the same.
			if (d == 0) return "";
			return Globals.DoubleToStringByFormat(d, sHoursDisplayFormat);
		}
	}
}
