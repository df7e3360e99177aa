/*
 * Builds the folder tree for the folder picker. Build first seeds two items, No folder and New
 * folder. When a global record set for SelectedTable is returned, Build replaces that list with
 * the table's folder list nested into a hierarchy, so the seeds remain only when no set is found.
 * More than 30 items in total sets the expand depth to -1 instead of 2.
 */
using cysafen;
using System.Collections.Generic;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class FolderPropertyEditor
    {
        public GlobalVars GlobalVars;
        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";
        //
        public int nInitialExpandDepth = 2;
        public List<TreeListItem> TreeListItems = new List<TreeListItem>();
        //
        // constructor
        // 
        public FolderPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv; // constructor(s)
        }
        //
        public void Build()
        {
            TreeListItems = new List<TreeListItem>();
            TreeListItems.Add(new TreeListItem("No folder", "", Images.GetImageStatic(Images.FOLDER_OPENED), 0));
            TreeListItems.Add(new TreeListItem("New folder", "New folder", Images.GetImageStatic(Images.FOLDER_OPENED), 0));

            BaseDataSet baseDataSet = new BaseDataSet(GlobalVars).GetGlobalRecordSet(SelectedTable, true);
            if (baseDataSet != null)
            {
                TreeListItems = BaseDataSet.BuildHierarchyFromFlatList(baseDataSet.GetFolderList(true, true));
            }

            int nTotalItems = TreeListItem.GetTotalItems(TreeListItems);
            // Example: 31 items give -1; exactly 30 keep 2.
            if (nTotalItems > 30)
            {
                nInitialExpandDepth = -1;
            }

            BaseDataSet.CreateBase64ImageUrls(TreeListItems);
        }
    }
}
