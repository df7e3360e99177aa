/*
 * Checks a set of Active Directory credentials and queries the directory. Each constructor fills
 * sUsername, sPassword and sLdap, either from a UserSet or from its arguments, and then runs
 * TestADAuthentication at once. A new object therefore already carries its result in bTestResults
 * and sTestResults, and ToString reports that result. The static helpers read the current forest
 * or domain, or a named domain, and return any exception as text instead of throwing it.
 * CreateUserAccount adds a user object beneath an LDAP container and returns its GUID.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;

namespace cysafen
{
    public class ActiveDirectoryProperty
    {
        /// <summary>
        /// May be null; the UserSet constructor then leaves the three credential strings at their
        /// empty defaults.
        /// </summary>
        public UserSet UserSet;
        public string sUsername = "";
        public string sPassword = "";
        public string sLdap = "";
        /// <summary>
        /// Set only by TestADAuthentication, and true only after
        /// Globals.AuthenticateActiveDirectory returns true, when sTestResults holds "Success".
        /// </summary>
        public bool bTestResults = false;
        public string sTestResults = "Unknown";

        public ActiveDirectoryProperty(UserSet us)
            {
            UserSet = us;
            // With a null UserSet the fields stay empty, so the test below stops at the
            // missing-LDAP check.
            if ( UserSet != null)
                {
                sUsername = UserSet.GetName();
                sPassword = UserSet.GetPassword();
                sLdap = UserSet.GetLdap();
                }
                        
            TestADAuthentication();
            }

        public ActiveDirectoryProperty(string u, string p, string l)
            {
            sUsername = u;
            sPassword = p;
            sLdap = l;
            TestADAuthentication();
            }

        public void TestADAuthentication()
            {
            // Cleared first so that a repeated test never keeps a success from an earlier run.
            bTestResults = false;
            try
                {
                // No directory call is made without an LDAP value. Username and password are not
                // checked here and are passed on even when empty.
                if ( string.IsNullOrEmpty(sLdap) )
                    {
                    sTestResults = "LDAP server value is missing from user profile";
                    return;
                    }

                string sErrorText = "";
                // The helper reports its own failure text through sErrorText, which is appended
                // below as troubleshooting detail.
                if ( Globals.AuthenticateActiveDirectory(sLdap, sUsername, sPassword, out sErrorText) == false )
                    {
                    sErrorText = "Cannot authenticate with Active Directory.\r\nCheck the username, password, and LDAP setting in the user profile.\r\n\r\nTroubleshooting info:\r\n" + sErrorText;
                    sTestResults = sErrorText;
                    return;
                    }

                sTestResults = "Success";
                bTestResults = true;
                return;
                }
            catch (Exception ex)
                {
                // Any exception from the helper is stored in sTestResults as message plus stack
                // trace rather than rethrown.
                string s = ex.Message + "\r\n\r\n" + ex.StackTrace;

                bTestResults = false;
                sTestResults = s;
                }
            }

        public override string ToString()
            {
            return "Test results: " + sTestResults;
            }

        /// <summary>
        /// Lists the DNS names of every domain in the current forest. On failure the list holds
        /// only the exception message, so a one-entry list may hold either a domain name or an
        /// error.
        /// </summary>
        public static List<string> EnumerateDomains()
            {            
            try 
                {
                List<string> list = new List<string>();
                Forest currentForest = Forest.GetCurrentForest();
                DomainCollection domains = currentForest.Domains;
                foreach (Domain domain in domains)
                    {
                    list.Add(domain.Name);
                    }

                return list;
                }
            catch ( Exception ex)
                {
                return new List<string>() {ex.Message};
                }            
            }

        /// <summary>
        /// Follows the same pattern as EnumerateDomains, but lists the names of the forest's global
        /// catalog servers.
        /// </summary>
        public static List<string> EnumerateGlobalDomains()
            {
            try
                {
                List<string> list = new List<string>();
                Forest currentForest = Forest.GetCurrentForest();
                GlobalCatalogCollection domains = currentForest.GlobalCatalogs;
                foreach (GlobalCatalog domain in domains)
                    {
                    list.Add(domain.Name);
                    }

                return list;
                }
            catch (Exception ex)
                {
                return new List<string>() { ex.Message };
                }
            }
        /// <summary>
        /// Lists the domain controllers of the current domain. On failure it returns the exception
        /// message as the only entry.
        /// </summary>
        public static List<string> EnumerateDomainControllers()
            {
            try
                {
                List<string> list = new List<string>();                
                DomainControllerCollection domains = Domain.GetCurrentDomain().DomainControllers;
                foreach (DomainController domain in domains)
                    {
                    list.Add(domain.Name);
                    }

                return list;
                }
            catch (Exception ex)
                {
                return new List<string>() { ex.Message };
                }
            }

        public static List<string> EnumerateUsers(string sLdapDomain)
            {
            try
                {
                List<string> list = new List<string>();

                // Both objects are disposed when the block ends. A UserPrincipal with no
                // properties set acts as a query-by-example that matches every user in
                // sLdapDomain.
                using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, sLdapDomain))
                using (PrincipalSearcher searcher = new PrincipalSearcher(new UserPrincipal(principalContext)))
                {
                foreach (System.DirectoryServices.AccountManagement.Principal result in searcher.FindAll())
                    {
                    if (result != null)
                        {
                        // Principals that are not backed by a DirectoryEntry are skipped without
                        // notice.
                        DirectoryEntry? directoryEntry = result.GetUnderlyingObject() as DirectoryEntry;
                        if (directoryEntry != null)
                            {
                            // A missing attribute gives null, which concatenates as an empty
                            // string, e.g. "SAM account name: abc, Principal name: ".
                            string s = "SAM account name: " + directoryEntry.Properties["samAccountName"].Value?.ToString() + ", ";
                            s += "Principal name: " + directoryEntry.Properties["userPrincipalName"].Value?.ToString();
                            list.Add(s);
                            }
                        }
                    }
                }


                return list;
                }
            catch (Exception ex)
                {
                // Unlike the other enumerators, the error entry here also carries the stack trace.
                return new List<string>() { ex.Message + "\r\n\r\n" + ex.StackTrace };
                }
            }

        /// <summary>
        /// Resolves the name through Domain.GetDomain and returns the domain's Name. Every outcome,
        /// including empty input and errors, comes back as a plain string.
        /// </summary>
        public static string FriendlyDomainToLdapDomain(string friendlyDomainName)
            {
            if (string.IsNullOrEmpty(friendlyDomainName))
                {
                return "Please enter an LDAP domain to proceed";
                }

            try
                {
                String? sLdapPath = null;

                // reference: http://msdn2.microsoft.com/en-us/library/ms180881(VS.80).aspx
                try
                    {
                    DirectoryContext domainContext = new DirectoryContext(DirectoryContextType.Domain, friendlyDomainName);

                    Domain domain = Domain.GetDomain(domainContext);
                    sLdapPath = domain.Name;
                    }
                catch (DirectoryServicesCOMException e)
                    {
                    // Directory COM errors are caught here and all other exceptions by the outer
                    // handler; both return only the message.
                    sLdapPath = e.Message.ToString();
                    }

                return sLdapPath;
                }
            catch ( Exception ex)
                {
                return ex.Message;
                }            
        }

        /// <summary>
        /// Creates a user under the container at ldapPath and returns its GUID. The GUID is empty
        /// if a DirectoryServicesCOMException is raised at any step.
        /// </summary>
        public string CreateUserAccount(string ldapPath, string userName, string userPassword)
        {
            string sGuid = string.Empty;
            try
            {
                DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + ldapPath);
                DirectoryEntries users = dirEntry.Children;
                // The child's relative name is "CN=" plus userName, and its object class is user;
                // the same userName also becomes samAccountName.
                DirectoryEntry newuser = users.Add("CN=" + userName, "user");
                newuser.Properties["samAccountName"].Value = userName;
                // The first commit creates the object in the directory. Guid is read and
                // SetPassword is invoked only after it, since an uncommitted entry has no
                // directory object yet.
                newuser.CommitChanges();
                sGuid = newuser.Guid.ToString();
                newuser.Invoke("SetPassword", new object[] { userPassword });
                newuser.CommitChanges();
                dirEntry.Close();
                newuser.Close();
            }
            catch (DirectoryServicesCOMException ex)
            {
                string s = ex.Message;
                // Only DirectoryServicesCOMException is caught here; other exceptions reach the
                // caller. sGuid is reset, so a failure at the second commit returns empty even
                // though the object may already exist.
                sGuid = string.Empty;
            }
            return sGuid;
        }
    }
}
