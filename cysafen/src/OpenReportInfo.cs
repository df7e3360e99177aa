namespace cysafen
{
    /// <summary>
    /// Shared data class for report export pathname
    /// </summary>
    public class OpenReportInfo
    {
        public string sPathname;

        /// <summary>
        /// Stores the pathname as given; null or empty passes through unchecked.
        /// </summary>
        public OpenReportInfo(string s)
        {
            sPathname = s;
        }
    }
}
