/*
 * Checks that licence checks refuse when nothing is licensed. An active user with no stored
 * licence makes CheckSufficientLicenses fail and report the active-user count. A subscription
 * check made without a subscription server refuses, resets its ref outputs and leaves the licensed
 * user count at zero.
 */
using System.Data;
using cysafen;
using Xunit;

namespace Tests
{
    public class LicenseTests
    {
        // No database: no code is stored.
        private static GlobalVars NewGlobalVars()
        {
            GlobalVars gv = new GlobalVars();
            gv.UserLogin = new UserLogin(gv);
            return gv;
        }

        [Fact]
        public void ActiveUserWithoutLicenseIsRefused()
        {
            using (TestDatabase Db = new TestDatabase())
            {
            GlobalVars gv = Db.Gv;
            UserSet Users = new UserSet(gv);
            // An in-memory Users table is set as gv.GlobalUserSet, so the check counts this row.
            DataTable Table = new DataTable("Users");
            foreach (string sColumn in new[] { "User", "GUID", "ParentUID" })
                Table.Columns.Add(sColumn, typeof(string));
            foreach (string sColumn in new[] { "Active", "Workgroup", "Login", "ResourceType" })
                Table.Columns.Add(sColumn, typeof(int));
            // ann, U1, empty ParentUID, then Active 1, Workgroup 0, Login 1, ResourceType 0.
            Table.Rows.Add("ann", "U1", "", 1, 0, 1, 0);
            Users.Tables.Add(Table);
            gv.GlobalUserSet = Users;

            string sInfo = "";
            Assert.False(new LicenseSet(gv).CheckSufficientLicenses(ref sInfo));
            Assert.Contains("Active users: 1", sInfo);
            }
        }

        [Fact]
        public void SubscriptionCheckRefusesAndGrantsNoUsers()
        {
            GlobalVars gv = NewGlobalVars();
            LicenseSet Licenses = new LicenseSet(gv);
            // bOk starts true and nUsers 5, so the assertions show that the call resets both.
            bool bOk = true;
            string sMssg = "";
            int nUsers = 5;
            Assert.False(Licenses.CheckSufficientSubscriptionLicensesFromSubscriptionService(ref bOk, ref sMssg, ref nUsers));
            Assert.False(bOk);
            Assert.Equal(0, nUsers);
            Assert.False(gv.bSubscriptionConnectedToServer);
            Assert.Equal(0, Licenses.GetLicensedUserCount());
        }
    }
}
