/*
 * Three properties on the "Assign" column that compute display text instead of reading the column:
 * object assignments for a user, assigned project names, and a task's assigned users. Each returns
 * empty text when there is no recordset, no current record or an empty GUID before running any
 * query. The first two query a fresh OrgObjectSet (and ProjectSet) built from the recordset's
 * GlobalVars, and the third asks the task recordset itself.
 */
using System.Collections.Generic;
using System.Linq;




namespace cysafen
{
	public class ObjectUserAssignProperty : RecordsetValueProperty
	{
		public ObjectUserAssignProperty(BaseDataSet RecordSet) : base(RecordSet, "Assign")
		{ }

		public override string GetValue()
		{
			if(Recordset==null)
			{
				return "";
			}
			if(!Recordset.HasRecord())
			{
				return "";
			}
			if(string.IsNullOrEmpty(Recordset.GetGUID()))
			{
				return "";
			}

			UserSet usr = Recordset as UserSet;
			// Groups, admins and recordsets that aren't a UserSet are queried with the literal
			// "All users"; an ordinary user is queried by its GetName value.
			string sUserGUID = "All users";
			if(usr!=null && !usr.IsGroup() && !usr.IsAdmin())
			{
				sUserGUID = usr.GetName();
			}

			OrgObjectSet set = new OrgObjectSet(Recordset.GlobalVars);
			return set.GetObjectAssignments(Recordset.GetValue("GUID"), sUserGUID);
		}
	}


	public class ObjectProjectAssignProperty : RecordsetValueProperty
	{
		public ObjectProjectAssignProperty(BaseDataSet RecordSet) : base(RecordSet, "Assign")
		{ }

		public override string GetValue()
		{
			if(Recordset==null)
			{
				return "";
			}
			if(!Recordset.HasRecord())
			{
				return "";
			}
			if(string.IsNullOrEmpty(Recordset.GetGUID()))
			{
				return "";
			}

			// Even though you can account for just about anything in a project including milestones,
			// categories, users, customer projects, things like invoices, time off, etc.,
			// the term "project" is what most people think of in terms of being able to assign something.

			ProjectSet projects = new ProjectSet(Recordset.GlobalVars);
			OrgObjectSet orgObjects = new OrgObjectSet(Recordset.GlobalVars);
			List<string> listProjectGUIDS = new List<string>();
			// The assigned GUIDs are joined with commas, e.g. "a" and "b" become "a,b", and
			// resolved to project names; when no names come back the text is "All projects".
			orgObjects.QueryObjectAssignments(Recordset.GetValue("GUID"), out listProjectGUIDS);
			string sGUIDS = string.Join(",",listProjectGUIDS);
			string sProjectNames = projects.GetProjectNames(sGUIDS);
			if(string.IsNullOrEmpty(sProjectNames))
			{
				sProjectNames = "All projects";
			}

			return sProjectNames;
		}
	}


	public class TaskUserAssignProperty : RecordsetValueProperty
	{
		public TaskUserAssignProperty(BaseDataSet RecordSet) : base(RecordSet, "Assign")
		{ }

		public override string GetValue()
		{
			if(Recordset==null)
			{
				return "";
			}
			if(!Recordset.HasRecord())
			{
				return "";
			}
			if(string.IsNullOrEmpty(Recordset.GetGUID()))
			{
				return "";
			}

			// Only a ProjectTaskSet recordset can list assigned users; any other recordset type
			// gives empty text.
			ProjectTaskSet tasks = Recordset as ProjectTaskSet;
			if(tasks==null)
			{
				return "";
			}
			return tasks.GetAssignedUsersAsString();
		}
	}
}
