/*
 * Represents a report image object that can take its picture from one of three sources and render
 * it as an absolutely positioned HTML block. GetImage tries them in order: base64 data stored in
 * the object, then a file at sPathname, then attachment identifiers read from column sColumn of
 * the report's current build data row. The property get and set methods expose these sources to an
 * editor by name, and Load and Save carry the same four strings through child elements of an
 * OBJIMAGE element. UploadImage and DeleteImage change only the stored base64 data and its display
 * name, so the pathname and column sources are still consulted once stored data is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Web;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI.DataVisualization.Charting;
using cysafen;

namespace rptdata
    {
    public class RptGraphicImage : RptObject
        {
        /// <summary>
        /// These four strings are the values Save persists; each starts empty so the emptiness and
        /// File.Exists checks in GetImage pass over sources that are not set.
        /// </summary>
        string sPathname = "";
        string sColumn = "";
        string sBase64Data = "";
        string sBase64Name = "";
        ArrayList DataArray;
        bool bResizeOnLoad;
        bool bBroken;

        public RptGraphicImage(GlobalVars gv) : base(gv)
            {

            }
        public override string GetDesignText()
            {
            // Only the file name is shown, so a path ending in logo.png gives "Image logo.png" and
            // an empty path gives "Image ".
            string s = Path.GetFileName(sPathname);
            return "Image " + s;
            }
        public override string ToString()
            {
            return sPathname + "," + sColumn;
            }
        public void SetPathname(object obj)
            {
            sPathname = obj as string;
            // A plain string is stored as is; a FileOpenPathProperty from the property editor
            // replaces it with its Text.
            if (obj is FileOpenPathProperty) sPathname = ((FileOpenPathProperty)obj).Text;
            }
        public void SetImageBase64(object obj)
            {
            sBase64Data = obj as string;
            sBase64Name = "";
            // A plain string sets the data with no display name; an UploadImageProperty supplies
            // both the data and the name shown for it.
            if (obj is UploadImageProperty)
                {
                sBase64Data = ((UploadImageProperty)obj).Base64Data;
                sBase64Name = ((UploadImageProperty)obj).DisplayText;
                }
            }
        /// <summary>
        /// Returns the string value of sColumn in the current build data row, or empty when no
        /// column is set or the value is absent or not a string.
        /// </summary>
        public string GetAttachmentsAsString()
            {
            string s = "";
            if (!string.IsNullOrEmpty(sColumn))
                {
                object o = BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, sColumn);
                if (o != null && o is string) s = o as string;
                }
            return s;
            }
        public List<string> GetAttachmentsAsList()
            {
            List<string> ls = new List<string>();
            string auu = GetAttachmentsAsString();
            // The empty check matters because splitting an empty string would yield one empty
            // entry; a value such as "a,b" gives two entries.
            if (!string.IsNullOrEmpty(auu)) ls = auu.Split(',').ToList();
            return ls;
            }
        public Image GetImage()
            {
            // prefers the stored image, then file system, then from attachment guid column
            if (!string.IsNullOrEmpty(sBase64Data)) return Cysafen.Images.Base64ToImage(sBase64Data);
            // Stored data returns first, so a pathname or column is ignored while base64 data is
            // present.
            if (File.Exists(sPathname)) return (System.Drawing.Image.FromFile(sPathname));
            string auu = GetAttachmentsAsString();
            if (!string.IsNullOrEmpty(auu))
                {
                // The whole column string, which may hold several comma-separated entries, is
                // passed unsplit together with 1000.
                Bitmap bmp = new BaseDataSet(Report.GlobalVars).GetAttachmentsImage(auu, 1000);
                return bmp;
                }
            // A null result makes ObjectToHtml fall through to its placeholder markup.
            return null;
            }
        public bool UploadImage(byte[] FileContents, string sFilename, out string sError)
            {
            sError = "";
            try
                {
                // Convert.ToBase64String throws on a null array; the fields are assigned only
                // after it succeeds, so a failure keeps the previous image and reports message and
                // stack trace in sError.
                string sBase64 = Convert.ToBase64String(FileContents);
                sBase64Data = sBase64;
                sBase64Name = sFilename;
                }
            catch( Exception ex)
                {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
                }
            return true;
            }
        public bool DeleteImage(out string sError)
            {
            sError = "";
            // Clearing both fields lets GetImage fall back to the file path or column source; the
            // method always returns true.
            sBase64Data = "";
            sBase64Name = "";
            return true;
            }
        public override string ObjectToHtml(DisplayObject DisplayObject, out string sError)
            {
            sError = "";
            string sResult = "";

            // The image is loaded to learn whether any source produces one; the markup is then
            // built from a base64 string rather than from the image itself.
            Image Image = GetImage();
            if (Image != null)
                {
                string sImage = "";
                // Stored data is reused directly with a PNG data-URL prefix; only file and column
                // images are re-encoded by GetBase64UrlString.
                if (!string.IsNullOrEmpty(sBase64Data)) sImage = "data:image/png;base64," + sBase64Data;
                if (string.IsNullOrEmpty(sImage)) sImage = Cysafen.Images.GetBase64UrlString(Image);
                // The image is disposed before the markup is built, since only the string is
                // needed afterwards; this also releases the file that Image.FromFile keeps open.
                Image.Dispose();
                if (!string.IsNullOrEmpty(sImage))
                    {
                    // The TAG- tokens are written literally here and are not replaced in this
                    // method; data-guid appears on both the div and the img so a click on either
                    // carries the object's guid.
                    sResult +=
                           "<div class=\"searchableitem lightgrayhover\" style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;font-weight: TAG-FONT-WEIGHT;text-align: TAG-TEXT-ALIGN;\"" +
                            "onclick=\"OnClickReportObject(this)\"" +
                            "ondblclick=\"OnDoubleClickReportObject(this)\"" +
                            "oncontextmenu=\"OnRightClickReportObject(this)\"" +
                            "data-guid=\"" + sGuid + "\"" +
                            "data-pathname=\"" + Report.sPathname + "\"" +
                            "data-draghandles=\"" + GetDragHandleBits() + "\"" +
                            "draggable=\"true\"" +
                            "ondragstart=\"OnDragStartMoveReportObject(event)\">" +
                            "<img src=\"" + sImage + "\" style = \"height:100%; width:auto;\" data-guid=\"" + sGuid + "\"></div>";
                    return sResult;
                    }
                }

            // if an image can not be found or is not recognised then add a place holder
            sResult +=
                     "<div class=\"searchableitem lightgrayhover\" style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;font-weight: TAG-FONT-WEIGHT;text-align: TAG-TEXT-ALIGN;\"" +
                      "onclick=\"OnClickReportObject(this)\"" +
                      "ondblclick=\"OnDoubleClickReportObject(this)\"" +
                      "oncontextmenu=\"OnRightClickReportObject(this)\"" +
                      "data-guid=\"" + sGuid + "\"" +
                      "data-pathname=\"" + Report.sPathname + "\"" +
                      "data-draghandles=\"" + GetDragHandleBits() + "\"" +
                      "draggable=\"true\"" +
                      "ondragstart=\"OnDragStartMoveReportObject(event)\">Image</div>";
            return sResult;
            }
        public override object GetPropertyObjectValue(string sProperty)
            {
            switch (sProperty)
                {
                case "Image pathname": return new FileOpenPathProperty(sPathname, Path.GetFileName(sPathname));
                case "Image column": return sColumn;
                // The upload editor receives the display name, a content type, the report path,
                // the data, this object's runtime type name and its guid.
                case "Upload": return new UploadImageProperty(sBase64Name, ((BaseDataSet.CONTENTTYPE)20).ToString(), Report.sPathname, sBase64Data,GetType().ToString(), sGuid );
                default: return base.GetPropertyObjectValue(sProperty);
                }
            }
        public override void SetPropertyObjectValue(string sProperty, object obj)
            {
            string sString = obj as string;
            double dValue = Globals.StringToDouble(sString);
            if (obj is double) dValue = (double)obj;
            switch (sProperty)
                {
                case "Image pathname": SetPathname(obj); break;
                case "Image column": sColumn = obj as string; break;
                case "Upload": SetImageBase64(obj); break;
                default: base.SetPropertyObjectValue(sProperty, obj); break;
                }
            }
        /// <summary>
        /// No image property has its own choices, so every request goes to the base class.
        /// </summary>
        public override StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
            {
            switch (sProperty)
                {
                }
            return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        public override bool Load(XElement XElement, ref string sError)
            {
            // Base fields load first; if they fail the image fields are not read.
            bool bOk = base.Load(XElement, ref sError);
            if (!bOk) return false;
            try
                {
                // Element names must match those written by Save for a saved report to load back.
                RptReport.GetXlmValue(XElement, "PATHNAME", out sPathname);
                RptReport.GetXlmValue(XElement, "COLUMN", out sColumn);
                RptReport.GetXlmValue(XElement, "BASE64NAME", out sBase64Name);
                RptReport.GetXlmValue(XElement, "BASE64DATA", out sBase64Data);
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
            XElement xe = new XElement("OBJIMAGE");
            xe.Add(
                    new XElement("PATHNAME", sPathname),
                    new XElement("COLUMN", sColumn),
                    new XElement("BASE64NAME", sBase64Name),
                    new XElement("BASE64DATA", sBase64Data)
                    );
            // Image elements are added first, then base.AddElements appends the shared object
            // elements.
            base.AddElements(xe);
            return xe;
            }
        }
    }
