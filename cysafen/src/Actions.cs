/*
 * Plain data holders with no behavior: a timer split entry of project, subproject, category and
 * task IDs, and a recordset property and value pair with one flag.
 */
namespace cysafen
{
	#region Settings, Status and Results

	public class AddTimerSplitEntry
	{
		public string sProjectId { get; set; }
		public string sSubprojectId { get; set; }
		public string sCategoryId { get; set; }
		public string sProjectTaskId { get; set; }
	}

	public class RecordsetPropertyValue
	{
		public string sProperty { get; set; }
		public string sValue { get; set; }
		public bool bRequiredScanBefore { get; set; }
	}

	#endregion
}
