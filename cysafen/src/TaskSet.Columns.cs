namespace cysafen
{
	// Column names of the Tasks (timelog) table as DatabaseUpgrader creates them, and the values
	// of its StopType and EntryType columns.
	public partial class TaskSet : BaseDataSet
	{
		public const string TASKS_USERID = "UserID";
		public const string TASKS_PROJECTID = "ProjectID";
		public const string TASKS_CLIENTID = "ClientID";
		public const string TASKS_SUBSYSTEMID = "SubsystemID";
		public const string TASKS_PROJECTTASKID = "ProjectTaskID";
		public const string TASKS_CATEGORYID = "CategoryID";
		public const string TASKS_PAYTYPE = "PayType";
		public const string TASKS_DESC = "Desc";
		public const string TASKS_BILLED = "Billed";

		// StopType: 0 while the timer runs; 4 ('K') when it was killed (see TaskSet.TimesAndOvertime.cs).
		public enum STOP_TYPES { NotStopped = 0, Killed = 4 }

		// EntryType: 0 from the desktop program, 1 entered by hand, 2 from the web, 3 from a scan.
		public enum ENTRYTYPE { File = 0 }
	}
}
