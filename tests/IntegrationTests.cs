using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using cysafen;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using StScheduler;
using Xunit;

namespace Tests
{
    // The main program's integrations that run without st.exe: a Google Sheets export and import
    // (the program's GoogleSheetsService, over the Sheets stand-in kept in a temporary folder).
    // The CSV and XLSX imports are in GridsTests; the tests needing st.exe are in IntegrationStTests.
    public class IntegrationTests : IDisposable
    {
        private readonly TestDatabase Db = new TestDatabase();
        private readonly string sSheetsDirBefore = Environment.GetEnvironmentVariable("FENMENEX_SHEETS_DIR");

        public IntegrationTests()
        {
            Environment.SetEnvironmentVariable("FENMENEX_SHEETS_DIR", Path.Combine(Db.Dir, "sheets"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FENMENEX_SHEETS_DIR", sSheetsDirBefore);
            Db.Dispose();
        }

        [Fact]
        public void SheetsExportThenImportAddsTheRecords()
        {
            var Table = new DataTable();
            Table.Columns.Add("Company name");
            Table.Columns.Add("Description");
            Table.Rows.Add("Acme", "first");
            Table.Rows.Add("Beta", "second");
            // a grid's columns carry their GridColumn; columns without one are hidden ones, left out
            foreach (DataColumn Col in Table.Columns)
                Col.ExtendedProperties["GridColumn"] = new GridColumn(Db.Gv);
            var Service = new SheetsService(new BaseClientService.Initializer { ApplicationName = "FenmeNex" });

            string sUrl = new GoogleSheetsServiceAccntExporter(Db.Gv).CreateAndPopulateSheet(Service, Table, "Clients", "Clients");
            string sError;
            DataTable Read = new GoogleSheetsServiceAccntImporter(Db.Gv).ReadSheetData(Service, sUrl.Substring(sUrl.LastIndexOf('/') + 1), "Clients", out sError);
            Assert.True(Read != null, sError);

            var Lines = new List<string> { string.Join(",", Read.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) };
            Lines.AddRange(Read.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
            int nImported, nCreated;
            Assert.True(new ImportRecordset(Db.Gv).ImportRecords(typeof(ClientSet).ToString(), Lines, ',', out nImported, out nCreated, out sError), sError);
            Assert.Equal(2, nCreated);

            var Clients = new DataTable();
            using (var Conn = new OleDbConnection(Db.Gv.sSQLConnect))
                new OleDbDataAdapter(new OleDbCommand("SELECT [Company name], Description FROM Clients ORDER BY [Company name]", Conn)).Fill(Clients);
            Assert.Equal(new[] { "Acme first", "Beta second" }, Clients.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
        }
    }
}
