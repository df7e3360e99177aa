/*
 * Stores file attachments as rows of the Attachments table, with the file bytes in a binary column
 * and the linked tables, record IDs and user IDs in text columns, and turns those bytes into
 * previews for the grid and for HTML views. The constructor builds positional OLE DB commands and
 * hands them to the shared DataAdapter; the record methods then read and write row 0 of the loaded
 * table. Lookups by GUID always load a fresh AttachmentSet, so the record this instance holds is
 * never replaced. Previews try a bitmap decode first, then the RTF, Word, spreadsheet and
 * text-file parsers in a fixed order, and the first result wins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace cysafen
{
public class AttachmentSet : BaseDataSet
{
	/// <summary>
	/// Sets the table, display metadata and the four adapter commands. OLE DB binds "?" markers by
	/// position, not by name, so each Parameters.Add sequence must match the column order of its
	/// SQL text.
	/// </summary>
	public AttachmentSet(GlobalVars gv) : base(gv)
	{
		sDbTable = COL_ATTACHMENTS;
		sDbNameColumn = "Name";
		sImageName = Images.DOCUMENT_ENABLED;
		sDisplayName = "Attachment";
		sDisplayNamePlural = COL_ATTACHMENTS;
		sDisplayDesc = "Files attached to items for reference";

		// The only type listed here is ProjectSet.
		InterestedTypes = new List<Type>() {typeof(ProjectSet) };

		String sSql = "";
		OleDbParameter dbparam;

		// Rows load sorted by name, and the other methods read only row 0 of that result.
		sSql = "SELECT * FROM Attachments ORDER BY [Name]";
		SelectCommand = new OleDbCommand(sSql, Connection);
		SelectCommand.CommandTimeout = 30;

		sSql = "UPDATE Attachments SET ";
		sSql += "Modified = ?, ";
		sSql += "[Name] = ?, ";
		sSql += "Description = ?, ";
		sSql += "Pathname = ?, ";
		sSql += "BinaryObject = ?, ";
		sSql += "AttachedToTables = ?, ";
		sSql += "AttachedToIDs = ?, ";
		sSql += "AttachedByUserIDs = ?";
		// GUID is the last marker, so its parameter is added after the eight SET columns.
		sSql += " WHERE (GUID = ?)";
		UpdateCommand = new OleDbCommand(sSql, Connection);
		// Each parameter's last argument is the DataTable source column the adapter reads the
		// value from.
		dbparam = new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified");
		UpdateCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name");
		UpdateCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description");
		UpdateCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("Pathname", OleDbType.VarWChar, 255, "Pathname");
		UpdateCommand.Parameters.Add(dbparam);
		// A size of 0 is passed for the binary column.
		dbparam = new OleDbParameter("BinaryObject", OleDbType.LongVarBinary, 0, "BinaryObject");
		UpdateCommand.Parameters.Add(dbparam);
		// 1073741823 is 2^30 - 1, used here as the size for the three list-style text columns.
		dbparam = new OleDbParameter("AttachedToTables", OleDbType.VarWChar, 1073741823, "AttachedToTables");
		UpdateCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("AttachedToIDs", OleDbType.VarWChar, 1073741823, "AttachedToIDs");
		UpdateCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("AttachedByUserIDs", OleDbType.VarWChar, 1073741823, "AttachedByUserIDs");
		UpdateCommand.Parameters.Add(dbparam);

		dbparam = new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID");
		UpdateCommand.Parameters.Add(dbparam);

		// Ten columns and ten markers; the parameters below follow this exact order, starting with
		// GUID.
		sSql = "INSERT INTO Attachments ([GUID], [Created], [Modified], [Name], [Description], [Pathname], [BinaryObject], [AttachedToTables], [AttachedToIDs], [AttachedByUserIDs]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
		InsertCommand = new OleDbCommand(sSql, Connection);
		dbparam = new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("Pathname", OleDbType.VarWChar, 255, "Pathname");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("BinaryObject", OleDbType.LongVarBinary, 0, "BinaryObject");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("AttachedToTables", OleDbType.VarWChar, 1073741823, "AttachedToTables");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("AttachedToIDs", OleDbType.VarWChar, 1073741823, "AttachedToIDs");
		InsertCommand.Parameters.Add(dbparam);
		dbparam = new OleDbParameter("AttachedByUserIDs", OleDbType.VarWChar, 1073741823, "AttachedByUserIDs");
		InsertCommand.Parameters.Add(dbparam);

		sSql = "DELETE FROM Attachments WHERE ([GUID] = ?)";
		DeleteCommand = new OleDbCommand(sSql, Connection);
		dbparam = new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID");
		DeleteCommand.Parameters.Add(dbparam);

		// Without these assignments the base Update would have no commands to run for changed
		// rows.
		DataAdapter.SelectCommand = SelectCommand;
		DataAdapter.UpdateCommand = UpdateCommand;
		DataAdapter.InsertCommand = InsertCommand;
		DataAdapter.DeleteCommand = DeleteCommand;
	}

    /// <summary>
    /// Creates a new set that shares this instance's GlobalVars.
    /// </summary>
    protected override BaseDataSet CreateInstance()
    {
        return new AttachmentSet(GlobalVars);
    }

	/// <summary>
	/// Nothing extra is set on a new attachment row.
	/// </summary>
	public override void InitRowEnd(ref DataRow NewRow)
	{
	}

	/// <summary>
	/// CreateRecord must run first: SetBinaryObject quietly does nothing when the table has no row.
	/// Update then saves everything in one step, and the GUID returned is the one from
	/// CreateRecord.
	/// </summary>
	public String CreateNewAttachmentRecord(String sName, byte[] BinaryData, string sDbTable, string sRecordId)
	{
		String sGUID = CreateRecord(); // create the record
		SetValue("Name", sName);
		SetValue("AttachedToTables", sDbTable);
		SetValue("AttachedToIDs", sRecordId);
		SetValue("AttachedByUserIDs", GlobalVars.UserLogin.sUserId);
		SetBinaryObject(BinaryData); //set the new binary data
		Update(); //save it
		return sGUID;
	}

	/// <summary>
	/// Writes to row 0 only, and does nothing if the table is missing or empty.
	/// </summary>
	public void SetBinaryObject(byte[] BinaryData)
	{
		DataTable dt = Tables[sDbTable];
		if (dt == null) return;
		if (dt.Rows.Count == 0) return;
		dt.Rows[0]["BinaryObject"] = BinaryData;
	}

	/// <summary>
	/// Returns an empty array, never null, when the table, the row or the value is missing,
	/// including DBNull. Callers can test Length without a null check.
	/// </summary>
	public byte[] GetBinaryObject()
	{
		DataTable dt = Tables[sDbTable];
		if (dt == null) return new byte[0];
		if (dt.Rows.Count == 0) return new byte[0];
		object obj = dt.Rows[0]["BinaryObject"];
		//does it exists
		if (obj == null) return new byte[0];
		if (obj is System.DBNull) return new byte[0];
		//return it
		return (byte[])obj;
	}

	/// <summary>
	/// Returns null unless the stored bytes decode as a bitmap. Document types are not tried here.
	/// </summary>
	public System.Drawing.Image GetAttachmentImage(String sAttachment)
	{
		bool bIsDbAttachment;
		byte[] BinaryData = GetAttachmentBinaryData(sAttachment, out bIsDbAttachment);
		return DecodeAttachmentImage(BinaryData);
	}

	/// <summary>
	/// Each step runs only if the steps before it gave null. The first four test the bytes
	/// themselves; the last tests only the file name. The size arguments are twice the clamped
	/// height and the clamped height, so nMaxHeight 64 gives 128 and 64, and 0 or a negative value
	/// gives 2 and 1.
	/// </summary>
	public System.Drawing.Image GetAttachmentPreviewImage(String sAttachment, int nMaxHeight, out bool bIsDbAttachment)
	{
		string sFileName;
		byte[] BinaryData = GetAttachmentBinaryData(sAttachment, out bIsDbAttachment, out sFileName);
		System.Drawing.Image imagePreview = DecodeAttachmentImage(BinaryData);
		if (imagePreview == null && SimpleRtfParser.LooksLikeRtf(BinaryData))
		{
			string sUnusedPreviewText;
			imagePreview = SimpleRtfParser.GetPreviewImage(
				BinaryData,
				Math.Max(1, nMaxHeight) * 2,
				Math.Max(1, nMaxHeight),
				out sUnusedPreviewText);
		}
		if (imagePreview == null && SimplePdfParser.LooksLikePdf(BinaryData))
		{
			string sPreviewText;
			imagePreview = SimplePdfParser.GetPreviewImage(
				BinaryData,
				Math.Max(1, nMaxHeight) * 2,
				Math.Max(1, nMaxHeight),
				out sPreviewText);
		}
		if (imagePreview == null && SimpleMsWordParser.LooksLikeDocx(BinaryData))
		{
			string sPreviewText;
			imagePreview = SimpleMsWordParser.GetPreviewImage(
				BinaryData,
				Math.Max(1, nMaxHeight) * 2,
				Math.Max(1, nMaxHeight),
				out sPreviewText);
		}
		if (imagePreview == null && SimpleXlsxParser.LooksLikeXlsx(BinaryData))
		{
			string sPreviewText;
			imagePreview = SimpleXlsxParser.GetPreviewImage(
				BinaryData,
				Math.Max(1, nMaxHeight) * 2,
				Math.Max(1, nMaxHeight),
				out sPreviewText);
		}
		// sFileName comes from the record's name, or is "" when no database record was found.
		if (imagePreview == null && SimpleTextFileParser.KindFromFileName(sFileName) != SimpleTextFileParser.TextFileKind.None)
		{
			string sUnusedPreviewText;
			imagePreview = SimpleTextFileParser.GetPreviewImage(
				BinaryData,
				sFileName,
				Math.Max(1, nMaxHeight) * 2,
				Math.Max(1, nMaxHeight),
				out sUnusedPreviewText);
		}
		return imagePreview;
	}

	/// <summary>
	/// Exposes the raw bytes and the stored name for callers that save or open the file.
	/// </summary>
	public byte[] GetAttachmentFileBytes(String sAttachment, out string sFileName)
	{
		bool bIsDbAttachment;
		return GetAttachmentBinaryData(sAttachment, out bIsDbAttachment, out sFileName);
	}

	private byte[] GetAttachmentBinaryData(String sAttachment, out bool bIsDbAttachment)
	{
		string sFileName;
		return GetAttachmentBinaryData(sAttachment, out bIsDbAttachment, out sFileName);
	}

	/// <summary>
	/// Returns null when the string is empty, when it looks like a path, when no record matches,
	/// when the binary is empty, or when any exception occurs. bIsDbAttachment becomes true as soon
	/// as a record is found, even if its bytes turn out to be empty.
	/// </summary>
	private byte[] GetAttachmentBinaryData(String sAttachment, out bool bIsDbAttachment, out string sFileName)
	{
		bIsDbAttachment = false;
		sFileName = "";
		try
		{
			if (String.IsNullOrEmpty(sAttachment)) {
				return null; //bug if called with empty string
			}

			// if False, it's a GUID and the attachment must be pulled from the database
			// any string containing a \, /, : is considered a pathname
			Boolean bIsPathname = sAttachment.Contains("\\") || sAttachment.Contains("/") || sAttachment.Contains(":");
			if (bIsPathname) return null;

			//create a recordset and query it
			AttachmentSet AtchSet = new AttachmentSet(GlobalVars);
			int nCount = AtchSet.QueryById(sAttachment);
			if (nCount == 0) return null;
			bIsDbAttachment = true;
			sFileName = AtchSet.GetName();

			//get the binary
			byte[] BinaryData = AtchSet.GetBinaryObject();

			//make sure we got something
			if (BinaryData.Length == 0) return null;
			return BinaryData;
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// Renders the RTF to an image, turns it into HTML and disposes the image. sObjectHtml is set
	/// to "" first, so a failed call leaves it empty. Returns true only when the HTML is not empty.
	/// </summary>
	private static bool TryGetRtfPreviewObjectHtml(byte[] BinaryData, int nMaxHeight, out string sObjectHtml)
	{
		sObjectHtml = "";
		string sPreviewText;
		using (System.Drawing.Image imageRtf = SimpleRtfParser.GetPreviewImage(
			BinaryData,
			Math.Max(1, nMaxHeight) * 2,
			Math.Max(1, nMaxHeight),
			out sPreviewText))
		{
			if (imageRtf == null) return false;
			sObjectHtml = Images.ImageToObjectHtml(imageRtf, nMaxHeight);
		}
		return !String.IsNullOrEmpty(sObjectHtml);
	}

	/// <summary>
	/// Same pattern as the RTF helper, using the Word parser.
	/// </summary>
	private static bool TryGetDocxPreviewObjectHtml(byte[] BinaryData, int nMaxHeight, out string sObjectHtml)
	{
		sObjectHtml = "";
		string sPreviewText;
		using (System.Drawing.Image imageDocx = SimpleMsWordParser.GetPreviewImage(
			BinaryData,
			Math.Max(1, nMaxHeight) * 2,
			Math.Max(1, nMaxHeight),
			out sPreviewText))
		{
			if (imageDocx == null) return false;
			sObjectHtml = Images.ImageToObjectHtml(imageDocx, nMaxHeight);
		}
		return !String.IsNullOrEmpty(sObjectHtml);
	}

	/// <summary>
	/// Same pattern, using the spreadsheet parser.
	/// </summary>
	private static bool TryGetXlsxPreviewObjectHtml(byte[] BinaryData, int nMaxHeight, out string sObjectHtml)
	{
		sObjectHtml = "";
		string sPreviewText;
		using (System.Drawing.Image imageXlsx = SimpleXlsxParser.GetPreviewImage(
			BinaryData,
			Math.Max(1, nMaxHeight) * 2,
			Math.Max(1, nMaxHeight),
			out sPreviewText))
		{
			if (imageXlsx == null) return false;
			sObjectHtml = Images.ImageToObjectHtml(imageXlsx, nMaxHeight);
		}
		return !String.IsNullOrEmpty(sObjectHtml);
	}

	/// <summary>
	/// Same pattern, but the text parser also gets the file name.
	/// </summary>
	private static bool TryGetTextFilePreviewObjectHtml(byte[] BinaryData, string sFileName, int nMaxHeight, out string sObjectHtml)
	{
		sObjectHtml = "";
		string sPreviewText;
		using (System.Drawing.Image imageText = SimpleTextFileParser.GetPreviewImage(
			BinaryData,
			sFileName,
			Math.Max(1, nMaxHeight) * 2,
			Math.Max(1, nMaxHeight),
			out sPreviewText))
		{
			if (imageText == null) return false;
			sObjectHtml = Images.ImageToObjectHtml(imageText, nMaxHeight);
		}
		return !String.IsNullOrEmpty(sObjectHtml);
	}

	/// <summary>
	/// GDI+ needs the source stream of a Bitmap to stay open. Copying into a new Bitmap before both
	/// usings dispose gives an image that no longer depends on the stream. Any decode failure
	/// returns null.
	/// </summary>
	private static System.Drawing.Image DecodeAttachmentImage(byte[] BinaryData)
	{
		if (BinaryData == null || BinaryData.Length == 0) return null;
		try
		{
			using (System.IO.MemoryStream msSrc = new System.IO.MemoryStream(BinaryData))
			using (System.Drawing.Bitmap imageSrc = new System.Drawing.Bitmap(msSrc))
			{
				return new System.Drawing.Bitmap(imageSrc);
			}
		}
		catch (Exception)
		{
			return null;
		}
	}


	/// <summary>
	/// Builds an HTML fragment for the attachment named by GUID. It returns null on the same early
	/// exits as the binary lookup, or on any exception.
	/// </summary>
	public String GetAttachmentObjectHtml(String sAttachment, int nMaxHeight)
	{
		try
		{
			if (String.IsNullOrEmpty(sAttachment))
			{
				return null; //bug if called with empty string
			}

			// if False, it's a GUID and the attachment must be pulled from the database
			// any string containing a \, /, : is considered a pathname
			Boolean bIsPathname = sAttachment.Contains("\\") || sAttachment.Contains("/") || sAttachment.Contains(":");
			if (bIsPathname) return null;

			//create a recordset and query it
			AttachmentSet AtchSet = new AttachmentSet(GlobalVars);
			int nCount = AtchSet.QueryById(sAttachment);
			if (nCount == 0) return null;

			// get the name of the file to determine its format
			String sName = AtchSet.GetValue("Name");
			// Example: "Report.PDF" becomes ".PDF", then "PDF", then "pdf". A name with no
			// extension becomes "unknown". The result is used only in the fallback data URI.
			String sExt = Path.GetExtension(sName);
			if (String.IsNullOrEmpty(sExt)) sExt = "unknown";
			sExt = sExt.Replace(".", "");
			sExt = sExt.ToLower();

			//get the binary
			byte[] BinaryData = AtchSet.GetBinaryObject();

			//make sure we got something
			if (BinaryData == null || BinaryData.Length == 0) return null;

			//encode in base-64
			String strBase64Data = System.Convert.ToBase64String(BinaryData);
			// The image test below uses Images.ByteArrayToImage, not DecodeAttachmentImage.
			if (String.IsNullOrEmpty(strBase64Data)) return null;

			//build the HTML object
			String sObject = "";
			// If the bytes are an image but the URL comes back empty, sObject stays "" and an
			// empty string is returned, not null.
			if (Images.ByteArrayToImage(BinaryData) != null)
			{
				string sImageHtml = Images.ByteArrayToBase64ImageUrl(BinaryData);
				if (!String.IsNullOrEmpty(sImageHtml))
				{
					// The image is a CSS background with contain sizing, so it scales to fit and
					// sits centered in the box.
					sObject = "<img style=\"background: url(" + sImageHtml + "); background-size: contain; background-repeat: no-repeat; background-position: center; width:100%; height:100%\" />"; //bg url for image, background-position for vertically-center the image
				}
			}
			else if (SimpleRtfParser.LooksLikeRtf(BinaryData) && TryGetRtfPreviewObjectHtml(BinaryData, nMaxHeight, out sObject))
			{
				// sObject contains the rendered RTF preview.
			}
			else if (SimpleMsWordParser.LooksLikeDocx(BinaryData) && TryGetDocxPreviewObjectHtml(BinaryData, nMaxHeight, out sObject))
			{
				// sObject contains the rendered Word preview.
			}
			else if (SimpleXlsxParser.LooksLikeXlsx(BinaryData) && TryGetXlsxPreviewObjectHtml(BinaryData, nMaxHeight, out sObject))
			{
				// sObject contains the rendered spreadsheet preview.
			}
			else if (SimpleTextFileParser.KindFromFileName(sName) != SimpleTextFileParser.TextFileKind.None
				&& TryGetTextFilePreviewObjectHtml(BinaryData, sName, nMaxHeight, out sObject))
			{
				// sObject contains the rendered text file preview.
			}
			else
			{
				// Each failed Try helper set sObject to "", so these appends start from an empty
				// string. Example output: data:application/pdf;base64,... inside an object
				// element.
				sObject += "<object ";
				sObject += " data=\"data:application/" + sExt + ";base64," + strBase64Data + "\"";
				sObject += " width=\"100%\"";
				sObject += " >";
				sObject += "</object>";
			}

			return sObject;
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// A name equal to the current one, ignoring case, changes nothing. An empty name becomes the
	/// old name plus " - copy". The name is then made unique through a separate set before it is
	/// saved.
	/// </summary>
	public void RenameAndUpdate(String sNewName)
	{
		String sOldName = GetName();
		if (string.Compare(sOldName, sNewName, true) == 0) return;

		if (String.IsNullOrEmpty(sNewName))
			sNewName = sOldName + " - copy";

		AttachmentSet dsCmp = new AttachmentSet(GlobalVars);
		sNewName = dsCmp.QueryUniqueName(sNewName);

		SetValue("Name", sNewName);
		Update();
	}

	/// <summary>
	/// Copies row 0 into a new record and returns the new GUID, or "" if either the source row or
	/// the new row is missing.
	/// </summary>
	public String Duplicate(String sNewName)
	{
		//get the original table and row counts
		DataTable dt = Tables[sDbTable];

		//if there is no source record, exit
		if (dt == null) return "";
		if (dt.Rows.Count == 0) return "";

		//get a unique name
		AttachmentSet dsCmp = new AttachmentSet(GlobalVars);
		// The unique name is looked up before the copy is created, so the copy itself plays no
		// part in the check.
		sNewName = dsCmp.QueryUniqueName(sNewName);

		//create a new row in the target data
		AttachmentSet dsNew = new AttachmentSet(GlobalVars);
		String sNewGUID = dsNew.CreateRecord();
		DataTable dtNew = dsNew.Tables[dsNew.sDbTable];

		//make sure there's a row in the new table
		if (dtNew == null) return "";
		if (dtNew.Rows.Count == 0) return "";

		//get the current time which will be used for created and modified times
		DateTime dtNow = new DateTime(); dtNow = DateTime.Now;
		// Created and Modified are stored from a string of the short date plus the long time.
		String sNow = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

		//fill the new dataset with the values from the source record
		dtNew.Rows[0].ItemArray = dt.Rows[0].ItemArray;

		//restamp the GUID, created, and modified dates
		dtNew.Rows[0]["GUID"] = sNewGUID;
		dtNew.Rows[0]["Created"] = sNow;
		dtNew.Rows[0]["Modified"] = sNow;

		//rename
		dsNew.SetValue("Name", sNewName);

		//save the new record
		dsNew.Update();

		//return the guid of the new record
		return dsNew.GetGUID();
	}

	/// <summary>
	/// Passes this attachment's GUID to QueryRemoveAttachment on eight other recordset types, then
	/// deletes the record itself last, after all eight calls.
	/// </summary>
	public override void DeleteRecordAndDependents()
	{
		String sGUID = GetGUID();

		ProjectSet psQ = new ProjectSet(GlobalVars);
		psQ.QueryRemoveAttachment(sGUID);

		ProjectTaskSet ptQ = new ProjectTaskSet(GlobalVars);
		ptQ.QueryRemoveAttachment(sGUID);

		SubprojectSet psubQ = new SubprojectSet(GlobalVars);
		psubQ.QueryRemoveAttachment(sGUID);

		UserSet usQ = new UserSet(GlobalVars);
		usQ.QueryRemoveAttachment(sGUID);

		ClientSet csQ = new ClientSet(GlobalVars);
		csQ.QueryRemoveAttachment(sGUID);

		InventorySet invQ = new InventorySet(GlobalVars);
		invQ.QueryRemoveAttachment(sGUID);

		ExpenseSet expQ = new ExpenseSet(GlobalVars);
		expQ.QueryRemoveAttachment(sGUID);


		ToolControlSet tcQ = new ToolControlSet(GlobalVars);
		tcQ.QueryRemoveAttachment(sGUID);

		DeleteRecord();
	}

	public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
	{
		List<MenuCmdItem> MenuItems = new List<MenuCmdItem>();
		// With no current record the list is empty, so no attachment menu is shown.
		if (!HasRecord()) return MenuItems;

		//build the main menu item for this dataset
		MenuCmdItem MenuCmdItem;
		MenuCmdItem = new MenuCmdItem("Attachment: " + this.GetName(), Images.DOCUMENT_ENABLED, null, null, null, null);

		MenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
		MenuCmdItem.Items.Add(new MenuCmdItem("New attachment", Images.ADD, this, typeof(AttachmentSet), null));
		// The Delete item carries a yes/no prompt that shows the attachment's name.
		MenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Attachment",
			String.Format("Are you sure you want to delete the attachment?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()))));
		// The Duplicate item asks for a name and suggests the current name plus " - Copy".
		MenuCmdItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate Attachment", "Are you sure you want to duplicate this attachment?\r\nEnter a new name to proceed.", GetName() + " - Copy", false)));

		MenuItems.Add(MenuCmdItem);

		//build the info menu item for this dataset
		List<MenuCmdItem> InfoItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
		// A "-" separator and the base items are added only when the base returns at least one
		// item.
		if (InfoItems != null && InfoItems.Count > 0)
		{
			MenuItems.Add(new MenuCmdItem("-", ""));
			MenuItems.AddRange(InfoItems);
		}

		return MenuItems;
	}

	public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
	{
		return new List<MenuCmdItem>
		{
			new MenuCmdItem("New attachment", Images.ADD, this, typeof(AttachmentSet), null)
		};
	}

	/// <summary>
	/// sNewRecordId starts as the current GUID. Only Duplicate replaces it, with the new GUID or ""
	/// on failure. Any other menu text goes to the base class.
	/// </summary>
	public override void PerformMenuItem(String sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out String sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
	{
		PostProcessMenuCmdItem = null;
		sNewRecordId = GetGUID();

		//variable reuse
		String sGUID, sName;

		sGUID = GetGUID();
		sName = GetName();

		switch (sMenuText)
		{

			case "Duplicate":
				// The prompt's value is used only when a value was entered and it is not empty;
				// otherwise the current name is kept.
				if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered)
					if (!String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
						sName = MenuCmdItem.Prompt.sValue;

				sNewRecordId = Duplicate(sName);
				break;

			case "Rename":
				// Same rule as Duplicate. The chosen name then goes through RenameAndUpdate's
				// unique-name step.
				if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered)
					if (!String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
						sName = MenuCmdItem.Prompt.sValue;

				RenameAndUpdate(sName);
				break;

			default:
				base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
				break;
		}
	}

	public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
	{
		List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

		//Add grid columns here that may not be in the propertydescriptors class below. If any exist,
		//they will be added to the grid when the "Organize fields..." command is invoked.
		GridColumn gc;
		// Preview_Property has no database column. Marking it as an image column lets the grid
		// show the bitmap from GetPropertyObjectValue.
		gc = AddGridColumn(ref AllGridColumns, "Preview_Property", "Preview", "", GridColumn.GRID_TOTAL.GT_NONE);
		gc.ColmType = GridColumn.ColumnType.Image;
		return AllGridColumns;
	}

	public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
	{
		List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
		//THIS FUNCTION OPTIONLLY ADDS FURTHER DEFAULT COLUMNS --NORMALLY--
		FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Name");
		FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Pathname");
		FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Description");
		FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Preview_Property");
		return DefaultGridColumns;
	}

	public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
	{
		// Only the virtual preview column is handled here. It is built from the current record's
		// GUID with the arguments 0 and 64.
		if (sDbColumn == "Preview_Property")
		{
			return GetAttachmentsImage(GetGUID(), 0, 64);
		}

		//at the end of all the columns added to this dataset?
		//then execute the base
		return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
	}

	///update a virtual property
	public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
	{
		// No virtual property is writable here, so every column goes to the base.
		base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
	}

	///runtime combo-box values for specific user prompts
	public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn,
		Boolean bAddAllOption, Boolean bAddNoneOption)
	{
		return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
	}

	public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
	{
		List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

		RecordsetPropertyDescriptor desc;

		// Name and Description share one category, and orders 1 and 2 keep Name first in the
		// property grid.
		desc = new RecordsetPropertyDescriptor(this, "Name", "Name", new Attribute[] {
			new CategorySorterAttribute("Name and Description", 1),
			new System.ComponentModel.DescriptionAttribute("Name of the file to be attached"),
			new System.ComponentModel.BrowsableAttribute(true),
			new PropertyOrderAttribute(1) });
		PropertyDescriptors.Add(desc);

		desc = new RecordsetPropertyDescriptor(this, "Description", "Description", new Attribute[] {
			new CategorySorterAttribute("Name and Description", 1),
			new System.ComponentModel.DescriptionAttribute("Details about the file"),
			new System.ComponentModel.BrowsableAttribute(true),
			new PropertyOrderAttribute(2) } );
		PropertyDescriptors.Add(desc);

		return PropertyDescriptors;
	}

}
}
