/*
 * Three plain data holders with public fields and no behaviour: a task record with integer and
 * date schedule values, a row record naming a task, a property and an optional date, and a result
 * of counters, keyed maps and two dates.
 */
using System;
using System.Collections.Generic;

namespace cysafen
{
    public class AiDateTaskIn
    {
        public string Id = "";
        public string Name = "";
        public int Duration;
        public int CalendarDuration;
        public int CalcStart;
        public int CalcFinish;
        public int CalcDue;
        /// <summary>
        /// Unset dates hold DateTime.MinValue, not null, so an absent date is detected only by
        /// comparing with that value.
        /// </summary>
        public DateTime Start = DateTime.MinValue;
        public DateTime Finish = DateTime.MinValue;
        public DateTime Due = DateTime.MinValue;
        public bool Completed;
        public string Successors = "";
        public string Predecessors = "";
    }

    public class AiDateRowIn
    {
        public string TaskId = "";
        public string Property = "";
        /// <summary>
        /// Unlike SetDate, this nullable field can hold no date at all.
        /// </summary>
        public DateTime? Value;
        public DateTime SetDate = DateTime.MinValue;
        public int AddDays;
    }

    public class AiDateResult
    {
        public bool Declined;
        public string Reason = "";
        public int TasksMoved;
        public int RowsApplied;
        public int DirectMoved;
        public int CascadeMoved;
        public int CompletedMoved;
        public int UndatedStarted;
        public int LargestMoveDays;
        /// <summary>
        /// Ordinal case-insensitive keys make task ids that differ only in letter case share one
        /// entry.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> Saved =
            new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, DateTime> MovedOldStart =
            new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        public DateTime FinishBefore = DateTime.MinValue;
        public DateTime FinishAfter = DateTime.MinValue;
    }
}
