/*
 * Stores script records in the Scripts table through an OleDb data adapter and runs them as SQL,
 * as C#, or as JavaScript-like text. Run reads the Script and ScriptType columns and copies ids
 * from an optional record into the sScriptTemp fields. It then either rewrites the JavaScript-like
 * text into C# and compiles it in memory with this object passed in as ScriptSet1, or fills tags
 * into the SQL and executes it. Scripts report back only through this instance's public fields:
 * result text, API status, and lists of errors, alerts, shell paths and sound paths that the
 * caller reads afterwards. The rest of the class maps properties, menus, grid columns and scan
 * requirements for the record editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Net; 
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Security;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace cysafen
{
    /// <summary>
    /// A record set over the Scripts table that also carries per-run state. Reusing one instance
    /// for several runs carries over every field that a run does not reset itself.
    /// </summary>
    public class ScriptSet : BaseDataSet
    {
        /// <summary>
        /// Working copy of the script text for the current run. Run loads it from the Script
        /// column, and the JavaScript conversion and SQL tag steps rewrite it in place, leaving the
        /// stored column untouched.
        /// </summary>
        public string m_sScript = "";
        /// <summary>
        /// Result of the last compile, kept together with m_sCompiledSource so that an unchanged
        /// wrapped source is not compiled twice. It holds either a loaded assembly or the compiler
        /// errors.
        /// </summary>
        public CompilerResults m_CompilerResults;
        /// <summary>
        /// The full wrapped source that produced m_CompilerResults, compared as text against each
        /// new wrapped source.
        /// </summary>
        private string m_sCompiledSource = "";
        /// <summary>
        /// Error messages as strings from every run on this instance. Only RunWithValues and the
        /// Run script menu command clear it; every other call keeps appending.
        /// </summary>
        public ArrayList Errors = new ArrayList();
        /// <summary>
        /// MessageAlert entries queued by alert(); nothing in this class displays them.
        /// </summary>
        public ArrayList MessageBoxAlerts = new ArrayList();
        /// <summary>
        /// Paths a script asked ShellExecute to open. Each path is recorded even when the file is
        /// missing.
        /// </summary>
        public ArrayList ShellExecutePaths = new ArrayList();
        public ArrayList FilePreviewPaths = new ArrayList();
        /// <summary>
        /// Paths queued by PlaySound, recorded the same way as ShellExecutePaths.
        /// </summary>
        public ArrayList PlaySoundPaths = new ArrayList();

        /// <summary>
        /// Input slots a caller fills before a run. RunAsBoolResult sets the first two and
        /// RunWithValues the first three. C# scripts read them through ScriptSet1, and SQL scripts
        /// get them through the TAG_USERDATAn placeholders.
        /// </summary>
        public string sScriptTempUserData1  = "";
        public string sScriptTempUserData2  = "";
        public string sScriptTempUserData3  = "";
        public string sScriptTempUserData4  = "";
        public string sScriptTempUserData5  = "";
        /// <summary>
        /// Main output of a run and the value Run returns. SQL scripts fill it through
        /// ExecuteSqlWithResults, C# scripts assign it themselves, and RunAsBoolResult reads it as
        /// yes or no.
        /// </summary>
        public string sScriptTempResultData = "";
        /// <summary>
        /// Second output of a run. RunAsBoolResult treats it as the error text to show when the
        /// result is false.
        /// </summary>
        public string sScriptTempResultData2 = "";
        /// <summary>
        /// Record ids for the current run. They are filled from a record by the SetupScriptFrom
        /// methods or from barcode scans by SetScriptTempVarsFromScanDictionary, and ReplaceSqlTags
        /// substitutes them into SQL through the TAG_ placeholders.
        /// </summary>
        public string sScriptTempTimelogId  = "";
        public string sScriptTempUserId     = "";
        public string sScriptTempTaskId     = "";
        public string sScriptTempProjectId  = "";
        public string sScriptTempSubprojectId  = "";
        public string sScriptTempCategoryId = "";
        public string sScriptTempClientId   = "";
        public string sScriptTempWorkOrderId= "";
        public string sScriptTempInventoryId= "";
        public string sScriptTempTimeOffId  = "";
        public string sScriptTempToolId     = "";

        /// <summary>
        /// Display options that Run passes to ReplaceSqlTags for the FILTERSTARTDATE and
        /// FILTERENDDATE tags. While it is null, those tags are left as written.
        /// </summary>
        public BaseDisplayOptions Options;

        /// <summary>
        /// Sets the table metadata and wires the adapter's four commands. OleDb binds ?
        /// placeholders by position, not by name, so each sequence of Parameters.Add calls must
        /// follow the column order in its SQL text. The update takes 24 parameters with GUID last
        /// for its WHERE clause; the insert takes 25 with GUID first. Each parameter's last
        /// argument names the DataRow column it reads when the adapter saves a row.
        /// </summary>
        public ScriptSet(GlobalVars gv) : base(gv)
        {
            sDbTable           = "Scripts";
            sDbNameColumn      = "Name";
            bEnsureUniqueName  = true;
            sImageName         = Images.RECORD_SCRIPT_ENABLED;            
            sDisplayName       = "Script";
            sDisplayDesc       = "Special scripts for barcoding and dashboards";
            sDbOrderBy         = "Scripts.[Name]";
            sAllItems          = "All scripts";
            // Ties UI property actions on scripts to the UserSet.UR_ADMIN_OBJECTS right.
            nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_OBJECTS;
                
            SelectCommand      = new OleDbCommand("SELECT * FROM Scripts ORDER BY Name", Connection);
            // Timeout in seconds for the select command.
            SelectCommand.CommandTimeout = 30;

            UpdateCommand      = new OleDbCommand(
                "UPDATE Scripts SET Modified = ?, [Name] = ?, [Active] = ?, Description = ?, [ScriptType] = ?, [Recurrent] = ?, [Frequency] = ?, [DaysMap] = ?, [OnDay] = ?, [OnNthTime] = ?, [OnDayOfWeek] = ?, [OnMonth] = ?, [OnYear] = ?, [DayType] = ?, [TimeOfDay] = ?, [Script] = ?, [ScriptLastRan] = ?, [ScriptLastStatus] = ?, [ScriptHistory] = ?, [Code] = ?, [RequireTimerForScan] = ?, [RuleRequireBits] = ?, [Folder] = ? WHERE (GUID = ?)",
                Connection
            );
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified",  OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name",  OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active",  OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description",  OleDbType.VarWChar, 255, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ScriptType",  OleDbType.Integer, 4, "ScriptType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Recurrent",  OleDbType.Integer, 4, "Recurrent"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Frequency",  OleDbType.Integer, 4, "Frequency"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DaysMap",  OleDbType.Integer, 4, "DaysMap"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnDay",  OleDbType.Integer, 4, "OnDay"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnNthTime",  OleDbType.Integer, 4, "OnNthTime"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek",  OleDbType.Integer, 4, "OnDayOfWeek"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnMonth",  OleDbType.Integer, 4, "OnMonth"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnYear",  OleDbType.Integer, 4, "OnYear"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DayType",  OleDbType.Integer, 4, "DayType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TimeOfDay",  OleDbType.DBTimeStamp, 8, "TimeOfDay"));
            // Script and ScriptHistory get the very large size used for long text, while the other
            // text columns are capped at 255 characters.
            UpdateCommand.Parameters.Add(new OleDbParameter("Script",  OleDbType.VarWChar, 1073741823, "Script"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ScriptLastRan",  OleDbType.DBTimeStamp, 8, "ScriptLastRan"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ScriptLastStatus",  OleDbType.VarWChar, 255, "ScriptLastStatus"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ScriptHistory",  OleDbType.VarWChar, 1073741823, "ScriptHistory"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Code",  OleDbType.VarWChar, 255, "Code"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RequireTimerForScan",  OleDbType.Integer, 4, "RequireTimerForScan"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleRequireBits",  OleDbType.VarWChar, 255, "RuleRequireBits"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Folder",  OleDbType.VarWChar, 255, "Folder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID",  OleDbType.VarWChar, 255, "GUID"));

            InsertCommand      = new OleDbCommand(
                "INSERT INTO Scripts ([GUID], [Created], [Modified], [Name], [Active], [Description], [ScriptType], [Recurrent], [Frequency], [DaysMap], [OnDay], [OnNthTime], [OnDayOfWeek], [OnMonth], [OnYear], [DayType], [TimeOfDay], [Script], [ScriptLastRan], [ScriptLastStatus], [ScriptHistory], [Code], [RequireTimerForScan], [RuleRequireBits], [Folder]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                Connection
            );
            InsertCommand.Parameters.Add(new OleDbParameter("GUID",  OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created",  OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified",  OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name",  OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active",  OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description",  OleDbType.VarWChar, 255, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("ScriptType",  OleDbType.Integer, 4, "ScriptType"));
            InsertCommand.Parameters.Add(new OleDbParameter("Recurrent",  OleDbType.Integer, 4, "Recurrent"));
            InsertCommand.Parameters.Add(new OleDbParameter("Frequency",  OleDbType.Integer, 4, "Frequency"));
            InsertCommand.Parameters.Add(new OleDbParameter("DaysMap",  OleDbType.Integer, 4, "DaysMap"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnDay",  OleDbType.Integer, 4, "OnDay"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnNthTime",  OleDbType.Integer, 4, "OnNthTime"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek",  OleDbType.Integer, 4, "OnDayOfWeek"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnMonth",  OleDbType.Integer, 4, "OnMonth"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnYear",  OleDbType.Integer, 4, "OnYear"));
            InsertCommand.Parameters.Add(new OleDbParameter("DayType",  OleDbType.Integer, 4, "DayType"));
            InsertCommand.Parameters.Add(new OleDbParameter("TimeOfDay",  OleDbType.DBTimeStamp, 8, "TimeOfDay"));
            InsertCommand.Parameters.Add(new OleDbParameter("Script",  OleDbType.VarWChar, 1073741823, "Script"));
            InsertCommand.Parameters.Add(new OleDbParameter("ScriptLastRan",  OleDbType.DBTimeStamp, 8, "ScriptLastRan"));
            InsertCommand.Parameters.Add(new OleDbParameter("ScriptLastStatus",  OleDbType.VarWChar, 255, "ScriptLastStatus"));
            InsertCommand.Parameters.Add(new OleDbParameter("ScriptHistory",  OleDbType.VarWChar, 1073741823, "ScriptHistory"));
            InsertCommand.Parameters.Add(new OleDbParameter("Code",  OleDbType.VarWChar, 255, "Code"));
            InsertCommand.Parameters.Add(new OleDbParameter("RequireTimerForScan",  OleDbType.Integer, 4, "RequireTimerForScan"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleRequireBits",  OleDbType.VarWChar, 255, "RuleRequireBits"));
            InsertCommand.Parameters.Add(new OleDbParameter("Folder",  OleDbType.VarWChar, 255, "Folder"));

            // Rows are deleted by GUID alone, so the deleted row needs only its GUID column set.
            DeleteCommand      = new OleDbCommand("DELETE FROM Scripts WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID",  OleDbType.VarWChar, 255, "GUID"));
            
            // The adapter uses these commands when Update pushes added, changed or deleted rows
            // back to the table.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Fills defaults into a freshly created row: active, ScriptType 1 (which
        /// GetScriptTypeDbValueTranslation lists as SQL), no recurrence, and OnDay and OnMonth set
        /// to 1. Values are written as strings and left to the column types to convert.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            string sDateTime = DateTime.Now.ToString();

            NewRow["Active"] = "1";
            NewRow["ScriptType"] = "1";
            NewRow["Recurrent"] = "0";
            NewRow["Frequency"] = "0";
            NewRow["DaysMap"] = "0";
            NewRow["OnDay"] = "1";
            NewRow["OnNthTime"] = "0";
            NewRow["OnDayOfWeek"] = "0";
            NewRow["OnMonth"] = "1";
            NewRow["OnYear"] = "0";
            NewRow["DayType"] = "0";
            NewRow["RequireTimerForScan"] = "0";

        }

        /// <summary>
        /// Reads the Active column as a bool.
        /// </summary>
        public bool GetActive()
        {
            return GetValueAsBool("Active");
        }

        /// <summary>
        /// Accepts either a bool from the property grid or any other value, such as "1" or "0"
        /// text, which goes through Globals.StringToBool. The starting value of true is overwritten
        /// in both branches.
        /// </summary>
        public void SetActive(object obj)
        {
            bool bChecked = true;
            if (obj is bool)
            {
                bChecked = (bool)obj;
            }
            else
            {
                bChecked = Globals.StringToBool(obj);
            }
            SetValue("Active", bChecked);
        }

        /// <summary>
        /// Cache for CheckAvailableToLoggedInUser, set only after a real user id has been checked.
        /// </summary>
        public bool bHasCheckedAvailableToLoggedInUser = false;
        public bool bAvailableToLoggedInUser = false;

        /// <summary>
        /// Returns the cached answer after the first real check. With no GlobalVars, no login or an
        /// empty user id it returns false without setting the cache, so a later call made after
        /// login still performs the check.
        /// </summary>
        public bool CheckAvailableToLoggedInUser()
        {
            if (bHasCheckedAvailableToLoggedInUser)
            {
                return bAvailableToLoggedInUser;
            }

            if (GlobalVars == null) return false;
            if (GlobalVars.UserLogin == null) return false;
            if (string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId)) return false;

            bHasCheckedAvailableToLoggedInUser = true;
            bAvailableToLoggedInUser = CheckAvailableToUser(GlobalVars.UserLogin.sUserId);
            return bAvailableToLoggedInUser;
        }

        /// <summary>
        /// Asks UserSet whether this record's GUID is available to the user. On a no, it also
        /// writes "Unavailable to this user" into sScriptTempResultData, so a caller that shows the
        /// run result next sees the reason. An empty id returns false with no message.
        /// </summary>
        public bool CheckAvailableToUser(string sUserId)
        {
            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }

            UserSet User = new UserSet(GlobalVars);
            bool bAvailable = User.IsObjectAvailableToUser(GetGUID(), sUserId);
            if (!bAvailable)
            {
                sScriptTempResultData = "Unavailable to this user";
            }
            return bAvailable;
        }

        /// <summary>
        /// Runs the stored script once and returns sScriptTempResultData. A record, when given,
        /// first fills the sScriptTemp id fields, and then ScriptType picks the path.
        /// JavaScript-like text is rewritten to C# and follows the same compile-and-invoke path as
        /// C#, while SQL has its tags filled and runs through a new BaseDataSet. A type matching
        /// none of the three runs nothing and returns whatever result text is already present.
        /// </summary>
        public string Run(BaseDataSet RecordSet = null)
        {
            // Each run starts again from the stored column, so the in-place rewrites of an earlier
            // run do not pile up.
            m_sScript = GetValue("Script");
            string ScriptName = GetName();

            SetupScriptFromRecordset(RecordSet);

            // ScriptType is stored as text and is parsed to a number before it is compared with
            // the enum values.
            int ScriptType = Globals.StringToLong(GetValue("ScriptType"));
            

            if (ScriptType == (int)Globals.EScriptType.ScriptJavaScript)
            {
                ConvertJavaScriptToCSharp();
                ExecuteCSharpScript();
            }
            else if (ScriptType == (int)Globals.EScriptType.ScriptCSharp)
            {
                ExecuteCSharpScript();
            }
            else if (ScriptType == (int)Globals.EScriptType.ScriptSQL)
            {
                // Tag filling uses the record passed in, the Options field, and the sScriptTemp
                // values that SetupScriptFromRecordset has just set.
                m_sScript = ReplaceSqlTags(m_sScript, RecordSet, Options);

                BaseDataSet Script = new BaseDataSet(GlobalVars);
                string sScriptError = "";
                // Both result fields are written directly as out arguments, replacing whatever an
                // earlier run left in them.
                Script.ExecuteSqlWithResults(m_sScript, out sScriptTempResultData, out sScriptTempResultData2, out sScriptError);
                if (!string.IsNullOrEmpty(sScriptError))
                {
                    // Each error is prefixed with the script name, so joined messages from several
                    // runs can be told apart.
                    Errors.Add("Script: " + ScriptName + ", " + sScriptError);
                }
            }
            return sScriptTempResultData;
        }

        /// <summary>
        /// Wraps m_sScript as the body of ScriptClass.ScriptEntry, compiles it in memory, and calls
        /// ScriptEntry with this object as its only argument, which the wrapper stores in
        /// ScriptSet1. The script's statements therefore run inside a method and reach the host
        /// only through ScriptSet1. The Number helper gives scripts a lenient conversion from text
        /// to double. Compile errors go to Errors together with the script text.
        /// </summary>
        public void ExecuteCSharpScript()
        {
            string code = m_sScript;

            string ScriptHeader = "";

            ScriptHeader += "using System;" + "\n";
            ScriptHeader += "using System.IO;" + "\n";
            ScriptHeader += "using System.Collections.Generic;" + "\n";
            ScriptHeader += "using System.Linq;" + "\n";
            ScriptHeader += "using System.Text;" + "\n";
            ScriptHeader += "using System.Data;" + "\n";
            ScriptHeader += "using System.Net;" + "\n";
            ScriptHeader += "namespace ScriptNamespace" + "\n";
            ScriptHeader += "{" + "\n";
            ScriptHeader += "    public class ScriptClass" + "\n";
            ScriptHeader += "    {" + "\n";
            ScriptHeader += "        cysafen.ScriptSet ScriptSet1;" + "\n";
            ScriptHeader += "        " + "\n";
            ScriptHeader += "        public void ScriptEntry(params object[] Params)" + "\n";
            ScriptHeader += "        {" + "\n";
            ScriptHeader += "            ScriptSet1 = (cysafen.ScriptSet)Params[0];" + "\n";
            ScriptHeader += "            " + "\n";
            // The script text is pasted in as it is, so it must be statement code that is valid
            // inside a void method. A return with a value, or a class declaration, will not
            // compile.
            ScriptHeader += code;
            ScriptHeader += "            " + "\n";
            ScriptHeader += "        }" + "\n";
            ScriptHeader += "        " + "\n";
            // Number backs the Number(...) calls kept by the JavaScript conversion. Any conversion
            // failure yields 0, and a null argument also ends in the catch and gives 0.
            ScriptHeader += "        public double Number(object obj)" + "\n";
            ScriptHeader += "        {" + "\n";
            ScriptHeader += "            //////// JavaScript function ///////// " + "\n";
            ScriptHeader += "            double dValue = 0;" + "\n";
            ScriptHeader += "            " + "\n";
            ScriptHeader += "            try" + "\n";
            ScriptHeader += "            {" + "\n";
            ScriptHeader += "                dValue = Convert.ToDouble(obj.ToString());" + "\n";
            ScriptHeader += "            }" + "\n";
            ScriptHeader += "            catch { }" + "\n";
            ScriptHeader += "            return dValue;" + "\n";
            ScriptHeader += "        }" + "\n";
            ScriptHeader += "    }" + "\n";
            ScriptHeader += "}" + "\n";


            // Location is the file path the compiler needs in order to reference the running
            // assembly.
            string location = Assembly.GetExecutingAssembly().Location;
            object[] ConstructorArgs = null;
            object ScriptObject = null;


            // The source is compiled again only when it differs from the last one compiled, so
            // repeated runs of the same text reuse that assembly (or its errors).
            if (m_CompilerResults == null || m_sCompiledSource != ScriptHeader)
            {
                CSharpCodeProvider codeProvider = new CSharpCodeProvider();

                CompilerParameters CompilerOptions = new CompilerParameters();
                // The assembly is loaded straight from the compile, with no output file kept for
                // later runs.
                CompilerOptions.GenerateInMemory = true;
                CompilerOptions.GenerateExecutable = false;
                CompilerOptions.IncludeDebugInformation = false;
                CompilerOptions.MainClass = "cysafen.ScriptSet";
                CompilerOptions.TreatWarningsAsErrors = false;

                // Referencing the running assembly is what lets the script use cysafen types,
                // ScriptSet1 in particular. The others match the usings written into the header.
                CompilerOptions.ReferencedAssemblies.Add(location);
                CompilerOptions.ReferencedAssemblies.Add("System.dll");
                CompilerOptions.ReferencedAssemblies.Add("System.Data.dll");
                CompilerOptions.ReferencedAssemblies.Add("System.Data.DataSetExtensions.dll");
                CompilerOptions.ReferencedAssemblies.Add("System.Core.dll");
                CompilerOptions.ReferencedAssemblies.Add("System.Xml.dll");
                CompilerOptions.ReferencedAssemblies.Add("System.Xml.Linq.dll");

                // Compile errors do not throw; they come back inside the results and are cached
                // like a success, so rerunning unchanged text reports the same errors without
                // recompiling.
                m_CompilerResults = codeProvider.CompileAssemblyFromSource(CompilerOptions, ScriptHeader);
                m_sCompiledSource = ScriptHeader;
            }

            if (m_CompilerResults == null)
            {
                return;
            }

            // The message repeats the raw script text, then one line per entry in the error
            // collection with its line number from the wrapped source. Warnings in the collection
            // are listed too, since only HasErrors is checked before the loop.
            if (m_CompilerResults.Errors.HasErrors)
            {
                string sError = "";
                sError += "Error in Script: ";
                sError += "\n";
                sError += code;
                sError += "\n";
                sError += "Error message: ";
                for (int n = 0; n < m_CompilerResults.Errors.Count; n++)
                {
                    sError += "\nLine: " + m_CompilerResults.Errors[n].Line.ToString() + " - " + m_CompilerResults.Errors[n].ErrorText;
                }
                Errors.Add(sError);
                return;
            }

            // This single-element array becomes the params array of ScriptEntry, whose Params[0]
            // becomes ScriptSet1.
            ConstructorArgs = new Object[1];
            ConstructorArgs[0] = this;
            // The type name must match the namespace and class written into the header above.
            ScriptObject = m_CompilerResults.CompiledAssembly.CreateInstance("ScriptNamespace.ScriptClass");

            // Because the call goes through reflection, any exception thrown inside the script
            // comes out wrapped in a TargetInvocationException and reaches Run's caller uncaught.
            ScriptObject.GetType().InvokeMember("ScriptEntry", BindingFlags.InvokeMethod, null, ScriptObject, ConstructorArgs);
        }

        /// <summary>
        /// Runs the script as a yes/no gate: the two values go into UserData1 and UserData2, and
        /// the result text is read with Globals.StringToBool. When the answer is no, sError becomes
        /// the script's second result, or else the first queued error, or else a generic message
        /// naming the script.
        /// </summary>
        public void RunAsBoolResult(string sValue1, string sValue2, out bool bProceed, out string sError, BaseDataSet RecordSet = null)
        {
            bProceed = true;
            sError = "";

            SetupScriptFromRecordset(RecordSet);

            sScriptTempUserData1 = sValue1;
            sScriptTempUserData2 = sValue2;
            // The results are blanked so that the answer comes only from this run.
            sScriptTempResultData = "";
            sScriptTempResultData2 = "";
            Run(RecordSet);
            bProceed = Globals.StringToBool(sScriptTempResultData);
            sError = sScriptTempResultData2;
            if (!bProceed)
            {
                string ScriptName = GetName();
                if (string.IsNullOrEmpty(sError))
                {
                    if (Errors != null && Errors.Count > 0)
                    {
                        // Errors holds strings, so the as cast yields the first message; a
                        // non-string entry would give null and fall through to the generic
                        // message.
                        sError = Errors[0] as string;
                    }
                    if (string.IsNullOrEmpty(sError))
                    {
                        sError = "Unknown script error in '" + ScriptName + "' Check with your administrator.";
                    }
                }
            }
        }

        /// <summary>
        /// Runs the script with three input values and returns the result text plus this run's
        /// errors joined by blank lines. sError is empty when the run added no errors.
        /// </summary>
        public void RunWithValues(string sValue1, string sValue2, string sValue3, out string sResults, out string sError, BaseDataSet RecordSet = null)
        {
            sResults = "";
            sError = "";

            sScriptTempUserData1 = sValue1;
            sScriptTempUserData2 = sValue2;
            sScriptTempUserData3 = sValue3;
            sScriptTempResultData = "";
            sScriptTempResultData2 = "";
            // Errors build up across runs on the same instance, so an earlier run's errors are
            // cleared first and only this run's are handed back.
            Errors.Clear();
            Run(RecordSet);

            sResults = sScriptTempResultData;
            sError = string.Join("\r\n\r\n", Errors.ToArray());
        }

        /// <summary>
        /// Turns JavaScript-like text into C# by a fixed series of plain-text substitutions on
        /// m_sScript rather than by parsing. The steps run in the order listed, each over the whole
        /// text, so words inside string literals and comments are rewritten just like code.
        /// </summary>
        private void ConvertJavaScriptToCSharp()
        {
            // An empty script is left empty, so no semicolon is appended to it.
            if (m_sScript.Length == 0)
            {
                return;
            }

            CheckReplaceParans(".Field");
            CheckReplaceParans(".Variable");
            CheckReplaceParans(".Special");
            CheckAddSemiColons();
            CheckRemoveReplace();
            CheckCastSwitch();
            CheckConvertVar();
            CheckCastFieldObjectToString();
            CheckConvertLength();
            CheckConvertRound();

            ReplaceJavaScriptTags();

            return;
        }

        /// <summary>
        /// Converts call syntax on sTag into indexer syntax. For Report.Field("Qty"), the ( right
        /// after .Field becomes [ and the first ) after it becomes ], giving Report.Field["Qty"].
        /// The loop stops after at most 102 rewrites of one tag.
        /// </summary>
        private void CheckReplaceParans(string sTag)
        {
            int j = 0;

            // ie GetField([ which is now Report.Field[
            int nIndex = m_sScript.IndexOf(sTag + "(");
            while (nIndex >= 0)
            {
                // Remove followed by Insert at the same index swaps a single character in place,
                // so later positions in the string do not shift.
                m_sScript = m_sScript.Remove(nIndex + sTag.Length, 1);
                m_sScript = m_sScript.Insert(nIndex + sTag.Length, "[");

                for (int n = nIndex + sTag.Length; n < m_sScript.Length; n++)
                {
                    if (m_sScript[n] == ')')
                    {
                        m_sScript = m_sScript.Remove(n, 1);
                        m_sScript = m_sScript.Insert(n, "]");

                        break;
                    }
                }

                if (j++ > 100)
                {
                    break;
                }

                nIndex = m_sScript.IndexOf(sTag + "(");
            }
        }

        /// <summary>
        /// Adds semicolons that JavaScript allows a script to omit. One ; is appended at the end
        /// unless a semicolon appears before the first line break. For "x = 1\r\ny = 2;" the first
        /// break is at index 5 and the first ; at index 12, so one is appended. A one-line script
        /// with no break always gets one. Each AddFieldToVariable call then gets a ; right after
        /// the first ) that follows it.
        /// </summary>
        private void CheckAddSemiColons()
        {
            // insert at the end of the script
            int nIndexCR = m_sScript.IndexOfAny("\r\n".ToCharArray());
            int nIndexSemi = m_sScript.IndexOf(";");
            if ((nIndexSemi < 0) || (nIndexCR < 0) || (nIndexSemi > nIndexCR))
            {
                m_sScript += ";";
            }

            // insert in the middle where no semicolons are placed 
            int nIndex = m_sScript.IndexOf("AddFieldToVariable", 0);
            while (nIndex >= 0)
            {
                int nIndexClose = m_sScript.IndexOf(")", nIndex);
                if (nIndexClose > 0)
                {
                    m_sScript = m_sScript.Insert(nIndexClose + 1, ";");
                }
                // Searching from nIndex + 1 moves past the current match; the inserted ; sits
                // after that point, so positions already passed stay valid.
                nIndex = m_sScript.IndexOf("AddFieldToVariable", nIndex + 1);
            }
        }

        /// <summary>
        /// Deletes each exact .replace(/,/,".") call, whose regex literal would not compile as C#,
        /// leaving the value it was applied to as it was. Any other .replace( is renamed to
        /// String.Replace, which then needs plain string or char arguments.
        /// </summary>
        private void CheckRemoveReplace()
        {
            string sSearch = ".replace(/,/,\".\")";
            int nIndex = m_sScript.IndexOf(sSearch, 0);
            while (nIndex >= 0)
            {
                m_sScript = m_sScript.Remove(nIndex, (sSearch).Length);
                nIndex = m_sScript.IndexOf(sSearch, 0);
            }

            m_sScript = m_sScript.Replace(".replace(", ".Replace(");
        }

        private void CheckCastSwitch()
        {
            // in JavaScript this works: switch (Number(Report.Variable("Gallons"))) 
            // in C-sharp we have to replace the test variable with int, as follows:

            m_sScript = m_sScript.Replace("switch (Number", "switch ((int)Number");
            // Both spacings are handled. The cast truncates, so a value of 3.7 selects case 3.
            m_sScript = m_sScript.Replace("switch(Number",  "switch ((int)Number");
        }

        private void CheckCastFieldObjectToString()
        {
            //C# requires casting objects to strings 
            m_sScript = m_sScript.Replace("= Report.Field", "= (string)Report.Field");
            // Covers values passed straight into a call or a condition: if (Report.Field[...]
            // becomes if ((string)Report.Field[...].
            m_sScript = m_sScript.Replace("(Report.Field", "((string)Report.Field");
        }

        /// <summary>
        /// Applies to every .length, including on strings, where ToString() returns the same text;
        /// s.length becomes s.ToString().Length.
        /// </summary>
        private void CheckConvertLength()
        {
            // Conver JavaScript .length to C# .Length
            m_sScript = m_sScript.Replace(".length", ".ToString().Length");
        }
        
        private void CheckConvertVar()
        {
            // Replace JavaScript "var" with C# "string"
            m_sScript = m_sScript.Replace("var s", "string s");
            // Every remaining "var " becomes "string ", so converted variables are typed as
            // strings.
            m_sScript = m_sScript.Replace("var ", "string ");
        }

        /// <summary>
        /// Renames the call to Math.Round, which by default rounds halves to even, so
        /// Math.Round(2.5) gives 2.
        /// </summary>
        private void CheckConvertRound()
        {
            m_sScript = m_sScript.Replace("Math.round", "Math.Round"); 
        }

        /// <summary>
        /// Prefixes host functions and variables with ScriptSet1 so the compiled code reaches this
        /// instance: alert("Done") becomes ScriptSet1.alert("Done") and UserData1 becomes
        /// ScriptSet1.sScriptTempUserData1. Only the JavaScript path gets these prefixes; a C#
        /// script must write ScriptSet1. itself. Each Replace matches raw substrings anywhere in
        /// the text.
        /// </summary>
        private void ReplaceJavaScriptTags()
        {
            m_sScript = m_sScript.Replace("alert", "ScriptSet1.alert");
            m_sScript = m_sScript.Replace("SendEmail", "ScriptSet1.SendEmail");
            m_sScript = m_sScript.Replace("ExecuteSQL", "ScriptSet1.ExecuteSQL");
            m_sScript = m_sScript.Replace("ShellExecute", "ScriptSet1.ShellExecute");
            m_sScript = m_sScript.Replace("PlaySound", "ScriptSet1.PlaySound");
            m_sScript = m_sScript.Replace("UrlRequest", "ScriptSet1.UrlRequest");
            m_sScript = m_sScript.Replace("ApiCheck", "ScriptSet1.ApiCheck");
            m_sScript = m_sScript.Replace("ApiSend", "ScriptSet1.ApiSend");
            m_sScript = m_sScript.Replace("ApiEncode", "ScriptSet1.ApiEncode");
            m_sScript = m_sScript.Replace("ApiJson", "ScriptSet1.ApiJson");
            m_sScript = m_sScript.Replace("ApiGetValue", "ScriptSet1.ApiGetValue");
            m_sScript = m_sScript.Replace("ApiValue", "ScriptSet1.ApiValue");
            // ApiStatus, ApiMessage and ApiBody map to the fields that hold the outcome of the
            // last API call, not to methods.
            m_sScript = m_sScript.Replace("ApiStatus", "ScriptSet1.nApiStatus");
            m_sScript = m_sScript.Replace("ApiMessage", "ScriptSet1.sApiMessage");
            m_sScript = m_sScript.Replace("ApiBody", "ScriptSet1.sApiBody");
            m_sScript = m_sScript.Replace("BuildSqlConnectString", "ScriptSet1.BuildSqlConnectString");
            m_sScript = m_sScript.Replace("NewGuid", "ScriptSet1.NewGuid");

            m_sScript = m_sScript.Replace("UserData1", "ScriptSet1.sScriptTempUserData1");
            m_sScript = m_sScript.Replace("UserData2", "ScriptSet1.sScriptTempUserData2");
            m_sScript = m_sScript.Replace("UserData3", "ScriptSet1.sScriptTempUserData3");
            m_sScript = m_sScript.Replace("UserData4", "ScriptSet1.sScriptTempUserData4");
            m_sScript = m_sScript.Replace("UserData5", "ScriptSet1.sScriptTempUserData5");
            m_sScript = m_sScript.Replace("ResultData", "ScriptSet1.sScriptTempResultData");
            m_sScript = m_sScript.Replace("UserId", "ScriptSet1.sScriptTempUserId");
            m_sScript = m_sScript.Replace("TaskId", "ScriptSet1.sScriptTempTaskId");
            m_sScript = m_sScript.Replace("ProjectId", "ScriptSet1.sScriptTempProjectId");
            m_sScript = m_sScript.Replace("SubprojectId", "ScriptSet1.sScriptTempSubprojectId");
            m_sScript = m_sScript.Replace("CategoryId", "ScriptSet1.sScriptTempCategoryId");
            m_sScript = m_sScript.Replace("ClientId", "ScriptSet1.sScriptTempClientId");
            m_sScript = m_sScript.Replace("WorkOrderId", "ScriptSet1.sScriptTempWorkOrderId");
            m_sScript = m_sScript.Replace("InventoryId", "ScriptSet1.sScriptTempInventoryId");
            m_sScript = m_sScript.Replace("ToolsId", "ScriptSet1.sScriptTempToolId");
        }

        /// <summary>
        /// Fills placeholders in SQL text in three passes: FIELDVALUE-style tags from the record,
        /// date tags from the display options, then fixed TAG_ names from the sScriptTemp fields.
        /// TAG_ values have single quotes doubled, so O'Neil becomes O''Neil inside a quoted
        /// literal. Replacement is case-sensitive and replaces every occurrence.
        /// </summary>
        public string ReplaceSqlTags(string sScript, BaseDataSet RecordSet = null, BaseDisplayOptions Options = null)
        {
            if (RecordSet != null)
            {
                sScript = ReplaceSqlTagsFromRecordSet(sScript, RecordSet);
            }

            if (Options != null)
            {
                sScript = ReplaceSqlTagsFromDisplayOptions(sScript, Options);
            }

           
            // A null field makes EscapeSqlText return null, and String.Replace with a null
            // replacement removes the tag, leaving nothing in its place.
            sScript = sScript.Replace("TAG_TLOGID", EscapeSqlText(sScriptTempTimelogId));
            sScript = sScript.Replace("TAG_USERID", EscapeSqlText(sScriptTempUserId));
            sScript = sScript.Replace("TAG_TASKID", EscapeSqlText(sScriptTempTaskId));
            sScript = sScript.Replace("TAG_PROJID", EscapeSqlText(sScriptTempProjectId));
            sScript = sScript.Replace("TAG_SUBPID", EscapeSqlText(sScriptTempSubprojectId));
            sScript = sScript.Replace("TAG_CATGID", EscapeSqlText(sScriptTempCategoryId));
            sScript = sScript.Replace("TAG_CLNTID", EscapeSqlText(sScriptTempClientId));
            sScript = sScript.Replace("TAG_INVTID", EscapeSqlText(sScriptTempInventoryId));
            sScript = sScript.Replace("TAG_TOFFID", EscapeSqlText(sScriptTempTimeOffId));
            sScript = sScript.Replace("TAG_TOOLID", EscapeSqlText(sScriptTempToolId));
            sScript = sScript.Replace("TAG_USERDATA1", EscapeSqlText(sScriptTempUserData1));
            sScript = sScript.Replace("TAG_USERDATA2", EscapeSqlText(sScriptTempUserData2));
            sScript = sScript.Replace("TAG_USERDATA3", EscapeSqlText(sScriptTempUserData3));
            sScript = sScript.Replace("TAG_USERDATA4", EscapeSqlText(sScriptTempUserData4));
            sScript = sScript.Replace("TAG_USERDATA5", EscapeSqlText(sScriptTempUserData5));
            return sScript;
        }

        /// <summary>
        /// Doubles each single quote, so it's becomes it''s; null passes through unchanged.
        /// </summary>
        private static string EscapeSqlText(string sValue)
        {
            if (sValue == null)
            {
                return sValue;
            }
            return sValue.Replace("'", "''");
        }

        // these have the form "FIELDVALUE(Task.Id)", or "SQLDATEVALUE(Task.Created)", 
        public string ReplaceSqlTagsFromRecordSet(string sScript, BaseDataSet RecordSet)
        {
            // A record set that returns no descriptors leaves the text untouched.
            List<RecordsetPropertyDescriptor> Properties = RecordSet.GetPropertyDescriptors();
            if (Properties == null)
            {
                return sScript; 
            }

            // One error string is shared by the three passes. Once a pass sets it, each later pass
            // also finds it set at its end and returns its own input unchanged.
            string sScriptReplaceError = "";

            sScript = ReplaceSqlTagsFromRecordSetByTag(sScript, RecordSet, Properties, "FIELDVALUE(", ref sScriptReplaceError);

            sScript = ReplaceSqlTagsFromRecordSetByTag(sScript, RecordSet, Properties, "SQLDATEVALUE(", ref sScriptReplaceError);

            sScript = ReplaceSqlTagsFromRecordSetByTag(sScript, RecordSet, Properties, "SQLDATETIMEVALUE(", ref sScriptReplaceError);

            return sScript;
        }

        /// <summary>
        /// Replaces every tag of one kind with a value from the record. For "WHERE Id =
        /// 'FIELDVALUE(Task.Id)'" the tag runs to the first ), and the name between the parentheses
        /// is Task.Id. The descriptor is looked up by field name and then by database name, and the
        /// tag becomes its value with quotes doubled. SQLDATEVALUE and SQLDATETIMEVALUE give the
        /// SQL date or date-time text instead. Any problem stops the loop, stores the message in
        /// sReportError, and returns the text as it was on entry.
        /// </summary>
        public string ReplaceSqlTagsFromRecordSetByTag(string sScript, BaseDataSet RecordSet, List<RecordsetPropertyDescriptor> Properties, string sFieldValueTag, ref string sScriptReplaceError)
        {
            string sScriptReturn = sScript;

            int nTagLastPosition = 0;
            int nTagStartPosition = sScript.ToLower().IndexOf(sFieldValueTag.ToLower());
            while (nTagStartPosition >= 0)
            {
                nTagLastPosition = nTagStartPosition;

                int nTagEndPosition = sScript.IndexOf(")", nTagStartPosition);
                if (nTagEndPosition < 0)
                {
                    sScriptReplaceError = "No closing parenthesis for field TAG()";
                    break;
                }

                string sFullFieldReplaceText = sScript.Substring(nTagStartPosition, nTagEndPosition - nTagStartPosition + 1);
                string sFieldName = sFullFieldReplaceText;
                // Removing the tag text and then the final ) leaves only the name between the
                // parentheses.
                sFieldName = sFieldName.Replace(sFieldValueTag, "");
                sFieldName = sFieldName.Substring(0, sFieldName.Length - 1);

                if (sFieldName.Length == 0)
                {
                    sScriptReplaceError = "No field name in recordset TAG()";
                    break;
                }

                RecordsetPropertyDescriptor Prop = Properties.Find(RecordsetPropertyDescriptor.ByFieldName(sFieldName));
                if (Prop == null)
                {
                    Prop = Properties.Find(RecordsetPropertyDescriptor.ByDbName(sFieldName));
                }

                // A property that exists but holds null is handled the same way as an unknown
                // name.
                if ((Prop != null) &&
                    (Prop.GetValue(RecordSet) != null)
                  )
                {
                    string sFieldValue = "";
                    if (sFieldValueTag == "FIELDVALUE(")
                    {
                        sFieldValue = EscapeSqlText(Prop.GetStringValue());
                    }
                    else if (sFieldValueTag == "SQLDATEVALUE(") 
                    {
                        sFieldValue = Prop.GetSqlDateOnlyStringValue();
                    }
                    else if (sFieldValueTag == "SQLDATETIMEVALUE(")
                    {
                        sFieldValue = Prop.GetSqlDateTimeStringValue();
                    }
                    // Replace swaps every copy of this exact tag text at once, so a field used
                    // twice needs only one pass through the loop.
                    sScript = sScript.Replace(sFullFieldReplaceText, sFieldValue);
                }
                else
                {
                    sScriptReplaceError = "No field name: " + sFieldName;
                    break;
                }

                nTagStartPosition = sScript.ToLower().IndexOf(sFieldValueTag.ToLower());
                // Finding the next tag at the same position means the last replacement left a tag
                // there; stopping here prevents an endless loop.
                if (nTagStartPosition == nTagLastPosition)
                {
                    sScriptReplaceError = "recordset tag replacement loop error";
                    break;
                }

            }
            
            if (!string.IsNullOrEmpty(sScriptReplaceError))
            {
                sReportError = sScriptReplaceError;
                return sScriptReturn; ;
            }

            return sScript;
        }

        /// <summary>
        /// Fills FILTERSTARTDATE(...) and FILTERENDDATE(...) from the date range filter. The error
        /// text from both passes is dropped here, though each pass still records it in
        /// sReportError.
        /// </summary>
        public string ReplaceSqlTagsFromDisplayOptions(string sScript, BaseDisplayOptions Options)
        {
            string sScriptTagError     = "";
            sScript = ReplaceSqlTagsFromDisplayOptionsByTag(sScript, Options, "FILTERSTARTDATE(", ref sScriptTagError);

            sScript = ReplaceSqlTagsFromDisplayOptionsByTag(sScript, Options, "FILTERENDDATE(", ref sScriptTagError);
            return sScript;
        }

        /// <summary>
        /// Every tag of the given kind becomes the same SQL date string, whatever is written inside
        /// its parentheses: FILTERSTARTDATE(x) and FILTERSTARTDATE() both get the start of the
        /// range. The dates are computed once per call from the "Date range" filter, and a missing
        /// ) stops the pass and returns the text unchanged.
        /// </summary>
        public string ReplaceSqlTagsFromDisplayOptionsByTag(string sScript, BaseDisplayOptions Options, string sFieldValueTag, ref string sScriptReplaceError)
        {
            if (Options == null)
            {
                return sScript;
            }

            DateTime dtStart; DateTime dtEnd; 
            Options.GetWhereClauseDates(Options.GetFilterValue("Date range"), "Scripts.Created", out dtStart, out dtEnd);
            string sStartDate = Globals.BuildSQLQueryDateString(GlobalVars, dtStart, true);
            string sEndDate = Globals.BuildSQLQueryDateString(GlobalVars, dtEnd, true);

            
            string sScriptReturn = sScript;

            int nTagLastPosition = 0;
            int nTagStartPosition = sScript.ToLower().IndexOf(sFieldValueTag.ToLower());
            while (nTagStartPosition >= 0)
            {
                nTagLastPosition = nTagStartPosition;

                int nTagEndPosition = sScript.IndexOf(")", nTagStartPosition);
                if (nTagEndPosition < 0)
                {
                    sScriptReplaceError = "No closing parenthesis for Options TAG()";
                    break;
                }

                string sFullFieldReplaceText = sScript.Substring(nTagStartPosition, nTagEndPosition - nTagStartPosition + 1);
                string sFieldName = sFullFieldReplaceText;
                sFieldName = sFieldName.Replace(sFieldValueTag, "");
                sFieldName = sFieldName.Substring(0, sFieldName.Length - 1);

                string sTagValue = "";
                if (sFieldValueTag == "FILTERSTARTDATE(")
                {
                    sTagValue = sStartDate;
                }
                else if (sFieldValueTag == "FILTERENDDATE(")
                {
                    sTagValue = sEndDate;
                }
                sScript = sScript.Replace(sFullFieldReplaceText, sTagValue);

                nTagStartPosition = sScript.ToLower().IndexOf(sFieldValueTag.ToLower());
                if (nTagStartPosition == nTagLastPosition)
                {
                    sScriptReplaceError = "Options tag replacement loop error";
                    break;
                }

            }

            if (!string.IsNullOrEmpty(sScriptReplaceError))
            {
                sReportError = sScriptReplaceError;
                return sScriptReturn; ;
            }

            return sScript;
        }


        /// <summary>
        /// Mail helper for scripts. It sends through EmailAccountsSet.CheckSetupAndSendEmail and
        /// returns the error text that method reports.
        /// </summary>
        public string SendEmail(string sToEmail, string sFromEmail, string sSubject, string sBody, string sAttachmentPathname, byte[] AttachmentBytes)
        {
            string sError = "";
            EmailAccountsSet SendingAccount = new EmailAccountsSet(GlobalVars);
            SendingAccount.CheckSetupAndSendEmail(sFromEmail, sToEmail, sSubject, sBody, sAttachmentPathname, AttachmentBytes, out sError);
            return sError;
        }

        /// <summary>
        /// Shows nothing itself. It queues an exclamation-style OK message in MessageBoxAlerts, so
        /// a script with several alerts leaves several entries in call order.
        /// </summary>
        public void alert(string sMsg)
        {
            MessageAlert Alert = new MessageAlert();
            Alert.sMessage = sMsg;
            Alert.MbIcon = StMessageBoxIcon.Exclamation;
            Alert.MbButtons = StMessageBoxButtons.OK;

            MessageBoxAlerts.Add(Alert);
        }

        /// <summary>
        /// Runs SQL for a script through a temporary BaseDataSet. A non-empty connection string
        /// gets its own OleDb connection; otherwise the data set's default connection is used. Text
        /// containing RETURN_VALUE (a case-sensitive match anywhere) goes through
        /// ExecuteSqlWithResult, and everything else goes through ExecuteSql.
        /// </summary>
        public string ExecuteSQL(string sSql, string sSqlConnect)
        {
            string sResults = "";
            BaseDataSet TempDataSet = new BaseDataSet(GlobalVars);
            TempDataSet.sDbTable = "SCRIPT";
            if (sSqlConnect != null && sSqlConnect.Length > 0)
            {
                TempDataSet.Connection = new OleDbConnection(sSqlConnect);
            }
            if (sSql.IndexOf("RETURN_VALUE") >= 0)
            {
                sResults = TempDataSet.ExecuteSqlWithResult(sSql);
            }
            else
            {
                sResults = TempDataSet.ExecuteSql(sSql);
            }

            return sResults;
        }

        /// <summary>
        /// Outcome of the last ApiCheck or ApiSend. Each of those calls resets it first, so a
        /// script sees only its latest call. ApiGetValue and the not-found paths also write
        /// sApiMessage.
        /// </summary>
        public int nApiStatus = 0;
        public string sApiMessage = "";
        public string sApiBody = "";

        /// <summary>
        /// Looks up an API connection by name or id, runs its Check with the given verb, path and
        /// body, and copies the status, message and body of the result into the fields. An unknown
        /// connection returns false with a message and an Errors entry.
        /// </summary>
        public bool ApiCheck(string sConnection, string sVerb, string sPath, string sBody)
        {
            nApiStatus = 0;
            sApiMessage = "";
            sApiBody = "";

            ApiConnectionsSet Api = ApiConnectionsSet.LoadByNameOrId(GlobalVars, sConnection);
            if (Api == null)
            {
                sApiMessage = "API connection '" + sConnection + "' was not found.";
                Errors.Add(sApiMessage);
                return false;
            }

            ApiResult Result;
            bool bSuccess = Api.Check(sVerb, sPath, sBody, out Result);
            nApiStatus = Result.nStatus;
            sApiMessage = Result.sMessage;
            sApiBody = Result.sBody;
            return bSuccess;
        }

        /// <summary>
        /// Works like ApiCheck but sends the request, has the connection Evaluate the result before
        /// the fields are copied, and returns the response body. An unknown connection gives an
        /// empty string.
        /// </summary>
        public string ApiSend(string sConnection, string sVerb, string sPath, string sBody)
        {
            nApiStatus = 0;
            sApiMessage = "";
            sApiBody = "";

            ApiConnectionsSet Api = ApiConnectionsSet.LoadByNameOrId(GlobalVars, sConnection);
            if (Api == null)
            {
                sApiMessage = "API connection '" + sConnection + "' was not found.";
                Errors.Add(sApiMessage);
                return "";
            }

            ApiResult Result = Api.Send(sVerb, sPath, sBody);
            Api.Evaluate(Result);
            nApiStatus = Result.nStatus;
            sApiMessage = Result.sMessage;
            sApiBody = Result.sBody;
            return Result.sBody;
        }

        /// <summary>
        /// Reads a value from JSON text by path. On failure it returns an empty string and leaves
        /// the reason in sApiMessage; unlike the connection lookups, it adds nothing to Errors.
        /// </summary>
        public string ApiGetValue(string sJson, string sPath)
        {
            string sValue;
            string sMessage;
            if (ApiConnectionsSet.TryGetJsonValue(sJson, sPath, out sValue, out sMessage))
            {
                return sValue;
            }

            sApiMessage = sMessage;
            return "";
        }

        /// <summary>
        /// Returns a free-text value of the named connection by index. An unknown connection gives
        /// an empty string plus an Errors entry.
        /// </summary>
        public string ApiValue(string sConnection, int nIndex)
        {
            ApiConnectionsSet Api = ApiConnectionsSet.LoadByNameOrId(GlobalVars, sConnection);
            if (Api == null)
            {
                sApiMessage = "API connection '" + sConnection + "' was not found.";
                Errors.Add(sApiMessage);
                return "";
            }
            return Api.GetFreeText(nIndex);
        }

        /// <summary>
        /// Percent-encodes text for a URL part: "a b&amp;c" becomes "a%20b%26c", and null becomes
        /// an empty string.
        /// </summary>
        public string ApiEncode(string sText)
        {
            return Uri.EscapeDataString(sText ?? "");
        }

        /// <summary>
        /// Escapes text for use between double quotes in JSON. Double quotes and backslashes get a
        /// backslash, and every character below 32, tab and newline included, becomes a space
        /// rather than an escape, so "line1\nline2" comes out as "line1 line2".
        /// </summary>
        public string ApiJson(string sText)
        {
            if (sText == null)
            {
                return "";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in sText)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    default:
                        if (c < 32)
                        {
                            sb.Append(' ');
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        public string UrlRequest(string sUrl, string sPort, string sObjectName, string sRequestVerb)
        {
            // ex. UrlRequest("localhost/BrowserForms/GetMessage.aspx", "", "Name=Jim", "GET")

            bool bHttp = (sUrl.IndexOf("http://")  >= 0);
            bool bHttps = (sUrl.IndexOf("https://") >= 0);
            bool bFtp = (sUrl.IndexOf("ftp://")    >= 0);
            bool bFtps = (sUrl.IndexOf("ftps://")  >= 0);
            bool bLap = (sUrl.IndexOf("ldap://")   >= 0);
            bool bLaps = (sUrl.IndexOf("ldaps://") >= 0);
            if (!bHttp && !bHttps && !bFtp && !bFtps && !bLap && !bLaps)
            {
                sUrl = "http://" + sUrl;
            }

            string real_url = sUrl;
            if (sObjectName != null && sObjectName.Length > 0)
            {
                real_url += "/";
                real_url += sObjectName;
            }

            try
            {
                // The request goes out with the WebRequest defaults. The full response body is
                // returned as text, or the exception message when the request fails.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(real_url);
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                StreamReader responseStreamReader = new StreamReader(httpWebResponse.GetResponseStream());
                return responseStreamReader.ReadToEnd();

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Records a path for the caller to open after the run; nothing is started here. A missing
        /// file adds an error, but the path is still queued.
        /// </summary>
        public void ShellExecute(string sPathname)
        {
            if (!File.Exists(sPathname))
            {
                Errors.Add("ShellExecute file does not exist:\r\n\r\n" + sPathname);
            }

            ShellExecutePaths.Add(sPathname);
        }

        /// <summary>
        /// Follows the same pattern as ShellExecute, queuing into PlaySoundPaths.
        /// </summary>
        public void PlaySound(string sPathname)
        {
            if (!File.Exists(sPathname))
            {
                Errors.Add("PlaySound file does not exist:\r\n\r\n" + sPathname);
            }
            PlaySoundPaths.Add(sPathname);
        }

        public string BuildSqlConnectString(string sServer, string sDatabase, string sAuth, string sLogin, string sPassword)
        {
            string sConnect = "";
            if (!Globals.StringToBool(sAuth))
            {
                sConnect = GlobalVars.sSQLConnectWindowsAuth;
            }
            else
            {
                sConnect = GlobalVars.sSQLConnectUsernameAuth;
            }

            sConnect = sConnect.Replace("@SERVER",   sServer);
            sConnect = sConnect.Replace("@DATABASE", sDatabase);
            sConnect = sConnect.Replace("@UID",      sLogin);
            sConnect = sConnect.Replace("@PASSWORD", sPassword);
            return sConnect;
        }

        /// <summary>
        /// Returns a fresh GUID in hyphenated 8-4-4-4-12 form with upper-case hex digits.
        /// </summary>
        public string NewGuid()
        {
            return Guid.NewGuid().ToString().ToUpper();
        }

        /// <summary>
        /// The parsed ScriptType column, the same number that Run compares with
        /// Globals.EScriptType.
        /// </summary>
        public int GetScriptType()
        {
            return Globals.StringToLong(GetValue("ScriptType"));
        }

        /// <summary>
        /// Takes the grid value: a TreeListItem from the type drop-down stores its Value, a string
        /// is stored as it is, and anything else writes back the current value.
        /// </summary>
        public void SetScriptType(object obj)
        {
            int nValue = GetScriptType();
            string sValue = GetValue("ScriptType");
            if (obj is TreeListItem) sValue = ((TreeListItem)obj).Value.ToString();   
            else if (obj is string)       sValue = (string)obj;                       
            SetValue("ScriptType", sValue);
        }

        /// <summary>
        /// Uses the same rule as SetScriptType, applied to the script text.
        /// </summary>
        public void SetScript(object obj)
        {
            string sValue = GetValue("Script");
            if (obj is TreeListItem) sValue = ((TreeListItem)obj).Value.ToString();
            else if (obj is string) sValue = (string)obj;
            SetValue("Script", sValue);
        }

        /// <summary>
        /// Maps the names shown in the type drop-down to the values stored in ScriptType: SQL is 1,
        /// C Sharp is 2 and JavaScript is 0.
        /// </summary>
        public Dictionary<string, string> GetScriptTypeDbValueTranslation()
        {
            Dictionary<string, string> l = new Dictionary<string, string>();

            l.Add("SQL",        "1"); 
            l.Add("C Sharp",    "2"); 
            l.Add("JavaScript", "0"); 
            return l;
        }

        /// <summary>
        /// Builds one TreeListItem per translation entry, with the name as its text and the stored
        /// value as its value, for the property grid's drop-down.
        /// </summary>
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetScriptTypeChoices()
        {
            Dictionary<string, string> Translation = GetScriptTypeDbValueTranslation();

            ArrayList items = new ArrayList();
            foreach (string sKey in Translation.Keys)
            {
                string sValue = Translation[sKey];
                items.Add(new TreeListItem(sKey, sValue));
            }
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(items);
        }


        /// <summary>
        /// Turns the stored ScriptType back into its name through the list of choices, with SQL as
        /// the fallback.
        /// </summary>
        public string GetScriptTypeAsText()
        {
            System.ComponentModel.TypeConverter.StandardValuesCollection ScriptTypeChoices = GetScriptTypeChoices();
            return GetItemChoiceAsText(ScriptTypeChoices, "ScriptType", "SQL");
        }

        /// <summary>
        /// Renames the record and saves it. A name equal to the current one, ignoring case, does
        /// nothing, and an empty name becomes the current name plus " - copy". The result then
        /// passes through QueryUniqueName, and whatever that returns is what gets stored.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sName = GetName();
            if (String.Compare(sName, sNewName, true) == 0)
            {
                return;
            }

            if (String.IsNullOrEmpty(sNewName))
            {
                sNewName = sName + " - copy";
            }

            ScriptSet LookUp = new ScriptSet(GlobalVars);
            sNewName = LookUp.QueryUniqueName(sNewName);

            SetValue("Name", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the first loaded row into a new record and returns the new GUID. It returns an
        /// empty string when there is no row to copy or the new record cannot be created. All
        /// column values are copied, then GUID, Created, Modified and Name are overwritten so the
        /// copy has its own identity and timestamps.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            DataTable TempRecord = Tables[sDbTable];

            if (TempRecord == null)
            {
                return "";
            }

            if (TempRecord.Rows.Count == 0)
            {
                return "";
            }

            ////// make sure the name is unique /////

            ScriptSet LookUp = new ScriptSet(GlobalVars);
            sNewName = LookUp.QueryUniqueName(sNewName);

            ////// create a new ScriptSet ////

            ScriptSet NewScript = new ScriptSet(GlobalVars);
            // CreateRecord gives the new row its GUID; the row copy below overwrites it, so the
            // GUID is written back afterwards.
            string sGuid = NewScript.CreateRecord();
            DataTable NewRecord = NewScript.Tables[NewScript.sDbTable];
            if (NewRecord == null || NewRecord.Rows.Count == 0)
            {
                return "";
            }

            DateTime DateNow = DateTime.Now;
            // Both timestamps are stored as local date-and-time text.
            string sNow = DateNow.ToShortDateString() + " " + DateNow.ToLongTimeString();

            ////// Create a new Name ////
            sNewName = new BaseDataSet(GlobalVars).QueryUniqueName(sNewName, sGuid, sDbTable);

            // Assigning ItemArray copies every column at once and needs both rows to have the same
            // columns in the same order.
            NewRecord.Rows[0].ItemArray = TempRecord.Rows[0].ItemArray;
            NewRecord.Rows[0]["GUID"] = sGuid;
            NewRecord.Rows[0]["Created"] = sNow;
            NewRecord.Rows[0]["Modified"] = sNow;
            NewScript.SetValue("Name", sNewName);

            NewScript.Update();

            return NewScript.GetGUID();
        }

        /// <summary>
        /// Copies ids from the record a script runs against into the sScriptTemp fields. It picks
        /// by runtime type in the order TaskSet, ProjectTaskSet, ProjectSet, and any other set
        /// leaves the fields as they were.
        /// </summary>
        public void SetupScriptFromRecordset(BaseDataSet RecordSet)
        {
            if (RecordSet == null)
            {
                return;
            }

            if (RecordSet != null && RecordSet is TaskSet)
            {
                SetupScriptFromTimelog(RecordSet as TaskSet);
            }
            else if (RecordSet != null && RecordSet is ProjectTaskSet)
            {
                SetupScriptFromProjectTask(RecordSet as ProjectTaskSet);
            }
            else if (RecordSet != null && RecordSet is ProjectSet)
            {
                SetupScriptFromProject(RecordSet as ProjectSet);
            }
        }

        /// <summary>
        /// A TaskSet record is treated as a time log: its own GUID becomes the time log id, and the
        /// user, task, project, subproject, category and client ids come from its columns. A set
        /// with no current row changes nothing.
        /// </summary>
        public void SetupScriptFromTimelog(TaskSet Timelog)
        {
            if (Timelog == null)
            {
                return;
            }
            if (!Timelog.HasRecord())
            {
                return;
            }

            sScriptTempTimelogId = Timelog.GetGUID();
            sScriptTempUserId = Timelog.GetUserId();
            sScriptTempTaskId = Timelog.GetProjectTaskId();
            sScriptTempProjectId = Timelog.GetProjectId();
            sScriptTempSubprojectId = Timelog.GetSubprojectId();
            sScriptTempCategoryId = Timelog.GetCategoryId();
            sScriptTempClientId = Timelog.GetClientId();
        }

        /// <summary>
        /// Only the first assigned user becomes the user id; with no assigned users, the earlier
        /// user id stays.
        /// </summary>
        public void SetupScriptFromProjectTask(ProjectTaskSet ProjectTaskSet)
        {
            if (ProjectTaskSet == null)
            {
                return;
            }
            if (!ProjectTaskSet.HasRecord())
            {
                return;
            }

            List<string> AssignedUsersIds = new List<string>();
            ProjectTaskSet.GetAssignedUsersAsActualUsers(out AssignedUsersIds);
            if (AssignedUsersIds.Count > 0)
            {
                sScriptTempUserId = AssignedUsersIds[0];
            }
            sScriptTempTaskId = ProjectTaskSet.GetGUID();
            sScriptTempProjectId = ProjectTaskSet.GetProjectId();
            sScriptTempSubprojectId = ProjectTaskSet.GetSubprojectId();
            sScriptTempCategoryId = ProjectTaskSet.GetCategoryId();
            sScriptTempClientId = ProjectTaskSet.GetClientId();
        }

        /// <summary>
        /// A project fills only the project and client ids; the other fields keep their earlier
        /// values.
        /// </summary>
        public void SetupScriptFromProject(ProjectSet ProjectSet)
        {
            if (ProjectSet == null)
            {
                return;
            }
            if (!ProjectSet.HasRecord())
            {
                return;
            }

            sScriptTempProjectId = ProjectSet.GetGUID();
            sScriptTempClientId = ProjectSet.GetClientId();
        }

        /// <summary>
        /// Copies ids from barcode scan results keyed by names such as UserId and TaskId. Only keys
        /// that are present overwrite, so a set of scans without TaskId keeps the earlier task id.
        /// </summary>
        public void SetScriptTempVarsFromScanDictionary(Dictionary<string, string> ScansDictionary)
        {
            if (ScansDictionary == null)
            {
                return;
            }

            string sValue = "";
            if (ScansDictionary.TryGetValue("UserId", out sValue))
            {
                sScriptTempUserId = sValue;
            }
            if (ScansDictionary.TryGetValue("ProjectId", out sValue))
            {
                sScriptTempProjectId = sValue;
            }
            if (ScansDictionary.TryGetValue("SubprojectId", out sValue))
            {
                sScriptTempSubprojectId = sValue;
            }
            if (ScansDictionary.TryGetValue("TaskId", out sValue))
            {
                sScriptTempTaskId = sValue;
            }
            if (ScansDictionary.TryGetValue("TimelogId", out sValue))
            {
                sScriptTempTimelogId = sValue;
            }
            if (ScansDictionary.TryGetValue("ClientId", out sValue))
            {
                sScriptTempClientId = sValue;
            }
            if (ScansDictionary.TryGetValue("CategoryId", out sValue))
            {
                sScriptTempCategoryId = sValue;
            }
            if (ScansDictionary.TryGetValue("InventoryId", out sValue))
            {
                sScriptTempInventoryId = sValue;
            }
        }

        /// <summary>
        /// Builds the right-click menu for one script: a submenu with properties, new, rename,
        /// delete, duplicate and run, where rename, delete and duplicate carry the prompt shown
        /// before PerformMenuItem acts. The Admin submenu appears only when the selected record set
        /// is the Scripts table itself, compared without regard to case. The base class items
        /// follow after a separator.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> Items = new List<MenuCmdItem>();
            if (!HasRecord())
            {
                return Items;
            }

            bool bIsScriptSelected = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "scripts");

            MenuCmdItem OptionsItem = new MenuCmdItem("Script: " + GetName(), Images.RECORD_SCRIPT_ENABLED);
            OptionsItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, (BaseDataSet)this));
            OptionsItem.Items.Add(new MenuCmdItem("New script", Images.ADD, this, typeof(ScriptSet)));
            OptionsItem.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename Script", "Enter a new name to proceed.", GetName())));
            OptionsItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Script", "Are you sure you want to delete the script?\r\n    " + GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?")));
            OptionsItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate Script", "Are you sure you want to duplicate this script?\r\nEnter a new name to proceed.", GetName() + " - Copy")));
            OptionsItem.Items.Add(new MenuCmdItem("-", ""));
            OptionsItem.Items.Add(new MenuCmdItem("Run script", Images.WORKING, this, this));
            Items.Add(OptionsItem);

            if (bIsScriptSelected)
            {
                MenuCmdItem CloudItem = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
                CloudItem.Items.Add(new MenuCmdItem("Scheduled Scripts",  Images.RECORD_SCRIPT_ENABLED,  this, "ShowScheduledScripts"));
                CloudItem.Items.Add(new MenuCmdItem("Scheduled Imports",  Images.IMPORT,  this, "ShowScheduledImports"));
                CloudItem.Items.Add(new MenuCmdItem("Scheduled Exports",  Images.EXPORT,  this, "ShowScheduledExports"));
                CloudItem.Items.Add(new MenuCmdItem("Scheduled Reports",  Images.REPORT,  this, "ShowScheduledReports"));
                CloudItem.Items.Add(new MenuCmdItem("Api Connections",    Images.EXPORT,  this, "ShowApiConnections"));
                Items.Add(CloudItem);
            }

            List<MenuCmdItem> BaseMenuItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (BaseMenuItems != null && BaseMenuItems.Count > 0)
            {
                Items.Add(new MenuCmdItem("-", ""));
                Items.AddRange(BaseMenuItems);
            }

            return Items;
        }

        /// <summary>
        /// Offered when no record is selected: the only command is creating a new script.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> Items = new List<MenuCmdItem>();

            Items.Add(new MenuCmdItem("New script", Images.ADD, this, typeof(ScriptSet)));

            return Items;
        }

        /// <summary>
        /// Handles the script menu commands and passes all others to the base class. sNewRecordId
        /// starts as this record's GUID, and only Duplicate changes it, to the copy's GUID.
        /// Duplicate and Rename use the prompt text when one was entered. Otherwise they fall back
        /// to the current name, which makes Rename do nothing and makes Duplicate copy under the
        /// unique form of the same name.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId           = GetGUID();
            string sGuid           = GetGUID();
            string sName           = GetName();

            switch (sMenuText)
            {
                case "Duplicate":
                    {
                        if (MenuCmdItem != null && MenuCmdItem.Prompt != null &&
                            MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        {
                            sName = MenuCmdItem.Prompt.sValue;
                        }

                        sNewRecordId = Duplicate(sName);
                        break;
                    }
                case "Rename":
                    {
                        if (MenuCmdItem != null && MenuCmdItem.Prompt != null &&
                            MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        {
                            sName = MenuCmdItem.Prompt.sValue;
                        }

                        RenameAndUpdate(sName);
                        break;
                    }
                case "Run script":
                    {
                        // The script passes itself as the record, so none of the SetupScriptFrom
                        // methods apply. SQL FIELDVALUE tags therefore resolve against this
                        // script's own properties, such as Name.
                        string sResult = Run(this);
                        if (string.IsNullOrEmpty(sResult))
                        {
                            sResult = "Success";
                        }
                        // Any errors replace the result entirely, joined by blank lines, and are
                        // then cleared so the next run starts empty. With no errors and no result
                        // text, the user sees Success.
                        if (Errors.Count > 0)
                        {
                            sResult = "";
                            foreach (string sError in Errors)
                            {
                                if (!string.IsNullOrEmpty(sResult))
                                {
                                    sResult += "\r\n\r\n";
                                }

                                sResult += sError;
                            }
                        }
                        Errors.Clear();

                        MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Script", sResult);
                        break;
                    }
                default:
                    {
                        base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                        break;
                    }
            }
        }

        /// <summary>
        /// The script grid sorts by name in ascending order by default.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "Scripts.[Name]";
            Columns.bSortAscending = true;
            sDbNameColumn = "Name";
            return Columns;
        }

        /// <summary>
        /// Sorting by the Assign to users column is turned off.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

            GridColumn AssignProperty = FindGridColumnByDbName(AllGridColumns, "Assign_Property");
            if (AssignProperty != null)
            {
                AssignProperty.bCanSortBy = false;
            }
            
            return AllGridColumns;
        }

        /// <summary>
        /// The default view adds the name, script text and active columns to what the base class
        /// picks.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Scripts.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Script_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Active_Property");
           
            return DefaultGridColumns;
        }

        /// <summary>
        /// Adds a Scripts.Folder column to the loaded table once, after the base group columns,
        /// matching the Scripts.Folder item that AddToGridColumnSelectClause adds to the query.
        /// With no loaded table, neither the base columns nor this column are added.
        /// </summary>
        public override void AddSpecialGroupColumns()
        {
            DataTable table = Tables[sDbTable];
            if (table == null)
            {
                return;
            }

            base.AddSpecialGroupColumns();

            if (table.Columns["Scripts.Folder"] == null)
            {
                DataColumn column = table.Columns.Add("Scripts.Folder");
            }
        }

        /// <summary>
        /// For scripts, the summary rows are the folder hierarchy built by
        /// RebuildRecordHierarchyByFolder, in place of the base class rows.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            RebuildRecordHierarchyByFolder();
        }

        /// <summary>
        /// The folder column is always hidden, and Name is hidden as well when neither grouping nor
        /// totals at top is on.
        /// </summary>
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("Scripts.Folder");

            if (!bGroupRecords && !bTotalsAtTop)
            {
                HiddenColumns.Add("Name");
            }
        }

        /// <summary>
        /// Hides both the grid's Scripts.Folder column and the plain Folder column.
        /// </summary>
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            Attributes.HiddenColumns.Add("Scripts.Folder");
            Attributes.HiddenColumns.Add("Folder");
            return Attributes;
        }

        /// <summary>
        /// Appends Scripts.Folder to the grid's select list on a new line; the leading comma
        /// expects at least one column before it.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n    Scripts.Folder";
        }

        /// <summary>
        /// The constructor sets sImageName to RECORD_SCRIPT_ENABLED, so both branches give that
        /// image unless sImageName is changed.
        /// </summary>
        public override string GetImageNameByActiveStatus(bool bActive)
        {
            if (bActive) return sImageName;
            else         return Images.RECORD_SCRIPT_ENABLED;
        }

        /// <summary>
        /// Reads one scan requirement by its 1-based bit number. Bit 7 comes from the
        /// RequireTimerForScan column; every other bit is a character of the RuleRequireBits text,
        /// where '1' means on. For "10100", bits 1 and 3 are on, bit 2 is off, and bit 6 lies past
        /// the end and counts as off. A missing column or empty text means off.
        /// </summary>
        private bool GetRuleRequireBit(int nBit)
        {
            if (nBit == 7)
            {
                if (!HasColumn("RequireTimerForScan"))
                {
                    return false;
                }
                return GetValueAsBool("RequireTimerForScan");
            }
            if (!HasColumn("RuleRequireBits"))
            {
                return false;
            }
            string RuleString = GetValue("RuleRequireBits");
            if (string.IsNullOrEmpty(RuleString))
            {
                return false;
            }
            // Converts the 1-based bit number to a 0-based index into the string.
            nBit--;
            if (nBit > (RuleString.Length - 1))
            {
                return false;
            }
            return RuleString[nBit] == '1';
        }

        /// <summary>
        /// Writes one requirement bit. Bit 7 also sets the RequireTimerForScan column and is then
        /// written into RuleRequireBits like every other bit. The string is padded with '0' up to
        /// the bit: setting bit 5 on in "10" pads it to "10000" and yields "10001". Turning off a
        /// bit past the end changes nothing.
        /// </summary>
        private void SetRuleRequireBit(int nBit, bool bOn)
        {
            if (nBit == 7 && HasColumn("RequireTimerForScan"))
            {
                SetValue("RequireTimerForScan", bOn);
            }
            if (!HasColumn("RuleRequireBits"))
            {
                return;
            }
            string RuleString = GetValue("RuleRequireBits");
            string bitChar = bOn ? "1" : "0";
            nBit--;
            if (nBit > (RuleString.Length - 1) && !bOn)
            {
                return;
            }
            for (int i = RuleString.Length; i <= nBit; i++)
            {
                RuleString += "0";
            }
            // Rebuilds the string with one character swapped: the part before the index, then the
            // new digit, then the rest after it.
            RuleString = RuleString.Substring(0, nBit) + bitChar + RuleString.Substring(nBit + 1, RuleString.Length - nBit - 1);
            SetValue("RuleRequireBits", RuleString);
        }

        /// <summary>
        /// Lists the scan requirements in display order with their bit numbers and current checked
        /// state. The screen order differs from the bit order, with bit 5 shown before bit 3.
        /// </summary>
        public List<TreeListItem> GetRuleRequireFlagsItemList()
        {
            List<TreeListItem> Items = new List<TreeListItem>();
            AddRuleRequireFlagItem(Items, "Require User scan", 1);
            AddRuleRequireFlagItem(Items, "Require Project scan", 2);
            AddRuleRequireFlagItem(Items, "Require Subproject scan", 5);
            AddRuleRequireFlagItem(Items, "Require Project Task scan", 3);
            AddRuleRequireFlagItem(Items, "Require Inventory scan", 6);
            AddRuleRequireFlagItem(Items, "Require running timer", 7);
            AddRuleRequireFlagItem(Items, "Require timer not running", 8);
            return Items;
        }

        private void AddRuleRequireFlagItem(List<TreeListItem> Items, string sName, int nBit)
        {
            TreeListItem Item = new TreeListItem(sName, nBit);
            Item.Checked = GetRuleRequireBit(nBit);
            Items.Add(Item);
        }

        /// <summary>
        /// Wraps the requirement list for the property grid with a count summary such as "1
        /// Requirement" or "3 Requirements".
        /// </summary>
        public CheckListProperty GetRequireScansCheckList()
        {
            List<TreeListItem> Items = GetRuleRequireFlagsItemList();
            int nCount = 0;
            foreach (TreeListItem Item in Items)
            {
                if (Item.Checked)
                {
                    nCount++;
                }
            }
            string sRequirements = nCount.ToString() + " Requirement" + (nCount != 1 ? "s" : "");
            return new CheckListProperty("Require scans before this script runs", sRequirements, Items);
        }

        /// <summary>
        /// Accepts the grid's check list, a plain item list, or text such as "CSV_VALUE:1,7". Text
        /// is parsed into a fresh list with every item unchecked, and items whose value matches an
        /// entry are then checked, so "CSV_VALUE:1,7" turns bits 1 and 7 on and the other listed
        /// bits off. Every listed item is written back, checked or not; an empty or unrecognized
        /// input changes nothing.
        /// </summary>
        public void SetRequireScansCheckList(object obj)
        {
            bool bSetCSV = false;
            if (obj is string)
            {
                // The prefix is removed wherever it appears, and the flag marks the value as CSV
                // text from here on.
                obj   = ((string)obj).Replace("CSV_VALUE:", "");
                bSetCSV = true;
            }

            List<TreeListItem> TreeItems = null;
            if (obj is CheckListProperty)
            {
                TreeItems = ((CheckListProperty)obj).Items;
            }
            else if (obj is List<TreeListItem>)
            {
                TreeItems = obj as List<TreeListItem>;
            }
            else if (bSetCSV)
            {
                TreeItems = GetRuleRequireFlagsItemList();
                TreeListItem.UncheckAllItems(TreeItems);
                string[] TreeValues = ((string)obj).Split(',');
                foreach (string sValue in TreeValues)
                {
                    TreeListItem SelectedTreeItem = TreeListItem.FindItemByValue(TreeItems, sValue);
                    if (SelectedTreeItem != null)
                    {
                        SelectedTreeItem.Checked = true;
                    }
                }
            }

            if (TreeItems == null || TreeItems.Count == 0)
            {
                return;
            }
            foreach (TreeListItem Tli in TreeItems)
            {
                SetRuleRequireBit(Tli.IntValue, Tli.Checked);
            }
        }

        /// <summary>
        /// Checks the requirements in a fixed order and stops at the first one not met, returning
        /// false with a message; true means every requirement that is set is satisfied. Bits 7 and
        /// 8 both need a scanned user, then ask TaskSet whether that user has a running timer,
        /// wanting yes for bit 7 and no for bit 8.
        /// </summary>
        public bool CheckRequiredScans(Dictionary<string, string> ScansDictionary, out string sError)
        {
            sError = "";

            if (GetRuleRequireBit(1))
            {
                if (!ScansDictionary.ContainsKey("UserId"))
                {
                    sError = "Please scan username first";
                    return false;
                }
            }
            if (GetRuleRequireBit(2))
            {
                if (!ScansDictionary.ContainsKey("ProjectId"))
                {
                    sError = "Please scan project first";
                    return false;
                }
            }
            if (GetRuleRequireBit(5))
            {
                if (!ScansDictionary.ContainsKey("SubprojectId"))
                {
                    sError = "Please scan subproject first";
                    return false;
                }
            }
            if (GetRuleRequireBit(3))
            {
                if (!ScansDictionary.ContainsKey("TaskId"))
                {
                    sError = "Please scan project task first";
                    return false;
                }
            }
            if (GetRuleRequireBit(6))
            {
                if (!ScansDictionary.ContainsKey("InventoryId"))
                {
                    sError = "Please scan an inventory item first";
                    return false;
                }
            }
            if (GetRuleRequireBit(7))
            {
                if (!ScansDictionary.ContainsKey("UserId"))
                {
                    sError = "Please scan username first";
                    return false;
                }
                string sUserId = ScansDictionary["UserId"];
                if (!new TaskSet(GlobalVars).IsTimerRunning(sUserId))
                {
                    sError = "A running timer is required first";
                    return false;
                }
            }
            if (GetRuleRequireBit(8))
            {
                if (!ScansDictionary.ContainsKey("UserId"))
                {
                    sError = "Please scan username first";
                    return false;
                }
                string sUserId = ScansDictionary["UserId"];
                if (new TaskSet(GlobalVars).IsTimerRunning(sUserId))
                {
                    sError = "A running timer must not already be active";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps the grid's virtual property names to values: Active as a bool, the type as a
        /// TreeListItem for the drop-down, the script as a multiline text editor bound to the
        /// Script column, and the scan requirements as a check list. Other names go to the base
        /// class.
        /// </summary>
        public override System.Object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "Active_Property":
                    return GetActive();
                case "ScriptType_Property":
                    return new TreeListItem(GetScriptTypeAsText(), GetValue("ScriptType"));
                case "Script_Property":
                    return new MultilineDialogRecordsetTextProperty(this, "Script");
                case "RequireScans_Property":
                    return GetRequireScansCheckList();
            }
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        /// <summary>
        /// Routes edits of the same virtual properties to their setters and returns; everything
        /// else falls through to the base class.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Active_Property":
                    SetActive(obj);
                    return;
                case "ScriptType_Property":
                    SetScriptType(obj);
                    return;
                case "Script_Property":
                    SetScript(obj);
                    return;
                case "RequireScans_Property":
                    SetRequireScansCheckList(obj);
                    return;
                default:
                    break;
            }
            base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
        }

        /// <summary>
        /// Only the script type has a list of choices of its own here.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "ScriptType_Property":
			        return GetScriptTypeChoices();
            }

            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Describes the editor's properties, each as a display name, then the column or virtual
        /// property it reads, then its category, help text and position. Categories sort by their
        /// enum value, and PropertyOrder sets the position within a category. History is shown
        /// read-only.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

            ////// Details Section ///////
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name",        "[Name]",           new Attribute[] { new CategorySorterAttribute("Name and Description", (int)EPropertyCategory.NameAndDescription, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("Name"),                                       new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(1)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Code",        "Code",             new Attribute[] { new CategorySorterAttribute("Name and Description", (int)EPropertyCategory.NameAndDescription, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("Optionally scan this code instead of the name"),                       new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(2)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description",      new Attribute[] { new CategorySorterAttribute("Name and Description", (int)EPropertyCategory.NameAndDescription, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("What does this script do for you"),                               new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(3)}));
            // Active shows a Yes/No converter over the bool value from Active_Property.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Active",      "Active_Property",  new Attribute[] { new CategorySorterAttribute("Name and Description", (int)EPropertyCategory.NameAndDescription, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("Is the script active"), new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(4), new ColumnValueTypeAttribute(typeof(bool)),  new System.ComponentModel.TypeConverterAttribute(typeof(YesNoConverter))}));
            // Assign_Property has no case in SetPropertyObjectValue here, so edits to it go to the
            // base class.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property",  new Attribute[] { new CategorySorterAttribute("Name and Description", (int)EPropertyCategory.NameAndDescription, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("Which users can see and use this item"), new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(10)}));
            
            ////// Script Section //////
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Type", "ScriptType_Property", new Attribute[] { new CategorySorterAttribute("Script", (int)EPropertyCategory.ExtraA, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("What type of script is this"),
                                                                    new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(1)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Script", "Script_Property", new Attribute[] { new CategorySorterAttribute("Script", (int)EPropertyCategory.ExtraA, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("The actual script to run"),
                                                                    new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(2)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Require scans", "RequireScans_Property", new Attribute[] { new CategorySorterAttribute("Extras", (int)EPropertyCategory.ExtraB, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("Select which scans (and timer state) must already be present before this script can run when scanned"),
                                                                    new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(1)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Folder",  "Folder_Property", new Attribute[] { new CategorySorterAttribute("Extras", (int)EPropertyCategory.ExtraB, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("Organize by folder"),       new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(2)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "History", "ScriptHistory", new Attribute[] { new CategorySorterAttribute("Extras", (int)EPropertyCategory.ExtraB, (int)EPropertyCategory.Base), new System.ComponentModel.DescriptionAttribute("History of activity"), new System.ComponentModel.BrowsableAttribute(true), new PropertyOrderAttribute(3), new System.ComponentModel.ReadOnlyAttribute(true)}));

            return PropertyDescriptors;
        }
    }
}
