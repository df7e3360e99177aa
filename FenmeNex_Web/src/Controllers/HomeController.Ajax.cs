/*
 * Serves the browser's AJAX calls for attachment images, report image upload and delete, inventory
 * locations, bill-of-materials edits, billing date ranges and record pick lists. Each action
 * answers with a JSON object whose result flag is true on success, and whose message carries
 * either a value to echo back or an error text. Nearly every action first calls
 * CheckReestablishDatabaseConnectionAndSession and then reads the session's GlobalVars, which it
 * hands to the data-set classes that do the database work, so that call must stay ahead of any
 * session read. Record lists are resolved from a content type or table name to a BaseDataSet
 * subtype, queried, turned into TreeListItem choices and rendered as menu JSON, a mini tree view
 * or an HTML select. Each JsonResult action catches every exception and returns it as a failure,
 * with the stack trace passed through ReplaceDirectoriesWithCodebase, and all replies allow GET.
 */
using Google.Apis.Drive.v3;
using Intuit.Ipp.DataService;
using Intuit.Ipp.QueryFilter;
using Newtonsoft.Json;
using rptdata;
using cysafen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using static cysafen.BaseDataSet;
using static cysafen.GlobalVars;
using GSI = Google.Apis.Sheets.v4.Data;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using static System.Collections.Specialized.BitVector32;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Json;
using System.Drawing.Imaging;
using Google.Apis.Auth.OAuth2.Flows;
using static FenmeNex_Web.Models.ModelReport;
using Intuit.Ipp.OAuth2PlatformClient;
using Ipp = Intuit.Ipp.Data;
using System.Security.Policy;
using FenmeNex_Web.Models;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Resolves Attachment in one of two ways. If it names a file that exists on the server's
        /// disk, the bitmap is loaded from that path; otherwise it is taken as an attachment record
        /// id and the image is fetched through AttachmentSet. Either way the image is encoded as a
        /// base64 URL string and returned with PathName, FileName and FileType. Example:
        /// 'D:\files\receipt.png' found on disk gives PathName 'D:\files\receipt.png', FileName
        /// 'receipt.png' and FileType 'png'.
        /// </summary>
        public JsonResult AjaxGetAttachmentImage( string Attachment )
        {
            try
            {
                // Must run before the session globals are read on the next line; every action that
                // touches the database keeps this same order.
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                Image oImage = null;
                // filePath feeds the name and extension in the reply and pathName is echoed back.
                // Both start as the raw argument and are replaced only when a record supplies a
                // name.
                String filePath = Attachment;
                String pathName = Attachment;
                // The file-system test comes first, so a string that is both an existing path and
                // a record id is always treated as a path.
                if( System.IO.File.Exists( Attachment ) == true )
                {
                    oImage = new Bitmap( Attachment );
                }
                else
                {
                    AttachmentSet oAttachmentSet = new AttachmentSet( oGlobalVars );
                    // A zero count means no attachment record matches, and this is reported before
                    // any image lookup is tried.
                    int iRecords = oAttachmentSet.QueryById( Attachment );
                    if( iRecords == 0 )
                    {
                        return Json( new { result = false, message = "No recordset for: '" + Attachment + "'" }, JsonRequestBehavior.AllowGet );
                    }
                    filePath = oAttachmentSet.GetName();
                    // When the record has no stored name, the id itself is used as the file name,
                    // so FileName becomes the id and FileType is whatever follows its last dot,
                    // often empty.
                    if( string.IsNullOrEmpty( filePath ) == true )
                    {
                        filePath = Attachment;
                    }
                    pathName = filePath;
                    // The image is looked up by the record's GUID, not by the Attachment string
                    // the caller sent.
                    oImage = oAttachmentSet.GetAttachmentImage( oAttachmentSet.GetGUID() );
                }
                // Both branches meet here. The Bitmap constructor throws rather than returning
                // null, so a null at this point comes from GetAttachmentImage.
                if( oImage == null )
                {
                    return Json( new { result = false, message = "No image for: '" + Attachment + "'" }, JsonRequestBehavior.AllowGet );
                }
                // An empty encoding is reported separately from a missing image, so the client can
                // tell the two cases apart by their message.
                string sUrlStringJpg = Images.GetBase64UrlString( oImage );
                if( string.IsNullOrEmpty( sUrlStringJpg ) == true )
                {
                    return Json( new { result = false, message = "No image data: '" + Attachment + "'" }, JsonRequestBehavior.AllowGet );
                }
                String fileName = System.IO.Path.GetFileName( filePath );
                String fileType = System.IO.Path.GetExtension( filePath );
                // GetExtension keeps the leading dot, so '.jpg' becomes 'jpg'; a name with no
                // extension gives an empty FileType.
                fileType = fileType.Replace( ".", "" );
                return Json( new { result = true, UrlString = sUrlStringJpg, PathName = pathName, FileName = fileName, FileType = fileType, message = "Success" }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "BeginSubmitTimesheet Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }             
        }

        /// <summary>
        /// Accepts a multipart post and stores the first uploaded file as the image of a report
        /// display object, with the target table and record taken from the dbtable and recordid
        /// form fields. Only the first file and the first key in Request.Files are used. Each
        /// missing or empty piece is rejected with its own message before any bytes are read.
        /// </summary>
        public JsonResult AjaxUploadImageFile()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                // An empty upload and a missing key are checked separately, so the caller learns
                // which part of the form was absent.
                if( Request.Files == null || Request.Files.Count == 0 )
                {
                    return Json( new { result = false, message = "No files were uploaded" }, JsonRequestBehavior.AllowGet );
                }
                if( Request.Files.Keys == null || Request.Files.Keys.Count == 0 )
                {
                    return Json( new { result = false, message = "The key value for the uploaded file was missing" }, JsonRequestBehavior.AllowGet );
                }
                HttpPostedFileBase oFile = Request.Files[ 0 ];
                String sKeyFile = Request.Files.Keys[ 0 ];
                if( oFile == null || oFile.ContentLength == 0 )
                {
                    return Json( new { result = false, message = "The uploaded file was zero-length" }, JsonRequestBehavior.AllowGet );
                }
                if( string.IsNullOrEmpty( sKeyFile ) == true )
                {
                    return Json( new { result = false, message = "The key value for the uploaded file was empty" }, JsonRequestBehavior.AllowGet );
                }
                // The buffer is sized from ContentLength, which was checked above to be non-zero,
                // so no zero-length array is allocated here.
                Byte[] bytes = new Byte[ oFile.ContentLength ];
                int iCount = oFile.InputStream.Read( bytes, 0, oFile.ContentLength );
                if( iCount == 0 )
                {
                    return Json( new { result = false, message = "The uploaded file could not be read" }, JsonRequestBehavior.AllowGet );
                }
                // ContentType here is a form field chosen by the client, not the HTTP content type
                // of the uploaded file.
                string sType = Request.Form[ "ContentType" ];
                string sValueString = Request.Form[ "ValueString" ];
                string sDbTable = Request.Form[ "dbtable" ];
                string sRecordId = Request.Form[ "recordid" ];

                // Four spellings select the report path: the REPORTVIEW enum name, the full type
                // names of RptObject and DisplayObject, and 'rptdata.rptobject' in any letter
                // case. Any other value is refused in the else branch.
                if( sType == cysafen.BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString() || 
                    sType == typeof( RptObject ).ToString() ||
                    sType == typeof( DisplayObject ).ToString() ||
                    sType.ToLower() == "rptdata.rptobject" )
                {
                    String sPathname;
                    FenmeNex_Web.Models.ModelReport oReportModel = new FenmeNex_Web.Models.ModelReport();
                    // The model's sPathname is set to the table name before the call, and the
                    // call's out string comes back in sPathname. On failure that out string is
                    // returned as the error message.
                    oReportModel.sPathname = sDbTable;
                    bool bRet = oReportModel.UploadImageDisplayObject( sDbTable, sRecordId, bytes, oFile.FileName, out sPathname );
                    if( bRet == false )
                    {
                        return Json( new { result = false, message = sPathname }, JsonRequestBehavior.AllowGet );
                    }
                    return Json( new { result = true, message = "Success" }, JsonRequestBehavior.AllowGet );
                }
                else
                {
                    return Json( new { result = false, message = "Upload not supported for ContentType: " + sType }, JsonRequestBehavior.AllowGet );
                }
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxUploadImageFile: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>   Ajax request for deleting a content image. </summary>
        /// <param name="ContentType">  Type of the content. </param>
        /// <param name="ValueString">  The value string. </param>
        /// <param name="DbTable">      The database table. </param>
        /// <param name="RecordId">     Identifier for the record. </param>
        /// <returns>   A JsonResult object: <para>
        /// result		: true/false: Has error (true) or not (false) </para> <para>
        /// message		: Success, or an error message string. </para> </returns>
        public JsonResult AjaxDeleteContentImage( string ContentType, string ValueString, string DbTable, string RecordId )
        {
            // result is true on success and false on any failure, the same convention as the other
            // actions in this class.
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

                // Uses the same four content type spellings as AjaxUploadImageFile, so both lists
                // need to change together to keep upload and delete matched.
                if( ContentType == cysafen.BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString() ||
                    ContentType == typeof( RptObject ).ToString() ||
                    ContentType == typeof( DisplayObject ).ToString() ||
                    ContentType.ToLower() == "rptdata.rptobject" )
                {
                    String sPathname;
                    FenmeNex_Web.Models.ModelReport oReportModel = new FenmeNex_Web.Models.ModelReport();
                    oReportModel.sPathname = DbTable;
                    // DeleteImageDisplayObject receives only the table and the record id. As with
                    // upload, its out string becomes the error text when it returns false.
                    bool bRet = oReportModel.DeleteImageDisplayObject( DbTable, RecordId, out sPathname );
                    if( bRet == false )
                    {
                        return Json( new { result = false, message = sPathname }, JsonRequestBehavior.AllowGet );
                    }
                    return Json( new { result = true, message = "Success" }, JsonRequestBehavior.AllowGet );
                }
                else
                {
                    return Json( new { result = false, message = "Delete not supported for ContentType: " + ContentType }, JsonRequestBehavior.AllowGet );
                }
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxDeleteContentImage: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Adds a named location under the inventory record RecordId and refuses a Location already
        /// present for that record. On success the location name is echoed as the message.
        /// </summary>
        public JsonResult AjaxAddInventoryLocation( string DbTable, string RecordId, string Location )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                InventoryLocationSet oInventoryLocationSet = new InventoryLocationSet( oGlobalVars );
                // QueryByLocation returns a record id for an existing record and location pair, or
                // an empty value when none exists; this is what makes the check a duplicate test.
                string sRecordId = oInventoryLocationSet.QueryByLocation( RecordId, Location );
                if( string.IsNullOrEmpty( sRecordId ) == false )
                {
                    return Json( new { result = false, message = "The location already exists: " + Location }, JsonRequestBehavior.AllowGet );
                }
                // A new set object is used for the insert rather than the one that ran the lookup.
                oInventoryLocationSet = new InventoryLocationSet( oGlobalVars );
                oInventoryLocationSet.CreateNewInventoryLocation( Location, 0.0, RecordId );
                return Json( new { result = true, message = Location }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxAddInventoryLocation Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }                

        /// <summary>
        /// Mirror of the add action: the same record and location lookup must find a match, and
        /// that match is then deleted.
        /// </summary>
        public JsonResult AjaxDeleteInventoryLocation( string DbTable, string RecordId, string Location )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                InventoryLocationSet oInventoryLocationSet = new InventoryLocationSet( oGlobalVars );
                string sRecordId = oInventoryLocationSet.QueryByLocation( RecordId, Location );
                if( string.IsNullOrEmpty( sRecordId ) == true )
                {
                    return Json( new { result = false, message = "The location does not exist: " + Location }, JsonRequestBehavior.AllowGet );
                }
                // DeleteRecord is called on the instance that just ran QueryByLocation, unlike the
                // add path, which switches to a fresh instance before writing.
                oInventoryLocationSet.DeleteRecord();
                return Json( new { result = true, message = Location }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxDeleteInventoryLocation Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Applies a single column edit to the inventory location loaded by RecordId. ColumnKey,
        /// OldValue and NewValue are passed to UpdateValue unchanged.
        /// </summary>
        public JsonResult AjaxUpdateInventoryLocation( string RecordId, string ColumnKey, string OldValue, string NewValue )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                // The record is requested by id with true as the second argument; a null result
                // means it could not be loaded and is reported before any update.
                InventoryLocationSet oInventoryLocationSet = new BaseDataSet( oGlobalVars ).GetInventoryLocationSet( RecordId, true );
                if( oInventoryLocationSet == null )
                {
                    return Json( new { result = false, message = "Inventory location cannot be loaded: " + RecordId }, JsonRequestBehavior.AllowGet );
                }
                oInventoryLocationSet.UpdateValue( ColumnKey, OldValue, NewValue );
                // NewValue is echoed so the client can show the value it just sent.
                return Json( new { result = true, message = NewValue }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxModifyInventoryLocation Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// The bill-of-materials actions share one shape. Each loads the InventorySet of the BOM
        /// owner, calls its method with the item name, the item id and the owner id again, and
        /// returns the out error text when the method returns false.
        /// </summary>
        public JsonResult AjaxAddInventoryItemToBom( string ToAddInventoryName, string ToAddInventoryId, string AddToInventoryBomId )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                // The owner record is loaded with the BOM id, and that same id is passed again to
                // AddInventoryItemToBom.
                InventorySet oInventorySet = new BaseDataSet( oGlobalVars ).GetInventorySet( AddToInventoryBomId, true );
                if( oInventorySet == null )
                {
                    return Json( new { result = false, message = "Inventory record cannot be loaded for ID: " + AddToInventoryBomId }, JsonRequestBehavior.AllowGet );
                }
                string sErrorMessage = "";
                bool bRet = oInventorySet.AddInventoryItemToBom( ToAddInventoryName, ToAddInventoryId, AddToInventoryBomId, out sErrorMessage );
                if( bRet == false )
                {
                    return Json( new { result = false, message = sErrorMessage }, JsonRequestBehavior.AllowGet );
                }
                // Success returns only the result flag with no message, unlike the location
                // actions, which echo a value.
                return Json( new { result = true }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxAddInventoryItemToBom Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Removes an item from the BOM of RemoveFromInventoryBomId, following the same load, call
        /// and report steps as AjaxAddInventoryItemToBom.
        /// </summary>
        public JsonResult AjaxRemoveInventoryItemFromBom( string ToRemoveInventoryName, string ToRemoveInventoryId, string RemoveFromInventoryBomId )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                InventorySet oInventorySet = new BaseDataSet( oGlobalVars ).GetInventorySet( RemoveFromInventoryBomId, true );
                if( oInventorySet == null )
                {
                    return Json( new { result = false, message = "Inventory record cannot be loaded for ID: " + RemoveFromInventoryBomId }, JsonRequestBehavior.AllowGet );
                }
                string sErrorMessage = "";
                bool bRet = oInventorySet.RemoveInventoryItemFromBom( ToRemoveInventoryName, ToRemoveInventoryId, RemoveFromInventoryBomId, out sErrorMessage );
                if( bRet == false )
                {
                    return Json( new { result = false, message = sErrorMessage }, JsonRequestBehavior.AllowGet );
                }
                return Json( new { result = true }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxRemoveInventoryItemFromBom Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Moves an item within the BOM of MoveWithinInventoryBomId in the direction given by
        /// MoveUp. MoveUp arrives as text and is converted before the owner record is loaded.
        /// </summary>
        public JsonResult AjaxMoveInventoryBomItem( string ToMoveInventoryName, string ToMoveInventoryId, string MoveWithinInventoryBomId, string MoveUp )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                // The text is converted once here, and bMoveUp is passed unchanged to
                // MoveInventoryBomItem as its direction flag.
                bool bMoveUp = Globals.StringToBool( MoveUp );
                InventorySet oInventorySet = new BaseDataSet( oGlobalVars ).GetInventorySet( MoveWithinInventoryBomId, true );
                if( oInventorySet == null )
                {
                    return Json( new { result = false, message = "Inventory record cannot be loaded for ID: " + MoveWithinInventoryBomId }, JsonRequestBehavior.AllowGet );
                }
                string sErrorMessage = "";
                bool bRet = oInventorySet.MoveInventoryBomItem( ToMoveInventoryName, ToMoveInventoryId, MoveWithinInventoryBomId, bMoveUp, out sErrorMessage );
                if( bRet == false )
                {
                    return Json( new { result = false, message = sErrorMessage }, JsonRequestBehavior.AllowGet );
                }
                return Json( new { result = true }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxMoveInventoryBomItem Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Changes an item's quantity inside the BOM of ChangeInventoryBomId. NewValue stays text
        /// here, so any parsing or range check on the quantity happens inside
        /// ChangeInventoryBomItemQty.
        /// </summary>
        public JsonResult AjaxChangeInventoryBomItemQty( string ToChangeInventoryName, string ToChangeInventoryId, string ChangeInventoryBomId, string NewValue )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                InventorySet oInventorySet = new BaseDataSet( oGlobalVars ).GetInventorySet( ChangeInventoryBomId, true );
                if( oInventorySet == null )
                {
                    return Json( new { result = false, message = "Inventory record cannot be loaded for ID: " + ChangeInventoryBomId }, JsonRequestBehavior.AllowGet );
                }
                string sErrorMessage = "";
                bool bRet = oInventorySet.ChangeInventoryBomItemQty( ToChangeInventoryName, ToChangeInventoryId, ChangeInventoryBomId, NewValue, out sErrorMessage );
                if( bRet == false )
                {
                    return Json( new { result = false, message = sErrorMessage }, JsonRequestBehavior.AllowGet );
                }
                return Json( new { result = true }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxRemoveInventoryItemFromBom Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>	Gets inventory items context menu. For reading and modifying the inventory items. </summary>
        /// <param name="RecordId">		 The record identifier (e.g., Deck of cards record identifier)</param>
        /// <param name="PerformMenuAction"> Name of the perform menu action function (e.g., PerformInventoryMenuAction) </param>
        /// <returns>   The inventory items context menu. </returns>
        public JsonResult AjaxGetRecordItemsContentMenu( string ContentType, string TableName, string RecordId, string PerformMenuAction )
        {
            // Builds a context menu with one entry per choice of the resolved record type, each
            // entry wired to the client action named by PerformMenuAction.
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

                bool bHasImages = false;
                bool bHasAttachments = false;
                bool bHasDateRanges = false;
                bool bHasSerialNumber = false;
                // The content type is tried first, and only when it maps to no record type is
                // TableName used to find one.
                Type infoType = BaseDataSet.GetRecordInfoFromContentType( ContentType, out bHasImages, out bHasAttachments, out bHasDateRanges, out bHasSerialNumber );
                if( infoType == null )
                {
                    infoType = new BaseDataSet( oGlobalVars ).GetRecordInfoFromTable( TableName );
                }
                if( infoType != null )
                {
                    // The resolved type must have a constructor taking a GlobalVars;
                    // CreateInstance throws otherwise, and the catch turns that into a failure
                    // reply.
                    dynamic infoInstance = Activator.CreateInstance( infoType, oGlobalVars );
                    // A type that does not derive from BaseDataSet skips the menu and falls
                    // through to the generic failure at the end.
                    if( infoInstance is BaseDataSet oBaseDataSet )
                    {
                        // QueryAll fills the set the choices are read from, unlike the narrower
                        // queries used by the tree view helper.
                        oBaseDataSet.QueryAll();
                        TypeConverter.StandardValuesCollection oItemList = oBaseDataSet.GetPropertyComboBoxListChoices( "", false, false );
                        // A null list and an empty list are reported separately: null means the
                        // list could not be built, and zero means there was nothing to show.
                        if( oItemList == null )
                        {
                            return Json( new { result = false, message = "AjaxGetRecordItemsContentMenu failed to create MenuList for ContentType: " + ContentType }, JsonRequestBehavior.AllowGet );
                        }
                        if( oItemList.Count == 0 )
                        {
                            return Json( new { result = false, message = "No items to display" }, JsonRequestBehavior.AllowGet );
                        }
                        List<MenuCmdItem> oMenuList = new List<MenuCmdItem>();
                        // The foreach casts each element to TreeListItem, so any other element
                        // type throws and is reported by the catch.
                        foreach( TreeListItem oItem in oItemList )
                        {
                            String sToolTip = oItem.Text;
                            String sItem = oItem.ValueText;
                            // The item's Text becomes the tooltip and its ValueText becomes the
                            // value passed back through PerformMenuAction, both packed as
                            // anonymous objects in the menu item's argument array.
                            MenuCmdItem oMenuItem = new MenuCmdItem( oItem, PerformMenuAction, new object[] { new { ValueString = sItem }, new { ToolTip = sToolTip } } );
                            oMenuList.Add( oMenuItem );
                        }
                        // The content under the HtmlString key comes from
                        // BuildJsonStringFromMenuItems, despite the key's name.
                        String sMenuHtml = BuildJsonStringFromMenuItems( oMenuList );
                        return Json( new { result = true, HtmlString = sMenuHtml }, JsonRequestBehavior.AllowGet );
                    }
                }
                return Json( new { result = false, message = "AjaxGetRecordItemsContentMenu failed for ContentType: " + ContentType }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxGetInventoryItemsMenu Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// JSON wrapper over GetRecordItemsAsMiniHtmlTreeView: a non-empty error string means
        /// failure, otherwise the HTML and the item count are returned. Example: a content type and
        /// table name that resolve to no record type leave sError empty and return '', so the
        /// client gets result true with an empty HtmlString and ListCount 0.
        /// </summary>
        public JsonResult AjaxGetRecordItemsAsMiniHtmlTreeView( string ContentType, string TableName, string RecordId, string OnClickFunction, string OnDragStartFunction, string FilterJsonString )
        {
            try
            {
                string sError = "";
                int nListCount = 0;
                string sHtml = GetRecordItemsAsMiniHtmlTreeView( ContentType, TableName, RecordId, OnClickFunction, OnDragStartFunction, FilterJsonString, out nListCount, out sError );
                if( string.IsNullOrEmpty( sError ) == false )
                {
                    return Json( new { result = false, message = sError }, JsonRequestBehavior.AllowGet );
                }
                else
                {
                    return Json( new { result = true, HtmlString = sHtml, ListCount = nListCount }, JsonRequestBehavior.AllowGet );
                }
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxGetRecordItemsAsMiniHtmlTreeView Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Builds the mini tree view for a record type using one of three queries. It runs a custom
        /// SELECT when FilterJsonString yields a WHERE clause, QueryActive when a filter is given
        /// but yields no WHERE clause, and QueryActiveAndCanScanBarcode when no filter is given.
        /// Errors come back through sError rather than exceptions, and nListCount is the flat item
        /// count.
        /// </summary>
        public string GetRecordItemsAsMiniHtmlTreeView( string ContentType, string TableName, string RecordId, string OnClickFunction, string OnDragStartFunction, string FilterJsonString, out int nListCount, out string sError )
        {
            CheckReestablishDatabaseConnectionAndSession();

            GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
            sError = "";
            nListCount = 0;

            bool bHasImages = false;
            bool bHasAttachments = false;
            bool bHasDateRanges = false;
            bool bHasSerialNumber = false;
            // Type resolution matches AjaxGetRecordItemsContentMenu: content type first, then
            // table name. An unresolved type returns '' with no error set.
            Type infoType = BaseDataSet.GetRecordInfoFromContentType( ContentType, out bHasImages, out bHasAttachments, out bHasDateRanges, out bHasSerialNumber );
            if( infoType == null )
            {
                infoType = new BaseDataSet( oGlobalVars ).GetRecordInfoFromTable( TableName );
            }
            if( infoType != null )
            {
                dynamic infoInstance = Activator.CreateInstance( infoType, oGlobalVars );
                if( infoInstance is BaseDataSet oBaseDataSet )
                {
                    if( string.IsNullOrEmpty( FilterJsonString ) == false )
                    {
                        // The filter JSON is parsed into a BaseDisplayOptions, which supplies both
                        // the WHERE clause and the optional SELECTCOLUMNS and DISTINCT settings.
                        BaseDisplayOptions oFilter = new BaseDisplayOptions( oGlobalVars );
                        oFilter.BuildFilterFromJsonString( FilterJsonString );

                        // The FROM clause is placed straight after the column list, so the string
                        // it returns must already begin with the FROM keyword.
                        string sFromClause = oBaseDataSet.BuildFromClause( "", null );
                        string sWhereClause = oBaseDataSet.BuildWhereClause( oFilter );
                        if( string.IsNullOrEmpty( sWhereClause ) == false )
                        {
                            string sToColumns = oFilter.GetFilterValue( "SELECTCOLUMNS" );
                            // SELECTCOLUMNS goes into the SQL text as written, so it is kept only
                            // when it consists of letters, digits, underscores, dots, square
                            // brackets, commas and spaces. Example: 'Category, [Name]' is kept,
                            // while 'COUNT(*)' fails on the parentheses and asterisk, is cleared,
                            // and the query falls back to all columns.
                            if( string.IsNullOrEmpty( sToColumns ) == false && System.Text.RegularExpressions.Regex.IsMatch( sToColumns, @"^[A-Za-z0-9_\.\[\], ]+$" ) == false )
                            {
                                sToColumns = "";
                            }
                            string sDistinct = oFilter.GetFilterValue( "DISTINCT" );
                            bool bDistinct = Globals.StringToBool( sDistinct );
                            string sTablesColumns = "*";
                            // The default order is newest first by the Created column. It is
                            // qualified with sDbTable so it stays unambiguous if the FROM clause
                            // names more than one table.
                            string sOrderBy = oBaseDataSet.sDbTable + ".Created DESC";
                            if( string.IsNullOrEmpty( sToColumns ) == false )
                            {
                                sTablesColumns = sToColumns;
                                // With an explicit column list, rows are ordered by those same
                                // columns instead of Created. This keeps ORDER BY inside the
                                // select list, as a DISTINCT query needs.
                                sOrderBy = sToColumns;
                                if( bDistinct == true )
                                {
                                    sTablesColumns = "DISTINCT " + sTablesColumns;
                                }
                            }
                            // Example: with table Items, SELECTCOLUMNS 'Category' and DISTINCT
                            // 'true', the text is 'SELECT DISTINCT Category <from> WHERE <where>
                            // ORDER BY Category'. With no SELECTCOLUMNS it is 'SELECT * <from>
                            // WHERE <where> ORDER BY Items.Created DESC'.
                            string sTestSql = "SELECT " + sTablesColumns + " " + sFromClause + " WHERE " + sWhereClause + " ORDER BY " + sOrderBy;
                            oBaseDataSet.QuerySql( sTestSql );
                        }
                        else
                        {
                            // A filter that yields no WHERE clause falls back to QueryActive, not
                            // the barcode-scan query used when no filter is sent at all.
                            oBaseDataSet.QueryActive();
                        }
                    }
                    else
                    {
                        oBaseDataSet.QueryActiveAndCanScanBarcode();
                    }

                    // All three query paths feed the same choice list, built from whatever rows
                    // the set now holds.
                    TypeConverter.StandardValuesCollection oItemList = oBaseDataSet.GetPropertyComboBoxListChoices( "", false, false );

                    if( oItemList == null )
                    {
                        sError = "AjaxGetRecordItemsAsMiniHtmlTreeView failed to create ItemList for ContentType: " + ContentType;
                        return "";
                    }
                    // The count is taken from the flat list before BuildHierarchyFromFlatList
                    // runs, so it does not depend on how the items are regrouped.
                    nListCount = oItemList.Count;
                    // Cast throws if any choice is not a TreeListItem. This method has no catch,
                    // so the exception reaches the caller.
                    List<TreeListItem> oList = oItemList.Cast<TreeListItem>( ).ToList();
                    oList = BaseDataSet.BuildHierarchyFromFlatList( oList );
                    // CreateBase64ImageUrls is applied to the list returned by the hierarchy step,
                    // before that list is rendered.
                    BaseDataSet.CreateBase64ImageUrls( oList );

                    return BaseDataSet.BuildMiniHtmlTreeView( oList, OnClickFunction, OnDragStartFunction );
                }
            }
            return "";
        }

        /// <summary>
        /// Renders the choices of the resolved record type as an HTML select, passing RecordId to
        /// GetHtmlSelectOptionsByParent. Like the tree view helper, it reports failure through
        /// sError and returns '' for an unresolved type.
        /// </summary>
        public string GetRecordItemsAsHtmlSelect( string ContentType, string TableName, string RecordId, string OnClickFunction, string OnDragStartFunction, out string sError )
        {
            CheckReestablishDatabaseConnectionAndSession();

            GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
            sError = "";
            bool bHasImages = false;
            bool bHasAttachments = false;
            bool bHasDateRanges = false;
            bool bHasSerialNumber = false;
            Type infoType = BaseDataSet.GetRecordInfoFromContentType( ContentType, out bHasImages, out bHasAttachments, out bHasDateRanges, out bHasSerialNumber );
            if( infoType == null )
            {
                infoType = new BaseDataSet( oGlobalVars ).GetRecordInfoFromTable( TableName );
            }
            if( infoType != null )
            {
                dynamic infoInstance = Activator.CreateInstance( infoType, oGlobalVars );
                if( infoInstance is BaseDataSet oBaseDataSet )
                {
                    // QueryAll is used here, not the filtered or active-only queries of the tree
                    // view helper.
                    oBaseDataSet.QueryAll();
                    TypeConverter.StandardValuesCollection oItemList = oBaseDataSet.GetPropertyComboBoxListChoices( "", false, false );
                    if( oItemList == null )
                    {
                        sError = "AjaxGetRecordItemsAsMiniHtmlTreeView failed to create ItemList for ContentType: " + ContentType;
                        return "";
                    }
                    List<TreeListItem> oList = oItemList.Cast<TreeListItem>().ToList();
                    oList = BaseDataSet.BuildHierarchyFromFlatList( oList );
                    BaseDataSet.CreateBase64ImageUrls( oList );

                    String sHtmlString = BaseDataSet.GetHtmlSelectOptionsByParent( oItemList, null, RecordId );
                    // The option markup is wrapped in a bare select element with no id or name, so
                    // the caller must add any attributes it needs.
                    sHtmlString = "<select>" + sHtmlString + "</select>";
                    return sHtmlString;
                }
            }
            return "";
        }

        /// <summary>
        /// Builds a mini tree view from a comma-separated string instead of database records, using
        /// each trimmed entry as both the text and the value of its TreeListItem. Example: 'Red,
        /// Green,,Blue' gives four items, 'Red', 'Green', '' and 'Blue', since empty entries are
        /// kept.
        /// </summary>
        public JsonResult AjaxGetCsvItemsInPopupList( string CsvItems, string OnClickFunction, string OnDragStartFunction )
        {
            try
            {
                string sError = "";

                // A null CsvItems throws on Split, and the catch returns it as a failure.
                string[] aItems = CsvItems.Split( ',' );
                List<TreeListItem> oItemList = new List<TreeListItem>();
                foreach( String sItem in aItems )
                {
                    oItemList.Add( new TreeListItem( sItem.Trim(), sItem.Trim() ) );
                }
                List<TreeListItem> oList = BaseDataSet.BuildHierarchyFromFlatList( oItemList );
                BaseDataSet.CreateBase64ImageUrls( oList );

                // Unlike GetRecordItemsAsMiniHtmlTreeView, the count is taken after
                // BuildHierarchyFromFlatList, so ListCount reflects the list that step returned.
                int nListCount = oList.Count;
                String sHtmlString = BaseDataSet.BuildMiniHtmlTreeView( oList, OnClickFunction, OnDragStartFunction );
                if( string.IsNullOrEmpty( sError ) == false )
                {
                    return Json( new { result = false, message = sError }, JsonRequestBehavior.AllowGet );
                }
                else
                {
                    return Json( new { result = true, HtmlString = sHtmlString, ListCount = nListCount }, JsonRequestBehavior.AllowGet );
                }
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxGetCsvItemsInPopupList Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }

        }

        /// <summary>
        /// Adds a billing date range. The text is validated, parsed into a DateRange and handed to
        /// BillingRateSet.AddNewDateRange. On success the original text is echoed as the message.
        /// </summary>
        public JsonResult AjaxAddBillingDateRange( string DbTable, string RecordId, string DateRange )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                // Validation runs before parsing because the result of ParseDateRange is not
                // checked; only text that IsValidDateRange accepts reaches it.
                Boolean bIsValidDateRange = Globals.IsValidDateRange( DateRange );
                if( bIsValidDateRange == false )
                {
                    return Json( new { result = false, message = "Date range is not formatted correctly: " + DateRange }, JsonRequestBehavior.AllowGet );
                }
                Globals.ParseDateRange( DateRange, out DateRange oNewDateRange );
                string sErrorMessage = "";
                var billingRateset = new BillingRateSet( oGlobalVars );
                var bRet = billingRateset.AddNewDateRange( oNewDateRange, out sErrorMessage );
                if( bRet == false )
                {
                    // The failure message is built as '<error text>: <range text>', so the client
                    // sees both the reason and the range it sent.
                    return Json( new { result = false, message = sErrorMessage + ": " + DateRange }, JsonRequestBehavior.AllowGet );
                }
                return Json( new { result = true, message = DateRange }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxAddBillingDateRange Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Deletes a billing date range after checking that it is well formed and present. A range
        /// that parses but is not stored is refused with its own message before DeleteDateRange is
        /// called.
        /// </summary>
        public JsonResult AjaxDeleteBillingDateRange( string DbTable, string RecordId, string DateRange )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                Boolean bIsValidDateRange = Globals.IsValidDateRange( DateRange );
                if( bIsValidDateRange == false )
                {
                    return Json( new { result = false, message = "Date range is not formatted correctly: " + DateRange }, JsonRequestBehavior.AllowGet );
                }
                Globals.ParseDateRange( DateRange, out DateRange oDeleteDateRange );
                var billingRateset = new BillingRateSet( oGlobalVars );
                var bExists = billingRateset.DateRangeExists( oDeleteDateRange );
                if( bExists == false )
                {
                    return Json( new { result = false, message = "Date range does not exist: " + DateRange }, JsonRequestBehavior.AllowGet );
                }
                string sErrorMessage = "";
                // The delete runs on a new BillingRateSet instance, separate from the one that
                // checked existence.
                var bRet = new BillingRateSet( oGlobalVars ).DeleteDateRange( oDeleteDateRange, out sErrorMessage );
                if( bRet == false )
                {
                    return Json( new { result = false, message = sErrorMessage + ": " + DateRange }, JsonRequestBehavior.AllowGet );
                }
                return Json( new { result = true, message = DateRange }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxDeleteBillingDateRange Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Replaces one billing date range with another. Both texts must be valid, the old range
        /// must exist, and UpdateDateRange receives both parsed ranges; on success NewValue is
        /// echoed.
        /// </summary>
        public JsonResult AjaxUpdateBillingDateRange( string RecordId, string ColumnKey, string OldValue, string NewValue )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                Boolean bOldValueIsValidDateRange = Globals.IsValidDateRange( OldValue );
                Boolean bNewValueIsValidDateRange = Globals.IsValidDateRange( NewValue );
                if( bOldValueIsValidDateRange == false || bNewValueIsValidDateRange == false )
                {
                    return Json( new { result = false, message = "Date range is not formatted correctly: " + OldValue + ", " + NewValue }, JsonRequestBehavior.AllowGet );
                }
                Globals.ParseDateRange( OldValue, out DateRange oUpdateDateRange );
                Globals.ParseDateRange( NewValue, out DateRange oNewDateRange );
                var billingRateset = new BillingRateSet( oGlobalVars );
                var bOldValueExists = billingRateset.DateRangeExists( oUpdateDateRange );
                if( bOldValueExists == false )
                {
                    // This message shows the parsed range through ToString, while the format error
                    // above shows the raw text, so the two can read differently for the same
                    // input.
                    return Json( new { result = false, message = "Date range does not exist: " + oUpdateDateRange.ToString() }, JsonRequestBehavior.AllowGet );
                }
                string sErrorMessage = "";
                var bRet = new BillingRateSet( oGlobalVars ).UpdateDateRange( oUpdateDateRange, oNewDateRange, out sErrorMessage );
                if( bRet == false )
                {
                    // The error text is paired with OldValue, the range that was to be changed.
                    return Json( new { result = false, message = sErrorMessage + ": " + OldValue }, JsonRequestBehavior.AllowGet );
                }
                return Json( new { result = true, message = NewValue }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxModifyBillingDateRange Exception: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }

        /// <summary>
        /// Returns a fixed three-entry context menu for the filter tree. The entries do not depend
        /// on session data or on any record query.
        /// </summary>
        public JsonResult AjaxGetFilterTreeContextMenu()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                List<MenuCmdItem> oUnLinkMenuCmdList = new List<MenuCmdItem>();
                // The third argument is null for every entry, and the fourth is the action name
                // sent for that choice.
                oUnLinkMenuCmdList.Add( new MenuCmdItem( "Show active items only", Images.ACTIVE, null, "ShowFilterTreeActiveItemsOnly" ) );
                oUnLinkMenuCmdList.Add( new MenuCmdItem( "Show active and inactive items", Images.INACTIVE, null, "ShowFilterTreeActiveAndInactiveItems" ) );
                oUnLinkMenuCmdList.Add( new MenuCmdItem( "Show inactive items only", Images.INACTIVE, null, "ShowFilterTreeInactiveItemsOnly" ) );
                // Sent under HtmlString as the string from BuildJsonStringFromMenuItems, the same
                // reply shape AjaxGetRecordItemsContentMenu uses.
                string sHtml = BuildJsonStringFromMenuItems( oUnLinkMenuCmdList );
                return Json( new { result = true, HtmlString = sHtml, message = "" }, JsonRequestBehavior.AllowGet );
            }
            catch( Exception ex )
            {
                return Json( new { result = false, message = "AjaxGetFilterTreeContextMenu: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase( ex.StackTrace ) }, JsonRequestBehavior.AllowGet );
            }
        }
    }
}
