/*
 * Marks sample-data records with a fixed id prefix, builds those ids and SQL predicates from the
 * prefix, and expands a requested scenario list into a fixed install order. SampleDataSet reads
 * and writes one state row in the SampleData table, keyed by STATE_ID, through positional OleDb
 * commands. ReadState turns that row into a SampleDataState, whose DaysLeft and IsExpired compare
 * ExpiresDate with the local clock. CreateState writes the row with an expiry LIFETIME_DAYS ahead
 * and KeepForever at 0, and SetKeep later sets it to 1 so the expiry checks stop firing.
 * SampleDataResult holds per-kind counts and their sum.
 */
namespace cysafen;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

/// <summary>Fixed GUIDs and helpers shared by every sample-data record.</summary>
public static class SampleData
{
	public const string PREFIX = "SAMPLE-DATA-";
	/// <summary>
	/// Must equal PREFIX.Length ("SAMPLE-DATA-" is 12 characters), because the SQL predicates cut
	/// exactly this many characters with LEFT; change both together.
	/// </summary>
	public const int PREFIX_LENGTH = 12;
	/// <summary>
	/// Starts with PREFIX, so IsSampleId and SqlIsSample also match the state row itself.
	/// </summary>
	public const string STATE_ID = "SAMPLE-DATA-STATE";
	public const string NAME_SUFFIX = " (Sample)";
	public const string FOLDER = "Sample Data";
	public const int LIFETIME_DAYS = 30;
	public const int EDIT_GRACE_MINUTES = 60;

	public const string SCENARIO_TIME = "TIME";
	public const string SCENARIO_GANTT = "GANTT";
	public const string SCENARIO_EXPENSES = "EXPENSES";
	public const string SCENARIO_INVENTORY = "INVENTORY";
	public const string SCENARIO_INVOICES = "INVOICES";

	public const string MODIFIER_SOLO = "SOLO";

	/// <summary>
	/// This order is the canonical install order that NormalizeScenarios copies out. Using
	/// SCENARIO_TIMEOFF before its declaration works because it is a const, fixed at compile time.
	/// </summary>
	public static readonly string[] ALL_SCENARIOS =
	{
		SCENARIO_TIME, SCENARIO_GANTT, SCENARIO_EXPENSES, SCENARIO_INVENTORY, SCENARIO_INVOICES, SCENARIO_TIMEOFF
	};

	public const string WIPE_DETACH = "DETACH";
	public const string WIPE_DELETE = "DELETE";

	public const string SCENARIO_TIMEOFF = "TIMEOFF";

	/// <summary>True when Id starts with the sample-data prefix.</summary>
	public static bool IsSampleId(string sId)
	{
		// Ordinal and case-sensitive, so "sample-data-x" is not a sample id; null or empty gives
		// false.
		return !string.IsNullOrEmpty(sId) && sId.StartsWith(PREFIX, StringComparison.Ordinal);
	}

	/// <summary>Build a fixed id: SAMPLE-DATA-CLIENT-001</summary>
	public static string Id(string sKind, int nIndex)
	{
		// Id("CLIENT", 7) gives "SAMPLE-DATA-CLIENT-007"; an index of 1000 or more simply gets
		// four or more digits.
		return PREFIX + sKind + "-" + nIndex.ToString("000");
	}

	/// <summary>SQL predicate for sample records</summary>
	public static string SqlIsSample(string sColumn)
	{
		// The column text is pasted in as is, so it must be a column expression;
		// SqlIsSample("GUID") gives "LEFT(GUID, 12) = 'SAMPLE-DATA-'".
		return "LEFT(" + sColumn + ", " + PREFIX_LENGTH + ") = '" + PREFIX + "'";
	}

	/// <summary>SQL predicate for records that are not samples</summary>
	public static string SqlIsNotSample(string sColumn)
	{
		// The explicit IS NULL test is needed because comparing NULL with <> yields unknown, which
		// would drop rows with no id from the non-sample set.
		return "(" + sColumn + " IS NULL OR LEFT(" + sColumn + ", " + PREFIX_LENGTH + ")"
			+ " <> '" + PREFIX + "')";
	}

	/// <summary>SQL predicate checking if records are present within a Identifier column</summary>
	public static string SqlContains(string sColumn, Boolean bMsAccess)
	{
		// Both InStr and CHARINDEX return a 1-based position or 0, so this matches the prefix
		// anywhere in the value, not only at its start.
		if (bMsAccess)
			return "InStr(" + sColumn + ", '" + PREFIX + "') > 0";
		else
			return "CHARINDEX('" + PREFIX + "', " + sColumn + ") > 0";
	}

	/// <summary>Short date followed by the long time, in the current culture.</summary>
	public static string FormatDateTime(DateTime Date)
	{
		// The result depends on the current culture, so the same date can give different text on
		// different machines.
		return Date.ToShortDateString() + " " + Date.ToLongTimeString();
	}

	/// <summary>
	/// Expand requested scenarios: invoices need time logs, and
	/// expenses need time logs unless Gantt data is installed.
	/// </summary>
	public static List<string> NormalizeScenarios(IEnumerable<string> Requested)
	{
		HashSet<string> hs = new HashSet<string>();

		if (Requested != null)
			foreach (string sValue in Requested)
			{
				// Blank entries are skipped, and trimming plus upper-casing makes " time" and
				// "TIME" collapse into one entry.
				if (!string.IsNullOrWhiteSpace(sValue))
					hs.Add(sValue.Trim().ToUpperInvariant());
			}

		// The invoice rule runs first, so {INVOICES, EXPENSES} already holds TIME before the
		// expense rule; {EXPENSES, GANTT} gets no TIME, while {EXPENSES} alone becomes {EXPENSES,
		// TIME}.
		if (hs.Contains(SCENARIO_INVOICES))
			hs.Add(SCENARIO_TIME);
		if (hs.Contains(SCENARIO_EXPENSES) && !hs.Contains(SCENARIO_TIME) && !hs.Contains(SCENARIO_GANTT))
			hs.Add(SCENARIO_TIME);

		// Preserve canonical install order.
		List<string> list = new List<string>();
		// Only names in ALL_SCENARIOS are copied, so unknown values are dropped; {"invoices"}
		// returns [TIME, INVOICES].
		foreach (string sAll in ALL_SCENARIOS)
		{
			if (hs.Contains(sAll))
				list.Add(sAll);
		}
		return list;
	}
}

/// <summary>State row for an installed sample-data set.</summary>
public class SampleDataState
{
	public bool bExists = false;
	// true when reading the state row failed
	public bool bUnavailable = false;
	public string sError = "";
	public string sScenarios = "";
	public string sInstalledByUserId = "";
	/// <summary>
	/// Left at DateTime.MinValue (year 1) when unset, which the year-1970 checks below treat as
	/// having no expiry.
	/// </summary>
	public DateTime Installed;
	public DateTime Expires;
	public bool bKeep = false;

	public int DaysLeft()
	{
		// Zero also means missing, kept or no expiry, so callers should use IsExpired rather than
		// a zero count to decide removal.
		if (!bExists || bKeep || Expires.Year < 1970)
			return 0;
		// Partial days round up: 2.1 days left gives 3; a past expiry gives a negative value that
		// Max clamps to 0.
		return Math.Max(0, (int) Math.Ceiling((Expires - DateTime.Now).TotalDays));
	}

	public bool IsExpired()
	{
		// Counts as expired from the exact expiry instant on, not from the next day.
		return bExists && !bKeep && Expires.Year >= 1970 && DateTime.Now >= Expires;
	}
}

/// <summary>Data accessor for the per-install SampleData state table.</summary>
public class SampleDataSet : BaseDataSet
{
	public const string COL_INSTALLEDBY = "InstalledByUserID";
	public const string COL_SCENARIOS = "Scenarios";
	public const string COL_EXPIRES = "ExpiresDate";
	public const string COL_KEEP = "KeepForever";

	public SampleDataSet(GlobalVars gv) : base(gv)
	{
		sDbTable = "SampleData";
		sDbNameColumn = COL_SCENARIOS;
		sDisplayName = "Sample Data";
		sImageName = Images.DATABASE;

		SelectCommand = new OleDbCommand("SELECT * FROM SampleData", Connection);
		SelectCommand.CommandTimeout = 30;
		DataAdapter.SelectCommand = SelectCommand;

		// OleDb parameters are positional, so the order of the Parameters.Add calls must match the
		// ? placeholders exactly, with GUID last for the WHERE clause.
		UpdateCommand = new OleDbCommand(
			"UPDATE SampleData SET Modified = ?, InstalledByUserID = ?, Scenarios = ?,"
			+ " ExpiresDate = ?, KeepForever = ? WHERE (GUID = ?)", Connection);
		UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp,
			8, "Modified"));
		UpdateCommand.Parameters.Add(new OleDbParameter(COL_INSTALLEDBY, OleDbType.VarWChar,
			255, COL_INSTALLEDBY));
		UpdateCommand.Parameters.Add(new OleDbParameter(COL_SCENARIOS, OleDbType.VarWChar,
			255, COL_SCENARIOS));
		UpdateCommand.Parameters.Add(new OleDbParameter(COL_EXPIRES, OleDbType.DBTimeStamp,
			8, COL_EXPIRES));
		UpdateCommand.Parameters.Add(new OleDbParameter(COL_KEEP, OleDbType.Integer,
			4, COL_KEEP));
		UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar,
			255, "GUID"));

		// Same positional rule: seven parameters in column-list order, each filled from the
		// DataRow column named by its source column.
		InsertCommand = new OleDbCommand(
			"INSERT INTO SampleData ([GUID],[Created],[Modified],[InstalledByUserID],"
			+ "[Scenarios],[ExpiresDate],[KeepForever]) VALUES (?,?,?,?,?,?,?)", Connection);
		InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar,
			255, "GUID"));
		InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp,
			8, "Created"));
		InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp,
			8, "Modified"));
		InsertCommand.Parameters.Add(new OleDbParameter(COL_INSTALLEDBY, OleDbType.VarWChar,
			255, COL_INSTALLEDBY));
		InsertCommand.Parameters.Add(new OleDbParameter(COL_SCENARIOS, OleDbType.VarWChar,
			255, COL_SCENARIOS));
		InsertCommand.Parameters.Add(new OleDbParameter(COL_EXPIRES, OleDbType.DBTimeStamp,
			8, COL_EXPIRES));
		InsertCommand.Parameters.Add(new OleDbParameter(COL_KEEP, OleDbType.Integer,
			4, COL_KEEP));

		DeleteCommand = new OleDbCommand("DELETE FROM SampleData WHERE ([GUID] = ?)", Connection);
		DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar,
			255, "GUID"));

		DataAdapter.UpdateCommand = UpdateCommand;
		DataAdapter.InsertCommand = InsertCommand;
		DataAdapter.DeleteCommand = DeleteCommand;
	}

	protected override BaseDataSet CreateInstance()
	{
		return new SampleDataSet(GlobalVars);
	}

	public override void InitRowEnd(ref DataRow NewRow)
	{
		NewRow[COL_KEEP] = "0";
	}

	public static SampleDataState ReadState(GlobalVars gv)
	{
		SampleDataState sds = new SampleDataState();
		try
		{
			SampleDataSet ds = new SampleDataSet(gv);
			// Any count other than exactly one row, zero or duplicates, returns the default state
			// with bExists false.
			if (ds.QueryById(SampleData.STATE_ID) != 1)
				return sds;
			sds.bExists = true;
			sds.Installed = ds.GetValueAsDateTime("Created");
			sds.Expires = ds.GetValueAsDateTime(COL_EXPIRES);
			sds.bKeep = ds.GetValueAsBool(COL_KEEP);
			sds.sScenarios = ds.GetValue(COL_SCENARIOS);
			sds.sInstalledByUserId = ds.GetValue(COL_INSTALLEDBY);
		}
		catch (Exception ex)
		{
			// Reading failed; reported apart from a missing row.
			sds.bUnavailable = true;
			// If the failure happens after bExists was set, both bExists and bUnavailable are
			// true.
			sds.sError = ex.Message;
		}
		return sds;
	}

	public static void CreateState(GlobalVars gv, List<string> Scenarios)
	{
		SampleDataSet ds = new SampleDataSet(gv);
		ds.CreateRecord();
		ds.SetValue("GUID", SampleData.STATE_ID);
		ds.SetValue(COL_INSTALLEDBY, gv.UserLogin.sUserId);
		// Stored as one comma-joined string; an empty list stores an empty string.
		ds.SetValue(COL_SCENARIOS, string.Join(",", Scenarios));
		// The expiry is local time plus 30 days, written as culture-formatted text rather than as
		// a DateTime.
		ds.SetValue(COL_EXPIRES, SampleData.FormatDateTime(DateTime.Now.AddDays(SampleData.LIFETIME_DAYS)));
		ds.SetValue(COL_KEEP, "0");
		// Unlike ReadState, nothing here catches exceptions, so a failed write reaches the caller.
		ds.Update();
	}

	/// <summary>Turn off auto-removal; the install becomes ordinary data.</summary>
	public static bool SetKeep(GlobalVars gv)
	{
		SampleDataSet ds = new SampleDataSet(gv);
		// Returns false when there is not exactly one state row, so the caller can tell that
		// nothing was changed.
		if (ds.QueryById(SampleData.STATE_ID) != 1)
			return false;
		// Once this is saved, DaysLeft returns 0 and IsExpired returns false for this install.
		ds.SetValue(COL_KEEP, "1");
		ds.Update();
		return true;
	}
}

/// <summary>Per-kind counts returned by the install routine.</summary>
public class SampleDataResult
{
	public bool bSuccess = false;
	public int nClients = 0;
	public int nCategories = 0;
	public int nExpenseTypes = 0;
	public int nProjects = 0;
	public int nSubprojects = 0;
	public int nProjectTasks = 0;
	public int nTimeLogs = 0;
	public int nExpenses = 0;
	public int nInventoryItems = 0;
	public int nBomItems = 0;
	public int nInvoices = 0;
	public int nDockLayouts = 0;
	public int nTimeOffReasons = 0;
	public int nTimeOff = 0;
	public string sError = "";
	public List<string> Scenarios = new List<string>();

	public int Total()
	{
		// Sums the fourteen count fields only; bSuccess, sError and Scenarios do not affect the
		// total.
		return nClients + nCategories + nExpenseTypes + nProjects + nSubprojects
			+ nProjectTasks + nTimeLogs + nExpenses + nInventoryItems + nBomItems
			+ nInvoices + nDockLayouts + nTimeOffReasons + nTimeOff;
	}
}
