/*
 * Imports tabular data into a recordset type chosen by name, from a .txt, .csv, .tsv or .xlsx byte
 * buffer, from a file on disk, or from lines already in memory. Each entry point turns its input
 * into a list of lines whose first line holds column names, and CheckDataForImport validates the
 * whole list before any row is handed to the target dataset's ImportDataRow. A second pass then
 * calls AfterImportDataRow for each imported record, and the group segment cache in GlobalVars is
 * cleared around the import. ImportWithRelated also accepts columns that belong to related
 * entities. It splits those columns off, imports the remaining primary columns first, then groups
 * the related values by foreign key and updates each related record once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cysafen
{
    public class ImportRecordset
    {
        /// <summary>
        /// Shared context passed to every dataset created here. It also holds the import cache and
        /// the critical-path state that this class clears or invalidates.
        /// </summary>
        public GlobalVars GlobalVars = null;

        public ImportRecordset(GlobalVars gv)
        {
            GlobalVars = gv;
        }

        /*
         * Imported file containing CSV data must have a first row specifying column (field) names for each column of data that follows
         * 
         * Each CSV data row must not have more items than specified in first row
         *  
         * Some Columns are reserved names for use here: Duplicate, Existing record
         */

        public bool ImportRecords(string sRecordsetType, string sFileOrPathname, byte[] FileContents, out int nImportedRecords, out int nCreatedRecords, out string sError)
        {
            nImportedRecords = 0;
            nCreatedRecords = 0;

            if (!DecodeImportBytesToLines(sFileOrPathname, FileContents, out List<string> Lines, out char chSep, out sError))
                return false;

            return ImportRecords(sRecordsetType, Lines, chSep, out nImportedRecords, out nCreatedRecords, out sError);
        }

        /// <summary>
        /// Only the file extension decides the format, compared in lower case. For example,
        /// "Data.TSV" is read as tab-separated text. Text files are decoded by StreamReader with
        /// its default UTF-8 encoding and byte-order-mark detection. Spreadsheets are converted to
        /// comma-separated rows. Any other extension, including none, fails with "Unsupported file
        /// type".
        /// </summary>
        private bool DecodeImportBytesToLines(string sFileOrPathname, byte[] FileContents, out List<string> Lines,
            out char chSep, out string sError)
        {
            Lines = null;
            chSep = ',';
            sError = "";

            // Fails early so that an empty buffer reports missing content instead of an
            // unsupported type or a zero-line file.
            if (FileContents == null || FileContents.Length == 0)
            {
                sError = "Import file has no content: " + sFileOrPathname;
                return false;
            }

            string sExt = System.IO.Path.GetExtension(sFileOrPathname).ToLowerInvariant();

            if (sExt == ".txt" || sExt == ".csv" || sExt == ".tsv")
            {
                // Both .txt and .csv use a comma. Only .tsv switches to a tab.
                chSep = (sExt == ".tsv") ? '\t' : ',';
                Lines = new List<string>();

                using (var ms = new System.IO.MemoryStream(FileContents))
                using (var reader = new System.IO.StreamReader(ms))
                {
                    // ReadLine drops the line terminators, so each list entry is one raw row,
                    // blank rows included. Blank rows keep their position, which matters because
                    // row numbers in messages and record-id keys come from list indexes.
                    for (string line; (line = reader.ReadLine()) != null;)
                        Lines.Add(line);
                }

                if (Lines.Count == 0)
                {
                    sError = "Import file has no lines: " + sFileOrPathname;
                    return false;
                }

                return true;
            }

            if (sExt == ".xlsx")
            {
                // The converter produces comma-separated rows, so the separator is fixed to a
                // comma whatever the sheet holds.
                chSep = ',';
                Lines = SimpleMsExcelImport.CsvRowsFromBytes(FileContents, out sError);

                // A null list means the conversion failed, and the error text from the converter
                // is passed back unchanged.
                if (Lines == null)
                    return false;

                if (Lines.Count == 0)
                {
                    sError = "Import file has no rows: " + sFileOrPathname;
                    return false;
                }

                return true;
            }

            sError = "Unsupported file type: " + sExt;
            return false;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the mapping from row to record id.
        /// That mapping is discarded.
        /// </summary>
        public bool ImportRecords(string sRecordsetType, List<string> Lines, 
            char chSep, out int nImportedRecords, out int nCreatedRecords, out string sError)
        {
            return ImportRecords(sRecordsetType, Lines, chSep,
                out nImportedRecords, out nCreatedRecords,
                out _, out sError);
        }

        /// <summary>
        /// Validates every row before touching data, then imports the rows one by one, then runs
        /// per-record post-processing after all rows are in. RowRecordId maps the zero-based line
        /// index to the GUID of the record that the row produced, with the header at index 0. For
        /// example, the third line of the input has key 2. ImportWithRelated depends on this keying
        /// to find the task behind each original row.
        /// </summary>
        public bool ImportRecords(string sRecordsetType, List<string> Lines, 
            char chSep, out int nImportedRecords, out int nCreatedRecords,
            out Dictionary<int, string> RowRecordId, out string sError)
        {
            nImportedRecords = 0;
            nCreatedRecords = 0;

            sError = "";
            RowRecordId = new Dictionary<int, string>();

            // Validation covers the header names, the row widths and CanImportDataRow for every
            // row. A bad row therefore fails here, before any earlier row has been imported.
            if (!CheckDataForImport(sRecordsetType, Lines, chSep, out sError))
                return false;

            // A fresh instance of the target type does the importing. It is created separately
            // from the one used during validation.
            BaseDataSet dataSetToImportTo = (BaseDataSet)Globals.CreateObjectFromTypeWithGlobalVars(sRecordsetType, GlobalVars);
            if (dataSetToImportTo == null)
                return false;

            // Clear the group segment cache before bulk import.
            GlobalVars.ImportGroupSegmentCache = null;

            // Header names are split once and passed unchanged with every data row. ImportDataRow
            // matches the values to the names by position.
            string[] ImportFieldNames = Globals.SplitFields(Lines[0], chSep);

            // Process data from lines 1 to (Count - 1)
            for (int n = 1; n < Lines.Count; n++)
            {
                string[] ImportData = Globals.SplitFields(Lines[n], chSep);
                // Empty lines are skipped and do not stop the import.
                if (ImportData is null || ImportData.Length == 0)
                    continue;

                BaseDataSet rowDataSetResult = null;
                bool bCreated = false;

                // The import stops at the first row that ImportDataRow rejects. Rows before it
                // have already been passed to ImportDataRow.
                if (!dataSetToImportTo.ImportDataRow(ImportFieldNames, ImportData,
                    out rowDataSetResult, out bCreated, out sError))
                {
                    string sData = string.Join(",", ImportData);

                    // Uses a 1-based row number that counts the header line, so it matches the row
                    // a user sees in the file. For example, n = 1 is reported as "Row 2".
                    sError = "Row " + (n + 1).ToString() + " cannot be imported.\r\n\r\n" +
                        "Check these values:\r\n" +
                         sData + "\r\n\r\n" +
                         sError;

                    return false;
                }

                // A row with no resulting dataset gets no id entry, so the post-import pass and
                // the related-entity pass skip it.
                if (rowDataSetResult != null)
                    RowRecordId.Add(n, rowDataSetResult.GetGUID());

                // The created count includes only rows for which ImportDataRow reported a new
                // record, as opposed to an update of an existing one.
                if (bCreated)
                    nCreatedRecords += 1;
            }

            // Post-import: let each imported record finish its own row
            for (int n = 1; n < Lines.Count; n++)
            {
                // Lines are split again here instead of being kept from the first pass, so both
                // passes see the same fields for a given index.
                string[] ImportData = Globals.SplitFields(Lines[n], chSep);
                if (ImportData is null || ImportData.Length == 0)
                    continue;

                RowRecordId.TryGetValue(n, out var sRecordId);
                if (string.IsNullOrEmpty(sRecordId))
                    continue;

                // Each record is loaded by id from the GUID saved during the first pass.
                // AfterImportDataRow then runs on that record with its original row values, after
                // every row has been imported.
                var dataSetForRow = dataSetToImportTo.GetRecordSetFromIdOnly(sRecordId, true);
                if (dataSetForRow != null)
                    dataSetForRow.AfterImportDataRow(ImportFieldNames, ImportData, out sError);
            }

            // Restore the display cache to reflect post-import state
            new BaseDataSet(GlobalVars).GetGlobalProjectSet(true);
            // Cleared again after the import so the bulk-import cache does not outlive this call.
            GlobalVars.ImportGroupSegmentCache = null;

            // Counts every line after the header, including blank lines that were skipped.
            nImportedRecords = Lines.Count - 1;

            return true;
        }

        /// <summary>
        /// Reads the file from disk and uses the separator the caller passes. Unlike the byte-array
        /// overload, it does not look at the file extension.
        /// </summary>
        public bool ImportRecords(string sPathname, string sRecordsetType, char chSep, out int nImportedRecords, out int nCreatedRecords, out string sError)
        {
            sError = "";
            nImportedRecords = 0;
            nCreatedRecords = 0;

            if (string.IsNullOrEmpty(sPathname))
            {
                sError = "Import path does not exist";
                return false;
            }

            if (!System.IO.File.Exists(sPathname))
            {
                sError = "Import file does not exist: " + sPathname;
                return false;
            }
            if (string.IsNullOrEmpty(sRecordsetType))
            {
                sError = "Recordset type was not specified";
                return false;
            }

            // Read all lines first
            List<string> Lines = new List<string>();
            // All lines are read into memory before validation, so the file is closed before any
            // import work starts.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(sPathname))
            {
                string sLine = "";
                while ((sLine = sr.ReadLine()) != null)
                    Lines.Add(sLine);
            }

            if (Lines == null || Lines.Count == 0)
            {
                sError = "Import file has no lines: " + sPathname;
                return false;
            }

            return ImportRecords(sRecordsetType, Lines, chSep, out nImportedRecords, out nCreatedRecords, out sError);
        }

        /// <summary>
        /// Checks everything that can be checked without changing data. The recordset type must
        /// resolve to a dataset with property descriptors. There must be a header and at least one
        /// data line. Every header name must be known. No row may have more values than there are
        /// header names. Every row must pass the dataset's CanImportDataRow. The first problem
        /// found is returned as a user-facing message.
        /// </summary>
        public bool CheckDataForImport(string sRecordsetType, List<string> Lines, char chSep, out string sError)
        {
            sError = "";
            if (string.IsNullOrEmpty(sRecordsetType))
            {
                sError = "Recordset type was not specified";
                return false;
            }

            BaseDataSet dataSetToImportTo = (BaseDataSet)Globals.CreateObjectFromTypeWithGlobalVars(sRecordsetType, GlobalVars);
            if (dataSetToImportTo is null)
            {
                sError = "Cannot create recordset from type: " + sRecordsetType;
                return false;
            }

            System.Collections.Generic.List<RecordsetPropertyDescriptor> Descriptors = dataSetToImportTo.GetPropertyDescriptors();
            if (Descriptors is null || Descriptors.Count == 0)
            {
                sError = "This recordset does not have columns to import into: " + sRecordsetType;
                return false;
            }

            // One header line plus at least one data line. A header on its own is rejected even
            // though it would import nothing.
            if (Lines is null || Lines.Count < 2)
            {
                sError = "The data must contain at least two rows.\r\n\r\n" +
                    "    Row 1: Field names\r\n" +
                    "    Row 2: Data for fields in row 1";
                return false;
            }

            string[] ImportFieldNames = Globals.SplitFields(Lines[0], chSep);
            if (ImportFieldNames is null || ImportFieldNames.Length == 0)
            {
                sError = "The first row must contain field names.";
                return false;
            }

            // Check to ensure the field names in the first row exist

            System.Collections.Generic.List<string> listMissingFieldNames = new List<string>();

            // Header names the dataset reports as obsolete are still accepted, so older import
            // files keep passing validation.
            var ObsoleteImportNames = dataSetToImportTo.GetObsoleteImportFieldNames();

            for (int h = 0; h < ImportFieldNames.Length; h++)
            {
                string sFieldName = ImportFieldNames[h];
                // Names are trimmed before lookup, so " Name " in the header matches the property
                // Name.
                sFieldName = sFieldName.Trim();

                // The reserved Duplicate and Existing record columns are never looked up as
                // properties. The match ignores case.
                if (string.Compare(sFieldName, FIELD_DUPLICATE, true) == 0 ||
                    string.Compare(sFieldName, FIELD_EXISTINGRECORD, true) == 0 ||
                    ObsoleteImportNames.Contains(sFieldName))
                    continue;

                // A header can name either the user-facing property or its database column. The
                // property name is tried first.
                var descriptor = RecordsetPropertyDescriptor.FindPropertyByName(Descriptors, sFieldName);
                if (descriptor is null)
                    descriptor = RecordsetPropertyDescriptor.FindPropertyByDbColumn(Descriptors, sFieldName);

                if (descriptor is null)
                    listMissingFieldNames.Add(sFieldName);
            }

            // Every unknown name is collected before reporting, so the user sees them all in one
            // message instead of fixing them one at a time.
            if (listMissingFieldNames.Any())
            {
                sError = "Unrecognized field name(s): " +
                    string.Join(", ", listMissingFieldNames) + "\r\n\r\n";
                sError +=
                    "To find the correct field name, open the relevant record list " +
                    "(for example, Tasks, Projects, Users, or Categories), click any row, " +
                    "and observe the Properties panel. The label shown there is the exact name to use as a column header in your import file.";
                return false;
            }

            // Check to ensure no row has more values than field names,
            // and that each row can be imported.

            for (int h = 1; h < Lines.Count; h++)
            {
                // A row is checked only for extra values. Fewer values than header names are
                // allowed.
                string[] ImportData = Globals.SplitFields(Lines[h], chSep);
                if (ImportData is null || ImportData.Length == 0)
                    continue;

                // For example, with 3 header names, a data line with 4 values is rejected with its
                // row number and both counts.
                if (ImportData.Length > ImportFieldNames.Length)
                {
                    sError = "Row " + (h + 1).ToString() + " contains too many values\r\n\r\n";
                    sError += "    " + ImportData.Length.ToString() + " data values\r\n";
                    sError += "    " + ImportFieldNames.Length.ToString() + " field names\r\n\r\n";
                    sError += "Each data row must contain the same number of items as field names";
                    return false;
                }

                // Verify that the row can be imported

                if (!dataSetToImportTo.CanImportDataRow(ImportFieldNames, ImportData, out sError))
                {
                    sError = "Row " + (h + 1).ToString() + " cannot be imported.\r\n\r\n" + sError;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Extends an import to support columns that belong to related entities (Users, Categories, etc.).
        ///
        /// Metadata-driven: the set of related entities and their columns is supplied by
        /// <see cref="BaseDataSet.GetRelatedEntityBindings"/>. Each entity contributes a
        /// column prefix (e.g. <c>"Category"</c> → <c>"Category.Name"</c>) and a set of
        /// importable columns drawn from its own <c>PropertyDescriptors</c>. Unprefixed
        /// forms are accepted when they are unambiguous across entities.
        ///
        /// Rows whose record has no related entity assigned skip that entity's columns
        /// and are reported as warnings.
        /// </summary>
        public bool ImportWithRelated(string sRecordsetType, string sFileOrPathname, byte[] FileContents,
            out int nTasksUpdated, out int nRelatedUpdated, out string sError)
        {
            nTasksUpdated = 0;
            nRelatedUpdated = 0;

            if (!DecodeImportBytesToLines(sFileOrPathname, FileContents, out List<string> Lines,
                    out char chSep, out sError))
                return false;

            return ImportWithRelated(sRecordsetType, Lines, chSep, out nTasksUpdated, out nRelatedUpdated, out sError);
        }

        /// <summary>
        /// Handles a header that mixes primary-type columns with related-entity columns, given
        /// either as "Prefix.Column" or as a bare name. The method builds name tables from the
        /// binding registry and validates the header. It imports a copy of the lines with the
        /// related columns removed. Then it gathers the related values per related record and
        /// updates each one. On success, sError carries warnings rather than errors, and it can be
        /// empty.
        /// </summary>
        public bool ImportWithRelated(string sRecordsetType, List<string> Lines, char chSep,
            out int nTasksUpdated, out int nRelatedUpdated, out string sError)
        {
            nTasksUpdated = 0;
            nRelatedUpdated = 0;
            sError = "";

            if (string.IsNullOrEmpty(sRecordsetType))
            {
                sError = "Recordset type was not specified";
                return false;
            }

            // Instantiate a probe instance to read the binding registry.
            BaseDataSet probeDataSet = (BaseDataSet)Globals.CreateObjectFromTypeWithGlobalVars(sRecordsetType, GlobalVars);
            if (probeDataSet is null)
            {
                sError = "Cannot create recordset from type: " + sRecordsetType;
                return false;
            }

            var bindings = probeDataSet.GetRelatedEntityBindings();

            // If the type declares no related entities, this is an ordinary import. The related
            // count stays 0.
            if (bindings is null || bindings.Count == 0)
                return ImportRecords(sRecordsetType, Lines, chSep, out nTasksUpdated, out _, out sError);

            // Checked here as well because the header line is read below before the normal
            // validation runs.
            if (Lines is null || Lines.Count < 2)
            {
                sError = "The data must contain at least two rows.\r\n\r\n" +
                    "    Row 1: Field names\r\n" +
                    "    Row 2: Data for fields in row 1";
                return false;
            }

            // Primary-type property lookup: accept either the user-facing property
            // name or the DB column name.
            var primaryPropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Both the property names and the database columns of the primary type are collected,
            // without regard to case. Any header that matches one of them is always a primary
            // column, even if a related entity has a column with the same name.
            foreach (var pd in probeDataSet.GetPropertyDescriptors())
            {
                if (!string.IsNullOrEmpty(pd.sProperty)) primaryPropertyNames.Add(pd.sProperty);
                if (!string.IsNullOrEmpty(pd.sDbColumn)) primaryPropertyNames.Add(pd.sDbColumn);
            }

            // Map each binding by its prefix; prefixes must be unique.
            var prefixMap = new Dictionary<string, RelatedEntityBinding>(StringComparer.OrdinalIgnoreCase);
            foreach (var binding in bindings)
            {
                // Two bindings with the same prefix, compared without regard to case, are treated
                // as a broken registry. This throws instead of returning false.
                if (prefixMap.ContainsKey(binding.sPrefix))
                    throw new InvalidOperationException(
                        "Duplicate related-entity prefix '" + binding.sPrefix +
                        "' in GetRelatedEntityBindings(); each related type must use a unique prefix.");
                prefixMap[binding.sPrefix] = binding;
            }

            // Bare-name resolution: a bare column name (no Prefix.) resolves when the
            // related entities advertising it share one FK column. Otherwise the bare
            // name is recorded as ambiguous and rejected with a message naming which
            // prefixed forms to use instead.
            var relatedColumnMap = new Dictionary<string, (RecordsetPropertyDescriptor descriptor, string fkColumn)>(StringComparer.OrdinalIgnoreCase);
            var ambiguousColumnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // For each name, the list of entity prefixes that advertise it — used in the rejection message.
            var ambiguousColumnPrefixes = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var binding in bindings)
            {
                // Only writable descriptors that have a database column can be targeted. The rest
                // are never added to the bare-name tables.
                foreach (var rd in binding.EntitySet.GetPropertyDescriptors())
                {
                    if (rd.IsReadOnly || string.IsNullOrEmpty(rd.sDbColumn))
                        continue;

                    foreach (var columnRef in new[] { rd.sProperty, rd.sDbColumn })
                    {
                        // Names owned by the primary type are left out here, so a bare header with
                        // that name never becomes related or ambiguous.
                        if (string.IsNullOrEmpty(columnRef) || primaryPropertyNames.Contains(columnRef))
                            continue;

                        // Track every entity that claims this bare name, regardless of FK target.
                        if (!ambiguousColumnPrefixes.TryGetValue(columnRef, out var prefixes))
                        {
                            prefixes = new List<string>();
                            ambiguousColumnPrefixes[columnRef] = prefixes;
                        }
                        // Every prefix that offers the name is recorded in order. This list
                        // becomes the "Rename the column to one of" hint.
                        if (!prefixes.Contains(binding.sPrefix))
                            prefixes.Add(binding.sPrefix);

                        if (relatedColumnMap.TryGetValue(columnRef, out var existing))
                        {
                            // A bare name stays usable when every binding offering it shares one
                            // FK column. If two bindings with different FK columns both offer the
                            // name, it is marked ambiguous. The first descriptor stored is kept
                            // either way.
                            if (existing.fkColumn != binding.sFkColumn)
                                ambiguousColumnNames.Add(columnRef);
                        }
                        else
                        {
                            relatedColumnMap[columnRef] = (rd, binding.sFkColumn);
                        }
                    }
                }
            }

            string[] allFieldNames = Globals.SplitFields(Lines[0], chSep);

            // Validate all column names upfront before any work.
            if (!ValidateRelatedColumns(allFieldNames, prefixMap, ambiguousColumnNames,
                    relatedColumnMap, primaryPropertyNames, ambiguousColumnPrefixes,
                    probeDataSet.GetObsoleteImportFieldNames(),
                    out sError))
                return false;

            // Determine which column indexes target related entities.
            // Mapped value is (entitySet instance, fk column on primary, related DB column).
            var missingRelatedEntitySource = new Dictionary<int, (BaseDataSet entitySetInstance, string fkColumn, string relatedPropName)>();

            // Maps each header index that targets a related entity to its dataset instance, the FK
            // column on the primary record, and the related database column. An index that is not
            // in this map stays with the primary columns.
            for (int i = 0; i < allFieldNames.Length; i++)
            {
                string sField = allFieldNames[i].Trim();
                if (primaryPropertyNames.Contains(sField))
                    continue;

                int dotIdx = sField.IndexOf('.');
                // A dot at position 0 does not count as a prefix separator, so ".Name" is treated
                // as a bare name.
                if (dotIdx > 0)
                {
                    string prefix = sField.Substring(0, dotIdx).Trim();
                    string sPropertyName = sField.Substring(dotIdx + 1).Trim();

                    if (!prefixMap.TryGetValue(prefix, out var binding))
                        continue;

                    var descriptor = binding.EntitySet.GetPropertyDescriptors().FirstOrDefault(d =>
                        !d.IsReadOnly && !string.IsNullOrEmpty(d.sDbColumn) &&
                        (string.Equals(d.sProperty, sPropertyName, StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(d.sDbColumn, sPropertyName, StringComparison.OrdinalIgnoreCase)));
                    if (descriptor is null)
                        continue;

                    // The related column is stored as the database column name. The apply step
                    // finds descriptors by database column for this reason.
                    missingRelatedEntitySource[i] = (binding.EntitySet, binding.sFkColumn, descriptor.sDbColumn);
                    continue;
                }

                if (relatedColumnMap.TryGetValue(sField, out var entry) && !ambiguousColumnNames.Contains(sField))
                {
                    // The first binding with the matching FK column supplies the dataset instance.
                    // Bindings that share an FK column reach the same record through the same id.
                    var binding = bindings.First(b => b.sFkColumn == entry.fkColumn);
                    missingRelatedEntitySource[i] = (binding.EntitySet, entry.fkColumn, entry.descriptor.sDbColumn);
                }
            }

            // When no header resolves to a related entity, the original lines are imported
            // unchanged with their own separator.
            if (missingRelatedEntitySource.Count == 0)
                return ImportRecords(sRecordsetType, Lines, chSep, out nTasksUpdated, out _, out sError);

            // Build a stripped CSV containing only the primary-type columns.
            var strippedLines = new List<string>();
            for (int row = 0; row < Lines.Count; row++)
            {
                string[] rowFields = Globals.SplitFields(Lines[row], chSep);
                // The width check has to happen here. Once related columns are removed, a row with
                // extra values would otherwise pass the primary validation.
                if (row > 0 && rowFields != null && rowFields.Length > allFieldNames.Length)
                {
                    sError = "Row " + (row + 1).ToString() + " contains too many values\r\n\r\n";
                    sError += "    " + rowFields.Length.ToString() + " data values\r\n";
                    sError += "    " + allFieldNames.Length.ToString() + " field names\r\n\r\n";
                    sError += "Each data row must contain the same number of items as field names";
                    return false;
                }

                if (rowFields is null || rowFields.Length == 0)
                {
                    // An empty entry keeps its place, so line indexes in the stripped list match
                    // the original lines. The ids returned for the stripped import can then be
                    // looked up with the original row numbers.
                    strippedLines.Add("");
                    continue;
                }

                var kept = new List<string>();
                for (int i = 0; i < allFieldNames.Length; i++)
                {
                    // Missing trailing values are padded with "". For example, with header
                    // "A,Category.Name,B" and row "x,y,z", the stripped row is "x,z".
                    if (!missingRelatedEntitySource.ContainsKey(i))
                        kept.Add(i < rowFields.Length ? rowFields[i] : "");
                }
                strippedLines.Add(Globals.ArrayToCsv(kept.ToArray()));
            }

            // Import the primary records first.
            if (!ImportRecords(sRecordsetType, strippedLines, ',', out nTasksUpdated, out _, out Dictionary<int, string> taskRecordIds, out sError))
                return false;

            // Collect related values per entity-source instance, per FK pkid, per related column:
            //   pending[entitySetInstance][fkValue][relatedPropName] = (value, rowIndex)
            // The row index lets cross-row reassignments be counted (last row wins).
            var pending = new Dictionary<BaseDataSet, Dictionary<string, Dictionary<string, (string value, int rowIndex)>>>();
            // For each dataset instance and FK value, this keeps the name of the first task that
            // referenced that record, for use in a not-found message.
            var pendingTaskNames = new Dictionary<BaseDataSet, Dictionary<string, string>>();
            var splitAttempted = new List<string>();

            // Tally cross-row reassignments.
            int conflictingAssignmentCount = 0;

            for (int row = 1; row < Lines.Count; row++)
            {
                var fields = Globals.SplitFields(Lines[row], chSep);
                if (fields is null || fields.Length == 0)
                    continue;

                // Rows that produced no record in the primary import have no task to read FK
                // values from, so their related columns are ignored.
                if (!taskRecordIds.TryGetValue(row, out string sTaskId) || string.IsNullOrEmpty(sTaskId))
                    continue;

                // The task is reloaded after the import so its FK values reflect the imported row.
                var taskSet = probeDataSet.GetRecordSetFromIdOnly(sTaskId, true);
                if (taskSet is null)
                    continue;

                string taskName = taskSet.GetName();

                // Caches each FK value once per row. The set makes sure an unassigned FK produces
                // a single warning per row, however many of its columns appear.
                var taskContext = new Dictionary<string, string>();
                var skippedCategories = new HashSet<string>();

                for (int i = 0; i < allFieldNames.Length; i++)
                {
                    if (!missingRelatedEntitySource.TryGetValue(i, out var route))
                        continue;

                    string sValue = i < fields.Length ? fields[i] : "";

                    if (!taskContext.TryGetValue(route.fkColumn, out string fkValue))
                    {
                        fkValue = taskSet.GetValue(route.fkColumn);
                        taskContext[route.fkColumn] = fkValue;
                    }

                    // A task with no related record assigned cannot pass values to one. For
                    // example, an unassigned FK whose first binding has the prefix "Categories"
                    // produces "no Category assigned — Category columns skipped" for that row.
                    if (string.IsNullOrEmpty(fkValue))
                    {
                        if (!skippedCategories.Contains(route.fkColumn))
                        {
                            skippedCategories.Add(route.fkColumn);
                            string columnsName = SingularizeEntityLabel(bindings.First(b => b.sFkColumn == route.fkColumn).sPrefix);
                            splitAttempted.Add("Row " + (row + 1).ToString() + " ('" + taskName + "'): no " + columnsName + " assigned — " + columnsName + " columns skipped.");
                        }
                        continue;
                    }

                    if (!pending.TryGetValue(route.entitySetInstance, out var fkMap))
                    {
                        fkMap = new Dictionary<string, Dictionary<string, (string value, int rowIndex)>>();
                        pending[route.entitySetInstance] = fkMap;
                    }

                    // Values are grouped by FK value, so several tasks that point at the same
                    // related record lead to one update of that record.
                    if (!fkMap.TryGetValue(fkValue, out var colMap))
                    {
                        colMap = new Dictionary<string, (string value, int rowIndex)>();
                        fkMap[fkValue] = colMap;
                    }

                    // Last value wins — count rows where a prior row already wrote a different
                    // value to the same (entity, field) pair, so overwrites can be
                    // surfaced to the user as a single summarized warning.
                    if (colMap.TryGetValue(route.relatedPropName, out var prior))
                    {
                        // For example, if row 2 sets a related column to "A" and row 5 sets it on
                        // the same record to "B", the count rises by 1 and "B" is kept. Rewriting
                        // the same value, or repeating a column within one row, is not counted.
                        if (prior.rowIndex != row && prior.value != sValue)
                            conflictingAssignmentCount++;
                    }
                    colMap[route.relatedPropName] = (sValue, row);

                    if (!pendingTaskNames.TryGetValue(route.entitySetInstance, out var taskMap))
                    {
                        taskMap = new Dictionary<string, string>();
                        pendingTaskNames[route.entitySetInstance] = taskMap;
                    }
                    if (!taskMap.ContainsKey(fkValue))
                        taskMap[fkValue] = taskName;
                }
            }

            // Apply pending updates via the relevant set instance.
            int relatedUpdated = 0;
            string relatedUpdateError = null;
            var updatedSets = new List<BaseDataSet>();
            var updatedProjectIds = new List<string>();

            // Applies the gathered values one related record at a time and stops at the first
            // failure. Records updated before the failure keep their changes, and the caches below
            // are still refreshed for them.
            foreach (var pendingEntry in pending)
            {
                // Stops the outer loop once an inner loop has recorded an error, because the inner
                // break only leaves the current instance.
                if (relatedUpdateError != null)
                    break;

                var entitySetInstance = pendingEntry.Key;
                string eSetLabel = SingularizeEntityLabel(bindings.First(b => b.EntitySet == entitySetInstance).sPrefix);

                foreach (var fkEntry in pendingEntry.Value)
                {
                    string fkValue = fkEntry.Key;
                    var colMap = fkEntry.Value;

                    // The same dataset instance is reused for every record of its type. Each
                    // record is queried, changed and updated before the next query replaces it.
                    entitySetInstance.QueryById(fkValue);
                    if (!entitySetInstance.HasRecord())
                    {
                        string taskName = pendingTaskNames[entitySetInstance][fkValue];
                        relatedUpdateError = eSetLabel + " update failed: task '" + taskName + "' — referenced " + eSetLabel.ToLower() + " not found.";
                        break;
                    }

                    try
                    {
                        var descriptors = entitySetInstance.GetPropertyDescriptors();
                        foreach (var colEntry in colMap)
                        {
                            string propName = colEntry.Key;
                            string colVal = colEntry.Value.value;
                            // Values are keyed by the descriptor's DB column name.
                            var descriptor = RecordsetPropertyDescriptor.FindPropertyByDbColumn(descriptors, propName);
                            // A column that is missing or read-only is raised as an exception, so
                            // it takes the same catch path and message format as a failed update.
                            if (descriptor is null || descriptor.IsReadOnly)
                            {
                                string propDesc = descriptor?.sProperty ?? propName;
                                throw new Exception("field '" + propDesc + "' rejected value '" + colVal + "'");
                            }
                            entitySetInstance.SetValueByPropertyNameOrDbColumn(propName, colVal);
                        }

                        entitySetInstance.Update();
                        // One count per related record updated, not per column.
                        relatedUpdated++;

                        if (!updatedSets.Contains(entitySetInstance))
                            updatedSets.Add(entitySetInstance);

                        // Project ids are collected so their critical-path data can be invalidated
                        // after all updates finish.
                        if (entitySetInstance is ProjectSet)
                            updatedProjectIds.Add(fkValue);
                    }
                    catch (Exception ex)
                    {
                        relatedUpdateError = eSetLabel + " update failed: '" + entitySetInstance.GetName() + "' — " + ex.Message;
                        break;
                    }
                }
            }

            // Refresh cached related lists on the probe set, dispatched by instance type.
            var probeSet = new BaseDataSet(GlobalVars);
            // The global list for each dataset type that changed is reloaded. Only the four types
            // tested here have a refresh.
            foreach (var es in updatedSets)
            {
                if (es is ProjectSet)
                    probeSet.GetGlobalProjectSet(true);
                else if (es is UserSet)
                    probeSet.GetGlobalUserSet(true);
                else if (es is CategorySet)
                    probeSet.GetGlobalCategorySet(true);
                else if (es is ClientSet)
                    probeSet.GetGlobalClientSet(true);
            }
            foreach (var pid in updatedProjectIds)
                GlobalVars.InvalidateCriticalPath(pid);

            // Reported even on failure, so the caller knows how many related records changed
            // before the stop.
            nRelatedUpdated = relatedUpdated;

            if (relatedUpdateError != null)
            {
                // For example: "12 tasks updated. Category update failed: ..." states what was
                // already written along with the cause.
                sError = nTasksUpdated.ToString() + " tasks updated. " + relatedUpdateError;
                return false;
            }

            var warningParts = new List<string>();
            // For example, 2 conflicts produce "2 conflicting values resolved — last row used."
            // One conflict uses the singular "value".
            if (conflictingAssignmentCount > 0)
                warningParts.Add(
                    conflictingAssignmentCount.ToString() + " conflicting value" +
                    (conflictingAssignmentCount == 1 ? "" : "s") + " resolved — last row used.");
            warningParts.AddRange(splitAttempted);
            // On success, sError holds the warnings joined by line breaks, or "" when there are
            // none.
            sError = string.Join("\r\n", warningParts);
            return true;
        }

        /// <summary>
        /// Produces a singular display label from an import/export column prefix by
        /// dropping a trailing plural ending (case-insensitive). The <c>"ies"</c> form
        /// is rewritten to <c>"y"</c> so a prefix like "Categories" becomes "Category".
        /// Returns the input unchanged if no plural pattern matches.
        /// </summary>
        private static string SingularizeEntityLabel(string sPrefix)
        {
            if (string.IsNullOrEmpty(sPrefix))
                return sPrefix;
            // The "ies" check comes before the "s" check. Otherwise "Categories" would lose only
            // its last letter and give "Categorie".
            if (sPrefix.EndsWith("ies", StringComparison.OrdinalIgnoreCase))
                return sPrefix.Substring(0, sPrefix.Length - 3) + "y";
            if (sPrefix.EndsWith("s", StringComparison.OrdinalIgnoreCase))
                return sPrefix.Substring(0, sPrefix.Length - 1);
            return sPrefix;
        }

        /// <summary>
        /// Drives entirely off the binding registry.
        /// For each name in the import header that isn't a primary-type column, decide
        /// whether it resolves through the related-entity vocabulary:
        ///   * <c>Prefix.Column</c> (e.g. <c>Category.Name</c>)
        ///     — Prefix must be a registered binding; Column must be a non-readonly
        ///     non-empty-DB descriptor on that binding's EntitySet instance (matched
        ///     by user-facing property name or DB column).
        ///   * Obsolete import field names and the Duplicate / Existing record
        ///     sentinels pass through unchanged.
        ///   * Bare name ambiguous across entities — rejected with a concrete
        ///     "Prefix.Name" hint.
        ///   * Bare name with no home anywhere — rejected as unrecognized.
        /// </summary>
        private bool ValidateRelatedColumns(
            string[] ImportFieldNames,
            Dictionary<string, RelatedEntityBinding> prefixMap,
            HashSet<string> ambiguousNames,
            Dictionary<string, (RecordsetPropertyDescriptor descriptor, string fkColumn)> relatedColumnMap,
            HashSet<string> primaryPropertyNames,
            Dictionary<string, List<string>> propertyPrefixes,
            HashSet<string> obsoleteFieldNames,
            out string sError)
        {
            sError = "";

            var missingFieldNames = new List<string>();
            var ambiguousFieldNames = new List<string>();

            foreach (var raw in ImportFieldNames)
            {
                // Headers are trimmed before every check, so surrounding spaces never make a name
                // unrecognized.
                string sFieldName = raw.Trim();

                if (string.Compare(sFieldName, FIELD_DUPLICATE, true) == 0 ||
                    string.Compare(sFieldName, FIELD_EXISTINGRECORD, true) == 0 ||
                    obsoleteFieldNames.Contains(sFieldName))
                    continue;

                // Primary names pass at once. This runs before the dot check, so a primary column
                // whose name contains a dot is not read as a prefix.
                if (primaryPropertyNames.Contains(sFieldName))
                    continue;

                int dotIdx = sFieldName.IndexOf('.');
                if (dotIdx > 0)
                {
                    string prefix = sFieldName.Substring(0, dotIdx).Trim();
                    string sPropertyName = sFieldName.Substring(dotIdx + 1).Trim();
                    if (!prefixMap.TryGetValue(prefix, out var binding))
                    {
                        // An unregistered prefix makes the whole "Prefix.Column" name unknown. It
                        // is not tried as a bare name.
                        missingFieldNames.Add(sFieldName);
                        continue;
                    }
                    // This uses the same match rule as the column routing in ImportWithRelated:
                    // writable, has a database column, and matches the property or the database
                    // column without regard to case.
                    var descriptor = binding.EntitySet.GetPropertyDescriptors().FirstOrDefault(d =>
                        !d.IsReadOnly && !string.IsNullOrEmpty(d.sDbColumn) &&
                        (string.Equals(d.sProperty, sPropertyName, StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(d.sDbColumn, sPropertyName, StringComparison.OrdinalIgnoreCase)));
                    if (descriptor is null)
                        missingFieldNames.Add(sFieldName);
                }
                else if (ambiguousNames.Contains(sFieldName))
                {
                    ambiguousFieldNames.Add(sFieldName);
                }
                else if (!relatedColumnMap.ContainsKey(sFieldName))
                {
                    missingFieldNames.Add(sFieldName);
                }
            }

            if (!missingFieldNames.Any() && !ambiguousFieldNames.Any())
                return true;

            var errParts = new List<string>();

            if (missingFieldNames.Any())
            {
                errParts.Add("Unrecognized field name(s): " +
                    string.Join(", ", missingFieldNames));
            }

            if (ambiguousFieldNames.Any())
            {
                var details = ambiguousFieldNames.Select(name =>
                {
                    // If no prefix list exists for the name, an empty list is used so the message
                    // can still be built.
                    propertyPrefixes.TryGetValue(name, out var prefixList);
                    if (prefixList is null)
                        prefixList = new List<string>();
                    var refs = string.Join(", ", prefixList.Select(p => "\"" + p + "." + name + "\""));
                    // For example, a name offered by two prefixes yields one line that lists both
                    // prefixes and suggests the two quoted "Prefix.Name" forms.
                    return "'" + name + "' exists in " + string.Join(", ", prefixList) +
                        ". Rename the column to one of: " + refs + ".";
                });
                errParts.Add("Ambiguous field name(s):\r\n    " + string.Join("\r\n    ", details));
            }

            // Unknown and ambiguous names are reported together, separated by blank lines,
            // followed by the same advice text as CheckDataForImport.
            sError = string.Join("\r\n\r\n", errParts) + "\r\n\r\n";
            sError +=
                "To find the correct field name, open the relevant record list " +
                "(for example, Tasks, Projects, Users, or Categories), click any row, " +
                "and observe the Properties panel. The label shown there is the exact name to use as a column header in your import file.";
            return false;
        }


        /// <summary>
        /// Reserved header names. Header checks compare them after trimming and without regard to
        /// case, and skip them as property names.
        /// </summary>
        public static string FIELD_DUPLICATE = "Duplicate";
        public static string FIELD_EXISTINGRECORD = "Existing record";

        public static string VALUE_DISREGARD = "Disregard";

    }
}
