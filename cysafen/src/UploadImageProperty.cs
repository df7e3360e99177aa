/*
 * Carries an uploaded image as base64 text with its content type, a value string, display text and
 * the table and record it belongs to.
 */
namespace cysafen
{
	public class UploadImageProperty
	{
		public string DisplayText = "";
		public string ContentType = "";
		public string ValueString = "";
		public string Base64Data = "";
		public string DbTable = "";	// The table owning the image
		public string RecordId = "";	// The record ID that this image is associated with

		public UploadImageProperty(string displaytext, string contenttype, string valuestring, string base64data, string dbtable, string recordid)
		{
			DisplayText = displaytext;
			ContentType = contenttype;
			ValueString = valuestring;
			Base64Data = base64data;
			DbTable = dbtable;
			RecordId = recordid;
		}

		/// <summary>
		/// Text maps to DisplayText and Value to Base64Data, so ToString shows the label rather
		/// than the image data.
		/// </summary>
		public virtual string Text
		{
			get
			{
				return DisplayText;
			}
			set
			{
				DisplayText = value;
			}
		}
		public override string ToString()
		{
			return Text;
		}

		public virtual string Value
		{
			get
			{
				return Base64Data;
			}
			set
			{
				Base64Data = value;
			}
		}
	}
}
