/*
 * Holds the defaults applied to barcode scans (user, project, task, category, three text values,
 * location and device) and stores them as named values under a key string through
 * Globals.GetRegKey and Globals.SetRegKey. LoadFromReg reads every value, but the four ids are
 * first looked up in their data sets and kept only if they pass checks. Each Set method changes
 * one field and then rewrites all values through SaveToReg, using the key remembered in sRegKey.
 * LoadFromReg or SaveToReg should therefore run first, so that sRegKey holds a real key. The
 * Get...Name methods turn the current ids into display names, or return a fallback string supplied
 * by the caller.
 */
using System;
using System.Data;

namespace cysafen
{
	//
	//=========================================================================================
	// Barcode Default Settings class
	//=========================================================================================
	//
	public class BarcodeDefaults
	{
		public GlobalVars GlobalVars;
		public BarcodeDefaultsSet PropertyRecordset;

		/// <summary>
		/// Remembered by LoadFromReg and SaveToReg, and reused by every setter; it stays empty
		/// until one of those two methods runs.
		/// </summary>
		public string sRegKey = "";
		public string sUserId = "";
		public string sProjectId = "";
		public string sTaskId = "";
		public string sTaskName = "";
		public string sCategoryId = "";
		public string sText1 = "";
		public string sText2 = "";
		public string sText3 = "";
		public string sLocation = "";
		public string sDevice = "";

		//============================================
		public BarcodeDefaults(GlobalVars gv)
		{
			// Both checks throw a plain Exception, so no instance can exist without a GlobalVars
			// that has a UserLogin.
			if (gv == null)
			{
				throw new Exception("BarcodeDefaults ctor GlobalVars is null");
			}
			if (gv.UserLogin == null)
			{
				throw new Exception("BarcodeDefaults ctor GlobalVars.UserLogin is null");
			}
			GlobalVars = gv;
			// The recordset receives this instance as its owner.
			PropertyRecordset = new BarcodeDefaultsSet(gv, this);
		}

		//============================================
		public void Clear()
		{
			// sRegKey is left unchanged, so setters called after Clear still save to the same key.
			sUserId = "";
			sProjectId = "";
			sTaskId = "";
			sTaskName = "";
			sCategoryId = "";
			sText1 = "";
			sText2 = "";
			sText3 = "";
			sLocation = "";
			sDevice = "";
		}

		//============================================
		public void LoadFromReg(string sLoadFromRegKey)
		{
			string sId;

			sRegKey = sLoadFromRegKey;
			sId = Globals.GetRegKey(sRegKey, "Default Scan UserId");
			// The ids go into locals, not fields, and are copied over only after they pass
			// validation. A rejected id leaves the field's previous value in place rather than
			// clearing it.
			string prId = Globals.GetRegKey(sRegKey, "Default Scan ProjectId");
			string tId = Globals.GetRegKey(sRegKey, "Default Scan TaskId");
			string catId = Globals.GetRegKey(sRegKey, "Default Scan CategoryId");
			// Task name, texts, location and device are taken as read, with no validation.
			sTaskName = Globals.GetRegKey(sRegKey, "Default Scan Task Name");
			sText1 = Globals.GetRegKey(sRegKey, "Default Scan Task1");
			sText2 = Globals.GetRegKey(sRegKey, "Default Scan Task2");
			sText3 = Globals.GetRegKey(sRegKey, "Default Scan Task3");
			sLocation = Globals.GetRegKey(sRegKey, "Default Scan Location");
			sDevice = Globals.GetRegKey(sRegKey, "Default Scan Device");

			UserSet us = new UserSet(GlobalVars);
			int nUserRows = us.QueryById(sId);
			ProjectSet projSet = new ProjectSet(GlobalVars);
			int nProjectRows = projSet.QueryById(prId);
			ProjectTaskSet taskSet = new ProjectTaskSet(GlobalVars);
			int nTaskRows = taskSet.QueryById(tId);
			CategorySet catSet = new CategorySet(GlobalVars);
			int nCatRows = catSet.QueryById(catId);

			// The user id is kept only when exactly one user row matches and its Active value is
			// true.
			if (nUserRows == 1 && Globals.StringToBool(us.GetValue("Active")))
			{
				sUserId = sId;
			}

			// This flag is read from projSet whatever the row count; the task check below reuses
			// it.
			bool bProjItemActive = Globals.StringToBool(projSet.GetValue("Active"));
			if (nProjectRows == 1 && bProjItemActive)
			{
				sProjectId = prId;
			}

			string sTaskProjId = taskSet.GetValue("ProjectID");
			// sProjectId here is the field, so it holds either the prId just accepted or an older
			// value. For example, prId "P1" that is active, with a task whose ProjectID is "p1",
			// is accepted, because the comparison ignores case.
			if (nTaskRows == 1 && bProjItemActive && string.Compare(sTaskProjId, sProjectId, true) == 0)
			{
				sTaskId = tId;
			}

			// Unlike the others, a category needs only a single matching row, with no Active
			// check.
			if (nCatRows == 1)
			{
				sCategoryId = catId;
			}
		}

		//============================================
		public void SaveToReg(string sSaveToRegKey)
		{
			sRegKey = sSaveToRegKey;

			// All ten values are written each time, including empty ones.
			Globals.SetRegKey(sRegKey, "Default Scan UserId", sUserId);
			Globals.SetRegKey(sRegKey, "Default Scan ProjectId", sProjectId);
			Globals.SetRegKey(sRegKey, "Default Scan TaskId", sTaskId);
			Globals.SetRegKey(sRegKey, "Default Scan Task Name", sTaskName);
			Globals.SetRegKey(sRegKey, "Default Scan CategoryId", sCategoryId);
			Globals.SetRegKey(sRegKey, "Default Scan Task1", sText1);
			Globals.SetRegKey(sRegKey, "Default Scan Task2", sText2);
			Globals.SetRegKey(sRegKey, "Default Scan Task3", sText3);
			Globals.SetRegKey(sRegKey, "Default Scan Location", sLocation);
			Globals.SetRegKey(sRegKey, "Default Scan Device", sDevice);
		}

		//============================================
		public string GetUserName(string sNone = "")
		{
			UserSet tbl = new UserSet(GlobalVars);
			// A null or empty name falls back to sNone; for example, GetUserName("(none)") returns
			// "(none)" when no name is found.
			string sRet = tbl.QueryName(sUserId);
			if (string.IsNullOrEmpty(sRet))
			{
				sRet = sNone;
			}
			return sRet;
		}

		//============================================
		public string GetProjectName(string sNone = "")
		{
			ProjectSet tbl = new ProjectSet(GlobalVars);
			string sRet = tbl.QueryName(sProjectId);
			if (string.IsNullOrEmpty(sRet))
			{
				sRet = sNone;
			}
			return sRet;
		}

		//============================================
		public string GetTaskName(string sNone = "")
		{
			ProjectTaskSet tbl = new ProjectTaskSet(GlobalVars);
			string sRet = tbl.QueryName(sTaskId);
			if (string.IsNullOrEmpty(sRet))
			{
				sRet = sNone;
			}
			return sRet;
		}

		//============================================
		public string GetCategoryName(string sNone = "")
		{
			CategorySet tbl = new CategorySet(GlobalVars);
			string sRet = tbl.QueryName(sCategoryId);
			if (string.IsNullOrEmpty(sRet))
			{
				sRet = sNone;
			}
			return sRet;
		}

		//============================================
		public void SetUserId(object obj)
		{
			// Takes either a string or a TreeListItem whose Value is used; any other type leaves
			// the id null.
			sUserId = obj as string;
			TreeListItem item = obj as TreeListItem;
			if (item != null)
			{
				sUserId = item.Value as string;
			}
			// never set a group/cadre as the result of barcode capture/scan
			BaseDataSet bdSet = new BaseDataSet(GlobalVars);
			// When no user set comes back, the id is kept as given.
			UserSet tbl = bdSet.GetUserSet(sUserId, false);
			if (tbl != null)
			{
				if (tbl.IsGroup())
				{
					sUserId = "";
				}
			}
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetProjectId(object obj)
		{
			sProjectId = obj as string;
			TreeListItem item = obj as TreeListItem;
			if (item != null)
			{
				sProjectId = item.Value as string;
			}
			ProjectSet tbl = new ProjectSet(GlobalVars);
			// The list's "all items" and "no items" entries, and null or empty input, all reduce
			// to an empty project id.
			if (string.IsNullOrEmpty(sProjectId) || sProjectId == tbl.sAllItems || sProjectId == tbl.sNoItems)
			{
				sProjectId = "";
			}
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetTaskId(object obj)
		{
			// The task is not checked against the current project here, unlike in LoadFromReg.
			sTaskId = obj as string;
			TreeListItem item = obj as TreeListItem;
			if (item != null)
			{
				sTaskId = item.Value as string;
			}
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetTaskName(object obj)
		{
			// Only a string is accepted; a TreeListItem or any other type stores null.
			sTaskName = obj as string;
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetCategoryId(object obj)
		{
			sCategoryId = obj as string;
			TreeListItem item = obj as TreeListItem;
			if (item != null)
			{
				sCategoryId = item.Value as string;
			}
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetText1(object obj)
		{
			// Each plain-text setter stores null for a non-string argument and then saves all
			// values.
			sText1 = obj as string;
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetText2(object obj)
		{
			sText2 = obj as string;
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetText3(object obj)
		{
			sText3 = obj as string;
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetLocation(object obj)
		{
			sLocation = obj as string;
			SaveToReg(sRegKey);
		}

		//============================================
		public void SetDevice(object obj)
		{
			sDevice = obj as string;
			SaveToReg(sRegKey);
		}

	}
}
