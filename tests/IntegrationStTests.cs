using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using cysafen;
using st;
using Xunit;

namespace Tests
{
    // The main program's exports and its QuickBooks Desktop link (st.exe): these need st.exe built,
    // so this file stays in the tests' "not yet built" list, and Tests.csproj gets a reference to
    // 010_st/st.csproj, once st compiles. The QuickBooks company is the QBFC stand-in's company file
    // in a temporary folder.
    public class IntegrationStTests : IDisposable
    {
        private readonly TestDatabase Db = new TestDatabase();
        private readonly string sQbDirBefore = Environment.GetEnvironmentVariable("FENMENEX_QB_COMPANY_DIR");

        public IntegrationStTests()
        {
            Environment.SetEnvironmentVariable("FENMENEX_QB_COMPANY_DIR", Db.Dir);
            new XDocument(new XElement("QBCompany",
                new XElement("Customer", new XAttribute("Name", "Acme"), new XAttribute("IsActive", "true")),
                new XElement("Customer", new XAttribute("Name", "Old Co"), new XAttribute("IsActive", "false")),
                new XElement("Customer", new XAttribute("Name", "Beta"), new XAttribute("IsActive", "true"))))
                .Save(Path.Combine(Db.Dir, "company.xml"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FENMENEX_QB_COMPANY_DIR", sQbDirBefore);
            Db.Dispose();
        }

        [Fact]
        public void GridExportsWriteFilesThatReadBack()
        {
            var Table = new DataTable();
            Table.Columns.Add(BaseDataSet.COL_NAME);
            Table.Columns.Add("Hours");
            Table.Rows.Add("alpha", "1.5");
            Table.Rows.Add("bravo", "2");
            var Grid = new DataGridView { AllowUserToAddRows = false, BindingContext = new BindingContext(), DataSource = Table };
            var Exporter = new DataGridViewExporter();
            string sError;

            Exporter.ExportToValueSeparatedText(Grid, Table, Path.Combine(Db.Dir, "grid.csv"), ",");
            Assert.Equal(new[] { BaseDataSet.COL_NAME + ",Hours", "alpha,1.5", "bravo,2" }, File.ReadAllLines(Path.Combine(Db.Dir, "grid.csv")));
            Exporter.ExportWithSimpleMsExcel(Grid, Table, Path.Combine(Db.Dir, "grid.xlsx"));
            Assert.Contains("bravo", SimpleXlsxParser.ToPlainText(File.ReadAllBytes(Path.Combine(Db.Dir, "grid.xlsx")), out sError));
            Exporter.ExportWithSimpleMsWord(Grid, Table, Path.Combine(Db.Dir, "grid.docx"));
            Assert.Contains("alpha", SimpleMsWordParser.ToPlainText(File.ReadAllBytes(Path.Combine(Db.Dir, "grid.docx")), out sError));
        }

        [Fact]
        public void QuickBooksCustomerQueryListsTheCompanyFilesActiveCustomers()
        {
            var QB = new QuickBooksFC { ImportType = typeof(ClientSet) };
            QB.SetPropertyObjectValue("Active_Property", true);
            Assert.True(QB.TryStartSession());
            int nCustomers, HResult;
            List<string> Names;
            string sError;
            Assert.True(QB.QueryQbCustomerCount(out nCustomers, out Names, out sError, out HResult), sError);
            QB.TryEndQbSession();
            Assert.Equal(new[] { "Acme", "Beta" }, Names);
        }

        [Fact]
        public void QuickBooksCustomerIsAddedOnceWhenMissing()
        {
            var QB = new QuickBooksFC();
            Assert.True(QB.TryStartSession());
            string sError;
            int HResult;
            Assert.True(QB.CheckAddQuickBooksCustomer("Gamma", out sError, out HResult), sError);
            Assert.True(QB.CheckAddQuickBooksCustomer("Gamma", out sError, out HResult), sError);
            QB.TryEndQbSession();
            Assert.Single(XDocument.Load(Path.Combine(Db.Dir, "company.xml")).Root.Elements("Customer").Where(e => (string)e.Attribute("Name") == "Gamma"));
        }

        [Fact]
        public void QuickBooksWithoutACompanyFileIsReportedUnavailable()
        {
            File.Delete(Path.Combine(Db.Dir, "company.xml"));
            string sError;
            int HResult;
            double dVersion;
            Assert.False(new QuickBooksFC().IsQuickBooksAvailable(out sError, out HResult, out dVersion));
            Assert.Equal(-2147220472, HResult);
        }
    }
}
