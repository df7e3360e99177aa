using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Drive.v3;
using Drive = Google.Apis.Drive.v3.Data;
using Color = System.Drawing.Color;
using cysafen;

namespace StScheduler
{
	#region GoogleSheetsExporter
	// Exports a scheduled export to a Google Sheet using a Google service account. The service account
	// credentials are loaded from the shared Google integration (GoogleIntegrationSet); formatting
	// (highlight colors, bold/italic, alignment) is applied with per-row formatRequests.
	public class GoogleSheetsServiceAccntExporter
	{
		public GlobalVars GlobalVars;

		public GoogleSheetsServiceAccntExporter(GlobalVars gv)
		{
			this.GlobalVars = gv;
		}

		public bool RunGoogleSheetsExport(ScheduledExportSet Export, out string sStatus, out string sError)
		{
			sStatus = "";
			sError = "";

			string sCanRunError;
			if (!Export.CanRunExport(out sCanRunError))
			{
				sError = sCanRunError;
				PersistResult(Export, "", sError);
				return false;
			}

			string sReportGuid = null;
			DataTable dt = Export.BuildExportDataTable(out sReportGuid, out sError);
			if (dt == null)
			{
				PersistResult(Export, "", sError);
				return false;
			}

			// load the service account credentials from the shared Google integration
			string sSaClientEmail, sSaPrivateKey, sSaPrivateKeyId;
			if (!GoogleIntegrationSet.GetOrCreate(GlobalVars).LoadServiceAccount(out sSaClientEmail, out sSaPrivateKey, out sSaPrivateKeyId))
			{
				sError = "Google service account credentials are not configured. Set them in Tools > Google Integration.";
				PersistResult(Export, "", sError);
				return false;
			}

			string sSheetId = Export.GetGoogleSheetId();
			string sSheetName = Export.GetGoogleSheetName();
			string sDriveFolder = Export.GetGoogleDriveFolder();
			string sUrl = "";

			try
			{
				SheetsService sheetsService = BuildSheetsService(sSaClientEmail, sSaPrivateKey);

				if (!string.IsNullOrEmpty(sSheetId))
				{
					// resolve the target tab's sheetId (gid) so row formatRequests target the correct tab
					int nSheetId = GetSheetId(sheetsService, sSheetId, sSheetName);
					// bClearFirst is true here, so the whole tab is cleared before writing; rows
					// left over from a longer earlier export would otherwise remain below the new
					// data.
					WriteDataTableToSheet(sheetsService, sSheetId, sSheetName, dt, true, nSheetId);
					sUrl = "https://docs.google.com/spreadsheets/d/" + sSheetId;
				}
				else
				{
					// create a new spreadsheet
					string sTitle = Export.GetExportName();
					if (string.IsNullOrEmpty(sTitle))
					{
						sTitle = "FenmeNex Export " + DateTime.Now.ToString("yyyy-MM-dd");
					}

					sUrl = CreateAndPopulateSheet(sheetsService, dt, sTitle, sSheetName);

					// move to the configured Google Drive folder (created if missing) when specified
					if (!string.IsNullOrEmpty(sDriveFolder))
					{
						DriveService driveService = BuildDriveService(sSaClientEmail, sSaPrivateKey);
						string sFolderId = FindOrCreateFolder(driveService, sDriveFolder);
						// The spreadsheet id is recovered from the URL that CreateAndPopulateSheet
						// returns, so that method's URL prefix and this one must stay identical or
						// the id comes out shifted.
						string sNewId = sUrl.Substring("https://docs.google.com/spreadsheets/d/".Length);
						MoveSheetToFolder(driveService, sNewId, sFolderId);
					}
				}
			}
			catch (Exception ex)
			{
				sError = "Google Sheets API error: " + ex.Message;
				PersistResult(Export, "", sError);
				return false;
			}

			sStatus = "Google Sheets: " + Export.GetExportName() + " -> " + sUrl;
			PersistResult(Export, "Exported to: " + sUrl, "");
			return true;
		}

		// Update the last-run status fields on the export.
		private void PersistResult(ScheduledExportSet Export, string sResults, string sError)
		{
			DateTime d = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now, false);
			Export.SetValue("LastExport", d.ToShortDateString() + " " + d.ToShortTimeString());
			Export.SetValue("LastResults", !string.IsNullOrEmpty(sError) ? "Error: " + sError : sResults);
			Export.Update();
		}

		private Google.Apis.Sheets.v4.SheetsService BuildSheetsService(string sSaClientEmail, string sSaPrivateKey)
		{
			ServiceAccountCredential saCredential = new ServiceAccountCredential(
				new ServiceAccountCredential.Initializer(sSaClientEmail)
				{
					Scopes = new[] { SheetsService.Scope.Spreadsheets, DriveService.Scope.DriveFile }
				}.FromPrivateKey(sSaPrivateKey));

			return new SheetsService(new BaseClientService.Initializer()
			{
				HttpClientInitializer = saCredential,
				ApplicationName = "FenmeNex"
			});
		}

		private DriveService BuildDriveService(string sSaClientEmail, string sSaPrivateKey)
		{
			ServiceAccountCredential saCredential = new ServiceAccountCredential(
				new ServiceAccountCredential.Initializer(sSaClientEmail)
				{
					Scopes = new[] { SheetsService.Scope.Spreadsheets, DriveService.Scope.DriveFile }
				}.FromPrivateKey(sSaPrivateKey));

			return new DriveService(new BaseClientService.Initializer()
			{
				HttpClientInitializer = saCredential,
				ApplicationName = "FenmeNex"
			});
		}

		#region Public methods

		// Creates a new Google Spreadsheet on the authenticated account's own Drive. Returns the URL.
		public string CreateAndPopulateSheet(SheetsService Service, DataTable DataTable, string sTitle, string sTabName = "Sheet1")
		{
			Spreadsheet spreadsheet = Service.Spreadsheets.Create(new Spreadsheet
			{
				Properties = new SpreadsheetProperties { Title = sTitle },
				Sheets = new List<Sheet>
				{
					new Sheet { Properties = new SheetProperties { Title = sTabName } }
				}
			}).Execute();

			// The new spreadsheet has exactly one tab, created above, so Sheets[0] is the tab that
			// was just named; a missing SheetId falls back to 0.
			int nSheetId = spreadsheet.Sheets[0].Properties.SheetId ?? 0;
			WriteDataTableToSheet(Service, spreadsheet.SpreadsheetId, sTabName, DataTable, false, nSheetId);
			return "https://docs.google.com/spreadsheets/d/" + spreadsheet.SpreadsheetId;
		}

		// Writes a DataTable (skipping hidden columns) into a sheet tab using ValueInputOption.USERENTERED.
		// Row highlight colors, bold, italic, and name-column left alignment are applied afterwards
		// with formatRequests.
		public void WriteDataTableToSheet(SheetsService Service, string sSpreadsheetId, string sSheetName, DataTable DataTable, bool bClearFirst, int nSheetId = 0)
		{
			// sheet/tab names with spaces or punctuation must be quoted in the range
			string sRange = Regex.IsMatch(sSheetName, @"[^A-Za-z0-9_]")
				? "'" + sSheetName.Replace("'", "''") + "'"
				: sSheetName;
			if (bClearFirst)
			{
				Service.Spreadsheets.Values.Clear(new ClearValuesRequest(), sSpreadsheetId, sRange).Execute();
			}

			// pick visible columns in source order
			List<DataColumn> visibleCols = new List<DataColumn>();
			foreach (DataColumn dc in DataTable.Columns)
			{
				if (!BaseDataSet.IsDataColumnHidden(dc))
				{
					visibleCols.Add(dc);
				}
			}

			// locate the Name column by visible index so its values can be sent with a leading "'"
			int nameColIndex = -1;
			for (int i = 0; i < visibleCols.Count; i++)
			{
				if (visibleCols[i].ColumnName == BaseDataSet.COL_NAME)
				{
					nameColIndex = i;
					break;
				}
			}

			List<IList<object>> values = new List<IList<object>>();

			// header row
			List<object> headerRow = new List<object>();
			foreach (DataColumn dc in visibleCols)
			{
				headerRow.Add(dc.ColumnName);
			}
			values.Add(headerRow);

			// data rows
			foreach (DataRow row in DataTable.Rows)
			{
				List<object> dataRow = new List<object>();
				for (int i = 0; i < visibleCols.Count; i++)
				{
					if (i == nameColIndex)
					{
						// prepend a leading apostrophe to the Name value so Google Sheets keeps it as text
						dataRow.Add("'" + (ToSheetScalar(row[visibleCols[i]]) as string));
					}
					else
					{
						dataRow.Add(ToSheetScalar(row[visibleCols[i]]));
					}
				}
				values.Add(dataRow);
			}

			ValueRange vr = new ValueRange { Values = values };
			// Writing starts at A1 of the named tab, so the header lands in row 0 and data row i
			// lands in grid row i + 1, which is the offset ApplyRowFormatting relies on.
			var updateReq = Service.Spreadsheets.Values.Update(vr, sSpreadsheetId, sRange + "!A1");
			updateReq.ValueInputOption = SpreadsheetsResource.ValuesResource.UpdateRequest.ValueInputOptionEnum.USERENTERED;
			updateReq.Execute();

			// apply row colors + bold + italic + alignment after the values are written
			ApplyRowFormatting(Service, sSpreadsheetId, DataTable, visibleCols.Count, nSheetId, nameColIndex);
		}

		// Returns a tab's sheetId (gid), or 0 when no tab has the given name.
		public int GetSheetId(SheetsService Service, string sSpreadsheetId, string sSheetName)
		{
			// The full spreadsheet metadata is fetched on every call. When no tab matches, 0 is
			// returned, which is also a valid gid, so formatting then goes to whichever tab has
			// gid 0.
			var spreadsheet = Service.Spreadsheets.Get(sSpreadsheetId).Execute();
			foreach (var sh in spreadsheet.Sheets)
			{
				if (sh.Properties.Title == sSheetName)
				{
					return sh.Properties.SheetId ?? 0;
				}
			}
			return 0;
		}

		// Per-data-row formatRequests (backgroundColor + foreground color + bold + italic);
		// only data rows are colored.
		private void ApplyRowFormatting(SheetsService Service, string sSpreadsheetId, DataTable DataTable, int nColCount, int nSheetId, int nNameColIndex = -1)
		{
			if (DataTable == null || DataTable.Rows.Count == 0) return;

			DataTableExporter exporter = new DataTableExporter(GlobalVars);
			List<Request> reqs = new List<Request>();
			Color bkColor = Color.Empty;
			for (int i = 0; i < DataTable.Rows.Count; i++)
			{
				DataRow row = DataTable.Rows[i];

				// row background color resolved by the exporter
				bool bHasBkColor = exporter.GetRowBkColor(DataTable, row, out bkColor);

				// foreground color from the row's text color column via Globals.StringToColor,
				// ignoring the white sentinel
				Color textColor = Color.Empty;
				if (DataTable.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null)
				{
					object oTextColor = row[BaseDataSet.COL_ROWTEXTCOLOR];
					if (oTextColor is Color)
					{
						Color c = (Color)oTextColor;
						// Opaque white counts as "no colour"; white text is never written, so
						// default black text stays in the sheet.
						if (!(c.A == 255 && c.R == 255 && c.G == 255 && c.B == 255)) textColor = c;
					}
					else if (oTextColor != null && !(oTextColor is DBNull))
					{
						String sTextColor = oTextColor.ToString();
						if (!string.IsNullOrEmpty(sTextColor))
						{
							Color parsed = Globals.StringToColor(sTextColor, Color.Black);
							// Strings that fail to parse fall back to black, which is then applied
							// as an explicit foreground colour.
							if (!(parsed.A == 255 && parsed.R == 255 && parsed.G == 255 && parsed.B == 255)) textColor = parsed;
						}
					}
				}

				// taller rows are bold; bold/italic also come from the row's font style column
				bool bBold = exporter.GetRowHeightMultiplier(DataTable, row) > 1.0;
				bool bItalic = false;
				if (DataTable.Columns[BaseDataSet.COL_ROWFONTSTYLE] != null)
				{
					object oFontStyle = row[BaseDataSet.COL_ROWFONTSTYLE];
					if (oFontStyle is FontStyle)
					{
						FontStyle fs = (FontStyle)oFontStyle;
						if ((fs & FontStyle.Bold) != 0) bBold = true;
						if ((fs & FontStyle.Italic) != 0) bItalic = true;
					}
				}

				bool bApplyForeground = textColor != Color.Empty;
				// Rows with nothing to change get no request, keeping the batch small; a table
				// with no formatted rows and no Name column sends no batch at all.
				if (bHasBkColor || bApplyForeground || bBold || bItalic)
				{
					CellFormat cellFormat = new CellFormat();
					List<string> fieldParts = new List<string>();
					if (bHasBkColor)
					{
						cellFormat.BackgroundColor = ToSheetsColor(bkColor);
						fieldParts.Add("backgroundColor");
					}
					if (bApplyForeground || bBold || bItalic)
					{
						cellFormat.TextFormat = new TextFormat();
						if (bApplyForeground)
						{
							cellFormat.TextFormat.ForegroundColor = ToSheetsColor(textColor);
							fieldParts.Add("textFormat.foregroundColor");
						}
						if (bBold)
						{
							cellFormat.TextFormat.Bold = true;
							fieldParts.Add("textFormat.bold");
						}
						if (bItalic)
						{
							cellFormat.TextFormat.Italic = true;
							fieldParts.Add("textFormat.italic");
						}
					}

					reqs.Add(new Request
					{
						RepeatCell = new RepeatCellRequest
						{
							Range = new GridRange
							{
								SheetId = nSheetId,
								StartRowIndex = i + 1, // +1 skip header
								EndRowIndex = i + 2,
								StartColumnIndex = 0,
								EndColumnIndex = nColCount
							},
							Cell = new CellData { UserEnteredFormat = cellFormat },
							Fields = "userEnteredFormat(" + string.Join(",", fieldParts) + ")"
						}
					});
				}
			}

			// name column left alignment
			if (nNameColIndex >= 0)
			{
				reqs.Add(new Request
				{
					RepeatCell = new RepeatCellRequest
					{
						Range = new GridRange
						{
							SheetId = nSheetId,
							StartRowIndex = 0,
							EndRowIndex = DataTable.Rows.Count + 1,
							StartColumnIndex = nNameColIndex,
							EndColumnIndex = nNameColIndex + 1
						},
						Cell = new CellData
						{
							UserEnteredFormat = new CellFormat { HorizontalAlignment = "LEFT" }
						},
						Fields = "userEnteredFormat(horizontalAlignment)"
					}
				});
			}

			// All row and alignment changes go in one BatchUpdate call, so a failure in any
			// request raises out of here and the whole export is reported as failed.
			if (reqs.Count > 0)
			{
				Service.Spreadsheets.BatchUpdate(new BatchUpdateSpreadsheetRequest { Requests = reqs }, sSpreadsheetId).Execute();
			}
		}

		// Returns the id of a folder by path (folders separated by / or \, case-sensitive),
		// creating any missing folders in the path on the way.
		public string FindOrCreateFolder(DriveService DriveService, string sFolderPath)
		{
			// Empty or blank segments are skipped, so "a//b/" and "/a/b" both resolve to a/b; a
			// path with no usable segment returns null.
			string[] parts = sFolderPath.Replace('\\', '/').Split('/');
			string sParentId = null;
			string sFolderId = null;

			foreach (string sRaw in parts)
			{
				string sSegment = sRaw.Trim();
				if (string.IsNullOrEmpty(sSegment))
				{
					continue;
				}

				sFolderId = FindOrCreateFolderSegment(DriveService, sSegment, sParentId);
				sParentId = sFolderId;
			}

			return sFolderId;
		}

		// Finds a child folder by name under the given parent (or at Drive root when parent is null),
		// creating it if missing.
		private string FindOrCreateFolderSegment(DriveService DriveService, string sName, string sParentId)
		{
			// Backslash must be escaped before the apostrophe; doing it the other way round would
			// double the backslash that escapes the quote.
			string sSafeName = sName.Replace("\\", "\\\\").Replace("'", "\\'");

			string sQuery = "mimeType='application/vnd.google-apps.folder' and name='" + sSafeName + "' and trashed=false";
			if (!string.IsNullOrEmpty(sParentId))
			{
				sQuery += " and '" + sParentId + "' in parents";
			}

			var listReq = DriveService.Files.List();
			listReq.Q = sQuery;
			listReq.Fields = "files(id)";
			// With PageSize 1, duplicate folders of the same name resolve to whichever the Drive
			// query returns first.
			listReq.PageSize = 1;

			Drive.FileList found = listReq.Execute();
			if (found.Files != null && found.Files.Count > 0)
			{
				return found.Files[0].Id;
			}

			Drive.File folder = new Drive.File
			{
				Name = sName,
				MimeType = "application/vnd.google-apps.folder"
			};
			if (!string.IsNullOrEmpty(sParentId))
			{
				folder.Parents = new List<string> { sParentId };
			}

			var createReq = DriveService.Files.Create(folder);
			createReq.Fields = "id";
			Drive.File created = createReq.Execute();
			return created.Id;
		}

		// Moves a spreadsheet into a Drive folder (removing it from its current parents).
		public void MoveSheetToFolder(DriveService DriveService, string sSpreadsheetId, string sFolderId)
		{
			var getReq = DriveService.Files.Get(sSpreadsheetId);
			getReq.Fields = "parents";
			Drive.File existing = getReq.Execute();
			// All current parents are removed, so the file ends up only in the target folder; with
			// no parents the remove list is empty.
			string sRemove = existing.Parents != null ? string.Join(",", existing.Parents) : "";

			var updateReq = DriveService.Files.Update(new Drive.File(), sSpreadsheetId);
			updateReq.AddParents = sFolderId;
			updateReq.RemoveParents = sRemove;
			updateReq.Fields = "id, parents";
			updateReq.Execute();
		}

		// System.Drawing.Color -> Sheets API color (float components 0..1).
		private static Google.Apis.Sheets.v4.Data.Color ToSheetsColor(Color c)
		{
			// Alpha is always sent as fully opaque, whatever c.A holds. Example: R 128 becomes 128
			// / 255, about 0.502.
			return new Google.Apis.Sheets.v4.Data.Color
			{
				Red = c.R / 255.0f,
				Green = c.G / 255.0f,
				Blue = c.B / 255.0f,
				Alpha = 1.0f
			};
		}

		// Cell value converter: null -> empty string; string/bool/numeric types pass through
		// untouched; DateTime as a locale-neutral literal; anything else ToString-ed.
		private static object ToSheetScalar(object val)
		{
			if (val == null || val is DBNull) return "";
			if (val is string) return val;
			if (val is bool) return val;
			if (val is int || val is long || val is double || val is float || val is decimal || val is short) return val;
			// A fixed yyyy-MM-dd HH:mm:ss format does not depend on the machine's culture; with
			// USERENTERED the sheet may parse it as a date.
			if (val is DateTime) return ((DateTime)val).ToString("yyyy-MM-dd HH:mm:ss");
			// Types not listed here, such as byte or Guid, are sent as text.
			return Convert.ToString(val) ?? "";
		}

		#endregion
	}
	#endregion

	#region GoogleSheetsImporter
	// Imports a Google Sheet using a Google service account. Uses ValuesResource.GetRequest.Execute()
	// to read rows directly - no file stream needed.
	public class GoogleSheetsServiceAccntImporter
	{
		public GlobalVars GlobalVars;

		public GoogleSheetsServiceAccntImporter(GlobalVars gv)
		{
			this.GlobalVars = gv;
		}

		// Entry point: reads the configured spreadsheet and imports it through ImportRecordset
		// (first row must contain the column names).
		public bool RunGoogleSheetsImport(ScheduledImportSet Import, out string sStatus, out string sError)
		{
			sStatus = "";
			sError = "";

			string sCanRunError;
			if (!Import.CanRunImport(out sCanRunError))
			{
				sError = sCanRunError;
				PersistResult(Import, "", sError);
				return false;
			}

			string sSaClientEmail, sSaPrivateKey, sSaPrivateKeyId;
			if (!GoogleIntegrationSet.GetOrCreate(GlobalVars).LoadServiceAccount(out sSaClientEmail, out sSaPrivateKey, out sSaPrivateKeyId))
			{
				sError = "Google service account credentials are not configured. Set them in Tools > Google Integration.";
				PersistResult(Import, "", sError);
				return false;
			}

			string sSheetId = Import.GetGoogleSheetId();
			string sSheetName = Import.GetGoogleSheetName();
			string sImportType = Import.GetImportRecordsetType();
			DataTable dt;

			try
			{
				SheetsService sheetsService = BuildSheetsService(sSaClientEmail, sSaPrivateKey);
				string sErrorOut;
				dt = ReadSheetData(sheetsService, sSheetId, sSheetName, out sErrorOut);
				if (dt == null)
				{
					sError = sErrorOut;
					PersistResult(Import, "", sError);
					return false;
				}
			}
			catch (Exception ex)
			{
				sError = "Google Sheets API error: " + ex.Message;
				PersistResult(Import, "", sError);
				return false;
			}

			List<string> lines = DataTableToLines(dt);

			int nImported = 0;
			int nNew = 0;
			ImportRecordset ir = new ImportRecordset(GlobalVars);
			// Lines are split on ',', which is why DataTableToLines replaces commas inside values
			// with spaces.
			ir.ImportRecords(sImportType, lines, ',', out nImported, out nNew, out sError);

			// The updated count is derived as imported minus new, e.g. 10 imported with 3 new
			// reports 7 updated.
			string sResults = "Imported " + nImported + " records (" + nNew + " new, " + (nImported - nNew) + " updated)";
			if (!string.IsNullOrEmpty(sError))
			{
				sResults = sError;
			}

			string sUrl = "https://docs.google.com/spreadsheets/d/" + sSheetId;
			sStatus = "Google Sheets: " + Import.GetImportName() + " <- " + sUrl + ", " + sResults;
			// On error, sResults already holds the error text, so LastResults stores "Error: "
			// followed by that text.
			PersistResult(Import, sResults, string.IsNullOrEmpty(sError) ? "" : sError);

			//CHECK EMAIL
			string sTo = "";
			string sSubj = "";
			Import.CheckSendImportResultsEmail(Import.GetImportName(), sResults, out sTo, out sSubj);

			// PersistResult and the result email have already run by this point, so they happen
			// whether or not the import reported an error.
			return string.IsNullOrEmpty(sError);
		}

		private void PersistResult(ScheduledImportSet Import, string sResults, string sError)
		{
			DateTime d = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now, false);
			Import.SetValue("LastImport", d.ToShortDateString() + " " + d.ToShortTimeString());
			Import.SetValue("LastResults", !string.IsNullOrEmpty(sError) ? "Error: " + sError : sResults);
			Import.Update();
		}

		private SheetsService BuildSheetsService(string sSaClientEmail, string sSaPrivateKey)
		{
			ServiceAccountCredential saCredential = new ServiceAccountCredential(
				new ServiceAccountCredential.Initializer(sSaClientEmail)
				{
					Scopes = new[] { SheetsService.Scope.SpreadsheetsReadonly }
				}.FromPrivateKey(sSaPrivateKey));

			return new SheetsService(new BaseClientService.Initializer()
			{
				HttpClientInitializer = saCredential,
				ApplicationName = "FenmeNex"
			});
		}

		#region Public methods (used by RunGoogleSheetsImport)

		// Reads a sheet tab into a DataTable (first row = column names, remaining rows = data).
		// Rows that are entirely empty cells are skipped.
		public DataTable ReadSheetData(SheetsService Service, string sSpreadsheetId, string sSheetName, out string sError)
		{
			sError = "";
			try
			{
				// sheet/tab names with spaces or punctuation must be quoted in the range
				string sRange = Regex.IsMatch(sSheetName, @"[^A-Za-z0-9_]")
					? "'" + sSheetName.Replace("'", "''") + "'"
					: sSheetName;
				var getReq = Service.Spreadsheets.Values.Get(sSpreadsheetId, sRange);
				// FORMATTEDVALUE so values come back as the displayed strings
				getReq.ValueRenderOption = SpreadsheetsResource.ValuesResource.GetRequest.ValueRenderOptionEnum.FORMATTEDVALUE;
				ValueRange vr = getReq.Execute();

				if (vr.Values == null || vr.Values.Count == 0)
				{
					sError = "The sheet is empty.";
					return null;
				}

				IList<object> headerRow = vr.Values[0];
				if (headerRow.Count == 0)
				{
					sError = "The first row is empty. The first row must contain column headers.";
					return null;
				}

				DataTable dt = new DataTable();
				foreach (object oCol in headerRow)
				{
					// Duplicate header text makes Columns.Add throw, which the catch turns into an
					// error result.
					dt.Columns.Add(oCol?.ToString() ?? "");
				}

				for (int i = 1; i < vr.Values.Count; i++)
				{
					IList<object> rowVals = vr.Values[i];

					// skip fully-empty rows
					bool bEmpty = true;
					foreach (object oVal in rowVals)
					{
						if (oVal != null && !string.IsNullOrEmpty(oVal.ToString()))
						{
							bEmpty = false;
							break;
						}
					}
					if (bEmpty) continue;

					DataRow newRow = dt.NewRow();
					// The API omits trailing empty cells, so short rows are padded with ""; cells
					// beyond the header width are dropped.
					for (int j = 0; j < dt.Columns.Count; j++)
					{
						newRow[j] = j < rowVals.Count ? (rowVals[j]?.ToString() ?? "") : "";
					}
					dt.Rows.Add(newRow);
				}

				return dt;
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return null;
			}
		}

		// Converts a DataTable to CSV lines (header + data rows). Commas in field values are replaced
		// with a space so ImportRecordset can split correctly.
		private static List<string> DataTableToLines(DataTable dt)
		{
			List<string> lines = new List<string>();

			List<string> aTempFields = new List<string>();
			foreach (DataColumn dc in dt.Columns)
			{
				// Replacing commas means a value like "1,000" is imported as "1 000"; quotes are
				// not escaped.
				aTempFields.Add(dc.ColumnName.Replace(",", " "));
			}
			lines.Add(string.Join(",", aTempFields));

			foreach (DataRow row in dt.Rows)
			{
				List<string> aRowFields = new List<string>();
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					aRowFields.Add((row[i]?.ToString() ?? "").Replace(",", " "));
				}
				lines.Add(string.Join(",", aRowFields));
			}

			return lines;
		}

		#endregion
	}
	#endregion

}
