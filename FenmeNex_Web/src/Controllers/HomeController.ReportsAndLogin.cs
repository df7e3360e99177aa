/*
 * Serves the browser's AJAX calls as JSON for several areas: editing reports and their layout
 * objects, logging in and out with throttling of failed attempts, reporting the database
 * connection state, checking schema columns one table at a time, and rebuilding filter and
 * settings JSON strings. Most actions call CheckReestablishDatabaseConnectionAndSession, read
 * GlobalVars from the session, hand the work to a model or dataset object, and turn its bool and
 * out error into a JSON object with success and error fields. Any exception becomes a failed JSON
 * reply holding the message and a stack trace passed through ReplaceDirectoriesWithCodebase. State
 * shared across calls lives in session keys, in the FailedLoginAttempts list, in DatabaseUpgrader
 * and in the static RestoreSessionLogins map. A login that needs a fresh session stores its
 * credentials in that map under a random key, and AjaxRestoreSessionLogin takes them out again
 * exactly once.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Data;
using System.Data.Common;
using System.IO;
using cysafen;
using wipdata;
using bcdata;
using FenmeNex_Web.Models;

namespace FenmeNex_Web.Controllers
{
	public partial class HomeController : Controller
	{
		/// <summary>
		/// Deletes the report at Pathname through ModelReport and, on success, passes back whether
		/// it was a user report and the tool id that the model reports for it.
		/// </summary>
		public JsonResult AjaxDeleteReport(string Pathname)
		{
			try
			{
				// This runs before the session read so that a lost connection or session is
				// rebuilt first; every action below that calls it does so in this same order.
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				// A null or empty Pathname is rejected with a user-facing message before any model
				// call is made.
				if (String.IsNullOrEmpty(Pathname))
				{
					return Json(new { success = false, error = "First select a report to delete." }, JsonRequestBehavior.AllowGet);
				}

				string sError = "", sToolId = "";
				bool isUserReport = false;
				ModelReport service = new ModelReport();
				// The model reports its outcome as a bool plus three out values; sError is only
				// passed on when the result is false.
				bool result = service.DeleteReport(Pathname, out isUserReport, out sToolId, out sError);
				if (result)
				{
					return Json(new { success = true, error = "", is_user_report = isUserReport, dialog_title = "Delete Report", toolId = sToolId }, JsonRequestBehavior.AllowGet);
				}

				return Json(new { success = false, error = sError }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "AjaxDeleteReport: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Works in two phases: when GetPrompt is true it only reads the current title and file
		/// name for the rename dialog and changes nothing; otherwise it renames the report to
		/// NewTitle.
		/// </summary>
		public JsonResult AjaxRenameReport(string Pathname, string NewTitle, string GetPrompt)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				if (String.IsNullOrEmpty(Pathname))
				{
					return Json(new { success = false, error = "First select a report to rename." }, JsonRequestBehavior.AllowGet);
				}

				// GetPrompt arrives as a string, so Globals.StringToBool decides which phase runs.
				bool isGetPrompt = Globals.StringToBool(GetPrompt);

				bool result = false;
				string sError = "", newPathname = "", oldTitle = "", sToolId = "";
				ModelReport service = new ModelReport();

				if (isGetPrompt)
				{
					string fileName = "";
					// The prompt branch does not check whether GetRenamePrompt succeeded; it
					// always answers success with whatever the out values hold, and it ignores
					// NewTitle.
					service.GetRenamePrompt(Pathname, out oldTitle, out fileName, out sToolId);
					return Json(new { success = true, error = "", is_user_report = true, dialog_title = "Rename Report", old_report_name = oldTitle, file_name = fileName }, JsonRequestBehavior.AllowGet);
				}

				// Trimming comes before the empty check, so a title of only spaces such as "   "
				// is refused as empty; a null NewTitle throws here and is answered by the catch
				// block.
				NewTitle = NewTitle.Trim();
				if (String.IsNullOrEmpty(NewTitle))
				{
					return Json(new { success = false, error = "The name is empty." }, JsonRequestBehavior.AllowGet);
				}

				// The rename yields a new pathname through an out value, which goes back as
				// new_pathname together with the old title.
				result = service.RenameReport(Pathname, NewTitle, out newPathname, out oldTitle, out sError);
				if (result)
				{
					return Json(new { success = true, error = "", new_pathname = newPathname, dialog_title = "Rename Report", oldTitle = oldTitle }, JsonRequestBehavior.AllowGet);
				}

				return Json(new { success = false, error = sError }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "AjaxRenameReport: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Fetches a report's file text and name from ModelReport; this reply reports the outcome
		/// under result rather than success.
		/// </summary>
		public JsonResult AjaxGetReportRpxFile(string Pathname)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				// filename is an out argument, so GetReportRpxFileData must assign it and the
				// preset "Report.rpx" never reaches the reply.
				string sError = "", filename = "Report.rpx", fileData = "";
				ModelReport service = new ModelReport();
				bool retval = service.GetReportRpxFileData(Pathname, out fileData, out filename, out sError);
				string filename2 = Path.GetFileName(filename);
				string extension = Path.GetExtension(filename);
				// Path.GetExtension keeps the leading dot, so "Report.rpx" gives ".rpx" and then
				// "rpx"; a name with no extension gives an empty string.
				extension = extension.Replace(".", "");
				return Json(new { result = retval, file_data = fileData, title = filename, extension = extension, extra = "Success" }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "BeginSubmitTimesheet Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Moves one report layout record by offsets in inches, sent as strings, for report content
		/// types only.
		/// </summary>
		public JsonResult AjaxMoveRecordPosition(string ContentType, string TableName, string RecordId, string AddXPosInches, string AddYPosInches, string FilterJsonString)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				string sError = "";
				// The REPORTVIEW enum name must match exactly, while "rptdata.rptobject" matches
				// in any case; a null ContentType throws at ToLower and is handled by the catch.
				if (ContentType == BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString() 
					|| ContentType.ToLower() == "rptdata.rptobject")
				{
					if (String.IsNullOrEmpty(TableName))
					{
						// With no table name, the move applies to the default report pathname.
						TableName = GetDefaultReportPathname();
					}
					ModelReport service = new ModelReport();
					bool result = service.MoveRecordPosition(ContentType, TableName, RecordId, AddXPosInches, AddYPosInches, out sError);
					if (result)
					{
						return Json(new { success = true, error = "" }, JsonRequestBehavior.AllowGet);
					}
				}

				// Reached both when the content type is not a report type, where sError is still
				// empty, and when the model returns false.
				return Json(new { success = false, error = "AjaxMoveRecordPosition failed!\r\n" + sError }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "SetContentPropertyValue: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Works like AjaxMoveRecordPosition, but also passes width and height changes in inches so
		/// the record can be resized as well as moved.
		/// </summary>
		public JsonResult AjaxResizeRecordPosition(string ContentType, string TableName, string RecordId, string AddXPosInches, string AddYPosInches, string AddWidthInches, string AddHeightInches, string FilterJsonString)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				string sError = "";
				// The same content type test as the move action, with the same handling of null
				// and case.
				if (ContentType == BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString() 
					|| ContentType.ToLower() == "rptdata.rptobject")
				{
					if (String.IsNullOrEmpty(TableName))
					{
						TableName = GetDefaultReportPathname();
					}
					ModelReport service = new ModelReport();
					bool result = service.ResizeRecordPosition(ContentType, TableName, RecordId, AddXPosInches, AddYPosInches, AddWidthInches, AddHeightInches, out sError);
					if (result)
					{
						return Json(new { success = true, error = "" }, JsonRequestBehavior.AllowGet);
					}
				}

				// Reached when the content type does not match or when ResizeRecordPosition
				// returns false.
				return Json(new { success = false, error = "AjaxResizeRecordPosition failed!\r\n" + sError }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "SetContentPropertyValue: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Adds a new report object of RecordSystemType holding RecordValue at the given position
		/// and returns the new record id as reportobject_recordid.
		/// </summary>
		public JsonResult AjaxInsertNewContentRecordByValue(string ContentType, string TableName, 	// rptdata.rptobject or ReportObject
															string RecordSystemType,
															string RecordValue,
															string XPosInches, 
															string YPosInches, 
															string FilterJsonString)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				string sError = "";
				if (ContentType == BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString()
					|| ContentType.ToLower() == "rptdata.rptobject")
				{
					string displayOptionsId = "";
					if (String.IsNullOrEmpty(TableName))
					{
						TableName = GetDefaultReportPathname();
					}
					ModelReport service = new ModelReport();
					// Unlike move and resize, a model failure here returns sError without a
					// prefix; only an unmatched content type reaches the prefixed message below.
					bool result = service.InsertNewReportObject(ContentType, TableName, RecordSystemType, RecordValue, XPosInches, YPosInches, out displayOptionsId, out sError);
					if (result)
					{
						return Json(new { success = true, error = "", reportobject_recordid = displayOptionsId }, JsonRequestBehavior.AllowGet);
					}
					else
					{
						return Json(new { success = false, error = sError }, JsonRequestBehavior.AllowGet);
					}
				}

				return Json(new { success = false, error = "AjaxInsertNewContentRecordByValue failed!\r\n" + sError }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "AjaxInsertNewContentRecordByValue: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Asks ModelReport for an HTML fragment of design tools for the report, passing ToolType
		/// and the two function name strings to it unchanged.
		/// </summary>
		public JsonResult AjaxGetReportDesignToolsHtml(string Pathname, 
													string ToolType, 
													string OnClickFunction, 
													string OnDragStartFunction)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				string sError = "";
				if (String.IsNullOrEmpty(Pathname))
				{
					// An empty Pathname falls back to the default report, as in the layout actions
					// above.
					Pathname = GetDefaultReportPathname();
				}

				string sHtml = "";
				ModelReport service = new ModelReport();
				bool result = service.GetReportDesignToolsHtml(Pathname, ToolType, OnClickFunction, OnDragStartFunction, out sHtml, out sError);
				if (result)
				{
					return Json(new { success = true, error = "", html = sHtml }, JsonRequestBehavior.AllowGet);
				}

				return Json(new { success = false, error = "AjaxGetReportDesignToolsHtml failed!\r\n" + sError }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "AjaxGetReportDesignToolsHtml: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Optionally records a new failed attempt, drops attempts older than 30 minutes, then
		/// counts the rest for this user; it returns true once the count passes 8. With 8 recent
		/// failures it returns false, and when a ninth is added it returns true with a lockout
		/// message. The lock lifts on its own as entries age past 30 minutes.
		/// </summary>
		public bool CheckExcessiveLoginAttempts(string sUsername, bool bAddNewFailedAttempt, out string sError)
		{
			sError = "";
			if (bAddNewFailedAttempt)
			{
				// The attempt is added before pruning, so a new failure always counts toward the
				// total; pruning measures age against DateTime.Now in the same local time.
				FailedLoginAttempts.Add(new FailedLoginAttempt(sUsername, DateTime.Now));
			}

			RemoveOldExcessiveLoginAttempts();

			int i, countUser = 0;
			for (i = 0; i < FailedLoginAttempts.Count; i++)
			{
				// The match ignores case, so failures for "Admin" and "admin" count together.
				if (String.Compare(FailedLoginAttempts[i].sUsername, sUsername, true) == 0)
				{
					countUser++;
					// Returns as soon as the ninth match is seen, without counting the rest of the
					// list.
					if (countUser > 8)
					{
						sError = "It looks like you're having trouble logging in. Check with your administrator, and try again at a later time.";
						// Account has been locked out.
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Builds a VarinfoSet on the given globals, loads its global values, and only then copies
		/// features to the top-level user group, so the copy works on values that have already been
		/// loaded.
		/// </summary>
		public void QueryVarInfoAndSetAppName(GlobalVars GlobalVars)
		{
			VarinfoSet varinfo = new VarinfoSet(GlobalVars);
			varinfo.SetupGlobalVarValues();
			varinfo.CopyFeaturesToTopLevelUserGroup();
		}

		/// <summary>
		/// Prunes old entries and then removes every remaining attempt for this user, matched
		/// without regard to case; AjaxValidateUser calls it only after a fully successful login.
		/// </summary>
		public void ClearExcessiveLoginAttempts(string sUsername)
		{
			RemoveOldExcessiveLoginAttempts();

			// The loop runs backwards so that RemoveAt never shifts an entry that has not been
			// visited yet.
			for (int i = FailedLoginAttempts.Count - 1; i >= 0; i--)
			{
				if (String.Compare(FailedLoginAttempts[i].sUsername, sUsername, true) == 0)
				{
					FailedLoginAttempts.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Removes attempts older than 30 minutes; one exactly 30:00 old is kept because the test
		/// is strictly greater.
		/// </summary>
		public void RemoveOldExcessiveLoginAttempts()
		{
			for (int i = FailedLoginAttempts.Count - 1; i >= 0; i--)
			{
				TimeSpan span = DateTime.Now - FailedLoginAttempts[i].AttemptDate;
				if (span > new TimeSpan(0,30,0))
				{
					FailedLoginAttempts.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Logs a user in. It needs a session database connection, decrypts credentials that arrive
		/// encrypted, and falls back to session-stored credentials when no username is given. It
		/// then checks the lockout, validates the login, loads the user sets, derives login options
		/// from user rights, and replies with the user's and the database's details.
		/// </summary>
		public JsonResult AjaxValidateUser(string sUsername, 
										string sPassword, 
										string sSaveUserLogin, 
										string sProgramStartup)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
				DatabaseConnection db = SessionData.GetDatabaseConnectionFromSession();
				// Without a session connection nothing can be validated, so the reply carries only
				// a retryError.
				if (db == null)
				{
					return Json(new { success = false, retryError = "No database connection", error = "" }, JsonRequestBehavior.AllowGet);
				}

				// Connection details are copied into the globals only when they are missing, and
				// then the connection is pointed at these session globals for the calls that
				// follow.
				if (String.IsNullOrEmpty(GlobalVars.sSQLConnect))
				{
					// Copy into globals
					CopyDatabaseConnectionToGlobalVars(db);
				}
				db.GlobalVars = GlobalVars;

				BaseDataSet DataSet = new BaseDataSet(GlobalVars);
				// Runs before the user lookups below.
				DataSet.ClearAllGlobalsRecordsets(); // connection may have changed

				string sError = "";
				bool excessiveLoginAttempts = false;

				// Either value may arrive encrypted or in plain text; only the ones that
				// Globals.IsEncrypted recognizes are decrypted.
				if (Globals.IsEncrypted(sUsername, "ENCRYPTION_KEY_PLACEHOLDER"))
				{
					sUsername = Globals.Decrypt(sUsername);
				}

				if (Globals.IsEncrypted(sPassword, "ENCRYPTION_KEY_PLACEHOLDER"))
				{
					sPassword = Globals.Decrypt(sPassword);
				}

				// An empty username makes both values come from the session keys written by an
				// earlier successful login or by AjaxRestoreSessionLogin, replacing any password
				// that was sent.
				if (String.IsNullOrEmpty(sUsername))
				{
					sUsername = Session["ST-LoginUsername"] as string;
					sPassword = Session["ST-LoginPassword"] as string;
				}

				GlobalVars.UserLogin.sUsername = sUsername;
				GlobalVars.UserLogin.sPassword = sPassword;

				if (db.bConnectionSuccess)
				{
					// The lockout is checked without adding an attempt, so a locked user is turned
					// away before the password is even tested, and a correct password does not get
					// around the lock.
					excessiveLoginAttempts = CheckExcessiveLoginAttempts(sUsername, false, out sError);
					if (excessiveLoginAttempts)
					{
						return Json(new { success = false, excessiveLoginAttempts = true, error = sError }, JsonRequestBehavior.AllowGet);
					}

					string sReason = "";
					// UserLogin is passed by ref so CheckUserLogin can fill it in; the code below
					// reads sUserId, bAdmin and other fields from it.
					bool loginValid = (new UserSet(GlobalVars)).CheckUserLogin(ref GlobalVars.UserLogin, out sReason);
					if (loginValid)
					{
						UserSet User = DataSet.GetUserSet(GlobalVars.UserLogin.sUserId);
						if (User == null)
						{
							// These failures after a valid login set excessiveLoginAttempts but do
							// not record a failed attempt.
							return Json(new { success = false, excessiveLoginAttempts = true, retryError = "No user for: " + GlobalVars.UserLogin.sUserId, error = "" }, JsonRequestBehavior.AllowGet);
						}

						UserSet gus = DataSet.GetGlobalUserSet(true);
						if (gus == null)
						{
							return Json(new { success = false, excessiveLoginAttempts = true, retryError = "No GlobalUserSet!", error = "" }, JsonRequestBehavior.AllowGet);
						}

						// Recorded failures are cleared only after both user sets have loaded.
						ClearExcessiveLoginAttempts(sUsername);

						if (Globals.StringToBool(sSaveUserLogin))
						{
							SessionData.SaveStGlobalVarsToSession(GlobalVars);
						}

						int iRefreshMinutes = 0;
						bool bRedirectToStTimeLogin = false;
						bool bStoreLogin = false;
						bool bForceLogin = false;
						bool edtUsername_hidden = true;

						bool bRMBR = gus.HasRight(GlobalVars.UserLogin.sUserId, UserSet.UR_RMBR_PAGES);
						// bAUTO controls whether login tokens are returned and whether the
						// redirect happens, and bNSTO controls the refresh interval below.
						bool bAUTO = gus.HasRight(GlobalVars.UserLogin.sUserId, UserSet.UR_AUTO_LOGIN);
						bool bNSTO = gus.HasRight(GlobalVars.UserLogin.sUserId, UserSet.UR_NO_SESSTIMEOUT);

						// Right after a QB connect or disconnect, login is forced to automatic,
						// the username is shown, and no redirect happens, whatever the user's
						// rights.
						bool bJustConnected = IsRecentQBConnectOrDisconnect();
						bool bProgramStartupLogin = Globals.StringToBool(sProgramStartup);
						if (bJustConnected)
						{
							bAUTO = true;
							edtUsername_hidden = false;
							bStoreLogin = false;
							bRedirectToStTimeLogin = false;
						}

						// A user without the auto-login right is sent through the session reset
						// below, unless a QB connect or disconnect has just happened.
						if (!bAUTO && !bJustConnected)
						{
							bRedirectToStTimeLogin = true;
						}

						// Users without the no-session-timeout right get a 15-minute refresh; all
						// others get 0.
						if (!bNSTO)
						{
							iRefreshMinutes = 15;
						}

						// The thread locale is set here, before the calls that follow and before
						// CurrentUICulture.Name is read into the reply.
						GlobalVars.UserLogin.CheckSetCurrentThreadLocale();
						TaskSet.SetLoggedInUserCanEditTimeLogs(GlobalVars);

						QueryVarInfoAndSetAppName(GlobalVars);

						// Cookie login info (the password is not handed back)
						string ctokenUserid = Globals.Encrypt(GlobalVars.UserLogin.sUserId);
						// The user id and username tokens are encrypted with Globals.Encrypt, and
						// both are blanked below when auto login is off.
						string ctokenUsername = Globals.Encrypt(GlobalVars.UserLogin.sUsername);
						string ctokenPassword = "";
						string frameURL = "";

						// These keys are what the empty-username fallback above reads on a later
						// call.
						Session["ST-LoginUsername"] = GlobalVars.UserLogin.sUsername;
						Session["ST-LoginPassword"] = GlobalVars.UserLogin.sPassword;

						if (!bAUTO)
						{
							ctokenUserid = "";
							ctokenUsername = "";
							ctokenPassword = "";
						}

						// For a redirect, the session is abandoned and its cookie is replaced by
						// an empty secure one, and the credentials are kept in
						// RestoreSessionLogins under a random key that goes back to the client as
						// frameURL.
						if (bRedirectToStTimeLogin)
						{
							// Clear out Session variables. Essentially, this is a logout operation
							Session.Abandon();
							var cookie1 = new HttpCookie("ASP.NET_SessionId", "") { Secure = true };
							Response.Cookies.Add(cookie1);

							SessionData.SaveStGlobalVarsToSession(GlobalVars); // This will save the Login info (user/passw) to Session
							// The "N" format gives 32 hex digits without hyphens.
							frameURL = Guid.NewGuid().ToString("N");
							RestoreSessionLogins[frameURL] = new string[] { GlobalVars.UserLogin.sUsername, GlobalVars.UserLogin.sPassword };
							// The URL carries a random one-time key; the username and password stay here for AjaxRestoreSessionLogin
						}

						// unamelbl_hidden is false only in the just-connected case, and frameURL
						// stays empty unless the redirect branch ran.
						return Json(new { 
								success = true, 
								Username = GlobalVars.UserLogin.sUsername,
								ctokenUsername = ctokenUsername,
								ctokenPassword = ctokenPassword,
								frameURL = frameURL,
								ctokenUserid = ctokenUserid,
								UserId = GlobalVars.UserLogin.sUserId,
								IsAdmin = GlobalVars.UserLogin.bAdmin,
								IsSuperuser = GlobalVars.UserLogin.bSuperuser,
								UsernameEmail = GlobalVars.UserLogin.sEmail,
								WeekStart = GlobalVars.UserLogin.WeekStart,
								CurrentCultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name,
								CurrencyCode = GlobalVars.UserLogin.sISO4217CurrencyCode,
								CurrencySymbol = GlobalVars.UserLogin.sCurrencySym,
								adban = GlobalVars.adban,
								DatabaseName = db.GetDatabaseName(),
								DatabaseType = db.GetDatabaseType(),
								DatabasePath = db.sFileDsnPathname,
								DatabaseFile = Path.GetFileName(db.sFileDsnPathname),
								unamelbl_hidden = edtUsername_hidden,
								AutoLogin = bAUTO,
								iRefreshMinutes = iRefreshMinutes,
								bForceLogin = bForceLogin,
								loginRedirectURL = "",		// Not being used at this point. This was instructions on where to redirect the user after login
							}, JsonRequestBehavior.AllowGet);
					}

					// We're going to bump up the number of incorrect login attempts if they fail here. If they've failed too many times then they can't login at all!
					excessiveLoginAttempts = CheckExcessiveLoginAttempts(sUsername, true, out sError);
					// If this failure pushes the user past the limit, the lockout message replaces
					// the reason that CheckUserLogin gave.
					if (excessiveLoginAttempts)
					{
						sReason = sError;
					}

					// A wrong login is always answered with excessiveLoginAttempts set to true and
					// the username in retryError; the actual lockout state is shown only by which
					// message is in error.
					return Json(new { success = false, excessiveLoginAttempts = true, retryError = GlobalVars.UserLogin.sUsername, error = sReason }, JsonRequestBehavior.AllowGet);
				}
				else
				{
					// When the connection itself failed, no attempt is counted and the connection
					// error goes back as retryError.
					return Json(new { success = false, excessiveLoginAttempts = false, retryError = db.sConnectionError, error = "" }, JsonRequestBehavior.AllowGet);
				}
			}
			catch (Exception ex)
			{
				// The exception text goes into retryError rather than error, matching the other
				// login replies.
				return Json(new { success = false, retryError = "ValidateUser Exception: " + ex.Message + 
					"\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		// The logins that AjaxValidateUser hands on to the next session, by the frameURL key
		private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string[]> RestoreSessionLogins = new System.Collections.Concurrent.ConcurrentDictionary<string, string[]>();

		/// <summary>
		/// Exchanges a frameURL key for the credentials stored by AjaxValidateUser. TryRemove takes
		/// the entry out, so a key works only once, and a reused or unknown key falls back to the
		/// sUsername and sPassword that were sent. A null ctoken skips the lookup, because
		/// ConcurrentDictionary rejects null keys.
		/// </summary>
		public JsonResult AjaxRestoreSessionLogin(string ctoken, string sUsername, string sPassword)
		{
			try
			{
				string[] usernamePassword;
				if (ctoken != null && RestoreSessionLogins.TryRemove(ctoken, out usernamePassword))
				{
					// This guards the two-element shape that AjaxValidateUser always stores.
					if (usernamePassword != null && usernamePassword.Length == 2)
					{
						sUsername = usernamePassword[0];
						sPassword = usernamePassword[1];
					}
				}
				Session["ST-LoginUsername"] = sUsername;
				Session["ST-LoginPassword"] = sPassword;

				// Runs after the session keys are written, so any session read it makes sees the
				// restored values.
				CheckReestablishDatabaseConnectionAndSession();

				return Json(new { success = true, Username = sUsername, error = "" }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, retryError = "ValidateUser Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Ends the session: it clears GlobalVars, stops the keep-alive, abandons the session and
		/// blanks the session cookie; unlike most actions it does not try to rebuild a connection
		/// first.
		/// </summary>
		public JsonResult AjaxLogout()
		{
			try
			{
				SessionData.SaveStGlobalVarsToSession(null);	// Clear out the GlobalVars object in the SessionData
				SessionData.KillSessionAlive();	// Clear out the Session.Timeout() call that bumps the user out
				Session.Abandon();

				// An empty secure ASP.NET_SessionId cookie overwrites the browser's session id.
				var cookie = new HttpCookie("ASP.NET_SessionId", "") { Secure = true };
				Response.Cookies.Add(cookie);

				return Json(new { success = true, error = "" }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "AjaxLogout: " + ex.Message + "<br>" 
					+ ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Reports connection state in three cases: a customer id with no connection gives a
		/// customer error; no connection and no customer id triggers a reconnect attempt, which
		/// fails only if it still yields nothing; otherwise the connection's status and details are
		/// returned.
		/// </summary>
		public JsonResult AjaxGetDatabaseConnectionStatus()
		{
			try
			{
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
				DatabaseConnection db = SessionData.GetDatabaseConnectionFromSession();
				string CustomerId = SessionData.GetStringValueFromSession("CustomerId");
				bool haveCustomerId = !String.IsNullOrEmpty(CustomerId);
				string connectionResults = SessionData.GetStringValueFromSession("ConnectionResults");

				if (haveCustomerId && db == null)
				{
					string ConnectionError = "Customer ID error: " + CustomerId + "\r\n\r\nVerify your ID at www.vendor-site.example" + "\r\n\r\n" + connectionResults;
					// connectionSuccess is true here even though there is no connection; status
					// false and the error text carry the failure.
					return Json(new { connectionSuccess = true, status = false, retryError = ConnectionError, error = ConnectionError }, JsonRequestBehavior.AllowGet);
				}
				else if (db == null)
				{
					// All three session values are read again afterwards, because the reconnect
					// may have replaced them.
					CheckReestablishDatabaseConnectionAndSession();

					db = SessionData.GetDatabaseConnectionFromSession();
					GlobalVars = SessionData.GetStGlobalVarsFromSession();
					connectionResults = SessionData.GetStringValueFromSession("ConnectionResults");

					string ConnectionError = connectionResults;
					if (String.IsNullOrEmpty(ConnectionError))
					{
						ConnectionError = "No database connection, No error stored in ConnectionResults session variable.";
					}
					if (db == null)
					{
						return Json(new { connectionSuccess = false, status = false, retryError = ConnectionError }, JsonRequestBehavior.AllowGet);
					}
				}

				db.GlobalVars = GlobalVars;

				connectionResults = db.sConnectionResults;
				if (String.IsNullOrEmpty(connectionResults))
				{
					connectionResults = "Connected";
				}

				// The path falls back from the DSN file to sCustomerId and then to "[None]"; with
				// no file and a customer id of "X", both DatabasePath and DatabaseFile come from
				// "X".
				string sDatabasePathname = db.sFileDsnPathname;
				if (String.IsNullOrEmpty(sDatabasePathname))
				{
					sDatabasePathname = GlobalVars.sCustomerId;
				}
				if (String.IsNullOrEmpty(sDatabasePathname))
				{
					sDatabasePathname = "[None]";
				}

				// The database name, type, path and file are encrypted with Globals.Encrypt before
				// they are sent.
				return Json(new
				{
					connectionSuccess = true,
					status = db.bConnectionSuccess,
					connectionResults_retryError = connectionResults,
					DatabaseName = Globals.Encrypt(db.GetDatabaseName()),
					DatabaseType = Globals.Encrypt(db.GetDatabaseType()),
					DatabasePath = Globals.Encrypt(sDatabasePathname),
					DatabaseFile = Globals.Encrypt(Path.GetFileName(sDatabasePathname)),
					new_exeVersion = db.dExeVersion,
					new_dbVersion = db.dDbVersion,
					varinfo_logo_image32 = GlobalVars.sVarinfoLogoImage32DataUri,
					error = ""
				}, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "GetDatabaseConnectionStatus: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Validates schema columns one table per call and keeps its place in the session, so the
		/// client calls it again until Done is true; the upgrade scripts and the version update run
		/// only on the call that reaches the end.
		/// </summary>
		public JsonResult AjaxNextValidateDatabaseColumn(bool RestartValidation)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
				DatabaseConnection db = SessionData.GetDatabaseConnectionFromSession();
				// A missing connection throws here and is answered by the catch block.
				db.GlobalVars = GlobalVars;

				// One upgrader is created and reused, but the connection is set again on every
				// call because the session's connection may differ.
				if (DatabaseUpgrader == null)
				{
					DatabaseUpgrader = new DatabaseUpgrader(GlobalVars);
				}
				DatabaseUpgrader.DatabaseConnection = db;

				// The column count is cached in the session and recomputed when it is missing (0
				// or less) or when a restart is asked for.
				int nCols = SessionData.GetIntValueFromSession("DatabaseUpgraderColumns"); 
				if (nCols <= 0 || RestartValidation)
				{
					nCols = DatabaseUpgrader.GetNumColumns();
					SessionData.SaveIntValueToSession("DatabaseUpgraderColumns", nCols);
				}

				int i = SessionData.GetIntValueFromSession("DatabaseUpgraderColumn"); 
				// A restart, or a stored index outside 0 to nCols-1, starts again at 0; so after a
				// finished pass the next call starts a new pass.
				if (RestartValidation || i < 0 || i >= nCols)
				{
					i = 0;
				}

				string lastTable = null, tableName, sqlName, indexName, fullName = "";
				// The loop stops at the first column of the next table, which the next call then
				// handles first. With table A at columns 0 to 4 and table B at 5 to 7, the first
				// call checks 0 to 4, saves 5 and reports 62 percent.
				for (; i < nCols; i++)
				{
					DatabaseUpgrader.GetColumn(i, out tableName, out sqlName, out indexName);
					if (lastTable != null && tableName != lastTable)
					{
						// Table name has changed.
						break;
					}
					lastTable = tableName;

					fullName = lastTable + "." + sqlName + " [" + indexName + "]";

					string error = "";
					// Passing true asks ColumnExists to create a missing column; on failure the
					// reply is sent before the index is saved, so a retry begins at the same table
					// again.
					bool bOK = DatabaseUpgrader.ColumnExists(i, true, out error);
					if (!bOK)
					{
						return Json(new { control_type = "ws_response", success = false, error = "Column could not be created: " + fullName + "<br>" + error }, JsonRequestBehavior.AllowGet);
					}
				}
				SessionData.SaveIntValueToSession("DatabaseUpgraderColumn", i);

				// The percent is truncated to an int, so 5 of 8 gives 62 rather than 62.5.
				int percent = (int)(((double)i / (double)nCols) * 100);
				bool done = (i >= nCols);
				if (done)
				{
					DatabaseUpgrader.RunUpgradeScripts();
					DatabaseUpgrader.UpdateDatabaseVersionNumber();
				}

				return Json(new
				{
					success = true,
					connectionSuccess = db.bConnectionSuccess,
					NextColumn = i,
					TotalColumns = nCols,
					Percent = percent,
					Message = fullName,
					Done = done,
					error = ""
				}, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "NextValidateDatabaseColumn: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Applies one filter change to the client's current filter JSON and returns the new JSON;
		/// the options object lives only for this call and nothing is stored on the server.
		/// </summary>
		public JsonResult AjaxGetFilterJsonString(string ContentType,
											string CurrentFilterJsonString, 
											string FilterText, 
											string FilterValue, 
											string FilterType)
	{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				// FilterValue and FilterType are passed by ref so that ParseValueKey can rewrite
				// both before they are used.
				TreeListItem.ParseValueKey(ref FilterValue, ref FilterType);

				if (ContentType == BaseDataSet.CONTENTTYPE.HOME.ToString())
				{
					// HOME content cannot be filtered, and the reply signals this with success
					// true but status false.
					return Json(new { success = true, status = false, retryError = "This content cannot be filtered. Select an icon from Home (All Views).", error = "" }, JsonRequestBehavior.AllowGet);
				}
				else
				{
					BaseDisplayOptions DisplayFilter = new BaseDisplayOptions(GlobalVars);
					DisplayFilter.BuildFilterFromJsonString(CurrentFilterJsonString);
					DisplayFilter.SetFilterValue(FilterType, FilterValue);
					string sJsonStr = DisplayFilter.GetFilterJsonString();

					return Json(new { success = true, status = true, FilterJsonString = sJsonStr, error = "" }, JsonRequestBehavior.AllowGet);
				}
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "GetFilterJsonString: " + ex.Message + "<br>" 
					+ ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Sets the filter's week range from WeekOffset, where -1000, 0 and 1000 are codes for the
		/// previous, this and the next week, and any other number goes to SetFilterNextWeeks; "2"
		/// calls SetFilterNextWeeks(2).
		/// </summary>
		public JsonResult AjaxGetFilterJsonStringByWeekOffset(string ContentType,
													string CurrentFilterJsonString,
													string WeekOffset)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

				if (ContentType == BaseDataSet.CONTENTTYPE.HOME.ToString())
				{
					return Json(new { success = true, status = false, retryError = "This content cannot be filtered. Select an icon from Home (All Views).", error = "" }, JsonRequestBehavior.AllowGet);
				}
				else
				{
					BaseDisplayOptions DisplayFilter = new BaseDisplayOptions(GlobalVars);
					DisplayFilter.BuildFilterFromJsonString(CurrentFilterJsonString);

					int nWeekOffset = Globals.StringToLong(WeekOffset);
					switch (nWeekOffset)
					{
						case -1000: DisplayFilter.SetFilterPrevWeek(); break;
						case 0:		DisplayFilter.SetFilterThisWeek(); break;
						case 1000:	DisplayFilter.SetFilterNextWeek(); break;
						default:	DisplayFilter.SetFilterNextWeeks(nWeekOffset); break;
					}

					string sJsonStr = DisplayFilter.GetFilterJsonString();

					return Json(new { success = true, status = true, FilterJsonString = sJsonStr, error = "" }, JsonRequestBehavior.AllowGet);
				}
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "GetFilterJsonString: " + ex.Message + "<br>"
					+ ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Applies one settings change to the client's current settings JSON and returns the
		/// result, using an options class chosen by CreateDisplayOptionsFromContentType.
		/// </summary>
		public JsonResult AjaxGetSettingsJsonString(	string ContentType, 
												string CurrentSettingsJsonString, string SettingsText, 
												string SettingsValue, string SettingsType)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				if (ContentType == BaseDataSet.CONTENTTYPE.HOME.ToString())
				{
					return Json(new { success = true, status = false, retryError = "This content has no settings. Select an icon from Home (All Views).", error = "" }, 
						JsonRequestBehavior.AllowGet);
				}
				else
				{
					BaseDisplayOptions DisplaySettings = CreateDisplayOptionsFromContentType(ContentType, CurrentSettingsJsonString);
					// The current property values are loaded first, so the single SetPropertyValue
					// call is applied on top of them before the JSON is written out again.
					DisplaySettings.BuildPropertiesFromJsonString(CurrentSettingsJsonString);
					DisplaySettings.SetPropertyValue(SettingsType, SettingsValue);
					string sJsonStr = DisplaySettings.GetPropertiesJsonString();

					return Json(new { success = true, status = true, SettingsJsonString = sJsonStr, error = "" }, JsonRequestBehavior.AllowGet);
				}
			}
			catch (Exception ex)
			{
				return Json(new { success = false, error = "GetSettingsJsonString: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}
	}
}
