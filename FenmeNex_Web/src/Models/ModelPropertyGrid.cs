/*
 * Builds a tree grid model that lists an object's editable properties by category, each row
 * carrying ready-made HTML for its editor. A caller sets the public selection strings, then calls
 * BuildTreeGridModel(), which encodes them, sets one bDataType flag, picks the property source and
 * header label, description and image, and passes PropertyDescriptors to the list overload. That
 * overload makes one top-level row per category with a child table of property rows, whose HTML
 * comes from BuildPropertyHtmlEditorTemplate. The private fields sObjectType, sTableName and
 * sRecordId are written into rows and scripts, so each builder sets them before the grid is built.
 * Errors end up in a caption or label instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using Infragistics.Web.Mvc;
using cysafen;
using wipdata;
using rptdata;

namespace FenmeNex_Web.Models
{
    // *********************************************
    // Class: ModelPropertyGrid
    // There appears to be some issues adding editors for properties 
    // the platform types (such as string, int, etc.). However, custom
    // types work well. For this reason, this in-house class was created
    // to display a treegrid with properties.
    // *********************************************
    public class ModelPropertyGrid
    {
        // *********************************************
        // Public properties
        // *********************************************
        public TreeGridModel TreeGridModel;
        /// <summary>
        /// Compared with "VIEWSETTINGS" to turn on the settings path, and written as the first
        /// argument of the client-property save calls; BuildTreeGridModel output-encodes it in
        /// place.
        /// </summary>
        public string PropertyType = "";
        /// <summary>
        /// Matched against the LOCKDATERANGESGRID content type, parsed as a WIP group name, handed
        /// to the Qb models and embedded in recordset change handlers.
        /// </summary>
        public string ContentType = "";
        /// <summary>
        /// Its lowercased copy chooses the type flag; the unlowered value is used to create an
        /// object by type name and is passed to client save calls.
        /// </summary>
        public string SelectedDataType = "";
        public string SelectedTable = "";
        /// <summary>
        /// May carry a "NO-PROJECT-TASK-ID" marker, which sets bProjectWithoutTasks and is then
        /// stripped from this field, but not from the raw copy used for queries.
        /// </summary>
        public string SelectedRecordId = "";
        public string SelectedCellTable = "";
        public string SelectedCellColumnId = "";
        /// <summary>
        /// URL-decoded and applied to the display options before the settings descriptors are read,
        /// so the settings editors show these values.
        /// </summary>
        public string PropertyValuesJsonString = "";
        /// <summary>
        /// Passed to CreateDisplayOptionsFromContentType after only StripJavaScriptTag, so its JSON
        /// is not output-encoded.
        /// </summary>
        public string FilterJsonString = "";
        // Object type strings
        public bool bDataTypeRecordset = false;
        /// <summary>
        /// Each bDataType flag is recomputed at the start of BuildTreeGridModel, and the else-if
        /// chain there acts on the first true flag in the order recordset, barcode defaults, WIP
        /// item, subscription, settings, report object, report style, then the three Qb flags.
        /// </summary>
        public bool bDataTypeBarcodeDefaults = false;
        public bool bDataTypeSubscription = false;
        public bool bDataTypeSettings = false;
        /// <summary>
        /// Set in BuildTreeGridModel, possibly swapped for a lock-dates set or an embedded-column
        /// record, and read by BuildTreeGridModelForRecordset, which returns without building when
        /// it is null.
        /// </summary>
        private BaseDataSet Recordset = null; // The property source, if applicable
        // WorkItem pending values
        public bool bProjectWithoutTasks = false;
        // Report objects to handle "NewObject" stuff
        public bool bDataTypeRptObject = false;
        public bool bDataTypeRptStyle = false;
        // WIP property grid
        public bool bDataTypeWipItem = false;
        // QuickBooks pending properties
        public bool bDataTypeQbCustomers = false;
        /// <summary>
        /// Both export flags lead to BuildTreeGridModelForQuickBooksExport, with 0 for time and 1
        /// for expenses.
        /// </summary>
        public bool bDataTypeQbExportTime = false;
        public bool bDataTypeQbExportExpenses = false;
        /// <summary>
        /// Type name of the loaded object, written to each row's COL_ROWOBJECTTYPE, to
        /// data-objecttype and to the dropdown panel script; paths that never assign it leave the
        /// previous value, "" on a fresh instance.
        /// </summary>
        private string sObjectType = "";
        /// <summary>
        /// Written only to each row's COL_DBTABLE column; the client event calls and data
        /// attributes use SelectedTable instead.
        /// </summary>
        private string sTableName = "";
        /// <summary>
        /// Row GUID and the record id passed to the modal dialog; filled from the recordset's GUID
        /// or from a report object's sGuid.
        /// </summary>
        private string sRecordId = "";
        /// <summary>
        /// Header texts shown above the grid; BuildTreeGridModel clears them and then assigns
        /// defaults or type-specific values.
        /// </summary>
        public string ObjectTypeLabel = "Edit properties";
        public string ObjectDescriptionLabel = "Click an item to view and edit properties below";
        /// <summary>
        /// Header image as a base64 data URL string, built from an image name at 256 preferred
        /// size; it is null for a moment while BuildTreeGridModel runs.
        /// </summary>
        public string ObjectImageButtonBase64UrlString = "";
        // Fill-in statics
        public string COL_PROPVALUE = "COL_PROPVALUE";
        /// <summary>
        /// Column name of the visible column that holds each property's editor HTML; category
        /// header rows keep it empty.
        /// </summary>
        public string COL_PROPEDITORHTML = "COL_PROPEDITORHTML";
        
        // *********************************************
        // Constructor
        // *********************************************
        public ModelPropertyGrid()
        {
            GlobalVars Glb = SessionData.GetStGlobalVarsFromSession();
            // The view gets this placeholder grid, captioned "No properties", whenever no build
            // path replaces it, for example for subscriptions or an access denial.
            TreeGridModel = new TreeGridModel();
            // A fresh GUID suffix gives each instance's grid a distinct ID.
            TreeGridModel.ID = "StPropertyGrid-" + Guid.NewGuid().ToString();
            TreeGridModel.Caption = "No properties";
        }

        // *********************************************
        // Public methods
        // *********************************************

        // ---------------------------------------------
		// Function: BuildTreeGridModel
		// ---------------------------------------------
		public void BuildTreeGridModel()
        {
            // An exception anywhere in the selection chain ends in the catch below, which shows an
            // Error label; the sub-builders catch their own errors and turn them into a grid
            // caption.
            try
            {
                GlobalVars Glb = SessionData.GetStGlobalVarsFromSession();
				// These raw copies are taken before encoding: QueryById, the display options, the
				// embedded-column lookup and the backup type check use the unencoded values, while
				// the flags, labels and HTML attributes use the encoded fields.
				string sSelectedRecordId = SelectedRecordId;
                string sSelectedCellTable = SelectedCellTable;
                string sSelectedCellColumnId = SelectedCellColumnId;
                string sSelectedTable = SelectedTable;
                string sSelectedDataType = SelectedDataType;

                // Encode the output here
                PropertyType = FenmeNex_Web.Controllers.HomeController.OutputEncodeValue(PropertyType);
                ContentType = FenmeNex_Web.Controllers.HomeController.OutputEncodeValue(ContentType);
                SelectedDataType = FenmeNex_Web.Controllers.HomeController.OutputEncodeValue(SelectedDataType);
                SelectedTable = FenmeNex_Web.Controllers.HomeController.OutputEncodeValue(SelectedTable);
                SelectedRecordId = FenmeNex_Web.Controllers.HomeController.OutputEncodeValue(SelectedRecordId);
                SelectedCellTable = FenmeNex_Web.Controllers.HomeController.OutputEncodeValue(SelectedCellTable);
                SelectedCellColumnId = FenmeNex_Web.Controllers.HomeController.OutputEncodeValue(SelectedCellColumnId);
                PropertyValuesJsonString = FenmeNex_Web.Controllers.HomeController.OutputEncodeValue(PropertyValuesJsonString);
                FilterJsonString = FenmeNex_Web.Controllers.HomeController.StripJavaScriptTag(FilterJsonString);

                string sDataTypeLower = "";

                // A null or empty data type leaves sDataTypeLower as "", so no lowercase
                // comparison can match and only the settings, project-marker and WIPITEM flags can
                // still become true.
                if (!String.IsNullOrEmpty(SelectedDataType))
                    sDataTypeLower = SelectedDataType.ToLower();

                // "NOTABLE" counts as no table, and because the recordset source needs a non-empty
                // table, no recordset is created for it.
                if (SelectedTable == "NOTABLE") SelectedTable = "";

                // Determines if type is a child of BaseDataSet
                bDataTypeRecordset = sDataTypeLower == "cysafen.basedataset";
                bDataTypeBarcodeDefaults = sDataTypeLower == "barcodedefaults";
                bDataTypeSubscription = sDataTypeLower == "subscription";
                // The settings flag compares the encoded PropertyType case-sensitively, unlike the
                // lowercased data-type checks.
                bDataTypeSettings = PropertyType == "VIEWSETTINGS";
                // The marker is tested before it is stripped below; a null SelectedRecordId throws
                // here and ends in the outer catch.
                bProjectWithoutTasks = SelectedRecordId.Contains("NO-PROJECT-TASK-ID");
                bDataTypeRptObject = sDataTypeLower == "rptdata.rptobject";
                bDataTypeRptStyle = sDataTypeLower == "rptdata.rptstyle";
                // Compared exactly and case-sensitively against the encoded table name.
                bDataTypeWipItem = SelectedTable == "WIPITEM";
                bDataTypeQbCustomers = sDataTypeLower == "qbcustomerquery";
                bDataTypeQbExportTime = sDataTypeLower == "qbexporttime";
                bDataTypeQbExportExpenses = sDataTypeLower == "qbexportexpenses";

                // The marker with the tilde is removed first, so "NO-PROJECT-TASK-ID~123" becomes
                // "123"; removing the bare marker first would leave "~123".
                SelectedRecordId = SelectedRecordId.Replace("NO-PROJECT-TASK-ID~", "");
                SelectedRecordId = SelectedRecordId.Replace("NO-PROJECT-TASK-ID", "");

                // Backup method to catch objects that are not derived from BaseDataSet
                if (!bDataTypeRecordset && !string.IsNullOrEmpty(sSelectedRecordId) && sSelectedRecordId != "SETTINGS")
                {
                    BaseDataSet RecordsetTest = new BaseDataSet(Glb).GetRecordSet(sSelectedRecordId, SelectedTable); // Usually for new rows
					if (RecordsetTest != null) bDataTypeRecordset = true;
                    else
                    {
                        // Through the as-cast, an object that is not a BaseDataSet yields null and
                        // leaves the flag false.
                        RecordsetTest = Globals.CreateObjectFromTypeWithGlobalVars(SelectedDataType, Glb) as BaseDataSet;
						if (RecordsetTest != null) bDataTypeRecordset = true;
                    }
				}
                    
                // Cleared here and given default values once the property source is chosen; an
                // exception in between reaches the catch, which sets all three again.
                ObjectTypeLabel = "";
                ObjectDescriptionLabel = "";
                ObjectImageButtonBase64UrlString = null;

                // Backup for WIP item editing item properties for the two summary records: Payroll/Collections, Expenses
                if (bDataTypeWipItem)
                {
                    // Forcing this off lets the WIP branch run, because the else-if chain checks
                    // the recordset flag first and the backup above may have set it.
                    bDataTypeRecordset = false;
                }

                // Get the property source
                Recordset = null;
                // A recordset is created from the table name only, and only when the flag is set
                // and both the table and the stripped record id are non-empty.
                if (bDataTypeRecordset && !string.IsNullOrEmpty(SelectedTable) && !string.IsNullOrEmpty(SelectedRecordId))
                {
                    Recordset = new BaseDataSet(Glb).CreateRecordSetFromTable(SelectedTable);
                }

                // Fill-in - Needed for another case of timesheetlocks that don't fill-in being recognized as a basedataset.
                if (Recordset != null && 
                    ContentType == BaseDataSet.CONTENTTYPE.LOCKDATERANGESGRID.ToString())
                {
                    // For the lock-date-ranges content type, the table-based recordset is replaced
                    // by the lock dates set for this record id; this happens only when a recordset
                    // was created first.
                    Recordset = new BaseDataSet(Glb).GetTimesheetLockDatesSet(SelectedRecordId);
                }

                // Default header for every path; the branches below override it when they find
                // their object.
                ObjectTypeLabel = "Edit properties";
                ObjectDescriptionLabel = "Click an item to view and edit properties below";
                ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.DATABASE, 256));

                // When the flag is set but no recordset exists and the table is empty, the default
                // header stays and the placeholder grid remains.
                if (bDataTypeRecordset)
                {
                    // QueryById below uses the raw id, with any project marker still in it;
                    // HasRecord then decides between the grid and the ID FAILED header.
                    if (Recordset != null)
                    {
                        // Load data if available
                        Recordset.QueryById(sSelectedRecordId);

                        // Create dispaly options from content type
                        BaseDisplayOptions Options = FenmeNex_Web.Controllers.HomeController.CreateDisplayOptionsFromContentType(
                            sSelectedDataType, FilterJsonString);

                        // Check for embedded column
                        if (!String.IsNullOrEmpty(sSelectedCellTable) && !String.IsNullOrEmpty(sSelectedCellColumnId))
                        {
                            // The out parameter replaces Recordset with the record behind the
                            // selected cell's table and column, so every field read below comes
                            // from that replacement.
                            new BaseDataSet(Glb).QueryEmbeddedColumnRecord(Options, Recordset, sSelectedCellTable, sSelectedCellColumnId, out Recordset);
                        }

                        // These three fields are written into every property row and script, so
                        // they must be set before BuildTreeGridModelForRecordset runs.
                        sTableName = Recordset.sDbTable;
                        sRecordId = Recordset.GetGUID();
                        sObjectType = Recordset.GetType().ToString();
                        ObjectTypeLabel = Recordset.GetDisplayName();
                        ObjectDescriptionLabel = Recordset.GetDisplayDesc();
                        ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Recordset.GetImageName(), 256));

						// Check record status
						if (Recordset.HasRecord())
                        {
                            // Check ui access rights
                            string sErrMsg = "";
                            // When the check fails, the grid keeps its placeholder and its caption
                            // becomes the returned error message.
                            bool bUIAccessAllowed = new BaseDataSet(Glb).UIActionAccessToRecordsetProperties(Recordset, out sErrMsg);

							if (bUIAccessAllowed) BuildTreeGridModelForRecordset(); 
                            else TreeGridModel.Caption = sErrMsg;

                        }
						else
						{
							// No Record test
			                ObjectTypeLabel = "Edit properties";
							// The raw id follows the "ID FAILED: " prefix, so the marker text, if
							// present, is shown too.
							ObjectDescriptionLabel = "ID FAILED: " + sSelectedRecordId;
							ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.DATABASE, 256));
						}
					}
                    else if (!String.IsNullOrEmpty(SelectedTable))
                    {
                        // Shown when the recordset flag is set but no recordset was built; the
                        // encoded data type and table go into the description.
                        ObjectTypeLabel = "Unknown type: ";
                        ObjectDescriptionLabel = "Data type: " + SelectedDataType + ", Table: " + SelectedTable;
                        ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.WARNING, 256));
                    }
                }
                else if (bDataTypeBarcodeDefaults)
                {
					ObjectTypeLabel = "Barcode Defaults";
                    ObjectDescriptionLabel = "Default barcode values to help reduce the number of scans";
                    ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.BARCODE, 256));
                    // Labels are set first; the barcode builder then replaces the grid or, on
                    // error, sets its caption.
                    BuildTreeGridModelForBarcodeDefaults();
                }
                // WIP property grid
                else if (bDataTypeWipItem)
                {
                    // This item is built only for its display name and description; the grid uses
                    // the item found in the session below.
                    WipItem Item = new WipItem(new WipData(Glb));
                    ObjectTypeLabel = Item.sDisplayName;
                    ObjectDescriptionLabel = Item.sDisplayDesc;
                    ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.WIPJOBS, 256));

                    WipData.WIP_GROUP eWipGroup = WipData.WIP_GROUP.WIP_GROUP_PROJ; // parse the group id
                    // ContentType names the WIP group; Enum.TryParse here is case-sensitive and
                    // also accepts a numeric string.
                    Enum.TryParse(ContentType, out eWipGroup);

                    // An id that the session does not hold leaves the WIP header shown with the
                    // placeholder grid.
                    WipItem TestItem = SessionData.FindWipItemById(SelectedRecordId, eWipGroup);
                    if (TestItem != null)
                    {
                        // Queried properties for 1st subset table
                        BuildTreeGridModelForWipItem(TestItem);
                    }
                }
                else if (bDataTypeSubscription)
                {
                    // Only the header is set for subscriptions; no grid is built, so "No
                    // properties" stays.
                    ObjectTypeLabel = "Subscription";
                    ObjectDescriptionLabel = "Number of licensed users and payment info";
                    ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.SUBSCRIPTION, 256));
                }
                else if (bDataTypeSettings)
                {
                   // Content type
                   ObjectTypeLabel = "Settings";
                   // Settings labels come first; BuildTreeGridModelForViewSettings then builds the
                   // grid or sets a "No settings" caption.
                   ObjectDescriptionLabel = "How to display this page";
                   ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.GRID, 256));

                    // Default
                    BuildTreeGridModelForViewSettings();
                }
                else if (bDataTypeRptObject)
                {
					// Report objects - new report objects to handle #NEW button
                    string sNewUnescViewName = Uri.UnescapeDataString(SelectedTable);
                    // Uri.UnescapeDataString leaves '+' as it is, so "My+Report" only becomes "My
                    // Report" here; a literal plus in a name turns into a space as well.
                    sNewUnescViewName = sNewUnescViewName.Replace("+", " "); // doesn't unescape
                    ModelReport TestReport = new ModelReport();
                    // A null result leaves the default header and the placeholder grid.
                    DisplayObject Obj = TestReport.GetRptDisplayObject(sNewUnescViewName, SelectedRecordId);

					if (Obj != null)
                    {
                        ObjectTypeLabel = Obj.GetDisplayName();
                        ObjectDescriptionLabel = Obj.GetDisplayDesc();
                        ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Obj.GetImageName(), 256));

                        // Set before the build so every row and dropdown script carries the report
                        // object's type; sRecordId is set inside
                        // BuildTreeGridModelForReportObject.
                        sObjectType = Obj.GetType().ToString();

                        // Queried properties for 1st subset table
                        BuildTreeGridModelForReportObject(Obj);
                    }
                }
                else if (bDataTypeRptStyle)
                {
                    // Report objects - new report objects to handle #NEW button
                    string sNewUnescViewName = Uri.UnescapeDataString(SelectedTable);
                    // Same '+' to space conversion as on the report object path, since the table
                    // holds the escaped view name.
                    sNewUnescViewName = sNewUnescViewName.Replace("+", " "); // doesn't unescape
                    ModelReport TestReport = new ModelReport();
					// Unlike the report object path, sObjectType and sRecordId keep their earlier
					// values here.
					RptStyle Obj = TestReport.GetRptStyle(sNewUnescViewName, SelectedRecordId);

                    if (Obj != null)
                    {
                        ObjectTypeLabel = Obj.sName;
                        ObjectDescriptionLabel = "Report style";
                        ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.TEXT, 256));

                        // Queried properties for 1st subset table
                        BuildTreeGridModelForReportStyle(Obj);
                    }
                }
                else if (bDataTypeQbCustomers)
                {
                    // The customer query descriptors are read with ContentType passed to the
                    // model.
                    ObjectTypeLabel = "QuickBooks Customers";
                    ObjectDescriptionLabel = "Query customers by choices";
                    ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.QUICKBOOKS, 256));

                    // Default
                    BuildTreeGridModelForQuickBooksCustomerQuery();
                }
                else if (bDataTypeQbExportTime)
                {
                    ObjectTypeLabel = "QuickBooks Employee Time";
                    ObjectDescriptionLabel = "Query time logs by choices";
                    ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.QUICKBOOKS, 256));

                    // 0 selects the time descriptors.
                    BuildTreeGridModelForQuickBooksExport(0);
                }
                else if (bDataTypeQbExportExpenses)
                {
                    ObjectTypeLabel = "QuickBooks Employee Expenses";
                    ObjectDescriptionLabel = "Query expenses by choices";
                    ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.QUICKBOOKS, 256));

                    // Any value other than 0 selects the expense descriptors.
                    BuildTreeGridModelForQuickBooksExport(1);
                }
            }
            catch (Exception error)
            {
                // The exception message becomes the header description; the grid keeps whatever
                // value it had when the exception was thrown.
                string sError = error.Message;

                ObjectTypeLabel = "Error";
                ObjectDescriptionLabel = sError;
                ObjectImageButtonBase64UrlString = Images.GetBase64UrlString(Images.GetImageByPreferredSizeStatic(Images.ALERT, 256));
            }
        }

        // ---------------------------------------------
		// Function: BuildTreeGridModelForRecordset - Uses properties 
        // available from the BaseDataSet for the generic Pro/CRM table
        // ---------------------------------------------
        public void BuildTreeGridModelForRecordset()
        {
			// With no recordset the grid is left unchanged.
			if (Recordset == null) return;

            try
            {
                // The descriptors are copied into a List<PropertyDescriptor> because a List of a
                // derived descriptor type cannot be passed as one, since generic lists are
                // invariant.
                List<RecordsetPropertyDescriptor> RawProps = Recordset.GetPropertyDescriptors();
                List<PropertyDescriptor> Props = new List<PropertyDescriptor>();
                Props.AddRange(RawProps);
                BuildTreeGridModel(Props);
            }
            catch (Exception error)
            {
                // A new grid with only an HTML-encoded caption replaces any partly built one; it
                // gets no GUID ID.
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }

        // ---------------------------------------------
        // Function: BuildTreeGridModel - Reserved for future custom properties
        // ---------------------------------------------
        public void BuildTreeGridModel(List<PropertyDescriptor> Properties)
        {
            try
            {
                // The main and child tables share one column layout so that the grid binds both
                // levels by the same column names.
                DataTable MainTable = new DataTable();
                MainTable.Columns.Add(BaseDataSet.COL_DBTABLE);
                MainTable.Columns.Add(BaseDataSet.COL_GUID);
                MainTable.Columns.Add(BaseDataSet.COL_ROWOBJECTTYPE);
                MainTable.Columns.Add(BaseDataSet.COL_PROPERTYNAME);
                MainTable.Columns.Add(BaseDataSet.COL_PROPERTYID);
                MainTable.Columns.Add("Category");
                MainTable.Columns.Add("Property");
                MainTable.Columns.Add(COL_PROPVALUE);
                MainTable.Columns.Add(COL_PROPEDITORHTML);
                // Typed as DataTable because it is the ChildDataKey set below; each category
                // header row holds its own child table here.
                MainTable.Columns.Add("Children", typeof(DataTable));

                // A category is handled only on its first appearance in CategoryList, so
                // categories A, B, A give two header rows and A's child table holds both A
                // properties; a category whose trimmed name is "---" matches this sentinel on
                // first sight and gets no row.
                string sLastCategory = "---";
                // Get unique list
                List<string> CategoryList = new List<string>();
                foreach (PropertyDescriptor Property in Properties)
                {
                    // Non-browsable properties are skipped here and in the child build, so a
                    // category whose properties are all hidden gets no header row.
                    if (!Property.IsBrowsable) continue;

                    // Trimming merges "General " with "General".
                    string sCategory = Property.Category.Trim();
                    if (CategoryList.IndexOf(sCategory) < 0)
                    {
                        CategoryList.Add(sCategory);

                        // "Reset" row if previous row is categrory header
                        if (sCategory != sLastCategory)
                        {
                            // Create new subcategory table
                            DataTable ChildTable = BuildPropertyDataTableByCategory(Properties, sCategory);

                            // A header row repeats the category in both Category and Property and
                            // has empty value and editor cells.
                            DataRow Row = MainTable.NewRow();
                            // Category is the grid's primary key, so child rows use "category~id"
                            // to stay distinct from headers and from each other.
                            Row["Category"] = sCategory;
                            Row["Property"] = sCategory;
                            Row[COL_PROPVALUE] = "";
                            Row[COL_PROPEDITORHTML] = "";
                            Row["Children"] = ChildTable;
                            MainTable.Rows.Add(Row);

                            sLastCategory = sCategory; // Reset last category
                        }
                    }
                }

                // The placeholder is replaced by a new grid with a new GUID ID.
                TreeGridModel = new TreeGridModel();
                TreeGridModel.ID = "StPropertyGrid-" + Guid.NewGuid().ToString();
                TreeGridModel.AutoGenerateColumns = true;
                // Keys are unique only while no two browsable properties in one category share an
                // id from GetPropertyId.
                TreeGridModel.PrimaryKey = "Category";
                TreeGridModel.ChildDataKey = "Children";
                TreeGridModel.DataSource = MainTable;
                // Binding comes before the column settings because AutoGenerateColumns creates the
                // columns at bind time; the indices taken from MainTable assume the same column
                // order.
                TreeGridModel.DataBind();

                // After hiding these columns, only Property and the editor HTML column are shown,
                // besides the child rows.
                TreeGridModel.Columns[MainTable.Columns.IndexOf(BaseDataSet.COL_DBTABLE)].Hidden = true;
                TreeGridModel.Columns[MainTable.Columns.IndexOf(BaseDataSet.COL_GUID)].Hidden = true; 
                TreeGridModel.Columns[MainTable.Columns.IndexOf(BaseDataSet.COL_ROWOBJECTTYPE)].Hidden = true; 
                TreeGridModel.Columns[MainTable.Columns.IndexOf(BaseDataSet.COL_PROPERTYNAME)].Hidden = true;
                TreeGridModel.Columns[MainTable.Columns.IndexOf(BaseDataSet.COL_PROPERTYID)].Hidden = true;
                TreeGridModel.Columns[MainTable.Columns.IndexOf("Category")].Hidden = true;
                TreeGridModel.Columns[MainTable.Columns.IndexOf(COL_PROPVALUE)].Hidden = true;
                TreeGridModel.Columns[MainTable.Columns.IndexOf("Property")].ColumnCssClass = "searchableitem";

                TreeGridModel.ShowHeader = false;
                TreeGridModel.AlternateRowStyles = false;
                // AutoCommit lets the grid commit user edits in cells.
                TreeGridModel.AutoCommit = true; // 'Enables the user to add, edit, and delete data into cells.
                TreeGridModel.Indentation = "15%";
                // These client handlers are called by name, so the page must define functions with
                // these names.
                TreeGridModel.ClientEvents = new Dictionary<string, string>
                {
                    { "rendered", "OnPropertyGridRendered" },
                    { "rowCollapsed", "OnPropertyGridRowCollapsed" },
                    { "rowExpanded", "OnPropertyGridRowExpanded" }, 
                };
            }
            catch (Exception error)
            {
                // On failure a new grid shows only the HTML-encoded message.
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }

        // ---------------------------------------------
        // Function: BuildPropertyDataTableByCategory - Reserved for future custom properties
        // ---------------------------------------------
        protected DataTable BuildPropertyDataTableByCategory(List<PropertyDescriptor> Properties, string sCategory)
        {
            // Same columns as the main table, in the same order, so that the child level binds
            // like the parent.
            DataTable ReturnTable = new DataTable();
            ReturnTable.Columns.Add(BaseDataSet.COL_DBTABLE);
            ReturnTable.Columns.Add(BaseDataSet.COL_GUID);
            ReturnTable.Columns.Add(BaseDataSet.COL_ROWOBJECTTYPE);
            ReturnTable.Columns.Add(BaseDataSet.COL_PROPERTYNAME);
            ReturnTable.Columns.Add(BaseDataSet.COL_PROPERTYID);
            ReturnTable.Columns.Add("Category");
            ReturnTable.Columns.Add("Property");
            ReturnTable.Columns.Add(COL_PROPVALUE);
            ReturnTable.Columns.Add(COL_PROPEDITORHTML);
            ReturnTable.Columns.Add("Children", typeof(DataTable));

            // The full list is scanned once for every category, so the work grows with categories
            // times properties.
            foreach (PropertyDescriptor Property in Properties)
            {
                if (!Property.IsBrowsable) continue;

                // For recordset descriptors the id is the database column; for others it is the
                // property name.
                string sId = GetPropertyId(Property);
                string sSubcategory = Property.Category.Trim();

                // Only add items nested under their own category. Use the ID field as a unique identifier instead of search/filter by category
                if (sSubcategory == sCategory)
                {
                    DataRow Row = ReturnTable.NewRow();
                    // The instance fields set during selection are written into every row; rows
                    // built before they are assigned get their old or empty values.
                    Row[BaseDataSet.COL_ROWOBJECTTYPE] = sObjectType; // may need to clear/update if builidng for a new table entirely!
                    Row[BaseDataSet.COL_DBTABLE] = sTableName; // may need to clear/update if builidng for a new table entirely!
                    Row[BaseDataSet.COL_GUID] = sRecordId; // may need to clear/update if builidng for a new table entirely!
                    Row[BaseDataSet.COL_PROPERTYNAME] = Property.Name;
                    Row[BaseDataSet.COL_PROPERTYID] = sId;
                    // For a property with id CUSTNAME in category General, the key is
                    // "General~CUSTNAME".
                    Row["Category"] = sSubcategory + "~" + sId;
                    Row["Property"] = Property.Name;
                    // Values are read with a null component, so each descriptor must supply its
                    // own value source.
                    Row[COL_PROPVALUE] = Property.GetValue(null);
                    // Each row's editor HTML is built once here, when the row is created.
                    Row[COL_PROPEDITORHTML] = BuildPropertyHtmlEditorTemplate(Property);
                    ReturnTable.Rows.Add(Row);
                }
            }

            return ReturnTable;
        }

        // ---------------------------------------------
        // Function: BuildPropertyHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildPropertyHtmlEditorTemplate(PropertyDescriptor Property)
        {
            // A missing descriptor or property type goes to the plain text editor.
            if (Property == null || Property.PropertyType == null)
                return BuildStringPropertyHtmlEditorTemplate(Property);

            Type PropType = Property.PropertyType;

            // Check for password property attribute
            IEnumerable<PasswordPropertyTextAttribute> FilteredAttribute = Property.Attributes.OfType<PasswordPropertyTextAttribute>();
            // Masking is applied through BuildPropertyStyleString; this lookup does not change
            // which editor is chosen.
            PasswordPropertyTextAttribute ApplicableAttribute = FilteredAttribute.FirstOrDefault();
            bool bIsMasked = ApplicableAttribute != null;

            // Check for column value type attribute
            IEnumerable<ColumnValueTypeAttribute> FilteredColValTypeAttribute = Property.Attributes.OfType<ColumnValueTypeAttribute>();
            ColumnValueTypeAttribute ApplicableColValTypeAttribute = FilteredColValTypeAttribute.FirstOrDefault();
            // A ColumnValueTypeAttribute whose ValueType is DateTime makes a property of any CLR
            // type, such as a string column holding dates, use the date-time editor.
            bool bIsDateTime = ApplicableColValTypeAttribute != null && ApplicableColValTypeAttribute.ValueType != null && ApplicableColValTypeAttribute.ValueType == typeof(DateTime);
            if (bIsDateTime) PropType = typeof(DateTime); // reassign class type to input type

            // Parse strings
            if (PropType == typeof(string))
            {
                // Branches are tested in order and the first match wins, so a yes/no recordset
                // string gets the Yes/No select and not a text box.
                string sInputType = "text";
                if (this.IsYesNo(Property))
                    return this.BuildBoolPropertyHtmlEditorTemplate(Property);
                else
                    return this.BuildStringPropertyHtmlEditorTemplate(Property, sInputType);
            }
            // Showing only datefields - datetimepicker doesn't seem to have a time only mode
            else if (PropType == typeof(DateTime))
            {
                // The datetime-local input shows both date and time.
                return BuildDateTimePropertyHtmlEditorTemplate(Property);
            }
            else if (PropType == typeof(bool) || this.IsYesNo(Property))
            {
                // Non-string yes/no recordset properties also reach the Yes/No select here.
                return BuildBoolPropertyHtmlEditorTemplate(Property);
            }
            else if (PropType == typeof(TreeListItem))
            {
                // TreeListItem values get a select whose options come from the descriptor.
                return BuildComboPropertyHtmlEditorTemplate(Property);
            }
            else if (PropType == typeof(MultilineRecordsetTextProperty))
            {
                // Both multiline text property types render as a textarea.
                return BuildMultiLinePropertyHtmlEditorTemplate(Property);
            }
            else if (PropType == typeof(MultilineTextProperty))
            {
                return BuildMultiLinePropertyHtmlEditorTemplate(Property);
            }
            else if (PropType == typeof(MultilineDialogRecordsetTextProperty))
            {
                // Both modal multiline types render a clickable box with the edit icon that opens
                // a dialog.
                return BuildModalDialogHtmlEditorTemplate(Property, Images.EDIT); 
            }
            else if (PropType == typeof(MultilineModalDialogTextProperty))
            {
                return BuildModalDialogHtmlEditorTemplate(Property, Images.EDIT);
            }
            else if (PropType == typeof(Color))
            {
                // Colors use an HTML color input.
                return BuildColorPropertyHtmlEditorTemplate(Property);
            }
            else if (PropType == typeof(FolderProperty))
            {
                // These property types share the dropdown panel editor and differ only in icon;
                // the icon may be overridden for the Rights and EmailNotification ids.
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.FOLDER_OPENED);
            }
            else if (PropType == typeof(AttachmentsProperty))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.DOCUMENT_ENABLED);
            }
            else if (PropType == typeof(ObjectUserAssignProperty))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.RECORD_USER_ENABLED);
            }
            else if (PropType == typeof(TaskUserAssignProperty))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.RECORD_USER_ENABLED);
            }
            else if (PropType == typeof(CheckListProperty))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.CHECK);
            }
            else if (PropType == typeof(TaskLinkDetails))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.LINKED);
            }
            else if (PropType == typeof(InventoryLocationsProperty))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.RECORD_INVENTORY_ENABLED);
            }
            else if (PropType == typeof(BillingDateRangesProperty))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.CALENDAR_ENABLED);
            }
            else if (PropType == typeof(InventoryBomProperty))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.RECORD_INVBOM_ENABLED);
            }
            else if (PropType == typeof(RptStylesProperty))
            {
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.EDIT);
            }
            else if (PropType == typeof(decimal) || Property.PropertyType == typeof(double) || Property.PropertyType == typeof(int))
            {
                // Numbers use a text input; the string editor formats double and decimal values,
                // while int values appear as ToString gives them.
                string sInputType = "text";
                return this.BuildStringPropertyHtmlEditorTemplate(Property, sInputType);
            }
            else if (PropType == typeof(UploadImageProperty))
            {
                // Upload images also use the dropdown panel, which shows the property's Text
                // rather than its Value.
                return BuildDropdownPanelPropertyHtmlEditorTemplate(Property, Images.IMAGE);
            }
            
            // Default for strings
            return BuildStringPropertyHtmlEditorTemplate(Property);
        }

        // ---------------------------------------------
        // Function: BuildStringPropertyHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildStringPropertyHtmlEditorTemplate(PropertyDescriptor Property, string sInputType = "text")
        {
            // Returns a wrapper div holding one input, followed by the cookie loader image for
            // barcode defaults.
            string sTemplate = "";

            string sIdAttrString = GetHtmlElementIdAttrString(Property);
            string sInputStyleString = BuildPropertyStyleString(Property);
            // The readonly attribute keeps the field focusable but not editable.
            string sReadOnlyString = Property.IsReadOnly ? "readonly" : "";
            string sOnEnterEvent, sOnChange, sOnFocusIn, sOnFocusOut;
            // Text inputs attach only the focus and Enter-key handlers; the change handler is
            // built but not placed in this template.
            BuildJavaScriptEventFunctions(Property, out sOnEnterEvent, out sOnChange, out sOnFocusIn, out sOnFocusOut);
            // Non-empty only for barcode default properties, whose values come back from cookies.
            string sValueLoaderImgHtml = GetValueLoaderHtml(Property); // For Cookies
            string sPropertyDataAttributesString = BuildPropertyDataAttributesString(Property);

            // Ideally, we should set the value as a blank string by default unless the property is set
            string sPropValue = "";
            // A null value leaves the input empty.
            object ValueObj = Property.GetValue(null);
            if (ValueObj != null)
            {
                // Get string value
                sPropValue = Property.GetValue(null).ToString();

                // Correct format for doubles
                if (Property.PropertyType == typeof(double) || 
                    Property.PropertyType == typeof(double) || 
                    Property.PropertyType == typeof(decimal))
                {
                    // The descriptor's format string is used, "F2" by default, so 3.5 becomes
                    // "3.50"; ToString uses the current culture, so the decimal separator follows
                    // it.
                    string sDoubleString = this.GetDoubleFmtString(Property);
                    sPropValue = Convert.ToDouble(ValueObj).ToString(sDoubleString);
                }
            }

            // The data attributes on the wrapper carry the property and object identity for client
            // scripts.
            sTemplate += "<div class=\"d-flex align-items-center container propertycontainer\" " + sPropertyDataAttributesString + 
                " style=\"white-space: nowrap; font-size: calc(7pt + 0.25vw);\">\r\n";
            // The value is attribute-encoded; the id string brings its own surrounding spaces, so
            // the attributes do not run together.
            sTemplate += "    <input" + sIdAttrString + "type =\"" + sInputType + "\" value=\"" + HttpUtility.HtmlAttributeEncode(sPropValue) + "\"" + sOnFocusIn + sOnFocusOut + sOnEnterEvent + 
                sInputStyleString + sReadOnlyString + " >\r\n";
            sTemplate += sValueLoaderImgHtml;
            sTemplate += "</div>";

            return sTemplate;
        }
        
        // ---------------------------------------------
        // Function: BuildDateTimePropertyHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildDateTimePropertyHtmlEditorTemplate(PropertyDescriptor Property)
        {
            string sTemplate = "";
            string sIdAttrString = GetHtmlElementIdAttrString(Property);
            string sInputStyleString = BuildPropertyStyleString(Property);
            string sReadOnlyString = Property.IsReadOnly ? "readonly" : "";
            string sOnEnterEvent, sOnChange, sOnFocusIn, sOnFocusOut;
            BuildJavaScriptEventFunctions(Property, out sOnEnterEvent, out sOnChange, out sOnFocusIn, out sOnFocusOut);
            string sValueLoaderImgHtml = GetValueLoaderHtml(Property);
            string sPropertyDataAttributesString = BuildPropertyDataAttributesString(Property);
            // The value is converted through Globals.StringToDateTime before formatting.
            DateTime PropValue = Globals.StringToDateTime(Property.GetValue(null));
            // This format matches the datetime-local value syntax, including seconds and
            // milliseconds, and step="1" lets the picker show seconds.
            string sPropValue = PropValue.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            // A year before 1970 renders as an empty picker, so default or minimum values are not
            // shown.
            if (PropValue.Year < 1970) sPropValue = "";

            sTemplate += "<div class=\"d-flex align-items-center container propertycontainer\" " + sPropertyDataAttributesString +
                " style=\"white-space: nowrap; font-size: calc(7pt + 0.25vw);\">\r\n";
            // The picker attaches onchange instead of the Enter-key handler.
            sTemplate += "    <input" + sIdAttrString + "type=\"datetime-local\" step=\"1\" value=\"" + sPropValue + "\"" + sInputStyleString + sOnChange + sOnFocusIn + sOnFocusOut + sReadOnlyString + " >\r\n";
            sTemplate += sValueLoaderImgHtml;
            sTemplate += "</div>";

            return sTemplate;
        }
        
        // ---------------------------------------------
        // Function: BuildBoolPropertyHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildBoolPropertyHtmlEditorTemplate(PropertyDescriptor Property)
        {
            string sTemplate = "";
            string sIdAttrString = GetHtmlElementIdAttrString(Property);
            string sInputStyleString = BuildPropertyStyleString(Property);
            // A select ignores readonly, so read-only is expressed as disabled here.
            string sReadOnlyString = Property.IsReadOnly ? "disabled=\"true\"" : "";
            string sOnEnterEvent, sOnChange, sOnFocusIn, sOnFocusOut;
            BuildJavaScriptEventFunctions(Property, out sOnEnterEvent, out sOnChange, out sOnFocusIn, out sOnFocusOut);
            string sValueLoaderImgHtml = GetValueLoaderHtml(Property);
            string sPropertyDataAttributesString = BuildPropertyDataAttributesString(Property);
            // Globals.StringToBool decides which option starts selected.
            bool bIsYes = Globals.StringToBool(Property.GetValue(null));
            string sSelectedYes = bIsYes ? "selected" : "";
            // Exactly one of the two options gets the selected attribute.
            string sSelectedNo = bIsYes ? "" : "selected";

            // Build the customized dropdownlist
            sTemplate += "<div class=\"d-flex align-items-center container propertycontainer\" " + sPropertyDataAttributesString +
                " style=\"white-space: nowrap; font-size: calc(7pt + 0.25vw);\">\r\n";
            sTemplate += "    <select" + sIdAttrString + sInputStyleString + sOnChange + sOnFocusIn + sOnFocusOut + sReadOnlyString  + ">";
            // The client handlers receive "1" for Yes and "0" for No.
            sTemplate += "        <option value=\"1\"" + sSelectedYes + ">Yes</option>";
            sTemplate += "        <option value=\"0\"" + sSelectedNo + ">No</option>";
            sTemplate += "    </select>\r\n";
            sTemplate += sValueLoaderImgHtml;
            sTemplate += "</div>";

            return sTemplate;
        }

        // ---------------------------------------------
        // Function: BuildComboPropertyHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildComboPropertyHtmlEditorTemplate(PropertyDescriptor Property)
        {
            string sTemplate = "";
            string sIdAttrString = GetHtmlElementIdAttrString(Property);
            string sInputStyleString = BuildPropertyStyleString(Property);
            string sReadOnlyString = Property.IsReadOnly ? "disabled=\"true\"" : "";
            string sOnEnterEvent, sOnChange, sOnFocusIn, sOnFocusOut;
            BuildJavaScriptEventFunctions(Property, out sOnEnterEvent, out sOnChange, out sOnFocusIn, out sOnFocusOut);
            string sValueLoaderImgHtml = GetValueLoaderHtml(Property);
            string sPropertyDataAttributesString = BuildPropertyDataAttributesString(Property);
            TypeConverter.StandardValuesCollection DropdownChoices = null;
            // The choices depend on the descriptor subtype; other descriptors give an empty
            // collection and so an empty select.
            BuildPropertyDropdownListChoices(Property, out DropdownChoices);
            object ValueObj = Property.GetValue(null);
            string sPropValue = "";

            // Only a TreeListItem with a non-null Value preselects an option; any other value
            // leaves sPropValue empty.
            if (ValueObj is TreeListItem && ((TreeListItem)ValueObj).Value != null)
                sPropValue = ((TreeListItem)ValueObj).Value.ToString();

            // Build the customized dropdownlist
            sTemplate += "<div class=\"d-flex align-items-center container propertycontainer\" " + sPropertyDataAttributesString + 
                " style=\"white-space: nowrap; font-size: calc(7pt + 0.25vw);\">\r\n";
            // Options are built with a null parent, and the one matching sPropValue is selected.
            string sDropdownList = BaseDataSet.GetHtmlSelectOptionsByParent(DropdownChoices, null, sPropValue);
            sTemplate += "    <select" + sIdAttrString + sInputStyleString + sOnChange + sOnFocusIn + sOnFocusOut + sReadOnlyString + ">";
            sTemplate += sDropdownList;
            sTemplate += "    </select>\r\n";
            sTemplate += sValueLoaderImgHtml;
            sTemplate += "</div>";

            return sTemplate;
        }

        // ---------------------------------------------
        // Function: BuildMultiLinePropertyHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildMultiLinePropertyHtmlEditorTemplate(PropertyDescriptor Property)
        {
            string sTemplate = "";
            string sIdAttrString = GetHtmlElementIdAttrString(Property);
            string sInputStyleString = BuildPropertyStyleString(Property);
            string sReadOnlyString = Property.IsReadOnly ? "readonly" : "";
            string sOnEnterEvent, sOnChange, sOnFocusIn, sOnFocusOut;
            BuildJavaScriptEventFunctions(Property, out sOnEnterEvent, out sOnChange, out sOnFocusIn, out sOnFocusOut);
            string sValueLoaderImgHtml = GetValueLoaderHtml(Property);

            string sPropertyDataAttributesString = BuildPropertyDataAttributesString(Property);
            sTemplate += "<div class=\"d-flex align-items-center container propertycontainer\" " + sPropertyDataAttributesString + 
                " style=\"white-space: nowrap; font-size: calc(7pt + 0.25vw);\">\r\n";
            // The value is HTML-encoded between the tags; a null value gives an empty textarea.
            sTemplate += "    <textarea" + sIdAttrString + sOnFocusIn + sOnFocusOut + sOnEnterEvent + sInputStyleString + sReadOnlyString + " >" + HttpUtility.HtmlEncode(Property.GetValue(null)?.ToString()) + "</textarea>\r\n";
            sTemplate += sValueLoaderImgHtml;
            sTemplate += "</div>";

            return sTemplate;
        }
        
        // ---------------------------------------------
        // Function: BuildColorPropertyHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildColorPropertyHtmlEditorTemplate(PropertyDescriptor Property)
        {
            string sTemplate = "";
            string sIdAttrString = GetHtmlElementIdAttrString(Property);
            string sInputStyleString = BuildPropertyStyleString(Property);
            string sReadOnlyString = Property.IsReadOnly ? "readonly" : "";
            string sOnEnterEvent, sOnChange, sOnFocusIn, sOnFocusOut;
            BuildJavaScriptEventFunctions(Property, out sOnEnterEvent, out sOnChange, out sOnFocusIn, out sOnFocusOut);
            string sValueLoaderImgHtml = GetValueLoaderHtml(Property);
            string sPropertyDataAttributesString = BuildPropertyDataAttributesString(Property);
            // The cast requires the property to hold a Color.
            Color ColorValue = (Color)Property.GetValue(null);
            // Inputs have trouble with the black value
            if (ColorValue == Color.Black || (ColorValue.R == 0 && ColorValue.G == 0 && ColorValue.B == 0))
                ColorValue = Color.White;
            // Any color whose red, green and blue are all zero, transparent black included since
            // alpha is not checked, is shown as white.
            string sPropValue = Globals.ColorToHexString(ColorValue);

            sTemplate += "<div class=\"d-flex align-items-center container propertycontainer\" " + sPropertyDataAttributesString + 
                " style=\"white-space: nowrap; font-size: calc(7pt + 0.25vw);\">\r\n";
            sTemplate += "    <input" + sIdAttrString + "type =\"color\" value=\"" + sPropValue + "\"" + sOnChange + sOnFocusIn + sOnFocusOut + sInputStyleString + sReadOnlyString + " >\r\n";
            sTemplate += sValueLoaderImgHtml;
            sTemplate += "</div>";

            return sTemplate;
        }

        // ---------------------------------------------
        // Function: BuildPropertyStyleString
        // ---------------------------------------------
        protected string BuildPropertyStyleString(PropertyDescriptor Property, string sExtraStyleProperties = "") // ie. "width:98%;"
        {
            // Check for password property attribute
            IEnumerable<PasswordPropertyTextAttribute> FilteredAttribute = Property.Attributes.OfType<PasswordPropertyTextAttribute>();
            PasswordPropertyTextAttribute ApplicableAttribute = FilteredAttribute.FirstOrDefault();
            bool bIsMasked = ApplicableAttribute != null;

            // For a read-only masked field this yields the base style plus the gray background and
            // the disc text security; the disc masking works only in browsers that support
            // -webkit-text-security.
            string sInputStyleString = "style=\"border-style: none; width:100%; " + sExtraStyleProperties +
                (Property.IsReadOnly ? "background-color:lightgray;" : "") +
                (bIsMasked ? "-webkit-text-security: disc;" : "") +
                "\"";

            return sInputStyleString;
        }

        // ---------------------------------------------
        // Function: BuildPropertyDataAttributesString
        // Adds the tracking data for the properties so that root keyed objects (like settings with a static tablename) 
        // can get the proper table name in the object type or table respectively.
        // ---------------------------------------------
        protected string BuildPropertyDataAttributesString(PropertyDescriptor Property)
        {
            string sDataAttribsString = "";

            sDataAttribsString += " ";
            // Values sit inside single quotes and are inserted as they are.
            sDataAttribsString += "data-propertytype='" + Property.PropertyType.ToString() + "'";

            sDataAttribsString += " ";
            sDataAttribsString += "data-propertyname='" + Property.Name + "'";

            sDataAttribsString += " ";
            sDataAttribsString += "data-propertyid='" + GetPropertyId(Property) + "'";

            sDataAttribsString += " ";
            // The object type, table and id come from instance state, so they reflect whatever the
            // selection step assigned.
            sDataAttribsString += "data-objecttype='" + this.sObjectType + "'";

            sDataAttribsString += " ";
            sDataAttribsString += "data-objecttable='" + this.SelectedTable + "'";

            sDataAttribsString += " ";
            sDataAttribsString += "data-objectid='" + this.SelectedRecordId + "'";

            return sDataAttribsString;
        }

        // ---------------------------------------------
        // Function: BuildDropdownPanelPropertyHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildDropdownPanelPropertyHtmlEditorTemplate(PropertyDescriptor Property, string sDropdownImageName)
        {
            string sTemplate = "";
            string sIdAttrString = GetHtmlElementIdAttrString(Property); // no effect
            string sInputStyleString = BuildPropertyStyleString(Property);
            string sReadOnlyString = Property.IsReadOnly ? "readonly" : "";
            string sOnEnterEvent, sOnChange, sOnFocusIn, sOnFocusOut;
            BuildJavaScriptEventFunctions(Property, out sOnEnterEvent, out sOnChange, out sOnFocusIn, out sOnFocusOut);
            string sValueLoaderImgHtml = GetValueLoaderHtml(Property);
            string sPropertyDataAttributesString = BuildPropertyDataAttributesString(Property);
            // Returns an initiator box showing the value and icon, plus a hidden panel that a
            // script fills.
            object ValueObj = Property.GetValue(null);

            string sPropValue = "";
            // TreeListItem and UploadImageProperty show their Value; other values use ToString,
            // and null becomes "".
            if (ValueObj is TreeListItem)
                sPropValue = ((TreeListItem)ValueObj).Value.ToString();
            else if (ValueObj is UploadImageProperty) sPropValue = ((UploadImageProperty)ValueObj).Value.ToString();
            else
                sPropValue = ValueObj != null ? ValueObj.ToString() : "";

            string sProp = GetPropertyId(Property);
            string sTextToDisplay = sPropValue; 
            // For uploaded images the displayed text is the property's Text, while the panel
            // script still receives the Value.
            if (ValueObj is UploadImageProperty)
                sTextToDisplay = ((UploadImageProperty)ValueObj).Text;
            string sBlankImgUrl = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");
            string sLoadingImgUrl = VirtualPathUtility.ToAbsolute("~/Content/images/ajax-loader-large.gif");
            string sLoadingImg = "<img src=\"" + sLoadingImgUrl + "\" width=\"16\" height=\"16\">";

            // Custom controls handled here

            // Rights is a more appropriate image
            if (sProp == "Rights_Property")
            {
                // For these two property ids the icon chosen by the caller is replaced.
                sDropdownImageName = Images.RECORD_USER_ENABLED;
            }
            // Email is a more appropriate image
            else if (sProp == "EmailNotification_Property")
            {
                sDropdownImageName = Images.EMAIL;
            }

            // The icon is inlined as a base64 data URL.
            string sDropdownUrl = Images.GetBase64UrlString(Images.GetImageStatic(sDropdownImageName));
            string sImageTemplate = "<img src=\"" + sDropdownUrl + "\" style=\"\">";

            // Create unique ID
            string sPanelId = "DropdownPanel-" + Guid.NewGuid().ToString();
            // New GUIDs on every call keep panel and initiator ids unique even when the same
            // property is rendered twice; the click handler toggles the panel by its id.
            string sInitiatorId = "DropdownInitiator-" + Guid.NewGuid().ToString();

            // First child element include events
            string sOnClickEvent = "onclick=\"" + "ToggleDropdownVisible('" + sPanelId + "');" + "\"";

            // Main section
            sTemplate += "<div id='" + sInitiatorId + "' class=\"d-flex align-items-center container propertycontainer\" " + sPropertyDataAttributesString + 
                " style =\"white-space: nowrap; font-size: calc(7pt + 0.25vw);\"" + sOnClickEvent + " >\r\n";
            // The display text is HTML-encoded and clipped by overflow hidden.
            sTemplate += "  <div style=\"width: 95%; margin-right:4px; overflow: hidden;\">" + HttpUtility.HtmlEncode(sTextToDisplay) + "</div>\r\n";
            sTemplate += "  " + sImageTemplate + "\r\n";
            sTemplate += sValueLoaderImgHtml;
            sTemplate += "</div>\r\n";

            // selected tablename
            string sPathTablename = SelectedTable.Replace(@"\", @"\\"); // Escape path value or script will strip the backslashes for paths like C:\Users\

            // Secondary panel
            string sInnerPanelId = "DropdownInnerPanel-" + Guid.NewGuid().ToString();
            // The hidden one-pixel image runs CreatePropertyEditorPanel from its onload handler
            // once it loads; values are JavaScript-string-encoded first and then
            // attribute-encoded, because they sit in a JS string inside a quoted HTML attribute.
            string sCreateCustomPanelTagHtml = // Property panel 
                // Calling methods is what executes code such as what we need to generate html snippets and link them.
                "<img id=\"CreateCustomPanelImg-" + Guid.NewGuid().ToString() + "\" src=\"" + sBlankImgUrl + "\" onload=\"" +
                "CreatePropertyEditorPanel($('#" + sInnerPanelId + "'), '" + Property.PropertyType.ToString() + "', '" + 
                  sProp + "', '" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(sPropValue)) + "', '" + sObjectType + "', '" + sPathTablename + "', '" + SelectedRecordId + "', '" +
                  HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(sTextToDisplay)) +
                "'); " + 
                // targetObject, proptype, propId, propval, objtype, path, sRecordId, texttoshow
                "\" style=\"visibility:hidden;\" />\r\n";

            // The panel starts hidden, and data-initiator points back to the box that opened it.
            sTemplate += "<div id=\"" + sPanelId + "\" class=\"custom-dropdown-panel\" style=\"display:none;\" data-initiator='" + sInitiatorId + "'>\r\n";
            // The close button calls the same toggle as the initiator.
            sTemplate += "    <div style=\"\"><button type=\"button\" class=\"btn-close\" aria-label=\"Close\" style=\"float:right;\"" + sOnClickEvent + "></button></div>\r\n";
            // Its first content is a loading image and text in the inner panel that
            // CreatePropertyEditorPanel targets.
            sTemplate += "    <div style=\"width:100%; height:100%;\" id=\"" + sInnerPanelId + "\">" + sLoadingImg + "&nbsp;Loading...</div>\r\n";
            sTemplate += "    " + sCreateCustomPanelTagHtml + "\r\n";
            sTemplate += "</div>\r\n";
            
            // The returned HTML holds the initiator box followed by the panel.
            return sTemplate;
        }

        // ---------------------------------------------
        // Function: BuildModalDialogHtmlEditorTemplate
        // ---------------------------------------------
        protected string BuildModalDialogHtmlEditorTemplate(PropertyDescriptor Property, string sDropdownImageName)
        {
            string sTemplate = "";
            string sIdAttrString = GetHtmlElementIdAttrString(Property); // no effect
            string sInputStyleString = BuildPropertyStyleString(Property);
            string sReadOnlyString = Property.IsReadOnly ? "readonly" : "";
            string sOnEnterEvent, sOnChange, sOnFocusIn, sOnFocusOut;
            BuildJavaScriptEventFunctions(Property, out sOnEnterEvent, out sOnChange, out sOnFocusIn, out sOnFocusOut);
            string sValueLoaderImgHtml = GetValueLoaderHtml(Property);
            string sPropertyDataAttributesString = BuildPropertyDataAttributesString(Property);
            object ValueObj = Property.GetValue(null);
            string sPropValue = "";
            if (ValueObj is TreeListItem)
                sPropValue = ((TreeListItem)ValueObj).Value.ToString();
            else
                sPropValue = ValueObj != null ? ValueObj.ToString() : "";

            string sProp = GetPropertyId(Property);
            // The property name is passed in the dialog call's object-type argument.
            string sObjType = Property.Name;

            string sBlankImgUrl = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");
            string sLoadingImgUrl = VirtualPathUtility.ToAbsolute("~/Content/images/ajax-loader-large.gif");
            string sLoadingImg = "<img src=\"" + sLoadingImgUrl + "\" width=\"16\" height=\"16\">";

            string sDropdownUrl = Images.GetBase64UrlString(Images.GetImageStatic(sDropdownImageName));
            string sImageTemplate = "<img src=\"" + sDropdownUrl + "\" style=\"\">";

            // selected tablename
            string sPathTablename = SelectedTable.Replace(@"\", @"\\"); // Escape path value or script will strip the backslashes for paths like C:\Users\
            // Dont use this - sTableName

            // First child element include events
            string sOnClickEvent = "onclick=\"" + "OpenRecordsetMultilineModalDialog('" + sRecordId + "', '" + sPathTablename + // tablename
                "', '" + sProp + "', '" + sObjType + "');" + "\"";

            // Main section
            sTemplate += "<div id='' class=\"d-flex align-items-center container propertycontainer\" " + sPropertyDataAttributesString + 
                " style =\"white-space: nowrap; font-size: calc(7pt + 0.25vw);\"" + sOnClickEvent + " >\r\n";
            // Clicking the wrapper calls OpenRecordsetMultilineModalDialog with sRecordId, the
            // escaped SelectedTable, the property id and the property name; the box shows the
            // current value HTML-encoded.
            sTemplate += "  <div style=\"width: 95%; margin-right:4px; overflow: hidden;\">" + HttpUtility.HtmlEncode(sPropValue) + "</div>\r\n";
            sTemplate += "  " + sImageTemplate + "\r\n";
            sTemplate += sValueLoaderImgHtml;
            sTemplate += "</div>\r\n";

            return sTemplate;
        }

        // ---------------------------------------------
        // Function: BuildJavaScriptEventFunctions 
        // Triggers on change, focus change, etc. doesnt actually call ajax to save until onblur, where
        // a pending request should be queued then fired in succession
        // ---------------------------------------------
        protected void BuildJavaScriptEventFunctions(PropertyDescriptor Property, out string sOnEnterEvent,
            out string sOnChange, out string sOnFocusIn, out string sOnFocusOut)
        {
            // All four start empty; every branch below assigns each of them.
            sOnEnterEvent = "";
            sOnChange = "";
            sOnFocusIn = "";
            sOnFocusOut = "";

            // The descriptor's subtype picks the branch, tested in order: barcode defaults,
            // recordset, the SETTINGS table, content, and then the plain client property fallback.
            var FilteredBkdDlftsPropAttribute = Property as BarcodeDefaultsPropertyDescriptor;
            var FilteredRecordsetPropAttribute = Property as RecordsetPropertyDescriptor;
            var FilteredContentPropAttribute = Property as ContentPropertyDescriptor;

            string sOnChangeBase;
            if (FilteredBkdDlftsPropAttribute != null) // setting values of the singleton object
            {
                // FUNCTIONNAME is replaced with an attribute name, so one template yields both
                // onfocusout and onchange; the cookie name "ST-BarcodeDefaults-" plus the column
                // matches the one GetValueLoaderHtml reads.
                sOnChangeBase = " FUNCTIONNAME=\"SetCookiePropertyValue(this, '" + Property.Name + "', 'ST-BarcodeDefaults-" + FilteredBkdDlftsPropAttribute.sDbColumn + 
                        "', '" + SelectedDataType + "', '" + FilteredBkdDlftsPropAttribute.GetRecordsetTableName() + "', '" + 
                        FilteredBkdDlftsPropAttribute.GetRecordsetGuid() + "')\"";
                // The value at focus time is stored on the element as oldvalue for the client
                // handlers.
                sOnFocusIn = "onfocus=\"this.oldvalue = this.value;\"";
                sOnFocusOut = sOnChangeBase.Replace("FUNCTIONNAME", "onfocusout");
                sOnEnterEvent = " onkeydown=\"SetCookiePropertyValueOnEnterKey(this, '" + Property.Name + "', 'ST-BarcodeDefaults-" + FilteredBkdDlftsPropAttribute.sDbColumn + 
                    "', '" + SelectedDataType + "', '" + FilteredBkdDlftsPropAttribute.GetRecordsetTableName() + "', '" + 
                    FilteredBkdDlftsPropAttribute.GetRecordsetGuid() + "')\"";
                sOnChange = sOnChangeBase.Replace("FUNCTIONNAME", "onchange");
            }
            // Ajax content setting standard type/table property
            else if (FilteredRecordsetPropAttribute != null)
            {
                // Apparently the best way to 'form' the 'onblur'-esque trigger across textboxes, selects, etc. is to 'get' the event via blur
                // but set separate element triggers for this complicated fallback Change event
                string sOnChangeBase2 = " FUNCTIONNAME=\"AjaxSetContentPropertyValueByElement(this, '" + Property.Name + "', '" + FilteredRecordsetPropAttribute.sDbColumn +
                    "', '" + ContentType + "', '" + FilteredRecordsetPropAttribute.GetRecordsetTableName() + "', '" +
                    FilteredRecordsetPropAttribute.GetRecordsetGuid() + "')\"";
                // Recordset handlers pass the column, the ContentType and the descriptor's own
                // table and GUID, not the selected fields.
                sOnFocusIn = "onfocus=\"this.oldvalue = this.value;\"";
                sOnFocusOut = sOnChangeBase2.Replace("FUNCTIONNAME", "onfocusout");
                sOnEnterEvent = " onkeydown=\"SetContentPropertyValueOnEnterKey(this, '" + Property.Name + "', '" + FilteredRecordsetPropAttribute.sDbColumn +
                    "', '" + SelectedDataType + "', '" + FilteredRecordsetPropAttribute.GetRecordsetTableName() + "', '" +
                    FilteredRecordsetPropAttribute.GetRecordsetGuid() + "')\"";
                sOnChange = sOnChangeBase2.Replace("FUNCTIONNAME", "onchange");
            }
            else if (SelectedTable == "SETTINGS")
            {
                // Ajax dialog/page settting
                // Apparently the best way to 'form' the 'onblur'-esque trigger across textboxes, selects, etc. is to 'get' the event via blur
                // but set separate element triggers for this complicated fallback Change event
                string sOnChangeBase2 = " FUNCTIONNAME=\"SetClientPropertyValue(this, '" + PropertyType + "', '" + Property.Name + "', '" + SelectedDataType + "', '" + SelectedTable + "', '" + SelectedRecordId + "')\"";
                // The SETTINGS table is checked before content descriptors, so content properties
                // shown for that table use the client property calls.
                sOnFocusIn = "onfocus=\"this.oldvalue = this.value;\"";
                sOnFocusOut = sOnChangeBase2.Replace("FUNCTIONNAME", "onfocusout");
                sOnEnterEvent = " onkeydown=\"SetClientPropertyValueOnEnterKey(this, '" + PropertyType + "', '" + Property.Name + "', '" + SelectedDataType + "', '" + SelectedTable + "', '" + SelectedRecordId + "')\"";
                sOnChange = sOnChangeBase2.Replace("FUNCTIONNAME", "onchange");
            }
            else if (FilteredContentPropAttribute != null)
            {
                // Ajax setting report object content property
                string sSelectedTableEscaped = SelectedTable.Replace(@"\", @"\\");
                // Backslashes are doubled so a path-like table name survives inside the JS string;
                // C:\x is written as C:\\x.
                string sOnChangeBase2 = " FUNCTIONNAME=\"AjaxSetContentPropertyValueByElement(this, '" + Property.Name + "', '" + FilteredContentPropAttribute.sProperty +
                    "', '" + SelectedDataType + "', '" + sSelectedTableEscaped + "', '" + SelectedRecordId + "')\"";
                sOnFocusIn = "onfocus=\"this.oldvalue = this.value;\"";
                sOnFocusOut = sOnChangeBase2.Replace("FUNCTIONNAME", "onfocusout");
                sOnEnterEvent = " onkeydown=\"SetContentPropertyValueOnEnterKey(this, '" + Property.Name + "', '" + FilteredContentPropAttribute.sProperty +
                    "', '" + SelectedDataType + "', '" + sSelectedTableEscaped + "', '" + SelectedRecordId + "')\"";
                sOnChange = sOnChangeBase2.Replace("FUNCTIONNAME", "onchange");
            }
            else
            {
                // Ajax setting client property
                string sOnChangeBase2 = " FUNCTIONNAME=\"SetClientPropertyValue(this, '" + PropertyType + "', '" + Property.Name + "', '" + SelectedDataType + "', '" + SelectedTable + "', '" + SelectedRecordId + "')\"";
                // The fallback builds the same client property calls as the SETTINGS branch.
                sOnFocusIn = "onfocus=\"this.oldvalue = this.value;\"";
                sOnFocusOut = sOnChangeBase2.Replace("FUNCTIONNAME", "onfocusout");
                sOnEnterEvent = " onkeydown=\"SetClientPropertyValueOnEnterKey(this, '" + PropertyType + "', '" + Property.Name + "', '" + SelectedDataType + "', '" + SelectedTable + "', '" + SelectedRecordId + "')\"";
                sOnChange = sOnChangeBase2.Replace("FUNCTIONNAME", "onchange");
            }
        }

        // ---------------------------------------------
        // Function: BuildPropertyDropdownListChoices - Returns pending dropdownlist values
        // ---------------------------------------------
        protected void BuildPropertyDropdownListChoices(PropertyDescriptor Property, out TypeConverter.StandardValuesCollection Choices)
        {
            // An empty collection is the default, so descriptors of other types produce a select
            // with no options.
            List<TreeListItem> RawCollection = new List<TreeListItem>();

            // Then make standard values type out of list
            Choices = new TypeConverter.StandardValuesCollection(RawCollection);

            // Filter attributes
            var TestFilteredRecordsetAttribute = Property as RecordsetPropertyDescriptor;
            var TestFilteredContentAttribute = Property as ContentPropertyDescriptor;
            var TestFilteredQuickBooksAttribute = Property as ModelQuickBooksPropertyDescriptor;

            // Note that the the converter object causes more problems than it does work!
            if (TestFilteredRecordsetAttribute != null)
            {
                // Recordset, content and Qb descriptors each supply their own choices through
                // GetDropdownListChoices.
                Choices = TestFilteredRecordsetAttribute.GetDropdownListChoices(false, true);
            }
            else if (TestFilteredContentAttribute != null)
            {
                Choices = TestFilteredContentAttribute.GetDropdownListChoices(false, true);
            }
            else if (TestFilteredQuickBooksAttribute != null)
            {
                Choices = TestFilteredQuickBooksAttribute.GetDropdownListChoices(false, true);
            }
        }

        // ---------------------------------------------
        // Function: GetPropertyId
        // ---------------------------------------------
        protected string GetPropertyId(PropertyDescriptor Property)
        {
            string sPropId = Property.Name;

            var FilteredRecordsetPropAttribute = Property as RecordsetPropertyDescriptor;
            if (FilteredRecordsetPropAttribute != null)
            {
                // For a recordset property named "Customer Name" on column CUSTNAME, the id is
                // "CUSTNAME".
                sPropId = FilteredRecordsetPropAttribute.sDbColumn;
            }

            return sPropId;
        }

        // ---------------------------------------------
        // Function: GetPropertyHtmlElementId - when manipulating an id, appending an 
        // extra "Id" maybe is a good idea to help segregate any conflicts with the GetPropertyId
        // method... Even though there are no issues right now, this may be prone to conflicts in the future.
        // Similar thing for the filterbox search
        // ---------------------------------------------
        protected string GetPropertyHtmlElementId(PropertyDescriptor Property)
        {
            string sPropId = GetPropertyId(Property);
            // With the "Id" suffix, CUSTNAME becomes element id "CUSTNAMEId", the id that
            // GetValueLoaderHtml looks up with jQuery.
            return sPropId + "Id";
        }

        // ---------------------------------------------
        // Function: IsYesNo
        // ---------------------------------------------
        protected bool IsYesNo(PropertyDescriptor Property)
        {
            RecordsetPropertyDescriptor FilteredRecordsetProp = Property as RecordsetPropertyDescriptor;
            // Only recordset descriptors can be yes/no; any other type returns false.
            return FilteredRecordsetProp != null && FilteredRecordsetProp.IsYesNo;
        }

        // ---------------------------------------------
        // Function: GetDoubleFmtString
        // ---------------------------------------------
        protected string GetDoubleFmtString(PropertyDescriptor Property)
        {
            RecordsetPropertyDescriptor FilteredRecordsetProp = Property as RecordsetPropertyDescriptor;
            if (FilteredRecordsetProp != null)
            {
                // Recordset descriptors supply their own numeric format string.
                return FilteredRecordsetProp.DoubleFormatString;
            }

            // Other descriptors format with two fixed decimals.
            return "F2";
        }

        // ---------------------------------------------
        // Function: GetValueLoaderHtml
        // ---------------------------------------------
        protected string GetValueLoaderHtml(PropertyDescriptor Property)
        {
            string sPropElemId = GetPropertyHtmlElementId(Property);

            var TestFilteredBarcodeDefaultsPropAttribute = Property as BarcodeDefaultsPropertyDescriptor;

            // Cookies
            if (TestFilteredBarcodeDefaultsPropAttribute != null)
            {
                // Cookies are keyed by column alone, so every barcode defaults editor for that
                // column reads the same cookie.
                string sCookieName = "ST-BarcodeDefaults-" + TestFilteredBarcodeDefaultsPropAttribute.sDbColumn; // The defaults object is a singleton
                string sStEmptyAjaxLoaderGifUrl = VirtualPathUtility.ToAbsolute("~/Content/images/one-pixel-invisible.png");

                string sRetHtml = "";
                // The invisible image's onload runs SetPropertyValueFromCookie for the editor
                // element once the image loads.
                sRetHtml += "    <img id=\"ValueLoaderImg-" + Guid.NewGuid().ToString() + "\" src=\"" + sStEmptyAjaxLoaderGifUrl + "\" onload=\"" +
                  "SetPropertyValueFromCookie($('#" + sPropElemId + "'), '" + sCookieName +
                  "'); " +
                  "\" style=\"visibility:hidden;\" />\r\n";
                return sRetHtml;
            }

            // Other properties get no loader markup.
            return "";
        }

        // ---------------------------------------------
        // Function: GetHtmlElementIdAttrString 
        // ---------------------------------------------
        protected string GetHtmlElementIdAttrString(PropertyDescriptor Property)
        {
            string sPropElemId = GetPropertyHtmlElementId(Property);
            string sAttrString = "id=\"" + sPropElemId + "\"";
            // The leading and trailing spaces let templates concatenate this string without
            // separators.
            sAttrString = " " + sAttrString + " ";
            return sAttrString;
        }

        // ---------------------------------------------
        // Function: BuildTreeGridModelForBarcodeDefaults - Reserved for future custom properties
        // ---------------------------------------------
        protected void BuildTreeGridModelForBarcodeDefaults()
        {
            try
            {
                GlobalVars Glb = SessionData.GetStGlobalVarsFromSession();
                // The defaults object comes from the session and is wrapped in a set that provides
                // its descriptors.
                BarcodeDefaults BarcodeDefaultsInstance = SessionData.GetBarcodeDefaultsFromSession();
                BarcodeDefaultsSet BarcodeDefaultsSetInst = new BarcodeDefaultsSet(Glb, BarcodeDefaultsInstance);
                if (BarcodeDefaultsSetInst == null) return;

                // Create new transaction
                List<RecordsetPropertyDescriptor> RawProps = BarcodeDefaultsSetInst.GetPropertyDescriptors();
                // Copied into a PropertyDescriptor list for the shared builder.
                List<PropertyDescriptor> Props = new List<PropertyDescriptor>();
                Props.AddRange(RawProps);
                BuildTreeGridModel(Props);
            }
            catch (Exception error)
            {
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }

        // ---------------------------------------------
        // Function: BuildTreeGridModelForQuickBooksCustomerQuery
        // ---------------------------------------------
        protected void BuildTreeGridModelForQuickBooksCustomerQuery()
        {
            try
            {
                GlobalVars Glb = SessionData.GetStGlobalVarsFromSession();

                ModelQuickBooks QuickBooks = new ModelQuickBooks();
                // ContentType must be set on the model before its descriptors are requested.
                QuickBooks.PropertyContentType = ContentType;

                List<ModelQuickBooksPropertyDescriptor> RawProps = QuickBooks.GetCustomerQueryPropertyDescriptors();
                List<PropertyDescriptor> Props = new List<PropertyDescriptor>();
                Props.AddRange(RawProps);
                BuildTreeGridModel(Props);
            }
            catch (Exception error)
            {
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }

        // ---------------------------------------------
        // Function: BuildTreeGridModelForQuickBooksExport
        // ---------------------------------------------
        protected void BuildTreeGridModelForQuickBooksExport(int nExportType)
        {
            try
            {
                GlobalVars Glb = SessionData.GetStGlobalVarsFromSession();

                ModelQuickBooks QuickBooks = new ModelQuickBooks();
				QuickBooks.PropertyContentType = ContentType;
                List<ModelQuickBooksPropertyDescriptor> RawProps = null;

                // 0 selects time descriptors; any other value selects expenses.
                if (nExportType == 0) RawProps = QuickBooks.GetExportTimePropertyDescriptors();
                else RawProps = QuickBooks.GetExportExpensesPropertyDescriptors();

                List<PropertyDescriptor> Props = new List<PropertyDescriptor>();
                Props.AddRange(RawProps);
                BuildTreeGridModel(Props);
            }
            catch (Exception error)
            {
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }

        // ---------------------------------------------
        // Function: BuildTreeGridModelForViewSettings - Reserved for future custom properties
        // ---------------------------------------------
        protected void BuildTreeGridModelForViewSettings()
        {
            try
            {
                // These two content types show "No settings" instead of a grid.
                bool bInvalidView = SelectedDataType == "CONTENT_ORG_CHART" || 
                    SelectedDataType == "CONTENT_HTML_PAGE";

                TreeGridModel = new TreeGridModel();

                // Options are created from the encoded SelectedDataType with no filter; null also
                // leads to "No settings".
                BaseDisplayOptions Options = FenmeNex_Web.Controllers.HomeController.CreateDisplayOptionsFromContentType(
                    SelectedDataType, "");

                if (bInvalidView || Options == null)
                {
                    // Force default
                    TreeGridModel.Caption = "No settings";
                    return;
                }

                // Build display object properties from json string
                Options.BuildPropertiesFromJsonString(HttpUtility.UrlDecode(PropertyValuesJsonString));

                // Create new transaction
                List<ContentPropertyDescriptor> RawProps = Options.GetSettingsPropertyDescriptors();
                // The options have already been loaded from the URL-decoded
                // PropertyValuesJsonString, so the descriptors read here reflect those values; a
                // null list shows "No settings".
                if (RawProps == null)
                {
                    TreeGridModel.Caption = "No settings";
                    return;
                }

                List<PropertyDescriptor> Props = new List<PropertyDescriptor>();
                Props.AddRange(RawProps);
                BuildTreeGridModel(Props);
            }
            catch (Exception error)
            {
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }
        // ---------------------------------------------
        // Function: BuildTreeGridModel for report properties
        // ---------------------------------------------
        protected void BuildTreeGridModelForReportObject(DisplayObject DisplayObject)
        {
            if (DisplayObject == null) return;

            try
            {
                // sRecordId is replaced with the object's guid before the build, so rows and modal
                // calls refer to the report object.
                this.sRecordId = DisplayObject.sGuid; // resets static for proper template properties

                // Create new transaction
                List<ContentPropertyDescriptor> RawProps = DisplayObject.GetPropertyDescriptors();
                List<PropertyDescriptor> Props = new List<PropertyDescriptor>();
                Props.AddRange(RawProps);
                BuildTreeGridModel(Props);
            }
            catch (Exception error)
            {
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }
        // ---------------------------------------------
        // Function: BuildTreeGridModelForReportStyle 
        // ---------------------------------------------
        protected void BuildTreeGridModelForReportStyle(RptStyle RptStyle)
        {
            if (RptStyle == null) return;

            try
            {
                // Create new transaction
                List<ContentPropertyDescriptor> RawProps = RptStyle.GetPropertyDescriptors();
                // Copied into a PropertyDescriptor list for the shared builder.
                List<PropertyDescriptor> Props = new List<PropertyDescriptor>();
                Props.AddRange(RawProps);
                BuildTreeGridModel(Props);
            }
            catch (Exception error)
            {
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }
        // ---------------------------------------------
        // Function: BuildTreeGridModelForWipItem 
        // ---------------------------------------------
        protected void BuildTreeGridModelForWipItem(WipItem WipItem)
        {
            if (WipItem == null) return;

            try
            {
                // Create new transaction
                List<WipItemPropertyDescriptor> RawProps = WipItem.GetPropertyDescriptors();
                // The WIP descriptors go through the same shared builder as every other source.
                List<PropertyDescriptor> Props = new List<PropertyDescriptor>();
                Props.AddRange(RawProps);
                BuildTreeGridModel(Props);
            }
            catch (Exception error)
            {
                TreeGridModel = new TreeGridModel();
                TreeGridModel.Caption = HttpUtility.HtmlEncode(error.Message);
            }
        }

    }
}
