/*
 * Stores API connection records in the ApiConnections table and uses one loaded record to call an
 * external HTTP API and turn its reply into a GO, NO GO or unknown answer. A caller loads a record
 * with LoadById or LoadByNameOrId, then Check runs Send and Evaluate in that order. Send builds
 * and vets the URL, applies authentication and extra headers, and reads a size- and time-capped
 * reply into an ApiResult. Evaluate judges that result against the record's 'Go when' rule and its
 * 'If no answer' setting, and the ApiResult carries status, body, error, verdict, message and
 * proceed flag between the steps. A small JSON reader serves both the JSON rule and outside
 * callers through TryGetJsonValue, and the rest wires the record into the data adapter, property
 * editor, grid and record menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    /// <summary>
    /// An instance holds rows of the ApiConnections table, and every request and evaluation method
    /// reads the current record through GetValue. A record must therefore be loaded (HasRecord
    /// true) before Send or Check can give anything but an error result.
    /// </summary>
    public class ApiConnectionsSet : BaseDataSet
    {
        /// <summary>
        /// These values are stored as integers in the AuthType column, so changing one changes the
        /// meaning of rows already saved. BuildUrl and ApplyAuth switch on them, and
        /// GetAuthTypeDbValueTranslation maps them to the names shown in the editor.
        /// </summary>
        public const int AUTH_NONE   = 0;
        public const int AUTH_HEADER = 1;
        public const int AUTH_BEARER = 2;
        public const int AUTH_BASIC  = 3;
        public const int AUTH_QUERY  = 4;

        /// <summary>
        /// Values of the AllowMode column. EvaluateVerdict treats any number outside
        /// ALLOW_2XX..ALLOW_JSON as an unrecognised mode and answers Unknown, so that range check
        /// relies on these five staying consecutive.
        /// </summary>
        public const int ALLOW_2XX      = 0;
        public const int ALLOW_STATUS   = 1;
        public const int ALLOW_CONTAINS = 2;
        public const int ALLOW_REGEX    = 3;
        public const int ALLOW_JSON     = 4;

        /// <summary>
        /// Values of the OnUnknown column. Evaluate allows an unknown answer only when the stored
        /// value equals UNKNOWN_ALLOW, so any other number, not just zero, acts as deny.
        /// </summary>
        public const int UNKNOWN_DENY  = 0;
        public const int UNKNOWN_ALLOW = 1;

        /// <summary>
        /// ReadBody stops at 1 MiB (1,048,576 bytes) of reply, GetTimeoutSeconds never returns more
        /// than 60, and JsonReader rejects objects or arrays nested more than 64 levels deep.
        /// </summary>
        private const int MAX_BODY_BYTES   = 1024 * 1024;
        private const int MAX_TIMEOUT_SECONDS = 60;
        private const int MAX_JSON_DEPTH   = 64;


        /// <summary>
        /// Marks a request that the connection's own settings forbid: a wrong scheme, an
        /// unsupported verb, a path that leaves the base address, or a malformed address. Send
        /// copies this into result.bRefused, and Evaluate then always stops the call instead of
        /// consulting 'If no answer'.
        /// </summary>
        private class ApiRequestRefused : ApplicationException
        {
            public ApiRequestRefused(string sMessage) : base(sMessage) { }
        }


        /// <summary>
        /// Runs once, before the class is first used. The value it changes is process-wide
        /// ServicePointManager state, so it affects every HttpWebRequest in the program, not just
        /// API connections.
        /// </summary>
        static ApiConnectionsSet()
        {
            // A value of 0 is SystemDefault, where the operating system chooses the TLS versions,
            // so nothing is added; otherwise TLS 1.2 is ORed into the flags already enabled and
            // none of them are removed.
            if (ServicePointManager.SecurityProtocol == 0) return;
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Sets the table metadata BaseDataSet uses for naming, ordering and display, then builds
        /// the adapter's OleDb commands. OleDb parameters bind by position, not by name, so each
        /// Parameters.Add list must follow the order of the ? placeholders in its SQL exactly;
        /// adding a column means editing the SQL text and the parameter list together.
        /// </summary>
        public ApiConnectionsSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "ApiConnections";
            sDbNameColumn = "[Name]";
            bEnsureUniqueName = true;
            sImageName = Images.EXPORT;
            sDisplayName = "API connection";
            sDisplayNamePlural = "API connections";
            sDisplayDesc = "Call an external web API and decide go/no-go from its response";
            sDbOrderBy = "ApiConnections.[Name]";

            SelectCommand = new OleDbCommand("SELECT * FROM ApiConnections ORDER BY Name", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // GUID is bound last because it fills the WHERE placeholder. Created is not in the
            // UPDATE, so saving an edit never changes a record's creation time.
            UpdateCommand = new OleDbCommand("UPDATE ApiConnections SET Modified = ?, [Name] = ?, Description = ?, Active = ?, BaseUrl = ?, AllowHttp = ?, AllowBadCert = ?, TimeoutSeconds = ?, AuthType = ?, AuthHeaderName = ?, AuthUser = ?, AuthSecret = ?, DefaultHeaders = ?, AllowMode = ?, AllowStatusCodes = ?, AllowText = ?, AllowJsonPath = ?, DenyText = ?, OnUnknown = ?, TestVerb = ?, TestPath = ?, TestBody = ?, Text1 = ?, Text2 = ?, Text3 = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("BaseUrl", OleDbType.VarWChar, 500, "BaseUrl"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AllowHttp", OleDbType.Integer, 4, "AllowHttp"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AllowBadCert", OleDbType.Integer, 4, "AllowBadCert"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TimeoutSeconds", OleDbType.Integer, 4, "TimeoutSeconds"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AuthType", OleDbType.Integer, 4, "AuthType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AuthHeaderName", OleDbType.VarWChar, 255, "AuthHeaderName"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AuthUser", OleDbType.VarWChar, 255, "AuthUser"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AuthSecret", OleDbType.VarWChar, 1000, "AuthSecret"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DefaultHeaders", OleDbType.VarWChar, 1073741823, "DefaultHeaders"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AllowMode", OleDbType.Integer, 4, "AllowMode"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AllowStatusCodes", OleDbType.VarWChar, 255, "AllowStatusCodes"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AllowText", OleDbType.VarWChar, 500, "AllowText"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AllowJsonPath", OleDbType.VarWChar, 255, "AllowJsonPath"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DenyText", OleDbType.VarWChar, 500, "DenyText"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnUnknown", OleDbType.Integer, 4, "OnUnknown"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TestVerb", OleDbType.VarWChar, 20, "TestVerb"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TestPath", OleDbType.VarWChar, 500, "TestPath"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TestBody", OleDbType.VarWChar, 1073741823, "TestBody"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text1", OleDbType.VarWChar, 255, "Text1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text2", OleDbType.VarWChar, 255, "Text2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text3", OleDbType.VarWChar, 255, "Text3"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // The INSERT writes GUID and Created from the row itself, so a new row must already
            // carry both when the adapter saves it; Duplicate overwrites them on its copied row
            // for this reason.
            InsertCommand = new OleDbCommand("INSERT INTO ApiConnections ([GUID], [Created], [Modified], [Name], Description, Active, BaseUrl, AllowHttp, AllowBadCert, TimeoutSeconds, AuthType, AuthHeaderName, AuthUser, AuthSecret, DefaultHeaders, AllowMode, AllowStatusCodes, AllowText, AllowJsonPath, DenyText, OnUnknown, TestVerb, TestPath, TestBody, Text1, Text2, Text3) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("BaseUrl", OleDbType.VarWChar, 500, "BaseUrl"));
            InsertCommand.Parameters.Add(new OleDbParameter("AllowHttp", OleDbType.Integer, 4, "AllowHttp"));
            InsertCommand.Parameters.Add(new OleDbParameter("AllowBadCert", OleDbType.Integer, 4, "AllowBadCert"));
            InsertCommand.Parameters.Add(new OleDbParameter("TimeoutSeconds", OleDbType.Integer, 4, "TimeoutSeconds"));
            InsertCommand.Parameters.Add(new OleDbParameter("AuthType", OleDbType.Integer, 4, "AuthType"));
            InsertCommand.Parameters.Add(new OleDbParameter("AuthHeaderName", OleDbType.VarWChar, 255, "AuthHeaderName"));
            InsertCommand.Parameters.Add(new OleDbParameter("AuthUser", OleDbType.VarWChar, 255, "AuthUser"));
            InsertCommand.Parameters.Add(new OleDbParameter("AuthSecret", OleDbType.VarWChar, 1000, "AuthSecret"));
            InsertCommand.Parameters.Add(new OleDbParameter("DefaultHeaders", OleDbType.VarWChar, 1073741823, "DefaultHeaders"));
            InsertCommand.Parameters.Add(new OleDbParameter("AllowMode", OleDbType.Integer, 4, "AllowMode"));
            InsertCommand.Parameters.Add(new OleDbParameter("AllowStatusCodes", OleDbType.VarWChar, 255, "AllowStatusCodes"));
            InsertCommand.Parameters.Add(new OleDbParameter("AllowText", OleDbType.VarWChar, 500, "AllowText"));
            InsertCommand.Parameters.Add(new OleDbParameter("AllowJsonPath", OleDbType.VarWChar, 255, "AllowJsonPath"));
            InsertCommand.Parameters.Add(new OleDbParameter("DenyText", OleDbType.VarWChar, 500, "DenyText"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnUnknown", OleDbType.Integer, 4, "OnUnknown"));
            InsertCommand.Parameters.Add(new OleDbParameter("TestVerb", OleDbType.VarWChar, 20, "TestVerb"));
            InsertCommand.Parameters.Add(new OleDbParameter("TestPath", OleDbType.VarWChar, 500, "TestPath"));
            InsertCommand.Parameters.Add(new OleDbParameter("TestBody", OleDbType.VarWChar, 1073741823, "TestBody"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text1", OleDbType.VarWChar, 255, "Text1"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text2", OleDbType.VarWChar, 255, "Text2"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text3", OleDbType.VarWChar, 255, "Text3"));

            // Rows are deleted by GUID only, so a record's name plays no part in deletion.
            DeleteCommand = new OleDbCommand("DELETE FROM ApiConnections WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // All four commands are attached here, so the adapter can both fill the set and write
            // back inserts, edits and deletions.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }


        /// <summary>
        /// Lets BaseDataSet create a fresh set of this same type sharing this instance's
        /// GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new ApiConnectionsSet(this.GlobalVars);
        }

        /// <summary>
        /// Fills a new row with working defaults: active, https only, certificate checking on, a
        /// 5-second timeout, an API key in an 'X-Api-Key' header, GO on any 2xx, deny when there is
        /// no answer, and GET for the test request. A null row is ignored.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            if (NewRow == null) return;

            NewRow["Active"]            = 1;
            NewRow["AllowHttp"]         = 0;
            NewRow["AllowBadCert"]      = 0;
            NewRow["TimeoutSeconds"]    = 5;
            NewRow["AuthType"]          = AUTH_HEADER;
            NewRow["AuthHeaderName"]    = "X-Api-Key";
            NewRow["AllowMode"]         = ALLOW_2XX;
            NewRow["OnUnknown"]         = UNKNOWN_DENY;
            NewRow["TestVerb"]          = "GET";
        }


        // == Static helpers =========================================================

        public static ApiConnectionsSet LoadById(GlobalVars gv, string sConnectionId)
        {
            // Null comes back both for an empty id and when no record matches, so callers need
            // only one null check.
            if (string.IsNullOrEmpty(sConnectionId)) return null;
            ApiConnectionsSet set = new ApiConnectionsSet(gv);
            set.QueryById(sConnectionId);
            if (!set.HasRecord()) return null;
            return set;
        }

        public static ApiConnectionsSet LoadByNameOrId(GlobalVars gv, string sNameOrId)
        {
            if (string.IsNullOrEmpty(sNameOrId)) return null;
            ApiConnectionsSet set = new ApiConnectionsSet(gv);
            // The name is tried first, and the value is treated as a GUID only when no record
            // carries that name.
            set.QueryByName(sNameOrId);
            if (set.HasRecord()) return set;
            return LoadById(gv, sNameOrId);
        }

        public void RenameAndUpdate(string sNewName)
        {
            string sCurrentName = GetName();
            // A name that equals the current one, ignoring case, leaves the record untouched and
            // skips the database write.
            if (string.Compare(sCurrentName, sNewName, true) == 0) return;
            // An empty name becomes the current name plus " - copy", so 'Reader API' is renamed
            // 'Reader API - copy' before the uniqueness query below.
            if (string.IsNullOrEmpty(sNewName)) sNewName = sCurrentName + " - copy";
            // The name written is whatever QueryUniqueName returns, which need not be the text
            // passed in.
            sNewName = new ApiConnectionsSet(this.GlobalVars).QueryUniqueName(sNewName);
            SetValue("Name", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the first row of this set into a new record, saves it and returns the new GUID,
        /// or "" when this set has no row or the new record could not be created.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            DataTable thisTable = this.Tables[sDbTable];
            if (thisTable == null || thisTable.Rows.Count == 0) return "";

            sNewName = new ApiConnectionsSet(this.GlobalVars).QueryUniqueName(sNewName);

            ApiConnectionsSet newDs = new ApiConnectionsSet(this.GlobalVars);
            // CreateRecord gives newDs a new row and returns its GUID, which is written back onto
            // the copied row below.
            string sNewGUID = newDs.CreateRecord();
            DataTable newTable = newDs.Tables[newDs.sDbTable];
            if (newTable == null || newTable.Rows.Count == 0) return "";

            DateTime dtNow = DateTime.Now;
            // Created and Modified are written as text built from the current culture's short date
            // and long time formats.
            string sNow = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();
            // The name is checked a second time, now passing the new GUID and the table name to
            // BaseDataSet.QueryUniqueName, and this result is the one stored.
            sNewName = new BaseDataSet(this.GlobalVars).QueryUniqueName(sNewName, sNewGUID, this.sDbTable);

            // ItemArray copies every column, the original's GUID and dates included, so the three
            // assignments after it are required; without them the INSERT would carry the original
            // record's key and timestamps.
            newTable.Rows[0].ItemArray = thisTable.Rows[0].ItemArray;
            newTable.Rows[0]["GUID"]     = sNewGUID;
            newTable.Rows[0]["Created"]  = sNow;
            newTable.Rows[0]["Modified"] = sNow;
            newDs.SetValue("Name", sNewName);

            newDs.Update();
            return newDs.GetGUID();
        }


        // == Value readers ==========================================================

        public string  GetBaseUrl()         { return GetValue("BaseUrl"); }
        /// <summary>
        /// Any non-zero stored value reads as Yes for these flags.
        /// </summary>
        public bool    GetAllowHttp()        { return GetValueAsInt("AllowHttp") != 0; }
        public bool    GetAllowBadCert()     { return GetValueAsInt("AllowBadCert") != 0; }

        /// <summary>
        /// Zero or a negative value gives 5 seconds and values over 60 are capped: 0 gives 5, 10
        /// gives 10, 120 gives 60. Send multiplies the result by 1000 for both request timeouts and
        /// for the read limit in ReadBody.
        /// </summary>
        public int GetTimeoutSeconds()
        {
            int n = GetValueAsInt("TimeoutSeconds");
            if (n <= 0) return 5;
            return n > MAX_TIMEOUT_SECONDS ? MAX_TIMEOUT_SECONDS : n;
        }

        public int     GetAuthType()         { return GetValueAsInt("AuthType"); }
        public string  GetAuthHeaderName()    { return GetValue("AuthHeaderName"); }
        public string  GetAuthUser()          { return GetValue("AuthUser"); }
        public string  GetAuthSecret()        { return GetValue("AuthSecret"); }
        public string  GetDefaultHeaders()    { return GetValue("DefaultHeaders"); }
        public int     GetAllowMode()        { return GetValueAsInt("AllowMode"); }
        public string  GetAllowStatusCodes()  { return GetValue("AllowStatusCodes"); }
        public string  GetAllowText()         { return GetValue("AllowText"); }
        public string  GetAllowJsonPath()     { return GetValue("AllowJsonPath"); }
        public string  GetDenyText()          { return GetValue("DenyText"); }
        public int     GetOnUnknown()        { return GetValueAsInt("OnUnknown"); }
        public string  GetTestVerb()          { return GetValue("TestVerb"); }
        public string  GetTestPath()          { return GetValue("TestPath"); }
        public string  GetTestBody()          { return GetValue("TestBody"); }

        public string GetFreeText(int nIndex)
        {
            // Only 1, 2 and 3 map to Text1, Text2 and Text3; any other index, such as 0 or 4,
            // returns "" without reading the record.
            if (nIndex < 1 || nIndex > 3) return "";
            return GetValue("Text" + nIndex.ToString());
        }


        // == Sending a request ======================================================

        public bool IsConnectionActive() { return GetValueAsInt("Active") != 0; }
        /// <summary>
        /// The base is not trimmed here, so a base of only spaces passes this check, while BuildUrl
        /// trims it and then throws for an empty base.
        /// </summary>
        public bool HasBaseUrl()         { return !string.IsNullOrEmpty(GetBaseUrl()); }

        /// <summary>
        /// Send never throws to its caller: every failure ends as an ApiResult with bSent false and
        /// the exception message in sError. The stopwatch starts before any check, so nElapsedMs
        /// covers validation, connecting and reading, and ReadBody measures its limit against the
        /// same clock.
        /// </summary>
        public ApiResult Send(string sVerb, string sPath, string sBody)
        {
            ApiResult result = new ApiResult();
            Stopwatch timer = Stopwatch.StartNew();

            try
            {
                // These two checks throw a plain ApplicationException rather than
                // ApiRequestRefused, so Evaluate treats them as no answer and lets OnUnknown
                // decide.
                if (!HasRecord())       throw new ApplicationException("API connection record not found.");
                if (!IsConnectionActive()) throw new ApplicationException("API connection '" + GetName() + "' is not active.");

                // BuildUrl runs before any network work and may throw; sUrl is filled only after
                // it succeeds, and keeps the query secret masked for display and logging.
                string sUrl = BuildUrl(sPath);
                result.sUrl = MaskUrl(sUrl);

                // Null or empty becomes GET, and other input is trimmed and upper-cased, so " post
                // " becomes "POST" before the list check below.
                sVerb = string.IsNullOrEmpty(sVerb) ? "GET" : sVerb.Trim().ToUpperInvariant();
                if (Array.IndexOf(new string[] { "GET", "POST", "PUT", "PATCH", "DELETE", "HEAD" }, sVerb) < 0)
                    throw new ApiRequestRefused("Unsupported HTTP verb '" + sVerb + "'.");

                HttpWebRequest request;
                // A malformed address raises UriFormatException here; it is re-raised as refused
                // so Evaluate stops rather than falling back on OnUnknown.
                try { request = (HttpWebRequest)WebRequest.Create(sUrl); }
                catch (UriFormatException ex) { throw new ApiRequestRefused("The request address is not valid: " + ex.Message); }

                request.Method             = sVerb;
                // Timeout bounds GetResponse and GetRequestStream, and ReadWriteTimeout bounds
                // each single read or write on the streams; ReadBody adds an overall clock check
                // on top of both.
                request.Timeout            = GetTimeoutSeconds() * 1000;
                request.ReadWriteTimeout   = GetTimeoutSeconds() * 1000;
                // Redirects are not followed, so a 3xx reply is judged as it stands: under the 2xx
                // rule a 302 gives NO GO, and in status-list mode it is GO only when 302 is
                // listed.
                request.AllowAutoRedirect  = false;
                request.UserAgent          = "FenmeNex";
                // Accept and UserAgent are set before ApplyDefaultHeaders runs, so a matching line
                // in Extra headers replaces them.
                request.Accept             = "application/json, text/plain, */*";
                // Keep checked and unchecked certificate handling away from each other.
                // A connection that trusted some other certificate must not be reused
                // for a connection that wants a check.
                request.ConnectionGroupName = GetAllowBadCert() ? "StApiConnection-UnverifiedCert"
                                                                : "StApiConnection-VerifiedCert";
                // With AllowBadCert set, every server certificate is accepted; otherwise only one
                // with SslPolicyErrors.None is, so a name mismatch or untrusted chain makes the
                // request fail and the result ends with bSent false.
                if (GetAllowBadCert())
                    request.ServerCertificateValidationCallback = (sender, cert, chain, errors) => true;
                else
                    request.ServerCertificateValidationCallback = (sender, cert, chain, errors) => errors == SslPolicyErrors.None;
                // Without this the request could first wait for a 100 Continue reply before
                // sending a body, spending part of a short timeout.
                request.ServicePoint.Expect100Continue = false;

                // Authentication goes on before the extra headers, so an 'Authorization: ...' line
                // in Extra headers overwrites the Bearer or Basic value; an unknown AuthType
                // throws and ends the call as an error.
                ApplyAuth(request);
                ApplyDefaultHeaders(request);

                // A body is sent only for verbs other than GET and HEAD, and for those it is
                // dropped. It is encoded as UTF-8, so ContentLength is a byte count: "é" counts as
                // 2.
                if (!string.IsNullOrEmpty(sBody) && sVerb != "GET" && sVerb != "HEAD")
                {
                    byte[] bodyBytes = Encoding.UTF8.GetBytes(sBody);
                    // A Content-Type from Extra headers is kept because ApplyDefaultHeaders has
                    // already run; only without one is the body labelled application/json.
                    if (string.IsNullOrEmpty(request.ContentType)) request.ContentType = "application/json";
                    request.ContentLength = bodyBytes.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(bodyBytes, 0, bodyBytes.Length);
                }
                else if (sVerb == "POST" || sVerb == "PUT" || sVerb == "PATCH")
                {
                    // POST, PUT and PATCH without a body send an explicit Content-Length of 0.
                    request.ContentLength = 0;
                }

                HttpWebResponse response;
                // HttpWebRequest throws WebException for 4xx and 5xx replies; when the exception
                // carries an HttpWebResponse, that reply is used as a normal answer so a 404 or
                // 503 reaches evaluation. Timeouts, name lookup and TLS failures carry no response
                // and fall through to the outer catch.
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException ex) when (ex.Response is HttpWebResponse) { response = (HttpWebResponse)ex.Response; }

                using (response)
                {
                    result.nStatus = (int)response.StatusCode;
                    // The read limit is measured from the start of Send, so it is the time left of
                    // the whole timeout: with 5 seconds set and 4.2 seconds spent connecting,
                    // about 0.8 seconds remain for reading.
                    result.sBody   = ReadBody(response, timer, GetTimeoutSeconds() * 1000);
                    // bSent is set only after the whole body has been read; a read that runs out
                    // of time leaves it false even though nStatus already holds the reply's
                    // status.
                    result.bSent   = true;
                }
            }
            catch (Exception ex)
            {
                // Evaluate decides from bSent alone, so a result that failed while reading is
                // treated as no answer even if a status was stored.
                result.bSent    = false;
                result.sError   = ex.Message;
                // Only ApiRequestRefused marks the result as refused; a missing record, missing
                // base URL, unknown auth type or network error leave bRefused false.
                result.bRefused = ex is ApiRequestRefused;
            }

            timer.Stop();
            result.nElapsedMs = timer.ElapsedMilliseconds;
            return result;
        }

        private string BuildUrl(string sPath)
        {
            // Builds base + path, plus the query key, and throws before anything is sent. A
            // missing base gives ApplicationException, and a scheme that is not allowed or a path
            // it will not use gives ApiRequestRefused.
            string sBase = (GetBaseUrl() ?? "").Trim();
            if (sBase.Length == 0) throw new ApplicationException("No base URL is set.");

            bool bHttps = sBase.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            bool bHttp  = sBase.StartsWith("http://",  StringComparison.OrdinalIgnoreCase);
            if (!bHttps && !bHttp) throw new ApiRequestRefused("The base URL must start with https:// (or http:// when 'Allow plain HTTP' is Yes).");
            if (bHttp && !GetAllowHttp()) throw new ApiRequestRefused("The base URL is plain http://. Set 'Allow plain HTTP' to Yes to permit it.");

            // The path is supplied by scripts and may carry values from inputs or hardware,
            // so it must always stay on the address the connection was set up for. It has
            // to be relative, it must not name another scheme, host or port, and any
            // traversal segments are refused. Callers encode their values (ApiEncode), so a
            // value such as "123 456" or "a/b" cannot reach the URL unencoded.
            sPath = sPath ?? "";
            if (sPath.IndexOf("://", StringComparison.Ordinal) >= 0) throw new ApiRequestRefused("The request path must be relative to the base URL.");
            // '#' would cut the request short at the HTTP layer. Encode it if a value needs it
            if (sPath.IndexOf('#') >= 0) throw new ApiRequestRefused("The request path must not contain '#'. Use ApiEncode for values.");

            // Only the part before the first '?' is decoded and checked; the query string is
            // passed on as given, so "%2e%2e" inside a query value is not refused.
            string sPathOnly = sPath;
            int nQuery = sPathOnly.IndexOf('?');
            if (nQuery >= 0) sPathOnly = sPathOnly.Substring(0, nQuery);
            // One decode turns "%2e%2e" into ".." and "%5c" into a backslash, so encoded traversal
            // is caught by the checks that follow.
            sPathOnly = Uri.UnescapeDataString(sPathOnly);
            if (sPathOnly.IndexOf('\\') >= 0) throw new ApiRequestRefused("The request path must not contain a backslash.");

            // Decode once more to catch doubled encodings such as %252e%252e
            sPathOnly = Uri.UnescapeDataString(sPathOnly);
            if (sPathOnly.IndexOf('\\') >= 0) throw new ApiRequestRefused("The request path must not contain a backslash.");
            // After splitting on '/', only an exact "." or ".." segment is refused: "a/../b" and
            // "a/./b" fail, while "a/..b" and the empty segment in "a//b" pass.
            foreach (string sSegment in sPathOnly.Split('/'))
                if (sSegment == ".." || sSegment == ".") throw new ApiRequestRefused("The request path must not contain '.' or '..' segments.");

            string sUrl = sBase.TrimEnd('/');
            if (sPath.Length > 0) sUrl += (sPath.StartsWith("/") || sPath.StartsWith("?")) ? sPath : "/" + sPath;

            if (GetAuthType() == AUTH_QUERY)
            {
                string sName = string.IsNullOrEmpty(GetAuthHeaderName()) ? "apikey" : GetAuthHeaderName();
                sUrl += (sUrl.IndexOf('?') >= 0 ? "&" : "?") + Uri.EscapeDataString(sName) + "=" + Uri.EscapeDataString(GetAuthSecret());
            }
            return sUrl;
        }

        /// <summary>
        /// Every occurrence of the escaped secret is replaced by "***", matching the escaped form
        /// BuildUrl appended. For other auth types or an empty secret the URL comes back unchanged.
        /// </summary>
        private string MaskUrl(string sUrl)
        {
            if (GetAuthType() != AUTH_QUERY || string.IsNullOrEmpty(GetAuthSecret())) return sUrl;
            return sUrl.Replace(Uri.EscapeDataString(GetAuthSecret()), "***");
        }

        /// <summary>
        /// Header and Bearer modes send nothing when the secret is empty, so no empty credential
        /// header goes out. Basic is always sent, even with empty parts, and query keys are added
        /// by BuildUrl instead. An unknown value throws ApplicationException, which Send records as
        /// an error that is not refused.
        /// </summary>
        private void ApplyAuth(HttpWebRequest Request)
        {
            string sSecret = GetAuthSecret();
            switch (GetAuthType())
            {
                case AUTH_NONE:
                    break;
                case AUTH_HEADER:
                    if (!string.IsNullOrEmpty(sSecret))
                        Request.Headers[string.IsNullOrEmpty(GetAuthHeaderName()) ? "X-Api-Key" : GetAuthHeaderName()] = sSecret;
                    break;
                case AUTH_BEARER:
                    if (!string.IsNullOrEmpty(sSecret))
                        Request.Headers["Authorization"] = "Bearer " + sSecret;
                    break;
                case AUTH_BASIC:
                    // User and secret are joined with ':' and encoded as UTF-8 then Base64: user
                    // "u" and secret "p" give "Basic dTpw".
                    Request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(GetAuthUser() + ":" + sSecret));
                    break;
                case AUTH_QUERY:
                    break;    // handled in BuildUrl
                default:
                    throw new ApplicationException("Authentication type " + GetAuthType().ToString() + " is not recognised.");
            }
        }

        /// <summary>
        /// Splitting on both '\r' and '\n' with empty entries removed accepts CRLF, LF or CR line
        /// ends. Each line is split at its first colon, so "X-Range: 10:20" gives the value
        /// "10:20"; a line with no colon, or one that starts with a colon, is skipped.
        /// </summary>
        private void ApplyDefaultHeaders(HttpWebRequest Request)
        {
            string sHeaders = GetDefaultHeaders();
            if (string.IsNullOrEmpty(sHeaders)) return;
            foreach (string sLine in sHeaders.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int nColon = sLine.IndexOf(':');
                if (nColon <= 0) continue;
                string sHeaderName  = sLine.Substring(0, nColon).Trim();
                string sHeaderValue = sLine.Substring(nColon + 1).Trim();
                // Names are matched ignoring case. Content-Type, Accept and User-Agent are
                // restricted headers that HttpWebRequest accepts only through its properties, and
                // the Headers indexer throws ArgumentException for restricted names; another
                // restricted name such as Connection would throw here and end the call with bSent
                // false.
                switch (sHeaderName.ToLowerInvariant())
                {
                    case "host":          break;                        // the address above is the request - no overriding it
                    case "content-type":  Request.ContentType = sHeaderValue; break;
                    case "accept":        Request.Accept      = sHeaderValue; break;
                    case "user-agent":    Request.UserAgent   = sHeaderValue; break;
                    default:              Request.Headers[sHeaderName] = sHeaderValue; break;
                }
            }
        }

        /// <summary>
        /// Reads at most MAX_BODY_BYTES; anything beyond is left unread and discarded when the
        /// response is disposed. A null stream gives "", the bytes are decoded as UTF-8 and a
        /// leading byte order mark is dropped.
        /// </summary>
        private static string ReadBody(HttpWebResponse Response, Stopwatch Timer, int nTimeoutMs)
        {
            using (Stream stream = Response.GetResponseStream())
            {
                if (stream == null) return "";
                using (MemoryStream memory = new MemoryStream())
                {
                    byte[] buffer = new byte[8192];
                    while (memory.Length < MAX_BODY_BYTES)
                    {
                        // The timeout property does not always bound reading, so check the clock
                        // as well - a slow or oversized reply must not stall the caller.
                        if (Timer.ElapsedMilliseconds > nTimeoutMs) throw new ApplicationException("The reply was too slow (over " + (nTimeoutMs / 1000).ToString() + " seconds).");
                        // Each read asks only for what still fits under the cap: with 1,044,480
                        // bytes stored, the next read asks for min(8192, 4096) = 4096 bytes.
                        int nToRead = (int)Math.Min(buffer.Length, MAX_BODY_BYTES - memory.Length);
                        int nGot = stream.Read(buffer, 0, nToRead);
                        // A read of zero bytes means the reply has ended.
                        if (nGot <= 0) break;
                        memory.Write(buffer, 0, nGot);
                    }
                    // When the cap cuts a multi-byte character, UTF-8 decoding turns the partial
                    // bytes into a replacement character rather than failing.
                    string sBody = Encoding.UTF8.GetString(memory.ToArray());
                    return sBody.Length > 0 && sBody[0] == '\uFEFF' ? sBody.Substring(1) : sBody;
                }
            }
        }


        // == Making the call ========================================================

        public ApiVerdict Evaluate(ApiResult Result)
        {
            // EvaluateVerdict writes the message and returns the verdict; this method then sets
            // bProceed. GO always proceeds and NO GO always stops, whatever OnUnknown says, and
            // only Unknown consults the record.
            Result.Verdict = EvaluateVerdict(Result);
            switch (Result.Verdict)
            {
                case ApiVerdict.Go:
                    Result.bProceed = true;
                    break;

                case ApiVerdict.NoGo:
                    Result.bProceed = false;
                    break;

                default:
                    // Unknown - allowed only when the connection is set to allow it.
                    // Anything that kept the request from being sent - a scheme or address
                    // that the connection does not allow, or an unusable destination - is
                    // refused, because it speaks against the setting of the connection
                    // rather than against the answer.
                    if (Result.bRefused)
                    {
                        Result.bProceed = false;
                        Result.sMessage = Result.sMessage + " (request refused - connection was not called)";
                        break;
                    }
                    // For example, with OnUnknown set to allow, a 503 reply gives verdict Unknown,
                    // bProceed true, and a message ending "(no answer - connection is set to
                    // allow)".
                    Result.bProceed = GetOnUnknown() == UNKNOWN_ALLOW;
                    Result.sMessage = Result.sMessage + (Result.bProceed
                        ? " (no answer - connection is set to allow)"
                        : " (no answer - connection is set to deny)");
                    break;
            }
            return Result.Verdict;
        }

        /// <summary>
        /// The order of the checks below decides which rule wins: send failure, then the deny text,
        /// then the mode's validity, then status-list mode, then server errors, then non-2xx, and
        /// only then the body rules of the other modes.
        /// </summary>
        private ApiVerdict EvaluateVerdict(ApiResult Result)
        {
            string sName = GetName();

            // Nothing to judge when no reply arrived; the error text becomes part of the message.
            if (!Result.bSent)
            {
                Result.sMessage = "'" + sName + "' could not be reached: " + Result.sError;
                return ApiVerdict.Unknown;
            }

            string sDeny = GetDenyText();
            // The deny text is searched, ignoring case, before the status is looked at, so a 503
            // whose body contains it is NO GO rather than Unknown, and it overrides any allow rule
            // that also matches.
            bool bContainsDeny = !string.IsNullOrEmpty(sDeny) && Result.sBody.IndexOf(sDeny, StringComparison.OrdinalIgnoreCase) >= 0;
            if (bContainsDeny)
            {
                // A reply containing an expected response and a refusal is always NO GO.
                Result.sMessage = "'" + sName + "' replied with the denied text '" + sDeny + "' (HTTP " + Result.nStatus.ToString() + ").";
                return ApiVerdict.NoGo;
            }

            int nStatus = Result.nStatus;
            bool bIs2xx   = nStatus >= 200 && nStatus < 300;
            // 429 is grouped with 5xx so that a rate-limited reply counts as no answer rather than
            // as a refusal.
            bool bIsError = nStatus >= 500 || nStatus == 429;

            int nMode = GetAllowMode();
            if (nMode < ALLOW_2XX || nMode > ALLOW_JSON)
            {
                // A mode this version does not recognise must not be read as 2xx.
                Result.sMessage = "'" + sName + "' has an unrecognised 'Go when' setting (" + nMode.ToString() + ").";
                return ApiVerdict.Unknown;
            }
            // In this mode the list is checked before the error rule, so a listed 503 gives GO.
            // With "200,204" set: 204 gives GO, 500 or 429 give Unknown, and 404 gives NO GO.
            if (nMode == ALLOW_STATUS)
            {
                if (string.IsNullOrWhiteSpace(GetAllowStatusCodes())) return NotConfigured(Result, "Status codes");
                // Codes that read nothing mean nothing was set. Left to itself this reads as NO GO,
                // which is the same answer a connection with 2xx set would match - and data lost in an
                // editor is how this happens. Report it as not configured instead.
                if (!HasAnyStatusCode(GetAllowStatusCodes())) return NotConfigured(Result, "Status codes (no valid numbers found)");
                if (StatusInList(GetAllowStatusCodes(), nStatus))
                {
                    Result.sMessage = "'" + sName + "' replied HTTP " + nStatus.ToString() + ".";
                    return ApiVerdict.Go;
                }
                if (bIsError)
                {
                    Result.sMessage = "'" + sName + "' replied HTTP " + nStatus.ToString() + " (server problem).";
                    return ApiVerdict.Unknown;
                }
                Result.sMessage = "'" + sName + "' replied HTTP " + nStatus.ToString() + ", expected " + GetAllowStatusCodes() + ".";
                return ApiVerdict.NoGo;
            }

            // Server errors and 429 are 'no answer', never 'no'
            if (bIsError)
            {
                Result.sMessage = "'" + sName + "' replied HTTP " + nStatus.ToString() + " (server problem).";
                return ApiVerdict.Unknown;
            }
            // Every mode after status-list needs a 2xx reply before its own rule is tried: 404 or
            // 302 give NO GO here.
            if (!bIs2xx)
            {
                Result.sMessage = "'" + sName + "' replied HTTP " + nStatus.ToString() + ".";
                return ApiVerdict.NoGo;
            }

            string sAllowText = GetAllowText();
            switch (nMode)
            {
                case ALLOW_2XX:
                    Result.sMessage = "'" + sName + "' replied HTTP " + nStatus.ToString() + ".";
                    return ApiVerdict.Go;

                // A plain substring search that ignores case, so "granted" matches a body
                // containing "GRANTED".
                case ALLOW_CONTAINS:
                    if (string.IsNullOrEmpty(sAllowText)) return NotConfigured(Result, "Allow text");
                    if (Result.sBody.IndexOf(sAllowText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Result.sMessage = "'" + sName + "' replied with the expected text.";
                        return ApiVerdict.Go;
                    }
                    Result.sMessage = "'" + sName + "' reply did not contain '" + sAllowText + "'.";
                    return ApiVerdict.NoGo;

                case ALLOW_REGEX:
                    if (string.IsNullOrEmpty(sAllowText)) return NotConfigured(Result, "Allow text");
                    try
                    {
                        // The match runs with a two-second limit; an invalid pattern or a match
                        // that runs too long gives Unknown, so OnUnknown decides instead of the
                        // pattern.
                        if (Regex.IsMatch(Result.sBody, sAllowText, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(2)))
                        {
                            Result.sMessage = "'" + sName + "' reply matched the expected pattern.";
                            return ApiVerdict.Go;
                        }
                        Result.sMessage = "'" + sName + "' reply did not match the expected pattern.";
                        return ApiVerdict.NoGo;
                    }
                    catch (ArgumentException ex)
                    {
                        Result.sMessage = "'" + sName + "' allow pattern is not a valid regular expression: " + ex.Message;
                        return ApiVerdict.Unknown;
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        Result.sMessage = "'" + sName + "' allow pattern took too long to evaluate.";
                        return ApiVerdict.Unknown;
                    }

                case ALLOW_JSON:
                    // Both the JSON path and the expected text must be set; either one empty gives
                    // Unknown through NotConfigured.
                    if (string.IsNullOrEmpty(GetAllowJsonPath())) return NotConfigured(Result, "Allow JSON path");
                    if (string.IsNullOrEmpty(sAllowText)) return NotConfigured(Result, "Allow text");
                    string sValue, sJsonError;
                    // A body that is not JSON, a missing key or a path that ends on an object
                    // gives Unknown, not NO GO.
                    if (!TryGetJsonValue(Result.sBody, GetAllowJsonPath(), out sValue, out sJsonError))
                    {
                        Result.sMessage = "'" + sName + "' reply could not be checked: " + sJsonError;
                        return ApiVerdict.Unknown;
                    }
                    // Alternatives are separated by '|', trimmed, and empty ones skipped, then
                    // compared with the value as text ignoring case. A JSON true becomes "true"
                    // and matches "true|ok"; numbers compare by their written text, so 1.0 in the
                    // reply does not match an expected "1".
                    foreach (string sWanted in sAllowText.Split(new char[] { '|' }))
                    {
                        if (sWanted.Trim().Length == 0) continue;
                        if (string.Compare(sValue, sWanted.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            Result.sMessage = "'" + sName + "' reported " + GetAllowJsonPath() + " = " + Clip(sValue) + ".";
                            return ApiVerdict.Go;
                        }
                    }
                    // The reported value is cut to 100 characters by Clip so a long string does
                    // not flood the message.
                    Result.sMessage = "'" + sName + "' reported " + GetAllowJsonPath() + " = " + Clip(sValue) + ", expected " + sAllowText + ".";
                    return ApiVerdict.NoGo;

                default:
                    Result.sMessage = "'" + sName + "' replied HTTP " + nStatus.ToString() + ".";
                    return ApiVerdict.Go;
            }
        }

        /// <summary>
        /// A rule left half set up answers Unknown without marking the request as refused, so
        /// OnUnknown decides the outcome.
        /// </summary>
        private ApiVerdict NotConfigured(ApiResult Result, string sProperty)
        {
            Result.sMessage = "'" + GetName() + "' is set to check the reply but '" + sProperty + "' is empty.";
            return ApiVerdict.Unknown;
        }


        // Does the list name at least one real status code (as opposed to codes that all read as nothing)
        private static bool HasAnyStatusCode(string sList)
        {
            // Entries are split on commas, semicolons and spaces; one entry that parses as an
            // integer is enough. "200, abc" gives true, while "abc;xyz" and "" give false.
            foreach (string s in (sList ?? "").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                { int n; if (int.TryParse(s, out n)) return true; }
            return false;
        }


        /// <summary>
        /// A null becomes ""; a 150-character value comes back as its first 100 characters followed
        /// by "...".
        /// </summary>
        private static string Clip(string sText)
        {
            sText = sText ?? "";
            return sText.Length <= 100 ? sText : sText.Substring(0, 100) + "...";
        }

        /// <summary>
        /// Uses the same separators as HasAnyStatusCode, so "200; 204" matches 204; entries that do
        /// not parse as integers are skipped.
        /// </summary>
        private static bool StatusInList(string sList, int nStatus)
        {
            if (string.IsNullOrEmpty(sList)) return false;
            foreach (string sCode in sList.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int n;
                if (int.TryParse(sCode, out n) && n == nStatus) return true;
            }
            return false;
        }


        /// <summary>
        /// Returns bProceed, not the verdict, so an Unknown answer that OnUnknown allows returns
        /// true. Send always returns a result, so Result is never null afterwards.
        /// </summary>
        public bool Check(string sVerb, string sPath, string sBody, out ApiResult Result)
        {
            Result = Send(sVerb, sPath, sBody);
            Evaluate(Result);
            return Result.bProceed;
        }

        public bool Check(string sVerb, string sPath, string sBody, out string sMessage)
        {
            // Gives the same answer as the overload above and passes out only the message.
            ApiResult Result;
            bool bOk = Check(sVerb, sPath, sBody, out Result);
            sMessage = Result.sMessage;
            return bOk;
        }


        /// <summary>
        /// Returns true only for a GO verdict, not for bProceed, so an unknown answer allowed by
        /// OnUnknown shows "proceed" in the text but returns false. With no base URL the text
        /// explains that and no request is made.
        /// </summary>
        public bool TestConnection(out string sMessage)
        {
            if (!HasBaseUrl())
            {
                sMessage = "No base URL is set. Enter the API's address in the Base URL property.";
                return false;
            }

            ApiResult Result;
            // An empty test verb falls back to GET; Send upper-cases and checks whatever is given.
            string sVerb = string.IsNullOrEmpty(GetTestVerb()) ? "GET" : GetTestVerb();
            Check(sVerb, GetTestPath(), GetTestBody(), out Result);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Answer:  " + (Result.Verdict == ApiVerdict.Go ? "GO" : Result.Verdict == ApiVerdict.NoGo ? "NO GO" : "UNKNOWN"));
            sb.AppendLine("Final:   " + (Result.bProceed ? "proceed" : "stop"));
            sb.AppendLine(Result.sMessage);
            sb.AppendLine();
            sb.AppendLine("Request: " + sVerb + " " + Result.sUrl);
            // The status is shown only when a reply arrived, next to the elapsed time that covers
            // the whole of Send.
            sb.AppendLine("Status:  " + (Result.bSent ? Result.nStatus.ToString() : "(no reply)") + "   " + Result.nElapsedMs.ToString() + " ms");
            if (!string.IsNullOrEmpty(Result.sBody))
            {
                // Only the first 600 characters of the body are shown, with " ..." marking the
                // cut.
                string sShown = Result.sBody.Length > 600 ? Result.sBody.Substring(0, 600) + " ..." : Result.sBody;
                sb.AppendLine("Reply:   " + sShown);
            }
            sMessage = sb.ToString();
            return Result.Verdict == ApiVerdict.Go;
        }


        // == JSON ===================================================================

        // Minimal JSON reader used by the VBScript Api* functions and by Test, so a
        // script reads a value the same way the go/no-go test would.
        // Paths like data.granted and results[0].status.
        public static bool TryGetJsonValue(string sJson, string sPath, out string sValue, out string sError)
        {
            sValue = "";
            sError = "";
            try
            {
                // The whole body is parsed first, then each path part steps one level down. For
                // {"results":[{"status":"ok"}]} and path results[0].status the parts are results,
                // 0 and status, giving "ok". An empty path returns the root, which must then be a
                // single value.
                object Dom = new JsonReader(sJson).ReadDocument();
                foreach (string sPart in SplitJsonPath(sPath))
                {
                    int nIndex;
                    // A numeric part indexes only when the current value is an array; on an object
                    // it falls through and is looked up as the key "0".
                    if (int.TryParse(sPart, out nIndex) && Dom is List<object>)
                    {
                        List<object> Arr = (List<object>)Dom;
                        // Negative indexes and indexes past the end fail with a message instead of
                        // throwing.
                        if (nIndex < 0 || nIndex >= Arr.Count) { sError = "index " + nIndex.ToString() + " is outside the array."; return false; }
                        Dom = Arr[nIndex];
                    }
                    else if (Dom is Dictionary<string, object>)
                    {
                        if (!((Dictionary<string, object>)Dom).TryGetValue(sPart, out Dom))
                        {
                            sError = "'" + sPart + "' was not found in the reply.";
                            return false;
                        }
                    }
                    else
                    {
                        sError = "'" + sPart + "' cannot be read from this part of the reply.";
                        return false;
                    }
                }

                // Single values become text: JSON null gives "null", booleans give "true" or
                // "false", strings give their unescaped text, and numbers keep the text they had
                // in the reply.
                if (Dom == null)
                    sValue = "null";
                else if (Dom is bool)
                    sValue = (bool)Dom ? "true" : "false";
                else if (Dom is string)
                    sValue = (string)Dom;
                else if (Dom is JsonNumber)
                    sValue = ((JsonNumber)Dom).sText;
                else
                {
                    sError = "'" + sPath + "' is an object or array, not a single value.";
                    return false;
                }
                return true;
            }
            catch (FormatException ex)
            {
                // Parse errors from JsonReader arrive as FormatException with the position in the
                // message; any other exception is reported through the catch below, so this method
                // does not throw.
                sError = "the reply is not valid JSON (" + ex.Message + ").";
                return false;
            }
            catch (Exception ex)
            {
                sError = "the reply could not be read as JSON (" + ex.Message + ").";
                return false;
            }
        }

        /// <summary>
        /// A leading '$' is dropped and '.', '[' and ']' all act as separators, so "$.data.granted"
        /// gives data, granted and "results[0].status" gives results, 0, status. Empty parts are
        /// dropped, so "a..b" gives a, b. Quotes are not special, so a["x"] gives a and "x" with
        /// its quotes, and keys containing dots cannot be addressed.
        /// </summary>
        private static List<string> SplitJsonPath(string sPath)
        {
            List<string> lst = new List<string>();
            if (string.IsNullOrEmpty(sPath)) return lst;
            sPath = sPath.Trim();
            if (sPath.StartsWith("$")) sPath = sPath.Substring(1);
            StringBuilder sb = new StringBuilder();
            foreach (char c in sPath)
            {
                if (c == '.' || c == '[' || c == ']')
                {
                    if (sb.Length > 0) lst.Add(sb.ToString());
                    sb.Length = 0;
                }
                else
                    sb.Append(c);
            }
            if (sb.Length > 0) lst.Add(sb.ToString());
            return lst;
        }


        /// <summary>
        /// A recursive-descent reader over one string. Every method shares the position n: each
        /// Read method starts with n on the first character of its value and leaves n just past it.
        /// nDepth counts the objects and arrays open at that moment.
        /// </summary>
        private class JsonReader
        {
            private readonly string s;
            private int n;
            private int nDepth;

            public JsonReader(string sJson)
            {
                // A null body becomes "", which ReadDocument then rejects as an unexpected end of
                // text, so an empty reply is reported as not valid JSON.
                s = sJson ?? "";
            }

            public object ReadDocument()
            {
                object Value = ReadValue();
                SkipSpace();
                // Trailing whitespace is allowed, other trailing text is not: "{} " parses, "{}x"
                // fails.
                if (n < s.Length) throw new FormatException("unexpected text after the value at position " + n.ToString());
                return Value;
            }

            private void SkipSpace()
            {
                while (n < s.Length && Char.IsWhiteSpace(s[n])) n++;
            }

            private object ReadValue()
            {
                SkipSpace();
                if (n >= s.Length) throw new FormatException("unexpected end of text");
                // The first character picks the kind of value; anything unmatched goes to
                // ReadNumber, which rejects it when no number character is found.
                char c = s[n];
                if (c == '{') return ReadObject();
                if (c == '[') return ReadArray();
                if (c == '"') return ReadString();
                if (c == 't') { ExpectWord("true");  return true; }
                if (c == 'f') { ExpectWord("false"); return false; }
                if (c == 'n') { ExpectWord("null");  return null; }
                return ReadNumber();
            }

            private void ExpectWord(string sWord)
            {
                // The comparison covers sWord.Length characters, so a shorter tail such as "tru"
                // at the end of the text differs and throws.
                if (string.CompareOrdinal(s, n, sWord, 0, sWord.Length) != 0) throw new FormatException("unexpected text at position " + n.ToString());
                n += sWord.Length;
            }

            private object ReadObject()
            {
                // The depth is raised before the body is read and lowered in finally, so it is
                // restored even when parsing fails. A 65th nested object or array throws.
                if (++nDepth > MAX_JSON_DEPTH) throw new FormatException("nested more than " + MAX_JSON_DEPTH.ToString() + " levels deep");
                try { return ReadObjectBody(); }
                finally { nDepth--; }
            }

            private object ReadObjectBody()
            {
                Dictionary<string, object> Obj = new Dictionary<string, object>();
                n++;                                  // {
                SkipSpace();
                if (n < s.Length && s[n] == '}') { n++; return Obj; }
                while (true)
                {
                    SkipSpace();
                    if (n >= s.Length || s[n] != '"') throw new FormatException("expected a property name at position " + n.ToString());
                    string sName = ReadString();
                    SkipSpace();
                    if (n >= s.Length || s[n] != ':') throw new FormatException("expected ':' at position " + n.ToString());
                    n++;
                    // A repeated key keeps its last value: {"a":1,"a":2} gives a = 2.
                    Obj[sName] = ReadValue();
                    SkipSpace();
                    if (n >= s.Length) throw new FormatException("unexpected end of text");
                    // After a comma the loop demands a quoted name, so a trailing comma such as
                    // {"a":1,} is rejected.
                    if (s[n] == ',') { n++; continue; }
                    if (s[n] == '}') { n++; return Obj; }
                    throw new FormatException("expected ',' or '}' at position " + n.ToString());
                }
            }

            private object ReadArray()
            {
                if (++nDepth > MAX_JSON_DEPTH) throw new FormatException("nested more than " + MAX_JSON_DEPTH.ToString() + " levels deep");
                try { return ReadArrayBody(); }
                finally { nDepth--; }
            }

            private object ReadArrayBody()
            {
                List<object> Arr = new List<object>();
                n++;                                  // [
                SkipSpace();
                if (n < s.Length && s[n] == ']') { n++; return Arr; }
                while (true)
                {
                    // "[1,]" is rejected because ReadValue meets ']' and ReadNumber finds no
                    // number characters there.
                    Arr.Add(ReadValue());
                    SkipSpace();
                    if (n >= s.Length) throw new FormatException("unexpected end of text");
                    if (s[n] == ',') { n++; continue; }
                    if (s[n] == ']') { n++; return Arr; }
                    throw new FormatException("expected ',' or ']' at position " + n.ToString());
                }
            }

            private string ReadString()
            {
                StringBuilder sb = new StringBuilder();
                n++;                                  // opening quote
                while (n < s.Length)
                {
                    // Characters other than '"' and '\' are taken as they are, control characters
                    // included.
                    char c = s[n++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    // A backslash as the last character ends the loop and the string is reported
                    // as unterminated.
                    if (n >= s.Length) break;
                    char e = s[n++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (n + 4 > s.Length) throw new FormatException("bad character escape");
                            int nCode;
                            if (!int.TryParse(s.Substring(n, 4), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out nCode)) throw new FormatException("bad character escape");
                            sb.Append((char)nCode);
                            n += 4;
                            break;
                        // Any other escaped character is kept as itself, which covers \", \\ and
                        // \/.
                        default: sb.Append(e); break;         // \" \\ \/
                    }
                }
                throw new FormatException("unterminated string");
            }

            private object ReadNumber()
            {
                int nStart = n;
                while (n < s.Length && "+-0123456789.eE".IndexOf(s[n]) >= 0) n++;
                // ReadValue has already checked that n is inside the string, so s[n] exists here.
                if (n == nStart) throw new FormatException("unexpected character '" + s[n].ToString() + "' at position " + n.ToString());
                JsonNumber Num = new JsonNumber();
                Num.sText = s.Substring(nStart, n - nStart);
                if (!Regex.IsMatch(Num.sText, @"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$")) throw new FormatException("bad number at position " + nStart.ToString());
                return Num;
            }
        }

        /// <summary>
        /// Keeps a number as the text it was written with, so TryGetJsonValue can tell a number
        /// from a string while still returning both as text.
        /// </summary>
        private class JsonNumber
        {
            public string sText;
        }


        // == Properties =============================================================

        public static Dictionary<string, string> GetAuthTypeDbValueTranslation()
        {
            // Keys are the texts shown in the editor and values are the stored numbers as strings;
            // the order of Add is the order of the choices in the list.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("API key in header",       AUTH_HEADER.ToString());
            dict.Add("Bearer token",            AUTH_BEARER.ToString());
            dict.Add("Basic (user + password)", AUTH_BASIC.ToString());
            dict.Add("API key in URL",          AUTH_QUERY.ToString());
            dict.Add("None",                    AUTH_NONE.ToString());
            return dict;
        }

        public static Dictionary<string, string> GetAllowModeDbValueTranslation()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("HTTP status is 2xx",        ALLOW_2XX.ToString());
            dict.Add("HTTP status is in the list", ALLOW_STATUS.ToString());
            dict.Add("Reply contains text",       ALLOW_CONTAINS.ToString());
            dict.Add("Reply matches pattern (regex)", ALLOW_REGEX.ToString());
            dict.Add("JSON value equals",         ALLOW_JSON.ToString());
            return dict;
        }

        public static Dictionary<string, string> GetOnUnknownDbValueTranslation()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("Stop (deny)",   UNKNOWN_DENY.ToString());
            dict.Add("Proceed (allow)", UNKNOWN_ALLOW.ToString());
            return dict;
        }

        /// <summary>
        /// Builds one TreeListItem per dictionary entry, in the dictionary's order, pairing the
        /// shown text with the stored value.
        /// </summary>
        private static System.ComponentModel.TypeConverter.StandardValuesCollection ChoicesFrom(Dictionary<string, string> DbValues)
        {
            ArrayList list = new ArrayList();
            foreach (string sChoiceText in DbValues.Keys) list.Add(new TreeListItem(sChoiceText, DbValues[sChoiceText]));
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(list);
        }

        public static System.ComponentModel.TypeConverter.StandardValuesCollection GetAuthTypeChoices()    { return ChoicesFrom(GetAuthTypeDbValueTranslation()); }
        public static System.ComponentModel.TypeConverter.StandardValuesCollection GetAllowModeChoices()    { return ChoicesFrom(GetAllowModeDbValueTranslation()); }
        public static System.ComponentModel.TypeConverter.StandardValuesCollection GetOnUnknownChoices()    { return ChoicesFrom(GetOnUnknownDbValueTranslation()); }

        public string GetAuthTypeAsText()   { return GetItemChoiceAsText(GetAuthTypeChoices(),  "AuthType",  "None"); }
        public string GetAllowModeAsText()  { return GetItemChoiceAsText(GetAllowModeChoices(), "AllowMode", "HTTP status is 2xx"); }
        public string GetOnUnknownAsText()  { return GetItemChoiceAsText(GetOnUnknownChoices(), "OnUnknown", "Stop (deny)"); }

        /// <summary>
        /// A TreeListItem stores its Value, a string is stored as given, any other type writes back
        /// the current value unchanged, and null is ignored.
        /// </summary>
        private void SetChoice(string sDbColumn, object obj)
        {
            if (obj == null) return;
            string sValue = GetValue(sDbColumn);
            if (obj is TreeListItem) sValue = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)  sValue = (string)obj;
            SetValue(sDbColumn, sValue);
        }

        /// <summary>
        /// The item texts here must match the case labels in PerformMenuItem, since that switch
        /// dispatches on the text; the base menu items follow after a separator, and only when
        /// there are any.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> lst = new List<MenuCmdItem>();
            if (!HasRecord()) return lst;

            MenuCmdItem main = new MenuCmdItem("Api Connections: " + GetName(), Images.EXPORT, null, null, null, null);
            main.Items.Add(new MenuCmdItem("Properties",             Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            main.Items.Add(new MenuCmdItem("New API connection",     Images.ADD,                this, typeof(ApiConnectionsSet), null));
            // Rename and Duplicate attach a prompt so PerformMenuItem can read the name the user
            // entered; Delete asks for a double yes first.
            main.Items.Add(new MenuCmdItem("Rename",                 null,                      SelectedRecordset, this, Prompt.PromptForValue("Rename API Connection",  "Enter a new name to proceed.", GetName(), false), null));
            main.Items.Add(new MenuCmdItem("Delete",                 Images.DELETE,             SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete API Connection",  string.Format("Are you sure you want to delete the API connection?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()), Prompt.sDoubleVerifyYES), null));
            main.Items.Add(new MenuCmdItem("Duplicate",              null,                      SelectedRecordset, this, Prompt.PromptForValue("Duplicate API Connection", "Are you sure you want to duplicate this API connection?\r\nEnter a new name to proceed.", GetName() + " - Copy", false), null));
            main.Items.Add(new MenuCmdItem("-", "", null, null, null, null));
            main.Items.Add(new MenuCmdItem("Test API connection",    null,                      SelectedRecordset, this, null, null));
            lst.Add(main);

            List<MenuCmdItem> baseitems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (baseitems != null && baseitems.Count > 0)
            {
                lst.Add(new MenuCmdItem("-", "", null, null, null, null));
                lst.AddRange(baseitems);
            }
            return lst;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>()
            {
                new MenuCmdItem("New API connection", Images.ADD, this, typeof(ApiConnectionsSet), null)
            };
        }

        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            // Rename and Test leave this as the current record's GUID; Duplicate replaces it with
            // the copy's GUID, or "" when copying failed.
            sNewRecordId = GetGUID();
            string sRecordName = GetName();

            switch (sMenuText)
            {
                case "Duplicate":
                    // The entered value is used only when one was entered and it is not empty;
                    // otherwise the current name is passed, which Duplicate then turns into a name
                    // not yet taken.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sRecordName = MenuCmdItem.Prompt.sValue;
                    sNewRecordId = Duplicate(sRecordName);
                    break;

                case "Rename":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sRecordName = MenuCmdItem.Prompt.sValue;
                    RenameAndUpdate(sRecordName);
                    break;

                case "Test API connection":
                    string sTestMessage;
                    TestConnection(out sTestMessage);
                    // The test text is HTML-encoded before line breaks become <br>, so angle
                    // brackets in a reply show as text; encoding after the replacement would
                    // escape the <br> tags as well.
                    MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Test API Connection", System.Net.WebUtility.HtmlEncode(sTestMessage).Replace("\r\n", "<br>").Replace("\n", "<br>"));
                    break;

                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }


        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> cols = CreateGridColumnsFromPropertyDescriptors();

            // The stored secret is never shown in the grid.
            RemoveGridColumnByDbName(cols, "AuthSecret");
            return cols;
        }

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            // The base defaults come first, then Name, BaseUrl, AuthType, AllowMode and Active are
            // added in that order.
            List<GridColumn> cols = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, cols, sDbTable + ".[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, cols, sDbTable + ".BaseUrl");
            FindAndAddGridColumnByDbColumn(AllGridColumns, cols, sDbTable + ".AuthType");
            FindAndAddGridColumnByDbColumn(AllGridColumns, cols, sDbTable + ".AllowMode");
            FindAndAddGridColumnByDbColumn(AllGridColumns, cols, sDbTable + ".Active");
            return cols;
        }

        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // The names ending in _Property are editor-only columns: they hand back a TreeListItem
            // pairing the shown choice text with the stored number, so the combo box shows the
            // name while the row keeps the integer.
            switch (sDbColumn)
            {
                case "AuthType_Property":    return new TreeListItem(GetAuthTypeAsText(),  GetValue("AuthType"));
                case "AllowMode_Property":   return new TreeListItem(GetAllowModeAsText(), GetValue("AllowMode"));
                case "OnUnknown_Property":   return new TreeListItem(GetOnUnknownAsText(), GetValue("OnUnknown"));
                case "AuthSecret":           return "";   // never show the stored secret back to the screen
                default:                     return GetObjectValue(sDbColumn);
            }
        }

        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            // When a user is logged in, a user without the admin objects right gets
            // UnauthorizedAccessException before any column changes.
            if (GlobalVars != null && GlobalVars.UserLogin != null)
            {
                UserSet gus = GetGlobalUserSet(false);
                if (!gus.LoggedInUserHasAdminObjectsRight())
                    throw new UnauthorizedAccessException("Admin access required. Check with your administrator.");
            }

            switch (sDbColumn)
            {
                // The choice columns go through SetChoice, which stores the number behind the
                // chosen item rather than its shown text.
                case "AuthType_Property":    SetChoice("AuthType",  obj); break;
                case "AllowMode_Property":   SetChoice("AllowMode", obj); break;
                case "OnUnknown_Property":   SetChoice("OnUnknown", obj); break;

                case "AuthSecret":
                    // Blank means "leave the stored secret alone" rather than wiping it out
                    if (obj == null || string.IsNullOrEmpty(obj.ToString())) return;
                    SetObjectValue(sDbColumn, obj);
                    break;

                default:
                    SetObjectValue(sDbColumn, obj);
                    break;
            }
        }

        public override bool GetPropertyReadOnly(string sDbColumn)
        {
            // Every property of an API connection is editable; the admin check in
            // SetPropertyObjectValue is what limits who can change it.
            return false;
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                // Only the three _Property columns get this class's fixed choices; every other
                // column falls back to the base lists.
                case "AuthType_Property":    return GetAuthTypeChoices();
                case "AllowMode_Property":   return GetAllowModeChoices();
                case "OnUnknown_Property":   return GetOnUnknownChoices();
                default:                     return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
            }
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // The descriptors below add this table's columns to the base list. Names ending in
            // _Property route through GetPropertyObjectValue, SetPropertyObjectValue and
            // GetPropertyComboBoxListChoices above, and AuthSecret is masked in the editor while
            // GetPropertyObjectValue always returns it empty.
            List<RecordsetPropertyDescriptor> lst = base.GetPropertyDescriptors();

            lst.Add(new RecordsetPropertyDescriptor(this, "Name",     "Name",    new Attribute[] {
                new CategorySorterAttribute("Connection", 1, 5),
                new DescriptionAttribute("Name that scripts use to call this API connection"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Base URL", "BaseUrl", new Attribute[] {
                new CategorySorterAttribute("Connection", 1, 5),
                new DescriptionAttribute("Address every request starts with, e.g. https://doors.example.com/api/v1. Request paths are added to the end"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Timeout (seconds)", "TimeoutSeconds", new Attribute[] {
                new CategorySorterAttribute("Connection", 1, 5),
                new DescriptionAttribute("How long to wait for a reply before treating the answer as unknown. Keep it short for scans"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Allow plain HTTP", "AllowHttp", new Attribute[] {
                new CategorySorterAttribute("Connection", 1, 5),
                new DescriptionAttribute("Yes = permit http:// addresses (local devices that have no certificate). Default No"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Accept bad certificate", "AllowBadCert", new Attribute[] {
                new CategorySorterAttribute("Connection", 1, 5),
                new DescriptionAttribute("Yes = accept self-signed or mismatched certificates. Only for devices on your own network. Default No"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Description", "Description", new Attribute[] {
                new CategorySorterAttribute("Connection", 1, 5),
                new DescriptionAttribute("Notes about this API connection"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(6)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Active",   "Active",  new Attribute[] {
                new CategorySorterAttribute("Connection", 1, 5),
                new DescriptionAttribute("Whether this API connection is enabled"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(7),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))
            }));


            lst.Add(new RecordsetPropertyDescriptor(this, "Authentication", "AuthType_Property", new Attribute[] {
                new CategorySorterAttribute("Credentials", 2, 5),
                new DescriptionAttribute("How FenmeNex proves who it is to the API"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Header or parameter name", "AuthHeaderName", new Attribute[] {
                new CategorySorterAttribute("Credentials", 2, 5),
                new DescriptionAttribute("Name of the header (or URL parameter) that carries the API key, e.g. X-Api-Key"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Username", "AuthUser", new Attribute[] {
                new CategorySorterAttribute("Credentials", 2, 5),
                new DescriptionAttribute("Username for Basic authentication"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));

            // Being blank on read and ignored when saved blank, the field can be retyped but never
            // read back through the editor.
            lst.Add(new RecordsetPropertyDescriptor(this, "Key, token or password", "AuthSecret", new Attribute[] {
                new CategorySorterAttribute("Credentials", 2, 5),
                new DescriptionAttribute("The secret. It is never shown again after it is saved"),
                new BrowsableAttribute(true),
                new PasswordPropertyTextAttribute(true),
                new PropertyOrderAttribute(4)
            }));

            // Unlike AuthSecret, this column is not removed by GetAllGridColumns, so anything
            // typed here stays visible.
            lst.Add(new RecordsetPropertyDescriptor(this, "Extra headers", "DefaultHeaders", new Attribute[] {
                new CategorySorterAttribute("Credentials", 2, 5),
                new DescriptionAttribute("Headers sent with every request, one per line as  Name: value. Shown in the grid and visible to anyone who can open this record - put keys and tokens in the secret property instead"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)
            }));


            lst.Add(new RecordsetPropertyDescriptor(this, "Go when", "AllowMode_Property", new Attribute[] {
                new CategorySorterAttribute("Go / No-go", 3, 5),
                new DescriptionAttribute("What in the reply means GO. 5xx and 429 replies are never decided by this rule - they are 'no answer'"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Status codes", "AllowStatusCodes", new Attribute[] {
                new CategorySorterAttribute("Go / No-go", 3, 5),
                new DescriptionAttribute("For 'HTTP status is in the list': codes separated by commas, e.g. 200,204"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "JSON path", "AllowJsonPath", new Attribute[] {
                new CategorySorterAttribute("Go / No-go", 3, 5),
                new DescriptionAttribute("For 'JSON value equals': where to look, e.g. $.data.granted or results[0].status"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Expected text", "AllowText", new Attribute[] {
                new CategorySorterAttribute("Go / No-go", 3, 5),
                new DescriptionAttribute("Text to find, regular expression, or JSON value. For JSON, separate alternatives with |  e.g. true|ok"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "No-go text", "DenyText", new Attribute[] {
                new CategorySorterAttribute("Go / No-go", 3, 5),
                new DescriptionAttribute("If the reply contains this text the answer is always NO GO, whatever else matches"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)
            }));

            // Its choices come from GetOnUnknownChoices; the stored value decides Unknown answers
            // only, never GO or NO GO.
            lst.Add(new RecordsetPropertyDescriptor(this, "If no answer", "OnUnknown_Property", new Attribute[] {
                new CategorySorterAttribute("Go / No-go", 3, 5),
                new DescriptionAttribute("What to do when the API cannot be reached, times out, or reports a server error. Stop is the safe choice for doors"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(6)
            }));


            lst.Add(new RecordsetPropertyDescriptor(this, "Test verb", "TestVerb", new Attribute[] {
                new CategorySorterAttribute("Test", 4, 5),
                new DescriptionAttribute("GET, POST, PUT, PATCH, DELETE or HEAD - used by the Test connection command"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Test path", "TestPath", new Attribute[] {
                new CategorySorterAttribute("Test", 4, 5),
                new DescriptionAttribute("Path added to the base URL for the test request, e.g. /status. Use a harmless call, not one that opens a door"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Test body", "TestBody", new Attribute[] {
                new CategorySorterAttribute("Test", 4, 5),
                new DescriptionAttribute("Body to send with the test request (POST, PUT, PATCH)"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Value 1", "Text1", new Attribute[] {
                new CategorySorterAttribute("Values", 5, 5),
                new DescriptionAttribute("Free text kept with this connection for scripts to read with ApiValue (site code, door number, account). Stored as plain text - do not put secrets here"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Value 2", "Text2", new Attribute[] {
                new CategorySorterAttribute("Values", 5, 5),
                new DescriptionAttribute("Free text kept with this connection for scripts to read with ApiValue (site code, door number, account). Stored as plain text - do not put secrets here"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));

            lst.Add(new RecordsetPropertyDescriptor(this, "Value 3", "Text3", new Attribute[] {
                new CategorySorterAttribute("Values", 5, 5),
                new DescriptionAttribute("Free text kept with this connection for scripts to read with ApiValue (site code, door number, account). Stored as plain text - do not put secrets here"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));

            // The finished list mixes base descriptors with the connection, credential, rule, test
            // and value groups added above.
            return lst;
        }
    }
}
