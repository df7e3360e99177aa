/*
 * Brings a SQL database's schema up to the table, column and type list kept in Columns by creating
 * missing tables and adding missing columns, and logs each change to a text file under the user's
 * documents folder. ColumnExists(index, ...) checks one entry of that list, indexed from 0 to
 * GetNumColumns() - 1. Unless GlobalVars.bMsAccess is set, the first check of a table reads all of
 * its column names in one query into a cache tied to the current connection text, and later checks
 * of that table are answered from memory. When that read fails, or bMsAccess is set, each column
 * is checked and added with separate queries. DatabaseConnection must be assigned before logging
 * or version calls can work.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using Microsoft.SqlServer.Server;
using System.Diagnostics;
using System.IO;

namespace cysafen
{
    /// <summary>
    /// Opens no connection itself: every query goes through a fresh BaseDataSet built from
    /// GlobalVars. The instance carries only the Columns list, the two references and the schema
    /// cache. That cache lives as long as the instance, so one upgrader reused across all checks
    /// needs one schema read per table, while a new instance starts empty and reads each table
    /// again. Nothing in the class locks the cache fields.
    /// </summary>
    public class DatabaseUpgrader
    {
        /// <summary>
        /// Supplies bMsAccess, which picks the per-column path, and sSQLConnect, which keys the
        /// schema cache. It is also handed to every BaseDataSet and VersionSet created here, so all
        /// queries run against whatever connection it describes. If sSQLConnect changes between
        /// calls on one instance, GetTableColumnsCached notices and discards the cached sets.
        /// </summary>
        public GlobalVars GlobalVars;
        /// <summary>
        /// Not set by the constructor, so it is null until a caller assigns it. WriteLogfileLine
        /// reads sDataSource, dDbVersion and dExeVersion from it for every log line; while it is
        /// null each log line throws inside that method's catch and is lost.
        /// CheckMustUpdateDatabaseVersion answers true when it is null. UpdateDatabaseVersionNumber
        /// dereferences it without a test and throws NullReferenceException.
        /// </summary>
        public DatabaseConnection DatabaseConnection; //check before fill

        /// <summary>
        /// Holds the sSQLConnect text the cache was filled under. It starts null, so the first
        /// GetTableColumnsCached call resets the cache unless sSQLConnect is also null, and then
        /// nothing needs resetting because the cache is still empty. The string comparison is by
        /// value, so assigning the same connection text again keeps the cache.
        /// </summary>
        private string SchemaConnectKey; //session cache key
        /// <summary>
        /// Once set, stays set until sSQLConnect changes. A single failed column read for any one
        /// table sends every later ColumnExists call on this connection down the per-column path,
        /// even for tables whose read would succeed.
        /// </summary>
        private bool bSchemaUnavailable; //true when the schema cannot be read in one query this session
        /// <summary>
        /// Maps a table name to the set of its column names as last known to this instance. Both
        /// the dictionary and each set ignore case, so Users and users share one entry and GUID
        /// matches guid. A table that read back with no columns gets an empty set, which
        /// ColumnExistsCached takes as a missing table to create. Each set is the same object
        /// GetTableColumnsCached hands out, so names added later land in the cache without being
        /// stored again.
        /// </summary>
        private Dictionary<string, HashSet<string>> SchemaColumns =
            new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase); //session cache of table columns

        //Length must be divisible by 3 since it is (Table, Column, Type) entries.
        //This must match the required database (the database that version number is in) 
        //and any code must be in a .Net 4.8-compatible syntax.
        public string[] Columns = new string[]              // Database table
        {
            "Accounts","GUID","nvarchar(255)",              // Accounts
            "Accounts","Created","datetime",
            "Accounts","Modified","datetime",
            "Accounts","Name","nvarchar(255)",
            "Accounts","Description","nvarchar(max)",
            "Accounts","Active","integer",
            "Accounts","ActType","integer",
            "Accounts","ParentID","nvarchar(255)",
            "Accounts","ExtendedName","nvarchar(255)",
            "AiProviders","GUID","nvarchar(255)",           // AiProviders
            "AiProviders","Created","datetime",
            "AiProviders","Modified","datetime",
            "AiProviders","Name","nvarchar(255)",
            "AiProviders","Description","nvarchar(max)",
            "AiProviders","Active","integer",
            "AiProviders","ProviderType","integer",
            "AiProviders","BaseUrl","nvarchar(500)",
            "AiProviders","ApiVersion","nvarchar(255)",
            "AiProviders","Folder","nvarchar(255)",
            "AiProviders","ApiKey","nvarchar(max)",
            "AiProviders","ApiSecret","nvarchar(max)",
            "AiModels","GUID","nvarchar(255)",              // AiModels
            "AiModels","Created","datetime",
            "AiModels","Modified","datetime",
            "AiModels","Name","nvarchar(255)",
            "AiModels","ModelName","nvarchar(255)",
            "AiModels","Description","nvarchar(max)",
            "AiModels","Active","integer",
            "AiModels","AiProviderID","nvarchar(255)",
            "AiModels","SystemPrompt","nvarchar(max)",
            "AiModels","Temperature","decimal(4,2)",
            "AiModels","TopP","decimal(4,2)",
            "AiModels","MaxOutputTokenCount","integer",
            "AiModels","DeploymentName","nvarchar(255)",
            "AiModels","BaseUrl","nvarchar(500)",
            "AiModels","ApiKey","nvarchar(max)",
            "AiModels","ApiSecret","nvarchar(max)",
            "AiModels","ExclusionFlags","nvarchar(255)",
            "AiModels","ContextWindowTokens","integer",
            "ApiConnections","GUID","nvarchar(255)",        // ApiConnections
            "ApiConnections","Created","datetime",
            "ApiConnections","Modified","datetime",
            "ApiConnections","Name","nvarchar(255)",
            "ApiConnections","Description","nvarchar(max)",
            "ApiConnections","Active","integer",
            "ApiConnections","BaseUrl","nvarchar(500)",
            "ApiConnections","AllowHttp","integer",
            "ApiConnections","AllowBadCert","integer",
            "ApiConnections","TimeoutSeconds","integer",
            "ApiConnections","AuthType","integer",
            "ApiConnections","AuthHeaderName","nvarchar(255)",
            "ApiConnections","AuthUser","nvarchar(255)",
            "ApiConnections","AuthSecret","nvarchar(1000)",
            "ApiConnections","DefaultHeaders","nvarchar(max)",
            "ApiConnections","AllowMode","integer",
            "ApiConnections","AllowStatusCodes","nvarchar(255)",
            "ApiConnections","AllowText","nvarchar(500)",
            "ApiConnections","AllowJsonPath","nvarchar(255)",
            "ApiConnections","DenyText","nvarchar(500)",
            "ApiConnections","OnUnknown","integer",
            "ApiConnections","TestVerb","nvarchar(20)",
            "ApiConnections","TestPath","nvarchar(500)",
            "ApiConnections","TestBody","nvarchar(max)",
            "ApiConnections","Text1","nvarchar(255)",
            "ApiConnections","Text2","nvarchar(255)",
            "ApiConnections","Text3","nvarchar(255)",
            "AnetIntegration","GUID","nvarchar(255)",       // AnetIntegration
            "AnetIntegration","Created","datetime",
            "AnetIntegration","Modified","datetime",
            "AnetIntegration","Label","nvarchar(255)",
            "AnetIntegration","Active","integer",
            "AnetIntegration","UserID","nvarchar(255)",
            "AnetIntegration","ApiLoginId","nvarchar(max)",
            "AnetIntegration","TransactionKey","nvarchar(max)",
            "AnetIntegration","Sandbox","integer",
            "AnetIntegration","TraceLevel","integer",
            "AnetDebug","GUID","nvarchar(255)",             // AnetDebug
            "AnetDebug","Created","datetime",
            "AnetDebug","Modified","datetime",
            "AnetDebug","Source","nvarchar(255)",
            "AnetDebug","Message","nvarchar(max)",
            "AnetDebug","Payload","nvarchar(max)",
            "AnetDebug","Level","nvarchar(50)",
            "AnetDebug","UserID","nvarchar(255)",
            "AnetDebug","AnetAccountID","nvarchar(255)",
            "AnetDebug","InvoiceID","nvarchar(255)",
            "AnetDebug","AnetResponseCode","nvarchar(50)",
            "AssemblyLines","GUID","nvarchar(255)",         // AssemblyLines
            "AssemblyLines","Created","datetime",
            "AssemblyLines","Modified","datetime",
            "AssemblyLines","Name","nvarchar(255)",
            "AssemblyLines","Description","nvarchar(max)",
            "AssemblyLines","Code","nvarchar(255)",
            "AssemblyLines","Active","integer",
            "AssemblyLines","MaxHours","float",
            "AssemblyLines","MaxEmpl","float",
            "AssemblyLines","MaxSpeed","float",
            "AssemblyLines","MaxCapacity","float",
            "AssemblyLines","ParentID","nvarchar(255)",
            "AssemblyLines","ManagerID","nvarchar(255)",
            "AssemblyLines","DepartmentID","nvarchar(255)",
            "AssemblyLines","Status","nvarchar(255)",
            "AssemblyLines","Color","integer",
            "AssemblyLines","Text1","nvarchar(255)",
            "AssemblyLines","Text2","nvarchar(255)",
            "AssemblyLines","Text3","nvarchar(255)",
            "AssemblyLines","Extra","nvarchar(max)",
            "AssemblyLines","Folder","nvarchar(255)",
            "Assignments","GUID","nvarchar(255)",           // Assignments
            "Assignments","Created","datetime",
            "Assignments","Modified","datetime",
            "Assignments","ObjectID","nvarchar(255)",
            "Assignments","UserID","nvarchar(255)",
            "Assignments","RoleID","nvarchar(255)",
            "Assignments","BeginDate","datetime",
            "Assignments","EndDate","datetime",
            "Assignments","AssignPerc","float",
            "Attachments","GUID","nvarchar(255)",           // Attachments
            "Attachments","Created","datetime",
            "Attachments","Modified","datetime",
            "Attachments","Name","nvarchar(255)",
            "Attachments","Description","nvarchar(255)",
            "Attachments","Pathname","nvarchar(255)",
            "Attachments","BinaryObject","VARBINARY(MAX)",
            "Attachments","AttachedToTables","nvarchar(max)",
            "Attachments","AttachedToIDs","nvarchar(max)",
            "Attachments","AttachedByUserIDs","nvarchar(max)",
            "AuditTrail","GUID","nvarchar(255)",            // AuditTrail
            "AuditTrail","Created","datetime",
            "AuditTrail","Modified","datetime",
            "AuditTrail","TableName","nvarchar(255)",
            "AuditTrail","ObjectID","nvarchar(255)",
            "AuditTrail","UserID","nvarchar(255)",
            "AuditTrail","ObjectName","nvarchar(255)",
            "AuditTrail","ObjectInfo","nvarchar(255)",
            "AuditTrail","Username","nvarchar(255)",
            "AuditTrail","Description","nvarchar(255)",
            "ScheduledImports","GUID","nvarchar(255)",      // ScheduledImports
            "ScheduledImports","Created","datetime",
            "ScheduledImports","Modified","datetime",
            "ScheduledImports","Name","nvarchar(255)",
            "ScheduledImports","Active","integer",
            "ScheduledImports","Description","nvarchar(max)",
            "ScheduledImports","ImportPath","nvarchar(255)",
            "ScheduledImports","FtpConnectionID","nvarchar(255)",
            "ScheduledImports","FtpRemotePath","nvarchar(255)",
            "ScheduledImports","SqlConnectSrc","nvarchar(max)",
            "ScheduledImports","SqlConnectDst","nvarchar(max)",
            "ScheduledImports","SqlQuerySrc","nvarchar(max)",
            "ScheduledImports","DataType","integer",
            "ScheduledImports","ImportTime","datetime",
            "ScheduledImports","Frequency","integer",
            "ScheduledImports","DaysMap","integer",
            "ScheduledImports","OnDay","integer",
            "ScheduledImports","OnNthTime","integer",
            "ScheduledImports","OnDayOfWeek","integer",
            "ScheduledImports","OnMonth","integer",
            "ScheduledImports","DayType","integer",
            "ScheduledImports","Email","nvarchar(255)",
            "ScheduledImports","SequenceNames","nvarchar(max)",
            "ScheduledImports","AfterScriptID","nvarchar(255)",
            "ScheduledImports","AfterActionMap","nvarchar(255)",
            "ScheduledImports","GoogleSheetId","nvarchar(255)",
            "ScheduledImports","GoogleSheetName","nvarchar(255)",
            "ScheduledImports","GoogleDriveFolder","nvarchar(255)",
            "ScheduledImports","LastImport","datetime",
            "ScheduledImports","LastResults","nvarchar(max)",
            "ScheduledImports","History","nvarchar(max)",
            "ScheduledExports","GUID","nvarchar(255)",      // ScheduledExports
            "ScheduledExports","Created","datetime",
            "ScheduledExports","Modified","datetime",
            "ScheduledExports","Name","nvarchar(255)",
            "ScheduledExports","Active","integer",
            "ScheduledExports","Description","nvarchar(max)",
            "ScheduledExports","ExportPath","nvarchar(255)",
            "ScheduledExports","FtpConnectionID","nvarchar(255)",
            "ScheduledExports","FtpRemotePath","nvarchar(255)",
            "ScheduledExports","SqlConnectSrc","nvarchar(max)",
            "ScheduledExports","SqlConnectDst","nvarchar(max)",
            "ScheduledExports","SqlQuerySrc","nvarchar(max)",
            "ScheduledExports","SqlTableSrc","nvarchar(255)",
            "ScheduledExports","SqlWhereSrc","nvarchar(max)",
            "ScheduledExports","SqlTableDst","nvarchar(255)",
            "ScheduledExports","SqlColumnsDst","nvarchar(max)",
            "ScheduledExports","ColumnLayout","nvarchar(max)",
            "ScheduledExports","Settings","nvarchar(255)",
            "ScheduledExports","ExportTime","datetime",
            "ScheduledExports","Frequency","integer",
            "ScheduledExports","ExportPathAdd","integer",
            "ScheduledExports","DaysMap","integer",
            "ScheduledExports","OnDay","integer",
            "ScheduledExports","OnNthTime","integer",
            "ScheduledExports","OnDayOfWeek","integer",
            "ScheduledExports","OnMonth","integer",
            "ScheduledExports","DayType","integer",
            "ScheduledExports","Email","nvarchar(255)",
            "ScheduledExports","SequenceNames","nvarchar(max)",
            "ScheduledExports","AfterScriptID","nvarchar(255)",
            "ScheduledExports","AfterActionMap","nvarchar(255)",
            "ScheduledExports","GoogleSheetId","nvarchar(255)",
            "ScheduledExports","GoogleSheetName","nvarchar(255)",
            "ScheduledExports","GoogleDriveFolder","nvarchar(255)",
            "ScheduledExports","LastExport","datetime",
            "ScheduledExports","LastResults","nvarchar(max)",
            "ScheduledExports","History","nvarchar(max)",
            "ScheduledScripts","GUID","nvarchar(255)",      // ScheduledScripts
            "ScheduledScripts","Created","datetime",
            "ScheduledScripts","Modified","datetime",
            "ScheduledScripts","Name","nvarchar(255)",
            "ScheduledScripts","Active","integer",
            "ScheduledScripts","Description","nvarchar(max)",
            "ScheduledScripts","ScriptID","nvarchar(255)",
            "ScheduledScripts","Value1","nvarchar(max)",
            "ScheduledScripts","Value2","nvarchar(max)",
            "ScheduledScripts","Value3","nvarchar(max)",
            "ScheduledScripts","RunTime","datetime",
            "ScheduledScripts","Frequency","integer",
            "ScheduledScripts","DaysMap","integer",
            "ScheduledScripts","OnDay","integer",
            "ScheduledScripts","OnNthTime","integer",
            "ScheduledScripts","OnDayOfWeek","integer",
            "ScheduledScripts","OnMonth","integer",
            "ScheduledScripts","DayType","integer",
            "ScheduledScripts","Email","nvarchar(255)",
            "ScheduledScripts","EmailIfResults","integer",
            "ScheduledScripts","SavePath","nvarchar(255)",
            "ScheduledScripts","SaveIfResults","integer",
            "ScheduledScripts","SavePathAdd","integer",
            "ScheduledScripts","FtpConnectionID","nvarchar(255)",
            "ScheduledScripts","FtpRemotePath","nvarchar(255)",
            "ScheduledScripts","SequenceNames","nvarchar(max)",
            "ScheduledScripts","AfterScriptID","nvarchar(255)",
            "ScheduledScripts","AfterActionMap","nvarchar(255)",
            "ScheduledScripts","LastRun","datetime",
            "ScheduledScripts","LastResults","nvarchar(max)",
            "ScheduledScripts","History","nvarchar(max)",
            "BarcodeMacros","GUID","nvarchar(255)",         // BarcodeMacros
            "BarcodeMacros","Created","datetime",
            "BarcodeMacros","Modified","datetime",
            "BarcodeMacros","Scan","nvarchar(255)",
            "BarcodeMacros","Macro","nvarchar(max)",
            "BarcodePfx","GUID","nvarchar(255)",            // BarcodePfx
            "BarcodePfx","Created","datetime",
            "BarcodePfx","Modified","datetime",
            "BarcodePfx","Prefix","nvarchar(255)",
            "BarcodePfx","Suffix","nvarchar(255)",
            "BarcodePfx","UserID","nvarchar(255)",
            "BarcodePfx","ProjectID","nvarchar(255)",
            "BarcodePfx","CategoryID","nvarchar(255)",
            "BarcodePfx","ProjectTaskID","nvarchar(255)",
            "BarcodePfx","Description","nvarchar(max)",
            "BarcodePfx","Text1","nvarchar(255)",
            "BarcodePfx","Text2","nvarchar(255)",
            "BarcodePfx","Text3","nvarchar(255)",
            "BarcodePfx","Notes","nvarchar(255)",
            "BarcodePfx","FieldName","nvarchar(255)",
            "BarcodePfx","CompletedTimeLog","integer",
            "BarcodePfx","Duration","integer",
            "BarcodePfx","CreateExpense","integer",
            "BarcodePfx","ExpenseTemplateID","nvarchar(255)",
            "BarcodePfx","Amount","money",
            "BarcodeReq","GUID","nvarchar(255)",            // BarcodeReq
            "BarcodeReq","Created","datetime",
            "BarcodeReq","Modified","datetime",
            "BarcodeReq","Name","nvarchar(255)",
            "BarcodeReq","Prompt","nvarchar(255)",
            "BarcodeReq","Active","integer",
            "BarcodeReq","ScanOrder","integer",
            "BarcodeReq","ScanWhen","integer",
            "BarcodeReq","Entry","integer",
            "BarcodeReq","ProjectID","nvarchar(255)",
            "BarcodeReq","CategoryID","nvarchar(255)",
            "BarcodeReq","TaskName","nvarchar(255)",
            "BarcodeReq","FieldName","nvarchar(255)",
            "BarcodeReq","RuleBits","nvarchar(255)",
            "BarcodeReq","RuleChoices","nvarchar(max)",
            "BarcodeReq","RuleType","integer",
            "BarcodeReq","RuleValue","nvarchar(255)",
            "BarcodeReq","RuleScriptID","nvarchar(255)",
            "BarcodeReq","ConditionType","integer",
            "BarcodeReq","ConditionField","nvarchar(255)",
            "BarcodeReq","ConditionValue","nvarchar(255)",
            "BarcodeReq","ConditionScriptID","nvarchar(255)",
            "BarcodeReq","InfoType","integer",
            "BarcodeRules","GUID","nvarchar(255)",          // BarcodeRules
            "BarcodeRules","Created","datetime",
            "BarcodeRules","Modified","datetime",
            "BarcodeRules","Name","nvarchar(255)",
            "BarcodeRules","Description","nvarchar(255)",
            "BarcodeRules","Active","integer",
            "BarcodeRules","RuleOrder","integer",
            "BarcodeRules","RuleBits","nvarchar(255)",
            "BarcodeRules","RuleChoices","nvarchar(max)",
            "BarcodeRules","RuleType1","integer",
            "BarcodeRules","RuleValue1","nvarchar(255)",
            "BarcodeRules","RuleType2","integer",
            "BarcodeRules","RuleValue2","nvarchar(255)",
            "BarcodeRules","RuleType3","integer",
            "BarcodeRules","RuleValue3","nvarchar(255)",
            "BarcodeRules","RuleRequireBits","nvarchar(255)",
            "BarcodeRules","ActionType","integer",
            "BarcodeRules","ActionValue","nvarchar(255)",
            "BarcodeRules","ActionField","nvarchar(255)",
            "BarcodeRules","ActionValue2","nvarchar(255)",
            "BarcodeRules","ActionField2","nvarchar(255)",
            "BarcodeRules","ActionValue3","nvarchar(255)",
            "BarcodeRules","ActionField3","nvarchar(255)",
            "BarcodeRules","ActionFieldList","nvarchar(255)",
            "BarcodeRules","ActionScriptID","nvarchar(255)",
            "BarcodeRules","ActionQueryID","nvarchar(255)",
            "BarcodeRules","ActionDuplicateID","nvarchar(255)",
            "BarcodeRules","ActionStatus","nvarchar(255)",
            "BarcodeRules","ActionEmail","nvarchar(255)",
            "BarcodeRules","ActionContinueRules","integer",
            "BarcodeRules","ActionContinueProc","integer",
            "BarcodeRules","Folder","nvarchar(255)",
            "BillingRates","GUID","nvarchar(255)",          // BillingRates
            "BillingRates","Created","datetime",
            "BillingRates","Modified","datetime",
            "BillingRates","RateType","integer",
            "BillingRates","ProjectID","nvarchar(255)",
            "BillingRates","UserID","nvarchar(255)",
            "BillingRates","CategoryID","nvarchar(255)",
            "BillingRates","RoleID","nvarchar(255)",
            "BillingRates","ClientRate","money",
            "BillingRates","SalaryRate","money",
            "BillingRates","StartDate","datetime",
            "BillingRates","EndDate","datetime",
            "BillingRates","History","nvarchar(max)",
            "Categories","GUID","nvarchar(255)",            // Categories
            "Categories","Created","datetime",
            "Categories","Modified","datetime",
            "Categories","Name","nvarchar(255)",
            "Categories","Desc","nvarchar(max)",
            "Categories","Active","integer",
            "Categories","Rate","money",
            "Categories","HourlyRate","money",
            "Categories","ProjectID","nvarchar(255)",
            "Categories","SubsystemID","nvarchar(255)",
            "Categories","UserID","nvarchar(255)",
            "Categories","Folder","nvarchar(255)",
            "Clients","GUID","nvarchar(255)",               // Clients
            "Clients","Created","datetime",
            "Clients","Modified","datetime",
            "Clients","Company name","nvarchar(255)",
            "Clients","Description","nvarchar(max)",
            "Clients","Active","integer",
            "Clients","Main contact","nvarchar(255)",
            "Clients","Main contact phone","nvarchar(255)",
            "Clients","Main contact mobile","nvarchar(255)",
            "Clients","Main contact fax","nvarchar(255)",
            "Clients","Main contact email","nvarchar(255)",
            "Clients","Main Address1","nvarchar(255)",
            "Clients","Main Address2","nvarchar(255)",
            "Clients","Main City","nvarchar(255)",
            "Clients","Main State","nvarchar(255)",
            "Clients","Main Zip","nvarchar(255)",
            "Clients","Main Country","nvarchar(255)",
            "Clients","Billing contact","nvarchar(255)",
            "Clients","Billing contact phone","nvarchar(255)",
            "Clients","Billing contact mobile","nvarchar(255)",
            "Clients","Billing contact fax","nvarchar(255)",
            "Clients","Billing contact email","nvarchar(255)",
            "Clients","Billing Address1","nvarchar(255)",
            "Clients","Billing Address2","nvarchar(255)",
            "Clients","Billing City","nvarchar(255)",
            "Clients","Billing State","nvarchar(255)",
            "Clients","Billing Zip","nvarchar(255)",
            "Clients","Billing Country","nvarchar(255)",
            "Clients","Status","nvarchar(255)",
            "Clients","Priority","nvarchar(255)",
            "Clients","Terms","nvarchar(255)",
            "Clients","Web","nvarchar(255)",
            "Clients","Invoice Note","nvarchar(255)",
            "Clients","This company","nvarchar(255)",
            "Clients","Tax rate","nvarchar(255)",
            "Clients","Tax ID","nvarchar(255)",
            "Clients","Login","integer",
            "Clients","WkgpBitmask","nvarchar(255)",
            "Clients","CurrencyID","nvarchar(255)",
            "Clients","Attachments","nvarchar(max)",
            "Clients","Folder","nvarchar(255)",
            "Clients","History","nvarchar(max)",
            "Columns","GUID","nvarchar(255)",               // Columns
            "Columns","Created","datetime",
            "Columns","Modified","datetime",
            "Columns","Deleted","datetime",
            "Columns","Name","nvarchar(255)",
            "Columns","Description","nvarchar(255)",
            "Columns","Section","nvarchar(255)",
            "Columns","ViewType","integer",
            "Columns","ShowNewDlg","integer",
            "Columns","ShowEditDlg","integer",
            "Columns","Required","integer",
            "Columns","Type","integer",
            "Columns","FieldName","nvarchar(255)",
            "Columns","Choices","nvarchar(max)",
            "Columns","NotifyPopup","integer",
            "Columns","NotifyText","integer",
            "Columns","NotifyEmail","integer",
            "ContractMods","GUID","nvarchar(255)",          // ContractMods
            "ContractMods","Created","datetime",
            "ContractMods","Modified","datetime",
            "ContractMods","Name","nvarchar(255)",
            "ContractMods","ProjectID","nvarchar(255)",
            "ContractMods","OptionYearID","nvarchar(255)",
            "ContractMods","ReceivedDate","datetime",
            "ContractMods","EffectiveDate","datetime",
            "ContractMods","SignedByCo","integer",
            "ContractMods","SignedByCoDate","datetime",
            "ContractMods","SignedByCl","integer",
            "ContractMods","SignedByClDate","datetime",
            "ContractMods","BeginDate","datetime",
            "ContractMods","EndDate","datetime",
            "ContractMods","Active","integer",
            "ContractMods","Description","nvarchar(max)",
            "ContractMods","ActivatedDate","datetime",
            "ContractMods","ActivatedBy","nvarchar(255)",
            "ContractMods","Attachments","nvarchar(max)",
            "ContractMods","UserText1","nvarchar(255)",
            "ContractMods","UserText2","nvarchar(255)",
            "ContractMods","UserText3","nvarchar(255)",
            "ContractModEmpls","GUID","nvarchar(255)",      // ContractModEmpls
            "ContractModEmpls","Created","datetime",
            "ContractModEmpls","Modified","datetime",
            "ContractModEmpls","UserID","nvarchar(255)",
            "ContractModEmpls","ProjectID","nvarchar(255)",
            "ContractModEmpls","OptionYearID","nvarchar(255)",
            "ContractModEmpls","ContractModID","nvarchar(255)",
            "ContractModEmpls","BeginDate","datetime",
            "ContractModEmpls","EndDate","datetime",
            "ContractModEmpls","EffBeginDate","datetime",
            "ContractModEmpls","EffEndDate","datetime",
            "ContractModEmpls","Active","integer",
            "ContractModEmpls","LaborRate","money",
            "ContractModEmpls","HoursFunded","float",
            "ContractModEmpls","HoursUsed","float",
            "ContractModEmpls","HoursRemaining","float",
            "ContractModEmpls","LaborAmtFunded","money",
            "ContractModEmpls","LaborAmtUsed","money",
            "ContractModEmpls","LaborAmtRemaining","money",
            "ContractModOdcs","GUID","nvarchar(255)",       // ContractModOdcs
            "ContractModOdcs","Created","datetime",
            "ContractModOdcs","Modified","datetime",
            "ContractModOdcs","Name","nvarchar(255)",
            "ContractModOdcs","ProjectID","nvarchar(255)",
            "ContractModOdcs","OptionYearID","nvarchar(255)",
            "ContractModOdcs","ContractModID","nvarchar(255)",
            "ContractModOdcs","Description","nvarchar(max)",
            "ContractModOdcs","Amount","money",
            "Currencies","GUID","nvarchar(255)",            // Currencies
            "Currencies","Created","datetime",
            "Currencies","Modified","datetime",
            "Currencies","CurrencyCode","nvarchar(10)",
            "Currencies","CurrencySym","nvarchar(10)",
            "CurrencyExchange","GUID","nvarchar(255)",      // CurrencyExchange
            "CurrencyExchange","Created","datetime",
            "CurrencyExchange","Modified","datetime",
            "CurrencyExchange","CurrencyFromID","nvarchar(255)",
            "CurrencyExchange","CurrencyToID","nvarchar(255)",
            "CurrencyExchange","Exchange","float",
            "Defaults","Objects","integer",                 // Defaults
            "Defaults","Tasks","integer",
            "Defaults","Learning","integer",
            "Defaults","Users","integer",
            "Defaults","QuickTasks","integer",
            "Defaults","ExpenseTypes","integer",
            "DockLayouts","GUID","nvarchar(255)",           // DockLayouts
            "DockLayouts","Created","datetime",
            "DockLayouts","Modified","datetime",
            "DockLayouts","Name","nvarchar(255)",
            "DockLayouts","Description","nvarchar(max)",
            "DockLayouts","LayoutType","integer",
            "DockLayouts","UserID","nvarchar(255)",
            "DockLayouts","Active","integer",
            "DockLayouts","Folder","nvarchar(255)",
            "DockLayouts","LayoutJsonString","nvarchar(max)",
            "EmailAccounts","GUID","nvarchar(255)",         // EmailAccounts
            "EmailAccounts","Created","datetime",
            "EmailAccounts","Modified","datetime",
            "EmailAccounts","Description","nvarchar(max)",
            "EmailAccounts","Smtp","nvarchar(255)",
            "EmailAccounts","Pop3","nvarchar(255)",
            "EmailAccounts","AuthPop","integer",
            "EmailAccounts","Username","nvarchar(255)",
            "EmailAccounts","TransID","nvarchar(255)",
            "EmailAccounts","SmtpPort","integer",
            "EmailStatus","GUID","nvarchar(255)",           // EmailStatus
            "EmailStatus","Created","datetime",
            "EmailStatus","Modified","datetime",
            "EmailStatus","Description","nvarchar(255)",
            "EmailStatus","UserID","nvarchar(255)",
            "EmailStatus","FromUserID","nvarchar(255)",
            "EmailStatus","Notification","nvarchar(255)",
            "EmailStatus","EmailTime","datetime",
            "EmailStatus","EmailResult","nvarchar(255)",
            "EmailStatus","EmailSuccess","integer",
            "EmailQueue","GUID","nvarchar(255)",            // EmailQueue
            "EmailQueue","Created","datetime",
            "EmailQueue","Modified","datetime",
            "EmailQueue","UserID","nvarchar(255)",
            "EmailQueue","FromUserID","nvarchar(255)",
            "EmailQueue","ToUserID","nvarchar(255)",
            "EmailQueue","Description","nvarchar(255)",
            "EmailQueue","EmailSubject","nvarchar(255)",
            "EmailQueue","EmailBody","nvarchar(max)",
            "EmailQueue","Notification","nvarchar(255)",
            "EmailOutbox","GUID","nvarchar(255)",           // EmailOutbox
            "EmailOutbox","Created","datetime",
            "EmailOutbox","Modified","datetime",
            "EmailOutbox","FromUserID","nvarchar(255)",
            "EmailOutbox","ToUserID","nvarchar(255)",
            "EmailOutbox","EmailFrom","nvarchar(255)",
            "EmailOutbox","EmailTo","nvarchar(255)",
            "EmailOutbox","EmailSubject","nvarchar(255)",
            "EmailOutbox","EmailBody","nvarchar(max)",
            "EmailOutbox","EmailTime","datetime",
            "EmailOutbox","Platform","nvarchar(255)",
            "EmailOutbox","Notification","nvarchar(255)",
            "EmailOutbox","SendAttempts","integer",
            "EmailOutbox","EmailResult","nvarchar(255)",
            "EmailOutbox","EmailSuccess","integer",
            "EmailSent","GUID","nvarchar(255)",             // EmailSent
            "EmailSent","Created","datetime",
            "EmailSent","Modified","datetime",
            "EmailSent","UserID","nvarchar(255)",
            "EmailSent","LoginID","nvarchar(255)",
            "EmailSent","Platform","nvarchar(255)",
            "EmailSent","FromUserID","nvarchar(255)",
            "EmailSent","ToUserID","nvarchar(255)",
            "EmailSent","EmailFrom","nvarchar(255)",
            "EmailSent","EmailTo","nvarchar(255)",
            "EmailSent","EmailSubject","nvarchar(255)",
            "EmailSent","EmailBody","nvarchar(max)",
            "EmailSent","EmailTime","datetime",
            "EmailSent","EmailResult","nvarchar(255)",
            "EmailSent","EmailSuccess","integer",
            "Expenses","GUID","nvarchar(255)",              // Expenses
            "Expenses","Created","datetime",
            "Expenses","Modified","datetime",
            "Expenses","Deleted","datetime",
            "Expenses","UserUID","nvarchar(255)",
            "Expenses","OrganizationID","nvarchar(255)",
            "Expenses","ClientUID","nvarchar(255)",
            "Expenses","ProjectUID","nvarchar(255)",
            "Expenses","SubsystemID","nvarchar(255)",
            "Expenses","CategoryID","nvarchar(255)",
            "Expenses","ProjectTaskID","nvarchar(255)",
            "Expenses","BankID","nvarchar(255)",
            "Expenses","AccountID","nvarchar(255)",
            "Expenses","VehicleID","nvarchar(255)",
            "Expenses","TypeID","nvarchar(255)",
            "Expenses","TripID","nvarchar(255)",
            "Expenses","InventoryID","nvarchar(255)",
            "Expenses","InvoiceID","nvarchar(255)",
            "Expenses","BomID","nvarchar(255)",
            "Expenses","WorkOrderID","nvarchar(255)",
            "Expenses","Amount","money",
            "Expenses","Price","money",
            "Expenses","Qty","float",
            "Expenses","Tax","money",
            "Expenses","PO","nvarchar(255)",
            "Expenses","Payee","nvarchar(255)",
            "Expenses","CheckNum","nvarchar(255)",
            "Expenses","Description","nvarchar(max)",
            "Expenses","Billed","integer",
            "Expenses","Billable","integer",
            "Expenses","QBExported","integer",
            "Expenses","QBExportDate","datetime",
            "Expenses","Reimbursed","integer",
            "Expenses","Reimbursable","integer",
            "Expenses","CompanyPaid","integer",
            "Expenses","CompanyPaidPers","integer",
            "Expenses","OdometerBegin","integer",
            "Expenses","OdometerEnd","integer",
            "Expenses","Distance","integer",
            "Expenses","MileageRate","money",
            "Expenses","StartDate","datetime",
            "Expenses","EndDate","datetime",
            "Expenses","CurrencyID","nvarchar(255)",
            "Expenses","CurrencyCode","nvarchar(10)",
            "Expenses","CurrencySym","nvarchar(10)",
            "Expenses","TemplateID","nvarchar(255)",
            "Expenses","Approved","integer",
            "Expenses","ApprovedID","nvarchar(255)",
            "Expenses","ApprovedDate","datetime",
            "Expenses","ApprovedNotes","nvarchar(255)",
            "Expenses","ClientApproved","integer",
            "Expenses","ClientApprovedID","nvarchar(255)",
            "Expenses","ClientApprovedDate","datetime",
            "Expenses","ClientApprovedNotes","nvarchar(255)",
            "Expenses","Attachments","nvarchar(max)",
            "Expenses","History","nvarchar(max)",
            "Expenses","Location","nvarchar(255)",
            "Expenses","UserText1","nvarchar(255)",
            "Expenses","UserText2","nvarchar(255)",
            "Expenses","UserText3","nvarchar(255)",
            "ExpenseTemplates","GUID","nvarchar(255)",      // ExpenseTemplates
            "ExpenseTemplates","Created","datetime",
            "ExpenseTemplates","Modified","datetime",
            "ExpenseTemplates","Deleted","datetime",
            "ExpenseTemplates","ClientUID","nvarchar(255)",
            "ExpenseTemplates","ProjectUID","nvarchar(255)",
            "ExpenseTemplates","SubsystemID","nvarchar(255)",
            "ExpenseTemplates","CategoryID","nvarchar(255)",
            "ExpenseTemplates","ProjectTaskID","nvarchar(255)",
            "ExpenseTemplates","BankID","nvarchar(255)",
            "ExpenseTemplates","AccountID","nvarchar(255)",
            "ExpenseTemplates","VehicleID","nvarchar(255)",
            "ExpenseTemplates","TypeID","nvarchar(255)",
            "ExpenseTemplates","TripID","nvarchar(255)",
            "ExpenseTemplates","InventoryID","nvarchar(255)",
            "ExpenseTemplates","InvoiceID","nvarchar(255)",
            "ExpenseTemplates","BomID","nvarchar(255)",
            "ExpenseTemplates","UserIDs","nvarchar(max)",
            "ExpenseTemplates","GroupIDs","nvarchar(max)",
            "ExpenseTemplates","OrganizationIDs","nvarchar(max)",
            "ExpenseTemplates","Usernames","nvarchar(max)",
            "ExpenseTemplates","Amount","money",
            "ExpenseTemplates","Price","money",
            "ExpenseTemplates","Tax","money",
            "ExpenseTemplates","OneRecord","integer",
            "ExpenseTemplates","PO","nvarchar(255)",
            "ExpenseTemplates","Payee","nvarchar(255)",
            "ExpenseTemplates","CheckNum","nvarchar(255)",
            "ExpenseTemplates","Description","nvarchar(max)",
            "ExpenseTemplates","Billed","integer",
            "ExpenseTemplates","Billable","integer",
            "ExpenseTemplates","Reimbursed","integer",
            "ExpenseTemplates","Reimbursable","integer",
            "ExpenseTemplates","CompanyPaid","integer",
            "ExpenseTemplates","CompanyPaidPers","integer",
            "ExpenseTemplates","OdometerBegin","integer",
            "ExpenseTemplates","OdometerEnd","integer",
            "ExpenseTemplates","Distance","integer",
            "ExpenseTemplates","MileageRate","money",
            "ExpenseTemplates","StartDate","datetime",
            "ExpenseTemplates","EndDate","datetime",
            "ExpenseTemplates","CurrencyID","nvarchar(255)",
            "ExpenseTemplates","CurrencyCode","nvarchar(10)",
            "ExpenseTemplates","CurrencySym","nvarchar(10)",
            "ExpenseTemplates","RequireTimerForScan","integer",
            "ExpenseTemplates","BarcodeScanMsg","nvarchar(max)",
            "ExpenseTemplates","UserText1","nvarchar(255)",
            "ExpenseTemplates","UserText2","nvarchar(255)",
            "ExpenseTemplates","UserText3","nvarchar(255)",
            "ExpenseTrips","GUID","nvarchar(255)",          // ExpenseTrips
            "ExpenseTrips","Created","datetime",
            "ExpenseTrips","Modified","datetime",
            "ExpenseTrips","Deleted","datetime",
            "ExpenseTrips","UserID","nvarchar(255)",
            "ExpenseTrips","Name","nvarchar(255)",
            "ExpenseTrips","Description","nvarchar(max)",
            "ExpenseTrips","Active","integer",
            "ExpenseTrips","StartDate","datetime",
            "ExpenseTrips","EndDate","datetime",
            "ExpenseTypes","GUID","nvarchar(255)",          // ExpenseTypes
            "ExpenseTypes","Created","datetime",
            "ExpenseTypes","Modified","datetime",
            "ExpenseTypes","Deleted","datetime",
            "ExpenseTypes","Name","nvarchar(255)",
            "ExpenseTypes","Description","nvarchar(max)",
            "Favorites","GUID","nvarchar(255)",             // Favorites
            "Favorites","Created","datetime",
            "Favorites","Modified","datetime",
            "Favorites","UserID","nvarchar(255)",
            "Favorites","ObjectID","nvarchar(255)",
            "FileLibrary","GUID","nvarchar(255)",           // FileLibrary
            "FileLibrary","Created","datetime",
            "FileLibrary","Modified","datetime",
            "FileLibrary","Name","nvarchar(255)",
            "FileLibrary","Description","nvarchar(255)",
            "FileLibrary","Active","integer",
            "FileLibrary","FileName","nvarchar(255)",
            "FileLibrary","FileType","nvarchar(255)",
            "FileLibrary","BinaryObject","VARBINARY(MAX)",
            "FileLibrary","FileSizeBytes","integer",
            "FileLibrary","Folder","nvarchar(255)",
            "FileLibrary","CreatedByUserID","nvarchar(255)",
            "Forums","GUID","nvarchar(255)",                // Forums
            "Forums","Created","datetime",
            "Forums","Modified","datetime",
            "Forums","ThreadID","nvarchar(255)",
            "Forums","ParentID","nvarchar(255)",
            "Forums","ProjectTaskID","nvarchar(255)",
            "Forums","UserID","nvarchar(255)",
            "Forums","Subject","nvarchar(255)",
            "Forums","Message","nvarchar(max)",
            "Forums","Html","nvarchar(max)",
            "FtpConnections","GUID","nvarchar(255)",        // FTPConnections
            "FtpConnections","Created","datetime",
            "FtpConnections","Modified","datetime",
            "FtpConnections","Name","nvarchar(255)",
            "FtpConnections","Description","nvarchar(max)",
            "FtpConnections","Active","integer",
            "FtpConnections","FtpServer","nvarchar(255)",
            "FtpConnections","FtpPort","integer",
            "FtpConnections","FtpProtocol","integer",
            "FtpConnections","FtpUser","nvarchar(255)",
            "FtpConnections","FtpPassword","nvarchar(255)",
            "FtpConnections","FtpPassive","integer",
            "GoogleIntegration","GUID","nvarchar(255)",     // GoogleIntegration
            "GoogleIntegration","Created","datetime",
            "GoogleIntegration","Modified","datetime",
            "GoogleIntegration","AuthType","integer",
            "GoogleIntegration","SaClientEmail","nvarchar(255)",
            "GoogleIntegration","SaPrivateKey","nvarchar(max)",
            "GoogleIntegration","SaProjectId","nvarchar(255)",
            "GoogleIntegration","OAuthClientId","nvarchar(255)",
            "GoogleIntegration","OAuthClientSecret","nvarchar(max)",
            "GoogleIntegration","OAuthDeskClientId","nvarchar(255)",
            "GoogleIntegration","OAuthDeskClientSecret","nvarchar(max)",
            "GoogleIntegration","OAuthRedirectUri","nvarchar(500)",
            "Inventory","GUID","nvarchar(255)",             // Inventory
            "Inventory","Created","datetime",
            "Inventory","Modified","datetime",
            "Inventory","Name","nvarchar(255)",
            "Inventory","Description","nvarchar(max)",
            "Inventory","Code","nvarchar(255)",
            "Inventory","Active","integer",
            "Inventory","CreateNewExpense","integer",
            "Inventory","QtyInStock","float",
            "Inventory","QtyWhenToReorder","float",
            "Inventory","QtyToReorder","float",
            "Inventory","UnitsType","nvarchar(255)",
            "Inventory","CostUnit","money",
            "Inventory","CostClient","money",
            "Inventory","Weight","nvarchar(255)",
            "Inventory","Size","nvarchar(255)",
            "Inventory","Vendor","nvarchar(255)",
            "Inventory","Manufacturer","nvarchar(255)",
            "Inventory","Location","nvarchar(255)",
            "Inventory","SKU","nvarchar(255)",
            "Inventory","VendorSKU","nvarchar(255)",
            "Inventory","MfgSKU","nvarchar(255)",
            "Inventory","ModelNum","nvarchar(255)",
            "Inventory","SerialNum","nvarchar(255)",
            "Inventory","Condition","nvarchar(255)",
            "Inventory","ManagerID","nvarchar(255)",
            "Inventory","LeadTimeDays","integer",
            "Inventory","BuyOrBuild","integer",
            "Inventory","Labor","float",
            "Inventory","Weblink","nvarchar(255)",
            "Inventory","WeblinkReorder","nvarchar(255)",
            "Inventory","ReorderProjectID","nvarchar(255)",
            "Inventory","ReorderScriptID","nvarchar(255)",
            "Inventory","RequireTimerForScan","integer",
            "Inventory","Status","nvarchar(255)",
            "Inventory","Notes","nvarchar(max)",
            "Inventory","Attachments","nvarchar(max)",
            "Inventory","Folder","nvarchar(255)",
            "Inventory","History","nvarchar(max)",
            "Inventory","BarcodeScanMsg","nvarchar(max)",
            "Inventory","Text1","nvarchar(255)",
            "Inventory","Text2","nvarchar(255)",
            "Inventory","Text3","nvarchar(255)",
            "InventoryBoms","GUID","nvarchar(255)",         // InventoryBoms
            "InventoryBoms","Created","datetime",
            "InventoryBoms","Modified","datetime",
            "InventoryBoms","Name","nvarchar(255)",
            "InventoryBoms","Description","nvarchar(max)",
            "InventoryBoms","SKU","nvarchar(255)",
            "InventoryBoms","Code","nvarchar(255)",
            "InventoryBoms","Active","integer",
            "InventoryBoms","Notes","nvarchar(max)",
            "InventoryBoms","RequireTimerForScan","integer",
            "InventoryBoms","Attachments","nvarchar(max)",
            "InventoryBoms","Folder","nvarchar(255)",
            "InventoryBoms","Text1","nvarchar(255)",
            "InventoryBoms","Text2","nvarchar(255)",
            "InventoryBoms","Text3","nvarchar(255)",
            "InventoryBomItems","GUID","nvarchar(255)",     // InventoryBomItems
            "InventoryBomItems","Created","datetime",
            "InventoryBomItems","Modified","datetime",
            "InventoryBomItems","InventoryID","nvarchar(255)",
            "InventoryBomItems","BomID","nvarchar(255)",
            "InventoryBomItems","InvItemID","nvarchar(255)",
            "InventoryBomItems","BomItemID","nvarchar(255)",
            "InventoryBomItems","Qty","integer",
            "InventoryBomItems","Order","integer",
            "InventoryLocations","GUID","nvarchar(255)",    // InventoryLocations
            "InventoryLocations","Created","datetime",
            "InventoryLocations","Modified","datetime",
            "InventoryLocations","Location","nvarchar(255)",
            "InventoryLocations","Description","nvarchar(max)",
            "InventoryLocations","Qty","float",
            "InventoryLocations","InventoryID","nvarchar(255)",
            "Invoices","GUID","nvarchar(255)",              // Invoices
            "Invoices","Created","datetime",
            "Invoices","Modified","datetime",
            "Invoices","Deleted","datetime",
            "Invoices","InvoiceNum","nvarchar(255)",
            "Invoices","DateSent","datetime",
            "Invoices","ClientUID","nvarchar(255)",
            "Invoices","ProjectUID","nvarchar(255)",
            "Invoices","SubsystemUID","nvarchar(255)",
            "Invoices","UserUID","nvarchar(255)",
            "Invoices","TaskUID","nvarchar(255)",
            "Invoices","MilestoneUID","nvarchar(255)",
            "Invoices","CreatorUID","nvarchar(255)",
            "Invoices","TemplateFile","nvarchar(255)",
            "Invoices","InvoiceFile","nvarchar(255)",
            "Invoices","SubTotal","money",
            "Invoices","TaxRate","money",
            "Invoices","TaxAmount","money",
            "Invoices","Amount","money",
            "Invoices","AmountPaid","money",
            "Invoices","BalanceDue","money",
            "Invoices","Terms","integer",
            "Invoices","DueDate","datetime",
            "Invoices","PO","nvarchar(255)",
            "Invoices","InvoiceNote","nvarchar(255)",
            "Invoices","Representative","nvarchar(255)",
            "Invoices","PaidInFull","integer",
            "Invoices","DatePaid","datetime",
            "Invoices","Notes","nvarchar(max)",
            "Invoices","StartRange","datetime",
            "Invoices","EndRange","datetime",
            "Invoices","UserBased","integer",
            "Invoices","CurrencyID","nvarchar(255)",
            "Invoices","QBExported","integer",
            "Invoices","QBExportDate","datetime",
            "Invoices","AnetInvoiceId","nvarchar(255)",
            "Invoices","AnetInvoiceUrl","nvarchar(max)",
            "Invoices","AnetStatus","nvarchar(50)",
            "Invoices","AnetAccountID","nvarchar(255)",
            "Invoices","History","nvarchar(max)",
            "Licenses","GUID","nvarchar(255)",              // Licenses
            "Licenses","Code","nvarchar(255)",
            "Manifests","GUID","nvarchar(255)",             // Manifests
            "Manifests","Created","datetime",
            "Manifests","Modified","datetime",
            "Manifests","Name","nvarchar(255)",
            "Manifests","Description","nvarchar(max)",
            "Manifests","ProjectID","nvarchar(255)",
            "Manifests","TemplateFile","nvarchar(255)",
            "Manifests","ManifestFile","nvarchar(255)",
            "Manifests","UserText1","nvarchar(255)",
            "Manifests","UserText2","nvarchar(255)",
            "Manifests","UserText3","nvarchar(255)",
            "ManifestItems","GUID","nvarchar(255)",         // ManifestItems
            "ManifestItems","Created","datetime",
            "ManifestItems","Modified","datetime",
            "ManifestItems","Description","nvarchar(max)",
            "ManifestItems","ManifestID","nvarchar(255)",
            "ManifestItems","ProjectID","nvarchar(255)",
            "ManifestItems","InventoryID","nvarchar(255)",
            "ManifestItems","UserID","nvarchar(255)",
            "ManifestItems","ItemName","nvarchar(255)",
            "ManifestItems","ParentName","nvarchar(255)",
            "ManifestItems","OrderNum","integer",
            "ManifestItems","Verified","integer",
            "ManifestItems","VerifiedByUserID","nvarchar(255)",
            "ManifestItems","Qty","float",
            "ManifestItems","Weight","float",
            "ManifestItems","Size","float",
            "ManifestItems","UserText1","nvarchar(255)",
            "ManifestItems","UserText2","nvarchar(255)",
            "ManifestItems","UserText3","nvarchar(255)",
            "Materials","GUID","nvarchar(255)",             // Materials
            "Materials","Created","datetime",
            "Materials","Modified","datetime",
            "Materials","Name","nvarchar(255)",
            "Materials","Notes","nvarchar(max)",
            "Materials","UserID","nvarchar(255)",
            "Materials","ResourceID","nvarchar(255)",
            "Materials","ProjectID","nvarchar(255)",
            "Materials","ProjectTaskID","nvarchar(255)",
            "Materials","MSProjectTaskID","nvarchar(255)",
            "Materials","Quantity","integer",
            "Materials","Used","integer",
            "Materials","Remaining","integer",
            "Materials","CostEach","money",
            "Materials","TotalCost","money",
            "McpApiKeys","GUID","nvarchar(255)",            // McpApiKeys
            "McpApiKeys","Created","datetime",
            "McpApiKeys","Modified","datetime",
            "McpApiKeys","UserID","nvarchar(255)",
            "McpApiKeys","IssuedByUserID","nvarchar(255)",
            "McpApiKeys","ApiKeyHash","nvarchar(64)",
            "McpApiKeys","ApiKeyPrefix","nvarchar(8)",
            "McpApiKeys","Label","nvarchar(255)",
            "McpApiKeys","Active","integer",
            "McpApiKeys","ExclusionFlags","nvarchar(255)",
            "McpApiKeys","ExpiresAt","datetime",
            "McpApiKeys","LastUsed","datetime",
            "McpApiKeys","TraceLevel","integer",
            "McpDebug","GUID","nvarchar(255)",              // McpDebug
            "McpDebug","Created","datetime",
            "McpDebug","Modified","datetime",
            "McpDebug","Source","nvarchar(255)",
            "McpDebug","Message","nvarchar(max)",
            "McpDebug","Payload","nvarchar(max)",
            "McpDebug","Level","nvarchar(50)",
            "McpDebug","UserID","nvarchar(255)",
            "McpDebug","KeyID","nvarchar(255)",
            "McpDebug","ToolName","nvarchar(100)",
            "McpDebug","ResultRows","integer",
            "McpOAuthClients","GUID","nvarchar(255)",       // McpOAuthClients
            "McpOAuthClients","Created","datetime",
            "McpOAuthClients","Modified","datetime",
            "McpOAuthClients","ClientID","nvarchar(500)",
            "McpOAuthClients","ClientName","nvarchar(255)",
            "McpOAuthClients","RedirectUris","nvarchar(max)",
            "McpOAuthClients","Source","nvarchar(10)",
            "McpOAuthClients","LastUsed","datetime",
            "McpOAuthGrants","GUID","nvarchar(255)",        // McpOAuthGrants
            "McpOAuthGrants","Created","datetime",
            "McpOAuthGrants","Modified","datetime",
            "McpOAuthGrants","UserID","nvarchar(255)",
            "McpOAuthGrants","ClientID","nvarchar(500)",
            "McpOAuthGrants","Label","nvarchar(255)",
            "McpOAuthGrants","Active","integer",
            "McpOAuthGrants","ExclusionFlags","nvarchar(255)",
            "McpOAuthGrants","AbsoluteExpiry","datetime",
            "McpOAuthGrants","LastUsed","datetime",
            "McpOAuthGrants","TraceLevel","integer",
            "McpOAuthTokens","GUID","nvarchar(255)",        // McpOAuthTokens
            "McpOAuthTokens","Created","datetime",
            "McpOAuthTokens","Modified","datetime",
            "McpOAuthTokens","GrantID","nvarchar(255)",
            "McpOAuthTokens","Kind","nvarchar(1)",
            "McpOAuthTokens","TokenHash","nvarchar(64)",
            "McpOAuthTokens","TokenPrefix","nvarchar(8)",
            "McpOAuthTokens","ExpiresAt","datetime",
            "McpOAuthTokens","UsedAt","datetime",
            "McpOAuthTokens","CodeChallenge","nvarchar(128)",
            "McpOAuthTokens","RedirectUri","nvarchar(500)",
            "Meetings","GUID","nvarchar(255)",              // Meetings
            "Meetings","Created","datetime",
            "Meetings","Modified","datetime",
            "Meetings","Name","nvarchar(255)",
            "Meetings","Active","integer",
            "Meetings","Description","nvarchar(max)",
            "Meetings","MeetingTime","datetime",
            "Meetings","Duration","integer",
            "Meetings","Recurrent","integer",
            "Meetings","Frequency","integer",
            "Meetings","DaysMap","integer",
            "Meetings","OnDay","integer",
            "Meetings","OnNthTime","integer",
            "Meetings","OnDayOfWeek","integer",
            "Meetings","OnMonth","integer",
            "Meetings","OnYear","integer",
            "Meetings","DayType","integer",
            "Meetings","MeetingType","integer",
            "Meetings","NoTimeOff","integer",
            "Milestones","GUID","nvarchar(255)",            // Milestones
            "Milestones","Created","datetime",
            "Milestones","Modified","datetime",
            "Milestones","Name","nvarchar(255)",
            "Milestones","Description","nvarchar(max)",
            "Milestones","MilestoneDate","datetime",
            "Milestones","ProjectID","nvarchar(255)",
            "Milestones","SubsystemID","nvarchar(255)",
            "Milestones","ClientID","nvarchar(255)",
            "Milestones","BillingType","integer",
            "Milestones","InvoicePerc","float",
            "Milestones","InvoiceAmt","money",
            "Milestones","StartDate","datetime",
            "Milestones","EndDate","datetime",
            "Milestones","InvoiceNote","nvarchar(255)",
            "Milestones","InvoicePO","nvarchar(255)",
            "Milestones","Completed","integer",
            "Milestones","Accepted","integer",
            "Milestones","AcceptedBy","nvarchar(255)",
            "Milestones","AcceptedDate","datetime",
            "Milestones","Countersigned","integer",
            "Milestones","CountersignedBy","nvarchar(255)",
            "Milestones","CountersignedDate","datetime",
            "OptionYears","GUID","nvarchar(255)",           // OptionYears
            "OptionYears","Created","datetime",
            "OptionYears","Modified","datetime",
            "OptionYears","Name","nvarchar(255)",
            "OptionYears","ProjectID","nvarchar(255)",
            "OptionYears","Description","nvarchar(max)",
            "OptionYears","AwardedDate","datetime",
            "OptionYears","PO","nvarchar(255)",
            "OptionYears","POC","nvarchar(255)",
            "OptionYears","SubContractNum","nvarchar(255)",
            "OptionYears","PrimeContractNum","nvarchar(255)",
            "OptionYears","UserText1","nvarchar(255)",
            "OptionYears","UserText2","nvarchar(255)",
            "OptionYears","UserText3","nvarchar(255)",
            "Organization","GUID","nvarchar(255)",          // Organization
            "Organization","Created","datetime",
            "Organization","Modified","datetime",
            "Organization","Group","nvarchar(255)",
            "Organization","Users","nvarchar(255)",
            "Organization","Hierarchy","nvarchar(255)",
            "Organization","Reports","nvarchar(255)",
            "Organization","Selection","nvarchar(255)",
            "OrgObjects","GUID","nvarchar(255)",            // OrgObjects
            "OrgObjects","Created","datetime",
            "OrgObjects","Modified","datetime",
            "OrgObjects","ObjectID","nvarchar(255)",
            "OrgObjects","OrganizationID","nvarchar(255)",
            "OrgObjects","Inherit","integer",
            "OrgObjects","AssignPerc","float",
            "Overtime","GUID","nvarchar(255)",              // Overtime
            "Overtime","Created","datetime",
            "Overtime","Modified","datetime",
            "Overtime","Name","nvarchar(255)",
            "Overtime","Description","nvarchar(max)",
            "Overtime","TestOrder","integer",
            "Overtime","Method","integer",
            "Overtime","DailyHrs","float",
            "Overtime","DailyGtHrs","float",
            "Overtime","DailyLtEqHrs","float",
            "Overtime","WeeklyHrs","float",
            "Overtime","WeeklyGtHrs","float",
            "Overtime","WeeklyLtEqHrs","float",
            "Overtime","DaysMap","integer",
            "Overtime","RemSalaryMult","float",
            "Overtime","RemClientMult","float",
            "Overtime","ResultType","integer",
            "Overtime","ResultCode","nvarchar(255)",
            "Overtime","ContinueRules","integer",
            "Overtime","ScriptID","nvarchar(255)",
            "Overtime","LastUpdate","datetime",
            "Overtime","History","nvarchar(max)",
            "Payments","GUID","nvarchar(255)",              // Payments
            "Payments","Created","datetime",
            "Payments","Modified","datetime",
            "Payments","Deleted","datetime",
            "Payments","InvoiceUID","nvarchar(255)",
            "Payments","ClientUID","nvarchar(255)",
            "Payments","DateRecvd","datetime",
            "Payments","Amount","money",
            "Payments","CheckNum","nvarchar(255)",
            "Payments","Memo","nvarchar(255)",
            "Payments","Notes","nvarchar(max)",
            "Payments","DaysLate","integer",
            "Payments","AnetTransactionId","nvarchar(255)",
            "Payments","AnetAuthCode","nvarchar(50)",
            "Payments","AnetResponseCode","nvarchar(50)",
            "PayPeriods","GUID","nvarchar(255)",            // PayPeriods
            "PayPeriods","Created","datetime",
            "PayPeriods","Modified","datetime",
            "PayPeriods","Description","nvarchar(255)",
            "PayPeriods","StartDate","datetime",
            "PayPeriods","EndDate","datetime",
            "PayPeriods","Approved","integer",
            "PayPeriods","ApprovedID","nvarchar(255)",
            "PayPeriods","ApprovedDate","datetime",
            "PayPeriods","ApprovedHistory","nvarchar(max)",
            "PayPeriods","Exported","integer",
            "PayPeriods","ExportedID","nvarchar(255)",
            "PayPeriods","ExportedDate","datetime",
            "PayPeriods","ExportedNotes","nvarchar(max)",
            "ProjectControl","GUID","nvarchar(255)",        // ProjectControl
            "ProjectControl","Created","datetime",
            "ProjectControl","Modified","datetime",
            "ProjectControl","Name","nvarchar(255)",
            "ProjectControl","Message","nvarchar(max)",
            "ProjectControl","Description","nvarchar(max)",
            "ProjectControl","Action","integer",
            "ProjectControl","ProjectID","nvarchar(255)",
            "ProjectControl","CategoryID","nvarchar(255)",
            "ProjectControl","TaskName","nvarchar(255)",
            "Projects","GUID","nvarchar(255)",              // Projects
            "Projects","Created","datetime",
            "Projects","Modified","datetime",
            "Projects","Name","nvarchar(255)",
            "Projects","Description","nvarchar(max)",
            "Projects","ProjectTypeID","nvarchar(255)",
            "Projects","ClientID","nvarchar(255)",
            "Projects","Active","bit",
            "Projects","Timesheet","integer",
            "Projects","CanLogTime","integer",
            "Projects","AllowAiUpdates","integer",
            "Projects","MSProjectFile","nvarchar(255)",
            "Projects","MSProjectGuid","nvarchar(255)",
            "Projects","MileageRate","money",
            "Projects","Integrate","integer",
            "Projects","PSServer","nvarchar(255)",
            "Projects","PSDatabase","nvarchar(255)",
            "Projects","PSDbo","nvarchar(255)",
            "Projects","PSUser","nvarchar(255)",
            "Projects","PSPassword","nvarchar(255)",
            "Projects","PSUniqueID","integer",
            "Projects","PSWindowNTAuth","integer",
            "Projects","TaskHistory","integer",
            "Projects","SyncDir","integer",
            "Projects","DeferUpdate","integer",
            "Projects","LastUpdate","datetime",
            "Projects","BillingType","integer",
            "Projects","BillingRate","money",
            "Projects","SalaryRate","money",
            "Projects","ProjectCode","nvarchar(255)",
            "Projects","ManagerID","nvarchar(255)",
            "Projects","DepartmentID","nvarchar(255)",
            "Projects","AssemblyLineIDs","nvarchar(max)",
            "Projects","InventoryID","nvarchar(255)",
            "Projects","BomIDs","nvarchar(max)",
            "Projects","Status","nvarchar(255)",
            "Projects","Priority","nvarchar(255)",
            "Projects","StartDate","datetime",
            "Projects","FinishDate","datetime",
            "Projects","LaunchDate","datetime",
            "Projects","DeliveryDate","datetime",
            "Projects","QuotedDuration","integer",
            "Projects","QuotedDate","datetime",
            "Projects","QuotedCost","money",
            "Projects","EstExpenses","money",
            "Projects","Qty","float",
            "Projects","QtyBuilt","float",
            "Projects","UnitDuration","integer",
            "Projects","History","nvarchar(max)",
            "Projects","Extra","nvarchar(max)",
            "Projects","DurToWork","integer",
            "Projects","CurrencyID","nvarchar(255)",
            "Projects","CurrencyCode","nvarchar(10)",
            "Projects","CurrencySym","nvarchar(10)",
            "Projects","TaskPercWarn","integer",
            "Projects","TaskPercError","integer",
            "Projects","FixedFee","integer",
            "Projects","WinPerc","integer",
            "Projects","WonStatus","integer",
            "Projects","Folder","nvarchar(255)",
            "Projects","Attachments","nvarchar(max)",
            "Projects","PO","nvarchar(255)",
            "Projects","ScopePerc","integer",
            "Projects","QualityPerc","integer",
            "Projects","Color","integer",
            "Projects","ExternalID","nvarchar(255)",
            "Projects","CanLogTimeScriptID","nvarchar(255)",
            "Projects","BarcodeScanMsg","nvarchar(max)",
            "Projects","AutoSchedule","integer",
            "Projects","UserText1","nvarchar(255)",
            "Projects","UserText2","nvarchar(255)",
            "Projects","UserText3","nvarchar(255)",
            "ProjectTasks","GUID","nvarchar(255)",          // ProjectTasks
            "ProjectTasks","Created","datetime",
            "ProjectTasks","Modified","datetime",
            "ProjectTasks","Deleted","datetime",
            "ProjectTasks","Name","nvarchar(255)",
            "ProjectTasks","ID","nvarchar(255)",
            "ProjectTasks","ParentID","nvarchar(255)",
            "ProjectTasks","Summary","integer",
            "ProjectTasks","Order","integer",
            "ProjectTasks","Description","nvarchar(max)",
            "ProjectTasks","StartDate","datetime",
            "ProjectTasks","FinishDate","datetime",
            "ProjectTasks","DueDate","datetime",
            "ProjectTasks","CompletedDate","datetime",
            "ProjectTasks","Reminder","integer",
            "ProjectTasks","ReminderDate","datetime",
            "ProjectTasks","Duration","integer",
            "ProjectTasks","RemainingDuration","integer",
            "ProjectTasks","ActualWork","integer",
            "ProjectTasks","CalendarDuration","integer",
            "ProjectTasks","CalcStartDate","integer",
            "ProjectTasks","CalcFinishDate","integer",
            "ProjectTasks","CalcDueDate","integer",
            "ProjectTasks","EarlyStart","datetime",
            "ProjectTasks","EarlyFinish","datetime",
            "ProjectTasks","LateStart","datetime",
            "ProjectTasks","LateFinish","datetime",
            "ProjectTasks","BaselineDuration","float",
            "ProjectTasks","BaselineStart","datetime",
            "ProjectTasks","BaselineFinish","datetime",
            "ProjectTasks","BaselineSetDate","datetime",
            "ProjectTasks","BaselineSetBy","nvarchar(100)",
            "ProjectTasks","BaselineCostClient","money",
            "ProjectTasks","BaselineCostSalary","money",
            "ProjectTasks","BaselinePercentComplete","integer",
            "ProjectTasks","BaselineTotalFloat","float",
            "ProjectTasks","TotalFloat","float",
            "ProjectTasks","IsCritical","integer",
            "ProjectTasks","YTDActual","integer",
            "ProjectTasks","Completed","integer",
            "ProjectTasks","Status","nvarchar(255)",
            "ProjectTasks","Priority","nvarchar(255)",
            "ProjectTasks","PercentComplete","integer",
            "ProjectTasks","AssignedByID","nvarchar(255)",
            "ProjectTasks","Resources","nvarchar(255)",
            "ProjectTasks","ClientID","nvarchar(255)",
            "ProjectTasks","ProjectID","nvarchar(255)",
            "ProjectTasks","SubsystemID","nvarchar(255)",
            "ProjectTasks","CategoryID","nvarchar(255)",
            "ProjectTasks","OwnerID","nvarchar(255)",
            "ProjectTasks","UserIDs","nvarchar(max)",
            "ProjectTasks","GroupIDs","nvarchar(max)",
            "ProjectTasks","OrganizationIDs","nvarchar(max)",
            "ProjectTasks","Usernames","nvarchar(max)",
            "ProjectTasks","AssignPerc","nvarchar(max)",
            "ProjectTasks","QTunassigned","nvarchar(max)",
            "ProjectTasks","OutlineLevel","integer",
            "ProjectTasks","Viewed","integer",
            "ProjectTasks","ReminderSound","nvarchar(255)",
            "ProjectTasks","Billable","integer",
            "ProjectTasks","QuickTask","integer",
            "ProjectTasks","ProjProjectID","integer",
            "ProjectTasks","ProjResourceID","integer",
            "ProjectTasks","ProjAssignmentID","integer",
            "ProjectTasks","MSTaskID","integer",
            "ProjectTasks","MSTaskGuid","nvarchar(255)",
            "ProjectTasks","PSTaskID","integer",
            "ProjectTasks","ReferenceID","nvarchar(255)",
            "ProjectTasks","PwaTaskID","nvarchar(255)",
            "ProjectTasks","TaskType","integer",
            "ProjectTasks","Attachments","nvarchar(max)",
            "ProjectTasks","CostSalary","money",
            "ProjectTasks","CostClient","money",
            "ProjectTasks","ClientRate","money",
            "ProjectTasks","SalaryRate","money",
            "ProjectTasks","CostSalaryActual","money",
            "ProjectTasks","CostClientActual","money",
            "ProjectTasks","CostSalaryRemain","money",
            "ProjectTasks","CostClientRemain","money",
            "ProjectTasks","CurrencyID","nvarchar(255)",
            "ProjectTasks","CurrencyCode","nvarchar(10)",
            "ProjectTasks","CurrencySym","nvarchar(10)",
            "ProjectTasks","QuotedDuration","integer",
            "ProjectTasks","QuotedCost","money",
            "ProjectTasks","MaterialCost","money",
            "ProjectTasks","ActualMaterialCost","money",
            "ProjectTasks","RemainMaterialCost","money",
            "ProjectTasks","Qty","float",
            "ProjectTasks","QtyBuilt","float",
            "ProjectTasks","UnitDuration","integer",
            "ProjectTasks","Successors","nvarchar(max)",
            "ProjectTasks","Predecessors","nvarchar(max)",
            "ProjectTasks","TaskPercWarn","integer",
            "ProjectTasks","TaskPercError","integer",
            "ProjectTasks","ForumID","nvarchar(255)",
            "ProjectTasks","PayType","integer",
            "ProjectTasks","Skills","nvarchar(255)",
            "ProjectTasks","Color","integer",
            "ProjectTasks","ExternalID","nvarchar(255)",
            "ProjectTasks","CanLogTimeScriptID","nvarchar(255)",
            "ProjectTasks","History","nvarchar(max)",
            "ProjectTasks","BarcodeScanMsg","nvarchar(max)",
            "ProjectTasks","UserText1","nvarchar(255)",
            "ProjectTasks","UserText2","nvarchar(255)",
            "ProjectTasks","UserText3","nvarchar(255)",
            "ProjectTypes","GUID","nvarchar(255)",          // ProjectTypes
            "ProjectTypes","Created","datetime",
            "ProjectTypes","Modified","datetime",
            "ProjectTypes","Name","nvarchar(255)",
            "Proposals","GUID","nvarchar(255)",             // Proposals
            "Proposals","Created","datetime",
            "Proposals","Modified","datetime",
            "Proposals","Name","nvarchar(255)",
            "Proposals","Description","nvarchar(max)",
            "Proposals","ProjectID","nvarchar(255)",
            "Proposals","ClientID","nvarchar(255)",
            "Proposals","BillingType","integer",
            "Proposals","LaborHours","integer",
            "Proposals","LaborRate","money",
            "Proposals","LaborCost","money",
            "Proposals","MaterialCost","money",
            "Proposals","SetupCost","money",
            "Proposals","TotalCost","money",
            "Proposals","ActualCost","money",
            "Proposals","ExpectedReturn","money",
            "Proposals","Benefits","nvarchar(max)",
            "Proposals","Objectives","nvarchar(max)",
            "Proposals","Goals","nvarchar(max)",
            "Proposals","Deliverables","nvarchar(max)",
            "Proposals","Location","nvarchar(max)",
            "Proposals","Additional","nvarchar(max)",
            "Proposals","Submitted","datetime",
            "Proposals","StartDate","datetime",
            "Proposals","FinishDate","datetime",
            "Proposals","LaunchDate","datetime",
            "Proposals","Reminder","integer",
            "Proposals","ReminderDate","datetime",
            "Proposals","ValidDays","integer",
            "Proposals","TemplateFile","nvarchar(255)",
            "Proposals","ProposalFile","nvarchar(255)",
            "Proposals","PreparedByID","nvarchar(255)",
            "Proposals","PreparedByName","nvarchar(255)",
            "Proposals","PreparedByPhone","nvarchar(255)",
            "Proposals","PreparedByEmail","nvarchar(255)",
            "Proposals","ProjectMgrID","nvarchar(255)",
            "Proposals","ProjectMgrName","nvarchar(255)",
            "Proposals","ProjectMgrPhone","nvarchar(255)",
            "Proposals","ProjectMgrEmail","nvarchar(255)",
            "Proposals","WonStatus","integer",
            "Proposals","Accepted","integer",
            "Proposals","AcceptedBy","nvarchar(255)",
            "Proposals","AcceptedDate","datetime",
            "Proposals","Countersigned","integer",
            "Proposals","CountersignedBy","nvarchar(255)",
            "Proposals","CountersignedDate","datetime",
            "QuickBooks","GUID","nvarchar(255)",            // QuickBooks
            "QuickBooks","Created","datetime",
            "QuickBooks","Modified","datetime",
            "QuickBooks","Value1","nvarchar(max)",
            "QuickBooks","Value2","nvarchar(max)",
            "QuickBooks","Value3","nvarchar(max)",
            "QuickPicks","GUID","nvarchar(255)",            // QuickPicks
            "QuickPicks","Created","datetime",
            "QuickPicks","Modified","datetime",
            "QuickPicks","Username","nvarchar(255)",
            "QuickPicks","Name","nvarchar(255)",
            "QuickPicks","ProjectID","nvarchar(255)",
            "QuickPicks","SubsystemID","nvarchar(255)",
            "QuickPicks","CategoryID","nvarchar(255)",
            "QuickPicks","Desc","nvarchar(max)",
            "Reports","GUID","nvarchar(255)",               // Reports
            "Reports","Created","datetime",
            "Reports","Modified","datetime",
            "Reports","Deleted","datetime",
            "Reports","ReportPath","nvarchar(255)",
            "Reports","Admin","integer",
            "Reports","Folder","integer",
            "Reports","RptType","integer",
            "Reports","ReportTitle","nvarchar(255)",
            "Reports","BinaryObject","VARBINARY(MAX)",
            "Reports","History","nvarchar(max)",
            "ReportSchedules","GUID","nvarchar(255)",       // ReportSchedules
            "ReportSchedules","Created","datetime",
            "ReportSchedules","Modified","datetime",
            "ReportSchedules","Name","nvarchar(255)",
            "ReportSchedules","Active","integer",
            "ReportSchedules","Description","nvarchar(max)",
            "ReportSchedules","ReportPath","nvarchar(255)",
            "ReportSchedules","ExportPath","nvarchar(255)",
            "ReportSchedules","FtpConnectionID","nvarchar(255)",
            "ReportSchedules","FtpRemotePath","nvarchar(255)",
            "ReportSchedules","ExportFormat","integer",
            "ReportSchedules","FilterSql","nvarchar(max)",
            "ReportSchedules","FilterText","nvarchar(max)",
            "ReportSchedules","FilterStartDate","nvarchar(255)",
            "ReportSchedules","FilterEndDate","nvarchar(255)",
            "ReportSchedules","ReportTime","datetime",
            "ReportSchedules","Summary","integer",
            "ReportSchedules","Frequency","integer",
            "ReportSchedules","DaysMap","integer",
            "ReportSchedules","OnDay","integer",
            "ReportSchedules","OnNthTime","integer",
            "ReportSchedules","OnDayOfWeek","integer",
            "ReportSchedules","OnMonth","integer",
            "ReportSchedules","DayType","integer",
            "ReportSchedules","Email","nvarchar(255)",
            "ReportSchedules","AfterScriptID","nvarchar(255)",
            "ReportSchedules","AfterActionMap","nvarchar(255)",
            "ReportSchedules","LastExport","datetime",
            "ReportSchedules","LastResults","nvarchar(max)",
            "ReportSchedules","History","nvarchar(max)",
            "ResAllocation","GUID","nvarchar(255)",         // ResAllocation
            "ResAllocation","Created","datetime",
            "ResAllocation","Modified","datetime",
            "ResAllocation","PeriodStart","datetime",
            "ResAllocation","PeriodEnd","datetime",
            "ResAllocation","PeriodLabel","nvarchar(255)",
            "ResAllocation","UserID","nvarchar(255)",
            "ResAllocation","ProjectID","nvarchar(255)",
            "ResAllocation","ValueType","integer",
            "ResAllocation","ActualValue","float",
            "ResAllocation","NominalValue","float",
            "ResAllocation","NominalValuePerUser","float",
            "Roles","GUID","nvarchar(255)",                 // Roles
            "Roles","Created","datetime",
            "Roles","Modified","datetime",
            "Roles","Name","nvarchar(255)",
            "Roles","Description","nvarchar(max)",
            "Roles","ClientRate","money",
            "Roles","SalaryRate","money",
            "Rounding","GUID","nvarchar(255)",              // Rounding
            "Rounding","Created","datetime",
            "Rounding","Modified","datetime",
            "Rounding","Name","nvarchar(255)",
            "Rounding","Description","nvarchar(max)",
            "Rounding","Method","integer",
            "Rounding","Fields","integer",
            "Rounding","Duration1","integer",
            "Rounding","Interval1","integer",
            "Rounding","Duration2","integer",
            "Rounding","Interval2","integer",
            "Rounding","Duration3","integer",
            "Rounding","Interval3","integer",
            "Rounding","Duration4","integer",
            "Rounding","Interval4","integer",
            "Schedules","GUID","nvarchar(255)",             // Schedules
            "Schedules","Created","datetime",
            "Schedules","Modified","datetime",
            "Schedules","UserID","nvarchar(255)",
            "Schedules","StartDate","datetime",
            "Schedules","SchedMon","nvarchar(255)",
            "Schedules","SchedTue","nvarchar(255)",
            "Schedules","SchedWed","nvarchar(255)",
            "Schedules","SchedThu","nvarchar(255)",
            "Schedules","SchedFri","nvarchar(255)",
            "Schedules","SchedSat","nvarchar(255)",
            "Schedules","SchedSun","nvarchar(255)",
            "Schedules","HoursMon","integer",
            "Schedules","HoursTue","integer",
            "Schedules","HoursWed","integer",
            "Schedules","HoursThu","integer",
            "Schedules","HoursFri","integer",
            "Schedules","HoursSat","integer",
            "Schedules","HoursSun","integer",
            "Schedules","MinDaily","integer",
            "Schedules","MaxDaily","integer",
            "Schedules","MinWeekly","integer",
            "Schedules","MaxWeekly","integer",
            "Schedules","Popups","integer",
            "Schedules","History","nvarchar(max)",
            "Scripts","GUID","nvarchar(255)",               // Scripts
            "Scripts","Created","datetime",
            "Scripts","Modified","datetime",
            "Scripts","Name","nvarchar(255)",
            "Scripts","Code","nvarchar(255)",
            "Scripts","Description","nvarchar(max)",
            "Scripts","Active","integer",
            "Scripts","ScriptType","integer",
            "Scripts","RequireTimerForScan","integer",
            "Scripts","RuleRequireBits","nvarchar(255)",
            "Scripts","Recurrent","integer",
            "Scripts","Frequency","integer",
            "Scripts","DaysMap","integer",
            "Scripts","OnDay","integer",
            "Scripts","OnNthTime","integer",
            "Scripts","OnDayOfWeek","integer",
            "Scripts","OnMonth","integer",
            "Scripts","OnYear","integer",
            "Scripts","DayType","integer",
            "Scripts","TimeOfDay","datetime",
            "Scripts","Folder","nvarchar(255)",
            "Scripts","Script","nvarchar(max)",
            "Scripts","ScriptLastRan","datetime",
            "Scripts","ScriptLastStatus","nvarchar(255)",
            "Scripts","ScriptHistory","nvarchar(max)",
            "Scripts","History","nvarchar(max)",
            "ScrumStatus","GUID","nvarchar(255)",           // ScrumStatus
            "ScrumStatus","Created","datetime",
            "ScrumStatus","Modified","datetime",
            "ScrumStatus","MeetingDate","datetime",
            "ScrumStatus","UserID","nvarchar(255)",
            "ScrumStatus","SinceLast","nvarchar(max)",
            "ScrumStatus","ForNext","nvarchar(max)",
            "ScrumStatus","Impediments","nvarchar(max)",
            "Subsystems","GUID","nvarchar(255)",            // Subsystems
            "Subsystems","Created","datetime",
            "Subsystems","Modified","datetime",
            "Subsystems","Deleted","datetime",
            "Subsystems","Name","nvarchar(255)",
            "Subsystems","ExtendedName","nvarchar(255)",
            "Subsystems","ProjectUID","nvarchar(255)",
            "Subsystems","ParentUID","nvarchar(255)",
            "Subsystems","Active","integer",
            "Subsystems","Level","integer",
            "Subsystems","Description","nvarchar(max)",
            "Subsystems","Order","integer",
            "Subsystems","ID","nvarchar(255)",
            "Subsystems","ProjectCode","nvarchar(255)",
            "Subsystems","ManagerUID","nvarchar(255)",
            "Subsystems","MSTaskUID","integer",
            "Subsystems","MSTaskGuid","nvarchar(255)",
            "Subsystems","ReferenceUID","nvarchar(255)",
            "Subsystems","PwaTaskID","nvarchar(255)",
            "Subsystems","BillingRate","money",
            "Subsystems","SalaryRate","money",
            "Subsystems","Status","nvarchar(255)",
            "Subsystems","Priority","nvarchar(255)",
            "Subsystems","StartDate","datetime",
            "Subsystems","FinishDate","datetime",
            "Subsystems","LaunchDate","datetime",
            "Subsystems","QuotedDuration","integer",
            "Subsystems","QuotedDate","datetime",
            "Subsystems","QuotedCost","money",
            "Subsystems","EstExpenses","money",
            "Subsystems","Qty","float",
            "Subsystems","QtyBuilt","float",
            "Subsystems","Attachments","nvarchar(max)",
            "Subsystems","PO","nvarchar(255)",
            "Subsystems","UnitDuration","integer",
            "Subsystems","History","nvarchar(max)",
            "Subsystems","UserText1","nvarchar(255)",
            "Subsystems","UserText2","nvarchar(255)",
            "Subsystems","UserText3","nvarchar(255)",
            "TaskHistory","GUID","nvarchar(255)",           // TaskHistory
            "TaskHistory","Created","datetime",
            "TaskHistory","Modified","datetime",
            "TaskHistory","TaskID","nvarchar(255)",
            "TaskHistory","ProjectID","nvarchar(255)",
            "TaskHistory","SubsystemID","nvarchar(255)",
            "TaskHistory","TaskDate","datetime",
            "TaskHistory","Duration","integer",
            "TaskHistory","RemainingWork","integer",
            "TaskHistory","ActualWork","integer",
            "TaskHistory","CostClientActual","money",
            "TaskHistory","CostSalaryActual","money",
            "Tasks","GUID","nvarchar(255)",                 // Tasks
            "Tasks","Created","datetime",
            "Tasks","Modified","datetime",
            "Tasks","Username","nvarchar(255)",
            "Tasks","StartTime","datetime",
            "Tasks","EndTime","datetime",
            "Tasks","Duration","integer",
            "Tasks","ClientID","nvarchar(255)",
            "Tasks","ProjectID","nvarchar(255)",
            "Tasks","CategoryID","nvarchar(255)",
            "Tasks","SubsystemID","nvarchar(255)",
            "Tasks","UserID","nvarchar(255)",
            "Tasks","InvoiceID","nvarchar(255)",
            "Tasks","WorkOrderID","nvarchar(255)",
            "Tasks","Desc","nvarchar(max)",
            "Tasks","Billed","bit",
            "Tasks","Billable","bit",
            "Tasks","QBExported","integer",
            "Tasks","QBExportDate","datetime",
            "Tasks","OrganizationID","nvarchar(255)",
            "Tasks","ProjProjectID","integer",
            "Tasks","ProjResourceID","integer",
            "Tasks","ProjAssignmentID","integer",
            "Tasks","MSTaskID","integer",
            "Tasks","CorrectionID","nvarchar(255)",
            "Tasks","ProjectTaskID","nvarchar(255)",
            "Tasks","CostSalary","money",
            "Tasks","CostClient","money",
            "Tasks","ClientRate","money",
            "Tasks","SalaryRate","money",
            "Tasks","OvertimeDur","integer",
            "Tasks","OvertimeSummary","nvarchar(255)",
            "Tasks","CurrencyID","nvarchar(255)",
            "Tasks","CurrencyCode","nvarchar(10)",
            "Tasks","CurrencySym","nvarchar(10)",
            "Tasks","Approved","integer",
            "Tasks","ApprovedID","nvarchar(255)",
            "Tasks","ApprovedDate","datetime",
            "Tasks","ApprovedNotes","nvarchar(255)",
            "Tasks","ClientApproved","integer",
            "Tasks","ClientApprovedID","nvarchar(255)",
            "Tasks","ClientApprovedDate","datetime",
            "Tasks","ClientApprovedNotes","nvarchar(255)",
            "Tasks","PayType","integer",
            "Tasks","Skills","nvarchar(255)",
            "Tasks","History","nvarchar(max)",
            "Tasks","Location","nvarchar(255)",
            "Tasks","Device","nvarchar(255)",
            "Tasks","EntryType","integer",
            "Tasks","StopType","integer",
            "Tasks","Qty","float",
            "Tasks","QtyPassed","float",
            "Tasks","Speed","float",
            "Tasks","AssemblyLineIDs","nvarchar(max)",
            "Tasks","RequiredScanFields","nvarchar(max)",
            "Tasks","RequiredScanValues","nvarchar(max)",
            "Tasks","SplitTimelogIDs","nvarchar(max)",
            "Tasks","UserText1","nvarchar(255)",
            "Tasks","UserText2","nvarchar(255)",
            "Tasks","UserText3","nvarchar(255)",
            "Teams","GUID","nvarchar(255)",                 // Teams
            "Teams","Created","datetime",
            "Teams","Modified","datetime",
            "Teams","Name","nvarchar(255)",
            "Teams","Description","nvarchar(max)",
            "Teams","ManagerID","nvarchar(255)",    //Removed from interface when added to left list Save
            "Teams","ParentID","nvarchar(255)",
            "Teams","Active","integer",
            "Teams","UserIDs","nvarchar(max)",
            "Teams","GroupIDs","nvarchar(max)",
            "Teams","OrganizationIDs","nvarchar(max)",
            "Teams","Usernames","nvarchar(max)",
            "Teams","UserText1","nvarchar(255)",
            "Teams","UserText2","nvarchar(255)",
            "Teams","UserText3","nvarchar(255)",
            "Timephased","GUID","nvarchar(255)",            // Timephased
            "Timephased","Created","datetime",
            "Timephased","Modified","datetime",
            "Timephased","ProjectID","nvarchar(255)",
            "Timephased","TaskID","nvarchar(255)",
            "Timephased","UserID","nvarchar(255)",
            "Timephased","StartDate","datetime",
            "Timephased","EndDate","datetime",
            "Timephased","Duration","integer",
            "Timephased","Notes","nvarchar(max)",
            "Timesheets","GUID","nvarchar(255)",            // Timesheets
            "Timesheets","Created","datetime",
            "Timesheets","Modified","datetime",
            "Timesheets","SheetDate","datetime",
            "Timesheets","EndDate","datetime",
            "Timesheets","LockDays","integer",
            "Timesheets","SubmitDate","datetime",
            "Timesheets","ApproveDate","datetime",
            "Timesheets","RejectDate","datetime",
            "Timesheets","LockDate","datetime",
            "Timesheets","Submitted","integer",
            "Timesheets","Approved","integer",
            "Timesheets","Rejected","integer",
            "Timesheets","Locked","integer",
            "Timesheets","OwnerID","nvarchar(255)",
            "Timesheets","ApproveUserID","nvarchar(255)",
            "Timesheets","RejectUserID","nvarchar(255)",
            "Timesheets","LockUserID","nvarchar(255)",
            "Timesheets","LockProjectID","nvarchar(255)",
            "Timesheets","AssignedUserID","nvarchar(255)",
            "Timesheets","ApprProjTimeIDs","nvarchar(max)",
            "Timesheets","ApprProjExpIDs","nvarchar(max)",
            "Timesheets","Notes","nvarchar(255)",
            "Timesheets","History","nvarchar(max)",
            "TimeOff","GUID","nvarchar(255)",               // TimeOff
            "TimeOff","Created","datetime",
            "TimeOff","Modified","datetime",
            "TimeOff","UserID","nvarchar(255)",
            "TimeOff","GroupID","nvarchar(255)",
            "TimeOff","ReasonID","nvarchar(255)",
            "TimeOff","Description","nvarchar(max)",
            "TimeOff","BeginDate","datetime",
            "TimeOff","EndDate","datetime",
            "TimeOff","ReturnDate","datetime",
            "TimeOff","HoursOff","integer",
            "TimeOff","DaysOff","integer",
            "TimeOff","Missed","integer",
            "TimeOff","CoworkersOut","integer",
            "TimeOff","FMLA","integer",
            "TimeOff","Scheduled","integer",
            "TimeOff","Leave","integer",
            "TimeOff","HoursPaid","integer",
            "TimeOff","HoursUnpaid","integer",
            "TimeOff","Status","integer",
            "TimeOff","ApprovedBy","nvarchar(255)",
            "TimeOff","DisapprovedBy","nvarchar(255)",
            "TimeOff","Comments","nvarchar(max)",
            "TimeOff","CorrectionID","nvarchar(255)",
            "TimeOff","Processed","integer",
            "TimeOff","History","nvarchar(max)",
            "TimeOffBlackouts","GUID","nvarchar(255)",      // TimeOffBlackouts
            "TimeOffBlackouts","Created","datetime",
            "TimeOffBlackouts","Modified","datetime",
            "TimeOffBlackouts","Reason","nvarchar(255)",
            "TimeOffBlackouts","StartDate","datetime",
            "TimeOffBlackouts","EndDate","datetime",
            "TimeOffBlackouts","Description","nvarchar(max)",
            "TimeOffPolicies","GUID","nvarchar(255)",       // TimeOffPolicies
            "TimeOffPolicies","Created","datetime",
            "TimeOffPolicies","Modified","datetime",
            "TimeOffPolicies","LastUpdate","datetime",
            "TimeOffPolicies","LastDeferredUpdate","datetime",
            "TimeOffPolicies","UserID","nvarchar(255)",
            "TimeOffPolicies","ReasonID","nvarchar(255)",
            "TimeOffPolicies","AvailableHours","integer",
            "TimeOffPolicies","EarnHours","integer",
            "TimeOffPolicies","EarnPeriod","integer",
            "TimeOffPolicies","ResetAt","integer",
            "TimeOffPolicies","CarryOverHours","integer",
            "TimeOffPolicies","AccrueDay","integer",
            "TimeOffPolicies","AccrueDay2","integer",
            "TimeOffPolicies","DateOfHire","datetime",
            "TimeOffPolicies","DoNotExceed","integer",
            "TimeOffPolicies","Overdraft","integer",
            "TimeOffPolicies","Notes","nvarchar(max)",
            "TimeOffPolicies","History","nvarchar(max)",
            "TimeOffReasons","GUID","nvarchar(255)",        // TimeOffReasons
            "TimeOffReasons","Created","datetime",
            "TimeOffReasons","Modified","datetime",
            "TimeOffReasons","Name","nvarchar(255)",
            "TimeOffReasons","Description","nvarchar(max)",
            "TimeOffReasons","ReasonCode","nvarchar(255)",
            "Tools","GUID","nvarchar(255)",                 // Tools
            "Tools","Created","datetime",
            "Tools","Modified","datetime",
            "Tools","Name","nvarchar(255)",
            "Tools","Description","nvarchar(max)",
            "Tools","Active","integer",
            "Tools","Code","nvarchar(255)",
            "Tools","ModelNum","nvarchar(255)",
            "Tools","SerialNum","nvarchar(255)",
            "Tools","Location","nvarchar(255)",
            "Tools","QtyOnHand","integer",
            "Tools","CheckedOutBy","nvarchar(max)",
            "Tools","CheckedOutDate","datetime",
            "Tools","CheckedInDate","datetime",
            "Tools","LastUserID","nvarchar(255)",
            "Tools","CheckOutHistory","nvarchar(max)",
            "Tools","ActualHours","float",
            "Tools","Cost","money",
            "Tools","PMEvery","float",
            "Tools","PMLast","datetime",
            "Tools","PMNext","datetime",    //Must be computed and set when events saved
            "Tools","PMBy","nvarchar(255)",
            "Tools","PMNotes","nvarchar(max)",
            "Tools","Attachments","nvarchar(max)",
            "Tools","Folder","nvarchar(255)",
            "TLHistory","GUID","nvarchar(255)",             // TLHistory
            "TLHistory","Created","datetime",
            "TLHistory","Modified","datetime",
            "TLHistory","TimeLogID","nvarchar(255)",
            "TLHistory","Username","nvarchar(255)",
            "TLHistory","StartTime","datetime",
            "TLHistory","EndTime","datetime",
            "TLHistory","Duration","integer",
            "TLHistory","ClientID","nvarchar(255)",
            "TLHistory","ProjectID","nvarchar(255)",
            "TLHistory","CategoryID","nvarchar(255)",
            "TLHistory","SubsystemID","nvarchar(255)",
            "TLHistory","UserID","nvarchar(255)",
            "TLHistory","InvoiceID","nvarchar(255)",
            "TLHistory","Desc","nvarchar(max)",
            "TLHistory","Billed","bit",
            "TLHistory","OrganizationID","nvarchar(255)",
            "TLHistory","ProjProjectID","integer",
            "TLHistory","ProjResourceID","integer",
            "TLHistory","ProjAssignmentID","integer",
            "TLHistory","Billable","bit",
            "TLHistory","MSTaskID","integer",
            "TLHistory","CorrectionID","nvarchar(255)",
            "TLHistory","ProjectTaskID","nvarchar(255)",
            "TLHistory","CostSalary","money",
            "TLHistory","CostClient","money",
            "TLHistory","ClientRate","money",
            "TLHistory","SalaryRate","money",
            "TLHistory","CurrencyID","nvarchar(255)",
            "TLHistory","CurrencyCode","nvarchar(10)",
            "TLHistory","CurrencySym","nvarchar(10)",
            "TLHistory","Approved","integer",
            "TLHistory","ApprovedID","nvarchar(255)",
            "TLHistory","ApprovedDate","datetime",
            "TLHistory","ApprovedNotes","nvarchar(255)",
            "TLHistory","ClientApproved","integer",
            "TLHistory","ClientApprovedID","nvarchar(255)",
            "TLHistory","ClientApprovedDate","datetime",
            "TLHistory","ClientApprovedNotes","nvarchar(255)",
            "TLHistory","PayType","integer",
            "TLHistory","UserText1","nvarchar(255)",
            "TLHistory","UserText2","nvarchar(255)",
            "TLHistory","UserText3","nvarchar(255)",
            "UITerms","GUID","nvarchar(255)",               // UITerms
            "UITerms","Created","datetime",
            "UITerms","Modified","datetime",
            "UITerms","UITerm","nvarchar(255)",
            "UITerms","UIRepl","nvarchar(255)",
            "Update","Objects","integer",                   // Update
            "Users","GUID","nvarchar(255)",                 // Users
            "Users","Created","datetime",
            "Users","Modified","datetime",
            "Users","Deleted","datetime",
            "Users","User","nvarchar(255)",
            "Users","Admin","integer",
            "Users","Fullname","nvarchar(255)",
            "Users","Email","nvarchar(255)",
            "Users","EmailFrom","nvarchar(255)",
            "Users","ParentUID","nvarchar(255)",
            "Users","OrganizationID","nvarchar(255)",
            "Users","Workgroup","integer",
            "Users","Active","integer",
            "Users","GetEmails","integer",
            "Users","WkgpBitmask","nvarchar(255)",
            "Users","MSRsrcName","nvarchar(255)",
            "Users","PSRsrcName","nvarchar(255)",
            "Users","BillingRate","money",
            "Users","HourlyRate","money",
            "Users","MileageRate","money",
            "Users","QBInclude","integer",
            "Users","QBEmployee","nvarchar(255)",
            "Users","Rights","nvarchar(255)",
            "Users","Emails","nvarchar(255)",
            "Users","Features","nvarchar(255)",
            "Users","AiProviderID","nvarchar(255)",
            "Users","AiModelID","nvarchar(255)",
            "Users","AiFailoverProviderID","nvarchar(255)",
            "Users","AiFailoverModelID","nvarchar(255)",
            "Users","Login","integer",
            "Users","WeekStart","integer",
            "Users","KillTimer","integer",
            "Users","KillTimer2","integer",
            "Users","KillTimer3","integer",
            "Users","KillTimer4","integer",
            "Users","RsrtTimer","integer",
            "Users","RsrtTimer2","integer",
            "Users","RsrtTimer3","integer",
            "Users","RsrtTimer4","integer",
            "Users","ManagerID","nvarchar(255)",
            "Users","UserRole","nvarchar(255)",
            "Users","RoleID","nvarchar(255)",
            "Users","SkinID","nvarchar(255)",
            "Users","Department","nvarchar(255)",
            "Users","EmployeeNum","nvarchar(255)",
            "Users","Contractor","integer",
            "Users","Exempt","integer",
            "Users","HireDate","datetime",
            "Users","PayrollType","nvarchar(255)",
            "Users","RoundingID","nvarchar(255)",
            "Users","OvertimeID","nvarchar(255)",
            "Users","LanguageCode","nvarchar(255)",
            "Users","TimeZone","nvarchar(255)",
            "Users","UTCOffset","integer",
            "Users","CurrencyID","nvarchar(255)",
            "Users","CurrencyCode","nvarchar(10)",
            "Users","CurrencySym","nvarchar(10)",
            "Users","AuthType","integer",
            "Users","AuthLdap","nvarchar(255)",
            "Users","ADName","nvarchar(255)",
            "Users","ImagePath","nvarchar(255)",
            "Users","Skills","nvarchar(255)",
            "Users","ResourceType","integer",
            "Users","GoogleAccessToken","nvarchar(max)",
            "Users","GoogleRefreshToken","nvarchar(max)",
            "Users","GoogleTokenExpiry","datetime",
            "Users","Attachments","nvarchar(max)",
            "Users","History","nvarchar(max)",
            "Users","UserText1","nvarchar(255)",
            "Users","UserText2","nvarchar(255)",
            "Users","UserText3","nvarchar(255)",
            "Skins","GUID","nvarchar(255)",                 // Skins
            "Skins","Created","datetime",
            "Skins","Modified","datetime",
            "Skins","Name","nvarchar(255)",
            "Skins","SkinFile","nvarchar(255)",
            "Skins","Description","nvarchar(255)",
            "Skins","CssVars","nvarchar(max)",
            "Skins","Active","integer",
            "Varinfo","GUID","nvarchar(255)",               // Varinfo
            "Varinfo","Created","datetime",
            "Varinfo","Modified","datetime",
            "Varinfo","CoName","nvarchar(255)",
            "Varinfo","ProductName","nvarchar(255)",
            "Varinfo","CoContact","nvarchar(255)",
            "Varinfo","CoPhone","nvarchar(255)",
            "Varinfo","CoEmail","nvarchar(255)",
            "Varinfo","CoFax","nvarchar(255)",
            "Varinfo","CoUrl","nvarchar(255)",
            "Varinfo","StoreUrl","nvarchar(255)",
            "Varinfo","YouTubeUrl","nvarchar(255)",
            "Varinfo","SocialUrl1","nvarchar(255)",
            "Varinfo","SocialUrl2","nvarchar(255)",
            "Varinfo","SocialUrl3","nvarchar(255)",
            "Varinfo","SocialUrl4","nvarchar(255)",
            "Varinfo","CoAddress1","nvarchar(255)",
            "Varinfo","CoAddress2","nvarchar(255)",
            "Varinfo","CoCityStZip","nvarchar(255)",
            "Varinfo","About","nvarchar(max)",
            "Varinfo","Notes","nvarchar(255)",
            "Varinfo","Features","nvarchar(255)",
            "Varinfo","CssVars","nvarchar(max)",
            "Varinfo","BrandUrls","nvarchar(max)",
            "Varinfo","ImagePath","nvarchar(255)",
            "Varinfo","ImagePath32","nvarchar(255)",
            "Varinfo","ImageObject","VARBINARY(MAX)",
            "Varinfo","ImageObject32","VARBINARY(MAX)",
            "Vehicles","GUID","nvarchar(255)",              // Vehicles
            "Vehicles","Created","datetime",
            "Vehicles","Modified","datetime",
            "Vehicles","Name","nvarchar(255)",
            "Vehicles","Description","nvarchar(max)",
            "Vehicles","Active","integer",
            "Version","Version","float",                    // Version
            "Version","Upgraded","datetime",
            "Version","By","nvarchar(255)",
            "Version","Verified","bit",
            "Version","Comment","nvarchar(255)",
            "WebhookSubscriptions","GUID","nvarchar(255)",  // WebhookSubscriptions
            "WebhookSubscriptions","Created","datetime",
            "WebhookSubscriptions","Modified","datetime",
            "WebhookSubscriptions","UserID","nvarchar(255)",
            "WebhookSubscriptions","EventType","nvarchar(100)",
            "WebhookSubscriptions","TargetUrl","nvarchar(1000)",
            "WebhookSubscriptions","Secret","nvarchar(255)",
            "WebhookSubscriptions","Active","integer",
            "WebhookSubscriptions","TraceLevel","integer",
            "WebhookDebug","GUID","nvarchar(255)",          // WebhookDebug
            "WebhookDebug","Created","datetime",
            "WebhookDebug","Modified","datetime",
            "WebhookDebug","Source","nvarchar(255)",
            "WebhookDebug","Message","nvarchar(max)",
            "WebhookDebug","Level","nvarchar(50)",
            "WebhookDebug","Payload","nvarchar(max)",
            "WorkOrders","GUID","nvarchar(255)",            // WorkOrders
            "WorkOrders","Created","datetime",
            "WorkOrders","Modified","datetime",
            "WorkOrders","Name","nvarchar(255)",
            "WorkOrders","Description","nvarchar(max)",
            "WorkOrders","ProjectID","nvarchar(255)",
            "WorkOrders","ClientID","nvarchar(255)",
            "WorkOrders","QtyToBuild","float",
            "WorkOrders","QtyBuilt","float",
            "WorkOrders","StartDate","datetime",
            "WorkOrders","EndDate","datetime",
            "WorkOrders","StartDateActual","datetime",
            "WorkOrders","EndDateActual","datetime",
            "WorkOrders","TemplateFile","nvarchar(255)",
            "WorkOrders","WorkOrderFile","nvarchar(255)",
            "WorkOrders","PO","nvarchar(255)",
            "WorkOrders","RequestedBy","nvarchar(255)",
            "WorkOrders","ApprovedBy","nvarchar(255)",
            "WorkOrders","Status","nvarchar(255)",
            "WorkOrders","Priority","nvarchar(255)",
            "WorkOrders","Completed","integer",
            "WorkOrders","CompletedDate","datetime",
            "WorkOrders","Notes","nvarchar(max)",
            "WorkOrders","CostMatEst","money",
            "WorkOrders","CostLabEst","money",
            "WorkOrders","CostMscEst","money",
            "WorkOrders","CostMatAct","money",
            "WorkOrders","CostLabAct","money",
            "WorkOrders","CostMscAct","money",
            "WorkOrders","TaxRate","money",
            "WorkOrders","Tasks","nvarchar(max)",
            "WorkOrders","Expenses","nvarchar(max)",
            "WorkOrders","Categories","nvarchar(max)",
            "WorkOrders","InvItems","nvarchar(max)",
            "WorkOrders","BomItems","nvarchar(max)",
            "WorkOrders","Text1","nvarchar(255)",
            "WorkOrders","Text2","nvarchar(255)",
            "WorkOrders","Text3","nvarchar(255)",
            "ZapierApiKeys","GUID","nvarchar(255)",         // ZapierApiKeys
            "ZapierApiKeys","Created","datetime",
            "ZapierApiKeys","Modified","datetime",
            "ZapierApiKeys","UserID","nvarchar(255)",
            "ZapierApiKeys","ApiKeyHash","nvarchar(64)",
            "ZapierApiKeys","ApiKeyPrefix","nvarchar(8)",
            "ZapierApiKeys","Active","integer",
            "ZapierApiKeys","TraceLevel","integer",
            "ZapierApiKeys","Label","nvarchar(255)",
            "ZapierApiKeys","LastUsed","datetime",
            "ZapierWebhookSubscriptions","GUID","nvarchar(255)",    // ZapierWebhookSubscriptions
            "ZapierWebhookSubscriptions","Created","datetime",
            "ZapierWebhookSubscriptions","Modified","datetime",
            "ZapierWebhookSubscriptions","UserID","nvarchar(255)",
            "ZapierWebhookSubscriptions","EventType","nvarchar(50)",
            "ZapierWebhookSubscriptions","TargetUrl","nvarchar(500)",
            "ZapierDebug","GUID","nvarchar(255)",           // ZapierDebug
            "ZapierDebug","Created","datetime",
            "ZapierDebug","Modified","datetime",
            "ZapierDebug","Source","nvarchar(255)",
            "ZapierDebug","Message","nvarchar(max)",
            "ZapierDebug","Payload","nvarchar(max)",
            "ZapierDebug","Level","nvarchar(50)",
            "ODataApiKeys","GUID","nvarchar(255)",         // ODataApiKeys
            "ODataApiKeys","Created","datetime",
            "ODataApiKeys","Modified","datetime",
            "ODataApiKeys","UserID","nvarchar(255)",
            "ODataApiKeys","ApiKeyHash","nvarchar(64)",
            "ODataApiKeys","ApiKeyPrefix","nvarchar(8)",
            "ODataApiKeys","Label","nvarchar(255)",
            "ODataApiKeys","IsActive","integer",
            "ODataApiKeys","LastUsed","datetime",
            "ODataApiKeys","TraceLevel","integer",
            "ODataDebug","GUID","nvarchar(255)",           // ODataDebug
            "ODataDebug","Created","datetime",
            "ODataDebug","Modified","datetime",
            "ODataDebug","Source","nvarchar(255)",
            "ODataDebug","Message","nvarchar(max)",
            "ODataDebug","Payload","nvarchar(max)",
            "ODataDebug","Level","nvarchar(50)",
            "ODataDebug","UserID","nvarchar(255)",
            "ODataDebug","EntitySet","nvarchar(100)",
            "ODataDebug","RowCount","integer",
            "SampleData","GUID","nvarchar(255)",            // SampleData
            "SampleData","Created","datetime",
            "SampleData","Modified","datetime",
            "SampleData","InstalledByUserID","nvarchar(255)",
            "SampleData","Scenarios","nvarchar(255)",    //semicolon-separated list of scenario names
            "SampleData","ExpiresDate","datetime",
            "SampleData","KeepForever","integer",
            // Flag indicating end of table
            "","","",
        };

        /// <summary>
        /// Stores only the shared globals. DatabaseConnection is left null and the schema cache
        /// empty, so no query runs until a column is checked, and logging or version calls need
        /// DatabaseConnection assigned afterwards.
        /// </summary>
        public DatabaseUpgrader(GlobalVars gv)
        {
            // Every BaseDataSet and VersionSet created later receives this same object, so it must
            // already describe the target database when checks begin.
            this.GlobalVars = gv;
        }

        /// <summary>
        /// Counts the (table, column, type) triples in Columns, leaving out the last triple, which
        /// is the all-empty end marker. Valid indexes for GetColumn and ColumnExists run from 0 to
        /// this count minus 1. New entries must sit before the end marker, because the last three
        /// strings are excluded from the count whatever they hold.
        /// </summary>
        public int GetNumColumns() //number of columns defined here
        {
            // Worked example: four real entries plus the end marker make 15 strings, and (15 - 3)
            // / 3 = 4, so indexes 0 to 3 are valid. GetColumn repeats this arithmetic inline, so
            // both places must change together.
            return (this.Columns.Length - 3) / 3;
        }
        /// <summary>
        /// Splits one triple out of the flat Columns array. All three out values are assigned on
        /// every path. An index past the last real entry, including the end marker's own index,
        /// yields three empty strings, and ColumnExists tests for that. A negative index is not
        /// screened and reaches the array read, where it throws IndexOutOfRangeException, so
        /// callers must stay within 0 and GetNumColumns() - 1.
        /// </summary>
        public void GetColumn(int iColumn, out string sTable, out string sColumn, out string sType)
        //1 array entry per column: table, column, type
        {
            // Set first so the early return below hands back empty strings; C# also requires every
            // out parameter to be assigned before any return.
            sTable = ""; sColumn = ""; sType = ""; //until we have a valid entry
            // Same count as GetNumColumns, excluding the end-marker triple.
            int iNumColumns = (this.Columns.Length - 3) / 3;
            // With four entries, iColumn 3 passes and reads strings 9, 10 and 11; iColumn 4 fails
            // because 4 > 3, and the empty strings set above are returned.
            if (iColumn > iNumColumns - 1) return;
            // Each entry starts at iColumn * 3: entry 2 reads index 6 for the table, then 7 for
            // the column and 8 for the type on the next two lines.
            sTable = this.Columns[iColumn * 3];
            sColumn = this.Columns[iColumn * 3 + 1];
            // The type text is passed on exactly as written in Columns, such as nvarchar(255) or
            // VARBINARY(MAX); this class never parses or validates it.
            sType = this.Columns[iColumn * 3 + 2];
        }

        /// <summary>
        /// Checks one entry of Columns by index and, when bAddColumn is true, creates its table or
        /// adds its column if missing. On the cached path true means the column is present, whether
        /// it already existed, came with a newly created table, or was just added; false means it
        /// is missing and bAddColumn was false, or a create or add failed with sError set. On the
        /// per-column path the result is whatever ColumnExistsPerColumn reports.
        /// </summary>
        public bool ColumnExists(int iColumn, bool bAddColumn, out string sError)
        {
            //Returns true if column was not created:  Exists or error
            //Returns false if column was created
            if (!this.GlobalVars.bMsAccess)
            {
                // Column and table names go to BaseDataSet exactly as written in Columns,
                // including names with spaces such as Company name; this class does no quoting or
                // escaping of its own.
                string sTable, sColumn, sType;
                GetColumn(iColumn, out sTable, out sColumn, out sType);
                // Catches an index past the last real entry or at the end marker. This test runs
                // only when bMsAccess is false; in the other branch an out-of-range index reaches
                // ColumnExistsPerColumn with empty names. Here the caller can tell this case from
                // a plain missing column by the non-empty sError.
                if (string.IsNullOrEmpty(sTable) || string.IsNullOrEmpty(sColumn))
                {
                    sError = "No such column entry: " + iColumn.ToString();
                    // No query is made for an invalid index; the false result comes with the
                    // message above.
                    return false;
                }
                // Receives the cached set itself, not a copy, so whatever ColumnExistsCached adds
                // to it is remembered for the rest of this connection's checks.
                HashSet<string> TableColumns = null;
                // False here means the schema could not be read in one query for this connection.
                // The call then drops to the per-column path below instead of failing, so an
                // unreadable schema slows the pass but still lets it finish.
                if (this.GetTableColumnsCached(sTable, out TableColumns))
                {
                    // From here the answer and any create or add come from ColumnExistsCached; no
                    // further query is made when the set already holds the column.
                    return this.ColumnExistsCached(sTable, sColumn, sType, TableColumns, bAddColumn, out sError);
                }
            }
            // Reached when bMsAccess is set or when the schema read has failed for this
            // connection. Each call issues its own existence queries, so a full pass costs at
            // least one query per column instead of one per table.
            return this.ColumnExistsPerColumn(iColumn, bAddColumn, out sError);
        }

        //Returns the set of column names a table already has, or false if that cannot
        //be read in one query. The set is cached for the session, so a table that is checked
        //(and created) this session is known from then on without more queries.
        private bool GetTableColumnsCached(string sTable, out HashSet<string> TableColumns)
        {
            // The connection text is compared on every call, so switching databases between checks
            // on one instance never returns column sets read from the previous database.
            if (this.SchemaConnectKey != this.GlobalVars.sSQLConnect)
            {
                // Dropping every set, including the empty sets that mark missing tables, makes
                // each table be read again from the new database.
                this.SchemaColumns.Clear(); //session cache of other server or database
                // Gives the new connection its own chance at schema reads, even if reads on the
                // previous connection had failed.
                this.bSchemaUnavailable = false;
                // Remembered so the next call on the same connection skips the reset and keeps the
                // cache.
                this.SchemaConnectKey = this.GlobalVars.sSQLConnect;
            }
            // Null until a usable set is found, so a false return never hands back a half-filled
            // set.
            TableColumns = null;
            // After one failed read on this connection, no more schema reads are tried and the
            // caller goes per-column for every table.
            if (this.bSchemaUnavailable) return false;
            // A hit costs no query. For example, once the first Accounts entry has read the
            // Accounts columns, each later Accounts entry is answered from this set. The set may
            // be empty if the table was missing when read and has not been created since.
            if (this.SchemaColumns.TryGetValue(sTable, out TableColumns)) return true;
            // Case-insensitive to match the dictionary, so a column stored as Guid in the database
            // still matches GUID in Columns.
            TableColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string sError = "";
            // A BaseDataSet is created for this one read and disposed straight after. There is no
            // try block here, so an exception from GetDatabaseTableColumnNames skips Dispose and
            // propagates to the caller of ColumnExists.
            BaseDataSet ds = new BaseDataSet(this.GlobalVars);
            // Fills TableColumns in place. A successful read that leaves the set empty is kept,
            // and ColumnExistsCached later treats it as a table that does not exist yet.
            bool bOk = ds.GetDatabaseTableColumnNames(sTable, TableColumns, out sError);
            ds.Dispose();
            if (!bOk)
            {
                // Switches the whole connection to per-column checks, not just this table, so
                // later tables never attempt the read again.
                this.bSchemaUnavailable = true;
                // Written once per connection because the flag stops further reads.
                // WriteLogfileLine prefixes the time and appends the data source and version
                // numbers.
                this.WriteLogfileLine("Schema read failed, using per-column checks: " + sError);
                // Cleared so the caller never sees a partly filled set after a failed read.
                TableColumns = null;
                return false;
            }
            // Stored even when empty; the empty set is the marker that makes ColumnExistsCached
            // create the whole table on the first add request.
            this.SchemaColumns[sTable] = TableColumns;
            return true;
        }

        //TableColumns: the columns this table already has, or empty when the table does
        //not exist yet. Returns true if column was not created:  Exists or error.
        private bool ColumnExistsCached(string sTable, string sColumn, string sType,
            HashSet<string> TableColumns, bool bAddColumn, out string sError)
        {
            // Cleared up front so every early return leaves sError empty unless a create or add
            // has set it.
            sError = "";
            // A hit here costs no query, which is what lets a pass over all entries of an existing
            // table cost a single schema read.
            if (TableColumns.Contains(sColumn)) return true; //column exists
            // Missing and not to be added: false with an empty sError, which the caller can tell
            // apart from a failed create or add, where sError carries text.
            if (!bAddColumn) return false;
            // An empty set is how GetTableColumnsCached records a table that had no columns when
            // read.
            if (TableColumns.Count == 0)
            {
                //Table does not exist.  Create it with all of its columns in one
                //statement.
                List<string> TableColNames, TableColTypes;
                // Collects every entry for this table from Columns, not just the requested one, so
                // the table is made complete in one statement. For example, the first entry of a
                // missing table creates it with all of its listed columns, and each following
                // entry for that table finds its name already in the set and makes no query.
                this.GetTableDefinition(sTable, out TableColNames, out TableColTypes);
                // The log records only the table name and how many columns were requested, not
                // each name.
                this.WriteLogfileLine("Create table: " + sTable +
                    " (" + TableColNames.Count.ToString() + " columns)");
                BaseDataSet crtDs = new BaseDataSet(this.GlobalVars);
                // Names and types go as two parallel lists in Columns order; index i of one
                // belongs to index i of the other.
                bool bCreated = crtDs.CreateDatabaseTableWithColumns(sTable, TableColNames,
                    TableColTypes, out sError);
                crtDs.Dispose();
                // A failed create is not taken as final; the recovery call reads the table again
                // and adds whatever columns it still lacks.
                if (!bCreated)
                {
                    //Create "failed", but the table may have been created without the
                    //extra columns, or created by another timesheet that started at the
                    //same time.
                    if (this.RecoverAfterCreateFailure(sTable, TableColNames, TableColTypes,
                        TableColumns, out sError))
                    {
                        // On a successful recovery the set holds every column the table now has.
                        // The requested column is one of TableColNames, and recovery only succeeds
                        // once all of those are present, so this returns true.
                        return TableColumns.Contains(sColumn);
                    }
                    // The failure text is logged here. The cached set stays empty, so the next
                    // entry for this table tries the create and recovery again.
                    this.WriteLogfileLine(sError);
                    return false; //error, create log has the message
                }
                // Marks every listed column present without a further schema read, relying on the
                // create having reported success.
                foreach (string sColName in TableColNames) TableColumns.Add(sColName);
                return true; //column created with the table
            }
            // The table exists but lacks this one column, so only that column is added. For
            // example, if Users has every listed column except UserText3, that entry logs one Add
            // column line, adds it, and records the name.
            this.WriteLogfileLine("Add column: " + sTable + "." + sColumn + " [" + sType + "]");
            BaseDataSet addDs = new BaseDataSet(this.GlobalVars);
            // Only this single column is sent; the other columns of the table are already in the
            // set and need nothing.
            bool bAdded = addDs.AddDatabaseColumn(sTable, sColumn, sType, out sError);
            addDs.Dispose();
            // On failure the set is left unchanged, so a later call for the same column tries the
            // add again.
            if (!bAdded)
            {
                this.WriteLogfileLine(sError);
                return false; //error, see log
            }
            // Recorded so any repeated check for this column on this connection costs no query.
            TableColumns.Add(sColumn);
            return true; //column was added
        }

        //Returns all of the columns of Columns for one table.
        private void GetTableDefinition(string sTable, out List<string> TableColumns,
            out List<string> TableTypes)
        {
            // The two lists are parallel: index i of TableTypes is the type for index i of
            // TableColumns, and RecoverAfterCreateFailure relies on that pairing when it adds
            // missing columns.
            TableColumns = new List<string>();
            TableTypes = new List<string>();
            // Tracks names already taken, ignoring case, so Qty and QTY would count as the same
            // column.
            HashSet<string> hSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Scans the whole of Columns rather than stopping at the first entry of another table,
            // so a table's entries need not be next to each other in the array.
            int iMax = this.GetNumColumns();
            for (int i = 0; i < iMax; i++) //all column entries
            {
                string sRowTable, sColName, sColType;
                // Reads the end-marker triple is never reached here because the loop bound already
                // excludes it.
                this.GetColumn(i, out sRowTable, out sColName, out sColType);
                // Table names compare ignoring case, consistent with the cache dictionary's
                // OrdinalIgnoreCase keys.
                if (string.Compare(sRowTable, sTable, true) != 0) continue;
                // The first entry for a name wins. If a table listed Qty twice, first as float and
                // then as integer, it would be created with Qty as float and the second entry
                // would be skipped.
                if (!hSeen.Add(sColName)) continue; //defend against a duplicate column entry
                // Both lists keep the order in which the entries appear in Columns.
                TableColumns.Add(sColName);
                TableTypes.Add(sColType);
            }
        }

        //After the create table failed, finds out if the table exists anyway and adds any
        //columns that this table is missing.
        //Returns true if the table exists, or error otherwise.
        private bool RecoverAfterCreateFailure(string sTable, List<string> NewColumns,
            List<string> NewTypes, HashSet<string> TableColumns, out string sError)
        {
            // A fresh set, separate from the cached one, so a failed recovery leaves the cached
            // set exactly as it was, still empty.
            HashSet<string> hNow = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            BaseDataSet schDs = new BaseDataSet(this.GlobalVars);
            // Reads the table directly rather than trusting the failed create, because the table
            // may exist with only some columns or may have been made meanwhile.
            bool bReadOk = schDs.GetDatabaseTableColumnNames(sTable, hNow, out sError);
            schDs.Dispose();
            // A read error and an empty result are treated alike: the table is taken as not
            // existing. Any text the read left in sError is appended after the fixed message.
            if (!bReadOk || hNow.Count == 0)
            {
                sError = "Create table failed and the table does not exist. " + sError;
                return false; //the create failed and the table does not exist
            }
            // Walks the parallel lists so each missing name is added with the type paired to it.
            for (int i = 0; i < NewColumns.Count; i++)
            {
                // Columns the table already has are skipped without a query.
                if (hNow.Contains(NewColumns[i])) continue;
                //missing, add it.  Failure during a run changes nothing.
                string sAddError = "";
                // One BaseDataSet per add, disposed as soon as the add returns.
                BaseDataSet addDs = new BaseDataSet(this.GlobalVars);
                bool bAdded = addDs.AddDatabaseColumn(sTable, NewColumns[i], NewTypes[i],
                    out sAddError);
                addDs.Dispose();
                // A failed add is not final either: the column is accepted if a fresh read now
                // shows it.
                if (!bAdded)
                {
                    //Another timesheet may have added it while this run was going.
                    HashSet<string> hAgain = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    BaseDataSet addSchDs = new BaseDataSet(this.GlobalVars);
                    string sAgainError = "";
                    // The re-read's own error is ignored. If that read fails, the set stays empty,
                    // Contains is false, and the add error is reported instead.
                    addSchDs.GetDatabaseTableColumnNames(sTable, hAgain, out sAgainError);
                    addSchDs.Dispose();
                    if (!hAgain.Contains(NewColumns[i]))
                    {
                        // Reports the add error rather than the re-read error.
                        sError = sAddError;
                        // Columns added earlier in this loop stay in the database but not in the
                        // cache. The next entry for this table therefore tries the create again,
                        // fails, and comes back here, where those columns are now skipped as
                        // present.
                        return false; //cannot verify this column, error
                    }
                }
                // Added so the final copy into the cache includes columns this loop created or
                // confirmed.
                hNow.Add(NewColumns[i]);
            }
            // Copies everything the table now has into the cached set, including columns that
            // exist in the database but are not listed in Columns.
            foreach (string sColName in hNow) TableColumns.Add(sColName);
            // Cleared because the earlier read may have left text in sError even though it
            // succeeded.
            sError = "";
            return true; //table exists, columns verified
        }

        //Checks each column one at a time.
        //Returns true if column was not created:  Exists or error.
        //Returns false if column was created.
        private bool ColumnExistsPerColumn(int iColumn, bool bAddColumn, out string sError)
        {
            // Empty names from an out-of-range index go straight to the checks below; nothing here
            // screens them.
            string sTable, sColumn, sType;
            this.GetColumn(iColumn, out sTable, out sColumn, out sType);
            // First query: does the column exist. An exception inside ColumnExists(string, string)
            // also yields false, so a failed check looks like a missing column and, when
            // bAddColumn is true, leads on to the table and add steps.
            bool bColumnExist = this.ColumnExists(sTable, sColumn, out sError);
            if (!bColumnExist && bAddColumn)
            {
                // Trace for a missing table: the GUID entry finds no column, this reports no
                // table, CreateTable makes the table with GUID alone, the re-check finds GUID, and
                // true is returned. The next entry for that table finds the table present and goes
                // through AddColumn.
                bool bTableExists = this.TableExists(sTable,
                    out sError); //table does not exist, maybe
                // On this path a new table gets only the requested column; its other columns
                // arrive one by one as their own entries are checked.
                if (!bTableExists) bTableExists = this.CreateTable(sTable, sColumn, sType,
                    out sError); //table creation failed, maybe
                // If both the existence check and the create fail, the add is never attempted and
                // sError holds the create's message.
                if (!bTableExists) return false; //table creation failed, error = true
                //Table may have been created with the new column, check it before adding.
                bColumnExist = this.ColumnExists(sTable, sColumn,
                    out sError); //column may be there
                // AddColumn re-checks the column after adding, so its true means the column was
                // confirmed present by a separate query.
                if (!bColumnExist) bColumnExist = this.AddColumn(sTable, sColumn, sType,
                    out sError); //column was added
                return bColumnExist; //error if return true
            }
            // With bAddColumn false nothing is changed; the result is just the first existence
            // check.
            return bColumnExist; //ColumnExists? indicates yes or error
        }

        /// <summary>
        /// Turns any exception from the BaseDataSet into false with the message in sError, so a
        /// missing table and a failed check look alike unless the caller reads sError.
        /// </summary>
        public bool TableExists(string sTable, out string sError)
        {
            sError = "";
            try
            {
                BaseDataSet ds = new BaseDataSet(this.GlobalVars);
                // The result is whatever CheckDatabaseTableExists reports; this method adds only
                // the exception handling.
                return ds.CheckDatabaseTableExists(sTable, out sError);
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Same wrapping as TableExists: an exception becomes false with its message in sError.
        /// ColumnExistsPerColumn and AddColumn call it; the cached path never does.
        /// </summary>
        public bool ColumnExists(string sTable, string sColumn, out string sError)
        {
            //Returns false if the column needs to be added.
            sError = "";
            try
            {
                BaseDataSet ds = new BaseDataSet(this.GlobalVars);
                return ds.CheckDatabaseColumnExists(sTable, sColumn, out sError);
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false; //error = true, do not have to add column
            }
        }
        /// <summary>
        /// Creates a table holding one column, logs the attempt before running it, and returns what
        /// CreateDatabaseTable reports. Exceptions are logged and returned as false. Its log line
        /// names the column and type, unlike the cached path's create line, which gives a column
        /// count.
        /// </summary>
        public bool CreateTable(string sTable, string sColumn, string sType, out string sError)
        {
            sError = "";
            try
            {
                string sLog = "Create table: " + sTable + "." + sColumn + " [" + sType + "]";
                this.WriteLogfileLine(sLog);
                BaseDataSet ds = new BaseDataSet(this.GlobalVars);
                // bExists holds the create result; it is true when CreateDatabaseTable reports
                // success.
                bool bExists = ds.CreateDatabaseTable(sTable, sColumn, sType, out sError);
                // Disposed before returning on the normal path.
                ds.Dispose();
                return bExists;
            }
            catch (Exception e)
            {
                // The exception message goes both to sError for the caller and to the log file.
                sError = e.Message;
                this.WriteLogfileLine(sError);
                return false; //error, see log
            }
        }
        /// <summary>
        /// Adds one column, then confirms it with a separate existence query; the result is true
        /// only when the add reports success and the confirmation finds the column.
        /// </summary>
        public bool AddColumn(string sTable, string sColumn, string sType, out string sError)
        {
            sError = "";
            try
            {
                // Logged before the add runs, so the log shows the attempt even when the add then
                // fails.
                string sLog = "Add column: " + sTable + "." + sColumn + " [" + sType + "]";
                this.WriteLogfileLine(sLog);
                BaseDataSet ds = new BaseDataSet(this.GlobalVars);
                bool bExists = ds.AddDatabaseColumn(sTable, sColumn, sType, out sError);
                ds.Dispose();
                string sError2 = "";
                // Confirmation query, independent of what the add reported.
                bool bResult = this.ColumnExists(sTable, sColumn, out sError2);
                // The add's own error takes priority; the check's error is used only when the add
                // left sError empty. If both are empty, WriteLogfileLine receives an empty line
                // and writes nothing.
                if (string.IsNullOrEmpty(sError)) //if nothing changed
                {
                    sError = sError2;
                    this.WriteLogfileLine(sError);
                }
                // Both values are already computed, so & and && give the same result here. For
                // example, if the add reports true but the check does not find the column, the
                // result is false.
                return bExists & bResult;
            }
            catch (Exception e)
            {
                // Any exception, from the add or from the confirmation, is logged and returned as
                // false.
                sError = e.Message;
                this.WriteLogfileLine(sError);
                return false; //error, see log
            }
        }

        public bool CheckMustUpdateDatabaseVersion()
        {
            // With no DatabaseConnection assigned it answers true, so an unconfigured instance is
            // reported as needing an update.
            if (this.DatabaseConnection == null) return true;
            // The decision itself comes entirely from DatabaseConnection.
            return this.DatabaseConnection.CheckMustUpdateDatabaseVersion();
        }
        /// <summary>
        /// Reads the latest stored version into DatabaseConnection.dDbVersion, then writes the
        /// executable's version only if it is higher, so the stored number never goes down.
        /// dDbVersion is not reassigned after SetDatabaseVersion, so later log lines still show the
        /// number read before the write. Throws when DatabaseConnection is null.
        /// </summary>
        public void UpdateDatabaseVersionNumber()
        {
            // VersionSet is built from the same globals, so it reads and writes the version on the
            // same connection the column checks used.
            VersionSet vset = new VersionSet(this.GlobalVars);
            this.DatabaseConnection.dDbVersion = vset.GetLatestVersion();
            // Equal values write nothing, and a database whose stored number is already above the
            // executable's is left as it is.
            if (this.DatabaseConnection.dExeVersion > this.DatabaseConnection.dDbVersion)
            {
                //Only increase database version
                vset.SetDatabaseVersion(this.DatabaseConnection.dExeVersion);
            }
        }

        //Database upgrade logging functions
        private string GetLogfilePathname()
        {
            // Builds the log path inside a Database folder under the folder returned by
            // Globals.GetUserDocumentsStDirectory(true). Any exception yields an empty string;
            // File.AppendAllText then throws on that empty path in WriteLogfileLine, and the line
            // is dropped there.
            try
            {
                string Folder = Path.Combine(Globals.GetUserDocumentsStDirectory(true),
                    "Database");
                // Does nothing when the folder already exists. It runs on every log write, so a
                // deleted folder is recreated on the next line.
                Directory.CreateDirectory(Folder);
                // The same file name every time, so every run that resolves the same folder
                // appends to one growing file.
                return Path.Combine(Folder, "Database updates.txt");
            }
            catch (Exception e) { string m = e.Message + "\r\n" + e.StackTrace; return "";}
        }
        /// <summary>
        /// Appends one time-stamped line to the log file. Every exception is caught here, so a
        /// logging failure never reaches the caller and the change being logged goes ahead
        /// regardless.
        /// </summary>
        private void WriteLogfileLine(string sLine)
        {
            try
            {
                // Blank or whitespace-only text writes nothing; this is also what silences the
                // empty error strings some callers pass.
                sLine = sLine.Trim(); if (string.IsNullOrEmpty(sLine)) return;
                // May be empty when the path could not be built; the append below then throws and
                // the catch drops the line.
                string sLogfile = GetLogfilePathname();
                // DateTime.Now.ToString() uses the current culture's format, so the layout of the
                // time stamp depends on the machine's settings.
                sLine = DateTime.Now.ToString() + ": " + sLine;
                // A finished line reads as the time, a colon, text such as Add column:
                // Skins.CssVars [nvarchar(max)], two spaces, then the data source with the
                // database and executable version numbers in parentheses. A null
                // DatabaseConnection throws here and the line is dropped.
                sLine = sLine + "  (" + this.DatabaseConnection.sDataSource + ", " +
                    this.DatabaseConnection.dDbVersion.ToString() + ", " +
                    this.DatabaseConnection.dExeVersion.ToString() + ")";
                sLine += Environment.NewLine;
                // Opens, appends and closes the file on each call, creating it if it does not
                // exist yet.
                File.AppendAllText(sLogfile, sLine);
            }
            catch (Exception e) { string m = e.Message + "\r\n" + e.StackTrace; }
        }

        public void RunUpgradeScripts()
        {
        }
    }
}
