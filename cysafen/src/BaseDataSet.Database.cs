using System;

namespace cysafen
{
    public partial class BaseDataSet
    {
        /// <summary>
        /// For an MS Access database the SQL Server column type of DatabaseUpgrader's list is put
        /// in Access's own terms: nvarchar(max) and any text longer than 255 become LONGTEXT,
        /// nvarchar(n) becomes TEXT(n), money CURRENCY, float DOUBLE, varbinary(max) LONGBINARY.
        /// Other types (integer, datetime, bit, decimal(p,s)) are the same in both. SQL Server keeps
        /// the type as given.
        /// </summary>
        public void CheckMsAccessDatabaseColumnName(ref string sType)
        {
            if (GlobalVars.bMsAccess != true || string.IsNullOrEmpty(sType))
            {
                return;
            }
            string sLower = sType.Trim().ToLowerInvariant();
            if (sLower == "money")
            {
                sType = "CURRENCY";
            }
            else if (sLower == "float")
            {
                sType = "DOUBLE";
            }
            else if (sLower.StartsWith("varbinary"))
            {
                sType = "LONGBINARY";
            }
            else if (sLower.StartsWith("nvarchar") || sLower.StartsWith("varchar"))
            {
                string sSize = sLower.Substring(sLower.IndexOf("char") + 4).Trim().Trim('(', ')').Trim();
                int nSize;
                if (int.TryParse(sSize, out nSize) && nSize <= 255)
                {
                    sType = "TEXT(" + nSize + ")";
                }
                else
                {
                    sType = "LONGTEXT";
                }
            }
        }
    }
}
