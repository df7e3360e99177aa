/*
 * Groups a recordset with its display options, title, content type and description.
 */
namespace cysafen
{
    public class NewWindowInfo
    {
        public BaseDataSet Recordset;
        public BaseDisplayOptions DisplayOptionsOptions;
        public string sTitle;
        public BaseDataSet.CONTENTTYPE ContentType;
        public string sContentDescription;
    }
}
