/*
 * Predicts, entirely in memory, how a batch of date edits or a shift of chosen tasks ripples
 * through linked tasks, and returns each task's resulting start, finish and due dates with counts
 * of what moved. Predict and PredictMove build a Sim from the input tasks, which holds per-task
 * link and mode records (Meta) and stored dates (Db), and then run Sim.Run or Sim.RunMove on a
 * thread with a 256 MB stack. Each edit goes through SetStartDateUpdate, SetFinishDateUpdate or
 * SetDueDateUpdate. These recalculate the task from its calculation modes, write it back with
 * Update, and recurse through successors when the task's CalcStart is 0 or through predecessors
 * otherwise. Working copies are loaded with Load in the user's time zone and written back in local
 * time, so the Db dictionary is the shared state every step reads and changes. A DeclineException
 * anywhere stops the run and becomes a declined result instead of partial dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace cysafen
{
    /// <summary>
    /// Dependent-date model for bulk date changes in a project schedule.
    ///
    /// PURE IN-MEMORY ENGINE: it reads the task records it is handed and returns
    /// the dates it predicts. It never reads or writes the schedule itself.
    ///
    /// Dates that carry a time of day are converted from local time into the
    /// user's time zone while the engine works on them, and back again when they
    /// are stored; date-only values are left as they are.
    /// </summary>
    public static class AiDateModel
    {
        /// <summary>Deepest date cascade before the model declines.</summary>
        private const int MaxDepth = 6000;

        /// <summary>Thrown when the model cannot predict a result; the run is
        /// reported as declined rather than partly written.</summary>
        private sealed class DeclineException : Exception
        {
            /// <summary>
            /// The message becomes the Reason of the declined result that Predict and PredictMove
            /// return.
            /// </summary>
            public DeclineException(string s) : base(s) { }
        }

        /// <summary>A predecessor/successor entry: task id, link type and lag.</summary>
        private class Ent
        {
            public string Id = "";
            /// <summary>
            /// The two-letter link type. An entry written without brackets, or with fewer than two
            /// characters inside them, keeps FS. Types are upper-cased when parsed, so the ordinal
            /// comparisons elsewhere match.
            /// </summary>
            public string Type = "FS";   // FS, SS, FF, SF, AL
            /// <summary>
            /// Parsed with the invariant culture from the text after the type, and stays 0 when
            /// absent or unparsable. In AddCalendarDuration the whole part moves calendar days and
            /// the fraction is scaled onto an eight-hour working day.
            /// </summary>
            public double Lag;           // days
        }

        /// <summary>The task records the engine reads: the task's duration, how its
        /// dates are calculated, and its links.</summary>
        private class Meta
        {
            public string Id = "";
            /// <summary>
            /// Divided by 3600 it becomes the hours that the BuildStartStopTimes methods lay over
            /// working days. As a plain TimeSpan it sets an SF successor's start back from its
            /// finish.
            /// </summary>
            public int Duration;          // seconds
            /// <summary>
            /// As the code uses it: 0 means the start is set directly and drives successors, 1
            /// means it is derived from the finish and Duration, 2 means the finish minus CalDur,
            /// and 3 declines the run.
            /// </summary>
            public int CalcStart;         // 0,1,2,3
            /// <summary>
            /// As the code uses it: 0 means start plus Duration over working hours, 1 means start
            /// plus CalDur, 2 means the finish is kept as set and is the only mode in which it is
            /// editable, and 3 declines the run.
            /// </summary>
            public int CalcFinish;        // 0,1,2,3
            /// <summary>
            /// 1 makes the due date copy the finish whenever the finish is recalculated; 0 makes
            /// the due date editable.
            /// </summary>
            public int CalcDue;           // 0,1
            public bool Completed;
            /// <summary>
            /// True when the raw predecessor text is non-empty, even if no entry in it parses.
            /// RunMove moves a task directly only when this is false.
            /// </summary>
            public bool RawPreds;         // the task has a predecessor field
            /// <summary>
            /// Preds decides HasPredecessors and which tasks are visited upstream. Succs decides
            /// which tasks are visited downstream and, through LinkOf, the type and lag of every
            /// link.
            /// </summary>
            public List<Ent> Preds = new List<Ent>();
            public List<Ent> Succs = new List<Ent>();
        }

        /// <summary>The timed task records the engine returns its result in.</summary>
        private class Db
        {
            /// <summary>
            /// Dates as stored, in local time. MinValue marks an absent date, and Clean turns any
            /// pre-1970 value into it.
            /// </summary>
            public DateTime Start, Finish, Due;   // MinValue = none
            /// <summary>
            /// Elapsed calendar seconds from start to finish, written by CalcCalendarDuration.
            /// CalcFinish 1 and CalcStart 2 read it instead as the span to add or subtract.
            /// </summary>
            public int CalDur;                    // seconds
        }

        /// <summary>A task in this run: its record and a working copy of its dates
        /// in the user's time zone.</summary>
        private class Inst
        {
            /// <summary>
            /// The same Meta object the dictionary holds, so every copy of a task shares its links
            /// and modes.
            /// </summary>
            public Meta M;
            /// <summary>
            /// The stored dates passed through Fwd. They change freely during a recalculation and
            /// reach Dbs only through Update.
            /// </summary>
            public DateTime Start, Finish, Due;   // MinValue = none
            public int CalDur;                    // seconds
        }

        /// <summary>
        /// Holds one run's state: the task records, the stored dates and the recursion counters.
        /// Predict and PredictMove each build a new one for a single call.
        /// </summary>
        private sealed class Sim
        {
            /// <summary>
            /// May be null, in which case Fwd and Back return dates unchanged.
            /// </summary>
            private readonly TimeZoneInfo Zone;
            /// <summary>
            /// Used only when a task has no start, and only if it lies after the current time.
            /// </summary>
            private readonly DateTime ProjStart;
            /// <summary>
            /// Ids of tasks outside this run's project. Load declines the run when a link reaches
            /// one of them.
            /// </summary>
            private readonly ISet<string> Other;
            /// <summary>
            /// Nesting of UpdateDatesFromPredecessors and UpdateDatesFromSuccessors. Each raises it
            /// on entry and lowers it in a finally, so a decline unwinds it; going past MaxDepth
            /// declines.
            /// </summary>
            private int Depth;
            /// <summary>
            /// Nesting of AL due-date updates inside one another. More than 1000 declines the run
            /// as a loop.
            /// </summary>
            private int AlNest;
            /// <summary>
            /// Keyed case-insensitively, like every other id lookup here, so "a1" and "A1" name the
            /// same task.
            /// </summary>
            private readonly Dictionary<string, Meta> Metas = new Dictionary<string, Meta>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, Db> Dbs = new Dictionary<string, Db>(StringComparer.OrdinalIgnoreCase);

            public Sim(TimeZoneInfo zone, DateTime projStart, IList<AiDateTaskIn> tasks, ISet<string> other)
            {
                Zone = zone;
                ProjStart = projStart;
                // An absent set becomes empty so Load can test it without a null check.
                Other = other ?? new HashSet<string>();
                foreach (var t in tasks)
                {
                    // A repeated id overwrites the earlier entry in both dictionaries, so the last
                    // task with that id wins.
                    Metas[t.Id] = new Meta
                    {
                        Id = t.Id,
                        Duration = t.Duration,
                        CalcStart = t.CalcStart,
                        CalcFinish = t.CalcFinish,
                        CalcDue = t.CalcDue,
                        Completed = t.Completed,
                        RawPreds = !string.IsNullOrEmpty(t.Predecessors),
                        Preds = ParseLinks(t.Predecessors),
                        Succs = ParseLinks(t.Successors)
                    };
                    // Stored dates stay in local time. Pre-1970 values become none here, so the
                    // Year checks downstream see MinValue.
                    Dbs[t.Id] = new Db
                    {
                        Start = Clean(t.Start),
                        Finish = Clean(t.Finish),
                        Due = Clean(t.Due),
                        CalDur = t.CalendarDuration
                    };
                }
            }

            /// <summary>A date before 1970 counts as none.</summary>
            private static DateTime Clean(DateTime d)
            {
                return d.Year < 1970 ? DateTime.MinValue : d;
            }

            /// <summary>A local date moved into the user's time zone.</summary>
            private DateTime Fwd(DateTime d)
            {
                // A null zone or an absent date passes through untouched.
                if (Zone == null || d.Year < 1970) return d;
                if (d.Hour == 0 && d.Minute == 0 && d.Second == 0) return d;   // exact date-only value
                return TimeZoneInfo.ConvertTime(d, TimeZoneInfo.Local, Zone);
            }

            /// <summary>The other way: a date in the user's time zone back to local time.</summary>
            private DateTime Back(DateTime d)
            {
                if (Zone == null || d.Year < 1970) return d;
                if (d.Hour == 0 && d.Minute == 0 && d.Second == 0) return d;   // exact date-only value
                return TimeZoneInfo.ConvertTime(d, Zone, TimeZoneInfo.Local);
            }

            private Inst Load(string sId)
            {
                Meta m;
                // An id not in this run returns null and callers skip it, unless it belongs to
                // another project, which declines the run.
                if (!Metas.TryGetValue(sId, out m))
                {
                    if (Other.Contains(sId))
                        throw new DeclineException("a task in another project is linked");
                    return null;
                }
                var db = Dbs[sId];
                // Each call builds a new Inst, so two loads of the same id are independent copies
                // until one of them is written with Update.
                return new Inst
                {
                    M = m,
                    Start = Fwd(db.Start),
                    Finish = Fwd(db.Finish),
                    Due = Fwd(db.Due),
                    CalDur = db.CalDur
                };
            }

            /// <summary>Store the dates back onto the task's record at once, so a
            /// series of changes has a single base to start from, and reload the
            /// copy from the stored record.</summary>
            private void Update(Inst T)
            {
                // Dates go back to local time, are cleaned and stored, and are then re-read
                // through Fwd so the working copy matches what a later Load sees.
                var db = Dbs[T.M.Id];
                db.Start = Clean(Back(T.Start));
                db.Finish = Clean(Back(T.Finish));
                db.Due = Clean(Back(T.Due));
                db.CalDur = T.CalDur;
                T.Start = Fwd(db.Start);
                T.Finish = Fwd(db.Finish);
                T.Due = Fwd(db.Due);
            }

            /// <summary>The date cut to whole seconds; a date before 1970 becomes none.</summary>
            private static DateTime Norm(DateTime t)
            {
                if (t.Year < 1970) return DateTime.MinValue;
                // Drops the sub-second ticks, e.g. 10:15:30.750 becomes 10:15:30.
                return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond);
            }

            /// <summary>
            /// These change only the working copy, through Norm. Nothing is stored or cascaded
            /// until Update and the callers' cascade run.
            /// </summary>
            private static void SetStartNoUpdate(Inst T, DateTime t) { T.Start = Norm(t); }
            private static void SetFinishNoUpdate(Inst T, DateTime t) { T.Finish = Norm(t); }
            private static void SetDueNoUpdate(Inst T, DateTime t) { T.Due = Norm(t); }

            private static bool HasPredecessors(Inst T, string sType)
            {
                // The comparison is case-sensitive. ParseLinks upper-cases types, so "ss" in the
                // raw text counts as SS.
                return T.M.Preds.Any(e => e.Type == sType);
            }

            private static void LinkOf(Inst Pred, string sSuccId, out string sType, out double dLag)
            {
                sType = ""; dLag = 0;
                // Uses the first matching entry in the predecessor's successor list. With no match
                // the type stays empty and the lag 0, which GetAllPredecessorDates and
                // GetAllSuccessorDates treat as FS.
                var e = Pred.M.Succs.FirstOrDefault(x => string.Equals(x.Id, sSuccId, StringComparison.OrdinalIgnoreCase));
                if (e != null) { sType = e.Type; dLag = e.Lag; }
            }

            /// <summary>
            /// Snaps a time forward onto a working day of 8:00 to 17:00 with lunch at 12:00. Only
            /// hour 0 and hours from 17 on go to 8:00, and minutes are kept: Friday 17:30 steps to
            /// Saturday 8:30 and then past the weekend to Monday 8:30.
            /// </summary>
            private static void SkipToNextWorkingHour(ref DateTime t, bool bSkipWeekend = true)
            {
                // Outside working hours go forward to 8:00.
                if (t.Hour == 0 || t.Hour >= 17)
                {
                    // Whole hours are added, so minutes and seconds survive. From 17:00 the loop
                    // crosses midnight to reach 8:00 the next day.
                    while (t.Hour != 8)
                        t = t.AddHours(1);
                }
                if (bSkipWeekend)
                {
                    // Saturday is checked before Sunday, so a Saturday moves two days to Monday.
                    if (t.DayOfWeek == DayOfWeek.Saturday)
                        t = t.AddDays(1);
                    if (t.DayOfWeek == DayOfWeek.Sunday)
                        t = t.AddDays(1);
                }
                // Skip the lunch hour.
                if (t.Hour == 12)
                    t = t.AddHours(1);
            }

            /// <summary>
            /// Snaps a time backward. Any hour up to 8 steps back to 17:00 of the previous day:
            /// Monday 8:00 becomes Sunday 17:00 and, with weekends skipped, Friday 17:00. Hour 13
            /// drops to 12.
            /// </summary>
            private static void SkipToPrevWorkingHour(ref DateTime t, bool bSkipWeekend = true)
            {
                // When Project reports a date that falls outside of working hours then it reports a working hour date.
                // It normally reports the next available working hour, but when reporting a date that falls before an hours work, ie at midnight
                // then the previous working date / hour (5pm Friday of the day before is reported).
                if (t.Hour <= 8)
                {
                    while (t.Hour != 17)
                        t = t.AddHours(-1);
                }
                if (bSkipWeekend)
                {
                    // Sunday is checked first, so a Sunday falls back two days to Friday.
                    if (t.DayOfWeek == DayOfWeek.Sunday)
                        t = t.AddDays(-1);
                    if (t.DayOfWeek == DayOfWeek.Saturday)
                        t = t.AddDays(-1);
                }
                if (t.Hour == 13)
                    t = t.AddHours(-1);
            }

            /// <summary>
            /// Whole days are added as calendar days and snapped; the fractional day is scaled to a
            /// share of an eight-hour day and stepped hour by hour. Monday 10:00 plus 1.5 days
            /// reaches Tuesday 10:00. The half day is 12 hours, scaled to 4, stepping to 11:00,
            /// 12:00 (jumped to 13:00), 14:00 and 15:00, which gives Tuesday 15:00. Negative days
            /// step backward without skipping weekends.
            /// </summary>
            private static DateTime AddCalendarDuration(DateTime Time, double dDays)
            {
                DateTime NewTime = Time;
                int iDays = (int)dDays;
                bool forward = dDays >= 0;
                NewTime = NewTime.AddDays(iDays);
                if (forward) SkipToNextWorkingHour(ref NewTime); else SkipToPrevWorkingHour(ref NewTime, false);
                // The fraction's hours, minutes and seconds are read from the span between today's
                // date and today plus dDays. Its components carry the sign of dDays, e.g. -1.5
                // gives -12 hours.
                var dt1 = DateTime.Now.Date;
                var dt2 = dt1.AddDays(dDays);
                TimeSpan ts = dt2 - DateTime.Now.Date;
                int iHours = ts.Hours, iMinutes = ts.Minutes, iSeconds = ts.Seconds;
                if (iHours != 0 || iMinutes != 0 || iSeconds != 0)
                {
                    //  we have fractional hours so do one more
                    if (NewTime.Hour == 0)
                        NewTime = new DateTime(NewTime.Year, NewTime.Month, NewTime.Day, 8, 0, 0);
                    // 24 hours scale to 8 working hours, truncated: 12 becomes 4 and 2 becomes 0.
                    // Minutes and seconds are added afterwards without scaling.
                    iHours = (int)((double)iHours / 24.0 * 8.0);
                    for (int i = 0; i < Math.Abs(iHours); i++)
                    {
                        if (forward) SkipToNextWorkingHour(ref NewTime); else SkipToPrevWorkingHour(ref NewTime, false);
                        if (forward) NewTime = NewTime.AddHours(1); else NewTime = NewTime.AddHours(-1);
                    }
                    // A last snap after the hour steps keeps the result off lunch and moves a
                    // 17:00 result to the next working morning before minutes are added.
                    if (forward) SkipToNextWorkingHour(ref NewTime); else SkipToPrevWorkingHour(ref NewTime, false);
                    NewTime = NewTime.AddMinutes(iMinutes);
                    NewTime = NewTime.AddSeconds(iSeconds);
                }
                return NewTime;
            }

            /// <summary>
            /// Uses the task's own start. Without one it uses the project start if that is later
            /// than now, returned with no further adjustment, or otherwise today at 8:00. A
            /// midnight start becomes 8:00 that day, and a weekend start moves to Monday.
            /// </summary>
            private DateTime GetCalculatedStartTime(Inst T)
            {
                DateTime dtStartTime = T.Start;
                if (T.Start.Year < 1970)
                {
                    // The project start is cleaned and moved into the user's zone like task dates
                    // before it is compared with now.
                    DateTime PDate = Fwd(Clean(ProjStart));
                    if (PDate.Year > 1970 && PDate > DateTime.Now)
                        return PDate;
                    dtStartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
                }
                if (dtStartTime.Hour == 0 && dtStartTime.Minute == 0 && dtStartTime.Second == 0)
                    dtStartTime = new DateTime(dtStartTime.Year, dtStartTime.Month, dtStartTime.Day, 8, 0, 0);
                if (dtStartTime.DayOfWeek == DayOfWeek.Saturday) dtStartTime = dtStartTime.AddDays(1);
                if (dtStartTime.DayOfWeek == DayOfWeek.Sunday) dtStartTime = dtStartTime.AddDays(1);
                return dtStartTime;
            }

            /// <summary>
            /// Lays out dHours of work from the calculated start as alternating segment starts and
            /// stops, one pair per working day with lunch skipped, and the last entry is the
            /// finish. Monday 8:00 with 10 hours gives Monday 8:00, Monday 17:00, Tuesday 8:00,
            /// Tuesday 10:00.
            /// </summary>
            private List<DateTime> BuildStartStopTimesFromTaskStartDate(Inst T, double dHours)
            {
                var StartStops = new List<DateTime>();
                DateTime dtStartDate = GetCalculatedStartTime(T);
                DateTime dtEndDate = dtStartDate;
                // Above 1000 hours no layout is done. The hours become whole eight-hour days added
                // as calendar days, and only two entries come back: the start cut to the hour, and
                // the end. 1600 hours adds 200 calendar days.
                if (dHours > 1000)
                {
                    long lDays = (long)((double)dHours / 8.0);
                    DateTime dtEndTime = dtStartDate.AddDays(lDays);
                    dtStartDate = new DateTime(dtStartDate.Year, dtStartDate.Month, dtStartDate.Day, dtStartDate.Hour, 0, 0);
                    StartStops.Add(dtStartDate);
                    StartStops.Add(dtEndTime);
                    return StartStops;
                }
                SkipToNextWorkingHour(ref dtStartDate);
                dtEndDate = dtStartDate;
                do
                {
                    dtEndDate = dtStartDate;
                    StartStops.Add(dtStartDate);
                    // Each pass consumes one hour; reaching 12:00 jumps to 13:00 so lunch costs
                    // nothing. The segment ends at 17:00.
                    while (dHours > 0 && dtEndDate.Hour < 17)
                    {
                        // A remainder under an hour is added as a fraction and ends the layout,
                        // e.g. 0.5 puts the stop 30 minutes later.
                        if (dHours > 0 && dHours < 1.0) { dtEndDate = dtEndDate.AddHours(dHours); dHours = 0; break; }
                        dtEndDate = dtEndDate.AddHours(1);
                        dHours--;
                        if (dtEndDate.Hour == 12)
                            dtEndDate = dtEndDate.AddHours(1);
                    }
                    StartStops.Add(dtEndDate);
                    // Laying out stops once a stop passes the year 2100, even with hours left.
                    if (dtEndDate.Year > 2100) break;   // guard
                    dtStartDate = dtEndDate;
                    // The next segment begins at the next working hour, normally 8:00 the
                    // following working day.
                    SkipToNextWorkingHour(ref dtStartDate);
                    dtEndDate = dtStartDate;
                } while (dHours > 0);
                return StartStops;
            }

            /// <summary>
            /// Lays out dHours backward so they end at the task's finish. Each day's segment is
            /// appended as a start, stop pair from the latest day to the earliest. Tuesday 10:00
            /// with 10 hours gives Tuesday 8:00, Tuesday 10:00, Monday 8:00, Monday 17:00.
            /// </summary>
            private List<DateTime> BuildStartStopTimesFromTaskFinishDate(Inst T, double dHours)
            {
                var StartStops = new List<DateTime>();
                // When no finish is stored, GetFinishDate derives one by laying the work out
                // forward from the start.
                DateTime dtEndDate = GetFinishDate(T);
                DateTime dtStartDate = dtEndDate;
                if (dHours > 1000)
                {
                    long lDays = (long)((double)dHours / 8.0);
                    dtStartDate = dtEndDate.AddDays(-lDays);
                    dtStartDate = new DateTime(dtStartDate.Year, dtStartDate.Month, dtStartDate.Day, dtStartDate.Hour, 0, 0);
                    StartStops.Add(dtStartDate);
                    StartStops.Add(dtEndDate);
                    return StartStops;
                }
                SkipToPrevWorkingHour(ref dtEndDate);
                dtStartDate = dtEndDate;
                do
                {
                    dtStartDate = dtEndDate;
                    while (dHours > 0 && dtStartDate.Hour > 8)
                    {
                        if (dHours > 0 && dHours < 1.0) { dtStartDate = dtStartDate.AddHours(-dHours); dHours = 0; break; }
                        dtStartDate = dtStartDate.AddHours(-1.0);
                        dHours--;
                        if (dtStartDate.Hour == 13)
                            dtStartDate = dtStartDate.AddHours(-1.0);
                    }
                    StartStops.Add(dtStartDate);
                    StartStops.Add(dtEndDate);
                    // Laying out stops once a segment start falls before 2020, even with hours
                    // left.
                    if (dtStartDate.Year < 2020) break;   // guard
                    dtEndDate = dtStartDate;
                    SkipToPrevWorkingHour(ref dtEndDate);
                    dtStartDate = dtEndDate;
                } while (dHours > 0);
                return StartStops;
            }

            private DateTime FinishDateFromStartAndDuration(Inst T)
            {
                // Duration in seconds becomes hours, e.g. 36000 becomes 10.
                var StartTimes = BuildStartStopTimesFromTaskStartDate(T, ((double)T.M.Duration / 3600.0));
                if (StartTimes.Count == 0) return DateTime.MinValue;
                return StartTimes[StartTimes.Count - 1];
            }

            private DateTime StartDateFromFinishAndDuration(Inst T)
            {
                var StartTimes = BuildStartStopTimesFromTaskFinishDate(T, ((double)T.M.Duration / 3600.0));
                if (StartTimes.Count == 0) return DateTime.MinValue;
                // Count minus 2 is the start of the last pair appended, which is the earliest
                // working day's start.
                return StartTimes[StartTimes.Count - 2];
            }

            private DateTime GetFinishDate(Inst T)
            {
                // A stored finish is used as it is. Without one the finish is derived again on
                // every call and is not stored here.
                if (T.Finish.Year < 1970) return FinishDateFromStartAndDuration(T);
                return T.Finish;
            }

            /// <summary>The task's finish, moved on by the lag of its link to the other
            /// task when that link is FS or FF.</summary>
            private DateTime GetFinishDateWithLag(Inst T, string sOtherId)
            {
                DateTime Finish = GetFinishDate(T);
                // The finish is snapped before the lag, so a 17:00 finish counts from 8:00 the
                // next working day.
                SkipToNextWorkingHour(ref Finish);
                string sType; double dLag;
                LinkOf(T, sOtherId, out sType, out dLag);
                // A positive lag is discarded for types other than FS and FF. A zero or negative
                // lag passes on, and a negative one moves the finish back.
                if (dLag > 0 && sType != "FS" && sType != "FF") dLag = 0;
                if (dLag == 0) return Finish;
                Finish = AddCalendarDuration(Finish, dLag);
                SkipToNextWorkingHour(ref Finish);
                return Finish;
            }

            private void CalcCalendarDuration(Inst T)
            {
                // In these modes CalDur is an input (CalcFinish 1 adds it to the start, CalcStart
                // 2 subtracts it from the finish), so it is not remeasured.
                if (T.M.CalcFinish == 1 || T.M.CalcStart == 2) return;
                DateTime dtStart = T.Start;
                DateTime dtFinish = GetFinishDate(T);
                if (dtStart.Year < 1970) return;
                if (dtFinish.Year < 1970) return;
                var end = dtFinish;
                // The finish moves forward to a working hour without skipping weekends before
                // measuring. A Monday 8:00 start and a Tuesday 10:00 finish give 26 hours, 93600
                // seconds.
                SkipToNextWorkingHour(ref end, false);
                TimeSpan span = end - dtStart;
                T.CalDur = (int)span.TotalSeconds;
            }

            // ---------------------------------------------------------------
            // Recalculate a task's start from its finish.
            // ---------------------------------------------------------------
            private void CalcStartDate(Inst T)
            {
                int iStartType = T.M.CalcStart;
                if (iStartType == 0) return;
                // A start is derived only when the finish is set directly (CalcFinish 2). In other
                // finish modes the finish comes from the start, and the start is left alone.
                if (T.M.CalcFinish != 2) return;
                DateTime Finish = GetFinishDate(T);
                // Without a finish the start is cleared. Branches 1 and 2 below need a finish, so
                // they do not replace it.
                if (Finish.Year < 1970) SetStartNoUpdate(T, DateTime.MinValue);
                if (iStartType == 1)
                {
                    if (Finish.Year > 1970)
                    {
                        DateTime CalcStart = StartDateFromFinishAndDuration(T);
                        SetStartNoUpdate(T, CalcStart);
                        CalcCalendarDuration(T);
                    }
                }
                else if (iStartType == 2)
                {
                    if (Finish.Year > 1970)
                    {
                        // Calendar seconds become days, e.g. 129600 seconds is 1.5 days,
                        // subtracted from the finish on the working calendar. A negative value
                        // counts as zero.
                        double dCalDur = (double)T.CalDur / 3600.0 / 24.0;
                        if (dCalDur < 0.0) dCalDur = 0.0;
                        SetStartNoUpdate(T, AddCalendarDuration(Finish, -dCalDur));
                    }
                }
                else if (iStartType == 3)
                {
                    // The start comes from the assigned users' schedules, which the
                    // model does not reason about.
                    throw new DeclineException("a task takes its start from its assigned users' schedules");
                }
            }

            // ---------------------------------------------------------------
            // Recalculate a task's finish and calendar duration.
            // ---------------------------------------------------------------
            private void CalcFinishDate(Inst T)
            {
                // Tasks that have dates that are defined by the dates on other tasks, do not move from a forward calulation.
                if (HasPredecessors(T, "FF") || HasPredecessors(T, "SF")) return;
                bool bDue = (T.M.CalcDue == 1) ? true : false;
                int iFinishType = T.M.CalcFinish;
                // With a directly set finish the finish stays, and only the due copy and the
                // calendar duration follow it.
                if (iFinishType == 2)
                {
                    if (bDue) SetDueNoUpdate(T, GetFinishDate(T));
                    CalcCalendarDuration(T);
                }
                DateTime dtStart = T.Start;
                // A task without a start loses its stored finish. GetFinishDate then derives one
                // from the calculated start, and the due date copies that when it follows the
                // finish.
                if (dtStart.Year < 1970)
                {
                    SetFinishNoUpdate(T, DateTime.MinValue);
                    if (bDue) SetDueNoUpdate(T, GetFinishDate(T));
                }
                if (iFinishType == 0)
                {
                    if (dtStart.Year > 1970)
                    {
                        // Mode 0: the finish is the start plus Duration laid over working hours,
                        // then the calendar duration is remeasured from the new dates.
                        DateTime CalcFinish = FinishDateFromStartAndDuration(T);
                        SetFinishNoUpdate(T, CalcFinish);
                        if (bDue) SetDueNoUpdate(T, GetFinishDate(T));
                        CalcCalendarDuration(T);
                    }
                }
                else if (iFinishType == 1)
                {
                    // Mode 1: the stored calendar duration is added to the start instead, e.g.
                    // 86400 seconds moves a Monday 10:00 start to a Tuesday 10:00 finish. CalDur
                    // stays as it was.
                    double dCalDur = (double)T.CalDur / 3600.0 / 24.0;
                    if (dCalDur < 0.0) dCalDur = 0.0;
                    DateTime CalcFinish = AddCalendarDuration(T.Start, dCalDur);
                    SetFinishNoUpdate(T, CalcFinish);
                    if (bDue) SetDueNoUpdate(T, GetFinishDate(T));
                }
                else if (iFinishType == 3)
                {
                    // The finish comes from the assigned users' schedules, which the
                    // model does not reason about.
                    throw new DeclineException("a task takes its finish from its assigned users' schedules");
                }
                // Repeated after every branch so the due date matches the final finish whichever
                // mode ran.
                if (bDue) SetDueNoUpdate(T, GetFinishDate(T));
            }

            /// <summary>
            /// Sets a start and runs the whole chain for it: raise the due date, recalculate start
            /// and finish from the modes, store, then cascade. The visited list is passed through
            /// so one cascade touches each linked task once.
            /// </summary>
            private void SetStartDateUpdate(Inst T, DateTime Time, List<string> UpdatedSuccessors)
            {
                SetStartNoUpdate(T, Time);
                DateTime Start = T.Start;
                DateTime Due = T.Due;
                // A set due date is raised to the new start when it falls before it. An absent due
                // date stays absent.
                if (Due.Year > 1970) SetDueNoUpdate(T, Start > Due ? Start : Due);
                CalcStartDate(T);
                CalcFinishDate(T);
                // Storing before the cascade matters because linked tasks read this one through
                // Load, which sees only stored dates.
                Update(T);
                // A task whose start is set directly drives its successors; one whose start is
                // derived drives its predecessors.
                if (T.M.CalcStart == 0)
                    UpdateSuccessorDatesFromPredecessor(T, T, true, UpdatedSuccessors);
                else
                    UpdatePredecessorDatesFromSuccessor(T, T, true, UpdatedSuccessors);
            }

            /// <summary>Set a finish date and recalculate the task and its linked
            /// tasks; a finish driven by FF or SF links is left alone.</summary>
            private void SetFinishDateUpdate(Inst T, DateTime Time)
            {
                if (HasPredecessors(T, "FF") || HasPredecessors(T, "SF")) return;
                SetFinishNoUpdate(T, Time);
                CalcStartDate(T);
                CalcFinishDate(T);
                Update(T);
                // Each finish edit starts its cascade with a new, empty visited list.
                UpdateSuccessorsOrPredecessors(T);
            }

            /// <summary>
            /// Sets the due date and cascades. It does not call Update itself, so callers store the
            /// task afterwards, as Run and the AL branch do.
            /// </summary>
            private void SetDueDateUpdate(Inst T, DateTime Time)
            {
                SetDueNoUpdate(T, Time);
                bool bHasPredecessors = HasPredecessors(T, "FS") || HasPredecessors(T, "SS") || HasPredecessors(T, "AL");
                DateTime Start = T.Start;
                DateTime Due = T.Due;
                // Without FS, SS or AL predecessors a due date before the start is raised to the
                // start. With them it is kept as given.
                if (Start.Year > 1970 && Due.Year > 1970 && !bHasPredecessors)
                    Due = (Start > Due) ? Start : Due;
                SetDueNoUpdate(T, Due);
                UpdateSuccessorsOrPredecessors(T);
            }

            private void UpdateSuccessorsOrPredecessors(Inst T)
            {
                if (T.M.CalcStart == 0)
                    UpdateSuccessorDatesFromPredecessor(T, T, true, new List<string>());
                else
                    UpdatePredecessorDatesFromSuccessor(T, T, true, new List<string>());
            }

            // ---------------------------------------------------------------
            // Update Successor Task Dates.
            // ---------------------------------------------------------------
            private void UpdateSuccessorDatesFromPredecessor(Inst Self, Inst Predecessor, bool bPropagate, List<string> UpdatedSuccessors)
            {
                // Ids are copied first. Each successor is marked in the shared list before its
                // update, so a loop of links that returns here finds it handled instead of
                // recursing again.
                var succ = Predecessor.M.Succs.Select(e => e.Id).ToList();
                for (int i = 0; i < succ.Count; i++)
                {
                    string sSuccId = succ[i];
                    if (!UpdatedSuccessors.Contains(sSuccId))
                    {
                        UpdatedSuccessors.Add(sSuccId);
                        // A successor not in this run is skipped; one in another project declines
                        // the run inside Load.
                        var Successor = Load(sSuccId);
                        if (Successor != null)
                            UpdateDatesFromPredecessors(Self, Successor, bPropagate, UpdatedSuccessors);
                    }
                }
            }

            private void UpdateDatesFromPredecessors(Inst Self, Inst Successor, bool bPropagate, List<string> UpdatedSuccessors)
            {
                // Counts nesting across both cascade directions and declines past MaxDepth. The
                // finally below restores the count on any exit.
                if (++Depth > MaxDepth)
                    throw new DeclineException("the date cascade is too deep");
                try
                {
                DateTime EarliestStart, LatestStart, EarliestFinish, LatestFinish;
                // Start bounds come from FS links (latest predecessor finish plus lag) and SS or
                // AL links (earliest predecessor start). Finish bounds come from FF or AL links
                // (latest finish) and SF links (earliest start plus lag).
                GetAllPredecessorDates(Successor, out EarliestStart, out LatestStart, out EarliestFinish, out LatestFinish);
                if (LatestStart.Year > 1970 || EarliestStart.Year > 1970)
                {
                    bool bFinishToStart = true;
                    DateTime PredDate = LatestStart;
                    // When both start bounds exist the earlier wins: an FS finish of Tuesday 10:00
                    // and an SS start of Monday 9:00 give Monday 9:00.
                    if (EarliestStart.Year > 1970)
                        if (EarliestStart < LatestStart || LatestStart.Year < 1970) { PredDate = EarliestStart; bFinishToStart = false; }
                    // The full start update already cascades with the same visited list, so
                    // successors reached there are skipped by the propagation below.
                    if (UpdateSuccessorStartDate(Successor, PredDate, bFinishToStart, UpdatedSuccessors))
                    {
                        Update(Successor);
                        // The finish step below works on a copy read again from the stored record.
                        Successor = Load(Successor.M.Id);
                        if (bPropagate) UpdateSuccessorDatesFromPredecessor(Self, Successor, true, UpdatedSuccessors);
                    }
                }
                if (LatestFinish.Year > 1970 || EarliestFinish.Year > 1970)
                {
                    bool bFinishToFinish = true;
                    DateTime PredDate = LatestFinish;
                    if (EarliestFinish.Year > 1970)
                        if (EarliestFinish < LatestFinish || LatestFinish.Year < 1970) { PredDate = EarliestFinish; bFinishToFinish = false; }
                    if (UpdateSuccessorFinishDate(Successor, PredDate, bFinishToFinish))
                    {
                        Update(Successor);
                        if (bPropagate) UpdateSuccessorDatesFromPredecessor(Self, Successor, true, UpdatedSuccessors);
                    }
                }
                if (HasPredecessors(Successor, "AL"))
                {
                    // An AL successor takes the due date of the task the cascade started from
                    // (Self). The AL counter is restored in finally even when the nested update
                    // declines.
                    if (++AlNest > 1000) throw new DeclineException("links of type AL form a loop");
                    try { SetDueDateUpdate(Successor, Self.Due); } finally { AlNest--; }
                    Update(Successor);
                    if (bPropagate) UpdateSuccessorDatesFromPredecessor(Self, Successor, true, UpdatedSuccessors);
                }
                }
                finally { Depth--; }
            }

            private void GetAllPredecessorDates(Inst Successor, out DateTime EarliestStart, out DateTime LatestStart, out DateTime EarliestFinish, out DateTime LatestFinish)
            {
                EarliestStart = DateTime.MinValue; LatestStart = DateTime.MinValue;
                EarliestFinish = DateTime.MinValue; LatestFinish = DateTime.MinValue;
                // Each predecessor on the successor's list is loaded fresh, but the link's type
                // and lag come from that predecessor's own successor entry. No matching entry
                // gives an empty type, handled as FS.
                var succ = Successor.M.Preds.ToList();
                for (int i = 0; i < succ.Count; i++)
                {
                    var Predecessor = Load(succ[i].Id);
                    if (Predecessor == null) continue;
                    string sType; double dLag;
                    LinkOf(Predecessor, Successor.M.Id, out sType, out dLag);
                    if (sType == "FS" || sType == "")
                    {
                        DateTime Finish = GetFinishDateWithLag(Predecessor, Successor.M.Id);
                        // Across all FS predecessors the latest finish is kept.
                        if (Finish > LatestStart) LatestStart = Finish;
                    }
                    else if (sType == "SS" || sType == "AL")
                    {
                        DateTime Start = Predecessor.Start;
                        // An SS start is moved by the lag on the working calendar; an AL start is
                        // used without lag.
                        if (sType != "AL") Start = AddCalendarDuration(Start, dLag);
                        SkipToNextWorkingHour(ref Start);
                        if (Start < EarliestStart || EarliestStart.Year < 1970) EarliestStart = Start;
                    }
                    // AL links feed both the start bound above and the finish bound here.
                    if (sType == "FF" || sType == "AL")
                    {
                        DateTime Finish = GetFinishDateWithLag(Predecessor, Successor.M.Id);
                        if (Finish > LatestFinish) LatestFinish = Finish;
                    }
                    else if (sType == "SF")
                    {
                        DateTime Start = Predecessor.Start;
                        // An SF link bounds the successor's finish by the predecessor's start plus
                        // lag, keeping the earliest.
                        Start = AddCalendarDuration(Start, dLag);
                        SkipToNextWorkingHour(ref Start);
                        if (Start < EarliestFinish || EarliestFinish.Year < 1970) EarliestFinish = Start;
                    }
                }
            }

            private bool UpdateSuccessorStartDate(Inst T, DateTime PredecessorDate, bool bFinishToStart, List<string> UpdatedSuccessors)
            {
                // An absent bound changes nothing and reports no change.
                if (PredecessorDate.Year < 1970) return false;
                // The bound is snapped to a working hour, e.g. Friday 17:00 becomes Monday 8:00,
                // before the full start update.
                SkipToNextWorkingHour(ref PredecessorDate);
                DateTime SavedStart = T.Start;
                DateTime SavedFinish = GetFinishDate(T);
                SetStartDateUpdate(T, PredecessorDate, UpdatedSuccessors);
                DateTime Start = T.Start;
                DateTime Finish = GetFinishDate(T);
                // A change of start or finish tells the caller to store and propagate.
                return SavedStart != Start || SavedFinish != Finish;
            }

            private bool UpdateSuccessorFinishDate(Inst T, DateTime PredecessorDate, bool bFinishToFinish)
            {
                if (PredecessorDate.Year < 1970) return false;
                // An FF or AL bound snaps forward, and an SF bound snaps back, e.g. Monday 8:00
                // becomes Friday 17:00.
                if (bFinishToFinish) SkipToNextWorkingHour(ref PredecessorDate);
                else SkipToPrevWorkingHour(ref PredecessorDate);
                DateTime SavedStart = T.Start;
                DateTime SavedFinish = GetFinishDate(T);
                var Duration = new TimeSpan(0, 0, T.M.Duration);
                // The finish is set directly, without CalcStartDate or CalcFinishDate, so the
                // task's modes do not recompute it here.
                SetFinishNoUpdate(T, PredecessorDate);
                // If a predecessor calcs finish Date then update the successors due date.
                if (T.M.CalcDue == 1) SetDueNoUpdate(T, GetFinishDate(T));
                // Can't have the task starting after it finish.
                if (T.Start > GetFinishDate(T)) SetStartNoUpdate(T, GetFinishDate(T));
                if (!bFinishToFinish)
                {
                    DateTime NewFinish = GetFinishDate(T);
                    // For an SF bound the start is set back by Duration as plain elapsed time,
                    // e.g. 7200 seconds from Tuesday 10:00 gives Tuesday 8:00.
                    SetStartNoUpdate(T, NewFinish - Duration);
                }
                DateTime Start = T.Start;
                DateTime Finish = GetFinishDate(T);
                return SavedStart != Start || SavedFinish != Finish;
            }

            // ---------------------------------------------------------------
            // Update Predecessor Task Dates.
            // ---------------------------------------------------------------
            private void UpdatePredecessorDatesFromSuccessor(Inst Self, Inst Successor, bool bPropagate, List<string> UpdatedPredecessors)
            {
                // Works like the successor side: each predecessor is marked in the shared list
                // before its update, so loops of links stop here.
                var preds = Successor.M.Preds.Select(e => e.Id).ToList();
                for (int i = 0; i < preds.Count; i++)
                {
                    string sPredId = preds[i];
                    if (!UpdatedPredecessors.Contains(sPredId))
                    {
                        UpdatedPredecessors.Add(sPredId);
                        var Predecessor = Load(sPredId);
                        if (Predecessor != null)
                            UpdateDatesFromSuccessors(Self, Predecessor, bPropagate, UpdatedPredecessors);
                    }
                }
            }

            private void UpdateDatesFromSuccessors(Inst Self, Inst Predecessor, bool bPropagate, List<string> UpdatedSuccessors)
            {
                if (++Depth > MaxDepth)
                    throw new DeclineException("the date cascade is too deep");
                try
                {
                DateTime EarliestStart, LatestStart, EarliestFinish, LatestFinish;
                // FS successors give EarliestFinish and SS or AL successors give EarliestStart,
                // both as the earliest successor start without lag. FF successors give
                // LatestFinish as their latest finish, and SF successors give LatestStart as the
                // earliest of their finishes.
                GetAllSuccessorDates(Predecessor, out EarliestStart, out LatestStart, out EarliestFinish, out LatestFinish);
                if (EarliestFinish.Year > 1970 || EarliestStart.Year > 1970)
                {
                    bool bFinishToFinish = true;
                    DateTime SuccessorDate = EarliestFinish;
                    if (EarliestStart.Year > 1970)
                        if (EarliestStart < EarliestFinish || EarliestFinish.Year < 1970) { SuccessorDate = EarliestStart; bFinishToFinish = false; }
                    if (UpdatePredecessorFinishDate(Predecessor, SuccessorDate, bFinishToFinish))
                    {
                        Update(Predecessor);
                        if (bPropagate) UpdatePredecessorDatesFromSuccessor(Self, Predecessor, true, UpdatedSuccessors);
                    }
                }
                if (LatestStart.Year > 1970 || LatestFinish.Year > 1970)
                {
                    bool bFinishToStart = true;
                    DateTime SuccessorDate = LatestStart;
                    if (LatestFinish.Year > 1970)
                        if (LatestStart < LatestFinish || LatestStart.Year < 1970) { SuccessorDate = LatestFinish; bFinishToStart = false; }
                    if (UpdatePredecessorStartDate(Predecessor, SuccessorDate, bFinishToStart, UpdatedSuccessors))
                    {
                        Update(Predecessor);
                        if (bPropagate) UpdatePredecessorDatesFromSuccessor(Self, Predecessor, true, UpdatedSuccessors);
                    }
                }
                }
                finally { Depth--; }
            }

            private void GetAllSuccessorDates(Inst Predecessor, out DateTime EarliestStart, out DateTime LatestStart, out DateTime EarliestFinish, out DateTime LatestFinish)
            {
                EarliestStart = DateTime.MinValue; LatestStart = DateTime.MinValue;
                EarliestFinish = DateTime.MinValue; LatestFinish = DateTime.MinValue;
                var succ = Predecessor.M.Succs.ToList();
                for (int i = 0; i < succ.Count; i++)
                {
                    var Successor = Load(succ[i].Id);
                    if (Successor == null) continue;
                    string sType; double dLag;
                    LinkOf(Predecessor, Successor.M.Id, out sType, out dLag);
                    if (sType == "FS" || sType == "")
                    {
                        DateTime Start = Successor.Start;
                        if (Start < EarliestFinish || EarliestFinish.Year < 1970) EarliestFinish = Start;
                    }
                    else if (sType == "SS" || sType == "AL")
                    {
                        DateTime Start = Successor.Start;
                        if (Start < EarliestStart || EarliestStart.Year < 1970) EarliestStart = Start;
                    }
                    if (sType == "FF")
                    {
                        DateTime Finish = GetFinishDateWithLag(Successor, Predecessor.M.Id);
                        if (Finish > LatestFinish) LatestFinish = Finish;
                    }
                    else if (sType == "SF")
                    {
                        DateTime Finish = GetFinishDateWithLag(Successor, Predecessor.M.Id);
                        if (Finish < LatestStart || LatestStart.Year < 1970) LatestStart = Finish;
                    }
                }
            }

            private bool UpdatePredecessorStartDate(Inst T, DateTime SuccessorDate, bool bFinishToStart, List<string> UpdatedPredecessors)
            {
                if (SuccessorDate.Year < 1970) return false;
                    // The bound is snapped back to a working hour before the full start update,
                    // which may cascade further through the same visited list.
                    SkipToPrevWorkingHour(ref SuccessorDate);
                DateTime SavedStart = T.Start;
                DateTime SavedFinish = GetFinishDate(T);
                SetStartDateUpdate(T, SuccessorDate, UpdatedPredecessors);
                DateTime Start = T.Start;
                DateTime Finish = GetFinishDate(T);
                return SavedStart != Start || SavedFinish != Finish;
            }

            private bool UpdatePredecessorFinishDate(Inst T, DateTime SuccessorDate, bool bFinishToFinish)
            {
                if (SuccessorDate.Year < 1970) return false;
                // The FS bound snaps back and the SS or AL bound snaps forward.
                if (bFinishToFinish)
                    SkipToPrevWorkingHour(ref SuccessorDate);
                else
                    SkipToNextWorkingHour(ref SuccessorDate);
                DateTime SavedStart = T.Start;
                DateTime SavedFinish = GetFinishDate(T);
                SetFinishNoUpdate(T, SuccessorDate);
                // If a predecessor calcs finish Date then update the successor or predecessor due date.
                if (T.M.CalcDue == 1) SetDueNoUpdate(T, GetFinishDate(T));
                // Can't have the task starting after it finish.
                if (T.Start > GetFinishDate(T)) SetStartNoUpdate(T, GetFinishDate(T));
                // After the finish is set, a start derived from the finish is recalculated; the
                // finish itself is not recalculated.
                CalcStartDate(T);
                DateTime Start = T.Start;
                DateTime Finish = GetFinishDate(T);
                return SavedStart != Start || SavedFinish != Finish;
            }

            // ---------------------------------------------------------------
            // Public: apply the requested rows, or move the chosen tasks.
            // ---------------------------------------------------------------

            /// <summary>Whether the given date property may be set on this task.</summary>
            private static bool Editable(Inst T, string sProp)
            {
                // A start may be set only in CalcStart 0 with no FS, SS or AL predecessor. A
                // finish needs CalcFinish 2 and no FF, SF or AL predecessor, and a due date needs
                // CalcDue 0. Any other property name is refused.
                switch (sProp)
                {
                    case "StartDate" when T.M.CalcStart == 0 && !HasPredecessors(T, "FS") && !HasPredecessors(T, "SS")
                        && !HasPredecessors(T, "AL"): return true;
                    case "FinishDate" when !HasPredecessors(T, "FF") && !HasPredecessors(T, "SF")
                        && !HasPredecessors(T, "AL") && T.M.CalcFinish == 2: return true;
                    case "DueDate" when T.M.CalcDue == 0: return true;
                }
                return false;
            }

            /// <summary>Apply each requested row to its task, when that date may be set
            /// and the task is not completed, and report every task's resulting dates.</summary>
            public AiDateResult Run(IList<AiDateRowIn> Rows)
            {
                var res = new AiDateResult();
                // The stored dates are copied before any row so moved tasks can be counted at the
                // end.
                var beforeSaved = Dbs.Keys.ToDictionary(k => k, k => new Db
                {
                    Start = Dbs[k].Start, Finish = Dbs[k].Finish, Due = Dbs[k].Due, CalDur = Dbs[k].CalDur
                }, StringComparer.OrdinalIgnoreCase);
                res.FinishBefore = LatestFinish(Dbs);

                foreach (var row in Rows)
                {
                    // Rows for ids not in this run are skipped; an id from another project
                    // declines the whole run.
                    var T = Load(row.TaskId);
                    if (T == null) continue;
                    // Any property other than StartDate or FinishDate reads the due date here.
                    // Editable later refuses names it does not know.
                    DateTime OldDate = row.Property == "StartDate" ? T.Start : row.Property == "FinishDate" ? T.Finish : T.Due;
                    DateTime NewDate = DateTime.MinValue;
                    if (row.SetDate != DateTime.MinValue)
                        NewDate = row.SetDate.Date + (OldDate.Year >= 1970 ? OldDate.TimeOfDay : TimeSpan.Zero);
                    // AddDays shifts the existing date by calendar days and replaces any SetDate
                    // result. With no existing date the row is skipped.
                    if (row.AddDays != 0)
                    {
                        if (OldDate.Year < 1970) continue;
                        NewDate = OldDate.AddDays(row.AddDays);
                    }
                    if (row.SetDate == DateTime.MinValue && row.AddDays == 0)
                    {
                        // Value applies only when neither SetDate nor AddDays is given; a row with
                        // none of the three is skipped.
                        if (!row.Value.HasValue) continue;
                        NewDate = row.Value.Value;
                    }
                    if (!Editable(T, row.Property) || T.M.Completed) continue;
                    // A date set to the day it already holds is left as it is.
                    if (row.SetDate != DateTime.MinValue && OldDate.Year >= 1970 && OldDate.Date == row.SetDate.Date) continue;
                    // Each setter recalculates and cascades. The Update after it stores the edited
                    // task, which SetDueDateUpdate does not do on its own.
                    switch (row.Property)
                    {
                        case "StartDate": SetStartDateUpdate(T, NewDate, new List<string>()); break;
                        case "FinishDate": SetFinishDateUpdate(T, NewDate); break;
                        case "DueDate": SetDueDateUpdate(T, NewDate); break;
                    }
                    Update(T);
                    res.RowsApplied++;
                }

                // Every task whose stored start, finish or due date differs from the snapshot
                // counts as moved, whether edited or cascaded. Saved holds each task's dates in
                // stored local time, with null for no date.
                foreach (var t in Dbs.Keys)
                {
                    var before = beforeSaved[t];
                    var after = Dbs[t];
                    if (before.Start != after.Start || before.Finish != after.Finish || before.Due != after.Due)
                        res.TasksMoved++;
                    res.Saved[t] = new Dictionary<string, object>
                    {
                        { "StartDate", after.Start.Year < 1970 ? null : (object)after.Start },
                        { "FinishDate", after.Finish.Year < 1970 ? null : (object)after.Finish },
                        { "DueDate", after.Due.Year < 1970 ? null : (object)after.Due }
                    };
                }
                res.FinishAfter = LatestFinish(Dbs);
                return res;
            }

            /// <summary>Move every chosen task by NewStart - OldStart through the
            /// ordinary start cascade, and report the tasks that moved.</summary>
            public AiDateResult RunMove(IList<AiDateTaskIn> Order, DateTime OldStart, DateTime NewStart)
            {
                var res = new AiDateResult();
                var beforeSaved = Dbs.Keys.ToDictionary(k => k, k => new Db
                {
                    Start = Dbs[k].Start, Finish = Dbs[k].Finish, Due = Dbs[k].Due, CalDur = Dbs[k].CalDur
                }, StringComparer.OrdinalIgnoreCase);
                res.FinishBefore = LatestFinish(Dbs);

                // OldStart Monday 8:00 and NewStart Wednesday 8:00 give a two-day delta, so a task
                // starting Tuesday 10:00 is set to Thursday 10:00 and then recalculated.
                var delta = NewStart - OldStart;
                var direct = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var wasUndated = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Move every chosen task without a predecessor field by the delta; an
                // undated task is moved from the old start.
                foreach (var t in Order)
                {
                    var T = Load(t.Id);
                    // Tasks with any predecessor text move only if a cascade reaches them. Neither
                    // Editable nor the completed flag is checked here.
                    if (T == null || T.M.RawPreds) continue;
                    DateTime s = T.Start;
                    // An undated task is treated as starting at OldStart, so it lands on NewStart.
                    if (s.Year < 1970) { s = OldStart; wasUndated.Add(t.Id); }
                    s = s + delta;
                    // Each task gets its own visited list, so a later chosen task can move tasks
                    // that an earlier one already moved.
                    SetStartDateUpdate(T, s, new List<string>());
                    Update(T);
                    direct.Add(t.Id);
                }

                double largest = 0.0;
                foreach (var t in Dbs.Keys)
                {
                    var b = beforeSaved[t]; var aftr = Dbs[t];
                    bool moved = b.Start != aftr.Start || b.Finish != aftr.Finish || b.Due != aftr.Due;
                    res.Saved[t] = new Dictionary<string, object>
                    {
                        { "StartDate", aftr.Start.Year < 1970 ? null : (object)aftr.Start },
                        { "FinishDate", aftr.Finish.Year < 1970 ? null : (object)aftr.Finish },
                        { "DueDate", aftr.Due.Year < 1970 ? null : (object)aftr.Due }
                    };
                    // Unmoved tasks still get their Saved entry above but add nothing to the
                    // counts.
                    if (!moved) continue;
                    res.TasksMoved++;
                    res.MovedOldStart[t] = b.Start;
                    // Chosen tasks count as DirectMoved, and those that had no start before and
                    // have one now also count as UndatedStarted. Any other moved task came through
                    // a cascade.
                    if (direct.Contains(t)) { res.DirectMoved++; if (wasUndated.Contains(t) && aftr.Start.Year >= 1970) res.UndatedStarted++; }
                    else res.CascadeMoved++;
                    if (Metas[t].Completed) res.CompletedMoved++;
                    // The shift is measured on the start when both starts exist, otherwise on the
                    // finish; a task with neither pair adds nothing.
                    if (b.Start.Year >= 1970 && aftr.Start.Year >= 1970) largest = Math.Max(largest, Math.Abs((aftr.Start - b.Start).TotalDays));
                    else if (b.Finish.Year >= 1970 && aftr.Finish.Year >= 1970) largest = Math.Max(largest, Math.Abs((aftr.Finish - b.Finish).TotalDays));
                }
                // Rounded to whole days, e.g. 2.4 becomes 2.
                res.LargestMoveDays = (int)Math.Round(largest);
                // RowsApplied is reported as the number of directly moved tasks, not the number of
                // chosen tasks.
                res.RowsApplied = res.DirectMoved;
                res.FinishAfter = LatestFinish(Dbs);
                return res;
            }

            /// <summary>Latest finish date across the timed tasks, ignoring dates
            /// before 2000.</summary>
            private static DateTime LatestFinish(Dictionary<string, Db> D)
            {
                // Starting from MinValue means that with no finish after the cutoff the result is
                // MinValue.
                DateTime latest = DateTime.MinValue;
                DateTime cutoff = new DateTime(2000, 1, 1);
                foreach (var db in D.Values)
                    if (db.Finish > cutoff && db.Finish > latest) latest = db.Finish;
                return latest;
            }
        }

        /// <summary>
        /// An entry is an id with no brackets, commas or whitespace, optionally followed by one
        /// bracketed part holding the type and lag.
        /// </summary>
        private static readonly Regex EntryRx = new Regex(@"^([^\[\],\s]+)(?:\[([^\]]*)\])?$");

        /// <summary>
        /// Splits the text on commas, trims each entry and drops entries the pattern rejects.
        /// "A7[ss-1.5], B2" gives A7 with SS and lag -1.5, and B2 with FS and lag 0.
        /// </summary>
        private static List<Ent> ParseLinks(string sRaw)
        {
            var result = new List<Ent>();
            // Null text parses as no links.
            foreach (var part in (sRaw ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()))
            {
                var mm = EntryRx.Match(part);
                if (!mm.Success) continue;
                var e = new Ent { Id = mm.Groups[1].Value };
                string t = mm.Groups[2].Success ? mm.Groups[2].Value : "";
                // Fewer than two characters inside the brackets leave the defaults; a lag that
                // does not parse leaves 0.
                if (t.Length >= 2)
                {
                    e.Type = t.Substring(0, 2).ToUpperInvariant();
                    double v;
                    var lagPart = t.Substring(2).Trim();
                    if (lagPart.Length > 0 && double.TryParse(lagPart, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v))
                        e.Lag = v;
                }
                result.Add(e);
            }
            return result;
        }

        /// <summary>Run the move on a thread with a large stack; a decline is
        /// returned as a declined result.</summary>
        public static AiDateResult PredictMove(IList<AiDateTaskIn> Tasks, DateTime ProjectStart,
            DateTime OldStart, DateTime NewStart, TimeZoneInfo UserZone, ISet<string> OtherProjectIds)
        {
            AiDateResult Result = null; Exception Failure = null;
            // 256 << 20 bytes is 256 MB, the same stack size Predict uses. The caller waits on
            // Join until the run ends.
            var T = new Thread(() => { try { Result = new Sim(UserZone, ProjectStart, Tasks, OtherProjectIds).RunMove(Tasks, OldStart, NewStart); }
                catch (DeclineException e) { Result = new AiDateResult { Declined = true, Reason = e.Message }; }
                catch (Exception ex) { Failure = ex; } }, 256 << 20);
            T.Start(); T.Join();
            // A result exists after a normal run or a decline. Only another exception leaves it
            // null, and that is reported as declined with just the exception's type name.
            if (Result != null) return Result;
            return new AiDateResult { Declined = true, Reason = "the date model failed: " + (Failure == null ? "" : Failure.GetType().Name) };
        }

        /// <summary>The engine's prediction for the whole queue. Runs on a thread
        /// with a large stack, because the engine's deep cascade rules build
        /// thousands of nested calls on a linear chain, regardless of the
        /// scheduler's own stack. Nothing leaves the machine: this method makes no
        /// network call and reads no file and no config; the only exception it
        /// acts on is its own DeclineException.</summary>
        public static AiDateResult Predict(IList<AiDateTaskIn> Tasks, DateTime ProjectStart, IList<AiDateRowIn> Rows, TimeZoneInfo UserZone, ISet<string> OtherProjectIds)
        {
            AiDateResult Result = null;
            Exception Failure = null;
            var t = new Thread(() =>
            {
                // A new Sim is built for this call, so no state carries over between predictions.
                try { Result = new Sim(UserZone, ProjectStart, Tasks, OtherProjectIds).Run(Rows); }
                catch (DeclineException e) { Result = new AiDateResult { Declined = true, Reason = e.Message }; }
                catch (Exception ex) { Failure = ex; }
            }, 256 * 1024 * 1024);   // 256 MB stack
            t.Start();
            t.Join();
            // As in PredictMove, only an exception other than a decline reaches this line,
            // reported by its type name alone.
            if (Result != null) return Result;
            return new AiDateResult { Declined = true, Reason = "the date model failed: " + (Failure == null ? "" : Failure.GetType().Name) };
        }
    }
}
