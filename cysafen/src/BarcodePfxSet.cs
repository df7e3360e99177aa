using System;
using System.Data;
using System.Data.OleDb;



namespace cysafen {
// BarcodePfxSet holds the barcode prefixes used when receiving scans from various scanners....
//
public class BarcodePfxSet : BaseDataSet {

	public BarcodePfxSet(GlobalVars gv) : base(gv)
	{
        sDbTable = "BarcodePfx";

		//SELECT, UPDATE, INSERT, DELETE commands
		SelectCommand = new OleDbCommand("SELECT * FROM BarcodePfx ORDER BY Prefix", Connection);
		SelectCommand.CommandTimeout = 30;
		DataAdapter.SelectCommand = SelectCommand;
	}


    protected override BaseDataSet CreateInstance()
    {
        return new BarcodePfxSet(this.GlobalVars);
    }

    //
    // QueryByPrefix - change the select command to search for a prefix.
    //                 The prefix is passed as a parameter, so any
    //                 wildcard characters in it still apply.
    //                 
    public string QueryByPrefix(string sPrefix)
	{
		String sWhere = "";

        // The prefix is a parameter of LIKE, so wildcards in it still match. For example, "AB%"
        // can match several rows.
        sWhere += "Prefix LIKE ?";

        // Redefine the select command and refill
        //
        SelectCommand = new OleDbCommand("SELECT * FROM BarcodePfx WHERE "+sWhere, Connection);
        SelectCommand.Parameters.Add("Prefix", OleDbType.VarWChar).Value = sPrefix;
		DataAdapter.SelectCommand = SelectCommand;
		Fill();

        // Look at the number of returned rows, will be blank if not found
        //
		int nRecordCount = 0;
		DataTable dt = Tables["BarcodePfx"];
		if (dt != null)
			nRecordCount = dt.Rows.Count;
		
		// A GUID is returned only for exactly one match. No match or several matches give "".
		if (nRecordCount == 1)
		{
			return GetValue("GUID");
		}
		
		return "";

	}


    // SetValuesScanned
    //
    // Remembers whether or not we successfuly scanned the values
    // Adds this value to the table class if needed.
    //
    public void SetValuesScanned(bool bScanned)
    {
        DataTable dt = Tables[sDbTable];

        if (dt == null)
            return;

        // VALUES_SCANNED appears in no database command. It is added on first use and lives only
        // in the loaded table.
        if (dt.Columns["VALUES_SCANNED"] == null)
            dt.Columns.Add("VALUES_SCANNED");

        // The flag is stored as the string "1" or "0".
        SetValue("VALUES_SCANNED", bScanned ? "1" : "0");
    }

    // GetValuesScanned
    //
    // Returns whether or not we successfuly scanned the values
    // Adds this value to the table class if needed.
    public bool GetValuesScanned()
    {
        DataTable dt = Tables[sDbTable];

        if (dt == null)
            return false;

        // The column is added before reading so that GetValue finds it even if no value was ever
        // set.
        if (dt.Columns["VALUES_SCANNED"] == null)
            dt.Columns.Add("VALUES_SCANNED");

        return Globals.StringToBool( GetValue("VALUES_SCANNED") );
    }

    // Set Last Scanned
    //
    // Remembers timestamp of the last successful scan
    // Adds this value to the table class if needed.
    //
    public void SetLastScanned(DateTime DateTime)
    {
        DataTable dt = Tables[sDbTable];

        if (dt == null)
            return;

        if (dt.Columns["LAST_SCANNED"] == null)
            dt.Columns.Add("LAST_SCANNED");

        // The time is written with the current culture. Reading it back with Convert.ToDateTime
        // round-trips only while that culture is unchanged.
        SetValue("LAST_SCANNED", DateTime.ToString() );

    }

    // GetLastScanned
    //
    // returns timestamp of the last successful scan
    // Adds this value to the table class if needed.
    public DateTime GetLastScanned()
    {
        DataTable dt = Tables[sDbTable];

        // With no table or no valid date, this returns the current time. Callers cannot tell
        // "never scanned" from "just scanned".
        if (dt == null)
            return DateTime.Now;

        if (dt.Columns["LAST_SCANNED"] == null)
            dt.Columns.Add("LAST_SCANNED");

        String DtStr = GetValue("LAST_SCANNED");
        if ( Globals.IsValidDate(DtStr) )
        {
            return Convert.ToDateTime( DtStr );
        }

        return DateTime.Now;

    }

    // SetTimerStarted
    //
    // Remembers that time logging was started because of this scan....
    // Used in combination with timeout and autologout to clock out and close 
    // the "scanned" status to prepare for the next scan.
    //
    // Adds these values to the table class of needed
    //
    public void SetTimerStarted(bool bStarted)
    {
        DataTable dt = Tables[sDbTable];

        if (dt == null)
            return;

        if (dt.Columns["TIMER_STARTED"] == null)
            dt.Columns.Add("TIMER_STARTED");

        SetValue("TIMER_STARTED", bStarted ? "1" : "0");
    }
    /// <summary>
    /// This overload records only the start time, in its own column, and leaves the TIMER_STARTED
    /// flag untouched.
    /// </summary>
    public void SetTimerStarted(DateTime DateTime)
    {
        DataTable dt = Tables[sDbTable];

        if (dt == null)
            return;

        if (dt.Columns["TIMER_STARTED_DT"] == null)
            dt.Columns.Add("TIMER_STARTED_DT");

        SetValue("TIMER_STARTED_DT", DateTime.ToString());
    }

    // CompletedTimelog
    //
    // did we run a time activity from this scan
    //
    public bool GetCompletedTimelog()
    {
        return Globals.StringToBool( GetValue("CompletedTimeLog") );
    }


    //
    // CreateExpense
    //
    // do we create an expense on this scan
    //
    public bool GetCreateExpense()
    {
        return Globals.StringToBool(GetValue("CreateExpense"));
    }



}

}
