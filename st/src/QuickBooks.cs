/*
 * Writes the active grid's time logs or expenses to a QuickBooks IIF file at a path the caller
 * gives. Each export checks that the active dock content is a recordset form whose recordset has
 * the matching type, asks that recordset to build the IIF text, writes it and reports success. Any
 * other content gets a notice and nothing is written. Time logs also need a company name and
 * number, read from the registry or, failing that, asked for in a dialog.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;

namespace st
{
    public class QuickBooksIIF
    {
        public void ExportTimelogsToIif(DataGridView DataGridView, DataTable GridDataTable, string sPathname)
        {
            string sCompanyName = Globals.GetRegKey("FenmeNex\\QuickBooks", "Company name");
            string sCompanyNum = Globals.GetRegKey("FenmeNex\\QuickBooks", "Company number");
            // Both values must be present. If either is empty the user is asked for both, and
            // cancelling the dialog ends the export before any file is touched.
            if (String.IsNullOrEmpty(sCompanyName) || String.IsNullOrEmpty(sCompanyNum))
            {
                if (!QuickBooksIIF.GetCompanyNameAndNumber(out sCompanyName, out sCompanyNum))
                {
                    return;
                }
            }

            // The as-casts give null for any other kind of view, so control drops to the notice at
            // the end instead of throwing.
            FormRecordsetDockContent frdc = Form1.MainForm.ActiveDockContent as FormRecordsetDockContent;
            if (frdc != null)
            {
                cysafen.TaskSet ts = frdc.Recordset as cysafen.TaskSet;
                if (ts != null)
                {
                    string sResult = "";
                    string sData = ts.BuildQuickBooksIifData(sCompanyName, sCompanyNum, true, out sResult);

                    // WriteAllText creates the file, or replaces an existing one in full.
                    File.WriteAllText(sPathname, sData);

                    System.Windows.Forms.MessageBox.Show("Success!\r\n\r\nOpen QuickBooks and choose File, Utilities, Import, Timer Activities to import this data.\r\n\r\nFile location:\r\n" + sPathname, "QuickBooks Export");
                    return;
                }
            }

            AutoClosingMessageBox.Show("This content cannot be exported to QuickBooks.\r\n\r\nChoose either time logs or expenses.",
                    "Export", 8000, MessageBoxButtons.OK, DialogResult.None);
        }

        public void ExportExpensesToIif(DataGridView DataGridView, DataTable GridDataTable, string sPathname)
        {
            FormRecordsetDockContent frdc = Form1.MainForm.ActiveDockContent as FormRecordsetDockContent;
            if (frdc != null)
            {
                cysafen.ExpenseSet es = frdc.Recordset as cysafen.ExpenseSet;
                if (es != null)
                {
                    string sResult = "";
                    // Unlike the time-log build, the expense build takes no company details.
                    string sData = es.BuildQuickBooksIifData(true, out sResult);

                    File.WriteAllText(sPathname, sData);
                    System.Windows.Forms.MessageBox.Show("Success!\r\n\r\nOpen QuickBooks and choose File, Utilities, Import, IIF Files to import this data.\r\n\r\nFile location:\r\n" + sPathname, "QuickBooks Export");
                    return;
                }
            }

            AutoClosingMessageBox.Show("This content cannot be exported to QuickBooks.\r\n\r\nChoose either time logs or expenses.",
                    "QuickBooks Export", 8000, MessageBoxButtons.OK, DialogResult.None);
        }

        public static bool GetCompanyNameAndNumber(out string sCompanyName, out string sCompanyNum)
        {
            // Out parameters must be assigned on every path, so both start empty and stay empty
            // when the dialog is cancelled.
            sCompanyName = "";
            sCompanyNum = "";
            FormQBCompanyName fCompName = new FormQBCompanyName();
            if (fCompName.ShowDialog() == DialogResult.OK)
            {
                sCompanyName = fCompName.CompanyName;
                sCompanyNum = fCompName.sCompanyNum;
                return true;
            }
            return false;
        }
    }
}
