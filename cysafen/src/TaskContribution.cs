using System;
using System.Data.SqlClient;
using System.Collections;

namespace cysafen
{
	public class TaskContribution
	{
		// A Task can have multiple resources assigned to it.
		// For each Task, the total hours of all assigned resources must be equal to the total Task hours
		// Assignments can either be based on time-phasing (which means the task hours are phased throughout the duration of the task),
		// or can have no time-phasing (hours are spread evenly throughout the Task duration).
		// Each instance of this class contains a tabulation of the amount of Task hours contributed by a given resource.

		// The task filler is the term used to refer to a collective group of Tasks that has a constant number of Task hours every day.
		// The number of hours is equal to the normal capacity a resource has for that day.
		// When a resource has vacation hours on a given day, we do not show the entire number of hours a task has for that day.
		// Instead, we remove the amount of vacation hours from the task and add them to the resource's task filler.
		// The bFiller values merely identify whether or not the vacation hours have already been subtracted from the task.
		//   If TRUE, no more calculations need to be done, because our task has already been filled.
		//   If false,  because there is time off for that day, we'll need to subtract the time off hours from the Task duration and increase the filler hours accordingly.

		// These values identify a guid that can identify the Task in the CStatus table.
		public string		sGuid = "";

		// This value identifies a name that can identify the Task in the CStatus table.
		public string		sName = "";

		// This value identifies the project name associated with the task
		public string		sProjectName = "";

		public string		sProjectId = "";

		// This value identifies a subprojid that is part of the task's linked project
		public string		sSubprojectId = "";

		// This array list contains instances of the RsrcContribution class.
		// Each instance specifies a resource and the number of hours that resources contributes to this Task.
		public ArrayList	Resources = new ArrayList();

		// This value identifies the total hours associated with the task
		public double		dHours;

		// This value identifes the guids of all resources who are assigned to this task
		public string		sUserGuids = "";

		// This value indicates whether or not this TC is used as the task filler
		public bool			bFiller = false;

		// This value indicates whether or not this TC has time-phasing as an option
		public bool			bTimephased = false;

		// This value indicates whether or not this TC is a placeholder for a vacation day (e.g. PTO, Sick, etc)
		public bool			bTimeOffTask = false;

		public TaskContribution()
		{
		}

		/// <summary>
		/// The copy gets new RsrcContribution instances in its own list, so changing the copy's
		/// list does not change Src's list.
		/// </summary>
		public TaskContribution(TaskContribution Src)
		{
			// Copy over the values that are specific to this TC, but don't create any new members
			sGuid = Src.sGuid;
			sName = Src.sName;
			dHours = Src.dHours;
			sUserGuids = Src.sUserGuids;
			sProjectName = Src.sProjectName;
			sProjectId = Src.sProjectId;
			sSubprojectId = Src.sSubprojectId;
			bFiller = Src.bFiller;
			bTimephased = Src.bTimephased;
			CopyResourceContributions(Src);
		}

		/// <summary>
		/// This swaps in a new list rather than clearing the old one, so anyone still holding the
		/// old list keeps its entries.
		/// </summary>
		public void DeleteAllResourceContributions()
		{
			// Clear out the resource contributions
			Resources = new ArrayList();
		}

		/// <summary>
		/// This merges Src's resources into this task. A resource whose guid is already here
		/// (ignoring case) is skipped, so its hours are not changed. An entry with an empty guid is
		/// always added, because the lookup never matches it.
		/// </summary>
		public void CopyResourceContributions(TaskContribution Src)
		{
			int					iSize, i;

			for ( i = 0 , iSize = Src.Resources.Count; i < iSize; i++ )
			{
				RsrcContribution	RC, RCNew;
				string				sUserId;

				RC = (RsrcContribution)Src.Resources[i];
				sUserId = RC.sGuid;

				// If the user already exists in this task, don't create a new one
				if ( FindResourceContribution(sUserId) == null )
				{
					RCNew = new RsrcContribution(RC);
					Resources.Add(RCNew);
				}
			}
		}

		/// <summary>
		/// Only resources already in this task gain hours; Src entries with no match are dropped.
		/// If this has A=4 and Src has A=2 and B=3, the result is A=6 and no B.
		/// </summary>
		public void AddResourceContributionHours(TaskContribution Src)
		{
			int					iSize, i;

			for ( i = 0 , iSize = Src.Resources.Count; i < iSize; i++ )
			{
				RsrcContribution	RC;
				string				sUserId;

				RC = (RsrcContribution)Src.Resources[i];
				sUserId = RC.sGuid;

				// Find the matching resource in this task and add the hours to it
				RsrcContribution RCOrig = FindResourceContribution(sUserId);
				if ( RCOrig != null )
				{
					RCOrig.dHours += RC.dHours;
				}
			}
		}

		/// <summary>
		/// The match ignores case and returns the first hit. A null or empty id always gives null.
		/// </summary>
		public RsrcContribution FindResourceContribution(string sUserId)
		{
			if ( sUserId == null || sUserId.Length == 0 )
				return null;

			int					iSize, i;

			for ( i = 0 , iSize = Resources.Count; i < iSize; i++ )
			{
				RsrcContribution	RC;
				
				RC = (RsrcContribution)Resources[i];

				if ( String.Compare(sUserId, RC.sGuid, true) == 0 )
					return RC;
			}

			return null;
		}

		/// <summary>
		/// This adds up every matching entry, not just the first. dHours is reset, but the two
		/// flags are only ever set to true, so the caller must clear them first. For example, 3h
		/// time-phased plus 2h not gives 5, with both flags true.
		/// </summary>
		public bool GetTotalResourceContribution(string sUserId, ref double dHours, ref bool bTimephased, ref bool bAutoAllocated)
		{
			int					iSize, i;
			bool				bFound = false;

			dHours = 0;

			for ( i = 0 , iSize = Resources.Count; i < iSize; i++ )
			{
				RsrcContribution	RC;
				
				RC = (RsrcContribution)Resources[i];

				// If our UserId matches, add the hours to our total
				if ( String.Compare(sUserId, RC.sGuid, true) == 0 )
				{
					dHours += RC.dHours;
					bFound = true;

					if ( RC.bTimephased == true )
						bTimephased = true;
					else
						bAutoAllocated = true;
				}
			}

			return bFound;
		}

		public bool IsTimeOff()
		{
			// The prefix only counts at the very start of sGuid.
			return ( this.sGuid.IndexOf("TIMEOFFID:") == 0 );
		}
	}
}
