using Google.Apis.Sheets.v4.Data;
using Intuit.Ipp.QueryFilter;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Owin.Security;
using Newtonsoft.Json;
using FenmeNex_Web.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Color = System.Drawing.Color;
using static cysafen.BaseDataSet;
using static cysafen.TaskLinkSet;

namespace FenmeNex_Web.Controllers
{
	public partial class HomeController : Controller
	{
		#region Dynamic Property Editor Support

		/// <summary>
		/// Asp.Net MVC ajax handler to build and return a partial view to edit a visual property.
		/// </summary>
		/// <param name="PropertyType">Type of the property, e.g. cysafen.FolderProperty.</param>
		/// <param name="PropertyId">Id of the property being edited.</param>
		/// <param name="PropertyValue">Current value of the property.</param>
		/// <param name="SelectedDataType">Type of data being used for the Property Editor.</param>
		/// <param name="SelectedTable">Name of the database table/view being edited.</param>
		/// <param name="SelectedRecordId">Guid of the data record.</param>
		/// <param name="DisplayText">Display name used by the upload image editor.</param>
		/// <returns>PartialViewResult with the view model populated with the appropriate property editor.</returns>
		public PartialViewResult AjaxGetPropertyEditorPartialView(string PropertyType, string PropertyId, string PropertyValue, string SelectedDataType, string SelectedTable, string SelectedRecordId, string DisplayText)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();
				
				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				// Depending on the property type, build a partial view and model to edit the property.

				if (PropertyType == "cysafen.ObjectUserAssignProperty" || PropertyType == "cysafen.TaskUserAssignProperty")
				{
					FenmeNex_Web.Models.PropertyEditors.UserAssignPropertyEditor Model = new Models.PropertyEditors.UserAssignPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/UserAssignPropertyEditorView", Model);
				}

				if (PropertyType == "cysafen.FolderProperty")
				{
					FenmeNex_Web.Models.PropertyEditors.FolderPropertyEditor Model = new Models.PropertyEditors.FolderPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/FolderPropertyEditorView", Model);
				}

				if (PropertyType == "cysafen.AttachmentsProperty")
				{
					FenmeNex_Web.Models.PropertyEditors.AttachmentsPropertyEditor Model = new Models.PropertyEditors.AttachmentsPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/AttachmentsPropertyEditorView", Model);
				}

				if (PropertyType == "cysafen.CheckListProperty")
				{
					FenmeNex_Web.Models.PropertyEditors.CheckListPropertyEditor Model = new Models.PropertyEditors.CheckListPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/CheckListPropertyEditorView", Model);
				}

				if (PropertyType == "cysafen.TaskLinkDetails")
				{
					FenmeNex_Web.Models.PropertyEditors.TaskLinkDetailsPropertyEditor Model = new Models.PropertyEditors.TaskLinkDetailsPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/TaskLinkDetailsPropertyEditorView", Model);
				}

				if (PropertyType == "cysafen.InventoryBomProperty")
				{
					FenmeNex_Web.Models.PropertyEditors.InventoryBomPropertyEditor Model = new Models.PropertyEditors.InventoryBomPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/InventoryBomPropertyEditorView", Model);
				}

				if (PropertyType == "cysafen.InventoryLocationsProperty")
				{
					FenmeNex_Web.Models.PropertyEditors.InventoryLocationsPropertyEditor Model = new Models.PropertyEditors.InventoryLocationsPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/InventoryLocationsPropertyEditorView", Model);
				}

				if (PropertyType == "cysafen.BillingDateRangesProperty")
				{
					FenmeNex_Web.Models.PropertyEditors.BillingDateRangesPropertyEditor Model = new Models.PropertyEditors.BillingDateRangesPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/BillingDateRangesPropertyEditorView", Model);
				}

				if (PropertyType == typeof(cysafen.UploadImageProperty).ToString())
				{
					FenmeNex_Web.Models.PropertyEditors.UploadImagePropertyEditor Model = new Models.PropertyEditors.UploadImagePropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;
					Model.Base64Name = DisplayText;
					Model.Base64Data = PropertyValue;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/UploadImagePropertyEditorView", Model);
				}

				if (PropertyType == typeof(rptdata.RptStylesProperty).ToString())
				{
					FenmeNex_Web.Models.PropertyEditors.RptStylesPropertyEditor Model = new Models.PropertyEditors.RptStylesPropertyEditor(SessionGlobalVars);

					// Store in the model the values to work with.
					Model.PropertyId = PropertyId;
					Model.PropertyValue = PropertyValue;
					Model.SelectedDataType = SelectedDataType;
					Model.SelectedTable = SelectedTable;
					Model.SelectedRecordId = SelectedRecordId;

					// Build the model using the specified data.
					Model.Build();

					// Return the view.
					return PartialView("../PropertyEditors/RptStylesPropertyEditorView", Model);
				}

				return GetUnavailablePartialView(PropertyType);
			}
			catch (Exception ex)
			{
				string s = ex.Message;
				return GetUnavailablePartialView(PropertyType);
			}
		}

		public JsonResult AjaxPropertyEditorAddItem(string ContentType, string PropertyId, string Value, string DbTable, string RecordId, string ObjectType)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				string Message = "";

				if (ContentType == CONTENTTYPE.REPORTVIEW.ToString() || ContentType.ToLower() == "rptdata.rptobject")
				{
					string sNewValue = "";

					if (string.IsNullOrEmpty(DbTable))
					{
						// e.g. "modulereports\reports_main";
						DbTable = GetDefaultReportPathname();
					}

					var Model = new ModelReport();
					Model.sPathname = DbTable;
					bool Ok = Model.PropertyEditorAddItem(ContentType, PropertyId, Value, DbTable, RecordId, ObjectType, out sNewValue, out Message);

					if (Ok == true)
					{
						// Success.
						return Json(new { Success = true, Message = "", Value = sNewValue }, JsonRequestBehavior.AllowGet);
					}

					// Failure.
					return Json(new { Success = false, Message = Message }, JsonRequestBehavior.AllowGet);
				}

				// Failure.
				return Json(new { Success = false, Message = "AjaxPropertyEditorAddItem failed!\r\n" + Message }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// Failure.
				return Json(new { Success = false, Message = "AjaxPropertyEditorAddItem: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Asp.Net MVC ajax handler to delete an item from a property editor.
		/// </summary>
		public JsonResult AjaxPropertyEditorDeleteItem(string ContentType, string PropertyId, string Value, string DbTable, string RecordId, string DeleteItemId, string ObjectType)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				string Message = "";

				if (ContentType == CONTENTTYPE.REPORTVIEW.ToString() || ContentType.ToLower() == "rptdata.rptobject")
				{
					string sNewValue = "";

					if (string.IsNullOrEmpty(DbTable))
					{
						// e.g. "modulereports\reports_main";
						DbTable = GetDefaultReportPathname();
					}

					var Model = new ModelReport();
					Model.sPathname = DbTable;
					bool Ok = Model.PropertyEditorDeleteItem(ContentType, PropertyId, Value, DbTable, RecordId, DeleteItemId, ObjectType, out sNewValue, out Message);

					if (Ok == true)
					{
						// Success.
						return Json(new { Success = true, Message = "", Value = sNewValue }, JsonRequestBehavior.AllowGet);
					}

					// Failure.
					return Json(new { Success = false, Message = Message }, JsonRequestBehavior.AllowGet);
				}

				// Failure.
				return Json(new { Success = false, Message = "AjaxPropertyEditorAddItem failed!\r\n" + Message }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// Failure.
				return Json(new { Success = false, Message = "AjaxPropertyEditorAddItem: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		#endregion
		#region Dynamic Context Menu builder

		public JsonResult AjaxGetFolderEditorContextMenu(string SelectedFolder)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				List<cysafen.MenuCmdItem> MenuItems = GetFolderEditorContextMenu(SelectedFolder);
				string JsonMenuString = BuildJsonStringFromMenuItems(MenuItems);

				// Success.
				return Json(new { Success = true, Message = JsonMenuString, Payload = "" }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// Failure.
				return Json(new { Success = false, Message = "GetFolderEditorContextMenu: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		public JsonResult AjaxRenameFolder(string DbTable, string OldFolder, string NewFolder)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				cysafen.BaseDataSet Recordset = new cysafen.BaseDataSet(SessionGlobalVars);
				Recordset.QueryUpdateFolder(DbTable, OldFolder, NewFolder);

				// Success.
				return Json(new { Success = true, Message = "" }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// Failure.
				return Json(new { Success = false, Message = "RenameFolder: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		#endregion
		#region AJAXified Timesheet Submission

		public JsonResult AjaxCheckUserLicenses(int NumChecks)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				bool userLicenseCheckOk = true;
				cysafen.LicenseSet LicenseSet = new cysafen.LicenseSet(SessionGlobalVars);
				int NumLicensesForActiveUsers = LicenseSet.GetLicensedUserCount();
				int NumUsers = new cysafen.BaseDataSet(SessionGlobalVars).GetGlobalUserSet(false).GetNumActiveUsers();
				int NumLicensesToDeactivate = Math.Max(NumUsers - NumLicensesForActiveUsers, 0);
				bool MayProceed = NumLicensesToDeactivate <= 0;
				int LicenseSource = (int)LICENSESOURCE.UNKNOWN;
				bool trialLicenseExpired = LicenseSet.GetExpires() < DateTime.Now;
				bool bHasSubscriptionCode = false;
				bool bSufficientSubscriptionLicenses = false;
				int nSubscriptionUsers = 0;
				CheckSubscriptionLicense(out bHasSubscriptionCode, out bSufficientSubscriptionLicenses, out nSubscriptionUsers);

				// If the user has a subscription license code, and we haven't done a full robust check licensing regime
				//	to learn whether we have a valid license, then prefer to rely on the number of subscription licenses
				//	to determine whether we have a valid license.
				if (bHasSubscriptionCode == true && SessionGlobalVars.CustomerLicenseVars.bLicenseVerified == false)
				{
					userLicenseCheckOk = true;
					MayProceed = bSufficientSubscriptionLicenses;
					NumLicensesForActiveUsers = nSubscriptionUsers;
					NumLicensesToDeactivate = Math.Max(NumUsers - NumLicensesForActiveUsers, 0);
				}

				if (SessionGlobalVars.CustomerLicenseVars.bLicenseVerified == true)
				{
					// Specific license info is sprinkled around a bunch of properties, so make sure we can access them
					//	from these properties.
					userLicenseCheckOk = SessionGlobalVars.CustomerLicenseVars.bLicenseValid;
					trialLicenseExpired = SessionGlobalVars.CustomerLicenseVars.bLicenseExpired;
				}

				if (trialLicenseExpired == true)
				{
					// No further tests to run to determine whether the Trial License is expired.
					// Setting this variable to false will prevent the user from proceeding.
					MayProceed = false;
				}

				// userLicenseCheckMssg will include information like exceeding the numbers of licenses.
				string userLicenseCheckMssg = "";

				// Add in special check for trial license expiration or regular license expiration.
				if (trialLicenseExpired == true && SessionGlobalVars.CustomerLicenseVars.LicenseExpires.Year > 1970)
				{
					// Trial license expired.
					userLicenseCheckMssg = "Trial license expired: " + SessionGlobalVars.CustomerLicenseVars.LicenseExpires.ToShortDateString();

					// User license will return the appropriate license expiration message.
					userLicenseCheckMssg += "\r\n\r\n";
					userLicenseCheckMssg += "Start a license subscription at www.account-portal.example";
				}
				else if (!MayProceed)
				{

					// MayProceed has information about whether the user has too many
					//	or too few licenses.
					userLicenseCheckMssg += "You don't seem to have enough licenses.";
					userLicenseCheckMssg += "\r\n\r\n";
					userLicenseCheckMssg += "Licenses: " + NumLicensesForActiveUsers.ToString();
					userLicenseCheckMssg += "\r\n";
					userLicenseCheckMssg += "Active users: " + NumUsers.ToString();
					userLicenseCheckMssg += "\r\n";
					userLicenseCheckMssg += "Consider deactivating " + NumLicensesToDeactivate.ToString();
					userLicenseCheckMssg += "\r\n\r\n";
					userLicenseCheckMssg += "Update your account at www.account-portal.example";
				}
				else if ((!SessionGlobalVars.CustomerLicenseVars.bLicenseValid) && (!string.IsNullOrEmpty(SessionGlobalVars.CustomerLicenseVars.sLicenseStatus)))
				{
					// The license is not valid and carries a status string, so show it and prevent
					//	the user from proceeding.
					userLicenseCheckMssg += SessionGlobalVars.CustomerLicenseVars.sLicenseStatus;
					userLicenseCheckMssg += "\r\n\r\n";
					userLicenseCheckMssg += "Update your account at www.account-portal.example";
				}

				// Determine the source of the license.
				if (SessionGlobalVars.CustomerLicenseVars != null && SessionGlobalVars.CustomerLicenseVars.bLicenseVerified == true)
				{
					LicenseSource = (int)SessionGlobalVars.CustomerLicenseVars.LicenseSource;
				}
				else if (bHasSubscriptionCode == false)
				{
					bool SufficientLicenses = LicenseSet.CheckSufficientLicenses(ref userLicenseCheckMssg);
				}

				// Need to avoid showing the licensing dialog if either trial license or license count suggest we must update.
				MayProceed = MayProceed && userLicenseCheckOk;

				// Success.
				return Json(new { Success = true, Message = "", IsMayProceed = MayProceed, NumLicensesForActiveUsers = NumLicensesForActiveUsers, NumUsers = NumUsers, NumLicensesToDeactivate = NumLicensesToDeactivate, TrialLicenseExpired = trialLicenseExpired, TrialLicenseExpiresDateString = SessionGlobalVars.CustomerLicenseVars.LicenseExpires.ToShortDateString(), LicenseSource = LicenseSource, LicenseCheckMssg = userLicenseCheckMssg }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// Failure.
				return Json(new { Success = false, Message = "CheckUserLicenses: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		private void CheckSubscriptionLicense(out bool bHasSubscriptionCode, out bool bSufficientSubscriptionLicenses, out int nSubscriptionUsers)
		{
			bHasSubscriptionCode = false;
			bSufficientSubscriptionLicenses = false;
			nSubscriptionUsers = 0;

			// Get reference to global variables in session data.
			cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

			bool bOk = false;
			string sMssg = "";
			cysafen.LicenseSet LicenseSet = new cysafen.LicenseSet(SessionGlobalVars);
			string sMostRecentSubscriptionCodeWithDashes = LicenseSet.GetMostRecentSubscriptionCodeWithDashes();
			bHasSubscriptionCode = string.IsNullOrEmpty(sMostRecentSubscriptionCodeWithDashes) != true;
			if (bHasSubscriptionCode == false)
			{
				return;
			}

			// Ask the subscription service whether there are sufficient subscription licenses.
			bSufficientSubscriptionLicenses = LicenseSet.CheckSufficientSubscriptionLicensesFromSubscriptionService(ref bOk, ref sMssg, ref nSubscriptionUsers);
			if (bOk == false)
			{
				// Retry to get a valid web service url before failing back to the user.
				bSufficientSubscriptionLicenses = LicenseSet.CheckSufficientSubscriptionLicensesFromSubscriptionService(ref bOk, ref sMssg, ref nSubscriptionUsers);
			}
			if (bOk == false)
			{
				// Retry to get a valid web service url before failing back to the user.
				bSufficientSubscriptionLicenses = LicenseSet.CheckSufficientSubscriptionLicensesFromSubscriptionService(ref bOk, ref sMssg, ref nSubscriptionUsers);
			}
		}

		public static bool IsRowSummary(DataTable DataTable, DataRow DataRow)
		{
			if (DataRow == null)
			{
				return false;
			}

			DataColumn _BcCOL_SUMMARY = DataTable.Columns[COL_SUMMARY];
			if (_BcCOL_SUMMARY == null)
			{
				return false;
			}

			return cysafen.Globals.StringToBool(DataRow[COL_SUMMARY]);
		}

		public static int GetRowIndentLevel(DataTable DataTable, DataRow DataRow)
		{
			if (DataRow == null)
			{
				return 0;
			}
			DataColumn _BcCOL_LEVEL = DataTable.Columns[COL_LEVEL];
			if (_BcCOL_LEVEL != null)
			{
				return cysafen.Globals.StringToLong(DataRow[COL_LEVEL]);
			}
			return 0;
		}

		/// <summary>
		/// Looks at the columns in the DataTable to see whether there are special row colors and builds a Json representation
		/// of the settings to apply these special row styles.
		/// </summary>
		/// <param name="GridDataTable">The data being viewed in the grid.</param>
		/// <returns>JSON formatted string containing the style for each row in the grid.</returns>
		public static string BuildRowStylesJsonString(DataTable GridDataTable, cysafen.BaseDisplayOptions DisplayOptions)
		{
			string JsonRowStylesString = "";
			if (GridDataTable == null)
			{
				return "";
			}
			if (GridDataTable.Rows == null)
			{
				return "";
			}

			bool bIncludeAlternateRowColors = false;
			cysafen.RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as cysafen.RecordsetGridDisplayOptions;
			if (RecordsetGridDisplayOptions != null)
			{
				bIncludeAlternateRowColors = RecordsetGridDisplayOptions.bAltRowColors;
			}

			List<GridRowStyle> RowStyles = new List<GridRowStyle>();

			for (int i = 0; i < GridDataTable.Rows.Count; i++)
			{
				DataRow Row = GridDataTable.Rows[i];
				string RecordId = Row[COL_GUID].ToString();

				bool bIsSummary = IsRowSummary(GridDataTable, Row);
				int nIndentLevel = GetRowIndentLevel(GridDataTable, Row);

				// A Row will only have a RowStyle assigned to it if it has a modification from the default settings.
				GridRowStyle RowStyle = null;

				// RowBkColor holds the background color of the row.
				if (Row[COL_ROWBKCOLOR] != null)
				{
					string BkColorStr = Row[COL_ROWBKCOLOR].ToString();

					// Special case for a color of 0.
					if (string.IsNullOrEmpty(BkColorStr) || BkColorStr == "0")
					{
						// Change for Summary Rows.
						if (bIsSummary)
						{
							BkColorStr = cysafen.Globals.SwapRedAndBlue(Color.LightSteelBlue).ToArgb().ToString();
						}

						// Change for Summary Rows children.
						if (bIsSummary && nIndentLevel > 0)
						{
							BkColorStr = cysafen.Globals.SwapRedAndBlue(Color.AliceBlue).ToArgb().ToString();
						}
					}

					// Test again to see whether the special case was handled.
					if (string.IsNullOrEmpty(BkColorStr) == false && BkColorStr != "0")
					{
						Color TempColor = cysafen.Globals.StringToColor(BkColorStr, Color.White);

						if (TempColor.A == 255 && TempColor.R == 255 && TempColor.B == 255 && TempColor.G == 255)
						{
							// Special case: Pure white rows get no background color style.
							TempColor = Color.WhiteSmoke;
						}
						else
						{
							if (RowStyle == null)
							{
								RowStyle = new GridRowStyle();
							}

							RowStyle.RecordId = RecordId;

							// Set the row's BkColor.
							RowStyle.HasBkColor = true;
							RowStyle.BkAlpha = TempColor.A;
							RowStyle.BkRed = TempColor.R;
							RowStyle.BkGreen = TempColor.G;
							RowStyle.BkBlue = TempColor.B;
						}
					}
				}

				// RowHeightMult indicates how many rows a row should take up.
				if (Row[COL_ROWHEIGHTMULT] != null)
				{
					string HeightMultStr = Row[COL_ROWHEIGHTMULT].ToString();
					double HeightMult = cysafen.Globals.StringToDouble(HeightMultStr);

					if (HeightMult > 1.0)
					{
						if (RowStyle == null)
						{
							RowStyle = new GridRowStyle();
						}

						RowStyle.RecordId = RecordId;
						RowStyle.HasHeightMultiplier = true;
						RowStyle.HeightMultiplier = HeightMult;
					}
				}

				// RowFontStyle indicates whether a row should be styled in Bold, Italic, Underline, and/or Strikeout.
				if (Row[COL_ROWFONTSTYLE] != null)
				{
					string FontStyleStr = Row[COL_ROWFONTSTYLE].ToString();
					if (string.IsNullOrEmpty(FontStyleStr) == false)
					{
						if (RowStyle == null)
						{
							RowStyle = new GridRowStyle();
						}

						RowStyle.RecordId = RecordId;
						RowStyle.HasFontStyle = true;
						int nFontStyle = cysafen.Globals.StringToLong(FontStyleStr);
						FontStyle FontStyle = (FontStyle)nFontStyle;
						if ((FontStyle & FontStyle.Bold) != 0)
						{
							RowStyle.Bold = true;
						}
						if ((FontStyle & FontStyle.Italic) != 0)
						{
							RowStyle.Italic = true;
						}
						if ((FontStyle & FontStyle.Underline) != 0)
						{
							RowStyle.Underline = true;
						}
						if ((FontStyle & FontStyle.Strikeout) != 0)
						{
							RowStyle.Strikeout = true;
						}
					}
				}

				// RowTextColor indicates the color of the text of the cells in the row.
				if (Row[COL_ROWTEXTCOLOR] != null)
				{
					string TextColorStr = Row[COL_ROWTEXTCOLOR].ToString();
					if (string.IsNullOrEmpty(TextColorStr) == false)
					{
						Color TempColor = cysafen.Globals.StringToColor(TextColorStr, Color.Black);

						// Special case: Disallow non-transparent white color text.
						if (TempColor.A == 255 && TempColor.R == 255 && TempColor.B == 255 && TempColor.G == 255)
						{
							TempColor = Color.Black;
						}
						else
						{
							if (RowStyle == null)
							{
								RowStyle = new GridRowStyle();
							}

							RowStyle.RecordId = RecordId;
							RowStyle.HasTextColor = true;
							RowStyle.TxAlpha = TempColor.A;
							RowStyle.TxRed = TempColor.R;
							RowStyle.TxGreen = TempColor.G;
							RowStyle.TxBlue = TempColor.B;
						}
					}
				}

				// Alternate row color for rows that have no other style.
				if (bIncludeAlternateRowColors)
				{
					if ((i % 2) != 0)
					{
						// If we must show alternate color, choose "Zebra Whitesmoke".
						Color TempColor = Color.FromArgb(240, 240, 255);

						if (RowStyle == null)
						{
							RowStyle = new GridRowStyle();
							RowStyle.RecordId = RecordId;
							RowStyle.HasBkColor = true;
							RowStyle.BkAlpha = TempColor.A;
							RowStyle.BkRed = TempColor.R;
							RowStyle.BkGreen = TempColor.G;
							RowStyle.BkBlue = TempColor.B;
						}
					}
				}

				if (Row[COL_COLMBKCLRS] != null)
				{
					string ColmsBkColorsStr = Row[COL_COLMBKCLRS].ToString();
					if (string.IsNullOrEmpty(ColmsBkColorsStr) == false)
					{
						if (RowStyle == null)
						{
							RowStyle = new GridRowStyle();
						}

						RowStyle.RecordId = RecordId;
						RowStyle.sColmBkClrs = ColmsBkColorsStr;
					}
				}

				// If the index of the row has special row styling, then capture that style and add it to the list of row styles.
				if (RowStyle != null)
				{
					RowStyles.Add(RowStyle);
				}
			}

			// Convert the GridRowStyle list to a JSON object.
			JsonRowStylesString = JsonConvert.SerializeObject(RowStyles);

			// Success.  Return the JSON object.
			return JsonRowStylesString;
		}

		/// <summary>
		/// Ajax implementation of original SetupSubmitTimesheet used for itemized View/Edit Task page.
		/// </summary>
		public JsonResult AjaxSetupSubmitTimesheet(string FilterJsonString, string SettingsJsonString)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				// SubmitTimesheet only supports TaskSet.
				Type Class = typeof(cysafen.TaskSet);

				// Build a class of this name to return the model data and methods.
				object CandidateObject = Activator.CreateInstance(Class, SessionGlobalVars);
				cysafen.BaseDataSet CandidateBaseDataSet = CandidateObject as cysafen.BaseDataSet;
				if (CandidateBaseDataSet == null)
				{
					return Json(new { Success = false, Message = "Cannot create cysafen.TaskSet" }, JsonRequestBehavior.AllowGet);
				}

				var Model = new ModelRecordsetGrid();
				Model.TheHomeController = this;
				Model.ContentType = CONTENTTYPE.TIMESHEET.ToString();
				Model.Recordset = CandidateBaseDataSet;
				Model.FilterJsonString = FilterJsonString;
				Model.SettingsJsonString = SettingsJsonString;
				return Model.SetupSubmitTimesheet();
			}
			catch (Exception ex)
			{
				return Json(new { Success = false, Message = "BeginSubmitTimesheet Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		/// <summary>
		/// Ajax implementation of original FinishSubmitTimesheet used for itemized View/Edit Task page.
		/// </summary>
		public JsonResult AjaxFinishSubmitTimesheet(string FilterJsonString, string SettingsJsonString)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				// SubmitTimesheet only supports TaskSet.
				Type Class = typeof(cysafen.TaskSet);

				// Build a class of this name to return the model data and methods.
				object CandidateObject = Activator.CreateInstance(Class, SessionGlobalVars);
				cysafen.BaseDataSet CandidateBaseDataSet = CandidateObject as cysafen.BaseDataSet;
				if (CandidateBaseDataSet == null)
				{
					return Json(new { Success = false, Message = "Cannot create cysafen.TaskSet" }, JsonRequestBehavior.AllowGet);
				}

				var Model = new ModelRecordsetGrid();
				Model.TheHomeController = this;
				Model.ContentType = CONTENTTYPE.TIMESHEET.ToString();
				Model.Recordset = CandidateBaseDataSet;
				Model.FilterJsonString = FilterJsonString;
				Model.SettingsJsonString = SettingsJsonString;
				return Model.FinishSubmitTimesheet();
			}
			catch (Exception ex)
			{
				return Json(new { Success = false, Message = "AjaxFinishSubmitTimesheet Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		#endregion
		public JsonResult AjaxCreateNewJsonResult(object data, JsonRequestBehavior behavior)
		{
			return Json(data, behavior);
		}
		#region Generic AJAX upload support

		public JsonResult AjaxUploadAttachmentFile()
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				if (Request.Files == null || Request.Files.Count == 0)
				{
					return Json(new { Success = false, Message = "No files were uploaded" }, JsonRequestBehavior.AllowGet);
				}

				if (Request.Files.Keys == null || Request.Files.Keys.Count == 0)
				{
					return Json(new { Success = false, Message = "The key value for the uploaded file was missing" }, JsonRequestBehavior.AllowGet);
				}

				HttpPostedFileBase postedFile = Request.Files[0];
				var camelCaseKey = Request.Files.Keys[0];

				if (postedFile == null || postedFile.ContentLength == 0)
				{
					return Json(new { Success = false, Message = "The uploaded file was zero-length" }, JsonRequestBehavior.AllowGet);
				}

				if (string.IsNullOrEmpty(camelCaseKey))
				{
					return Json(new { Success = false, Message = "The key value for the uploaded file was empty" }, JsonRequestBehavior.AllowGet);
				}

				byte[] fileData = new byte[postedFile.ContentLength];
				var reads = postedFile.InputStream.Read(fileData, 0, postedFile.ContentLength);
				if (reads == 0)
				{
					return Json(new { Success = false, Message = "The uploaded file could not be read" }, JsonRequestBehavior.AllowGet);
				}

				string sTable = Request.Form["dbtable"];
				string sRecordId = Request.Form["recordid"];

				cysafen.BaseDataSet SelectedRecordset = new cysafen.BaseDataSet(SessionGlobalVars);
				SelectedRecordset = SelectedRecordset.GetRecordSet(sRecordId, sTable, true);
				if (SelectedRecordset == null)
				{
					return Json(new { Success = false, Message = "No recordset for: '" + sTable + "', '" + sRecordId + "'" }, JsonRequestBehavior.AllowGet);
				}
				if (SelectedRecordset.HasColumn("Attachments") != true)
				{
					return Json(new { Success = false, Message = "This recordset cannot accept attachments: '" + sTable + "', '" + sRecordId + "'" }, JsonRequestBehavior.AllowGet);
				}

				cysafen.AttachmentSet Attachments = new cysafen.AttachmentSet(SessionGlobalVars);
				string sAttachId = Attachments.CreateNewAttachmentRecord(postedFile.FileName, fileData, sTable, sRecordId);
				if (string.IsNullOrEmpty(sAttachId))
				{
					return Json(new { Success = false, Message = "Failed to attach file", Payload = "Unknown attach error" }, JsonRequestBehavior.AllowGet);
				}

				SelectedRecordset.AddAttachment(sAttachId);
				SelectedRecordset.Update();

				// Success.
				return Json(new { Success = true, Message = postedFile.FileName, Payload = "Success" }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// Failure.
				return Json(new { Success = false, Message = "AjaxUploadAttachmentFile: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		public JsonResult AjaxDeleteAttachment(string DbTable, string RecordId, string Attachment)
		{
			try
			{
				CheckReestablishDatabaseConnectionAndSession();

				// Get reference to global variables in session data.
				cysafen.GlobalVars SessionGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

				cysafen.BaseDataSet SelectedRecordset = new cysafen.BaseDataSet(SessionGlobalVars);
				SelectedRecordset = SelectedRecordset.GetRecordSet(RecordId, DbTable, true);
				if (SelectedRecordset == null)
				{
					return Json(new { Success = false, Message = "No recordset for: '" + DbTable + "', '" + RecordId + "'" }, JsonRequestBehavior.AllowGet);
				}

				cysafen.AttachmentSet Attachments = new cysafen.AttachmentSet(SessionGlobalVars);
				int nNumRecords = Attachments.QueryById(Attachment);
				string sName = Attachments.GetName();
				if (String.IsNullOrEmpty(sName))
				{
					sName = Attachment;
				}

				SelectedRecordset.RemoveAttachment(Attachment);
				SelectedRecordset.Update();

				if (nNumRecords != 0)
				{
					Attachments.DeleteRecord();
				}

				// Success.
				return Json(new { Success = true, Message = sName, Payload = "Success" }, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// Failure.
				return Json(new { Success = false, Message = "AjaxDeleteAttachment Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
			}
		}

		#endregion
	}
}
