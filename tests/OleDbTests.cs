/*
 * Runs T-SQL and Access-style statements through the System.Data.OleDb API against an SQLite file
 * made for each test, and checks the values, CLR types and row counts they return. The constructor
 * opens one connection and builds a Tasks table on it. Dispose closes that connection and removes
 * the folder. The Exec, Scalar and AddTask helpers all send positional "?" parameters over that
 * shared connection. The tests cover typed reads and schema rows, rewritten functions and date
 * literals, concatenation, DataAdapter round trips, and how connection strings and DSN values name
 * the SQLite file.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Xunit;

namespace Tests
{
    // The System.Data.OleDb stand-in (stubs/OleDb, SQLite underneath) with the SQL forms the
    // project sends.
    [Collection("FENMENEX_DB_DIR")]
    public class OleDbTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// folder and database file. The folder is named with a GUID in "N" format, which is 32 hex
        /// digits with no hyphens.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "oledbtests-" + Guid.NewGuid().ToString("N"));
        private readonly OleDbConnection Cn;

        public OleDbTests()
        {
            Directory.CreateDirectory(Dir);
            // The connection string holds only a Data Source path, so t.sqlite is named directly.
            // Open has to come before the DDL below, which runs on this connection.
            Cn = new OleDbConnection("Data Source=" + Path.Combine(Dir, "t.sqlite"));
            Cn.Open();
            // the DDL forms of BaseDataSet.CreateDatabaseTableWithColumns and AddDatabaseColumn
            Exec("CREATE TABLE [dbo].[Tasks] ( [GUID] nvarchar(255), [Created] datetime, [Name] nvarchar(255), [Notes] nvarchar(max), [Duration] integer, [Rate] money, [Billable] bit, [Data] varbinary(max) )");
            // ProjectID is added after the eight columns of CREATE TABLE, which is why the schema
            // checks expect nine rows with ProjectID at index 8.
            Exec("ALTER TABLE [Tasks] ADD  [ProjectID] nvarchar(255)");
        }

        public void Dispose()
        {
            Cn.Dispose();
            // The connection is disposed first so that its file can be removed. Only IOException
            // from the delete is swallowed, so cleanup cannot fail an otherwise passing test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Binds each value to the next "?" in the order given, so every parameter can share the
        /// name "p". Returns the affected row count, which the DELETE and UPDATE asserts compare.
        /// </summary>
        private int Exec(string sSql, params object[] Values)
        {
            var Cmd = new OleDbCommand(sSql, Cn);
            foreach (object v in Values) Cmd.Parameters.AddWithValue("p", v);
            return Cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first column of the first row as object. Asserts such as Assert.Equal(4,
        /// Scalar(...)) compare through object.Equals, so they also pin the CLR type: a long 4
        /// would not equal the int 4.
        /// </summary>
        private object Scalar(string sSql, params object[] Values)
        {
            var Cmd = new OleDbCommand(sSql, Cn);
            foreach (object v in Values) Cmd.Parameters.AddWithValue("p", v);
            return Cmd.ExecuteScalar();
        }

        /// <summary>
        /// Inserts one row with typed parameters. Rate is always 12.5 and Billable is always true,
        /// while Notes, Data and ProjectID stay null. The count assert stops the test at once if
        /// the insert fails.
        /// </summary>
        private void AddTask(string sGuid, string sName, DateTime Created, int nDuration)
        {
            var Cmd = new OleDbCommand("INSERT INTO Tasks ([GUID], [Created], [Name], [Duration], [Rate], [Billable]) VALUES (?, ?, ?, ?, ?, ?)", Cn);
            Cmd.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255)).Value = sGuid;
            Cmd.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8)).Value = Created;
            Cmd.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255)).Value = sName;
            Cmd.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4)).Value = nDuration;
            Cmd.Parameters.Add(new OleDbParameter("Rate", OleDbType.Currency, 8)).Value = 12.5m;
            Cmd.Parameters.Add(new OleDbParameter("Billable", OleDbType.Boolean, 1)).Value = true;
            Assert.Equal(1, Cmd.ExecuteNonQuery());
        }

        [Fact]
        public void WritesAndReadsBackColumnTypesAndSchema()
        {
            AddTask("g1", "Design", new DateTime(2024, 3, 5, 10, 11, 12), 3600);
            // Each column is compared with a boxed value of a set type, so Created must come back
            // as DateTime, Rate as decimal, Billable as bool and Duration as int.
            using (var R = new OleDbCommand("SELECT Created, Rate, Billable, Duration, Name FROM Tasks", Cn).ExecuteReader())
            {
                Assert.True(R.Read());
                Assert.Equal(new DateTime(2024, 3, 5, 10, 11, 12), R[0]);
                Assert.Equal(12.5m, R[1]);
                Assert.Equal(true, R[2]);
                Assert.Equal(3600, R[3]);
                Assert.Equal("Design", R[4]);
            }
            // money keeps fractions in computed columns whatever the first row holds
            Exec("INSERT INTO Tasks (GUID, Rate) VALUES ('g0', 10)");
            var Computed = new DataTable();
            // ORDER BY GUID puts 'g0' (Rate 10) at index 0 and 'g1' (Rate 12.5) at index 1. The
            // fractional value therefore follows a whole number and must still read 12.5.
            new OleDbDataAdapter("SELECT Rate * 1 AS r FROM Tasks ORDER BY GUID", Cn).Fill(Computed);
            Assert.Equal(12.5, Convert.ToDouble(Computed.Rows[1]["r"]));
            // The restrictions follow the OleDb Columns order of catalog, schema, table and
            // column; a null leaves that part unrestricted.
            var Schema = Cn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, "dbo", "Tasks", null });
            Assert.Equal(9, Schema.Rows.Count);
            Assert.Equal("ProjectID", Schema.Rows[8]["COLUMN_NAME"]);
            // An unknown table gives an empty schema table here, while a query on it throws an
            // OleDbException holding exactly one error.
            Assert.Empty(Cn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, "dbo", "NoSuchTable", null }).Rows);
            var E = Assert.Throws<OleDbException>(() => Exec("SELECT TOP 1 * FROM [NoSuchTable]"));
            Assert.Single(E.Errors);
        }

        [Fact]
        public void RewritesTopIsnullLenLeftCharindex()
        {
            AddTask("g1", "Alpha", new DateTime(2024, 1, 1), 10);
            AddTask("g2", "Beta  ", new DateTime(2024, 1, 2), 20);
            AddTask("g3", "Gamma", new DateTime(2024, 1, 3), 30);
            Assert.Equal("g3", Scalar("SELECT TOP 1 GUID FROM [dbo].[Tasks] ORDER BY Created DESC"));
            // TOP (2) in ascending Created order keeps g1 and g2, so MAX gives g2.
            Assert.Equal("g2", Scalar("SELECT MAX(GUID) AS RETURN_VALUE FROM (SELECT TOP (2) GUID FROM Tasks ORDER BY Created) AS T"));
            // 'Beta  ' has two trailing spaces, which LEN leaves out, giving 4 rather than 6.
            Assert.Equal(4, Scalar("SELECT LEN(Name) FROM Tasks WHERE GUID = ?", "g2"));
            // Notes is null in every AddTask row, so ISNULL falls back to Name 'Alpha', and LEFT
            // of 2 characters gives 'Al'.
            Assert.Equal("Al", Scalar("SELECT LEFT(ISNULL(CAST(Notes AS nvarchar(max)), Name), 2) FROM Tasks WHERE GUID = 'g1'"));
            // Alpha (10) and Beta (20) both contain 'a' and have Duration under 30, while Gamma
            // has 30, so the count is 2.
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM Tasks WHERE CHARINDEX('a', Name) > 0 AND Duration < 30"));
            // g2 and g3 both have Duration >= 20, but TOP (1) limits the delete to one row, so 3
            // rows become 2.
            Assert.Equal(1, Exec("DELETE TOP (1) FROM Tasks WHERE Duration >= ?", 20));
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM Tasks"));
        }

        [Fact]
        public void RewritesDateFunctions()
        {
            AddTask("g1", "A", new DateTime(2024, 3, 20, 15, 30, 0), 0);
            // For 2024-03-20 15:30 the month-start idiom gives 1 March at midnight, and the result
            // has to come back as text in exactly this form.
            Assert.Equal("2024-03-01 00:00:00", Scalar("SELECT DATEADD(MONTH, DATEDIFF(MONTH, 0, Created),0) FROM Tasks"));
            // Casting both sides to date drops the times, so day 20 to day 22 gives 2.
            Assert.Equal(2, Scalar("SELECT DATEDIFF(day, CAST(Created AS date), CAST(? AS date)) FROM Tasks", new DateTime(2024, 3, 22, 1, 0, 0)));
            // Style 120 is yyyy-mm-dd hh:mi:ss, and char(10) keeps only the date part.
            Assert.Equal("2024-03-20", Scalar("SELECT CONVERT(char(10), Created, 120) FROM Tasks"));
            // 1 January 2024 is a Monday, so ISO week 1 starts there. 20 March is day 80, and (80
            // - 1) / 7 gives 11 full weeks before it, so this is week 12.
            Assert.Equal(12, Scalar("SELECT DATEPART(iso_week, Created) FROM Tasks"));
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Tasks WHERE Created >= '2024-03-20' AND Created < '2024-03-21'"));
        }

        [Fact]
        public void DateOnlyLiteralIsMidnightOfThatDay()
        {
            AddTask("g1", "Midnight", new DateTime(2026, 12, 13), 0);
            AddTask("g2", "Morning", new DateTime(2026, 12, 13, 10, 0, 0), 0);
            // '2026-12-13' compares as midnight, so <= matches g1 and not g2 at 10:00.
            Assert.Equal("g1", Scalar("SELECT GUID FROM Tasks WHERE Tasks.Created <= '2026-12-13'"));
            // BETWEEN includes its upper end, but that end is midnight too, so only g1 matches.
            Assert.Equal("g1", Scalar("SELECT GUID FROM Tasks WHERE Created BETWEEN '2026-12-01' AND '2026-12-13'"));
            // Casting Created to date drops the time, so both rows equal the literal.
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM Tasks WHERE CAST(Created AS date) = '2026-12-13'"));
        }

        [Fact]
        public void ConcatenatesWithPlusAndComparesWithoutCase()
        {
            AddTask("g1", "Design", new DateTime(2024, 2, 10), 5400);
            // 2024-02-10 gives year 2024 and quarter 1, and + joins '2024', '-Q' and '1' as
            // strings.
            Assert.Equal("2024-Q1", Scalar("SELECT CAST(YEAR(Created) AS char(4)) + '-Q' + CAST(DATEPART(quarter, Created) AS char(1)) FROM Tasks"));
            Assert.Equal("Dur: 1.5", Scalar("SELECT 'Dur: ' + CAST(CAST((Duration/3600.0) AS NUMERIC (16,2)) AS NVARCHAR(20)) FROM Tasks"));
            // Both operands are integers, so 5400 / 900 is integer division giving 6, and + 0
            // stays numeric addition returning an int.
            Assert.Equal(6, Scalar("SELECT Duration / 900 + 0 FROM Tasks"));
            // 'Design' is stored and 'DESIGN' is sent, so the comparison has to ignore case.
            Assert.Equal("g1", Scalar("SELECT GUID FROM Tasks WHERE Name = ?", "DESIGN"));
        }

        [Fact]
        public void InsertAndUpdateWithTableQualifiedColumns()
        {
            // Bracketed and mixed table-prefixed column names must resolve to the plain columns.
            Exec("INSERT INTO Tasks ([Tasks].[GUID], [Tasks].[Name]) VALUES (?, ?)", "g1", "Old");
            Assert.Equal(1, Exec("UPDATE Tasks SET Tasks.[Name] = ?, [Tasks].ProjectID = ? WHERE Tasks.GUID = ?", "New", "p1", "g1"));
            Assert.Equal("New|p1", Scalar("SELECT Name + '|' + ProjectID FROM Tasks"));
        }

        [Fact]
        public void DataAdapterFillAndUpdateRoundTrip()
        {
            AddTask("g1", "One", new DateTime(2024, 1, 1), 1);
            AddTask("g2", "Two", new DateTime(2024, 1, 2), 2);
            var Adapter = new OleDbDataAdapter();
            Adapter.SelectCommand = new OleDbCommand("SELECT * FROM Tasks ORDER BY Name", Cn);
            Adapter.UpdateCommand = new OleDbCommand("UPDATE Tasks SET Name = ?, Duration = ?, Created = ? WHERE (GUID = ?)", Cn);
            // The fourth argument is the source column, so Update takes each value from that
            // column of the row being saved. Parameters are added in the order of the "?" marks
            // they fill.
            Adapter.UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            Adapter.UpdateCommand.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4, "Duration"));
            Adapter.UpdateCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            Adapter.UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            Adapter.InsertCommand = new OleDbCommand("INSERT INTO Tasks ([GUID], [Name], [Duration]) VALUES (?, ?, ?)", Cn);
            Adapter.InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            Adapter.InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            Adapter.InsertCommand.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4, "Duration"));
            Adapter.DeleteCommand = new OleDbCommand("DELETE FROM Tasks WHERE ([GUID] = ?)", Cn);
            Adapter.DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            var Ds = new DataSet();
            Adapter.Fill(Ds, "Tasks");
            DataTable T = Ds.Tables["Tasks"];
            Assert.Equal(typeof(DateTime), T.Columns["Created"].DataType);
            Assert.Equal(typeof(int), T.Columns["Duration"].DataType);
            // ORDER BY Name puts "One" (g1) at index 0 and "Two" (g2) at index 1.
            T.Rows[0]["Name"] = "Uno";
            // The DateTime column converts the string, and the later read expects 3 February 2024
            // 16:05:06.
            T.Rows[0]["Created"] = "2/3/2024 4:05:06 PM";   // set through the typed column, as BaseDataSet.SetValue does
            // Delete only marks g2, so the DeleteCommand removes it during Update.
            T.Rows[1].Delete();
            DataRow New = T.NewRow();
            New["GUID"] = "g3"; New["Name"] = "Three"; New["Duration"] = 3;
            T.Rows.Add(New);
            // One modified, one deleted and one added row give three commands of one row each.
            Assert.Equal(3, Adapter.Update(Ds, "Tasks"));

            var Again = new DataTable();
            new OleDbDataAdapter("SELECT GUID, Name, Created FROM Tasks ORDER BY GUID", Cn).Fill(Again);
            Assert.Equal(2, Again.Rows.Count);
            Assert.Equal("Uno", Again.Rows[0]["Name"]);
            Assert.Equal(new DateTime(2024, 2, 3, 16, 5, 6), Again.Rows[0]["Created"]);
            Assert.Equal("g3", Again.Rows[1]["GUID"]);
        }

        [Fact]
        public void FileDsnNamesSqliteFileAndCreateDatabase()
        {
            string sDsn = Path.Combine(Dir, "FenmeNex SQL.dsn");
            // A second SERVER write replaces the first, and a new IniFile reading with lower-case
            // names still finds DBHOST, so writes reach the file and lookups ignore case.
            var Ini = new cysafen.IniFile(sDsn);
            Ini.Write("SERVER", @"HOST\SQLEXPRESS", "ODBC");
            Ini.Write("DATABASE", "Time", "ODBC");
            Ini.Write("SERVER", "DBHOST", "ODBC");
            Assert.Equal("DBHOST", new cysafen.IniFile(sDsn).Read("server", "odbc"));
            Assert.Equal("", Ini.Read("PWD", "ODBC"));

            // The old value is saved so that the finally block can restore it even when the
            // variable was unset.
            string sOld = Environment.GetEnvironmentVariable("FENMENEX_DB_DIR");
            Environment.SetEnvironmentVariable("FENMENEX_DB_DIR", Dir);
            try
            {
                string sFolder;
                string sConnect = "Provider=SQLOLEDB;Data Source=" + Ini.Read("SERVER", "ODBC") + ";Initial Catalog=" + Ini.Read("DATABASE", "ODBC") + ";Integrated Security=SSPI;";
                // The server becomes a folder under FENMENEX_DB_DIR and the catalogue becomes the
                // file name: DBHOST plus Time gives Dir/DBHOST/Time.sqlite.
                Assert.Equal(Path.Combine(Dir, "DBHOST", "Time.sqlite"), OleDbConnection.MapToSqliteFile(sConnect, out sFolder));
                // An Access file path maps to the same path with ".sqlite" appended.
                Assert.Equal(Path.Combine(Dir, "x.accdb.sqlite"), OleDbConnection.MapToSqliteFile("Provider=Microsoft.ACE.OLEDB.12.0; Data Source=" + Path.Combine(Dir, "x.accdb") + ";", out sFolder));

                // DatabaseConnection.CheckCreateSqlDatabase: a connection without catalogue
                using (var Master = new OleDbConnection("Provider=SQLOLEDB;Data Source=DBHOST;Integrated Security=SSPI;"))
                {
                    Master.Open();
                    // DB_ID of a database not yet created returns DBNull. After CREATE DATABASE
                    // the same query returns the int 1.
                    Assert.Equal(DBNull.Value, new OleDbCommand("SELECT DB_ID('Other') AS 'RETURN_VALUE'", Master).ExecuteScalar());
                    new OleDbCommand("CREATE DATABASE [Other]", Master).ExecuteNonQuery();
                    Assert.Equal(1, new OleDbCommand("SELECT DB_ID('Other') AS 'RETURN_VALUE'", Master).ExecuteScalar());
                }
                Assert.True(File.Exists(Path.Combine(Dir, "DBHOST", "Other.sqlite")));
            }
            finally
            {
                // Restores the variable so that later tests stop using this test's folder.
                Environment.SetEnvironmentVariable("FENMENEX_DB_DIR", sOld);
            }
        }
    }
}
