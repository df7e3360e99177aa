/*
 * Serves the AJAX calls behind the project assistant panels and the task-link dialogs, answering
 * with partial views or JSON. Every Ajax action first calls
 * CheckReestablishDatabaseConnectionAndSession, then reads the session's global variables, which
 * seed new task data sets loaded by id. Failures become either an unavailable partial view or a
 * JSON object with Success false, carrying the exception message and a stack trace passed through
 * ReplaceDirectoriesWithCodebase. CopyValuesToProjectCreator stores posted assistant choices in
 * the session, where AjaxGetAssistantPartialView later reads them to render the next panel.
 */
using SessionData = cysafen.SessionData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ST = cysafen;
using BC = bcdata;
using RPT = rptdata;
using RA = radata;
using WIP = wipdata;
using Newtonsoft.Json;
using FenmeNex_Web.Models;
using System.Security.Cryptography.X509Certificates;

namespace FenmeNex_Web.Controllers
{
	public partial class HomeController : Controller
	{
		/// <summary>
		/// Deserializes the string to a dynamic object and expects the values under a top-level
		/// ProjectCreator property. It returns false when the text yields null or that property is
		/// absent, and then leaves the passed creator untouched. Text that is not valid JSON makes
		/// Newtonsoft throw, and nothing here catches it.
		/// </summary>
		protected bool CopyValuesToProjectCreator( string ProjectCreatorJsonString, ref ST.ProjectCreator ProjectCreator )
		{
			dynamic obj = JsonConvert.DeserializeObject( ProjectCreatorJsonString );

			if ( obj == null )
			{
				return ( false );
			}

			// For input such as {"ProjectCreator":{"sNewProjectName":"Alpha"}}, this picks out the
			// inner object; an absent property reads as null.
			var result = obj.ProjectCreator;

			if ( result == null )
			{
				return ( false );
			}

			// Only these nine members are copied; any other member of the creator keeps its
			// current value. Each dynamic JSON value is converted to the member's type at run
			// time.
			ProjectCreator.CreateProjectMethod = result.CreateProjectMethod;
			ProjectCreator.CreateClientMethod = result.CreateClientMethod;
			ProjectCreator.sDuplicateFromProjectId = result.sDuplicateFromProjectId;
			ProjectCreator.sExistingProjectId = result.sExistingProjectId;
			ProjectCreator.sNewProjectName = result.sNewProjectName;
			ProjectCreator.sProjectTaskNames = result.sProjectTaskNames;
			ProjectCreator.sExistingClientId = result.sExistingClientId;
			ProjectCreator.sNewClientName = result.sNewClientName;
			ProjectCreator.bBillable = result.bBillable;

			// Saving here is what lets a later AjaxGetAssistantPartialView call render with the
			// choices just posted.
			SessionData.SaveProjectCreatorToSession( ProjectCreator );

			return ( true );
		}

		public PartialViewResult AjaxGetAssistantPartialView( string AssistantPanel )
		{
			// Get info from the selected Project Assistant panel to send back to the page for display.
			// Partial view and assistant panel are the same name.
			// Check current settings on the server to determine what should be displayed in the partial view.

			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				ST.GlobalVars GV = SessionData.GetStGlobalVarsFromSession();
				ST.ProjectCreator ProjectCreator = SessionData.GetProjectCreatorFromSession();

				// An empty or null panel name cannot be mapped to a view, so the fallback view
				// reports it.
				if ( string.IsNullOrEmpty( AssistantPanel ) )
				{
					return ( GetUnavailablePartialView( "AssistantPanel is empty!" ) );
				}

				// Only names starting with "ProjectAssistant" map to a view. For example,
				// "ProjectAssistantClient" becomes "../Project
				// Assistant/ProjectAssistantClientPartialView".
				if ( AssistantPanel.StartsWith( "ProjectAssistant" ) )
				{
					if ( ProjectCreator == null )
					{
						// With no creator in the session, a new one built from the global
						// variables is used as the model. It is not saved back to the session
						// here.
						ProjectCreator = new ST.ProjectCreator( GV );
					}

					string ViewName = AssistantPanel + "PartialView";

					ViewName = "../Project Assistant/" + ViewName;

					// MVC locates the view when the result executes, after this method returns, so
					// a name with no matching view fails then and not in the catch below.
					PartialViewResult PartialView_Results = PartialView( ViewName, ProjectCreator );

					if ( PartialView_Results != null )
					{
						return ( PartialView_Results );
					}
				}

				return ( GetUnavailablePartialView( "AssistantPanel: " + AssistantPanel ) );
			}
			catch ( Exception ex )
			{
				string Message = ex.Message;

				// The stack trace goes through ReplaceDirectoriesWithCodebase before the text is
				// shown in the fallback view.
				return ( GetUnavailablePartialView( "Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) ) );
			}
		}

		/* Project Task Link support */

		public PartialViewResult AjaxProjectTaskLinkDetailsPartialView( string ProjectTaskId )
		{
			// Get info from the current project task link display panel.
			// Check current settings on the server to determine what should be displayed in the partial view.

			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				// The model fills itself from the task id, so sProjectTaskId must be set before
				// BuildLinkDetails runs.
				var ModelDialogTaskLinkDetails = new ModelDialogTaskLinkDetails();
				ModelDialogTaskLinkDetails.sProjectTaskId = ProjectTaskId;
				ModelDialogTaskLinkDetails.BuildLinkDetails();

				return ( PartialView( "DialogTaskLinkDetailsPartialView", ModelDialogTaskLinkDetails ) );
			}
			catch ( Exception ex )
			{
				string Message = ex.Message;

				return ( GetUnavailablePartialView( "Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) ) );
			}
		}

		public PartialViewResult AjaxProjectTaskLinkTypePartialView( string ProjectTaskId, string ProjectTaskPredecessorId, string ProjectTaskSuccessorId )
		{
			// Get info from the current project task link type display panel.
			// Check current settings on the server to determine what should be displayed in the partial view.

			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				// BuildLinkType works on the pairing of predecessor and successor, so all three
				// ids are assigned before it is called.
				var ModelDialogTaskLinkDetails = new ModelDialogTaskLinkDetails();
				ModelDialogTaskLinkDetails.sProjectTaskId = ProjectTaskId;
				ModelDialogTaskLinkDetails.sProjectTaskPredecessorId = ProjectTaskPredecessorId;
				ModelDialogTaskLinkDetails.sProjectTaskSuccessorId = ProjectTaskSuccessorId;
				ModelDialogTaskLinkDetails.BuildLinkType();

				return ( PartialView( "DialogTaskLinkTypePartialView", ModelDialogTaskLinkDetails ) );
			}
			catch ( Exception ex )
			{
				string Message = ex.Message;

				return ( GetUnavailablePartialView( "Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) ) );
			}
		}

		public JsonResult AjaxSetProjectTaskLinkType( string ProjectTaskId, string ProjectTaskPredecessorId, string ProjectTaskSuccessorId, string LinkType, string LagDays )
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				ST.GlobalVars GV = SessionData.GetStGlobalVarsFromSession();
				// Both tasks are loaded with the same session globals. If either load returns
				// null, the request ends with Success false and no link changes.
				ST.ProjectTaskSet ExistingPredecessorTaskSet = new ST.BaseDataSet( GV ).GetProjectTaskSet( ProjectTaskPredecessorId, true );
				ST.ProjectTaskSet ExistingSuccessorTaskSet = new ST.BaseDataSet( GV ).GetProjectTaskSet( ProjectTaskSuccessorId, true );

				if ( ( ExistingPredecessorTaskSet == null ) || ( ExistingSuccessorTaskSet == null ) )
				{
					return ( Json( new
					{
						Success = false,
						Message = "Project tasks records cannot be loaded"
					}, JsonRequestBehavior.AllowGet ) );
				}

				// The lag arrives as text and is converted with ST.Globals.StringToDouble. The
				// link type and lag are then applied from the predecessor's side, against the
				// successor set.
				double LagDaysAsDouble = ST.Globals.StringToDouble( LagDays );
				ExistingPredecessorTaskSet.SetSuccessorLinkType( ExistingSuccessorTaskSet, LinkType, LagDaysAsDouble );

				return ( Json( new
				{
					Success = true,
					Message = ""
				}, JsonRequestBehavior.AllowGet ) );
			}
			catch ( Exception ex )
			{
				return ( Json( new
				{
					Success = false,
					Message = "SetProjectTaskLinkType: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase( ex.StackTrace )
				}, JsonRequestBehavior.AllowGet ) );
			}
		}

		public JsonResult AjaxClearAllProjectTaskLinks( string ProjectTaskId )
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				ST.GlobalVars GV = SessionData.GetStGlobalVarsFromSession();
				// Only one task is loaded; the link clearing below acts on that task's set alone.
				ST.ProjectTaskSet ExistingTaskSet = new ST.BaseDataSet( GV ).GetProjectTaskSet( ProjectTaskId, true );

				if ( ExistingTaskSet == null )
				{
					return ( Json( new
					{
						Success = false,
						Message = "Project task records cannot be loaded"
					}, JsonRequestBehavior.AllowGet ) );
				}

				// The two flags are passed as given to ClearAllLinks on the loaded task set.
				ExistingTaskSet.ClearAllLinks( true, true );

				return ( Json( new
				{
					Success = true,
					Message = ""
				}, JsonRequestBehavior.AllowGet ) );
			}
			catch ( Exception ex )
			{
				return ( Json( new
				{
					Success = false,
					Message = "SetProjectTaskLinkType: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase( ex.StackTrace )
				}, JsonRequestBehavior.AllowGet ) );
			}
		}

		public JsonResult AjaxProjectTaskUnlinkSuccessor( string ProjectTaskPredecessorId, string ProjectTaskSuccessorId )
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				ST.GlobalVars GV = SessionData.GetStGlobalVarsFromSession();
				// Both ends of the link must load before anything is changed.
				ST.ProjectTaskSet ExistingPredecessorTaskSet = new ST.BaseDataSet( GV ).GetProjectTaskSet( ProjectTaskPredecessorId, true );
				ST.ProjectTaskSet ExistingSuccessorTaskSet = new ST.BaseDataSet( GV ).GetProjectTaskSet( ProjectTaskSuccessorId, true );

				if ( ( ExistingPredecessorTaskSet == null ) || ( ExistingSuccessorTaskSet == null ) )
				{
					return ( Json( new
					{
						Success = false,
						Message = "Project tasks records cannot be loaded"
					}, JsonRequestBehavior.AllowGet ) );
				}

				string PredecessorTaskName = ExistingPredecessorTaskSet.GetName();
				string SuccessorTaskName = ExistingSuccessorTaskSet.GetName();
				// The link is removed from the predecessor, with the successor identified by its
				// GUID instead of the id the request sent.
				ExistingPredecessorTaskSet.UnlinkSuccessor( ExistingSuccessorTaskSet.GetGUID() );

				return ( Json( new
				{
					Success = true,
					Message = ""
				}, JsonRequestBehavior.AllowGet ) );
			}
			catch ( Exception ex )
			{
				return ( Json( new
				{
					Success = false,
					Message = "SetProjectTaskLinkType: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase( ex.StackTrace )
				}, JsonRequestBehavior.AllowGet ) );
			}
		}

		public JsonResult AjaxGetProjectTaskLinkMenuItems( string ProjectTaskId, string PredecessorSection )
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				ST.GlobalVars GV = SessionData.GetStGlobalVarsFromSession();
				// The section flag arrives as text. It is converted once and then copied into
				// every menu item's command arguments.
				bool bPredecessorSection = ST.Globals.StringToBool( PredecessorSection );

				ST.ProjectTaskSet ExistingTaskSet = new ST.BaseDataSet( GV ).GetProjectTaskSet( ProjectTaskId, true );

				if ( ExistingTaskSet == null )
				{
					return ( Json( new
					{
						Success = false,
						Message = "Project task cannot be loaded"
					}, JsonRequestBehavior.AllowGet ) );
				}

				// The choices are limited to tasks that share this task's ProjectID value.
				List<ST.TreeListItem> TaskList = ExistingTaskSet.GetTaskListChoicesAsTreeListItems( ExistingTaskSet.GetValue( "ProjectID" ), "", "", false, true );    // don't include currently selected task (self) or children (predecessor) in the display menu list

				List<ST.MenuCmdItem> MenuItems = new List<ST.MenuCmdItem>();
				foreach ( ST.TreeListItem item in TaskList )
				{
					string ReferenceTaskId = item.ValueText;
					// Each menu item runs the client command OnProjectTaskAddLink with three
					// single-property objects: the source task id, the chosen task's ValueText as
					// ReferenceTaskId, and the section flag.
					ST.MenuCmdItem ListItem = new ST.MenuCmdItem( item, "OnProjectTaskAddLink", new object[] { new { ProjectTaskId }, new { ReferenceTaskId }, new { bPredecessorSection } } );
					MenuItems.Add( ListItem );
				}

				// The menu is sent to the client as a JSON text string in ItemsText, not as a
				// nested object.
				string ItemsText = BuildJsonStringFromMenuItems( MenuItems );

				return ( Json( new
				{
					Success = true,
					ItemsText = ItemsText,
					Message = ""
				}, JsonRequestBehavior.AllowGet ) );
			}
			catch ( Exception ex )
			{
				return ( Json( new
				{
					Success = false,
					Message = "SetProjectTaskLinkType: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase( ex.StackTrace )
				}, JsonRequestBehavior.AllowGet ) );
			}
		}
	}
}
