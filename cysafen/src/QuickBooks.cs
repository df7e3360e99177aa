/*
 * Exports a time-log or expense recordset as IIF text encoded to bytes. Export chooses the path by
 * the recordset's runtime type, and each path returns the text from that recordset's own
 * BuildQuickBooksIifData as ASCII bytes. Every path sets all three out values, and failures are
 * reported through sExportError and a false return rather than by throwing.
 */
namespace cysafen
{
    public class QuickBooks
    {
        // -------
        public GlobalVars GlobalVars;

        // ------------------
        public QuickBooks(GlobalVars gv)
        {
            if (gv == null)
            {
                throw new System.Exception("QuickBooks ctor GlobalVars is null");
            }

            this.GlobalVars = gv;
        }

        // -----------------------
        public bool Export(BaseDataSet Recordset, string sCompanyName, string sCompanyNum, out byte[] ExportData, out string sExportResults, out string sExportError)
        {
            // TaskSet is tested first, so a recordset that is both a TaskSet and an ExpenseSet
            // would be exported as time logs.
            if (Recordset is TaskSet)
            {
                return this.ExportTimelogs(Recordset, sCompanyName, sCompanyNum, out ExportData, out sExportResults, out sExportError);
            }
            else
            if (Recordset is ExpenseSet)
            {
                return this.ExportExpenses(Recordset, sCompanyName, sCompanyNum, out ExportData, out sExportResults, out sExportError);
            }
            else
            {
                // A null or unsupported recordset returns false, with the same message in both
                // sExportResults and sExportError.
                sExportError = "";
                ExportData = new byte[0];

                string sTypeName = "";
                if (Recordset != null)
                {
                    sTypeName = Recordset.GetType().ToString();
                }
                sExportResults = "Cannot be exported to QuickBooks: " + sTypeName + "\r\n\r\nChoose Time Logs or Expenses.";
                sExportError = sExportResults;
            }

            return false;
        }

        public bool ExportTimelogs(BaseDataSet Recordset, string sCompanyName, string sCompanyNum, out byte[] ExportData, out string sExportResults, out string sExportError)
        {
            sExportError = "";
            // The out values are set before the try, so every return path and the catch hand back
            // defined values.
            ExportData = new byte[0];
            sExportResults = "";

            try
            {
                if (Recordset == null)
                {
                    sExportError = "Recordset is null";
                    return false;
                }

                TaskSet TimeLogs = Recordset as TaskSet;
                if (TimeLogs == null)
                {
                    sExportError = "Recordset is not time logs";
                    return false;
                }

                var sText = TimeLogs.BuildQuickBooksIifData(sCompanyName, sCompanyNum, true, out sExportResults);

                // The ASCII encoding replaces any non-ASCII character with "?".
                ExportData = System.Text.Encoding.ASCII.GetBytes(sText);

                return true;
            }
            catch (System.Exception ex)
            {
                // The message and stack trace both go into sExportError, and the method falls
                // through to return false.
                sExportError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool ExportExpenses(BaseDataSet Recordset, string sCompanyName, string sCompanyNum, out byte[] ExportData, out string sExportResults, out string sExportError)
        {
            sExportError = "";
            ExportData = new byte[0];
            sExportResults = "";

            try
            {
                if (Recordset == null)
                {
                    sExportError = "Recordset is null";
                    return false;
                }

                ExpenseSet ExpenseSet = Recordset as ExpenseSet;
                if (ExpenseSet == null)
                {
                    sExportError = "Recordset is not expenses";
                    return false;
                }

                var sText = ExpenseSet.BuildQuickBooksIifData(true, out sExportResults);
                
                // As with time logs, ASCII encoding turns any non-ASCII characters into "?".
                ExportData = System.Text.Encoding.ASCII.GetBytes(sText);

                return true;
            }
            catch (System.Exception ex)
            {
                sExportError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

    }

}
