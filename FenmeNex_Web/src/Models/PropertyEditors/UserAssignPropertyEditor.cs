/*
 * Builds the user tree for assigning users. Build queries active users ordered by the user column
 * and lists them by folder as flat items. It makes their image URLs, nests the flat list into a
 * hierarchy, and then marks as checked the items that PropertyValue selects.
 */
using cysafen;
using System.Collections.Generic;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class UserAssignPropertyEditor
    {
        public GlobalVars GlobalVars;
        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";
        public List<TreeListItem> TreeListItems = new List<TreeListItem>();
        //
        // constructor
        // 
        public UserAssignPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv; // constructor(s)
        }
        //
        public void Build()
        {
            UserSet userSet = new UserSet(GlobalVars);
            // The order is set before the query so that it applies to it.
            userSet.sDbOrderBy = "[Users].[User]";
            userSet.QueryActive();

            TreeListItems = userSet.BuildArrayListByFolder(null, 0, false, false);

            BaseDataSet.CreateBase64ImageUrls(TreeListItems);

            TreeListItems = BaseDataSet.BuildHierarchyFromFlatList(TreeListItems);

            TreeListItem.CheckSelectedItems(TreeListItems, PropertyValue);
        }
    }
}
