/*
 * Reads and writes the recordset's "Folder" column through the base class.
 */
namespace cysafen
{
	public class FolderProperty : RecordsetValueProperty
	{
		public FolderProperty(BaseDataSet RecordSet) : base(RecordSet, "Folder")
		{ }
	}
}
