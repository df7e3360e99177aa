/*
 * Holds state for one part of a partial dataset class: two fixed category labels, project and user
 * set references, two threshold flags, and hour and percent values before and after the last
 * update.
 */
using System.Data.OleDb;
using System.Text.Json;

namespace cysafen
{
	public partial class ProjectTaskSet : BaseDataSet
	{
		private const string CATG_NAMEANDDESC = "Name and Description";
		private const string CATG_TASKSTATUS = "Task Status";
		private ProjectSet ProjectSet;
		private UserSet UserSet;

		private bool bExceededWarningPerc;
		private bool bExceededErrorPerc;

		private double dActualHoursBeforeLastUpdate;
		private int nPercentCompleteBeforeLastUpdate;

		private double dActualHoursAfterLastUpdate;
		private int nPercentCompleteAfterLastUpdate;
	}
}
