/*
 * Shows how many file-library templates of the recordset's custom template file type the logged-in
 * user can see, as "1 template" or "N templates"; with no recordset or no file type the text is
 * empty.
 */
namespace cysafen
{
	public class CustomTemplatesProperty : RecordsetValueProperty
	{
		public CustomTemplatesProperty(BaseDataSet RecordSet) : base(RecordSet, "CustomTemplates")
		{ }

		public override string Text
		{
			get
			{
				if (Recordset == null)
				{
					return "";
				}

				string sFileType = Recordset.GetCustomTemplateFileType();
				if (string.IsNullOrEmpty(sFileType))
				{
					return "";
				}

				FileLibrarySet files = new FileLibrarySet(Recordset.GlobalVars);
				// Without a login, an empty user id is passed to the visibility query.
				string sUserGUID = Recordset.GlobalVars.UserLogin != null ? Recordset.GlobalVars.UserLogin.sUserId : "";
				int nCount = files.QueryByFileTypeVisibleToUser(sFileType, sUserGUID, "");
				if (nCount == 1)
				{
					return "1 template";
				}
				return nCount.ToString() + " templates";
			}
			set
			{

			}
		}
	}
}
