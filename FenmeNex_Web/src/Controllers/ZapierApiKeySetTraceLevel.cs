using System.Data;
using cysafen;

namespace FenmeNex_Web.Controllers
{
	// Sets the trace level of every active Zapier API key of a user (the settings page's trace level choice).
	static class ZapierApiKeySetTraceLevel
	{
		public static bool SetTraceLevelForUser(this ZapierApiKeySet KeySet, string sUserId, int nTraceLevel, out string sReason)
		{
			sReason = "";
			if (!KeySet.QueryActiveByUserID(sUserId))
			{
				sReason = string.IsNullOrEmpty(KeySet.sReportError) ? "No active API key" : KeySet.sReportError;
				return false;
			}
			foreach (DataRow Row in KeySet.Tables[0].Rows)
				if (!KeySet.SetTraceLevelByGuid(Row["GUID"].ToString(), nTraceLevel, out sReason))
					return false;
			return true;
		}
	}
}
