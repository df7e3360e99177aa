/*
 * Maps a database table of uploaded files onto a data set. Each row holds raw bytes plus name,
 * type, size, folder and uploader, and the constructor sets up a single OLE DB adapter to load,
 * insert, update and delete them. CreateNewFileLibraryItem validates the type and bytes, creates
 * the record, fills its columns and saves, in that order. The byte accessors work on the first
 * loaded row. Query helpers swap the adapter's select command and then trim rows by per-user
 * visibility, which grid preparation also applies to admins. The remaining overrides build preview
 * images, the record menu and its actions, a grid grouped by file type, and property-grid columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.ComponentModel;

namespace cysafen
{
    /// <summary>
    /// A generic uploaded-file record. Stores a single binary attachment along with its
    /// descriptive metadata (file name, file type, size, folder, created-by-user). The
    /// FileType column identifies which feature consumes the file -
    /// e.g. "InvoiceRtfTemplate" for invoice templates.
    /// </summary>
    public class FileLibrarySet : BaseDataSet
    {
        /// <summary>
        /// Column names shared by the SQL parameter lists, the accessors, the grid code and the
        /// property descriptors; each must match a real column of the FileLibrary table.
        /// </summary>
        public const string COL_DESCRIPTION = "Description";
        public const string COL_ACTIVE = "Active";
        public const string COL_FILENAME = "FileName";
        public const string COL_FILETYPE = "FileType";
        public const string COL_BINARYOBJECT = "BinaryObject";
        public const string COL_FILESIZEBYTES = "FileSizeBytes";
        public const string COL_FOLDER = "Folder";
        public const string COL_CREATEDBYUSERID = "CreatedByUserID";

        /// <summary>
        /// The commands built here use positional "?" placeholders, so OLE DB binds parameters in
        /// the order they are added, not by name. Every Parameters.Add sequence below must follow
        /// its SQL column order exactly.
        /// </summary>
        public FileLibrarySet( GlobalVars gv ) : base( gv )
        {
            sDbTable = "FileLibrary";
            sDbNameColumn = "Name";
            sImageName = Images.DOCUMENT_ENABLED; // arbitrarily assign

            sDisplayName = "File";
            sDisplayDesc = "Uploaded files usable by other features (e.g. custom document templates)";

            // connect to table  
            SelectCommand = new OleDbCommand("SELECT * FROM FileLibrary ORDER BY [Name]", Connection);
            // A 30-second timeout applies to the default full-table select; QueryByFileType later
            // builds its own command without this setting.
            SelectCommand.CommandTimeout = 30;

            // Create Update Command
            DataAdapter.SelectCommand = SelectCommand;
            // Eleven SET placeholders come first and the WHERE placeholder comes last, which is
            // why the GUID parameter is added after all the column parameters.
            UpdateCommand = new OleDbCommand("UPDATE FileLibrary SET Created = ?, Modified = ?, Name = ?, " +
                                                                "Description = ?, Active = ?, FileName = ?, FileType = ?, " +
                                                                "BinaryObject = ?, FileSizeBytes = ?, Folder = ?, CreatedByUserID = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_DESCRIPTION, OleDbType.VarWChar, 255, FileLibrarySet.COL_DESCRIPTION));
            UpdateCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_ACTIVE, OleDbType.Integer, 4, FileLibrarySet.COL_ACTIVE));
            UpdateCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_FILENAME, OleDbType.VarWChar, 255, FileLibrarySet.COL_FILENAME));
            UpdateCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_FILETYPE, OleDbType.VarWChar, 255, FileLibrarySet.COL_FILETYPE));
            // The binary column is the only parameter given size 0, while text columns use 255 and
            // integer and timestamp columns use their fixed widths.
            UpdateCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_BINARYOBJECT, OleDbType.LongVarBinary, 0, FileLibrarySet.COL_BINARYOBJECT));
            UpdateCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_FILESIZEBYTES, OleDbType.Integer, 4, FileLibrarySet.COL_FILESIZEBYTES));
            UpdateCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_FOLDER, OleDbType.VarWChar, 255, FileLibrarySet.COL_FOLDER));
            UpdateCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_CREATEDBYUSERID, OleDbType.VarWChar, 255, FileLibrarySet.COL_CREATEDBYUSERID));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Create Insert Command
            InsertCommand = new OleDbCommand("INSERT INTO FileLibrary ([GUID],[Created],[Modified],[Name],[Description]," +
                                                                "[Active],[FileName],[FileType],[BinaryObject],[FileSizeBytes],[Folder],[CreatedByUserID]) " +
                                                                "VALUES (?,?,?,?,?,?,?,?,?,?,?,?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_DESCRIPTION, OleDbType.VarWChar, 255, FileLibrarySet.COL_DESCRIPTION));
            InsertCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_ACTIVE, OleDbType.Integer, 4, FileLibrarySet.COL_ACTIVE));
            InsertCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_FILENAME, OleDbType.VarWChar, 255, FileLibrarySet.COL_FILENAME));
            InsertCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_FILETYPE, OleDbType.VarWChar, 255, FileLibrarySet.COL_FILETYPE));
            InsertCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_BINARYOBJECT, OleDbType.LongVarBinary, 0, FileLibrarySet.COL_BINARYOBJECT));
            InsertCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_FILESIZEBYTES, OleDbType.Integer, 4, FileLibrarySet.COL_FILESIZEBYTES));
            InsertCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_FOLDER, OleDbType.VarWChar, 255, FileLibrarySet.COL_FOLDER));
            InsertCommand.Parameters.Add(new OleDbParameter(FileLibrarySet.COL_CREATEDBYUSERID, OleDbType.VarWChar, 255, FileLibrarySet.COL_CREATEDBYUSERID));

            // Deletion is keyed on GUID alone, so one row is removed per deleted DataRow.
            DeleteCommand = new OleDbCommand("DELETE FROM FileLibrary WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // The adapter gets its commands only after their parameter lists are complete;
            // QueryByFileType later replaces just the select command.
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// The new instance shares this set's GlobalVars and so uses the same connection settings
        /// and logged-in user.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new FileLibrarySet( GlobalVars );
        }

        /// <summary>
        /// Defaults make a fresh record active with an empty description and a zero size. A record
        /// saved without calling the setters then shows "0 bytes" in GetFileSizeDisplayText and
        /// passes the "Active &lt;&gt; 0" filter in QueryByFileType.
        /// </summary>
        public override void InitRowEnd( ref DataRow NewRow )
        {
            // assign default value for any columns not already assigned
            NewRow[COL_ACTIVE] = "1";
            NewRow[COL_DESCRIPTION] = "";
            NewRow[COL_FILESIZEBYTES] = "0";
        }

        #region member variable get/set
        public string GetDescription()
        {
            return GetValue(COL_DESCRIPTION);
        }
        public void SetDescription(string s)
        {
            SetValue(COL_DESCRIPTION, s);
        }

        public bool GetActive()
        {
            return GetValueAsBool(COL_ACTIVE);
        }
        /// <summary>
        /// A bool is stored as is; any other object, such as a grid string, goes through
        /// Globals.StringToBool first.
        /// </summary>
        public void SetActive(Object obj)
        {
            SetValue(COL_ACTIVE, (obj is bool) ? (bool)obj : Globals.StringToBool(obj));
        }

        public string GetFileName()
        {
            return GetValue(COL_FILENAME);
        }
        public void SetFileName(string s)
        {
            SetValue(COL_FILENAME, s);
        }

        public string GetFileType()
        {
            return GetValue(COL_FILETYPE);
        }
        public void SetFileType(string s)
        {
            SetValue(COL_FILETYPE, s);
        }

        /// <summary>
        /// The size travels to the database as a 4-byte Integer parameter but is read back through
        /// GetValueAsLong.
        /// </summary>
        public long GetFileSizeBytes()
        {
            return GetValueAsLong(COL_FILESIZEBYTES);
        }
        public void SetFileSizeBytes(long n)
        {
            SetValue(COL_FILESIZEBYTES, n);
        }

        public string GetCreatedByUserId()
        {
            return GetValue(COL_CREATEDBYUSERID);
        }
        public void SetCreatedByUserId(string s)
        {
            SetValue(COL_CREATEDBYUSERID, s);
        }

        // return the binary object
        public byte[] GetBinaryObject()
        {
            // Returns an empty array, never null, when no table or row is loaded or the column is
            // null or DBNull, so callers can check Length directly. Only the first row is read.
            DataTable dt = Tables[sDbTable];
            if (dt == null || dt.Rows.Count == 0)
                return new byte[0];
            Object obj = dt.Rows[0][COL_BINARYOBJECT];
            if (obj == null || obj is DBNull)
                return new byte[0];
            return (byte[])obj;
        }

        /// <summary>
        /// Does nothing when no row is loaded, so a record must exist first;
        /// CreateNewFileLibraryItem calls CreateRecord before this.
        /// </summary>
        public void SetBinaryObject(byte[] BinaryData)
        {
            DataTable dt = Tables[sDbTable];
            if (dt == null || dt.Rows.Count == 0)
                return;
            dt.Rows[0][COL_BINARYOBJECT] = BinaryData;
        }

        /// <summary>
        /// Returns a friendly display string for the size of this file -
        /// "x bytes", "x.x KB", or "x.x MB".
        /// </summary>
        public string GetFileSizeDisplayText()
        {
            // Thresholds use strict less-than in binary units. For example, 1023 gives "1023
            // bytes", 1024 gives "1.0 KB", 1536 gives "1.5 KB" and 5242880 gives "5.0 MB". The
            // "0.0" format keeps one decimal in the current culture.
            long n = GetFileSizeBytes();
            if (n < 1024)
                return n.ToString() + " bytes";
            else if (n < 1024 * 1024)
                return ((double)n / 1024.0).ToString("0.0") + " KB";
            else
                return ((double)n / (1024.0 * 1024.0)).ToString("0.0") + " MB";
        }

        /// <summary>
        /// Returns a preview image for this file.
        /// 
        /// Image files (PNG, BMP) are returned scaled down to fit the given
        /// bounds if necessary. RTF files are rendered by SimpleRtfParser.
        /// Anything else gets a placeholder image.
        /// 
        /// The caller owns the returned image and is responsible for disposing it.
        /// </summary>
        public Image GetPreviewImage(int nMaxWidth, int nMaxHeight)
        {
            // With no loaded row the bytes are empty, so the static overload returns the
            // missing-document placeholder.
            return GetPreviewImage(GetBinaryObject(), nMaxWidth, nMaxHeight);
        }

        // Static entry point (no record instance required) for callers that already have
        // the raw bytes in hand.
        public static Image GetPreviewImage( byte[] BinaryData, int nMaxWidth, int nMaxHeight )
        {
            // Checks run in this order: empty data, then the PNG or BMP header, then RTF, then the
            // generic placeholder. Each step that fails drops through to the next, so the method
            // never returns null.
            if (BinaryData == null || BinaryData.Length == 0)
                return GetFallbackPreviewImage(Images.DOCUMENT_MISSING);

            if (LooksLikePng(BinaryData) || LooksLikeBmp(BinaryData))
            {
                // A valid header with a corrupt body makes Image.FromStream throw. The catch lets
                // such data fall through to the RTF test and then the placeholder. Scaling happens
                // inside the using blocks because GDI+ needs the stream open while the decoded
                // image is in use; the decoded original is disposed on exit, and the image from
                // ScaleToFit is what the caller receives.
                try
                {
                    using (MemoryStream ms = new MemoryStream(BinaryData))
                    using (Image img = Image.FromStream(ms))
                    {
                        return ScaleToFit(img, nMaxWidth, nMaxHeight);
                    }
                }
                catch
                {
                    // fall through to placeholder
                }
            }

            if (SimpleRtfParser.LooksLikeRtf(BinaryData))
            {
                string sError;
                // The parser's error text is discarded; a null result simply falls through to the
                // generic placeholder.
                Image rendered = SimpleRtfParser.GetPreviewImage(BinaryData, nMaxWidth, nMaxHeight, out sError);
                if (rendered != null)
                    return rendered;
            }

            return GetFallbackPreviewImage(Images.DOCUMENT_ENABLED);
        }

        // Returns a fresh copy of an Images resource so the caller can dispose it
        // without affecting the shared resource bitmap.
        private static Image GetFallbackPreviewImage(string sImageName)
        {
            // Tries the 256-pixel variant first, then the default-size image, and finally a blank
            // 16x16 bitmap. new Bitmap(source) copies the pixels, so the caller may dispose the
            // result without touching the shared resource.
            Image source = Images.GetImageByPreferredSizeStatic(sImageName, 256);
            if (source == null)
                source = Images.GetImageStatic(sImageName);
            if (source == null)
                return new Bitmap(16, 16);
            return new Bitmap(source);
        }

        private static bool LooksLikePng( byte[] BinaryData )
        {
            // Compares the first eight bytes against a fixed signature table; data shorter than
            // the table is rejected before any indexing.
            byte[] png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (BinaryData.Length < png.Length)
                return false;
            for (int i = 0; i < png.Length; i++)
                if (BinaryData[i] != png[i])
                    return false;
            return true;
        }

        private static bool LooksLikeBmp( byte[] BinaryData )
        {
            // The length test short-circuits, so a one-byte array never reaches BinaryData[1].
            return BinaryData.Length >= 2 && BinaryData[0] == (byte)'B' && BinaryData[1] == (byte)'M';
        }

        private static Image ScaleToFit( Image OriginalImage, int nMaxWidth, int nMaxHeight )
        {
            // The smaller of the two ratios keeps the aspect ratio. For example, 800x600 into
            // 200x200 gives min(0.25, 0.333) = 0.25 and so 200x150. A 100x50 image into 200x200
            // gives 2.0, which is clamped to 1.0, leaving 100x50.
            double dScale = Math.Min((double)nMaxWidth / OriginalImage.Width, (double)nMaxHeight / OriginalImage.Height);
            dScale = Math.Min(dScale, 1.0); // never upscale
            // The int cast truncates, and Max(1, ...) stops a side from reaching zero. For
            // example, 1000x2 into 100x100 scales by 0.1 to 100x0.2, which becomes 100x1; a zero
            // bound likewise yields 1x1.
            int nNewWidth = Math.Max(1, (int)(OriginalImage.Width * dScale));
            int nNewHeight = Math.Max(1, (int)(OriginalImage.Height * dScale));
            return ImageProcessor.ResizeImageBySize(OriginalImage, nNewWidth, nNewHeight);
        }

        /// <summary>
        /// Validates candidate file content before it's stored.
        /// 
        /// Any non-empty content is accepted; invoice templates
        /// (FileType "InvoiceRtfTemplate") must also pass the invoice RTF template check.
        /// </summary>
        public static bool Validate(string sFileType, byte[] BinaryData, out string sError)
        {
            // sError starts empty because an out parameter must be assigned on every path. The
            // FileType test is exact and case-sensitive, so any other spelling gets only the
            // non-empty check.
            sError = "";
            if (BinaryData == null || BinaryData.Length == 0)
            {
                sError = "No file data was supplied.";
                return false;
            }
            if (sFileType == "InvoiceRtfTemplate")
                return InvoiceSet.IsValidRtfTemplateContent(BinaryData, out sError);

            return true;
        }

        // Display label for a file's FileType column
        public static string GetFileTypeDisplayName(string sFileType)
        {
            // A null type reaches the default branch just as "" does, and both are labelled
            // "Uncategorized".
            switch (sFileType)
            {
                case "InvoiceRtfTemplate":  return "Invoice Templates";
                default:
                    return string.IsNullOrEmpty(sFileType)
                        ? "Uncategorized"
                        : sFileType; // unrecognized type - still show it rather than hiding a record entirely
            }
        }
        /// <summary>
        /// Creates a new file-library record. Returns the new record's GUID on success, "" on failure
        /// with sError describing why.
        /// </summary>
        public string CreateNewFileLibraryItem(string sName, string sFileName, string sFileType, byte[] BinaryData, out string sError)
        {
            // The FileType check comes before Validate because Validate alone accepts an empty
            // type. Each failure returns "" with sError set and leaves no record behind.
            sError = "";
            if (string.IsNullOrEmpty(sFileType))
            {
                sError = "FileType was not supplied.";
                return "";
            }
            // Validate overwrites sError, so its message is the one returned on failure.
            if (!Validate(sFileType, BinaryData, out sError))
                return "";

            // The record must exist before the setters run, since SetBinaryObject ignores calls
            // when no row is loaded.
            string sNewGuid = CreateRecord();
            if (string.IsNullOrEmpty(sNewGuid))
            {
                sError = "Unable to create a new FileLibrary record.";
                return "";
            }
            // An empty or null display name falls back to the file name. For example, sName ""
            // with sFileName "inv.rtf" stores the name "inv.rtf".
            SetValue(sDbNameColumn, string.IsNullOrEmpty(sName) ? sFileName : sName);
            SetFileName(sFileName);
            SetFileType(sFileType);
            // BinaryData is known to be non-empty here because Validate rejected null and
            // zero-length input.
            SetFileSizeBytes(BinaryData.Length);
            SetCreatedByUserId(GlobalVars.UserLogin.sUserId);
            SetBinaryObject(BinaryData);
            Update();
            return sNewGuid;
        }

        /// <summary>
        /// Queries all active rows of this table whose FileType matches sFileType, ordered by
        /// Name. Returns the count of matching rows.
        /// </summary>
        public int QueryByFileType(string sFileType)
        {
            // The type is bound as a parameter. "Active <> 0" keeps any non-zero value, so the
            // default "1" qualifies.
            string sWhere = COL_FILETYPE + " = ?";
            sWhere += " AND Active <> 0";
            // This replaces the adapter's select command on this instance for good, so any later
            // fill through the same adapter uses this filtered query, not the constructor's
            // full-table select.
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY [Name]", Connection);
            SelectCommand.Parameters.Add(new OleDbParameter(COL_FILETYPE, OleDbType.VarWChar, 255)).Value = sFileType.Replace("'", "'");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable dt = Tables[sDbTable];
            // Returns 0 rather than throwing when the fill produced no table under sDbTable.
            return dt != null ? dt.Rows.Count : 0;
        }

        /// <summary>
        /// Same as QueryByFileType, but also removes every record not available to
        /// sCheckUserID under UserSet.IsObjectAvailableToUser. A record whose GUID
        /// equals sAlwaysIncludeGuid is always kept ("" disables this).
        /// Returns the count of remaining rows.
        /// </summary>
        public int QueryByFileTypeVisibleToUser( string sFileType, string sCheckUserID, string sAlwaysIncludeGuid = "" )
        {
            // The count from the query is discarded; the result is the row count left after the
            // visibility filter.
            QueryByFileType(sFileType);
            return RemoveRowsNotVisibleToUser(sCheckUserID, sAlwaysIncludeGuid);
        }

        /// <summary>
        /// Falls back to Tables[0] when no table is named after sDbTable. A table without a GUID
        /// column is left as it is, and 0 is returned.
        /// </summary>
        private int RemoveRowsNotVisibleToUser( string sCheckUserID, string sAlwaysIncludeGuid = "" )
        {
            if (Tables == null || Tables.Count == 0)
                return 0;
            DataTable dt = Tables[sDbTable] ?? Tables[0];
            if (dt == null || !dt.Columns.Contains("GUID"))
                return 0;
            UserSet userSet = GetGlobalUserSet(false);
            for (int i = dt.Rows.Count - 1; i >= 0; i--) // backwards so removing rows doesn't skip any
            {
                string guid = dt.Rows[i]["GUID"].ToString();
                // The exempt GUID is compared without regard to case and is skipped when empty, so
                // a blank value exempts nothing.
                if (!string.IsNullOrEmpty(sAlwaysIncludeGuid) && string.Equals(guid, sAlwaysIncludeGuid, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!userSet.IsObjectAvailableToUser(guid, sCheckUserID))
                    dt.Rows[i].Delete();
            }
            // AcceptChanges drops the deleted rows from the table and clears their pending state.
            // They vanish from the in-memory view only, so a later adapter update issues no DELETE
            // for them.
            dt.AcceptChanges();
            return dt.Rows.Count;
        }

        // Non-admins get an empty grid; for an admin the grid keeps only
        // the records available to that user.
        public override void PrepareGridDataTable( RecordsetGridDisplayOptions DisplayOptions )
        {
            // A missing login counts as non-admin. The rows are cleared and then accepted so the
            // grid shows nothing and no pending changes remain.
            if (GlobalVars == null || GlobalVars.UserLogin == null || !GlobalVars.UserLogin.bAdmin)
            {
                if (Tables != null && Tables.Count > 0)
                {
                    Tables[0].Rows.Clear();
                    Tables[0].AcceptChanges();
                }
            }
            else
            {
                // Admins still see only the records available to their own user ID.
                RemoveRowsNotVisibleToUser(GlobalVars.UserLogin.sUserId);
            }
            base.PrepareGridDataTable(DisplayOptions);
        }

        // The record's GUID is what OrgObjectSet's "ObjectID" column references.
        public bool IsAvailableToUser( string sCheckUserID )
        {
            // Loads this record's OrgObject assignments and passes them to the three-argument
            // availability check, unlike RemoveRowsNotVisibleToUser, which calls the two-argument
            // form per row.
            OrgObjectSet orgObjSet = new OrgObjectSet(GlobalVars);
            List<string> lObjAssignments;
            orgObjSet.QueryObjectAssignments(GetGUID(), out lObjAssignments);
            return GetGlobalUserSet(false).IsObjectAvailableToUser(GetGUID(), sCheckUserID, lObjAssignments);
        }

        /// <summary>
        /// The record's uploader (CreatedByUserID) or an admin can always rename or
        /// delete a file. Anyone else can do so only while the file has no
        /// user assignments.
        /// </summary>
        public bool CanUserModify( string sCheckUserID )
        {
            // Checks run in order: an exact, case-sensitive match with the uploader ID, then the
            // admin flag of the logged-in user (not of sCheckUserID), then an assignment lookup. A
            // null assignment list counts as having no assignments.
            if (GetCreatedByUserId() == sCheckUserID)
                return true;
            if (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin)
                return true;
            OrgObjectSet orgObjSet = new OrgObjectSet(GlobalVars);
            List<string> lObjAssignments;
            orgObjSet.QueryObjectAssignments(GetGUID(), out lObjAssignments);
            return lObjAssignments == null || lObjAssignments.Count == 0;
        }

        /// <summary>
        /// Also removes this record's OrgObject visibility assignments
        /// (OrgObject "ObjectID" is this file's GUID) before the base deletion runs.
        /// </summary>
        public override void DeleteRecordAndDependents()
        {
            // Assignments are removed first, keyed on ObjectID equal to this file's GUID. The step
            // is skipped when no GUID is loaded, and the base deletion runs in either case.
            string sFileId = GetGUID();
            if (!string.IsNullOrEmpty(sFileId))
                new OrgObjectSet(GlobalVars).DeleteAllRecordsById("ObjectID", sFileId);
            base.DeleteRecordAndDependents();
        }

        /// <summary>
        /// Renames the CURRENT record to a unique form of sNewName and saves it.
        /// </summary>
        public void RenameAndUpdate( string sNewName )
        {
            // if equal (ignoring case) to the current name, do nothing
            string sCurrentName = GetName();
            // The comparison ignores case. Renaming "Invoice" to "INVOICE" therefore does nothing,
            // and two empty names also count as equal.
            if (String.Compare(sCurrentName, sNewName, true) == 0)
                return;
            // an empty name falls back to a copy of the current name
            if (string.IsNullOrEmpty(sNewName))
                sNewName = sCurrentName + " - copy";
            // For example, an empty new name on a record called "Invoice" becomes "Invoice -
            // copy", which a separate FileLibrarySet instance then makes unique before it is
            // stored.
            string sUniqueName = new FileLibrarySet(GlobalVars).QueryUniqueName(sNewName);
            SetValue(sDbNameColumn, sUniqueName);
            Update();
        }

        /// <summary>
        /// Copies the CURRENT record into a brand new record under sNewName.
        /// Everything except the new record's own Created/Modified timestamps, GUID, Name
        /// and CreatedByUserID carries over unchanged.
        /// </summary>
        public string Duplicate( string sNewName )
        {
            // Returns "" when no source row is loaded, or when CreateRecord left the new set
            // without a row.
            DataTable dtCurrent = Tables[sDbTable];
            if (dtCurrent == null || dtCurrent.Rows.Count == 0)
                return "";

            // The name is made unique twice: first by a separate FileLibrarySet, then below by the
            // three-argument BaseDataSet form, which also receives the new GUID and table name.
            string sUniqueName = new FileLibrarySet(GlobalVars).QueryUniqueName(sNewName);

            FileLibrarySet newFileSet = new FileLibrarySet(GlobalVars);
            string sNewGuid = newFileSet.CreateRecord();
            DataTable dtNew = newFileSet.Tables[newFileSet.sDbTable];
            if (dtNew == null || dtNew.Rows.Count == 0)
                return "";

            DateTime dtNow = DateTime.Now;
            // Timestamps are written as text joining the short date and long time in the current
            // culture.
            string sNewDate = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            sUniqueName = dataSet.QueryUniqueName(sUniqueName, sNewGuid, newFileSet.sDbTable);

            // The whole row is copied first, including bytes, type, folder, description and
            // Active, and only then are GUID, Created and Modified overwritten. Reversing the
            // order would bring back the source's GUID and dates.
            dtNew.Rows[0].ItemArray = dtCurrent.Rows[0].ItemArray; // copy everything from the original
            dtNew.Rows[0]["GUID"] = sNewGuid;
            dtNew.Rows[0]["Created"] = sNewDate;
            dtNew.Rows[0]["Modified"] = sNewDate;
            // SetValue and SetCreatedByUserId are called on newFileSet, so they change the
            // duplicate's row and leave the source untouched.
            newFileSet.SetValue(sDbNameColumn, sUniqueName);
            // the duplicate belongs to the user who made it
            newFileSet.SetCreatedByUserId(GlobalVars.UserLogin.sUserId);

            newFileSet.Update();
            return newFileSet.GetGUID();
        }

        /// <summary>
        /// Single-record menu: Properties, Rename, Delete and Duplicate, followed by
        /// the base menu items.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            // With no record loaded the list stays empty and the base items are omitted too.
            List<MenuCmdItem> lMenuCmdItems = new List<MenuCmdItem>();
            if (!HasRecord())
                return lMenuCmdItems;

            MenuCmdItem mnuFile = new MenuCmdItem("File: " + GetName(), Images.DOCUMENT_ENABLED, null, null, null, null);
            mnuFile.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            // The prompt objects are built now, while the menu is created, with the current name
            // as default; Duplicate offers the name plus " - Copy".
            mnuFile.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename", "Enter a new name to proceed.", GetName(), false), null));
            mnuFile.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                Prompt.YesNoWithDoubleVerification("Delete", string.Format(
                    "Are you sure you want to delete this file?\r\n    {0}\r\n\r\nAny feature currently referencing this file will fall back to its default. This cannot be undone.\r\n\r\nDo you wish to proceed?",
                    GetName()), Prompt.sDoubleVerifyYES), null));
            mnuFile.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
                Prompt.PromptForValue("Duplicate", "Are you sure you want to duplicate this file?\r\nEnter a new name to proceed.", GetName() + " - Copy", false), null));

            lMenuCmdItems.Add(mnuFile);

            List<MenuCmdItem> lBaseMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // A "-" separator is added only when the base supplies items, so no trailing separator
            // appears.
            if (lBaseMenuCmdItems != null && lBaseMenuCmdItems.Count > 0)
            {
                lMenuCmdItems.Add(new MenuCmdItem("-", "", null, null, null, null));
                lMenuCmdItems.AddRange(lBaseMenuCmdItems);
            }

            return lMenuCmdItems;
        }

        /// <summary>
        /// Adds nothing of its own and returns the base menu unchanged.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return base.GetNonRecordMenuCmdItems(AppContext);
        }

        public override bool CanPerformMenuItem( string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sError )
        {
            sError = "";
            // Only Delete and Rename are gated, checked against the logged-in user through
            // CanUserModify; all other items go straight to the base.
            if (sMenuText == "Delete" || sMenuText == "Rename")
            {
                if (!CanUserModify(GlobalVars.UserLogin.sUserId))
                {
                    sError = "Only the uploader of a file can " + (sMenuText == "Delete" ? "delete" : "rename") + " it.";
                    return false;
                }
            }
            // Items that pass the check still go through the base test, whose sError replaces the
            // empty one set above.
            return base.CanPerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sError);
        }

        /// <summary>
        /// Single-record actions: rename (in-place update) or duplicate.
        /// Everything else defers to the base handling.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            // sNewRecordId defaults to this record's GUID and the name to the current name, so
            // both have values whichever branch runs.
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();
            string sNewName = GetName();

            switch (sMenuText)
            {
                case "Duplicate":
                    // A prompt value is used only when entered and non-empty. Otherwise Duplicate
                    // copies under the current name, made unique, and returns the new GUID, or ""
                    // when no row was available.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sNewName = MenuCmdItem.Prompt.sValue;
                    sNewRecordId = Duplicate(sNewName);
                    return;
                case "Rename":
                    // With no usable prompt value the name equals the current name, so
                    // RenameAndUpdate returns without saving.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sNewName = MenuCmdItem.Prompt.sValue;
                    // rename just the CURRENT record in place - sNewRecordId stays this record's own GUID
                    RenameAndUpdate(sNewName);
                    return;
            }

            // Every other menu text, including Delete and Properties, goes to the base handling.
            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        /// <summary>
        /// Group the grid by FileType - one container row per distinct type (labeled
        /// by GetFileTypeDisplayName), each holding that type's records as children.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            if (Tables == null || Tables.Count == 0)
                return;

            // The result table is a schema-only clone and is filled with group rows, each followed
            // by its members.
            DataTable dtSource = Tables[0];
            DataTable dtResult = dtSource.Clone();

            // group by FileType
            Dictionary<string, List<DataRow>> dictGroups = new Dictionary<string, List<DataRow>>();
            foreach (DataRow row in dtSource.Rows)
            {
                // A DBNull or non-string FileType becomes "", so those rows join the same group as
                // empty types.
                string sType = row[COL_FILETYPE] as string ?? "";
                List<DataRow> groupRows;
                if (!dictGroups.TryGetValue(sType, out groupRows))
                    dictGroups[sType] = groupRows = new List<DataRow>();
                groupRows.Add(row);
            }

            foreach (string sType in dictGroups.Keys.OrderBy(s => GetFileTypeDisplayName(s), StringComparer.OrdinalIgnoreCase))
            {
                List<DataRow> groupRows = dictGroups[sType];
                if (groupRows.Count == 0)
                    continue;

                DataRow newRow = dtResult.NewRow();
                // The group row's GUID is "FILETYPEGROUP_" plus the raw type; for the empty-type
                // group it is the bare prefix.
                newRow[BaseDataSet.COL_GUID] = "FILETYPEGROUP_" + sType;
                newRow[BaseDataSet.COL_NAME] = GetFileTypeDisplayName(sType);
                newRow[BaseDataSet.COL_IMAGENAME] = sImageName;
                newRow[BaseDataSet.COL_LEVEL] = 0;
                newRow[BaseDataSet.COL_DBTABLE] = sDbTable;
                newRow[BaseDataSet.COL_SUMMARY] = true;
                newRow[BaseDataSet.COL_GROUP] = true;
                newRow[BaseDataSet.COL_ROWHEIGHTMULT] = BaseDataSet.ROWHEIGHTMULT;
                dtResult.Rows.Add(newRow);

                // rebuild the folder hierarchy for this group's rows and add them under the group row
                DataTable dtGroupRows = dtSource.Clone();
                foreach (DataRow childRow in groupRows)
                {
                    DataRow copy = dtGroupRows.NewRow();
                    copy.ItemArray = childRow.ItemArray.Clone() as object[];
                    dtGroupRows.Rows.Add(copy);
                }
                // The temporary set's tables are replaced so that the folder rebuild sees only
                // this group's rows, which are then added one level below the group row.
                FileLibrarySet tempSet = new FileLibrarySet(GlobalVars);
                tempSet.Tables.Clear();
                tempSet.Tables.Add(dtGroupRows);
                tempSet.RebuildRecordHierarchyByFolder();

                AddToDataTable(dtResult, tempSet.Tables[0], 1);
            }

            // every row that isn't a folder row gets the type image
            foreach (DataRow row in dtResult.Rows)
            {
                string sGuid = row[BaseDataSet.COL_GUID] as string;
                // Rows whose GUID is not a string are treated as null and also get the type image;
                // only rows whose GUID starts with FOLDERLISTPREFIX keep their own image.
                if (sGuid == null || !sGuid.StartsWith(FOLDERLISTPREFIX))
                    row[BaseDataSet.COL_IMAGENAME] = sImageName;
            }

            // All previous tables are replaced by the single grouped result, which the grid reads
            // afterwards.
            Tables.Clear();
            Tables.Add(dtResult);
        }

        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns gridColumns = base.InitializeGridColumns(Options);
            // Default grid sort is by Name, ascending.
            gridColumns.sSortDbColumn = "FileLibrary.[Name]";
            gridColumns.bSortAscending = true;
            return gridColumns;
        }

        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            // FileType is read by InsertSummaryRows for grouping, and Folder is selected alongside
            // it.
            sSelect += ",\r\n    FileLibrary." + COL_FOLDER;
            sSelect += ",\r\n    FileLibrary." + COL_FILETYPE;
        }

        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();
            // show the FileType column as "Used By"
            GridColumn usedByByColumn = FindGridColumnByDbName(AllGridColumns, "FileType_Property");
            if (usedByByColumn != null)
                usedByByColumn.sHeader = "Used By";
            return AllGridColumns;
        }

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            // Name, Used By, File name, Size and Active are added to the base defaults in this
            // order.
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "FileType_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, FileLibrarySet.COL_FILENAME);
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "FileSize_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Active_Property");
            return DefaultGridColumns;
        }

        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // The virtual column names map to computed values. FileType_Property returns the raw
            // type string, not the display label; FileSize_Property returns formatted text such as
            // "1.5 KB"; Active_Property returns a bool; Description is wrapped for multiline
            // editing.
            switch (sDbColumn)
            {
                case "FileType_Property":
                    return GetFileType();
                case "FileSize_Property":
                    return GetFileSizeDisplayText();
                case "Active_Property":
                    return GetActive();
                case FileLibrarySet.COL_DESCRIPTION:
                    return new MultilineRecordsetTextProperty(this, FileLibrarySet.COL_DESCRIPTION, 0, 0);
                default:
                    return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }

        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            // The two read-only virtual properties are ignored silently. Active edits go through
            // SetActive's conversion, and everything else, Description included, goes to the base.
            switch (sDbColumn)
            {
                case "FileType_Property":
                    break; // read-only - see ReadOnlyAttribute below
                case "FileSize_Property":
                    break; // read-only - see ReadOnlyAttribute below
                case "Active_Property":
                    SetActive(obj);
                    break;
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // Descriptors fall into three categories with sort indices 1, 2 and 10, with
            // PropertyOrderAttribute ordering within each. File name, Used by and Size carry
            // ReadOnlyAttribute, and Active is shown as a bool through YesNoConverter.
            List<RecordsetPropertyDescriptor> lPropDescriptors = base.GetPropertyDescriptors();
            lPropDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "[Name]", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Display name of this file"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));
            lPropDescriptors.Add(new RecordsetPropertyDescriptor(this, FileLibrarySet.COL_DESCRIPTION, FileLibrarySet.COL_DESCRIPTION, new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Details about this file"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));
            lPropDescriptors.Add(new RecordsetPropertyDescriptor(this, FileLibrarySet.COL_ACTIVE, "Active_Property", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Inactive files are hidden from picker lists but not deleted"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(3), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            lPropDescriptors.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Which users can see and use this file"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(4) }));
            lPropDescriptors.Add(new RecordsetPropertyDescriptor(this, "File name", FileLibrarySet.COL_FILENAME, new Attribute[] {
                new CategorySorterAttribute("File", 2, 15),
                new DescriptionAttribute("Original uploaded file name"),
                new ReadOnlyAttribute(true), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));
            lPropDescriptors.Add(new RecordsetPropertyDescriptor(this, "Used by", "FileType_Property", new Attribute[] {
                new CategorySorterAttribute("File", 2, 15),
                new DescriptionAttribute("Which feature this file belongs to"),
                new ReadOnlyAttribute(true), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));
            lPropDescriptors.Add(new RecordsetPropertyDescriptor(this, "Size", "FileSize_Property", new Attribute[] {
                new CategorySorterAttribute("File", 2, 15),
                new DescriptionAttribute("File size"),
                new ReadOnlyAttribute(true), new BrowsableAttribute(true), new PropertyOrderAttribute(3) }));
            lPropDescriptors.Add(new RecordsetPropertyDescriptor(this, FileLibrarySet.COL_FOLDER, "Folder_Property", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Organize by folder"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(10) }));
            return lPropDescriptors;
        }
        #endregion
    }
}
