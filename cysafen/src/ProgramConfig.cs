/*
 * Gathers the program's shared state into one object of public fields: an ODBC connection, locale
 * and preference objects, the current employee, update details and lists of databases, employees
 * and employers.
 */
namespace cysafen
{
    using Microsoft.Win32;
    using Microsoft.VisualBasic;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Windows.Forms;
    using System.Runtime.Serialization.Json;

    public class ProgramConfig
    {
        public int status;
        public System.Drawing.Size size;
        public Functions RA = new Functions();
        public LocalePreferences LP = new LocalePreferences();
        public System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection();
        public string sJSONFile;
        public ProgramPref PP = new ProgramPref();
        public Employee CUser = new Employee();
        /// <summary>
        /// These three lists start as null, unlike the objects above, so they must be assigned
        /// before use.
        /// </summary>
        public List<Database> colDB;
        public List<Employee> colEmp;
        public List<Employer> colEntity;
        public ProgramUpdates Updater = new ProgramUpdates();
    }
}
