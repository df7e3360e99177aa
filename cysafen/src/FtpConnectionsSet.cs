using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Net;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace cysafen
{
    public class FtpConnectionsSet : BaseDataSet
    {
        /// <summary>
        /// Integer codes stored in the FtpProtocol column. The order matters: the FtpWebRequest
        /// paths turn on SSL for any value of 1 or more, and value 3 is handled earlier by the SFTP
        /// branch.
        /// </summary>
        private const int FtpProtocol_FTP = 0;
        private const int FtpProtocol_FTPS_Explicit = 1;
        private const int FtpProtocol_FTPS_Implicit = 2;
        private const int FtpProtocol_SFTP = 3;

        /// <summary>
        /// Sets the table metadata the base class uses for naming, ordering and display, then binds
        /// the SELECT, UPDATE, INSERT and DELETE commands to the shared data adapter.
        /// </summary>
        public FtpConnectionsSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "FtpConnections";
            sDbNameColumn = "[Name]";
            bEnsureUniqueName = true;
            sImageName = Images.EXPORT;
            sDisplayName = "FTP connection";
            sDisplayNamePlural = "FTP connections";
            sDisplayDesc = "Upload or download files over FTP/FTPS";
            sDbOrderBy = "FtpConnections.[Name]";

            SelectCommand = new OleDbCommand("SELECT * FROM FtpConnections ORDER BY Name", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OleDb parameters are positional, so the order in which they are added must match the
            // order of the ? placeholders. GUID is added last here because it fills the WHERE
            // clause.
            UpdateCommand = new OleDbCommand("UPDATE FtpConnections SET Modified = ?, [Name] = ?, Description = ?, Active = ?, FtpServer = ?, FtpPort = ?, FtpProtocol = ?, FtpUser = ?, FtpPassword = ?, FtpPassive = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FtpServer", OleDbType.VarWChar, 255, "FtpServer"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FtpPort", OleDbType.Integer, 4, "FtpPort"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FtpProtocol", OleDbType.Integer, 4, "FtpProtocol"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FtpUser", OleDbType.VarWChar, 255, "FtpUser"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FtpPassword", OleDbType.VarWChar, 255, "FtpPassword"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FtpPassive", OleDbType.Integer, 4, "FtpPassive"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // The twelve INSERT parameters follow the column list in order. Created is only
            // written here and is not part of the UPDATE statement.
            InsertCommand = new OleDbCommand("INSERT INTO FtpConnections ([GUID], [Created], [Modified], [Name], Description, Active, FtpServer, FtpPort, FtpProtocol, FtpUser, FtpPassword, FtpPassive) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("FtpServer", OleDbType.VarWChar, 255, "FtpServer"));
            InsertCommand.Parameters.Add(new OleDbParameter("FtpPort", OleDbType.Integer, 4, "FtpPort"));
            InsertCommand.Parameters.Add(new OleDbParameter("FtpProtocol", OleDbType.Integer, 4, "FtpProtocol"));
            InsertCommand.Parameters.Add(new OleDbParameter("FtpUser", OleDbType.VarWChar, 255, "FtpUser"));
            InsertCommand.Parameters.Add(new OleDbParameter("FtpPassword", OleDbType.VarWChar, 255, "FtpPassword"));
            InsertCommand.Parameters.Add(new OleDbParameter("FtpPassive", OleDbType.Integer, 4, "FtpPassive"));

            // Deletes match on GUID alone, so each row's GUID must be unique.
            DeleteCommand = new OleDbCommand("DELETE FROM FtpConnections WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Returns a fresh, empty set of this same type that shares this instance's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new FtpConnectionsSet(GlobalVars);
        }

        /// <summary>
        /// Defaults for a new row: active, SFTP on port 22, passive mode on. Active and FtpPassive
        /// are stored as the integers 1 and 0 and shown as Yes/No through the property descriptors.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            if (NewRow == null)
                return;
            NewRow["Active"] = 1;
            NewRow["FtpProtocol"] = FtpProtocol_SFTP;
            NewRow["FtpPort"] = 22;
            NewRow["FtpPassive"] = 1;
        }

        /// <summary>
        /// Returns null when the id is null or empty, or when the query finds no row. Otherwise it
        /// returns a set positioned on the loaded record.
        /// </summary>
        public static FtpConnectionsSet LoadById(GlobalVars gv, string sConnectionId)
        {
            if (string.IsNullOrEmpty(sConnectionId))
                return null;

            FtpConnectionsSet set = new FtpConnectionsSet(gv);
            set.QueryById(sConnectionId);
            if (!set.HasRecord())
                return null;
            return set;
        }

        /// <summary>
        /// Renames the current record and saves it. The comparison ignores case, so renaming
        /// "Backup" to "BACKUP" does nothing. An empty name becomes the current name plus " -
        /// copy", for example "Backup - copy". That name is then made unique by QueryUniqueName on
        /// a separate set before it is written and saved.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sCurrentName = GetName();
            if (String.Compare(sCurrentName, sNewName, true) == 0)
                return;

            if (string.IsNullOrEmpty(sNewName))
                sNewName = sCurrentName + " - copy";
            FtpConnectionsSet tempSet = new FtpConnectionsSet(GlobalVars);
            sNewName = tempSet.QueryUniqueName(sNewName);
            SetValue("Name", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the first row of this set into a newly created record and returns the new GUID.
        /// It returns "" if this set has no row, or if the new record has no row after
        /// CreateRecord.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            DataTable dt = Tables[sDbTable];
            if (dt == null || dt.Rows.Count == 0)
                return "";

            FtpConnectionsSet tempSet = new FtpConnectionsSet(GlobalVars);
            sNewName = tempSet.QueryUniqueName(sNewName);

            FtpConnectionsSet set = new FtpConnectionsSet(GlobalVars);
            string sNewId = set.CreateRecord();
            DataTable newDt = set.Tables[set.sDbTable];
            if (newDt == null || newDt.Rows.Count == 0)
                return "";

            DateTime dtNow = DateTime.Now;
            string sNow = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();
            // This second uniqueness check passes the new record's id and the table name. Its
            // result is the name that gets stored.
            sNewName = new BaseDataSet(GlobalVars).QueryUniqueName(sNewName, sNewId, sDbTable);

            // Copying the whole ItemArray also copies the source's GUID, dates and name. The next
            // lines overwrite GUID, Created and Modified, and SetValue replaces the name, so only
            // the connection settings stay shared.
            newDt.Rows[0].ItemArray = dt.Rows[0].ItemArray;
            newDt.Rows[0]["GUID"] = sNewId;
            newDt.Rows[0]["Created"] = sNow;
            newDt.Rows[0]["Modified"] = sNow;
            set.SetValue("Name", sNewName);
            set.Update();
            return set.GetGUID();
        }

        public string GetFtpServer()
        {
            return GetValue("FtpServer");
        }

        /// <summary>
        /// Returns the port as an int. Transfer code treats 0 or a negative value as "no port set":
        /// SFTP then uses 22, and BuildUri leaves the port out of the URI.
        /// </summary>
        public int GetFtpPort()
        {
            return GetValueAsInt("FtpPort");
        }

        public int GetFtpProtocol()
        {
            return GetValueAsInt("FtpProtocol");
        }

        public string GetFtpUser()
        {
            return GetValue("FtpUser");
        }

        public string GetFtpPassword()
        {
            return GetValue("FtpPassword");
        }

        public int GetFtpPassive()
        {
            return GetValueAsInt("FtpPassive");
        }

        /// <summary>
        /// All three network operations check this first and return false with a message when the
        /// server name is null or empty.
        /// </summary>
        public bool HasServer()
        {
            return !String.IsNullOrEmpty(GetFtpServer());
        }

        public string GetScheme()
        {
            // Always returns "ftp" — used for System.Net.FtpWebRequest paths only.
            return "ftp";
        }

        // Accepts whatever host key the SSH server presents.
        static void OnHostKeyReceived(object sender, HostKeyEventArgs e)
        {
            // This handler is attached in each SFTP path before Connect.
            e.CanTrust = true;
        }

        // Uploads fileBytes to the given remote path.  If the remote path names an
        // existing directory, the filename is appended so the file ends up inside
        // that directory (useful for robust uploads where caller doesn’t know whether
        // the configured remote path is a file or a directory).
        public bool UploadFile(byte[] fileBytes, string sRemotePath, string sFilename, out string sError)
        {
            // Returns true on success. On failure it returns false and puts a readable, multi-line
            // explanation in sError; exceptions are caught rather than thrown.
            sError = "";
            if (!HasServer())
            {
                sError = "FTP upload failed: no server name is set. Enter a hostname or IP address in the FTP server property.";
                return false;
            }
            if (GetFtpProtocol() == FtpProtocol_SFTP)
            {
                string sRemoteFilePath = sRemotePath;
                try
                {
                    // A stored port of 0 or less falls back to the standard SSH port 22.
                    int nPort = GetFtpPort() > 0 ? GetFtpPort() : 22;
                    using (SftpClient sftp = new SftpClient(GetFtpServer(), nPort, GetFtpUser(), GetFtpPassword()))
                    {
                        sftp.HostKeyReceived += OnHostKeyReceived;
                        sftp.Connect();
                        try
                        {
                            // Trailing slashes are trimmed before the lookup, so "/in/" and "/in"
                            // both test the same path. If it is a directory and a filename was
                            // given, "/in/" with "report.csv" becomes "/in/report.csv".
                            if (sftp.GetAttributes(sRemotePath.TrimEnd('/')).IsDirectory
                                && !String.IsNullOrEmpty(sFilename))
                            {
                                sRemoteFilePath = sRemotePath.TrimEnd('/') + "/" + sFilename;
                            }
                        }
                        catch { }
                        using (MemoryStream ms = new MemoryStream(fileBytes))
                        {
                            sftp.UploadFile(ms, sRemoteFilePath);
                        }
                        sftp.Disconnect();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Builds the diagnostic from the path that was actually used. The parent
                    // directory is the text before the last slash: "/in/a.csv" gives "/in",
                    // "/a.csv" gives an empty string, and "a.csv" with no slash is shown as
                    // "(root)".
                    bool bIsAbsolute = sRemoteFilePath.StartsWith("/");
                    string sParentDir = sRemoteFilePath.Contains("/") ? sRemoteFilePath.Substring(0, sRemoteFilePath.LastIndexOf('/')) : "(root)";
                    sError = "SFTP upload failed: " + ex.Message
                           + "\r\n  Error type:  " + ex.GetType().Name
                           + "\r\n  Remote path: " + sRemotePath
                           + (sRemoteFilePath != sRemotePath ? " → " + sRemoteFilePath + "  (directory detected on server — filename appended)" : "")
                           + (!bIsAbsolute ? "  (relative — resolved from the SFTP user's home/working directory)" : "")
                           + "\r\n  Remote dir:  " + sParentDir + "  (must exist on the server — SFTP will not create missing directories)"
                           + "\r\n\r\n" + ex.StackTrace;
                    return false;
                }
            }
            else
            {
                try
                {
                    // Non-SFTP upload. The URI always uses the ftp scheme; encryption is
                    // controlled by EnableSsl, not by the scheme.
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(BuildUri(sRemotePath));
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.Credentials = new NetworkCredential(GetFtpUser(), GetFtpPassword());
                    // True for protocol values 1 and 2. Value 0 sends in plain FTP.
                    request.EnableSsl = GetFtpProtocol() >= FtpProtocol_FTPS_Explicit;
                    request.UsePassive = (GetFtpPassive() != 0);
                    request.UseBinary = true;
                    request.KeepAlive = false;
                    request.Timeout = 60000;
                    // The whole byte array is written to the request stream in one call. The
                    // upload is only confirmed when GetResponse returns below.
                    request.ContentLength = fileBytes.Length;
                    using (Stream rs = request.GetRequestStream())
                    {
                        rs.Write(fileBytes, 0, fileBytes.Length);
                    }
                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    {
                        // Reply codes 226 (closing data connection) and 250 (file action OK) are
                        // both treated as success. Any other status returns false with the
                        // server's description.
                        if (response.StatusCode != FtpStatusCode.ClosingData
                            && response.StatusCode != FtpStatusCode.FileActionOK)
                        {
                            sError = "FTP upload returned: " + response.StatusDescription;
                            return false;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    sError = "FTP upload failed: " + ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the whole local file into memory and passes its file name on. That way, if the
        /// remote path turns out to be a directory on an SFTP server, the file is stored inside it
        /// under the same name.
        /// </summary>
        public bool UploadFile(string sLocalPath, string sRemotePath, out string sError)
        {
            byte[] fileBytes = System.IO.File.ReadAllBytes(sLocalPath);
            return UploadFile(fileBytes, sRemotePath, Path.GetFileName(sLocalPath), out sError);
        }

        /// <summary>
        /// Passes a null filename. With SFTP, a remote directory path then produces the "is a
        /// directory" error instead of a file path being built.
        /// </summary>
        public bool DownloadFile(string sRemotePath, string sLocalPath, out string sError)
        {
            return DownloadFile(sRemotePath, sLocalPath, null, out sError);
        }

        // Downloads the remote file to sLocalPath.  If sRemotePath refers to an existing
        // directory, the filename is appended to the path so the file is found inside it.
        public bool DownloadFile(string sRemotePath, string sLocalPath, string sFilename, out string sError)
        {
            sError = "";
            if (!HasServer())
            {
                sError = "FTP download failed: no server name is set. Enter a hostname or IP address in the FTP server property.";
                return false;
            }
            // The SFTP branch mirrors UploadFile: port fallback to 22, a directory check, and the
            // same path diagnostics.
            if (GetFtpProtocol() == FtpProtocol_SFTP)
            {
                string sRemoteFilePath = sRemotePath;
                try
                {
                    int nPort = GetFtpPort() > 0 ? GetFtpPort() : 22;
                    using (SftpClient sftp = new SftpClient(GetFtpServer(), nPort, GetFtpUser(), GetFtpPassword()))
                    {
                        sftp.HostKeyReceived += OnHostKeyReceived;
                        sftp.Connect();
                        // If the remote path is a directory, append the filename
                        try
                        {
                            Renci.SshNet.Sftp.SftpFileAttributes attrs = sftp.GetAttributes(sRemotePath.TrimEnd('/'));
                            // Three outcomes: a directory with a filename gets the filename
                            // appended; a directory without a filename returns false right away
                            // with a suggested full path; a regular file keeps the original path.
                            if (attrs.IsDirectory && !String.IsNullOrEmpty(sFilename))
                            {
                                sRemoteFilePath = sRemotePath.TrimEnd('/') + "/" + sFilename;
                            }
                            else if (attrs.IsDirectory)
                            {
                                sError = "SFTP download failed: remote path is a directory, not a file."
                                       + "\r\n  Remote path: '" + sRemotePath + "'"
                                       + "\r\n  Specify a full file path, e.g.: " + sRemotePath.TrimEnd('/') + "/filename.csv";
                                // This return happens inside the using block, so the client is
                                // still disposed. It is not an exception, so the empty catch below
                                // does not intercept it.
                                return false;
                            }
                        }
                        catch { /* GetAttributes may fail for non-existent paths; let DownloadFile report it */ }
                        // The local file is created, or truncated if it exists, before the
                        // transfer starts, and the remote bytes are streamed straight into it.
                        using (FileStream fs = System.IO.File.Create(sLocalPath))
                        {
                            sftp.DownloadFile(sRemoteFilePath, fs);
                        }
                        sftp.Disconnect();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    bool bIsAbsolute = sRemoteFilePath.StartsWith("/");
                    string sParentDir = sRemoteFilePath.Contains("/") ? sRemoteFilePath.Substring(0, sRemoteFilePath.LastIndexOf('/')) : "(root)";
                    sError = "SFTP download failed: " + ex.Message
                           + "\r\n  Error type:  " + ex.GetType().Name
                           + "\r\n  Remote path: " + sRemotePath
                           + (sRemoteFilePath != sRemotePath ? " → " + sRemoteFilePath + "  (directory detected on server — filename appended)" : "")
                           + (!bIsAbsolute ? "  (relative — resolved from the SFTP user's home/working directory)" : "")
                           + "\r\n  Remote dir:  " + sParentDir + "  (the containing directory must exist on the server)"
                           + "\r\n\r\n" + ex.StackTrace;
                    return false;
                }
            }
            else
            {
                try
                {
                    // Non-SFTP download. The response stream is copied into the local file, and
                    // the three usings close the response, the stream and the file in reverse
                    // order.
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(BuildUri(sRemotePath));
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new NetworkCredential(GetFtpUser(), GetFtpPassword());
                    request.EnableSsl = GetFtpProtocol() >= FtpProtocol_FTPS_Explicit;
                    request.UsePassive = (GetFtpPassive() != 0);
                    request.UseBinary = true;
                    request.KeepAlive = false;
                    request.Timeout = 60000;
                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    using (Stream responseStream = response.GetResponseStream())
                    using (FileStream fs = System.IO.File.Create(sLocalPath))
                    {
                        responseStream.CopyTo(fs);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    sError = "FTP download failed: " + ex.Message;
                    return false;
                }
            }
        }

        // ── Connection test ───────────────────────────────────────────────────

        public bool TestConnection(out string sError)
        {
            // Checks only that the server can be reached and will log in. No file is transferred.
            sError = "";
            if (!HasServer())
            {
                sError = "FTP connection failed: no server name is set. Enter a hostname or IP address in the FTP server property.";
                return false;
            }
            if (GetFtpProtocol() == FtpProtocol_SFTP)
            {
                try
                {
                    // For SFTP, a successful connect is enough; the connection is closed again
                    // right away.
                    int nPort = GetFtpPort() > 0 ? GetFtpPort() : 22;
                    using (SftpClient sftp = new SftpClient(GetFtpServer(), nPort, GetFtpUser(), GetFtpPassword()))
                    {
                        sftp.HostKeyReceived += OnHostKeyReceived;
                        sftp.Connect();
                        sftp.Disconnect();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    sError = "SFTP connection failed: " + ex.Message;
                    return false;
                }
            }
            else
            {
                try
                {
                    // For FTP and FTPS, sends PWD against the root URI with a shorter 15-second
                    // timeout. Success needs reply 257, the code a server returns for a
                    // working-directory query.
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(BuildUri("/"));
                    request.Method = WebRequestMethods.Ftp.PrintWorkingDirectory;
                    request.Credentials = new NetworkCredential(GetFtpUser(), GetFtpPassword());
                    request.EnableSsl = GetFtpProtocol() >= FtpProtocol_FTPS_Explicit;
                    request.UsePassive = (GetFtpPassive() != 0);
                    request.UseBinary = true;
                    request.KeepAlive = false;
                    request.Timeout = 15000;
                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode != FtpStatusCode.PathnameCreated)
                        {
                            sError = "FTP test returned: " + response.StatusDescription;
                            return false;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // On failure, lists which of server, user and password are empty, followed by
                    // the current settings. The password is shown only as "(set)" or "(empty)",
                    // never as its value.
                    bool bServerEmpty = String.IsNullOrEmpty(GetFtpServer());
                    bool bUserEmpty   = String.IsNullOrEmpty(GetFtpUser());
                    bool bPassEmpty   = String.IsNullOrEmpty(GetFtpPassword());
                    sError = "FTP connection failed: " + ex.Message
                        + "\r\n\r\n"
                        + (bServerEmpty ? "It looks like your Ftp Server is empty\r\n" : "") +
                          (bUserEmpty   ? "It looks like your Ftp User is empty\r\n"   : "") +
                          (bPassEmpty   ? "It looks like your Ftp Password is empty\r\n" : "") +
                        "Check these connection properties:\r\n"
                        + "  FTP server  — " + GetFtpServer() + "\r\n"
                        + "  Port        — " + GetFtpPort() + "  (21 = FTP/FTPS-Explicit, 22 = SFTP, 990 = FTPS-Implicit)\r\n"
                        + "  Protocol    — " + GetProtocolAsText() + "  (must match what the server requires)\r\n"
                        + "  Passive mode — " + (GetFtpPassive() != 0 ? "Yes" : "No") + "  (try toggling if firewalled)\r\n"
                        + "  Username    — " + GetFtpUser() + "\r\n"
                        + "  Password    — " + (String.IsNullOrEmpty(GetFtpPassword()) ? "(empty)" : "(set)");
                    return false;
                }
            }
        }

        private string BuildUri(string sRemotePath)
        {
            string sServer = GetFtpServer().TrimEnd('/');
            int nPort = GetFtpPort();
            string sPath = sRemotePath.TrimStart('/');
            if (nPort <= 0)
                return GetScheme() + "://" + sServer + "/" + sPath;
            return string.Format("{0}://{1}:{2}/{3}", GetScheme(), sServer, nPort, sPath);
        }

        // ── Protocol choice ───────────────────────────────────────────────────

        public static Dictionary<string, string> GetProtocolDbValueTranslation()
        {
            // Maps display text to the stored protocol codes, written as strings. The values must
            // match the FtpProtocol_ constants above.
            return new Dictionary<string, string>
            {
                { "SFTP",          "3" },
                { "FTP",           "0" },
                { "FTPS-Explicit", "1" },
                { "FTPS-Implicit", "2" },
            };
        }

        /// <summary>
        /// Turns each protocol mapping into a TreeListItem of display text and stored value, for
        /// use by the property-grid combo box.
        /// </summary>
        public static TypeConverter.StandardValuesCollection GetProtocolChoices()
        {
            Dictionary<string, string> dictTranslation = GetProtocolDbValueTranslation();
            ArrayList list = new ArrayList();
            foreach (string sKey in dictTranslation.Keys)
            {
                list.Add(new TreeListItem(sKey, dictTranslation[sKey]));
            }
            return new TypeConverter.StandardValuesCollection(list);
        }

        /// <summary>
        /// Converts the stored FtpProtocol code back into its display text by looking it up among
        /// the same choices that the combo box offers.
        /// </summary>
        public string GetProtocolAsText()
        {
            return GetItemChoiceAsText(GetProtocolChoices(), "FtpProtocol", "FTP");
        }

        /// <summary>
        /// A null value is ignored. A TreeListItem supplies its Value, and a string is stored as it
        /// is. Any other type writes back the current value, so nothing changes.
        /// </summary>
        public void SetProtocol(object obj)
        {
            if (obj == null)
                return;
            string sValue = GetValue("FtpProtocol");
            if (obj is TreeListItem)
                sValue = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sValue = (string)obj;
            SetValue("FtpProtocol", sValue);
        }

        /// <summary>
        /// Returns an empty list when no record is loaded. Otherwise it returns one root submenu,
        /// followed by the base class's items after a separator if the base returns any. The menu
        /// texts "Rename", "Duplicate" and "Test connection" must match the case labels in
        /// PerformMenuItem.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> list = new List<MenuCmdItem>();
            if (!HasRecord())
                return list;

            MenuCmdItem mnuRoot = new MenuCmdItem("Ftp Connections: " + GetName(), Images.EXPORT);
            mnuRoot.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            mnuRoot.Items.Add(new MenuCmdItem("New FTP connection", Images.ADD, this, typeof(FtpConnectionsSet)));
            // The Rename and Duplicate items carry prompts pre-filled with the current name.
            // PerformMenuItem reads the entered value back from MenuCmdItem.Prompt.
            mnuRoot.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this,
                Prompt.PromptForValue("Rename FTP Connection", "Enter a new name to proceed.", GetName(), false)));
            // Delete requires the double-verification prompt; the actual delete is left to the
            // base class's PerformMenuItem.
            mnuRoot.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification(
                "Delete FTP Connection",
                string.Format("Are you sure you want to delete the FTP connection?" + "\r\n    " + "{0}" + "\r\n\r\n" + "This cannot be undone.\r\n\r\nDo you wish to proceed?", new object[]
                {
                    GetName()
                }), Prompt.sDoubleVerifyYES)));
            mnuRoot.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
                Prompt.PromptForValue("Duplicate FTP Connection", "Are you sure you want to duplicate this FTP connection?" + "\r\n" + "Enter a new name to proceed.", GetName() + " - Copy", false)));
            mnuRoot.Items.Add(new MenuCmdItem("-", ""));
            mnuRoot.Items.Add(new MenuCmdItem("Test connection", null, SelectedRecordset, this));
            list.Add(mnuRoot);

            List<MenuCmdItem> children = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (children != null && children.Count > 0)
            {
                list.Add(new MenuCmdItem("-", ""));
                list.AddRange(children);
            }
            return list;
        }

        /// <summary>
        /// With no record selected, the only action offered is creating a new connection.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>
            {
                new MenuCmdItem("New FTP connection", Images.ADD, this, typeof(FtpConnectionsSet))
            };
        }

        /// <summary>
        /// sNewRecordId starts as the current GUID. Duplicate replaces it with the new record's
        /// GUID, or "" if duplication fails. Texts that are not handled here go to the base class.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();
            switch (sMenuText)
            {
                case "Duplicate":
                    {
                        string sOldName = GetName();
                        string sNewName = sOldName;
                        // The prompt value is used only if something non-empty was entered.
                        // Otherwise the old name is kept, which makes RenameAndUpdate return
                        // without changes, while Duplicate still makes a copy with a unique form
                        // of the old name.
                        if (MenuCmdItem != null && MenuCmdItem.Prompt != null
                            && MenuCmdItem.Prompt.bValueEntered
                            && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                            sNewName = MenuCmdItem.Prompt.sValue;
                        sNewRecordId = Duplicate(sNewName);
                    }
                    break;
                case "Rename":
                    {
                        string sOldName = GetName();
                        string sNewName = sOldName;
                        if (MenuCmdItem != null && MenuCmdItem.Prompt != null
                            && MenuCmdItem.Prompt.bValueEntered
                            && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                            sNewName = MenuCmdItem.Prompt.sValue;
                        RenameAndUpdate(sNewName);
                    }
                    break;
                case "Test connection":
                    {
                        string sError;
                        string sDetail = TestConnection(out sError) ? "Connection successful." : sError;
                        // The test result, either the success text or the full sError diagnostic,
                        // is sent back by replacing the item's prompt with an OK dialog.
                        MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Test FTP Connection", sDetail);
                    }
                    break;
                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        /// <summary>
        /// FtpPassword is removed, so the password can never appear as a grid column.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> columns = CreateGridColumnsFromPropertyDescriptors();
            RemoveGridColumnByDbName(columns, "FtpPassword");
            return columns;
        }

        /// <summary>
        /// Adds the five listed columns, in this order, to the base defaults. Each one is looked up
        /// in AllGridColumns by its qualified database column name.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "FtpConnections.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "FtpConnections.FtpServer");
            FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "FtpConnections.FtpPort");
            FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "FtpConnections.FtpProtocol");
            FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "FtpConnections.Active");
            return columns;
        }

        /// <summary>
        /// "FtpProtocol_Property" is not a table column; it is turned into a TreeListItem so the
        /// combo box can show text while holding the code. The password always reads as "" here, so
        /// the property grid never shows the stored value.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "FtpProtocol_Property":
                    return new TreeListItem(GetProtocolAsText(), GetValue("FtpProtocol"));
                case "FtpPassword":
                    return "";
            }
            return GetObjectValue(sDbColumn);
        }

        /// <summary>
        /// Writes to the virtual protocol column go through SetProtocol so the integer code is
        /// stored. Every other column is written directly.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            if (sDbColumn == "FtpProtocol_Property")
            {
                SetProtocol(obj);
                return;
            }
            SetObjectValue(sDbColumn, obj);
        }

        /// <summary>
        /// Every property, including the password, can be edited in the grid.
        /// </summary>
        public override bool GetPropertyReadOnly(string sDbColumn)
        {
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            if (sDbColumn == "FtpProtocol_Property")
                return GetProtocolChoices();

            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Adds the base descriptors, then a "Connection" category ordered 1 to 7 and a
        /// "Credentials" category ordered 1 to 2.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> list = base.GetPropertyDescriptors();

            list.Add(new RecordsetPropertyDescriptor(this, "Name", "Name",
                new Attribute[] {
                    new CategorySorterAttribute("Connection", 1, 2),
                    new DescriptionAttribute("Display name for this FTP connection"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(1)
                }));
            list.Add(new RecordsetPropertyDescriptor(this, "FTP server", "FtpServer",
                new Attribute[] {
                    new CategorySorterAttribute("Connection", 1, 2),
                    new DescriptionAttribute("Hostname or IP address of the FTP server"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(2)
                }));
            list.Add(new RecordsetPropertyDescriptor(this, "Port", "FtpPort",
                new Attribute[] {
                    new CategorySorterAttribute("Connection", 1, 2),
                    new DescriptionAttribute("Port number; 0 uses the protocol default (21 for FTP/FTPS-Explicit, 22 for SFTP, 990 for FTPS-Implicit)"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(3)
                }));
            // Bound to the virtual "FtpProtocol_Property" column rather than to FtpProtocol, so
            // that reads and writes pass through GetPropertyObjectValue and
            // SetPropertyObjectValue.
            list.Add(new RecordsetPropertyDescriptor(this, "Protocol", "FtpProtocol_Property",
                new Attribute[] {
                    new CategorySorterAttribute("Connection", 1, 2),
                    new DescriptionAttribute("FTP / FTPS-Explicit / FTPS-Implicit"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(4)
                }));
            // Stored as an integer but shown as a bool through YesNoConverter. The transfer code
            // treats any non-zero value as passive.
            list.Add(new RecordsetPropertyDescriptor(this, "Passive mode", "FtpPassive",
                new Attribute[] {
                    new CategorySorterAttribute("Connection", 1, 2),
                    new DescriptionAttribute("Yes = passive mode (default); No = active mode"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(5),
                    new ColumnValueTypeAttribute(typeof(bool)),
                    new TypeConverterAttribute(typeof(YesNoConverter))
                }));
            list.Add(new RecordsetPropertyDescriptor(this, "Description", "Description",
                new Attribute[] {
                    new CategorySorterAttribute("Connection", 1, 2),
                    new DescriptionAttribute("Notes about this FTP connection"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(6)
                }));
            list.Add(new RecordsetPropertyDescriptor(this, "Active", "Active",
                new Attribute[] {
                    new CategorySorterAttribute("Connection", 1, 2),
                    new DescriptionAttribute("Whether this FTP connection is enabled"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(7),
                    new ColumnValueTypeAttribute(typeof(bool)),
                    new TypeConverterAttribute(typeof(YesNoConverter))
                }));
            list.Add(new RecordsetPropertyDescriptor(this, "Username", "FtpUser",
                new Attribute[] {
                    new CategorySorterAttribute("Credentials", 2, 2),
                    new DescriptionAttribute("Username for FTP authentication"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(1)
                }));
            // PasswordPropertyTextAttribute makes the grid mask what is typed into this field.
            list.Add(new RecordsetPropertyDescriptor(this, "Password", "FtpPassword",
                new Attribute[] {
                    new CategorySorterAttribute("Credentials", 2, 2),
                    new DescriptionAttribute("Password for FTP authentication"),
                    new BrowsableAttribute(true),
                    new PasswordPropertyTextAttribute(true),
                    new PropertyOrderAttribute(2)
                }));

            return list;
        }
    }
}
