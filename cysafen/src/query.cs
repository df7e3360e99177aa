namespace cysafen
{
    using System.Data.Odbc;
    using System.Windows.Forms;

    /*
    SQL Functions:
    RQ - request
    RE - reset method
    GN - General Name or ID
    MSQL Error Codes: https://dev.mysql.com/doc/mysql-errors/8.0/en/server-error-reference.html
    */
}
