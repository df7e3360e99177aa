/*
 * Carries a prompt title and text for a recordset column, but Text reads and writes only the local
 * sValue and leaves the recordset alone; the inherited GetValue and SetValue still reach the
 * column.
 */
namespace cysafen
{
	public class RecordsetPromptForValueProperty : RecordsetValueProperty
	{
    	public string sTitle = "";
		public string sPrompt = "";

		public string sValue = "";

		public RecordsetPromptForValueProperty(BaseDataSet RecordSet, string sDbCol, string title, string prompt, string value) : base(RecordSet, sDbCol)
		{
			sTitle = title;
			sPrompt = prompt;
			sValue = value;
		}

		public override string Text
        {
	        get
	        {
		        return sValue;
	        }
	        set
	        {
		        sValue = value;
	        }
        }
	}
}
