using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using bcdata;
using rptdata;
using wipdata;

namespace cysafen
{
	/// <summary>
	/// What the web app keeps for each browser session (ASP.NET session state): the session's
	/// GlobalVars (user login, database settings), its database connection, barcode and WIP data,
	/// reports, Gantt scales, AI chat state and small named values. Built in the web app because it
	/// holds bcdata, wipdata and rptdata objects. Without a request (no HttpContext) one process-wide
	/// store stands for the session.
	/// </summary>
	public static class SessionData
	{
		static readonly Dictionary<string, object> NoRequestStore = new Dictionary<string, object>();

		static HttpSessionState Session => FenmeNex_Web.RequestSynchronizationContext.CurrentHttpContext?.Session;

		static object Get(string sKey)
		{
			HttpSessionState s = Session;
			if (s != null) return s[sKey];
			lock (NoRequestStore) return NoRequestStore.TryGetValue(sKey, out object o) ? o : null;
		}

		static void Set(string sKey, object Value)
		{
			HttpSessionState s = Session;
			if (s != null) { if (Value == null) s.Remove(sKey); else s[sKey] = Value; return; }
			lock (NoRequestStore) { if (Value == null) NoRequestStore.Remove(sKey); else NoRequestStore[sKey] = Value; }
		}

		/// <summary>The session's object under sKey, made by Create and kept when there is none.</summary>
		static T GetOrCreate<T>(string sKey, Func<T> Create) where T : class
		{
			T Value = Get(sKey) as T;
			if (Value == null)
			{
				Value = Create();
				Set(sKey, Value);
			}
			return Value;
		}

		// ----- Named values
		public static void SaveObjectToSession(string sKey, object Value) { Set(sKey, Value); }
		public static object GetObjectFromSession(string sKey) { return Get(sKey); }

		public static void SaveStringValueToSession(string sKey, string sValue) { Set(sKey, sValue); }
		public static string GetStringValueFromSession(string sKey) { return Get(sKey) as string; }

		public static void SaveIntValueToSession(string sKey, int nValue) { Set(sKey, nValue); }
		public static int GetIntValueFromSession(string sKey) { return Get(sKey) is int n ? n : 0; }

		public static void SaveBooleanValueToSession(string sKey, bool bValue) { Set(sKey, bValue); }
		public static bool GetBooleanValueFromSession(string sKey) { return Get(sKey) is bool b && b; }

		// ----- Session life: Index marks the session alive with 1001; a session found not alive is rebuilt from cookies.
		public const int SESSION_ALIVE = 1001;
		public static bool IsSessionAlive() { return GetIntValueFromSession("IsSessionAlive") == SESSION_ALIVE; }
		public static void KillSessionAlive() { SaveIntValueToSession("IsSessionAlive", 0); }
		public static bool IsRestoringSession() { return GetIntValueFromSession("RestoringSession") == 1; }

		// ----- GlobalVars, database connection, app size
		public static GlobalVars GetStGlobalVarsFromSession()
		{
			return GetOrCreate("StGlobalVars", () => { GlobalVars gv = new GlobalVars() { bWebInterface = true }; gv.UserLogin = new UserLogin(gv); return gv; });
		}

		public static void SaveStGlobalVarsToSession(GlobalVars GlobalVars) { Set("StGlobalVars", GlobalVars); }

		public static DatabaseConnection GetDatabaseConnectionFromSession() { return Get("DatabaseConnection") as DatabaseConnection; }
		public static void SaveDatabaseConnectionToSession(DatabaseConnection DatabaseConnection) { Set("DatabaseConnection", DatabaseConnection); }

		/// <summary>The full-size app unless the session says the small one.</summary>
		public static bool GetFullSizeAppFromSession() { return !(Get("ST-FullSizeApp") is bool b) || b; }
		public static void SaveFullSizeAppToSession(bool bFullSizeApp) { Set("ST-FullSizeApp", bFullSizeApp); }

		// ----- Objects that live for the session (made on first use)
		public static BcData GetBcDataFromSession() { return GetOrCreate("BcData", () => new BcData(GetStGlobalVarsFromSession())); }
		public static void SaveBcDataToSession(BcData BcData) { Set("BcData", BcData); }

		public static BarcodeDefaults GetBarcodeDefaultsFromSession() { return GetOrCreate("BarcodeDefaults", () => new BarcodeDefaults(GetStGlobalVarsFromSession())); }
		public static void SaveBarcodeDefaultsToSession(BarcodeDefaults BarcodeDefaults) { Set("BarcodeDefaults", BarcodeDefaults); }

		// the controller clears GlobalVars before serializing the creator: each read gives the session's back
		public static ProjectCreator GetProjectCreatorFromSession() { ProjectCreator pc = GetOrCreate("ProjectCreator", () => new ProjectCreator(GetStGlobalVarsFromSession())); pc.GlobalVars = GetStGlobalVarsFromSession(); return pc; }
		public static void SaveProjectCreatorToSession(ProjectCreator ProjectCreator) { Set("ProjectCreator", ProjectCreator); }

		public static ProgressResults GetAutoScheduleProgressResultsFromSession() { return GetOrCreate("AutoScheduleProgressResults", () => new ProgressResults(GetStGlobalVarsFromSession())); }

		public static GanttScale GetGanttScaleFromSession(string ContentType) { return GetOrCreate("GanttScale-" + ContentType, () => new GanttScale(GetStGlobalVarsFromSession())); }
		public static void SaveGanttScaleToSession(GanttScale Scale, string ContentType) { Set("GanttScale-" + ContentType, Scale); }

		// ----- Content and reports
		public static void SaveLastContentRebuild(string ContentType) { Set("LastContentRebuild-" + ContentType, DateTime.Now); }
		public static DateTime GetLastContentRebuild(string ContentType) { return Get("LastContentRebuild-" + ContentType) is DateTime d ? d : DateTime.MinValue; }

		public static void SaveLastReportFilterString(string sPathname, string sFilterString) { Set("LastReportFilter-" + sPathname, sFilterString); }
		public static string GetLastReportFilterString(string sPathname) { return Get("LastReportFilter-" + sPathname) as string; }

		public static void SaveRptReportToSession(RptReport RptReport) { Set("RptReport-" + RptReport.sPathname, RptReport); }
		public static RptReport GetRptReportFromSession(string sPathname) { return Get("RptReport-" + sPathname) as RptReport; }
		public static void RemoveRptReportFromSession(string sPathname) { Set("RptReport-" + sPathname, null); }

		// ----- WIP: the last WipData of each group, for the property grid of one of its items
		public static void SaveWipDataToSession(WipData WipData) { Set("WipData-" + WipData.nGroup, WipData); }

		public static WipItem FindWipItemById(string sId, WipData.WIP_GROUP eWipGroup)
		{
			WipData WipData = Get("WipData-" + eWipGroup) as WipData;
			if (WipData == null || string.IsNullOrEmpty(sId)) return null;
			foreach (object o in WipData.WipItems)
				if (o is WipItem Item && string.Equals(Item.sGuid, sId, StringComparison.OrdinalIgnoreCase)) return Item;
			return null;
		}

		// ----- AI chat, per chat session id
		public static void SaveAiChatModelSetIdToSession(string sAiChatSessionId, string sAiModelSetId) { Set("AiChatModelSetId-" + sAiChatSessionId, sAiModelSetId); }

		/// <summary>The chat's model id and its AiModelSet (which holds the chat: client, messages, log) kept in the session;
		/// bExistingChat says the session already held this chat. A model the database no longer has gives no chat.</summary>
		public static void GetAiChatModelSetIdToSession(string sAiChatSessionId, out string sAiModelSetId, out AiModelSet AiModelSet, out bool bExistingChat)
		{
			sAiModelSetId = Get("AiChatModelSetId-" + sAiChatSessionId) as string;
			AiModelSet = Get("AiChatModelSet-" + sAiChatSessionId) as AiModelSet;
			bExistingChat = AiModelSet != null && !string.IsNullOrEmpty(sAiModelSetId) && string.Equals(AiModelSet.GetGUID(), sAiModelSetId, StringComparison.OrdinalIgnoreCase);
			if (!bExistingChat)
			{
				AiModelSet = string.IsNullOrEmpty(sAiModelSetId) ? null : new BaseDataSet(GetStGlobalVarsFromSession()).GetAiModelSet(sAiModelSetId);
				Set("AiChatModelSet-" + sAiChatSessionId, AiModelSet);
			}
			if (AiModelSet == null) sAiModelSetId = "";
		}

		public static void SaveAiChatRecordIdsToSession(string sAiChatSessionId, string sRecordIds) { Set("AiChatRecordIds-" + sAiChatSessionId, sRecordIds); }
		public static string GetAiChatRecordIdsFromSession(string sAiChatSessionId) { return Get("AiChatRecordIds-" + sAiChatSessionId) as string ?? ""; }

		public static void SaveAiChatRecordIdsHashToSession(string sAiChatSessionId, string sHash) { Set("AiChatRecordIdsHash-" + sAiChatSessionId, sHash); }
		public static string GetAiChatRecordIdsHashFromSession(string sAiChatSessionId) { return Get("AiChatRecordIdsHash-" + sAiChatSessionId) as string ?? ""; }

		public static void SaveAiChatSelectedRecordIdToSession(string sAiChatSessionId, string sRecordId) { Set("AiChatSelectedRecordId-" + sAiChatSessionId, sRecordId); }
		public static string GetAiChatRecordIdFromSession(string sAiChatSessionId) { return Get("AiChatSelectedRecordId-" + sAiChatSessionId) as string ?? ""; }

		/// <summary>The chat's selected record, read from the database by its id (null when none).</summary>
		public static BaseDataSet GetAiChatRecordFromSession(string sAiChatSessionId)
		{
			string sId = GetAiChatRecordIdFromSession(sAiChatSessionId);
			if (string.IsNullOrEmpty(sId)) return null;
			return new BaseDataSet(GetStGlobalVarsFromSession()).GetRecordSetFromIdOnly(sId);
		}
	}
}
