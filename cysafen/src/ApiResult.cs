/*
 * Plain holder for the outcome of one API call: whether it was sent or refused, status, elapsed
 * time, body, error, URL, and a verdict with message.
 */
using System.Data.OleDb;

namespace cysafen
{
    public class ApiResult
    {
        public bool bSent = false;
        public int nStatus = 0;
        public long nElapsedMs = 0;
        public bool bRefused = false;
        public bool bProceed = false;
        public string sBody = "";
        public string sError = "";
        public string sUrl = "";

        public ApiVerdict Verdict = ApiVerdict.Unknown;
        public string sMessage = "";
    }
}
