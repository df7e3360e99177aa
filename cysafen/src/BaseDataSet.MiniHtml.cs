using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;

namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        //*********************************
        #region Mini HTML tree of choices (barcode station and web pop-up lists)
        //*********************************

        // Gives every item (children too) its image as a base64 data URL, for an <img src>.
        public static void CreateBase64ImageUrls(List<TreeListItem> Items)
        {
            if (Items == null)
                return;
            foreach (TreeListItem Item in Items)
            {
                if (Item == null)
                    continue;
                if (Item.Image != null)
                    Item.Base64ImageUrl = Images.GetBase64UrlString(Item.Image) ?? "";
                CreateBase64ImageUrls(Item.ChildItems);
            }
        }

        // A nested <ul>/<li> tree of the items: each item shows its image and text, and a click
        // (or drag start) calls the named JS function with the item's value.
        public static string BuildMiniHtmlTreeView(List<TreeListItem> Items, string OnClickFunction, string OnDragStartFunction)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<ul class=\"minihtmltree\">");
            if (Items != null)
            {
                foreach (TreeListItem Item in Items)
                {
                    if (Item == null)
                        continue;
                    string sValue = Item.ValueText;
                    string sJsValue = WebUtility.HtmlEncode("'" + sValue.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "\\n") + "'");
                    sb.Append("<li data-value=\"" + WebUtility.HtmlEncode(sValue) + "\"");
                    if (!string.IsNullOrEmpty(OnClickFunction))
                        sb.Append(" onclick=\"" + OnClickFunction + "(" + sJsValue + "); event.stopPropagation();\"");
                    if (!string.IsNullOrEmpty(OnDragStartFunction))
                        sb.Append(" draggable=\"true\" ondragstart=\"" + OnDragStartFunction + "(event, " + sJsValue + ")\"");
                    sb.Append(">");
                    if (!string.IsNullOrEmpty(Item.Base64ImageUrl))
                        sb.Append("<img src=\"" + Item.Base64ImageUrl + "\" /> ");
                    sb.Append("<span>" + WebUtility.HtmlEncode(Item.Text ?? "") + "</span>");
                    if (Item.ChildItems != null && Item.ChildItems.Count > 0)
                        sb.Append(BuildMiniHtmlTreeView(Item.ChildItems, OnClickFunction, OnDragStartFunction));
                    sb.Append("</li>");
                }
            }
            sb.Append("</ul>");
            return sb.ToString();
        }

        // The loaded records as choices, nested by indent (a parent holds its items in ChildItems),
        // with their images as base64 URLs.
        public List<TreeListItem> GetComboBoxListChoices(string OnClickFunction, string OnDragStartFunction, out string sError)
        {
            sError = "";
            System.ComponentModel.TypeConverter.StandardValuesCollection Choices = GetPropertyComboBoxListChoices("", false, false);
            if (Choices == null)
            {
                sError = "No choices for " + sDbTable;
                return null;
            }
            List<TreeListItem> Items = BuildHierarchyFromFlatList(Choices.OfType<TreeListItem>().ToList());
            CreateBase64ImageUrls(Items);
            return Items;
        }

        // The loaded records as a mini HTML tree (see BuildMiniHtmlTreeView).
        public string GetComboBoxListChoicesAsMiniHtmlTreeView(string OnClickFunction, string OnDragStartFunction, out string sError)
        {
            List<TreeListItem> Items = GetComboBoxListChoices(OnClickFunction, OnDragStartFunction, out sError);
            if (Items == null)
                return "";
            return BuildMiniHtmlTreeView(Items, OnClickFunction, OnDragStartFunction);
        }
        #endregion
    }
}
