/*
 * Loads, edits and saves the company and product branding data in the Varinfo table, using the
 * OleDb data adapter and helpers inherited from BaseDataSet. The constructor wires select, insert,
 * update and delete commands whose positional parameters map to row columns. QueryFirst then swaps
 * in a TOP 1 select, fills the table and fills empty logo blobs from image files on disk.
 * SetupGlobalVarValues and the logo getters read row 0 of the loaded table, so QueryFirst or
 * another fill must run first; the results land in shared GlobalVars fields. Other members supply
 * the grid filter, sort and columns, the property-grid descriptors, and a merge of feature tokens
 * into the top-level user group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;

namespace cysafen
{
  /// <summary>
  /// Data set for the Varinfo table; the logo and branding methods below only read the first row of
  /// the filled table.
  /// </summary>
  public class VarinfoSet : BaseDataSet
  {

    /// <summary>
    /// Sets the table metadata the base class reads, then builds the adapter commands; GlobalVars
    /// is passed to the base class and kept for the GlobalVars writes below.
    /// </summary>
    public VarinfoSet (GlobalVars gv) : base (gv)
    {
      sDbTable = "Varinfo";
      sDbNameColumn = "CoName";
      bEnsureUniqueName = false;
      sImageName = Images.PROPERTIES_ENABLED;
      sDisplayName = "Company Info";
      sDisplayDesc = "Company and product information";

      sDbOrderBy = "Varinfo.[CoName]";

			// This ordered select is only the first one the adapter has; QueryFirst replaces it
			// with an unordered TOP 1 query.
			SelectCommand = new OleDbCommand("SELECT * FROM Varinfo ORDER BY [CoName]", Connection);
      SelectCommand.CommandTimeout = 30;

      // OleDb binds ? placeholders by position, not by name, so the Parameters.Add calls below
      // must follow the SET list exactly, with GUID added last for the WHERE clause; Created is
      // not in the SET list, so an update leaves it unchanged.
      UpdateCommand = new OleDbCommand("UPDATE Varinfo SET Modified = ?, CoName = ?, ProductName = ?, CoContact = ?, CoPhone = ?, CoEmail = ?, CoFax = ?, CoUrl = ?, StoreUrl = ?, CoAddress1 = ?, CoAddress2 = ?, CoCityStZip = ?, About = ?, Notes = ?, Features = ?, YouTubeUrl = ?, SocialUrl1 = ?, SocialUrl2 = ?, SocialUrl3 = ?, SocialUrl4 = ?, ImagePath = ?, ImagePath32 = ?, ImageObject = ?, ImageObject32 = ?, CssVars = ?, BrandUrls = ? WHERE (GUID = ?)", Connection);
      // Each parameter's last argument is the DataRow source column, so the adapter pulls the
      // value from the row being saved.
      UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoName", OleDbType.VarWChar, 255, "CoName"));
      UpdateCommand.Parameters.Add(new OleDbParameter("ProductName", OleDbType.VarWChar, 255, "ProductName"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoContact", OleDbType.VarWChar, 255, "CoContact"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoPhone", OleDbType.VarWChar, 255, "CoPhone"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoEmail", OleDbType.VarWChar, 255, "CoEmail"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoFax", OleDbType.VarWChar, 255, "CoFax"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoUrl", OleDbType.VarWChar, 255, "CoUrl"));
      UpdateCommand.Parameters.Add(new OleDbParameter("StoreUrl", OleDbType.VarWChar, 255, "StoreUrl"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoAddress1", OleDbType.VarWChar, 255, "CoAddress1"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoAddress2", OleDbType.VarWChar, 255, "CoAddress2"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CoCityStZip", OleDbType.VarWChar, 255, "CoCityStZip"));
      // About, CssVars and BrandUrls get a far larger size than the 255 used for the short text
      // fields, so they can hold longer values.
      UpdateCommand.Parameters.Add(new OleDbParameter("About", OleDbType.VarWChar, 1073741823, "About"));
      UpdateCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 255, "Notes"));
      UpdateCommand.Parameters.Add(new OleDbParameter("Features", OleDbType.VarWChar, 255, "Features"));
      UpdateCommand.Parameters.Add(new OleDbParameter("YouTubeUrl", OleDbType.VarWChar, 255, "YouTubeUrl"));
      UpdateCommand.Parameters.Add(new OleDbParameter("SocialUrl1", OleDbType.VarWChar, 255, "SocialUrl1"));
      UpdateCommand.Parameters.Add(new OleDbParameter("SocialUrl2", OleDbType.VarWChar, 255, "SocialUrl2"));
      UpdateCommand.Parameters.Add(new OleDbParameter("SocialUrl3", OleDbType.VarWChar, 255, "SocialUrl3"));
      UpdateCommand.Parameters.Add(new OleDbParameter("SocialUrl4", OleDbType.VarWChar, 255, "SocialUrl4"));
      UpdateCommand.Parameters.Add(new OleDbParameter("ImagePath", OleDbType.VarWChar, 255, "ImagePath"));
      UpdateCommand.Parameters.Add(new OleDbParameter("ImagePath32", OleDbType.VarWChar, 255, "ImagePath32"));
      // Logo bytes go through VarBinary with Int32.MaxValue as the size, so the parameter size
      // does not limit the image blob length.
      UpdateCommand.Parameters.Add(new OleDbParameter("ImageObject", OleDbType.VarBinary, System.Int32.MaxValue, "ImageObject"));
      UpdateCommand.Parameters.Add(new OleDbParameter("ImageObject32", OleDbType.VarBinary, System.Int32.MaxValue, "ImageObject32"));
      UpdateCommand.Parameters.Add(new OleDbParameter("CssVars", OleDbType.VarWChar, 1073741823, "CssVars"));
      UpdateCommand.Parameters.Add(new OleDbParameter("BrandUrls", OleDbType.VarWChar, 1073741823, "BrandUrls"));
      UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

      // The insert also writes GUID and Created, which the update leaves out; as in the update,
      // the parameter order below must match the column list one for one.
      InsertCommand = new OleDbCommand("INSERT INTO Varinfo ([GUID], [Created], [Modified], [CoName], [ProductName], [CoContact], [CoPhone], [CoEmail], [CoFax], [CoUrl], [StoreUrl], [CoAddress1], [CoAddress2], [CoCityStZip], [About], [Notes], [Features], [YouTubeUrl], [SocialUrl1], [SocialUrl2], [SocialUrl3], [SocialUrl4], [ImagePath], [ImagePath32], [ImageObject], [ImageObject32], [CssVars], [BrandUrls]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
      InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
      InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
      InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoName", OleDbType.VarWChar, 255, "CoName"));
      InsertCommand.Parameters.Add(new OleDbParameter("ProductName", OleDbType.VarWChar, 255, "ProductName"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoContact", OleDbType.VarWChar, 255, "CoContact"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoPhone", OleDbType.VarWChar, 255, "CoPhone"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoEmail", OleDbType.VarWChar, 255, "CoEmail"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoFax", OleDbType.VarWChar, 255, "CoFax"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoUrl", OleDbType.VarWChar, 255, "CoUrl"));
      InsertCommand.Parameters.Add(new OleDbParameter("StoreUrl", OleDbType.VarWChar, 255, "StoreUrl"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoAddress1", OleDbType.VarWChar, 255, "CoAddress1"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoAddress2", OleDbType.VarWChar, 255, "CoAddress2"));
      InsertCommand.Parameters.Add(new OleDbParameter("CoCityStZip", OleDbType.VarWChar, 255, "CoCityStZip"));
      InsertCommand.Parameters.Add(new OleDbParameter("About", OleDbType.VarWChar, 1073741823, "About"));
      InsertCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 255, "Notes"));
      InsertCommand.Parameters.Add(new OleDbParameter("Features", OleDbType.VarWChar, 255, "Features"));
      InsertCommand.Parameters.Add(new OleDbParameter("YouTubeUrl", OleDbType.VarWChar, 255, "YouTubeUrl"));
      InsertCommand.Parameters.Add(new OleDbParameter("SocialUrl1", OleDbType.VarWChar, 255, "SocialUrl1"));
      InsertCommand.Parameters.Add(new OleDbParameter("SocialUrl2", OleDbType.VarWChar, 255, "SocialUrl2"));
      InsertCommand.Parameters.Add(new OleDbParameter("SocialUrl3", OleDbType.VarWChar, 255, "SocialUrl3"));
      InsertCommand.Parameters.Add(new OleDbParameter("SocialUrl4", OleDbType.VarWChar, 255, "SocialUrl4"));
      InsertCommand.Parameters.Add(new OleDbParameter("ImagePath", OleDbType.VarWChar, 255, "ImagePath"));
      InsertCommand.Parameters.Add(new OleDbParameter("ImagePath32", OleDbType.VarWChar, 255, "ImagePath32"));
      InsertCommand.Parameters.Add(new OleDbParameter("ImageObject", OleDbType.VarBinary, System.Int32.MaxValue, "ImageObject"));
      InsertCommand.Parameters.Add(new OleDbParameter("ImageObject32", OleDbType.VarBinary, System.Int32.MaxValue, "ImageObject32"));
      InsertCommand.Parameters.Add(new OleDbParameter("CssVars", OleDbType.VarWChar, 1073741823, "CssVars"));
      InsertCommand.Parameters.Add(new OleDbParameter("BrandUrls", OleDbType.VarWChar, 1073741823, "BrandUrls"));

      // Rows are deleted by GUID alone, so the GUID column is the key for both update and delete.
      DeleteCommand = new OleDbCommand("DELETE FROM Varinfo WHERE ([GUID] = ?)", Connection);
      DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

      // The base Fill and Update go through DataAdapter, so these assignments decide which SQL
      // those calls run.
      DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

    /// <summary>
    /// Makes a new VarinfoSet for the same GlobalVars; the new set builds its own commands and
    /// adapter in its constructor.
    /// </summary>
    protected override BaseDataSet CreateInstance ()
    {
      return new VarinfoSet(GlobalVars);
    }

		/// <summary>
		/// Adds nothing to a new row here, so no Varinfo column gets a starting value in this
		/// method.
		/// </summary>
		public override void InitRowEnd(ref DataRow NewRow)
		{
		}

    /// <summary>
    /// Copies the first Varinfo row into GlobalVars. A blank product or company name leaves the
    /// existing app or company name in place, so defaults set elsewhere survive an empty row. Any
    /// exception is swallowed, so fields assigned before the failure keep their new values and the
    /// rest keep their old ones.
    /// </summary>
    public void SetupGlobalVarValues()
    {
			try
			{
        // QueryFirst catches its own errors and returns an empty string, so a failed load falls
        // through to the getters, which then read whatever the table already holds.
        QueryFirst();
				string sProductName = GetProductName();
				if (!string.IsNullOrEmpty(sProductName))
				{
					GlobalVars.sAppName = sProductName;
				}
				string sCoName = GetCoName();
				if (!string.IsNullOrEmpty(sCoName))
				{
					GlobalVars.sCompanyName = sCoName;
				}
				// The main logo data URI is assigned even when empty, so a row without ImageObject
				// clears any earlier value.
				GlobalVars.sVarinfoLogoImageDataUri = GetLogoImageDataUri();
				string sLogo32 = GetLogoImage32DataUri();
				// The 32 logo falls back to the main logo: if ImageObject32 is empty and
				// ImageObject holds a PNG, both GlobalVars fields get the same data:image/png URI.
				GlobalVars.sVarinfoLogoImage32DataUri = !string.IsNullOrEmpty(sLogo32) ? sLogo32 : GlobalVars.sVarinfoLogoImageDataUri;
				GlobalVars.sVarinfoBrandCssVars = GetValue("CssVars");
				GlobalVars.sVarinfoBrandUrls = GetValue("BrandUrls");
			}
			catch (Exception)
			{
			}
    }

		/// <summary>
		/// Loads the first row and returns its GUID, or an empty string on any failure.
		/// SelectCommand is replaced for good, so later fills through this adapter also use the TOP
		/// 1 query instead of the ordered one from the constructor. TOP 1 without ORDER BY leaves
		/// the choice of row to the database.
		/// </summary>
		public string QueryFirst()
    {
      try
      {
        SelectCommand = new OleDbCommand("SELECT TOP 1 * FROM Varinfo", Connection);
        DataAdapter.SelectCommand = SelectCommand;
        Fill();
        // Runs after Fill so it sees the loaded row; it may write logo bytes back to the database
        // before the GUID is read.
        CheckSetImageObjectFromImagePath();
        return GetValue("GUID");
      }
      catch (Exception)
      {
				return "";
      }
    }

    /// <summary>
    /// Data URI for the main logo column; returns an empty string when there is no row or no bytes.
    /// </summary>
    public string GetLogoImageDataUri()
    {
      return GetLogoImageDataUriByColumn("ImageObject");
    }

    /// <summary>
    /// Data URI for the ImageObject32 column, with the same empty-string cases as the main logo.
    /// </summary>
    public string GetLogoImage32DataUri()
    {
      return GetLogoImageDataUriByColumn("ImageObject32");
    }

    /// <summary>
    /// Turns the blob in one column of row 0 into a data URI, choosing the MIME type from the
    /// leading signature bytes. Any failure, such as a missing column, gives an empty string
    /// instead of an exception.
    /// </summary>
    private string GetLogoImageDataUriByColumn(string sObjectColumn)
    {
      try
      {
        DataTable table = Tables[sDbTable];
        if (table == null || table.Rows.Count <= 0)
        {
          return "";
        }

        object objValue = table.Rows[0][sObjectColumn];
        if (objValue == null || objValue == DBNull.Value)
        {
          return "";
        }
        // A column value that is not a byte array, such as a string, gives null here and so an
        // empty result.
        byte[] bytes = objValue as byte[];
        if (bytes == null || bytes.Length == 0)
        {
          return "";
        }

        // The fallback type is used for unknown signatures and for any array shorter than four
        // bytes. For example, a three-byte array FF D8 FF stays application/octet-stream, even
        // though the JPEG test would match it.
        string sMime = "application/octet-stream";
        if (bytes.Length >= 4)
        {
          // The tests run in order, and the first match wins: PNG by four bytes, JPEG and GIF by
          // three, BMP by two.
          if (bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47)
          {
            sMime = "image/png";
          }
          else if (bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF)
          {
            sMime = "image/jpeg";
          }
          else if (bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46)
          {
            sMime = "image/gif";
          }
          else if (bytes[0] == 0x42 && bytes[1] == 0x4D)
          {
            sMime = "image/bmp";
          }
        }

        // A PNG blob becomes "data:image/png;base64," followed by the Base64 text of the whole
        // array.
        return "data:" + sMime + ";base64," + Convert.ToBase64String(bytes);
      }
      catch (Exception)
      {
        return "";
      }
    }

    /// <summary>
    /// Decodes only the main ImageObject blob into a Bitmap; the 32 column is not consulted. It
    /// returns null for no row, an empty blob, or bytes that GDI+ cannot decode, because the Bitmap
    /// constructor's exception is caught.
    /// </summary>
    public Image GetLogoImage()
    {
      try
      {
        DataTable table = Tables[sDbTable];
        if (table == null || table.Rows.Count <= 0)
        {
          return null;
        }

        object objValue = table.Rows[0]["ImageObject"];
        if (objValue == null || objValue == DBNull.Value)
        {
          return null;
        }
        byte[] bytes = objValue as byte[];
        if (bytes == null || bytes.Length == 0)
        {
          return null;
        }

        // GDI+ expects the stream behind a Bitmap to stay readable while the image is used, so the
        // MemoryStream is left open here.
        return new Bitmap(new System.IO.MemoryStream(bytes));
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Fills either empty logo blob from the file named in its path column, and saves only if at
    /// least one blob changed. Errors, including a failed Update, are swallowed.
    /// </summary>
    public void CheckSetImageObjectFromImagePath()
    {
      bool bChanged = false;
      try
      {
        DataTable table = Tables[sDbTable];
        if (table == null || table.Rows.Count <= 0)
        {
          return;
        }

        // The pairs are combined with |= rather than ||, so the second pair is still checked when
        // the first one already changed.
        bChanged |= CheckSetImageObjectFromImagePathPair(table.Rows[0], "ImagePath", "ImageObject");
        bChanged |= CheckSetImageObjectFromImagePathPair(table.Rows[0], "ImagePath32", "ImageObject32");
        if (bChanged)
        {
          Update();
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Returns true only when it has stored new bytes. A non-empty blob already in the column
    /// always wins over the path, so editing the path alone does not replace an existing logo. A
    /// read error from File.ReadAllBytes is not caught here; it reaches the caller's catch.
    /// </summary>
    private bool CheckSetImageObjectFromImagePathPair(DataRow row, string sPathColumn, string sObjectColumn)
    {
      object objValue = row[sObjectColumn];
      if (objValue != null && objValue != DBNull.Value)
      {
        byte[] existingBytes = objValue as byte[];
        if (existingBytes != null && existingBytes.Length > 0)
        {
          return false;
        }
      }

      // A DBNull or non-string path gives null through the as-cast and is treated like an empty
      // path.
      string sImagePath = row[sPathColumn] as string;
      if (string.IsNullOrEmpty(sImagePath) || !System.IO.File.Exists(sImagePath))
      {
        return false;
      }

      byte[] bytes = System.IO.File.ReadAllBytes(sImagePath);
      if (bytes == null || bytes.Length == 0)
      {
        return false;
      }

      SetObjectValue(sObjectColumn, bytes);
      return true;
    }

    /// <summary>
    /// These getters each read one named column through the base GetValue, so their values reflect
    /// whichever row that helper reads after the last fill.
    /// </summary>
    public string GetCoName()
    {
      return GetValue("CoName");
    }

    public string GetProductName()
    {
      return GetValue("ProductName");
    }

    public string GetCoContact()
    {
      return GetValue("CoContact");
    }

    public string GetCoPhone()
    {
      return GetValue("CoPhone");
    }

    public string GetCoEmail()
    {
      return GetValue("CoEmail");
    }

    public string GetCoFax()
    {
      return GetValue("CoFax");
    }

    public string GetCoUrl()
    {
      return GetValue("CoUrl");
    }

    public string GetStoreUrl()
    {
      return GetValue("StoreUrl");
    }

    public string GetCoAddress1()
    {
      return GetValue("CoAddress1");
    }

    public string GetCoAddress2()
    {
      return GetValue("CoAddress2");
    }

    public string GetCoCityStZip()
    {
      return GetValue("CoCityStZip");
    }

    public string GetAbout()
    {
      return GetValue("About");
    }

    /// <summary>
    /// Overrides the base notes accessor so that it reads this table's Notes column.
    /// </summary>
    public override string GetNotes()
    {
      return GetValue("Notes");
    }

    public string GetFeatures()
    {
      return GetValue("Features");
    }

    public string GetYouTubeUrl()
    {
      return GetValue("YouTubeUrl");
    }

    public string GetImagePath()
    {
      return GetValue("ImagePath");
    }

    /// <summary>
    /// Merges the comma-separated Varinfo Features into the top-level user group's Features and
    /// saves only if something was added; all errors are swallowed. The presence check is a
    /// case-insensitive substring test. For example, group "Reports,Export" with Varinfo "export,
    /// Import, " gives "Reports,Export,Import": EXPORT is found, the empty trailing token is
    /// skipped, and Import is added. A token such as "Port" would also count as present, because
    /// REPORTS contains it.
    /// </summary>
    public void CopyFeaturesToTopLevelUserGroup()
    {
      try
      {
        // The Varinfo row is reloaded first, so the merge uses stored values rather than any
        // unsaved edits.
        QueryFirst();
        string sFeatures = GetFeatures();
        if (string.IsNullOrEmpty(sFeatures))
        {
          return;
        }

        UserSet userSet = new UserSet(GlobalVars);
        // An empty result from QueryTopLevelGroup means no group was found, so nothing is merged.
        if (string.IsNullOrEmpty(userSet.QueryTopLevelGroup()))
        {
          return;
        }

        string sGroupFeatures = userSet.GetValue("Features");
        bool bChanged = false;
        string[] features = sFeatures.Split(',');
        foreach (string feature in features)
        {
          string sFeatureToken = feature.Trim();
          if (string.IsNullOrEmpty(sFeatureToken))
          {
            continue;
          }
          if (sGroupFeatures.ToUpper().IndexOf(sFeatureToken.ToUpper()) < 0)
          {
            // A new token goes after a comma, unless the group list is still empty, in which case
            // it becomes the whole list.
            sGroupFeatures = string.IsNullOrEmpty(sGroupFeatures) ? sFeatureToken : (sGroupFeatures + "," + sFeatureToken);
            bChanged = true;
          }
        }

        if (bChanged)
        {
          // The change is written only when at least one token was appended, so an unchanged group
          // causes no database update.
          userSet.SetValue("Features", sGroupFeatures);
          userSet.Update();
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Only the "Item name" filter is applied, and it matches against CoName; any other filter
    /// values are ignored for this table.
    /// </summary>
    public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
    {
      string sWhereClause = "";

      string sItemNameFilterValue = DisplayOptions.GetFilterValue("Item name");
      AddItemNameWhereClause(sItemNameFilterValue, "Varinfo.[CoName]", ref sWhereClause);

      return sWhereClause;
    }

    /// <summary>
    /// The grid sorts ascending by CoName, and sDbNameColumn is set to CoName again in case it was
    /// changed after construction.
    /// </summary>
    public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
    {
      GridColumns columns = base.InitializeGridColumns(Options);

      columns.sSortDbColumn = "Varinfo.[CoName]";
      columns.bSortAscending = true;
      sDbNameColumn = "CoName";

      return columns;
    }

    /// <summary>
    /// The full column list is built from the property descriptors, so a column appears in the grid
    /// only if GetPropertyDescriptors describes it.
    /// </summary>
    public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
    {
      return CreateGridColumnsFromPropertyDescriptors();
    }

    /// <summary>
    /// Adds company name, product name, contact, phone and email, in that order, to whatever
    /// default columns the base class returns.
    /// </summary>
    public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
    {
      List<GridColumn> columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

      FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "Varinfo.[CoName]");
      FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "Varinfo.ProductName");
      FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "Varinfo.CoContact");
      FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "Varinfo.CoPhone");
      FindAndAddGridColumnByDbColumn(AllGridColumns, columns, "Varinfo.CoEmail");

      return columns;
    }

    /// <summary>
    /// Adds descriptors for the editable text columns in four categories: Company, Web, Address and
    /// Notes. Their second CategorySorter arguments run from 1 to 4, and every third argument is 4.
    /// PropertyOrder starts again at 1 in each category. Features, the YouTube and social URLs,
    /// ImagePath32, CssVars, BrandUrls and both image blobs get no descriptor here.
    /// </summary>
    public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
    {
      List<RecordsetPropertyDescriptor> propertyDescriptors = base.GetPropertyDescriptors();

      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Company name", "CoName",
        new CategorySorterAttribute("Company", 1, 4),
        new DescriptionAttribute("Company name"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(1)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Product name", "ProductName",
        new CategorySorterAttribute("Company", 1, 4),
        new DescriptionAttribute("Product name"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(2)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Contact", "CoContact",
        new CategorySorterAttribute("Company", 1, 4),
        new DescriptionAttribute("Primary contact person"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(3)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Phone", "CoPhone",
        new CategorySorterAttribute("Company", 1, 4),
        new DescriptionAttribute("Phone number"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(4)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Email", "CoEmail",
        new CategorySorterAttribute("Company", 1, 4),
        new DescriptionAttribute("Email address"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(5)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Fax", "CoFax",
        new CategorySorterAttribute("Company", 1, 4),
        new DescriptionAttribute("Fax number"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(6)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Website", "CoUrl",
        new CategorySorterAttribute("Web", 2, 4),
        new DescriptionAttribute("Company website URL"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(1)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Store URL", "StoreUrl",
        new CategorySorterAttribute("Web", 2, 4),
        new DescriptionAttribute("Online store URL"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(2)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Address 1", "CoAddress1",
        new CategorySorterAttribute("Address", 3, 4),
        new DescriptionAttribute("Address line 1"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(1)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Address 2", "CoAddress2",
        new CategorySorterAttribute("Address", 3, 4),
        new DescriptionAttribute("Address line 2"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(2)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "City/State/Zip", "CoCityStZip",
        new CategorySorterAttribute("Address", 3, 4),
        new DescriptionAttribute("City, state, and zip code"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(3)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "About", "About",
        new CategorySorterAttribute("Notes", 4, 4),
        new DescriptionAttribute("About this company"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(1)));
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Notes", "Notes",
        new CategorySorterAttribute("Notes", 4, 4),
        new DescriptionAttribute("General notes"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(2)));
      // Changing this path fills ImageObject only through CheckSetImageObjectFromImagePath, and
      // only while that blob is still empty.
      propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Image path", "ImagePath",
        new CategorySorterAttribute("Notes", 4, 4),
        new DescriptionAttribute("Path to company logo image"),
        new BrowsableAttribute(true),
        new PropertyOrderAttribute(3)));

      return propertyDescriptors;
    }
  }

}
