/*
 * Places an image on a report and renders it as HTML for an interactive designer. GetImage tries
 * three sources in order. First is uploaded data kept as a base64 string. Next is a file path on
 * disk. Last is a comma-separated list of attachment names read from a column of the report's
 * current build data row. Upload data arrives through the "Upload" property or UploadImage and is
 * cleared by DeleteImage. ObjectToHtml emits a positioned div whose style holds uppercase TAG-
 * tokens, which this class does not replace, plus event handlers and data attributes identifying
 * the object and its report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Xml.Linq;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;
using cysafen;


namespace rptdata
{
   public class RptGraphicImage : RptObject
   {
      /// <summary>
      /// Used only when no base64 data is held, and only if it names an existing file.
      /// </summary>
      private string sPathname = "";
      /// <summary>
      /// Names a data row column that holds attachment names; consulted only when neither base64
      /// data nor an existing file is available.
      /// </summary>
      private string sColumn = "";

      ArrayList DataArray = null;

      private bool bResizeOnLoad = false;

      /// <summary>
      /// Never read or changed by this class.
      /// </summary>
      private bool bBroken = false;

      /// <summary>
      /// Base64 text of the uploaded image; when non-empty it takes priority over every other
      /// source.
      /// </summary>
      private string sBase64Data = "";
      /// <summary>
      /// Display name of the uploaded image, shown through the "Upload" property.
      /// </summary>
      private string sBase64Name = "";


      public RptGraphicImage(GlobalVars gv)
         : base(gv)
      {
      }

      public override string GetDesignText()
      {
         // GetFileName keeps only the last path part, so "pics\logo.png" shows as "Image
         // logo.png".
         string filename = System.IO.Path.GetFileName(sPathname);
         return "Image " + filename;
      }

      public override string ToString()
      {
         return this.sPathname + "," + this.sColumn;
      }

      public void SetPathname(object obj)
      {
         // A non-string argument makes this null before the FileOpenPathProperty check replaces it
         // with that property's text.
         this.sPathname = obj as string;

         FileOpenPathProperty fpObj = obj as FileOpenPathProperty;

         if (fpObj != null)
         {
            sPathname = fpObj.Text;
         }
      }

      public void SetImageBase64(object obj)
      {
         // Both fields are reset first; a plain string clears the name, and any other type clears
         // both unless it is an UploadImageProperty.
         this.sBase64Data = obj as string;
         sBase64Name = "";

         UploadImageProperty u = obj as UploadImageProperty;

         if(u != null)
         {
            sBase64Data = u.Base64Data;
            sBase64Name = u.DisplayText;
         }
      }

      public string GetAttachmentsAsString()
      {
         string sImageFilenames = "";

         if (!string.IsNullOrEmpty(sColumn))
         {
            // Reads the report's current build row, so the result depends on which row is being
            // built at the time of the call.
            object obj = BaseDataSet.GetSafeDataRowValueByColumn(this.Report.CurrBuildDocumentDataRow, sColumn);

            // Non-string values, including nulls from the row, give an empty result.
            if (obj != null && obj is string)
            {
               sImageFilenames = obj as string;
            }
         }

         return sImageFilenames;
      }

      public List<string> GetAttachmentsAsList()
      {
         List<string> list = new List<string>();

         string s = this.GetAttachmentsAsString();

         if(!string.IsNullOrEmpty(s))
         {
            // Splits on commas without trimming, so "a.png, b.png" gives "a.png" and " b.png".
            list = s.Split(',').ToList();
         }

         return list;
      }

      public Image GetImage()
      {
         if (!string.IsNullOrEmpty(sBase64Data))
         {
            // Uploaded data wins even when a pathname or column is also set.
            return Images.Base64ToImage(sBase64Data);
         }
         else if (File.Exists(this.sPathname))
         {
            // File.Exists is false for a null or empty path, so a cleared pathname falls through
            // to the attachments; Image.FromFile keeps the file locked until the image is
            // disposed.
            return Image.FromFile(this.sPathname);
         }
         else
         {
            string sImageFilenames = this.GetAttachmentsAsString();
            if(!string.IsNullOrEmpty(sImageFilenames))
            {
               // A new BaseDataSet built from the report's GlobalVars loads the picture from the
               // attachment name list.
               BaseDataSet dsImage = new BaseDataSet(this.Report.GlobalVars);
               return dsImage.GetAttachmentsImage(sImageFilenames, 1000);
            }

            // Null means no source produced an image, and callers must handle that case.
            return null;
         }
      }
      
      public bool UploadImage(byte[] FileContents, string sFilename, out string sError)
      {
         sError = "";

         try
         {
            // Convert.ToBase64String throws on null contents, which the catch turns into a false
            // result carrying the message and stack trace.
            string sBase64String = Convert.ToBase64String(FileContents);

            sBase64Data = sBase64String;
            sBase64Name = sFilename;

            return true;
         }
         catch (Exception ex)
         {
            sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            return false;
         }
      }

      /// <summary>
      /// Only the uploaded data is removed; path and column settings remain, so GetImage may still
      /// find an image through them.
      /// </summary>
      public bool DeleteImage(out string sError)
      {
         sError = "";

         this.sBase64Data = "";
         this.sBase64Name = "";

         return true;
      }

      public override string ObjectToHtml(DisplayObject DisplayObject, out string sError)
      {
         sError = "";
         string sHtml = "";
         // The image is loaded even for base64 data because a null result decides between the
         // picture markup and the plain "Image" fallback.
         Image image = this.GetImage();

         if (image != null)
         {
            string sBase64Url = "";

            if(!string.IsNullOrEmpty(this.sBase64Data))
            {
               // The stored base64 text is used as is in a data URL with a PNG media type.
               sBase64Url = "data:image/png;base64," + this.sBase64Data;
            }

            if(string.IsNullOrEmpty(sBase64Url))
            {
               // File and attachment images are converted to a data URL here, since they have no
               // stored base64 text.
               sBase64Url = Images.GetBase64UrlString(image);
            }

            // Disposing after the URL is built releases the image, including any file lock from
            // Image.FromFile.
            image.Dispose();

            if (!string.IsNullOrEmpty(sBase64Url))
            {
               // data-guid and data-pathname identify this object and its report to the click,
               // double-click, context-menu and drag handlers named here.
               sHtml += "<div" +
               " class=\"searchableitem lightgrayhover\"" +
               " style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;" +
               "font-weight: TAG-FONT-WEIGHT;" +
               "text-align: TAG-TEXT-ALIGN;\"" +
               "onclick=\"OnClickReportObject(this)\"" +
               "ondblclick=\"OnDoubleClickReportObject(this)\"" +
               "oncontextmenu=\"OnRightClickReportObject(this)\"" +
               "data-guid=\"" + sGuid + "\"" +
               "data-pathname=\"" + Report.sPathname + "\"" +
               "data-draghandles=\"" + this.GetDragHandleBits().ToString() + "\"" +
               "draggable=\"true\"" +
               "ondragstart=\"OnDragStartMoveReportObject(event)\"" +
               ">";

               // Full height with automatic width lets the picture fill the box vertically while
               // keeping its aspect ratio.
               sHtml += "<img src=\"" + sBase64Url + "\"" +
               " style = \"height:100%; width:auto;\"" +
               " data-guid=\"" + sGuid + "\"" +
               ">";

               sHtml += "</div>";

               return sHtml;
            }
         }

         // Reached when no image was found or no URL could be built; the same box is drawn with
         // the word "Image" instead of a picture.
         sHtml += "<div" +
         " class=\"searchableitem lightgrayhover\"" +
         " style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;" +
         "font-weight: TAG-FONT-WEIGHT;" +
         "text-align: TAG-TEXT-ALIGN;\"" +
         "onclick=\"OnClickReportObject(this)\"" +
         "ondblclick=\"OnDoubleClickReportObject(this)\"" +
         "oncontextmenu=\"OnRightClickReportObject(this)\"" +
         "data-guid=\"" + sGuid + "\"" +
         "data-pathname=\"" + Report.sPathname + "\"" +
         "data-draghandles=\"" + this.GetDragHandleBits().ToString() + "\"" +
         "draggable=\"true\"" +
         "ondragstart=\"OnDragStartMoveReportObject(event)\"" +
         ">" +
         "Image" +
         "</div>";

         return sHtml;
      }

      public override object GetPropertyObjectValue(string sProperty)
      {
         switch (sProperty)
         {
            case "Image pathname":
               // Carries the full path while showing only the file name.
               return new FileOpenPathProperty(sPathname, System.IO.Path.GetFileName(sPathname));
            case "Image column":
               return sColumn;
            case "Upload":
               // Bundles the upload name, the JPG content type value, the report path, the base64
               // data, this type's name and the object guid for the upload editor.
               return new UploadImageProperty(
                  this.sBase64Name, BaseDataSet.CONTENTTYPE.IMAGE_JPG.ToString(), this.Report.sPathname, this.sBase64Data, GetType().ToString(), this.sGuid);
            default:
               break;
         }

         return base.GetPropertyObjectValue(sProperty);
      }

      public override void SetPropertyObjectValue(string sProperty, object obj)
      {
         string text = obj as string;

         double d = Globals.StringToDouble(text);

         if (obj is double)
         {
            d = (double)obj;
         }

         switch (sProperty)
         {
            case "Image pathname":
               SetPathname(obj);
               break;
            case "Image column":
               sColumn = obj as string;
               break;
            case "Upload":
               // Upload edits go through SetImageBase64, which accepts an UploadImageProperty or a
               // raw base64 string.
               SetImageBase64(obj);
               break;
            default:
               base.SetPropertyObjectValue(sProperty, obj);
               break;
         }
      }

      public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
      {
            return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
      }

      public override bool Load(XElement XElement, ref string sError)
      {
         if (!base.Load(XElement, ref sError))
         {
            return false;
         }

         try
         {
            RptReport.GetXlmValue(XElement, "PATHNAME", out this.sPathname);
            RptReport.GetXlmValue(XElement, "COLUMN", out this.sColumn);
            RptReport.GetXlmValue(XElement, "BASE64NAME", out this.sBase64Name);
            // Base64 data is read last; when present it again takes priority over the path and
            // column just read.
            RptReport.GetXlmValue(XElement, "BASE64DATA", out this.sBase64Data);

            return true;
         }
         catch (Exception ex)
         {
            sError += ex.Message;
            return false;
         }
      }

      public override XElement Save()
      {
         XElement elem = new XElement("OBJIMAGE");

         elem.Add(new XElement("PATHNAME", this.sPathname));
         elem.Add(new XElement("COLUMN", this.sColumn));
         elem.Add(new XElement("BASE64NAME", this.sBase64Name));
         // Uploaded image data is stored inline, so the saved report grows with the image size.
         elem.Add(new XElement("BASE64DATA", this.sBase64Data));

         base.AddElements(elem);

         return elem;
      }
   }
}
