/*
 * Holds lists of databases, employees and employers as settable properties, each null until
 * assigned.
 */
namespace cysafen
{
    using System.Collections.Generic;
    public class ProgramPref
    {
        public List<Database> DBList { get; set; }
        public List<Employee> EmployeeList { get; set; }
        public List<Employer> EmployerList { get; set; }
    }
}
