/*
 * Holds update-check state as public fields: flags, a count and text fields; the strings start
 * empty and update checking starts enabled.
 */
namespace cysafen
{
    public class ProgramUpdates
    {
        public bool bHasUpdate;
        public bool bMajorUpdate;
        public int iMajorUpdates;
        public string sLastCheck = "", sLatestVersion = "";
        public bool bCheckUpdates = true;
        public string sEnhancements = "";
        public string sUpdateName = "";
    }
}
