/*
 * Reads and writes a project task's stored values and turns them into dates, hours and display
 * strings, and keeps per-user assignment hours and percentages in line with the task duration.
 * Durations are stored as whole seconds and exposed as hours or days, and dates before 1970 are
 * treated as unset. Assignment edits start from display strings (a name with a bracketed percent
 * or hours). They pass through ConvertResourceNamesToUserIds or ParseCommaBracketString into an
 * id:value AssignPerc value. Each setter then saves, recalculates start and finish, updates costs
 * and saves again. Hour edits pass through FixUserAssignHours, which calls SubtractAssignedHours
 * and AddAssignedHours so the hours sum to the duration, while predecessor and successor lists
 * become links with an optional type and lag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using static cysafen.TaskLinkSet;

namespace cysafen
{
	public partial class ProjectTaskSet : BaseDataSet
	{

		//*************************************************************************
		// GETTERS

		public DateTime GetDueDate()
		{
            // DueDate is kept as a string; an empty or unparsable value yields default(DateTime)
            // (year 1), which callers such as IsPastDue treat as unset through their
            // year-before-1970 checks.
            string sDueDate = GetValue("DueDate");
            if (!Globals.IsValidDate(sDueDate))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sDueDate);
        }

        /// <summary>
        /// Same pattern as GetDueDate: an invalid ReminderDate string returns default(DateTime)
        /// rather than throwing.
        /// </summary>
        public DateTime GetReminderDate()
        {
            string sReminderDate = GetValue("ReminderDate");
            if (!Globals.IsValidDate(sReminderDate))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sReminderDate);
        }

        /// <summary>
        /// Computes the earliest time a successor may follow this task: this task's finish, moved
        /// forward to a working hour, plus the lag stored on the link from this task to Successor.
        /// A positive lag only counts for FS and FF links; with any other type it is dropped and
        /// the adjusted finish is returned. A zero lag returns the adjusted finish with no calendar
        /// arithmetic.
        /// </summary>
        private DateTime GetFinishDateWithLag(ProjectTaskSet Successor)
        {
            DateTime TimeNow = GetFinishDate();
            SkipToNextWorkingHour(ref TimeNow);
            string sLinkType = "";
            double dLinkLagDays = 0;
            GetSuccessorLinkType(Successor, ref sLinkType, ref dLinkLagDays);
            if (dLinkLagDays > 0)
            {
                if (sLinkType != DependencyTypes.FS && sLinkType != DependencyTypes.FF)
                {
                    dLinkLagDays = 0;
                }
            }
            if (dLinkLagDays == 0)
            {
                return TimeNow;
            }
            // Lag is in days; AddCalendarDuration adds whole days on the calendar and maps the
            // fraction onto working hours, so the result is snapped to a working hour again
            // afterward.
            TimeNow = AddCalendarDuration(TimeNow, dLinkLagDays);
            SkipToNextWorkingHour(ref TimeNow);
            return TimeNow;
        }

        /// <summary>
        /// Mirror of GetFinishDateWithLag that works backward from this task's start. The link is
        /// read from Predecessor's side, because type and lag live on the predecessor-to-successor
        /// link. The lag is passed as a negative day count so AddCalendarDuration steps back
        /// through working hours.
        /// </summary>
        private DateTime GetStartDateWithLag(ProjectTaskSet Predecessor)
        {
            DateTime TimeNow = GetStartDate();
            SkipToPrevWorkingHour(ref TimeNow);
            string sLinkType = "";
            double dLinkLagDays = 0;
            Predecessor.GetSuccessorLinkType(this, ref sLinkType, ref dLinkLagDays);
            if (dLinkLagDays > 0)
            {
                if (sLinkType != DependencyTypes.FS && sLinkType != DependencyTypes.FF)
                {
                    dLinkLagDays = 0;
                }
            }
            if (dLinkLagDays == 0)
            {
                return TimeNow;
            }
            TimeNow = AddCalendarDuration(TimeNow, -dLinkLagDays);
            SkipToPrevWorkingHour(ref TimeNow);
            return TimeNow;
        }

		/// <summary>
		/// Picks a usable start time. A start before 1970 counts as unset: the project's start date
		/// is returned as is when it lies in the future, otherwise today at 8:00 is used. A
		/// midnight time is read as date-only and moved to 8:00. Both weekend flags are false, so a
		/// Saturday start moves to Sunday and then, by the second check, to Monday; Saturday 8:00
		/// becomes Monday 8:00.
		/// </summary>
		private DateTime GetCalculatedStartTime()
		{
			bool bStartAt8AmSaturday = false;
			bool bStartAt8AmSunday = false;
			DateTime tStartDate = GetStartDate();
			if (tStartDate.Year < 1970)
			{
				DateTime tProjectStartDate = GetProjectStartDate();
				if (tProjectStartDate.Year > 1970 && tProjectStartDate > DateTime.Now)
				{
					return tProjectStartDate;
				}
				tStartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
			}
			if (tStartDate.Hour == 0 &&
				tStartDate.Minute == 0 &&
				tStartDate.Second == 0)
			{
				tStartDate = new DateTime(tStartDate.Year, tStartDate.Month, tStartDate.Day, 8, 0, 0);
			}
			if (tStartDate.DayOfWeek == DayOfWeek.Saturday && !bStartAt8AmSaturday)
			{
				tStartDate = tStartDate.AddDays(1);
			}
			if (tStartDate.DayOfWeek == DayOfWeek.Sunday && !bStartAt8AmSunday)
			{
				tStartDate = tStartDate.AddDays(1);
			}
			return tStartDate;
		}

		/// <summary>
		/// The generic value this task reports to the base class is its remaining work in hours.
		/// </summary>
		public override double GetValue()
		{
			return GetRemainingDuration();
		}

        /// <summary>
        /// Stored durations are whole seconds; dividing by 3600 gives hours, e.g. 5400 becomes 1.5.
        /// </summary>
        public double GetDuration()
        {
            long lValue = Globals.StringToLong(GetValue("Duration"));
            return ((double)lValue / 3600);
        }

        public double GetActualWork()
        {
            long lValue = Globals.StringToLong(GetValue("ActualWork"));
            return ((double)lValue / 3600);
        }

        public double GetRemainingDuration()
        {
            long lValue = Globals.StringToLong(GetValue("RemainingDuration"));
            return ((double)lValue / 3600);
        }

        /// <summary>
        /// Reads the same Duration seconds as GetDuration, but wraps them in a TimeSpan so callers
        /// get hours, minutes and seconds without dividing.
        /// </summary>
        public TimeSpan GetDurationAsTimeSpan()
        {
            TimeSpan ret;
            int lValue = Globals.StringToLong(GetValue("Duration"));
            ret = new TimeSpan(0, 0, lValue);
            return ret;
        }

        /// <summary>
        /// CalendarDuration is the elapsed seconds between start and finish including non-working
        /// time (see CalcCalendarDuration), not worked hours.
        /// </summary>
        public double GetCalendarDurationHours()
        {
            long lValue = Globals.StringToLong(GetValue("CalendarDuration"));
            return ((double)lValue / 3600);
        }

        /// <summary>
        /// Days here are 24-hour calendar days, e.g. 129600 seconds is 36 hours or 1.5 days.
        /// </summary>
        public double GetCalendarDurationDays()
        {
            return GetCalendarDurationHours() / 24;
        }

		/// <summary>
		/// Accepts a double or a numeric string; any other type, including null, sets the duration
		/// to zero days.
		/// </summary>
		public void SetCalendarDurationDaysUpdate(object obj)
		{
			double dDays = 0;
			if (obj is double)
			{
				dDays = (double)obj;
			}
			else if (obj is string)
			{
				dDays = Globals.StringToDouble(obj);
			}
			SetCalendarDurationDaysUpdate(dDays);
		}

		/// <summary>
		/// Converts days to rounded whole seconds, e.g. 1.5 days gives 129600, then recalculates
		/// start before finish so the finish is derived from an up-to-date start.
		/// </summary>
		public void SetCalendarDurationDaysUpdate(double dDays)
		{
			int nNumSeconds = (int)Math.Round(dDays * 60 * 60 * 24);
			SetValue("CalendarDuration", nNumSeconds);
			CalcStartDate();
			CalcFinishDate();
		}

		/// <summary>
		/// A task counts as a milestone only when its stored work duration is exactly zero seconds.
		/// </summary>
		public bool IsMilestone()
		{
			return (GetDuration() == 0);
		}

		/// <summary>
		/// When this set was queried without the Completed column, the full task record is loaded
		/// by GUID to read it; if that lookup returns null the local value is read anyway.
		/// </summary>
		public bool IsComplete()
		{
			if (!HasColumn("Completed"))
			{
				ProjectTaskSet TargetSet = GetProjectTaskSet(GetGUID());
				if (TargetSet != null)
					return Globals.StringToBool(TargetSet.GetValue("Completed"));
			}
			return Globals.StringToBool(GetValue("Completed"));
		}

		/// <summary>
		/// Checks run in order: a completed task, a task with no due date (year before 1970) or one
		/// at 100 percent or more is never past due; otherwise it is past due once the due date is
		/// earlier than now.
		/// </summary>
		public bool IsPastDue()
		{
			if (IsComplete())
			{
				return false;
			}

			DateTime tDueDate = GetDueDate();
			if (tDueDate.Year < 1970)
			{
				return false;
			}

			double nPercentComplete = GetPercentComplete();
			if (nPercentComplete >= 100)
			{
				return false;
			}

			return (tDueDate < DateTime.Now);
		}

		/// <summary>
		/// Input that is neither a double nor a string, including null, stores zero hours.
		/// </summary>
		public void SetQuotedDuration(object obj)
		{
			double dValue = 0;
			if (obj is double)
			{
				dValue = (double)obj;
			}
			else if (obj is string)
			{
				dValue = Globals.StringToDouble(obj);
			}
			SetQuotedDuration(dValue);
		}

		/// <summary>
		/// Quoted duration arrives in hours and is stored as rounded seconds, e.g. 2.25 hours
		/// becomes 8100.
		/// </summary>
		public void SetQuotedDuration(double dValue)
		{
			int nNumSeconds = (int)Math.Round(dValue * 60 * 60);
			SetValue("QuotedDuration", nNumSeconds);
		}

		public void SetUnitDuration(object obj)
		{
			double dValue = 0;
			if (obj is double)
			{
				dValue = (double)obj;
			}
			else if (obj is string)
			{
				dValue = Globals.StringToDouble(obj);
			}
			SetUnitDuration(dValue);
		}

		/// <summary>
		/// Hours per unit are stored as rounded seconds, which GetShotTimerSeconds reads back
		/// directly as seconds.
		/// </summary>
		public void SetUnitDuration(double dHours)
		{
			int nNumSeconds = (int)Math.Round(dHours * 60 * 60);
			SetValue("UnitDuration", nNumSeconds);
		}

		/// <summary>
		/// Returns the seconds still needed to build the remaining quantity. bUseHoursFormat is
		/// cleared first so each early return leaves it false; it becomes true when one unit takes
		/// an hour or more. Example: UnitDuration 900, Qty 10 and QtyBuilt 4 give 6 remaining
		/// units, 5400 seconds, and the flag false.
		/// </summary>
		public double GetShotTimerSeconds(out bool bUseHoursFormat)
		{
			bUseHoursFormat = false;
			double dUnitDurationSeconds = GetValueAsDouble("UnitDuration");
			if (dUnitDurationSeconds <= 0)
				return 0;
			double dQtyTotal = GetValueAsDouble("Qty");
			if (dQtyTotal <= 0)
				return 0;
			double dQtyBuilt = GetValueAsDouble("QtyBuilt");
			// An over-built quantity clamps to zero remaining, so the method returns 0 rather than
			// a negative time.
			double dQtyRemain = Math.Max(0, dQtyTotal - dQtyBuilt);
			if (dQtyRemain <= 0)
				return 0;
			bUseHoursFormat = (dUnitDurationSeconds >= (3600));
			return (dQtyRemain * dUnitDurationSeconds);
		}

		/// <summary>
		/// Completed tasks show the disabled image regardless of the set's own image name.
		/// </summary>
		public override string GetImageName()
		{
			if (IsComplete())
				return Images.RECORD_PROJECTTASK_DISABLED;
			else
				return sImageName;
		}

		public override string GetImageNameByActiveStatus(bool bActive)
		{
			if (bActive)
				return sImageName;
			return Images.RECORD_PROJECTTASK_DISABLED;
		}

		/// <summary>
		/// Adds a day count in two parts. The integer days go straight onto the calendar and are
		/// then snapped to a working hour, forward for positive input and backward for negative.
		/// The fractional day is read as the hours, minutes and seconds of a TimeSpan, and its
		/// hours are scaled so that 24 hours of fraction become 8 working hours, stepped one
		/// working hour at a time.
		/// </summary>
		public DateTime AddCalendarDuration(DateTime Time, double dDays)
		{
			DateTime ResultTime = Time;  
			int nDays = (int)dDays;
			bool bNegative = (dDays < 0);
			ResultTime = ResultTime.AddDays(nDays);
			if (!bNegative)
				SkipToNextWorkingHour(ref ResultTime);
			else
				SkipToPrevWorkingHour(ref ResultTime, false);
			// Measuring the fraction through a TimeSpan between two dates keeps the whole days out
			// of diff.Hours, which holds only the 0 to 23 hour part (negative for negative input).
			DateTime TimeNow = DateTime.Now.Date;
			DateTime TargetDate = TimeNow.AddDays(dDays);
			TimeSpan diff = TargetDate - DateTime.Now.Date;
			int nHours = diff.Hours;
			int nMinutes = diff.Minutes;
			int nSeconds = diff.Seconds;
			if (nHours != 0 || nMinutes != 0 || nSeconds != 0)
			{
				// A result at midnight is moved to 8:00 before stepping through working hours.
				if (ResultTime.Hour == 0)
				{
					ResultTime = new DateTime(ResultTime.Year, ResultTime.Month, ResultTime.Day, 8, 0, 0);
				}
				// Example: 1.5 days gives diff.Hours 12, and 12/24*8 gives 4 working hours; -1.5
				// days gives -12, so -4, stepped backward 4 times.
				nHours = (int)(((double)nHours / 24.0) * 8);
				int nNumHours = Math.Abs(nHours);
				// Each step first snaps to a working hour, so an hour added at the end of a
				// working period moves on from the next working time and not from non-working
				// time.
				for (int n = 0; n < nNumHours; ++n)
				{
					if (!bNegative)
						SkipToNextWorkingHour(ref ResultTime);
					else
						SkipToPrevWorkingHour(ref ResultTime, false);

					if (!bNegative)
						ResultTime = ResultTime.AddHours(1);
					else
						ResultTime = ResultTime.AddHours(-1);
				}
				if (!bNegative)
					SkipToNextWorkingHour(ref ResultTime);
				else
					SkipToPrevWorkingHour(ref ResultTime, false);
				// Minutes and seconds of the fraction are added as they are, without the 24-to-8
				// scaling.
				ResultTime = ResultTime.AddMinutes(nMinutes);
				ResultTime = ResultTime.AddSeconds(nSeconds);
			}
			return ResultTime;
		}

		public int GetCalcStartDate()
		{
			return Globals.StringToLong(GetValue("CalcStartDate"));
		}

		public int GetCalcFinishDate()
		{
			return Globals.StringToLong(GetValue("CalcFinishDate"));
		}

		public int GetCalcDueDate()
		{
			return Globals.StringToLong(GetValue("CalcDueDate"));
		}

		/// <summary>
		/// Stores the elapsed seconds between start and finish. It does nothing when the
		/// CalcFinishDate flag is 1, the CalcStartDate flag is 2, or either date is before 1970.
		/// The finish is first moved to a working hour so the span ends at a working time, and the
		/// result is truncated to whole seconds.
		/// </summary>
		public void CalcCalendarDuration()
		{
			int nCalcStartDate = GetCalcStartDate();
			if (GetCalcFinishDate() == 1 || nCalcStartDate == 2)
			{
				return;
			}
			DateTime StartTime = GetStartDate();
			DateTime EndTime = GetFinishDate();
			if (StartTime.Year < 1970)
				return;
			if (EndTime.Year < 1970)
				return;
			DateTime tEndDate = EndTime;
			SkipToNextWorkingHour(ref tEndDate, false);
			TimeSpan diff = tEndDate - StartTime;
			int nNumSeconds = (int)diff.TotalSeconds;
			SetValue("CalendarDuration", nNumSeconds);
		}

		/// <summary>
		/// The start date is editable only when the CalcStartDate flag is 0 and no FS, SS or AL
		/// predecessor drives the start.
		/// </summary>
		public bool EnableStartDate()
		{
			if (GetCalcStartDate() != 0)
				return false;

			if (HasPredecessors(DependencyTypes.FS) || HasPredecessors(DependencyTypes.SS) || HasPredecessors(DependencyTypes.AL))
				return false;

			return true;
		}

		/// <summary>
		/// The finish date is editable only when no FF, SF or AL predecessor drives it and the
		/// CalcFinishDate flag is 2.
		/// </summary>
		public bool EnableFinishDate()
		{
			if (HasPredecessors(DependencyTypes.FF) || HasPredecessors(DependencyTypes.SF) || HasPredecessors(DependencyTypes.AL))
				return false;
			return (GetCalcFinishDate() == 2);
		}

		public bool EnableDueDate()
		{
			return (GetCalcDueDate() == 0);
		}

		/// <summary>
		/// The client can be chosen on the task only when the project is not found or has no client
		/// of its own.
		/// </summary>
		public bool EnableClient()
		{
			string ProjectId = GetValue("ProjectID");
			ProjectSet MyProjectSet = GetProjectSet(ProjectId);
			return (MyProjectSet == null || string.IsNullOrEmpty(MyProjectSet.GetValue("ClientID")));
		}

		public string GetProjectId()
		{
			return GetValue("ProjectID");
		}

		public ProjectSet GetProjectSet()
		{
			string ProjectId = GetValue("ProjectID");
			return GetProjectSet(ProjectId);
		}

		/// <summary>
		/// Returns an empty string when the project lookup fails.
		/// </summary>
		public string GetProjectAsString()
		{
			string ProjectId = GetValue("ProjectID");
			ProjectSet MyProjectSet = GetProjectSet(ProjectId);
			if (MyProjectSet == null)
				return "";
			return MyProjectSet.GetValue("Name");
		}

		public string GetProjectName()
		{
			string ProjectId = GetValue("ProjectID");
			ProjectSet MyProjectSet = GetProjectSet(ProjectId);
			if (MyProjectSet == null)
				return "";
			return MyProjectSet.GetValue("Name");
		}

		/// <summary>
		/// Returns default(DateTime) when the project cannot be found, which GetCalculatedStartTime
		/// treats as unset through its year check.
		/// </summary>
		public DateTime GetProjectStartDate()
		{
			string ProjectId = GetValue("ProjectID");
			ProjectSet MyProjectSet = GetProjectSet(ProjectId);
			if (MyProjectSet != null)
				return MyProjectSet.GetStartDate();
			return new DateTime();
		}

		public DateTime GetProjectFinishDate()
		{
			string ProjectId = GetValue("ProjectID");
			ProjectSet MyProjectSet = GetProjectSet(ProjectId);
			if (MyProjectSet != null)
				return MyProjectSet.GetFinishDate();
			return new DateTime();
		}

		public string GetSubprojectId()
		{
			return GetValue("SubsystemID");
		}

		public SubprojectSet GetSubrojectSet()
		{
			string SubprojectId = GetValue("SubsystemID");
			return GetSubprojectSet(SubprojectId);
		}

		public string GetSubprojectName()
		{
			string SubprojectId = GetValue("SubsystemID");
			SubprojectSet MySet = GetSubprojectSet(SubprojectId);
			if (MySet == null)
				return "";
			return MySet.GetValue("Name");
		}

		public string GetClientId()
		{
			return GetValue("ClientID");
		}

		public string GetClientName()
		{
			string ClientId = GetValue("ClientID");
			ClientSet MyClientSet = GetClientSet(ClientId);
			if (MyClientSet == null)
				return "";
			return MyClientSet.GetValue("Company name");
		}

		public string GetCategoryId()
		{
			return GetValue("CategoryID");
		}

		public string GetCategoryName()
		{
			string CategoryId = GetValue("CategoryID");
			CategorySet MyCategorySet = GetCategorySet(CategoryId);
			if (MyCategorySet == null)
				return "";
			return MyCategorySet.GetValue("Name");
		}

		public string GetStartDateAsString()
		{
			return GetValue("StartDate");
		}

		/// <summary>
		/// A value that does not parse as a date is returned unchanged, so empty or free text
		/// passes through.
		/// </summary>
		public string GetStartDateOnlyAsString()
		{
			string sStartDate = GetValue("StartDate");
			if (Globals.IsValidDate(sStartDate))
			{
				return Globals.StringToDateTime(sStartDate).ToShortDateString();
			}
			return sStartDate;
		}

		public string GetFinishDateAsString()
		{
			return GetValue("FinishDate");
		}

		/// <summary>
		/// Same rule as GetStartDateOnlyAsString, applied to DueDate.
		/// </summary>
		public string GetDueDateOnlyAsString()
		{
			string sStartDate = GetValue("DueDate");
			if (Globals.IsValidDate(sStartDate))
			{
				return Globals.StringToDateTime(sStartDate).ToShortDateString();
			}
			return sStartDate;
		}

		/// <summary>
		/// Hours are formatted with sHoursDisplayFormat, so duration, actual work and remaining
		/// hours share one display format.
		/// </summary>
		public string GetDurationAsString()
		{
			return Globals.DoubleToStringByFormat(GetDuration(), sHoursDisplayFormat);
		}

		public string GetActualWorkAsString()
		{
			return Globals.DoubleToStringByFormat(GetActualWork(), sHoursDisplayFormat);
		}

		public string GetRemainingAsString()
		{
			return Globals.DoubleToStringByFormat(GetRemainingDuration(), sHoursDisplayFormat);
		}

		public string GetPercentCompleteAsString()
		{
			return GetPercentComplete().ToString() + "%";
		}

		/// <summary>
		/// An empty Usernames value is shown as the text "&lt;All users&gt;".
		/// </summary>
		public string GetAssignedUsersAsString()
		{
			string sUsers = GetValue("Usernames");
			if (string.IsNullOrEmpty(sUsers))
			{
				sUsers = "<All users>";
			}
			return sUsers;
		}

		/// <summary>
		/// Builds comma-joined "Name[perc%]" entries. User ids and percents are paired by list
		/// position, ids that do not resolve to a user are skipped, and trailing zeros are trimmed
		/// from each percent.
		/// </summary>
		public string GetAssignedUserPercentAsString()
		{
			string ret = "";
			List<string> UserIds = new List<string>();
			ArrayList Percents = new ArrayList();
			GetAssignPercUserIds(out UserIds, out Percents);

			for (int i=0; i<UserIds.Count; ++i)
			{
				string sUserId = UserIds[i];
				double dPerc = Globals.StringToDouble(Percents[i]);
				string sValue = dPerc.ToString();
				sValue = Globals.TrimTrailingZeros(sValue);
				UserSet MyUserSet = GetUserSet(sUserId);
				if (MyUserSet != null)
				{
					if (!string.IsNullOrEmpty(ret))
					{
						ret += ",";
					}
					ret += MyUserSet.GetName() + "[" + sValue + "%]";
				}
			}
			return ret;
		}

		/// <summary>
		/// Splits the task's duration into hours per user, shown as "Name[hoursh]". A percent
		/// outside 0 to 100 falls back to an equal share. The last entry takes whatever percent
		/// remains so the shares add to 100. Example: 10 hours with 50, 30 and 40 percent gives 5h
		/// and 3h, then max(100-80,0) = 20 percent, 2h.
		/// </summary>
		public string GetAssignedUserHoursAsString()
		{
			string ret = "";
			List<string> UserIds = new List<string>();
			GetAllAssignedUserIds(out UserIds);
			if (UserIds.Count == 0)
			{
				return "";
			}
			double dTaskHours = GetDuration();
			double dTotalUserPerc = 0;
			int iUser = 0;
			foreach (string sUserId in UserIds)
			{
				UserSet MyUserSet = GetUserSet(sUserId);
				if (MyUserSet != null)
				{
					string sUserName = MyUserSet.GetName();
					double dPerc = GetUserAssignPerc(sUserId);
					if (dPerc < 0 || dPerc > 100)
					{
						dPerc = (double)100.0 / (double)UserIds.Count;
					}
					// iUser only advances for users that resolve, so the remainder rule reaches
					// the last list entry when every earlier entry resolved.
					if (iUser == (UserIds.Count - 1))
					{
						dPerc = Math.Max(100 - dTotalUserPerc, 0);
					}
					dTotalUserPerc += dPerc;
					++iUser;
					double dUserHours = (dTaskHours * dPerc) / 100;
					// Hours are rounded to two decimals before trailing zeros are trimmed, e.g.
					// 2.50 becomes 2.5.
					string sValue = dUserHours.ToString("F2");
					sValue = Globals.TrimTrailingZeros(sValue);
					if (!string.IsNullOrEmpty(ret))
					{
						ret += ",";
					}
					ret += sUserName + "[" + sValue + "h]";
				}
			}
			return ret;
		}

		/// <summary>
		/// Accepts a plain string, a TreeListItem whose Value holds the string, or a
		/// TaskPercAssignProperty converted with ToString. The name list becomes user ids plus an
		/// id:percent string, which is stored. The task is then saved, start and finish are
		/// recalculated, costs are updated, and the task is saved again so the recalculated values
		/// persist.
		/// </summary>
		public void SetAssignedUserPercent(object obj, string sSetAssignUserId = "", double dSetAssignPerc = -1)
		{
			if (obj == null)
				return;
			string sCurrNamePerc = GetAssignedUserPercentAsString();
			string sNamePercents = obj as string;
			if (obj is TreeListItem)
			{
				sNamePercents = ((TreeListItem)obj).Value.ToString();
			}
			if (obj is TaskPercAssignProperty)
			{
				sNamePercents = obj.ToString();
			}
			string sUserIds = "";
			string sUserIdPercents = "";
			string sAssignUserIds = GetGlobalUserSet().ConvertResourceNamesToUserIds(sNamePercents, ref sUserIds, ref sUserIdPercents);
			SetValue("AssignPerc", sUserIdPercents);
			SetAssignmentByIds(sAssignUserIds);
			Update();
			CalcStartDate();
			CalcFinishDate();
			UpdateCostValues();
			Update();
		}

		/// <summary>
		/// Hour-based counterpart of SetAssignedUserPercent. It parses "Name[hours]" entries and
		/// balances them with FixUserAssignHours so they sum to the task duration. Each value is
		/// then turned into a percent of that duration and stored in the same id:percent form. An
		/// empty list clears all assignments with the same save and recalculation order. The
		/// optional user id and hours pin one user's value during balancing.
		/// </summary>
		public void SetAssignedUserHours(object obj, string sSetAssignUserId = "", double dSetAssignHours = -1)
		{
			if (obj == null)
				return;
			UserSet MyUserSet = GetGlobalUserSet(false);
			if (MyUserSet == null)
				return;
			// Holds the task duration in hours, as returned by GetDuration.
			double dTotalSecs = GetDuration();
			string sNameHours = obj as string;
			if (obj is TreeListItem)
			{
				sNameHours = ((TreeListItem)obj).Value.ToString();
			}
			if (obj is TaskPercAssignProperty)
			{
				sNameHours = obj.ToString();
			}
			List<string> Usernames = new List<string>();
			List<double> Hours = new List<double>();
			Globals.ParseCommaBracketString(sNameHours, out Usernames, out Hours);
			if (Usernames.Count == 0)
			{
				SetValue("AssignPerc", "");
				SetAssignmentByIds("");
				Update();
				CalcStartDate();
				CalcFinishDate();
				UpdateCostValues();
				Update();
				return;
			}
			// Parsed names and hours must pair one to one, otherwise the method throws.
			if (Usernames.Count != Hours.Count)
			{
				throw new Exception("Usernames.Count does not match Hours.Count");
			}

			FixUserAssignHours(Usernames, Hours, sSetAssignUserId, dSetAssignHours);

			double dAssignPercSum = 0;
			foreach (double dHour in Hours)
			{
				dAssignPercSum += dHour;
			}

			string sUserNamePercs = "";
			string sUserIds = "";
			for (int i=0; i<Usernames.Count; ++i)
			{
				string sUserName = Usernames[i];
				double dHoursCurr = Hours[i];
				double dPerc = 0;
				// Example: a duration of 8 hours with 6 and 2 assigned gives 75 and 25 percent;
				// with a zero duration every percent stays 0.
				if (dTotalSecs != 0)
				{
					dPerc = ((dHoursCurr / dTotalSecs) * 100);
				}
				string sValue = dPerc.ToString("F2");
				sValue = Globals.TrimTrailingZeros(sValue);

				// Names that do not resolve to a user GUID are dropped from both the id list and
				// the AssignPerc value.
				string sUserGuid = MyUserSet.FindUserGuidByName(sUserName, true);
				if (!string.IsNullOrEmpty(sUserGuid))
				{
					if (!string.IsNullOrEmpty(sUserIds))
					{
						sUserIds += ",";
					}
					sUserIds += sUserGuid;

					string sUserNamePerc = sUserGuid + ":" + sValue;
					if (!string.IsNullOrEmpty(sUserNamePercs))
					{
						sUserNamePercs += ",";
					}
					sUserNamePercs += sUserNamePerc;
				}
			}

			SetValue("AssignPerc", sUserNamePercs);
			SetAssignmentByIds(sUserIds);
			Update();
			CalcStartDate();
			CalcFinishDate();
			UpdateCostValues();
			Update();
		}

		/// <summary>
		/// Splits an entry such as "Design [ss]" into the name "Design" and the link type "SS". The
		/// entry must end with ']' and the text after the last '[' must start with one of the five
		/// dependency codes, compared upper-cased. On any failure it returns false with sName set
		/// to the whole entry, so the caller still looks the task up by the full text.
		/// ParseLinkType reads the lag from the bracket text, and its link type output is then
		/// replaced by the upper-cased code.
		/// </summary>
		private bool ParseLinkTypeSuffix(string sEntry, out string sName, out string sLinkType, out double dLinkLagDays)
		{
			sName = sEntry;
			sLinkType = "";
			dLinkLagDays = 0;
			if (string.IsNullOrEmpty(sEntry) || !sEntry.EndsWith("]"))
			{
				return false;
			}
			int nStart = sEntry.LastIndexOf('[');
			if (nStart < 0)
			{
				return false;
			}
			// Takes the text between the last '[' and the final ']'.
			string LinkInfo = sEntry.Substring(nStart + 1, sEntry.Length - nStart - 2);
			if (LinkInfo.Length < 2)
			{
				return false;
			}
			string sType = LinkInfo.Substring(0, 2).ToUpper();
			if (sType != DependencyTypes.FS && sType != DependencyTypes.SS && sType != DependencyTypes.FF && sType != DependencyTypes.SF && sType != DependencyTypes.AL)
			{
				return false;
			}
			sName = sEntry.Substring(0, nStart).Trim();
			ParseLinkType(LinkInfo, ref sLinkType, ref dLinkLagDays);
			sLinkType = sType;
			return true;
		}

		/// <summary>
		/// For each comma-separated entry, finds a task with that name in the same project and
		/// links it as a successor of this task. The link type and lag are set only when the entry
		/// carried a bracket suffix. Names that match no task are ignored, and existing links are
		/// not removed here.
		/// </summary>
		public void SetSuccessors(object obj)
		{
			string sNamePerc = obj as string;
			if (string.IsNullOrEmpty(sNamePerc))
			{
				return;
			}
			List<string> ItemArray = Globals.StringToList(sNamePerc);
			if (ItemArray == null || ItemArray.Count == 0)
			{
				return;
			}
			foreach (string sItem in ItemArray)
			{
				string sItem2 = sItem.Trim();
				if (!string.IsNullOrEmpty(sItem2))
				{
					string sName = "";
					string sLinkType = "";
					double dLinkLagDays = 0;
					bool bHasSuffix = ParseLinkTypeSuffix(sItem2, out sName, out sLinkType, out dLinkLagDays);
					ProjectTaskSet PredecessorSet = new ProjectTaskSet(GlobalVars);
					PredecessorSet.QueryByName(sName, GetProjectId(), "");
					if (PredecessorSet.HasRecord())
					{
						LinkToSuccessor(PredecessorSet);
						if (bHasSuffix)
						{
							SetSuccessorLinkType(PredecessorSet, sLinkType, dLinkLagDays);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reverse of SetSuccessors: each named task becomes a predecessor. The type and lag are
		/// stored on that task's link to this one, which is where GetStartDateWithLag reads them.
		/// </summary>
		public void SetPredecessors(object obj)
		{
			string sNamePerc = obj as string;
			if (string.IsNullOrEmpty(sNamePerc))
			{
				return;
			}
			List<string> ItemArray = Globals.StringToList(sNamePerc);
			if (ItemArray == null || ItemArray.Count == 0)
			{
				return;
			}
			foreach (string sItem in ItemArray)
			{
				string sItem2 = sItem.Trim();
				if (!string.IsNullOrEmpty(sItem2))
				{
					string sName = "";
					string sLinkType = "";
					double dLinkLagDays = 0;
					bool bHasSuffix = ParseLinkTypeSuffix(sItem2, out sName, out sLinkType, out dLinkLagDays);
					ProjectTaskSet PredecessorSet = new ProjectTaskSet(GlobalVars);
					PredecessorSet.QueryByName(sName, GetProjectId(), "");
					if (PredecessorSet.HasRecord())
					{
						PredecessorSet.LinkToSuccessor(this);
						if (bHasSuffix)
						{
							PredecessorSet.SetSuccessorLinkType(this, sLinkType, dLinkLagDays);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adjusts Hours in place so it sums to the task duration, in up to three passes. The first
		/// pass hands the surplus or shortfall to SubtractAssignedHours or AddAssignedHours. A user
		/// is pinned when both an id and hours of zero or more are given. If a difference remains,
		/// a user is pinned and there is more than one entry, the second pass spreads it evenly
		/// over the other Count-1 entries and sets the pinned user to the requested hours capped at
		/// the duration. The third pass trims again or adds any shortfall to the last entry.
		/// </summary>
		protected void FixUserAssignHours(List<string> Usernames, List<double> Hours, string sSetAssignUserId, double dSetAssignHours)
		{
			UserSet MyUserSet = GetGlobalUserSet(false);
			if (MyUserSet == null)
            {
				return;
            }

			if (Usernames.Count != Hours.Count)
			{
				throw new Exception("Usernames.Count does not match Hours.Count");
			}

			bool bSetAssignHours = (!string.IsNullOrEmpty(sSetAssignUserId) && (dSetAssignHours >= 0));

			// Despite the name this holds the duration in hours.
			double dTotalSecs = GetDuration();

			double dTotalUserHours = 0;
			foreach (double dHour in Hours)
			{
				dTotalUserHours += dHour;
			}
			double dDiffValue = (dTotalUserHours - dTotalSecs);
			// Example without a pin: duration 10 with hours 4, 4 and 4 leaves a surplus of 2,
			// which SubtractAssignedHours takes from the last entry, giving 4, 4 and 2 and an
			// early return on the next sum.
			if (dDiffValue == 0)
            {
				return;
            }
			else if (dDiffValue > 0)
			{
				// dTotalUserHours > dTotalSecs
				// Subtract some user hours.
				SubtractAssignedHours(Usernames, Hours, dDiffValue, sSetAssignUserId, dSetAssignHours);
			}
			else
			{
				// dTotalUserHours < dTotalSecs
				// Add some user hours.
				AddAssignedHours(Usernames, Hours, -dDiffValue, sSetAssignUserId, dSetAssignHours);
			}

			// Again now since some users might have been added or subtracted...
			dTotalUserHours = 0;
			foreach (double dHour in Hours)
			{
				dTotalUserHours += dHour;
			}
			dDiffValue = (dTotalUserHours - dTotalSecs);
			if (dDiffValue == 0)
			{
				return;
			}
			else if (dDiffValue > 0)
			{
				// dTotalUserHours > dTotalSecs
				// Subtract some user hours.
				// Adjust all the Hours to fit the sum exactly to dTotalSecs.
				if (Hours.Count > 1 && bSetAssignHours)
				{
					// Each non-pinned entry gives up an equal share, floored at zero hours, with
					// the share capped at the duration.
					double dAddHoursPerUser = (dDiffValue / (Hours.Count - 1));
					dAddHoursPerUser = Math.Min(dAddHoursPerUser, dTotalSecs);
					dSetAssignHours = Math.Min(dSetAssignHours, dTotalSecs);
					for (int iHour = 0; iHour < Usernames.Count; ++iHour)
					{
						string sUserName = Usernames[iHour];
						string sUserGuid = MyUserSet.FindUserGuidByName(sUserName, true);
						if (!string.IsNullOrEmpty(sUserGuid))
						{
							double dCurrHours = Math.Max(Hours[iHour] - dAddHoursPerUser, 0);
							if (sUserGuid == sSetAssignUserId)
							{
								dCurrHours = dSetAssignHours;
							}
							Hours[iHour] = dCurrHours;
						}
					}
				}
			}
			else
			{
				// dTotalUserHours < dTotalSecs
				// Add some user hours.
				if (Hours.Count > 1 && bSetAssignHours)
				{
					// The per-user addition is the shortfall split over the non-pinned count and
					// is never negative.
					double dAddHoursPerUser = (-dDiffValue / (Hours.Count - 1));
					dAddHoursPerUser = Math.Max(dAddHoursPerUser, 0);
					dSetAssignHours = Math.Min(dSetAssignHours, dTotalSecs);
					for (int iHour = 0; iHour < Usernames.Count; ++iHour)
					{
						string sUserName = Usernames[iHour];
						string sUserGuid = MyUserSet.FindUserGuidByName(sUserName, true);
						if (!string.IsNullOrEmpty(sUserGuid))
						{
							double dCurrHours = Hours[iHour] + dAddHoursPerUser;
							if (sUserGuid == sSetAssignUserId)
							{
								dCurrHours = dSetAssignHours;
							}
							Hours[iHour] = dCurrHours;
						}
					}
				}
			}

			// Again now since some users might have been added or subtracted...
			dTotalUserHours = 0;
			foreach (double dHour in Hours)
			{
				dTotalUserHours += dHour;
			}
			dDiffValue = (dTotalUserHours - dTotalSecs);
			if (dDiffValue == 0)
			{
				return;
			}
			else if (dDiffValue > 0)
			{
				// dTotalUserHours > dTotalSecs
				// Subtract some user hours.
				SubtractAssignedHours(Usernames, Hours, dDiffValue, sSetAssignUserId, dSetAssignHours);
			}
			else
			{
				// dTotalUserHours < dTotalSecs
				// Add some user hours.
				double dAddHours = -dDiffValue;
				// Any remaining shortfall goes entirely to the last entry, pinned or not.
				Hours[Hours.Count - 1] += dAddHours;
			}
		}

		/// <summary>
		/// Removes dSubtract hours, working from the end of the list. With a pin and more than one
		/// entry, resolvable users other than the pinned one are reduced first, each to no less
		/// than zero. If the sum still exceeds the duration, the surplus is then taken from the end
		/// regardless of the pin. Example, assuming all names resolve: duration 10 with Bob pinned
		/// among 4, 6 and 4 takes the surplus of 4 from the last entry, giving 4, 6 and 0.
		/// </summary>
		protected void SubtractAssignedHours(List<string> Usernames, List<double> Hours, double dSubtract, string sSetAssignUserId, double dSetAssignHours)
		{
			double dRem = dSubtract;
			bool bSetAssignHours = (!string.IsNullOrEmpty(sSetAssignUserId) && (dSetAssignHours >= 0));

			double dTotalSecs = GetDuration();
			UserSet MyUserSet = GetGlobalUserSet(false);
			if (MyUserSet == null)
            {
				return;
            }

			if (Hours.Count > 1 && bSetAssignHours)
			{
				dSetAssignHours = Math.Min(dSetAssignHours, dTotalSecs);
				for (int i = (Usernames.Count - 1); i >= 0; --i)
				{
					string sUserName = Usernames[i];
					string sUserGuid = MyUserSet.FindUserGuidByName(sUserName, true);
					if (string.IsNullOrEmpty(sUserGuid) || sUserGuid == sSetAssignUserId)
						continue;
					double dCurrUserHours = Hours[i];
					double dSubtractUser = Math.Min(dCurrUserHours, dRem);
					Hours[i] = Hours[i] - dSubtractUser;
					dRem -= dSubtractUser;
					dRem = Math.Max(dRem, 0);
					if (dRem <= 0)
					{
						break;
					}
				}
			}
			double dTotalUserHours = 0;
			foreach (double dHour in Hours)
			{
				dTotalUserHours += dHour;
			}
			double dDiffValue = (dTotalUserHours - dTotalSecs);
			if (dDiffValue == 0)
			{
				return;
			}

			// Subtract some user hours.
			dRem = dDiffValue;
			for (int i = (Hours.Count - 1); i >= 0; --i)
			{
				double dCurrHours = Hours[i];
				double dSubtractCurr = Math.Min(dCurrHours, dRem);
				Hours[i] = Hours[i] - dSubtractCurr;
				dRem -= dSubtractCurr;
				dRem = Math.Max(dRem, 0);
				if (dRem <= 0)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Adds dAdd hours. With a pin and more than one entry, the whole amount goes to the last
		/// resolvable user that is not pinned. If the sum still differs from the duration
		/// afterward, dAdd is added in full to the last entry.
		/// </summary>
		protected void AddAssignedHours(List<string> Usernames, List<double> Hours, double dAdd, string sSetAssignUserId, double dSetAssignHours)
		{
			bool bSetAssignHours = (!string.IsNullOrEmpty(sSetAssignUserId) && (dSetAssignHours >= 0));

			double dTotalSecs = GetDuration();
			UserSet MyUserSet = GetGlobalUserSet(false);
			if (MyUserSet == null)
			{
				return;
			}

			if (Hours.Count > 1 && bSetAssignHours)
			{
				dSetAssignHours = Math.Min(dSetAssignHours, dTotalSecs);
				for (int i = (Usernames.Count - 1); i >= 0; --i)
				{
					string sUserName = Usernames[i];
					string sUserGuid = MyUserSet.FindUserGuidByName(sUserName, true);
					if (string.IsNullOrEmpty(sUserGuid) || sUserGuid == sSetAssignUserId)
						continue;
					Hours[i] += dAdd;
					break;
				}
			}
			double dTotalUserHours = 0;
			foreach (double dHour in Hours)
			{
				dTotalUserHours += dHour;
			}
			double dDiffValue = (dTotalUserHours - dTotalSecs);
			if (dDiffValue == 0)
			{
				return;
			}

			// Add some user hours.
			Hours[Hours.Count - 1] += dAdd;
		}

		/// <summary>
		/// Appends a user to the current assignment string and applies it again through
		/// SetAssignedUserPercent with that user pinned. The id is appended as given, followed by
		/// "[perc%]" only when the percent is positive. The presence check is a substring search on
		/// the comma-joined ids, so the user is skipped if its id text already appears there.
		/// </summary>
		public void AddAssignedUserPercent(string sAddUserId, double dAssignPerc)
		{
			if (string.IsNullOrEmpty(sAddUserId))
				return;
			string sNamePerc = GetAssignedUserPercentAsString();
			if (sNamePerc == null) sNamePerc = "";

			string sUserIds = "";
			string sUserIdPercents = "";
			GetGlobalUserSet().ConvertResourceNamesToUserIds(sNamePerc, ref sUserIds, ref sUserIdPercents);
			if (sUserIds.IndexOf(sAddUserId) >= 0)
				return;   // Already assigned...

			string sNewNamePerc = sNamePerc;
			if (!string.IsNullOrEmpty(sNewNamePerc))
			{
				sNewNamePerc += ",";
			}
			sNewNamePerc += sAddUserId;
			if (dAssignPerc > 0)
			{
				sNewNamePerc += "[" + dAssignPerc.ToString() + "%]";
			}
			SetAssignedUserPercent(sNewNamePerc, sAddUserId, dAssignPerc);
		}

		/// <summary>
		/// Rebuilds the "Name[perc%]" string from the id:percent list and applies it again with no
		/// pin. Entries that start with the given id, and any whose user cannot be found, are left
		/// out.
		/// </summary>
		public void RemoveAssignedUserPercent(string sRemoveUserId)
		{
			if (string.IsNullOrEmpty(sRemoveUserId))
				return;
			string sNamePerc = GetAssignedUserPercentAsString();
			if (sNamePerc == null) sNamePerc = "";

			string sUserIds = "";
			string sUserNamePerc = "";
			GetGlobalUserSet().ConvertResourceNamesToUserIds(sNamePerc, ref sUserIds, ref sUserNamePerc);
			if (sUserIds.IndexOf(sRemoveUserId) < 0)
				return;   // Already removed...
			if (string.IsNullOrEmpty(sUserNamePerc))
				return;   // No assignments...

			string sNewNamePerc = "";
			string[] ItemArray = sUserNamePerc.Split(',');
			foreach (string sItem in ItemArray)
			{
				if (!sItem.StartsWith(sRemoveUserId))
				{
					string sUserId = "";
					double dPerc = 0;
					string[] ItemBits = sItem.Split(':');
					if (ItemBits != null && ItemBits.Length > 0)
					{
						sUserId = ItemBits[0];
					}
					if (ItemBits != null && ItemBits.Length > 1)
					{
						dPerc = Globals.StringToDouble(ItemBits[1]);
					}
					UserSet MyUserSet = GetUserSet(sUserId);
					if (MyUserSet != null)
					{
						string sUserName = MyUserSet.GetName();
						if (!string.IsNullOrEmpty(sNewNamePerc))
						{
							sNewNamePerc += ",";
						}
						sNewNamePerc += sUserName;
						sNewNamePerc += "[" + dPerc.ToString() + "%]";
					}
				}
			}
			SetAssignedUserPercent(sNewNamePerc, "", -1);
		}

		/// <summary>
		/// Rebuilds the assignment string with the given user's percent replaced and the other
		/// percents kept, then applies it again with that user pinned to the new percent.
		/// </summary>
		public void ChangeAssignedUserPercent(string sSetAssignUserId, double dNewAssignPerc)
		{
			string sNamePerc = GetAssignedUserPercentAsString();
			if (sNamePerc == null) sNamePerc = "";

			string sUserIds = "";
			string sUserNamePerc = "";
			GetGlobalUserSet().ConvertResourceNamesToUserIds(sNamePerc, ref sUserIds, ref sUserNamePerc);
			if (sUserIds.IndexOf(sSetAssignUserId) < 0)
				return;   // No assignments to change...
			if (string.IsNullOrEmpty(sUserNamePerc))
				return;   // No assignments...

			string sNewNamePerc = "";
			string[] ItemArray = sUserNamePerc.Split(',');
			foreach (string sItem in ItemArray)
			{
				string sUserId = "";
				double dPerc = 0;
				string[] ItemBits = sItem.Split(':');
				if (ItemBits != null && ItemBits.Length > 0)
				{
					sUserId = ItemBits[0];
				}
				if (ItemBits != null && ItemBits.Length > 1)
				{
					dPerc = Globals.StringToDouble(ItemBits[1]);
				}
				if (sItem.StartsWith(sSetAssignUserId))
				{
					dPerc = dNewAssignPerc;
				}
				UserSet MyUserSet = GetUserSet(sUserId);
				if (MyUserSet != null)
				{
					string sUserName = MyUserSet.GetName();
					if (!string.IsNullOrEmpty(sNewNamePerc))
					{
						sNewNamePerc += ",";
					}
					sNewNamePerc += sUserName;
					sNewNamePerc += "[" + dPerc.ToString() + "%]";
				}
			}
			SetAssignedUserPercent(sNewNamePerc, sSetAssignUserId, dNewAssignPerc);
		}

		/// <summary>
		/// Works like ChangeAssignedUserPercent but on hours. It starts from
		/// GetAssignedUserHoursAsString and rebuilds "Name[hours]" entries with the chosen user's
		/// hours replaced. That user is passed as the pin, so FixUserAssignHours keeps the value
		/// while the others absorb the difference.
		/// </summary>
		public void ChangeAssignedUserHours(string sSetAssignUserId, double dNewAssignHours)
		{
			string sNameHours = GetAssignedUserHoursAsString();
			if (sNameHours == null) sNameHours = "";

			string sUserIds = "";
			string sUserNameHours = "";
			GetGlobalUserSet().ConvertResourceNamesToUserIds(sNameHours, ref sUserIds, ref sUserNameHours);
			if (sUserIds.IndexOf(sSetAssignUserId) < 0)
				return;   // No assignments to change...
			if (string.IsNullOrEmpty(sUserNameHours))
				return;   // No assignments...

			string sNewNameHours = "";
			string[] ItemArray = sUserNameHours.Split(',');
			foreach (string sItem in ItemArray)
			{
				string sUserId = "";
				double dHours = 0;
				string[] ItemBits = sItem.Split(':');
				if (ItemBits != null && ItemBits.Length > 0)
				{
					sUserId = ItemBits[0];
				}
				if (ItemBits != null && ItemBits.Length > 1)
				{
					dHours = Globals.StringToDouble(ItemBits[1]);
				}
				if (sItem.StartsWith(sSetAssignUserId))
				{
					dHours = dNewAssignHours;
				}
				UserSet MyUserSet = GetUserSet(sUserId);
				if (MyUserSet != null)
				{
					string sUserName = MyUserSet.GetName();
					if (!string.IsNullOrEmpty(sNewNameHours))
					{
						sNewNameHours += ",";
					}
					sNewNameHours += sUserName;
					sNewNameHours += "[" + dHours.ToString() + "]";
				}
			}
			SetAssignedUserHours(sNewNameHours, sSetAssignUserId, dNewAssignHours);
		}

		/// <summary>
		/// Lists the hours recorded per user for this task as "Name[hours]" with two decimals. User
		/// ids and hours must pair one to one or the method throws, and unresolved users are
		/// skipped.
		/// </summary>
		public string GetActualWorkByUserAsString()
		{
			List<string> UserIds = new List<string>();
			List<double> Hours = new List<double>();
			QueryUserHours(GetGUID(), out UserIds, out Hours);
			if (UserIds.Count != Hours.Count)
			{
				throw new Exception("UserIds.Count does not equal Hours.Count");
			}
			string ret = "";
			int nCount = UserIds.Count;
			for (int i=0; i<nCount; ++i)
			{
				string sUserId = UserIds[i];
				double dHours = Hours[i];
				UserSet MyUserSet = GetUserSet(sUserId);
				if (MyUserSet != null)
				{
					string sUserName = MyUserSet.GetName();
					if (!string.IsNullOrEmpty(ret))
					{
						ret += ",";
					}
					ret += sUserName + "[" + dHours.ToString("F2") + "]";
				}
			}
			return ret;
		}

		public string GetSkills()
		{
			return GetValue("Skills");
		}

		public List<string> GetSkillsAsList()
		{
			return Globals.StringToList(GetValue("Skills"));
		}

		/// <summary>
		/// Returns the first entry of the Skills list, trimmed, or an empty string when there is
		/// none.
		/// </summary>
		public string GetFirstSkill()
		{
			List<string> Skills = GetSkillsAsList();
			if (Skills == null || Skills.Count == 0)
			{
				return "";
			}
			string sSkill = Skills[0];
			if (string.IsNullOrEmpty(sSkill))
			{
				return "";
			}
			sSkill = sSkill.Trim();
			return sSkill;
		}

		/// <summary>
		/// Checks every row loaded in this set's table. Each row's task is loaded by GUID and its
		/// Skills value read, and names of tasks with empty skills are collected once each. Those
		/// names are appended to the error message, one per line. It returns false with a message
		/// when nothing was queried or the table is empty. Rows whose task lookup returns null are
		/// not reported.
		/// </summary>
		public bool CheckAllTasksHaveSkills(out string sError)
		{
			sError = "";
			if (Tables == null || Tables.Count == 0)
			{
				sError = "Project tasks have not been queried";
				return false;
			}
			DataTable TaskTable = Tables[sDbTable];
			if (TaskTable == null || TaskTable.Rows.Count == 0)
			{
				sError = "There are no project tasks in the list";
				return false;
			}
			List<string> ErrorList = new List<string>();
			foreach (DataRow TaskRow in TaskTable.Rows)
			{
				string sName = TaskRow["Name"].ToString();
				string sGuid = TaskRow["GUID"].ToString();
				ProjectTaskSet TaskSet = GetProjectTaskSet(sGuid);
				if (TaskSet != null)
				{
					string sSkills = TaskSet.GetSkills();
					if (string.IsNullOrEmpty(sSkills))
					{
						if (ErrorList.IndexOf(sName) == -1)
						{
							ErrorList.Add(sName);
						}
					}
				}
			}

			if (ErrorList.Count > 0)
			{
				sError = "Some project tasks don't have skills. Please enter skills for each task and then try again.\r\n\r\nSee the \"Skills\" property in Project Tasks.";
				sError += "\r\n";
				foreach (string sName in ErrorList)
				{
					sError += "\r\n";
					sError += sName;
				}
				return false;
			}
			return true;
		}
	}
}
