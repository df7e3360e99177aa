namespace cysafen
{
	// Names of the computed timelog (TaskSet) grid properties; each equals the DbColumn its
	// RecordsetPropertyDescriptor registers in TaskSet.PropertyDescriptors.cs.
	public static class STPropertyID
	{
		public const string User_Property = "User_Property";
		public const string Start_Property = "Start_Property";
		public const string StartShort_Property = "StartShort_Property";
		public const string Stop_Property = "Stop_Property";
		public const string Actual_Property = "Actual_Property";
		public const string ActualRounded_Property = "ActualRounded_Property";
		public const string Project_Property = "Project_Property";
		public const string Client_Property = "Client_Property";
		public const string Subproject_Property = "Subproject_Property";
		public const string ProjectTask_Property = "ProjectTask_Property";
		public const string Category_Property = "Category_Property";
		public const string PayType_Property = "PayType_Property";
		public const string Notes_Property = "Notes_Property";
		public const string Billable_Property = "Billable_Property";
		public const string Billed_Property = "Billed_Property";
		public const string Approved_Property = "Approved_Property";
		public const string ApprovedBy_Property = "ApprovedBy_Property";
		public const string ApprovedDate_Property = "ApprovedDate_Property";
		public const string ClientRate_Property = "ClientRate_Property";
		public const string SalaryRate_Property = "SalaryRate_Property";
		public const string CostClient_Property = "CostClient_Property";
		public const string CostSalary_Property = "CostSalary_Property";
		public const string RegularHours_Property = "RegularHours_Property";
		public const string Overtime_Property = "Overtime_Property";
		public const string DoubleTimeHours_Property = "DoubleTimeHours_Property";
		public const string OvertimeSummary_Property = "OvertimeSummary_Property";
		public const string CostSalaryOvertime_Property = "CostSalaryOvertime_Property";
		public const string CostClientOvertime_Property = "CostClientOvertime_Property";
		public const string CostSalaryWithOvertime_Property = "CostSalaryWithOvertime_Property";
		public const string CostClientWithOvertime_Property = "CostClientWithOvertime_Property";
		public const string TimerRunning_Property = "TimerRunning_Property";
		public const string Workgroup_Property = "Workgroup_Property";
	}
}
