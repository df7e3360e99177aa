/*
 * Plain data holders with public fields and no logic: a result carrying a table, an omitted count,
 * a note and named facts; a task to reassign with its time window and hours; a candidate user for
 * such a task; a named operation; and a draft proposal built from per-task changes.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace cysafen
{
	public class AiProviderResult
	{
		public DataTable Table;
		public int Omitted;
		public string Note = "";
		public Dictionary<string, object> Facts = new Dictionary<string, object>();
	}

	public class AiReassignTask
	{
		public string TaskId = "";
		public string FromUserId = "";
		public DateTime Earliest;
		public DateTime Deadline;
		public double Hours;
	}

	public class AiReassignCandidate
	{
		public string TaskId = "";
		public string UserId = "";
		public string UserName = "";
		public double FreeHours;
		public bool SkillMatch;
	}

	public class AiProviderOperation
	{
		public string Name;
		public string Description;

		public AiProviderOperation() { }
		public AiProviderOperation(string sName, string sDescription) { Name = sName; Description = sDescription; }
	}

	public class AiDraftChange
	{
		public string TaskId;
		public string TaskName;
		public string Property;
		public string Mode;
		public List<string> UserIds = new List<string>();
	}

	public class AiProposalDraft
	{
		/// <summary>
		/// Nothing ties this count to Changes, so it need not equal Changes.Count.
		/// </summary>
		public int TotalChanging;
		public List<AiDraftChange> Changes = new List<AiDraftChange>();
	}
}
