/*
 * Displays the recordset's attachment names, or empty text without a recordset, and sends assigned
 * text to the base SetValue on the "Attachments" column.
 */
namespace cysafen
{
	public class AttachmentsProperty : RecordsetValueProperty
	{
		public AttachmentsProperty(BaseDataSet RecordSet) : base(RecordSet, "Attachments")
		{ }

		public override string Text
		{
			get
			{
				if (Recordset != null)
				{
					return Recordset.GetAttachmentNames();
				}
				return "";
			}
			set
			{
				SetValue(value);
			}
		}
	}
}
