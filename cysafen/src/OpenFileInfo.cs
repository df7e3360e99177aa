namespace cysafen
{
    /// <summary>
    /// Pathname of a file to open, and whether to process commands before opening it
    /// </summary>
    public class OpenFileInfo
    {
        public string sPathname;
        public bool bProcessCmdBeforeOpen;

        /// <summary>
        /// Stores both arguments as given; a null or empty pathname passes through unchecked.
        /// </summary>
        public OpenFileInfo(string s, bool b)
        {
            sPathname = s;
            bProcessCmdBeforeOpen = b;
        }
    }
}
