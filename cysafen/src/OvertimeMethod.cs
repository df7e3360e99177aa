namespace cysafen
{
    // The Overtime table's Method column: which test a rule applies (numbered in the order the
    // rule editor lists them; 0 is the list's default).
    public enum OvertimeMethod
    {
        WeeklyHoursExceedEmployeeSchedule = 0,
        DailyHoursExceedEmployeeSchedule = 1,
        WeeklyHoursExceedSpecifiedLimit = 2,
        DailyHoursExceedSpecifiedLimit = 3,
        HolidayHours = 4
    }

    // The Overtime table's ResultType column; a higher value wins where rules overlap.
    public enum OvertimeResultType
    {
        RegularTime = 0,
        Overtime = 1,
        DoubleTime = 2
    }
}
