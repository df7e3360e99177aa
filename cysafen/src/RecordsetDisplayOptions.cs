/*
 * Recordset display options: it only passes GlobalVars to BaseDisplayOptions and inherits all
 * filter handling.
 */
namespace cysafen
{
    public class RecordsetDisplayOptions : BaseDisplayOptions
    {
        public RecordsetDisplayOptions(GlobalVars gv) : base (gv)
        {
        }
        #region "PersistString - Filter and Other Properties"
        #endregion "PersistString - Filter and Other Properties"
    }
}
