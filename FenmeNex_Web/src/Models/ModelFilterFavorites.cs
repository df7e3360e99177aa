/*
 * Set sFavoriteType, then call QueryFilterFavorites: it loads the favorite choices of that type,
 * turns their images into base64 URLs and nests the flat list into a hierarchy.
 */
using System.Collections.Generic;
using System.Web;
using cysafen;
using FenmeNex_Web.Controllers;

namespace FenmeNex_Web.Models
{
    public class ModelFilterFavorites
    {
        public string sFavoriteType = "";
        public List<TreeListItem> TreeListItems = new List<TreeListItem>();

        public void QueryFilterFavorites()
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            TreeListItems = new BaseDataSet(GlobalVars).GetFilterFavoriteChoices(sFavoriteType);

            BaseDataSet.CreateBase64ImageUrls(TreeListItems);
            TreeListItems = BaseDataSet.BuildHierarchyFromFlatList(TreeListItems);
        }
    }
}
