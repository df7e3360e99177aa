/*
 * Holds one scheduler entry: its period, when it last started, and the name of the JobScheduler
 * method it runs. JobScheduler calls ShouldRunNow, which recomputes RunNext from LastRun and
 * RunPeriod. If the job is due, JobScheduler then calls Start, which stamps LastRun and invokes
 * the named public method by reflection on the same thread. bInProgress keeps a job that is
 * already running from starting again.
 */
using System;
using System.Reflection;

namespace StScheduler
{
	public class ScheduledJob
	{
		private JobScheduler JobScheduler;
		public string sName            = "";
		/// <summary>
		/// Must name a public, parameterless method of JobScheduler, because it is looked up by
		/// name and invoked with a null argument list.
		/// </summary>
		public string sRunFunction = "";

		public JobScheduler.SCHEDULE_PERIOD RunPeriod = JobScheduler.SCHEDULE_PERIOD.DAY;
		public DateTime RunNext      = DateTime.Now;   // Now
		/// <summary>
		/// MinValue means never run; the checks below treat any year before 1970 as that state.
		/// </summary>
		public DateTime LastRun      = DateTime.MinValue;   // Never
		/// <summary>
		/// MinValue turns alignment off. When it is set, only its minute, hour, weekday, day or
		/// month part is used, depending on RunPeriod.
		/// </summary>
		public DateTime RunExactlyAt = DateTime.MinValue;   // Whenever Run condition is met

		public bool bInProgress = false;

		//#######################################################################

		public ScheduledJob(JobScheduler JobScheduler, string name, string function, JobScheduler.SCHEDULE_PERIOD period)
		{
			this.JobScheduler = JobScheduler;

			sName        = name;
			sRunFunction = function;
			RunPeriod    = period;
      
			bInProgress = false;
		}

		//-----------------------------------------------------------------------
    
		public void Start()
		{
			if (bInProgress) return;

			// LastRun is stamped before the work, so periods count from the start of a run: a
			// five-minute job started at 10:00 that takes two minutes is due again at 10:05.
			LastRun = DateTime.Now;
			DoWork();
		}

		//-----------------------------------------------------------------------
    
		public bool ShouldRunNow()
		{
			if (bInProgress) return false;
			if (LastRun.Year < 1970) return true;

			SetupRunNext();
			if (DateTime.Now >= RunNext) return true;

			return false;
		}

		//-----------------------------------------------------------------------
    
		public void SetupRunNext()
		{
			if (LastRun.Year < 1970)
			{
				RunNext = DateTime.Now;
				return;
			}

			switch (RunPeriod)
			{
				case JobScheduler.SCHEDULE_PERIOD.MINUTE1:
					RunNext = LastRun.AddMinutes(1);
					// For minute periods, an exact time only drops the seconds: a last run at
					// 10:03:27 with MINUTE5 gives 10:08:00.
					if (RunExactlyAt.Year > 1970)
					{
						RunNext = new DateTime(RunNext.Year, RunNext.Month, RunNext.Day, RunNext.Hour, RunNext.Minute, 0);
					}
					break;
				case JobScheduler.SCHEDULE_PERIOD.MINUTE2:
					RunNext = LastRun.AddMinutes(2);
					if (RunExactlyAt.Year > 1970)
					{
						RunNext = new DateTime(RunNext.Year, RunNext.Month, RunNext.Day, RunNext.Hour, RunNext.Minute, 0);
					}
					break;
				case JobScheduler.SCHEDULE_PERIOD.MINUTE5:
					RunNext = LastRun.AddMinutes(5);
					if (RunExactlyAt.Year > 1970)
					{
						RunNext = new DateTime(RunNext.Year, RunNext.Month, RunNext.Day, RunNext.Hour, RunNext.Minute, 0);
					}
					break;
				case JobScheduler.SCHEDULE_PERIOD.HOUR:
					RunNext = LastRun.AddHours(1);
					if (RunExactlyAt.Year > 1970)
					{
						// HOUR keeps the next hour but takes the minute from RunExactlyAt: a last
						// run at 10:03 with minute 15 gives 11:15.
						RunNext = new DateTime(RunNext.Year, RunNext.Month, RunNext.Day, RunNext.Hour, RunExactlyAt.Minute, 0);
					}
					break;
				case JobScheduler.SCHEDULE_PERIOD.DAY:
					RunNext = LastRun.AddDays(1);
					if (RunExactlyAt.Year > 1970)
					{
						RunNext = new DateTime(RunNext.Year, RunNext.Month, RunNext.Day, RunExactlyAt.Hour, 0, 0);
					}
					break;
				case JobScheduler.SCHEDULE_PERIOD.WEEK:
					RunNext = LastRun.AddDays(7);
					if (RunExactlyAt.Year > 1970)
					{
						// The weekday and hour come from RunExactlyAt: their next time after LastRun.
						RunNext = LastRun.Date.AddDays(((int)RunExactlyAt.DayOfWeek - (int)LastRun.DayOfWeek + 7) % 7).AddHours(RunExactlyAt.Hour);
						// Example: a last run on Wednesday at 14:00, with RunExactlyAt on a Monday
						// at hour 9, gives (1 - 3 + 7) % 7 = 5 days, so the next Monday at 09:00.
						// The same weekday at an hour not after LastRun gives offset 0 and a time
						// no later than LastRun, so a week is added.
						if (RunNext <= LastRun)
						{
							RunNext = RunNext.AddDays(7);
						}
					}
					break;
				case JobScheduler.SCHEDULE_PERIOD.MONTH:
					RunNext = LastRun.AddMonths(1);
					if (RunExactlyAt.Year > 1970)
					{
						// The day is clamped to the month's length, so day 31 becomes the 28th or
						// 29th in February.
						RunNext = new DateTime(RunNext.Year, RunNext.Month, Math.Min(RunExactlyAt.Day, DateTime.DaysInMonth(RunNext.Year, RunNext.Month)), RunExactlyAt.Hour, 0, 0);
					}
					break;
				case JobScheduler.SCHEDULE_PERIOD.YEAR:
					RunNext = LastRun.AddYears(1);
					if (RunExactlyAt.Year > 1970)
					{
						RunNext = new DateTime(RunNext.Year, RunExactlyAt.Month, Math.Min(RunExactlyAt.Day, DateTime.DaysInMonth(RunNext.Year, RunExactlyAt.Month)), RunExactlyAt.Hour, 0, 0);
					}
					break;
			}

			// An overdue time is moved up to now, so ShouldRunNow treats it as due at once.
			if (RunNext < DateTime.Now) RunNext = DateTime.Now;
		}
    
		//-----------------------------------------------------------------------

		private void DoWork()
		{
			bInProgress = true;
			
			// Any exception, whether from a missing method or from inside the task, is caught here
			// so it never reaches the scheduler loop. bInProgress is reset afterwards either way.
			try
			{
				if (JobScheduler != null)
					InvokeMethod(JobScheduler, sRunFunction, null);
				
				System.Threading.Thread.Sleep(0);	// Give other threads a chance
			}
			catch (Exception ex)
			{
				string sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
			}
			
			bInProgress = false;
		}

		//-----------------------------------------------------------------------

		public static bool HasMethod(object objectToCheck, string methodName)
		{
			MethodInfo mi = GetMethod(objectToCheck, methodName);

			return (mi != null);
		}

		//-----------------------------------------------------------------------

		public static MethodInfo GetMethod(object objectToCheck, string methodName)
		{
			var type      = objectToCheck.GetType();
			if (type == null) return null;
			// Type.GetMethod with only a name finds public methods only, and throws
			// AmbiguousMatchException if the name is overloaded.
			return type.GetMethod(methodName);
		}

		//-----------------------------------------------------------------------

		public static object InvokeMethod(object objectToCheck, string methodName, object[] parameters)
		{
			MethodInfo methodInfo = GetMethod(objectToCheck, methodName);
			if (methodInfo == null)
			{
				// Throws instead of returning null, so a misspelled run function surfaces as an
				// exception that DoWork catches.
				throw new Exception("Method does not exist: " + methodName);
			}

			return methodInfo.Invoke(objectToCheck, parameters);
		}
	}
}
