using System;
using System.Data;

namespace cysafen
{
	public partial class ProjectTaskSet : BaseDataSet
	{
		/// <summary>
		/// Schedules the tasks of every active project (the web app's auto-schedule
		/// page): each task without predecessors pushes its dates down its chain of successors,
		/// then the project's critical path is recomputed. Results carries the progress the page
		/// polls; a cancel request stops between projects.
		/// </summary>
		public void StartAutoScheduleAllProjectTasks(ref ProgressResults Results)
		{
			Results.bStarted = true;
			Results.bComplete = false;
			Results.bCancelPending = false;
			Results.bRestartPending = false;
			Results.nPercentage = 0;

			ProjectSet Projects = new ProjectSet(GlobalVars);
			Projects.QueryWhere("Active <> 0", "Name");
			DataTable ProjectTable = Projects.Tables["Projects"];
			int nProjects = (ProjectTable == null) ? 0 : ProjectTable.Rows.Count;
			int nDone = 0;
			for (; nDone < nProjects && !Results.bCancelPending; nDone++)
			{
				string sProjectId = ProjectTable.Rows[nDone]["GUID"].ToString();
				Results.sProgress = "Scheduling " + ProjectTable.Rows[nDone]["Name"] + "...";

				ProjectTaskSet Tasks = new ProjectTaskSet(GlobalVars);
				Tasks.QueryByValues("", sProjectId, "", DateTime.MinValue, DateTime.MinValue, false, false);
				DataTable TaskTable = Tasks.Tables["ProjectTasks"];
				if (TaskTable != null)
				{
					foreach (DataRow Row in TaskTable.Rows)
					{
						if (!string.IsNullOrEmpty(Row["Predecessors"].ToString()))
							continue;
						ProjectTaskSet Task = new ProjectTaskSet(GlobalVars);
						if (Task.QueryById(Row["GUID"].ToString()) == 1)
							Task.UpdateSuccessorDates();
					}
				}
				new CriticalPathCalculator(GlobalVars, sProjectId).ForceCompute();
				Results.nPercentage = (nDone + 1) * 100 / nProjects;
			}

			Results.sProgress = (nDone < nProjects ? "Cancelled after " : "Scheduled ") + nDone + " of " + nProjects + " projects";
			Results.bComplete = true;
		}
	}
}
