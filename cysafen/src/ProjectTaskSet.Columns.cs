namespace cysafen
{
	// Column names of ProjectTasks (and of the related Tasks/Subsystems/Projects rows it copies from),
	// as DatabaseUpgrader creates them.
	public partial class ProjectTaskSet : BaseDataSet
	{
		public const string CONST_GUID = "GUID";
		public const string CONST_CREATED = "Created";
		public const string CONST_MODIFIED = "Modified";
		public const string CONST_NAME = "Name";
		public const string CONST_PROJECTID = "ProjectID";
		public const string CONST_PROJECTUID = "ProjectUID";
		public const string CONST_CLIENTID = "ClientID";
		public const string CONST_SUBSYSTEMID = "SubsystemID";
		public const string CONST_CATEGORYID = "CategoryID";
		public const string CONST_BILLABLE = "Billable";
		public const string CONST_FORUMID = "ForumID";
		public const string CONST_HISTORY = "History";
		public const string CONST_ACTUAL_WORK = "ActualWork";
		public const string CONST_COMPLETED = "Completed";
		public const string CONST_PERCENTCOMPLETE = "PercentComplete";
		public const string CONST_SUCCESSORS = "Successors";
		public const string CONST_PREDECESSORS = "Predecessors";
		public const string CONST_USERTEXT1 = "UserText1";
		public const string CONST_USERTEXT2 = "UserText2";
		public const string CONST_USERTEXT3 = "UserText3";
		public const string CONST_SKILLS = "Skills";
		public const string CONST_ENDTIME = "EndTime";
		public const string CONST_CANLOGTIME_SCRIPTID = "CanLogTimeScriptID";
		public const string CONST_STARTDATE = "StartDate";
		public const string CONST_FINISHDATE = "FinishDate";
		public const string CONST_DURATION = "Duration";
	}
}
