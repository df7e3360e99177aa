using System;
using System.IO;
using cysafen;
using Xunit;

namespace Tests
{
    // A database for one test: an SQLite file in a temp folder through the OleDb stand-in, its
    // tables made by the program's DatabaseUpgrader.
    internal sealed class TestDatabase : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "fenmenex-" + Guid.NewGuid().ToString("N"));
        public readonly GlobalVars Gv = new GlobalVars();

        public TestDatabase()
        {
            Directory.CreateDirectory(Dir);
            Gv.sSQLConnect = "Data Source=" + Path.Combine(Dir, "FenmeNex.sqlite");
            Gv.UserLogin = new UserLogin(Gv);
            DatabaseUpgrader Upgrader = new DatabaseUpgrader(Gv);
            for (int i = 0; i < Upgrader.GetNumColumns(); i++)
                Upgrader.ColumnExists(i, true, out string sError);
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    public class PeopleTests
    {
        [Fact]
        public void UserLogsInWithStoredPasswordAndWrongPasswordIsRefused()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                // The first login of an empty database creates that user (and its workgroup).
                UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
                Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sError), sError);
                UserSet Ann = new UserSet(Db.Gv);
                Ann.QueryByName("ann");
                Ann.SetPassword("s3cret");
                Ann.Update();

                Login = new UserLogin(Db.Gv) { sUsername = "ann", sPassword = "s3cret" };
                Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out sError), sError);
                Assert.Equal(Ann.GetValue("GUID"), Login.sUserId);

                Login = new UserLogin(Db.Gv) { sUsername = "ann", sPassword = "wrong" };
                Assert.False(new UserSet(Db.Gv).CheckUserLogin(ref Login, out sError));
                Assert.Equal("Username or password is incorrect", sError);
            }
        }
    }
}
