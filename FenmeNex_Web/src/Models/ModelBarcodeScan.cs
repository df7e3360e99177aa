/*
 * Builds the HTML for the BarcodeScan page's tap-to-start area. Build first renders one button per
 * primary item into sHtmlTapToStartPrimaryActionItems, then sets sHtmlDivDisplayStyle from a
 * cookie read through HomeController. BuildHtmlButton produces each button's markup and numbers it
 * from the shared nTapToStartButtonId counter. The button list comes from the BcData held in
 * session, while BuildItemChooserHtml uses the BcData field instead, so that field must be
 * assigned before the chooser is requested.
 */
using System.Collections.Generic;
using System.Web;
using bcdata;
using FenmeNex_Web.Controllers;
using cysafen;
using radata;

namespace FenmeNex_Web.Models
{
    public class ModelBarcodeScan
    {
        /// <summary>
        /// Must be assigned before Build runs, since Build reads the tap-to-start cookie through
        /// it.
        /// </summary>
        public HomeController HomeController;

        public BcData BcData;      // Common data for the app and the system.

        /// <summary>
        /// Enough data to draw the entire BarcodeScan.html page.
        /// </summary>
        public void Build()
        {
            BuildTapToStartPrimaryActionItemsHtml();

            // The area starts hidden and is shown only when the cookie flag is true.
            sHtmlDivDisplayStyle = "display:none;";
            bool bShowTapToStart = HomeController.GetShowTapToStartFromCookie();
            if (bShowTapToStart)
                sHtmlDivDisplayStyle = "display:block;";
        }

        public void BuildTapToStartPrimaryActionItemsHtml()
        {
            // Cleared first so that a repeated call replaces earlier output rather than appending
            // to it.
            sHtmlTapToStartPrimaryActionItems = "";

            // The full-size flag decides which CSS class each button gets.
            bool bFullScreenApp = SessionData.GetFullSizeAppFromSession();

            BcData bcData = SessionData.GetBcDataFromSession();
            // With no BcData in session, the button HTML stays empty.
            if (bcData == null)
            {
                return;
            }
            List<TapToStartItem> lst = bcData.BuildPrimaryTapToStartItems();
            foreach (TapToStartItem TapToStartItem in lst)
            {
                string sHtml = BuildHtmlButton(TapToStartItem, bFullScreenApp);
                sHtmlTapToStartPrimaryActionItems += sHtml;
            }
        }

        /// <summary>
        /// Each image is turned into a base64 URL string once, when the model is constructed, at a
        /// preferred size of 32.
        /// </summary>
        public string ObjectImageButtonBase64UrlString = cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.OPTTIONSMENU, 32));
        public string MicImageButtonBase64UrlString = cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MIC_ON, 32));
        public string CamImageButtonBase64UrlString = cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.CAMERA, 32));
        public string sHtmlTapToStartPrimaryActionItems = "";
        /// <summary>
        /// Starting value for button ids. Each real button takes the next number, so the first
        /// three render as btnHomeIcons100, btnHomeIcons101 and btnHomeIcons102. Build does not
        /// reset it.
        /// </summary>
        protected int nTapToStartButtonId = 100;
        public string sHtmlDivDisplayStyle = "display:none;";

        /// <summary>
        /// Since this is also used in the app, it's not easy to use Markdown.
        /// </summary>
        /// <param name="TapToStartItem"></param>
        /// <param name="bFullSizedApp"></param>
        /// <returns></returns>
        public string BuildHtmlButton(TapToStartItem TapToStartItem, bool bFullSizedApp)
        {
            // A text of "--" marks a spacer. It renders as empty padding and does not use up a
            // button id.
            if (TapToStartItem.sText == "--")
            {
                return "<div style=\"padding: 20px;\"></div>";
            }
            string sItemObjectType = "";
            string sItemPropertyType = "";
            // A null object or property type becomes an empty attribute instead of failing on
            // ToString.
            if (TapToStartItem.ObjectType != null)
                sItemObjectType = TapToStartItem.ObjectType.ToString();
            if (TapToStartItem.PropertyType != null)
                sItemPropertyType = TapToStartItem.PropertyType.ToString();
            string sHtml = "";
            sHtml += "<button id=\"btnHomeIcons" + nTapToStartButtonId.ToString() + "\" ";
            if (bFullSizedApp)
                sHtml += "class=\"homeiconbutton searchableitem\" ";
            else
                sHtml += "class=\"homeiconbutton smallapphomeicon\" ";

            //These values are used to draw a chooser which user picks things from, images and text from a client db.
            sHtml += "data-image=\"" + HttpUtility.HtmlAttributeEncode(TapToStartItem.sImage) + "\" ";
            sHtml += "data-image-size=\"256\" ";
            sHtml += "data-text=\"" + HttpUtility.HtmlAttributeEncode(TapToStartItem.sText) + "\" ";
            sHtml += "data-value=\"" + HttpUtility.HtmlAttributeEncode(TapToStartItem.sValue) + "\" ";
            sHtml += "data-valueid=\"" + HttpUtility.HtmlAttributeEncode(TapToStartItem.sValueId) + "\" ";
            sHtml += "data-dbtable=\"" + HttpUtility.HtmlAttributeEncode(TapToStartItem.sDbTable) + "\" ";
            
            //This is the C# object or property.
            sHtml += "data-object-type=\"" + HttpUtility.HtmlAttributeEncode(sItemObjectType) + "\" ";
            sHtml += "data-property-type=\"" + HttpUtility.HtmlAttributeEncode(sItemPropertyType) + "\" ";

            // The click handler is written only when a function name is set, and that function is
            // called with the click event. For example, a name of pick gives
            // onclick="pick(event);".
            if (!string.IsNullOrEmpty(TapToStartItem.sClickFunction))
                sHtml += "onclick=\"" + HttpUtility.HtmlAttributeEncode(TapToStartItem.sClickFunction) + "(event);\" ";

            sHtml += "title=\"" + HttpUtility.HtmlAttributeEncode(TapToStartItem.sToolTip) + "\" ";
            sHtml += "style=\"margin-left:5px; margin-right:5px;\"";
            // Text and value appear on two lines, both HTML-encoded, while the attribute values
            // above use attribute encoding.
            sHtml += ">" +
                HttpUtility.HtmlEncode(TapToStartItem.sText) + "<br>" +
                HttpUtility.HtmlEncode(TapToStartItem.sValue) +
                "</button>";

            nTapToStartButtonId += 1;
            return sHtml;
        }

        /// <summary>
        /// Builds HTML for the item drop-down/tree view.
        /// </summary>
        /// <returns></returns>
        public string BuildItemChooserHtml(string sItemObjectType, string sItemPropertyType,
            string sItemDbTable, string sItemText, string sItemValue, string sItemValueId, string OnClickFunction, out string sError)
        {
            sError = "";

            // Uses the BcData field, not the session copy used for the buttons, and passes an
            // empty string for the extra argument. sError ends up as whatever that call reports.
            return BcData.GetTapToStartItemsAsMiniHtmlTreeView(sItemObjectType, sItemPropertyType, sItemDbTable, sItemText, sItemValue, sItemValueId, OnClickFunction, "", out sError);
        }
    }
}
