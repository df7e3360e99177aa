using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

// Allegem contains classes for handling data flows in and out of the system and derived from datasets
namespace cysafen
{
    //referenced System.Data, System.XML

	public partial class BaseDataSet : DataSet
	{
		protected virtual List<string> GetReservedKeywordCheckFields()
		{
			return new List<string>();
		}

		protected void CheckReservedKeywordFieldsBeforeUpdate()
		{
			List<string> FieldNames = GetReservedKeywordCheckFields();
			if (FieldNames == null || FieldNames.Count == 0) return;

			// The first field holding a reserved keyword throws, and the remaining fields are not
			// checked. Update calls this before it changes anything.
			foreach (string sFieldName in FieldNames)
			{
				string sValue = GetValue(sFieldName);
				if (IsReservedBarcodeKeyword(sValue))
					throw new InvalidOperationException("'" + sValue.Trim() + "' cannot be used for " + sFieldName + " because it is reserved for barcode scanning commands.");
			}
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// List of column names of a table, read from the schema of an empty query
		// sTableName - Database_Property, Client_Property, Project_Property ...
		// For MS Access use "Database_Property" instead of [Database_Property]
		// so use Globals.StripBrackets(sTableName)
		// ***************************************************************
		// ***************************************************************
		// *************************************************************** 
		public List<string> QueryColumnNamesByTable(string sTable)
		{
			List<string> ListColumns = new List<string>();
			try
			{
				BaseDataSet ActiveRecords = new BaseDataSet(GlobalVars);
				ActiveRecords.Connection.Open();
				OleDbCommand DbCmd = ActiveRecords.Connection.CreateCommand();
				// "where 1=0" returns no rows but still yields the column schema.
				DbCmd.CommandText = "SELECT * FROM " + sTable + " where 1=0";
				DbCmd.CommandType = CommandType.Text;
				OleDbDataReader DataReader = DbCmd.ExecuteReader();
				DataTable SchemaTable = DataReader.GetSchemaTable();
				ActiveRecords.Connection.Close();
				if (SchemaTable == null || SchemaTable.Rows == null) return ListColumns;
				foreach (DataRow r in SchemaTable.Rows)
				{
					// Column 0 of the schema table holds the column name. Empty names and
					// duplicates are skipped.
					string sColName = r[0].ToString();
					if (string.IsNullOrEmpty(sColName)) continue;
					if (ListColumns.IndexOf(sColName) >= 0) continue;
					ListColumns.Add(sColName);
				}
			}
			catch (Exception Ex)
			{
				// Any error returns the names gathered so far, possibly none.
				string sMsg = Ex.Message;
			}
			return ListColumns;
		}

		// FromControls.sAction = refresh (NOT save the form fields to the database, just reload the record from the db)
		public virtual void Reload()
		{
			string sGUID = GetValue("GUID");
			QueryById(sGUID);
		}

		// Default produces no message.
		public virtual void UIActionPrepareForEdit(BaseDisplayOptions DisplayOptions, bool bNewRecord, out string sDisplayUIMsg)
		{
			sDisplayUIMsg = "";
		}

		// "" if this type has no such field
		public virtual string GetDropPropertyIdForColumn(string sDbColumn) { return ""; }

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// ROW DROP (grid drag-and-drop). Every editable recordset shares this machinery:
		//   SupportsRowDrop   true for any recordset with a "Folder" column, since the default
		//                     PlanRowDrop relocates that column folder by folder.
		//   GetRowDropRefusal what to tell the user when it does not.
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public virtual bool SupportsRowDrop()
		{
			return HasColumn("Folder");
		}

		public virtual string GetRowDropRefusal()
		{
			return "This record type cannot be moved here";
		}

		public virtual bool SupportsRowReorder()
		{
			return false;
		}

		// a record type whose property changes require admin rights
		// (bUIActionPropertiesRequiresAdmin) may only be dragged by an admin
		public virtual bool CanLoggedInUserRowDrop()
		{
			// The user set is consulted only when admin rights are required.
			return !bUIActionPropertiesRequiresAdmin || GetGlobalUserSet(false).LoggedInUserHasAdminObjectsRight();
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// Ask UIActionCanSetPropertyValue whether the property may change; on refusal
		// the first prompt (or a default message) becomes the item's Blocker.
		//   * <param name="OldValue">The property's current value (null for a brand new record).</param>
		//   * <param name="NewValue">The value the destination would give it.</param>
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		protected bool RowDropGate(RowDropItem Item, string sPropertyId, object OldValue, object NewValue)
		{
			bool bCanSetValueAfterPrompt;
			List<Prompt> Prompts;
			// Allowed only when the check passes and leaves no prompts. A permitted change that
			// still comes with a prompt counts as refused.
			if (UIActionCanSetPropertyValue(null, this, sPropertyId, OldValue, NewValue, out bCanSetValueAfterPrompt, out Prompts))
				if (Prompts == null || Prompts.Count == 0) return true;

			// The first prompt's text becomes the Blocker. An empty text falls back to the default
			// message.
			string sBlocker = (Prompts != null && Prompts.Count > 0) ? Prompts[0].sPrompt : "";

			Item.Blocker = string.IsNullOrEmpty(sBlocker) ? "You do not have permission to move this record" : sBlocker;
			return false;
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// Complete the back end of a grid row drag.
		//   * <param name="sTargetKind">The UIActionProperties value of the drop target</param>
		//   * <param name="sTargetId">That target's id - a folder name for a folder grouping, a record GUID otherwise</param>
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public virtual RowDropItem PlanRowDrop(string sTargetKind, string sTargetId)
		{
			RowDropItem Item = new RowDropItem(this);

			// A folder grouping is a virtual key, not a column: "prop:<Db_Property>".
			if (sTargetKind != null && sTargetKind.StartsWith(DROPKIND_PROP))
			{
				string sPropertyId = sTargetKind.Substring(DROPKIND_PROP.Length);
				string sFolder = sTargetId ?? "";

				// only the folder property can be moved here
				if (sPropertyId != "Folder_Property")
				{
					Item.Blocker = "This record type cannot be moved here";
					return Item;
				}

				if (!HasColumn("Folder"))
				{
					Item.Blocker = "This record type does not use folders";
					return Item;
				}

				// Folder list ids may carry FOLDERLISTPREFIX. NOFOLDERNAME and "0" both mean no
				// folder, which is stored as "".
				if (sFolder.StartsWith(FOLDERLISTPREFIX)) sFolder = sFolder.Substring(FOLDERLISTPREFIX.Length);
				if (sFolder == NOFOLDERNAME || sFolder == "0") sFolder = "";

				string sCurrentFolder = GetValue("Folder") ?? "";
				// Folder names compare case-insensitively, so dropping a record in "Reports" onto
				// "reports" counts as already there.
				Item.AlreadyThere = String.Compare(sCurrentFolder, sFolder, StringComparison.CurrentCultureIgnoreCase) == 0;
				// The change is listed even when the record is already there. Only the permission
				// check is skipped in that case.
				Item.Changes.Add(new KeyValuePair<string, string>(sPropertyId, sFolder));

				if (!Item.AlreadyThere) RowDropGate(Item, sPropertyId, sCurrentFolder, sFolder);
				return Item;
			}

			Item.Blocker = "This record type cannot be moved here";
			return Item;
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// Shared row-drop planning for recordsets whose owner is a Project_Property /
		// Subproject_Property / Client_Property value rather than a folder. Works out
		// which of those properties the target kind writes, derives the project from a
		// subproject target, and gates only the properties whose value really changes.
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		protected RowDropItem PlanProjectKindDrop(string sTargetKind, string sTargetId)
		{
			RowDropItem Item = new RowDropItem(this);
			sTargetId = sTargetId ?? "";

			string sCurrentProjectId = GetValue("ProjectID") ?? "";
			string sCurrentSubsystemId = GetValue("SubsystemID") ?? "";
			string sCurrentClientId = GetValue("ClientID") ?? "";

			UserSet UserSet = GetGlobalUserSet(false);
			string sUserId = this.GlobalVars.UserLogin.sUserId;
			// Only users holding UR_USR_ASSIGN go through the assignment and availability checks
			// below. All other users skip them.
			bool bNonAdmin = UserSet.HasRight(sUserId, UserSet.UR_USR_ASSIGN);

			// the user must be assigned to the record's current project
			if (bNonAdmin && !UserSet.IsUserAssignedToProject(sCurrentProjectId, sUserId))
			{
				Item.Blocker = "This record type cannot be moved here";
				return Item;
			}

			if (sTargetKind == DROPKIND_PROJECT)
			{
				ProjectSet TargetProject = GetProjectSet(sTargetId, false);
				if (TargetProject == null)
				{
					Item.Blocker = "The destination project no longer exists";
					return Item;
				}

				// the user must also be assigned to the destination project
				if (bNonAdmin && !UserSet.IsUserAssignedToProject(sTargetId, sUserId))
				{
					Item.Blocker = "This record type cannot be moved here";
					return Item;
				}

				Item.AlreadyThere = String.Compare(sCurrentProjectId, sTargetId, StringComparison.CurrentCultureIgnoreCase) == 0;
				Item.Changes.Add(new KeyValuePair<string, string>("Project_Property", sTargetId));

				if (!Item.AlreadyThere)
				{
					// This is a note only; the Changes list holds just Project_Property.
					if (!String.IsNullOrEmpty(sCurrentSubsystemId)) Item.Note = "Their subproject will be cleared";

					RowDropGate(Item, "Project_Property", sCurrentProjectId, sTargetId);
				}
			}
			else if (sTargetKind == DROPKIND_SUBPROJECT)
			{
				SubprojectSet TargetSubproject = GetSubprojectSet(sTargetId, false);
				if (TargetSubproject == null || !TargetSubproject.HasRecord())
				{
					Item.Blocker = "The destination subproject no longer exists";
					return Item;
				}

				// the owner project always derives from the dropped-on subproject
				string sTargetProjectId = TargetSubproject.GetProjectId() ?? "";

				// the user must be assigned to the target's project and the subproject must be available to them
				if (bNonAdmin)
					if (!UserSet.IsUserAssignedToProject(sTargetProjectId, sUserId) || !UserSet.IsObjectAvailableToUser(sTargetId, sUserId))
					{
						Item.Blocker = "This record type cannot be moved here";
						return Item;
					}

				// The subproject's own project decides whether Project_Property changes. The
				// record counts as already there only when both the project and the subproject
				// match.
				bool bProjectChanges = String.Compare(sCurrentProjectId, sTargetProjectId, StringComparison.CurrentCultureIgnoreCase) != 0;
				Item.AlreadyThere = !bProjectChanges && String.Compare(sCurrentSubsystemId, sTargetId, StringComparison.CurrentCultureIgnoreCase) == 0;

				// Project_Property is listed only when it differs, and ahead of the subproject.
				if (bProjectChanges) Item.Changes.Add(new KeyValuePair<string, string>("Project_Property", sTargetProjectId));
				Item.Changes.Add(new KeyValuePair<string, string>("Subproject_Property", sTargetId));

				if (!Item.AlreadyThere)
				{
					if (bProjectChanges) RowDropGate(Item, "Project_Property", sCurrentProjectId, sTargetProjectId);
					// Checked only if the project check set no Blocker, so the first refusal's
					// message is the one kept.
					if (String.IsNullOrEmpty(Item.Blocker)) RowDropGate(Item, "Subproject_Property", sCurrentSubsystemId, sTargetId);
				}
			}
			else if (sTargetKind == DROPKIND_CLIENT)
			{
				if (GetClientSet(sTargetId, false) == null)
				{
					Item.Blocker = "The destination client no longer exists";
					return Item;
				}

				Item.AlreadyThere = String.Compare(sCurrentClientId, sTargetId, StringComparison.CurrentCultureIgnoreCase) == 0;
				Item.Changes.Add(new KeyValuePair<string, string>("Client_Property", sTargetId));

				if (!Item.AlreadyThere)
				{
					// warn when the new client differs from the client of the record's own project
					ProjectSet owner = GetProjectSet(sCurrentProjectId, false);
					string sOwnerClientId = owner != null ? (owner.GetClientId() ?? "") : "";

					// No note is added when the record's current project cannot be loaded.
					if (owner != null)
						if (String.Compare(sOwnerClientId, sTargetId, StringComparison.CurrentCultureIgnoreCase) != 0)
							Item.Note = "Its client will differ from its project's client";

					RowDropGate(Item, "Client_Property", sCurrentClientId, sTargetId);
				}
			}
			else
			{
				// a target kind this planner does not handle is refused
				Item.Blocker = "This record type cannot be moved here";
			}

			return Item;
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// Return whether the property may be set. Refuses with an admin-required prompt
		// when bUIActionPropertiesRequiresAdmin is set and the logged-in user lacks
		// the admin objects right.
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public virtual bool UIActionCanSetPropertyValue(BaseDisplayOptions DisplayOptions, BaseDataSet RowRecordset, string sDbColumn, object OldValue, object NewValue, out bool bCanSetValueAfterPrompt, out List<Prompt> Prompts)
		{
			// Prompts stays null when the value may be set. The base version checks only admin
			// rights and ignores the values and the row recordset.
			Prompts = null;
			bCanSetValueAfterPrompt = true;
			bool bAdmin = this.GetGlobalUserSet(false).LoggedInUserHasAdminObjectsRight();
			if (bUIActionPropertiesRequiresAdmin && bAdmin == false)
			{
				if (Prompts == null)
					Prompts = new List<Prompt>();
				Prompts.Add(Prompt.SimpleCancelMessage("Modify Records", "Admin access required. Check with your administrator."));
				bCanSetValueAfterPrompt = false;
				return false;
			}
			return true;
		}

		// time periods are special. This disconnects the search part of the actual
		// database fields. So the record is modified as well as the time period value
		public virtual void UIActionSetTimePeriodValue(RecordsetGridDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, object NewValue, object OldValue, out string sUpdatedRecordId)
		{
			sUpdatedRecordId = null;
		}

		// Pre-save validation hook. Returns true to allow the modification; returns false
		// to refuse it and fills sError.
		public virtual bool CanSaveRecord(BaseDisplayOptions DisplayOptions, out string sError)
		{
			sError = "";
			return true;
		}

		// Carefully each recordset to restrict resetting of rows if that isn't appropriate
		public virtual void ResetNewRecordValues()
		{
		}

		public int GetNumRecords()
		{
			DataTable DataTable = this.Tables[sDbTable];
			// Returns 0 when the table has not been loaded.
			if (DataTable == null || DataTable.Rows == null) return 0;
			return DataTable.Rows.Count;
		}

		public bool HasOneRecord()
		{
			return (GetNumRecords() == 1);
		}

		public bool HasRecord()
		{
			return (GetNumRecords() != 0);
		}

		public List<string> GetRecordIds()
		{
			List<string> sList = new List<String>();
			DataTable DataTable = this.Tables[sDbTable];
			if (DataTable == null) return sList;

			Globals.StripBrackets(sDbNameColumn);

			// One entry per distinct GUID, in row order. A missing table gives an empty list.
			foreach (DataRow Row in DataTable.Rows)
			{
				string sRowId = Row["GUID"].ToString();
				if (sList.IndexOf(sRowId) >= 0) continue;
				sList.Add(sRowId);
			}
			return sList;
		}

		public string GetRecordIdByIndex(int nRecord)
		{
			DataTable DataTable = this.Tables[sDbTable];
			if (DataTable == null || DataTable.Rows == null || DataTable.Rows.Count == 0) return "";
			// An index outside 0..Count-1 gives "" instead of throwing.
			if (nRecord < 0 || nRecord >= DataTable.Rows.Count) return "";

			DataRow Row = DataTable.Rows[nRecord];
			if (Row == null) return "";

			return Row["GUID"].ToString();
		}

		public void RemoveRecordIdByIndex(int nRecord)
		{
			DataTable DataTable = this.Tables[sDbTable];
			if (DataTable == null || DataTable.Rows == null || DataTable.Rows.Count == 0) return;
			if (nRecord < 0 || nRecord >= DataTable.Rows.Count) return;

			// RemoveAt takes the row out of the table instead of marking it deleted. A later
			// Update therefore does not delete it from the database.
			DataTable.Rows.RemoveAt(nRecord);
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// Barcode command keywords (EDIT, EDITITEM, STACK, S, ...). These must not match any
		// saved barcode or scanned value.
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public static bool IsReservedBarcodeKeyword(string sScan)
		{
			if (string.IsNullOrEmpty(sScan)) return false;
			// Lookup uses the trimmed, upper-cased value, so " edit " is looked up as "EDIT". Null
			// or empty input is never reserved.
			sScan = sScan.Trim().ToUpper();
			return ReservedBarcodeKeywords.Contains(sScan);
		}

		public virtual void Update()
		{
			string sUpdateGUID = "";
			try
			{
				// A deleted row's values cannot be read or set, so stamping and time zone
				// conversion run only for saves.
				if (!bDeleting)
				{
					// throws before anything is written
					CheckReservedKeywordFieldsBeforeUpdate();

					sUpdateGUID = GetGUID();
					// Captured before Modified and History are stamped, so those stamps never
					// count as user changes in HasColumnChanged.
					if (bCaptureChangedColumnsOnUpdate == true) CaptureChangedColumns();

					DateTime ConvertModifiedDateTime = ConvertDateWithUserTimeZone(DateTime.Now, false);
					string sUpdatedModified = ConvertModifiedDateTime.ToShortDateString() + " " + ConvertModifiedDateTime.ToLongTimeString();

					string sUpdatedHexString = Guid.NewGuid().ToString().ToUpper();

					// modified
					SetValue("Modified", sUpdatedModified);

					CheckMsAccessZeroLengthStrings();
					CheckAddHistoryForThisUser();
					// Dates go to the database in the local time zone. The matching conversion
					// back to the user's zone runs after the write.
					ConvertDatesWithUserTimeZone(true);
				}

				// Value is in seconds and applies to inserts, updates and deletes alike.
				DataAdapter.UpdateCommand.CommandTimeout = 300;
				DataAdapter.InsertCommand.CommandTimeout = 300;
				DataAdapter.DeleteCommand.CommandTimeout = 300;

				// snapshot before the write - an added row means this save created the record
				DataTable ChangeTable = this.Tables[sDbTable];
				// DataAdapter.Update accepts the changes, after which the row is no longer Added.
				// This flag therefore has to be read before the write.
				bool bNewRecord = bDeleting == false && ChangeTable != null && ChangeTable.Rows.Count > 0 && ChangeTable.Rows[0].RowState == DataRowState.Added;

				DataAdapter.Update(this, this.sDbTable);
				SetRecordTypeChanges(this.GetType());
				RemoveRecordSetDictionaryKey(sUpdateGUID);

				// notification hook, fired after the commit
				if (bDeleting == false && OnRecordSaved != null && !String.IsNullOrEmpty(sUpdateGUID))
				{
					// A failing handler is ignored, so it cannot reach the catch below and reject
					// changes that are already committed.
					try { OnRecordSaved(this.GlobalVars, sDbTable, sUpdateGUID, bNewRecord); } catch { }
				}

				if (bDeleting == false)
				{
					// back into the user's time zone for display
					ConvertDatesWithUserTimeZone(false);
				}
			}
			catch (Exception Ex)
			{
				// Restores the rows to their last accepted values, dropping the stamps and the
				// time zone conversion, before the exception reaches the caller.
				RejectChanges();
				throw Ex;
			}
		}

		/// <summary>
		/// "" means there is no notes column, so the " N" mark is never added.
		/// </summary>
		public virtual string HistoryNotesColumn { get { return ""; } }

		public virtual void DeleteRecord()
		{
			DataTable DataTable = this.Tables[sDbTable];
			if (DataTable == null) return;
			if (DataTable.Rows.Count == 0) return;

			// Read before Row.Delete, because a deleted row's values are no longer accessible.
			string sDeletedGUID = GetGUID();

			DataRow Row = DataTable.Rows[0];
			// Makes Update skip the stamping, which would fail on a deleted row. Only the first
			// row of the table is deleted.
			bDeleting = true;
			Row.Delete();
			try
			{
				Update();
			}
			finally
			{
				bDeleting = false;
			}

			// notification hook (see OnRecordSaved)
			if (OnRecordDeleted != null && !String.IsNullOrEmpty(sDeletedGUID))
			{
				try { OnRecordDeleted(this.GlobalVars, sDbTable, sDeletedGUID); } catch { }
			}
		}

		public virtual void DeleteRecordAndDependents()
		{
			DeleteRecord();
		}

		public static void DeleteMultipleRecords(List<BaseDataSet> Records)
		{
			if (Records == null || Records.Count == 0) return;

			// Each record runs its own DeleteRecordAndDependents. An exception stops the loop, and
			// the deletions already done stay.
			for (int i = 0; i < Records.Count; i++)
			{
				Records[i].DeleteRecordAndDependents();
			}
		}

		// return the new record id
		public virtual string CreateRecord()
		{
			// The query runs first so the table and its columns exist for NewRow. Any rows it
			// returns are cleared below, leaving exactly one Added row.
			QueryById("NORECORD");
			DataTable Table = this.Tables[this.sDbTable];
			// Returns "" when the query produced no table.
			if (Table == null) return "";

			string sNewGUID = "";
			Table.Rows.Clear();
			DataRow NewRow = Table.NewRow();
			if (NewRow != null)
			{
				sNewGUID = this.InitRow(ref NewRow);
				Table.Rows.Add(NewRow);
			}
			return sNewGUID;
		}

		// return the new record id
		public virtual string InitRow(ref DataRow NewRow)
		{
			if (NewRow == null) return "";

			DateTime ConvertModifiedDateTime = ConvertDateWithUserTimeZone(DateTime.Now, false);
			string sUpdatedModified = ConvertModifiedDateTime.ToShortDateString() + " " + ConvertModifiedDateTime.ToLongTimeString();

			// GUIDs are stored upper-case.
			string sUpdatedGUID = Guid.NewGuid().ToString().ToUpper();

			NewRow["GUID"] = sUpdatedGUID;
			// Created and Modified get the same stamp, as text in the user's time zone (short date
			// plus long time).
			NewRow["Created"] = sUpdatedModified;
			NewRow["Modified"] = sUpdatedModified;

			this.InitRowEnd(ref NewRow);

			return sUpdatedGUID;
		}

		public virtual void InitRowEnd(ref DataRow NewRow)
		{
		}

		public virtual void AfterFill()
		{
		}

		// Converts every DateTime column of the table between the user's time zone and the
		// local one: true converts user -> local (before saving), false local -> user (for
		// display). Midnight values and dates before 1970 are left as they are.
		public void ConvertDatesWithUserTimeZone(bool bToLocalTimeZone)
		{
			// personal dataset conversions may happen when user cannot reset their timezone
			if (this.GlobalVars == null) return;
			if (this.GlobalVars.UserLogin == null) return;
			if (this.GlobalVars.UserLogin.TimeZoneInfo == null) return;

			// Nothing is converted when the user's zone is the local one.
			if (TimeZoneInfo.Local.Equals(this.GlobalVars.UserLogin.TimeZoneInfo)) return;

			DataTable DataTable = this.Tables[sDbTable];
			if (DataTable == null || DataTable.Rows == null || DataTable.Rows.Count == 0) return;

			TimeZoneInfo FromTimeZone = bToLocalTimeZone == true ? this.GlobalVars.UserLogin.TimeZoneInfo : TimeZoneInfo.Local;
			TimeZoneInfo ToTimeZone = bToLocalTimeZone == true ? TimeZoneInfo.Local : this.GlobalVars.UserLogin.TimeZoneInfo;

			if (FromTimeZone.Equals(ToTimeZone)) return;

			for (int R = 0; R < DataTable.Rows.Count; R++)
			{
				DataRow Row = DataTable.Rows[R];
				for (int I = 0; I < Row.ItemArray.Length; I++)
				{
					object Obj = Row.ItemArray[I];
					if (Obj is DateTime)
					{
						string sColumn = DataTable.Columns[I].ColumnName;
						if (!String.IsNullOrEmpty(sColumn))
						{
							DateTime ConversionDateTime = (DateTime)Obj;

							// date only values are not converted
							if (ConversionDateTime.Hour == 0 && ConversionDateTime.Minute == 0 && ConversionDateTime.Second == 0) continue;

							if (ConversionDateTime.Year < 1970) continue;

							// Example: with the user's zone at UTC+2 and local time at UTC, true
							// turns 14:30 into 12:30, and false turns 12:30 back into 14:30.
							ConversionDateTime = TimeZoneInfo.ConvertTime(ConversionDateTime, FromTimeZone, ToTimeZone);

							Row[sColumn] = ConversionDateTime;
						}
					}
				}
			}
		}

		public DateTime ConvertDateWithUserTimeZone(DateTime ConvertDateTime, bool bToLocalTimeZone = false)
		{
			// personal dataset conversions may happen when user cannot reset their timezone
			if (this.GlobalVars == null) return ConvertDateTime;
			if (this.GlobalVars.UserLogin == null) return ConvertDateTime;
			if (this.GlobalVars.UserLogin.TimeZoneInfo == null) return ConvertDateTime;

			// Dates before 1970 and midnight values come back unchanged, following the same rules
			// as the table-wide conversion.
			if (ConvertDateTime.Year < 1970) return ConvertDateTime;

			// date only values are not converted
			if (ConvertDateTime.Hour == 0 && ConvertDateTime.Minute == 0 && ConvertDateTime.Second == 0) return ConvertDateTime;

			if (TimeZoneInfo.Local.Equals(this.GlobalVars.UserLogin.TimeZoneInfo)) return ConvertDateTime;

			TimeZoneInfo FromTimeZone = bToLocalTimeZone == true ? this.GlobalVars.UserLogin.TimeZoneInfo : TimeZoneInfo.Local;
			TimeZoneInfo ToTimeZone = bToLocalTimeZone == true ? TimeZoneInfo.Local : this.GlobalVars.UserLogin.TimeZoneInfo;

			if (FromTimeZone.Equals(ToTimeZone)) return ConvertDateTime;

			ConvertDateTime = TimeZoneInfo.ConvertTime(ConvertDateTime, FromTimeZone, ToTimeZone);

			return ConvertDateTime;
		}

		public void CheckMsAccessZeroLengthStrings()
		{
			if (!this.GlobalVars.bMsAccess) return;
			if (Tables == null || Tables.Count == 0) return;
			DataTable DataTable = Tables[sDbTable];
			if (DataTable == null || DataTable.Rows.Count == 0) return;

			foreach (DataRow Row in DataTable.Rows)
			{
				foreach (DataColumn Column in DataTable.Columns)
				{
					object Obj = Row[Column];
					if (Obj == null) continue;
					if (Obj is string == false) continue;
					// With bMsAccess set, every empty string in every row is saved as DBNull. All
					// other values are left as they are.
					if (string.IsNullOrEmpty((string)Obj)) Row[Column] = DBNull.Value;
				}
			}
		}

		public void CheckAddHistoryForThisUser()
		{
			if (this.GlobalVars == null) return;
			if (!HasColumn("History")) return;

			string sName = "-";
			if (this.GlobalVars.UserLogin != null && !string.IsNullOrEmpty(this.GlobalVars.UserLogin.sUserId))
			{
				UserSet LoggedInUserSet = GetLoggedInUserSet();
				if (LoggedInUserSet != null) sName = LoggedInUserSet.GetName();
			}

			// optional source tag; web interface entries are tagged "Web"
			string sSource = this.GlobalVars.sHistorySource;
			if (string.IsNullOrEmpty(sSource) && this.GlobalVars.bWebInterface) sSource = "Web";
			if (!string.IsNullOrEmpty(sSource)) sName = sName + "@" + sSource;

			DateTime ConvertHistoryDateTime = ConvertDateWithUserTimeZone(DateTime.Now, false);
			// Entry form is short date, HH:mm, then the user name ("-" without a login). It is
			// followed by "@source", the hint and " N" when these apply.
			string sUpdatedHistoryAdd = ConvertHistoryDateTime.ToShortDateString() + " " + ConvertHistoryDateTime.ToString("HH:mm") + " " + sName;
			if (!string.IsNullOrEmpty(sHistoryHint)) sUpdatedHistoryAdd = sUpdatedHistoryAdd + " " + sHistoryHint;
			sHistoryHint = "";	// never sticks to the next save

			// marks an entry whose save changed the notes column
			string sNotes = HistoryNotesColumn;
			// Relies on the ChangedColumns captured earlier in Update. The notes column is marked
			// only when the saved edit changed it.
			if (!string.IsNullOrEmpty(sNotes) && HasColumnChanged(sNotes)) sUpdatedHistoryAdd += " N";

			// skip when this entry is already recorded
			string sPreservedHistory = GetValue("History");
			// The same text is already present when the same user (with the same source, hint and
			// notes flag) saved within the same minute. In that case the entry is added only once.
			if (sPreservedHistory != null && sPreservedHistory.IndexOf(sUpdatedHistoryAdd) >= 0) return;

			string sNewHistory = sPreservedHistory;
			if (!string.IsNullOrEmpty(sPreservedHistory)) sPreservedHistory = ", " + sPreservedHistory;

			string sCombinedHistory = sUpdatedHistoryAdd + sPreservedHistory;
			if (sCombinedHistory.Length > 2000)
			{
				// never break mid-entry — cut at the last boundary before the limit
				// and record that entries beyond it exist
				int nLastSeparator = string.IsNullOrEmpty(sNewHistory) ? -1 : sNewHistory.LastIndexOf(", ", StringComparison.Ordinal);
				if (nLastSeparator < 0)
				{
					sCombinedHistory = sCombinedHistory.Substring(0, 2000);
				}
				else
				{
					string sOldestEntry = sNewHistory.Substring(nLastSeparator + 2);
					// Room left for the newest entries. Example: a 30-character oldest entry
					// leaves 2000 - 30 - 7 = 1963 characters, and 1963 + 7 + 30 comes to 2000 at
					// most.
					int nMaxLength = 2000 - sOldestEntry.Length - 7;		// 7 = ", ..., "
					// The budget never shortens the new entry itself. If the new entry is longer
					// than the budget, the hard cut at 2000 below still applies.
					if (nMaxLength < sUpdatedHistoryAdd.Length) nMaxLength = sUpdatedHistoryAdd.Length;

					string sTruncated = sCombinedHistory.Substring(0, Math.Min(nMaxLength, sCombinedHistory.Length));
					// Back up to the last separator so no entry is left cut in half.
					int nElision = sTruncated.LastIndexOf(", ", StringComparison.Ordinal);
					if (nElision > 0) sTruncated = sTruncated.Substring(0, nElision);
					// A marker left by an earlier truncation is dropped here, so markers do not
					// pile up on repeated saves.
					if (sTruncated.EndsWith(", ...", StringComparison.Ordinal)) sTruncated = sTruncated.Substring(0, sTruncated.Length - 5);

					sCombinedHistory = sTruncated + ", ..., " + sOldestEntry;
					if (sCombinedHistory.Length > 2000) sCombinedHistory = sCombinedHistory.Substring(0, 2000);
				}
			}

			SetValue("History", sCombinedHistory);
		}

		public virtual BaseDataSet Duplicate()
		{
			return null;
		}

		// new record holding a copy of the first row's values with its own GUID and
		// timestamps; an empty new record when there is nothing to copy
		public virtual BaseDataSet CreateNewRecordFrom()
		{
			DataTable Table = this.Tables[this.sDbTable];
			if (Table == null) return CreateNewRecordFromActivator();
			if (Table.Rows.Count == 0) return CreateNewRecordFromActivator();

			// Derived types need a constructor taking GlobalVars, otherwise Activator throws.
			BaseDataSet NewRecord = Activator.CreateInstance(this.GetType(), new object[] { this.GlobalVars }) as BaseDataSet;
			if (NewRecord == null) return null;
			string Result = NewRecord.CreateRecord();

			DataTable PasteTable = NewRecord.Tables[NewRecord.sDbTable];
			// Returns null when the new record ended up without a row.
			if (PasteTable == null || PasteTable.Rows.Count == 0) return null;

			DateTime ConvertModifiedDateTime = ConvertDateWithUserTimeZone(DateTime.Now, false);
			string sUpdatedModified = ConvertModifiedDateTime.ToShortDateString() + " " + ConvertModifiedDateTime.ToLongTimeString();

			// Copying the whole ItemArray also overwrites the new GUID and stamps, so they are set
			// again just below. Every other value, History included, is copied as it is.
			PasteTable.Rows[0].ItemArray = Table.Rows[0].ItemArray;
			PasteTable.Rows[0]["GUID"] = Result;
			PasteTable.Rows[0]["Created"] = sUpdatedModified;
			PasteTable.Rows[0]["Modified"] = sUpdatedModified;

			NewRecord.AfterCreateNewRecordFrom(this);
			return NewRecord;
		}

		public virtual BaseDataSet CreateNewRecordFromActivator()
		{
			BaseDataSet NewRecord = Activator.CreateInstance(this.GetType(), new object[] { this.GlobalVars }) as BaseDataSet;
			if (NewRecord == null) return null;
			NewRecord.CreateRecord();
			return NewRecord;
		}

		public virtual void AfterCreateNewRecordFrom(BaseDataSet FromRecordset)
		{
		}

		public virtual void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
		{
		}

		public virtual void CopyValuesFromDisplayOptions(BaseDisplayOptions DisplayOptions)
		{
		}

		// names of the changed columns of a single-row table
		public void CaptureChangedColumns()
		{
			ChangedColumns = null;
			DataTable DataTable = this.Tables[sDbTable];
			if (DataTable != null && DataTable.Rows != null && DataTable.Rows.Count == 1 && DataTable.Rows[0] != null)
			{
				var ColumnsWhichChanged = DataTable.Rows[0].GetChangedColumnNames();
				ChangedColumns = ColumnsWhichChanged.ToList();
			}
		}

		public bool HasColumnChanged(string sDbColumn)
		{
			// Returns false when nothing was captured, which includes a table that did not hold
			// exactly one row.
			if (ChangedColumns == null) return false;
			// When GUID itself is among the changed columns, every column reports unchanged.
			if (ChangedColumns.Contains("GUID")) return false;
			return ChangedColumns.Contains(sDbColumn);
		}

		public string ExecuteSqlWithResult(string sSql)
		{
			try
			{
				SelectCommand = new OleDbCommand(sSql, Connection);
				DataAdapter.SelectCommand = SelectCommand;
				Fill();

				try
				{
					// The result comes from the RETURN_VALUE column of the filled set. On any
					// failure the exception message is returned in place of a value.
					string sResult = GetValue("RETURN_VALUE");
					if (sResult == null)
						sResult = "";
					return sResult;
				}
				catch (Exception Ex1)
				{
					return Ex1.Message;
				}
			}
			catch (Exception Ex2)
			{
				RejectChanges();
				return Ex2.Message;
			}
		}

		public string ExecuteSql(string sSql)
		{
			try
			{
				Connection.Open();
				try
				{
					OleDbCommand Cmd = new OleDbCommand(sSql, Connection);
					Cmd.ExecuteNonQuery();
				}
				finally
				{
					if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
				}
 
				try
				{
					string sResult = GetValue("RETURN_VALUE");
					if (sResult == null)
						sResult = "";
					return sResult;
				}
				catch (Exception)
				{
				}
				return "";
			}
			catch (Exception Ex)
			{
				RejectChanges();
				return Ex.Message;
			}
		}

		// loading data grids with SP's shows values from fields like File Name and File System Size
		// and the save button was highlighted. The SP was using an update sq and not really receiving data.
		// rather loading data grids has no need of update sql
		public string ExecuteSqlWithResults(string sSql, out string sResults1, out string sResults2, out string sError)
		{
			sResults1 = "";
			sResults2 = "";
			sError = "";
			try
			{
				SelectCommand = new OleDbCommand(sSql, Connection);
				DataAdapter.SelectCommand = SelectCommand;
				Fill();

				try
				{
					// "RETURN_VALUE2" contains "RETURN_VALUE", so SQL that names only
					// RETURN_VALUE2 still reads RETURN_VALUE into sResults1.
					if (sSql.Contains("RETURN_VALUE")) sResults1 = GetValue("RETURN_VALUE");
					if (sSql.Contains("RETURN_VALUE2")) sResults2 = GetValue("RETURN_VALUE2");

					if (sResults1 == null) sResults1 = "";
					if (sResults2 == null) sResults2 = "";
					// Only the first result is returned; sError stays "" on success.
					return sResults1;
				}
				catch (Exception Ex1)
				{
					sError = Ex1.Message;
					return Ex1.Message;
				}
			}
			catch (Exception Ex2)
			{
				RejectChanges();
				sError = Ex2.Message;
				return Ex2.Message;
			}
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// return true if an error is not thrown when trying to select from the table
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public bool CheckDatabaseTableExists(string sTable, out string sError)
		{
			sError = "";
			try
			{
				// Closing brackets are doubled, so a table named a]b becomes [a]]b].
				string sExecuteQuery = "SELECT TOP 1 * FROM [" + sTable.Replace("]", "]]") + "]";
				if (GlobalVars.bMsAccess == true)
				{
					Connection.Open();
					try
					{
						OleDbCommand Cmd = new OleDbCommand(sExecuteQuery, Connection);
						Cmd.ExecuteNonQuery();		// no records only means the table exists
					}
					finally
					{
						if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
					}
					Connection.Dispose();
					GC.Collect();
					return true;
				}

				Connection.Open();
				try
				{
					OleDbCommand Cmd = new OleDbCommand(sExecuteQuery, Connection);
					Cmd.ExecuteNonQuery();		// no records only means the table exists
				}
				finally
				{
					if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
				}
				return true;
			}
			catch (Exception Ex)
			{
				sError = Ex.Message;
				return false;
			}
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// return true if an error is not thrown when trying to select the column from the table
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public bool CheckDatabaseColumnExists(string sTable, string sColumn, out string sError)
		{
			sError = "";
			try
			{
				if (GlobalVars.bMsAccess == true)
				{
					string sMsAccess = "SELECT [" + sColumn.Replace("]", "]]") + "] FROM [" + sTable.Replace("]", "]]") + "]";

					Connection.Open();
					try
					{
						OleDbCommand CmdAccess = new OleDbCommand(sMsAccess, Connection);
						CmdAccess.ExecuteNonQuery();		// no records only means the column exists
					}
					finally
					{
						if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
					}
					Connection.Dispose();
					GC.Collect();
					return true;
				}

				// WHERE 1=0 reads no rows; only the table and column names are resolved.
				string sExecuteQuery = "SELECT [" + sColumn.Replace("]", "]]") + "] FROM [" + sTable.Replace("]", "]]") + "] WHERE 1=0";

				Connection.Open();
				try
				{
					OleDbCommand Cmd = new OleDbCommand(sExecuteQuery, Connection);
					Cmd.ExecuteNonQuery();		// no records only means the column exists
				}
				finally
				{
					if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
				}
				return true;
			}
			catch (Exception Ex)
			{
				sError = Ex.Message;
				return false;
			}
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// !!! BE VERY CAREFULL TO PASS THE COLUMN SQL AND ITS TYPE SQL CORRECTLY
		// this is CreateDatabaseTable but for adding columns to existing tables
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public bool AddDatabaseColumn(string sTable, string sColumn, string sType, out string sError)
		{
			sError = "";
			string sSql = "";
			try
			{
				CheckMsAccessDatabaseColumnName(ref sType);

				sSql = "ALTER TABLE [" + sTable.Replace("]", "]]") + "] ADD ";//ALTER TABLE [User_Property]    ADD [IMAPUserBeforeAt] VARCHAR (50)   NULL
				sSql += " [";
				sSql += sColumn.Replace("]", "]]");
				sSql += "] ";
				// sType is appended as given once CheckMsAccessDatabaseColumnName has handled it.
				// Only the table and column names are escaped.
				sSql += sType;

				if (GlobalVars.bMsAccess == true)
				{
					Connection.Open();
					try
					{
						OleDbCommand Cmd = new OleDbCommand(sSql, Connection);
						Cmd.ExecuteNonQuery();
					}
					finally
					{
						if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
					}
					Connection.Dispose();
					GC.Collect();
					return true;
				}

				Connection.Open();
				try
				{
					OleDbCommand Cmd = new OleDbCommand(sSql, Connection);
					Cmd.ExecuteNonQuery();
				}
				finally
				{
					if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
				}
				return true;
			}
			catch (Exception Ex)
			{
				// The failed statement follows the message after a blank line.
				sError = Ex.Message + "\r\n\r\n" + sSql;
				return false;
			}
		}

		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// !!! BE VERY CAREFULL TO PASS THE COLUMN SQL AND ITS TYPE SQL CORRECTLY
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public bool CreateDatabaseTable(string sTable, string sColumn, string sType, out string sError)
		{
			sError = "";
			string sSql = "";
			try
			{
				CheckMsAccessDatabaseColumnName(ref sType);

				sSql = "CREATE TABLE ";
				// Access takes the bare table name, while other databases get the dbo schema.
				if (GlobalVars.bMsAccess == true)
					sSql += "[" + sTable.Replace("]", "]]") + "]";
				else
					sSql += "[dbo].[" + sTable.Replace("]", "]]") + "]";

				sSql += " ( [";
				sSql += sColumn.Replace("]", "]]");
				sSql += "] ";
				sSql += sType;
				sSql += " )";

				if (GlobalVars.bMsAccess == true)
				{
					Connection.Open();
					try
					{
						OleDbCommand Cmd = new OleDbCommand(sSql, Connection);
						Cmd.ExecuteNonQuery();
					}
					finally
					{
						if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
					}
					Connection.Dispose();
					GC.Collect();
					return true;
				}

				Connection.Open();
				try
				{
					OleDbCommand Cmd = new OleDbCommand(sSql, Connection);
					Cmd.ExecuteNonQuery();
				}
				finally
				{
					if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
				}
				return true;
			}
			catch (Exception Ex)
			{
				sError = Ex.Message + "\r\n\r\n" + sSql;
				return false;
			}
		}

		public bool GetDatabaseTableColumnNames(string sTable, HashSet<string> ColumnNames, out string sError)
		{
			sError = "";

			try
			{
				Connection.Open();
				try
				{
					// The restrictions are catalog, schema, table and column, and null leaves that
					// part open. This lists every column of sTable in schema dbo.
					DataTable Schema = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, "dbo", sTable, null });

					foreach (DataRow Row in Schema.Rows)
					{ 
						string sColumn = Row["COLUMN_NAME"].ToString();
						// Names are added to the caller's set, and entries already in it stay.
						// Duplicates collapse according to that set's comparer.
						ColumnNames.Add(sColumn);
					}
				}
				finally
				{
					if (Connection.State != System.Data.ConnectionState.Closed) Connection.Close();
				}
				return true;
			}
			catch (Exception Ex)
			{
				sError = Ex.Message;
				return false;
			}
		}

		// CREATE TABLE ALL COLUMNS SAME TYPE ON SQL
		public bool CreateDatabaseTableWithColumns(string sTable, List<string> Columns, List<string> Types, out string sError)
		{
			sError = "";
			string sSql = "";

			try
			{
				// Thrown inside the try, so a bad list comes back as false with the message in
				// sError.
				if (Columns == null || Types == null || Columns.Count == 0 || Columns.Count != Types.Count)
				{
					throw new ArgumentException("Columns and Types must be non-empty lists of the same length.");
				}

				StringBuilder Sb = new StringBuilder();

				// matches CreateDatabaseTable without MS Access mode
				Sb.Append("CREATE TABLE [dbo].[").Append(sTable.Replace("]", "]]")).Append("] ( ");

				// Example: Columns A, B with Types INT, NVARCHAR(50) give CREATE TABLE [dbo].[T] (
				// [A] INT, [B] NVARCHAR(50) ).
				for (int i = 0; i < Columns.Count; i++)
				{
					if (i > 0) Sb.Append(", ");
					Sb.Append('[').Append(Columns[i].Replace("]", "]]")).Append("] ").Append(Types[i]);
				}

				Sb.Append(" )");

				sSql = Sb.ToString();

				Connection.Open();
				try
				{
					OleDbCommand Cmd = new OleDbCommand(sSql, Connection);
					Cmd.ExecuteNonQuery();
				}
				finally
				{
					if (Connection.State != ConnectionState.Closed) Connection.Close();
				}

				return true;
			}
			catch (Exception Ex)
			{
				sError = Ex.Message + "\r\n\r\n" + sSql;
				return false;
			}
		}


		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		// RENAME A COLUMN IN A TABLE
		// ***************************************************************
		// ***************************************************************
		// ***************************************************************
		public bool RenameDatabaseTable(string sTable, string sOldColumn, string sNewColumn, out string sError)
		{
			sError = "";
			string sSql = "";
			try
			{
				// Single quotes are doubled. Example: table T with column Old renamed to New gives
				// sp_RENAME 'T.Old', 'New', 'COLUMN'.
				sSql = "sp_RENAME '" + sTable.Replace("'", "''") + ".";
				sSql += sOldColumn.Replace("'", "''");
				sSql += "', '";
				sSql += sNewColumn.Replace("'", "''");
				sSql += "', 'COLUMN'";

				Connection.Open();
				OleDbCommand Cmd = new OleDbCommand(sSql, Connection);
				Cmd.ExecuteNonQuery();

				Connection.Close();
				return true;
			}
			catch (Exception Ex)
			{
				sError = Ex.Message + "\r\n\r\n" + sSql;
				return false;
			}
		}
	}
}
