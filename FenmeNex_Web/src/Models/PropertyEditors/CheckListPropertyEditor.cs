/*
 * Loads the title and items of one check-list property for the editor. Build reads record
 * SelectedRecordId from SelectedTable and looks up the value of property PropertyId. If that value
 * is a CheckListProperty, Build takes its title and items; otherwise the default title and an
 * empty list stay. Image URLs are then made for whichever list results.
 */
using cysafen;
using System.Collections.Generic;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class CheckListPropertyEditor
    {
        public GlobalVars GlobalVars;
        public string sTitle = "Select items below";
        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";
        public List<TreeListItem> TreeListItems = new List<TreeListItem>();
        //
        // constructor
        // 
        public CheckListPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv; // constructor(s)
        }
        //
        public void Build()
        {
            TreeListItems = new List<TreeListItem>();

            BaseDataSet baseDataSet = new BaseDataSet(GlobalVars).CreateRecordSetFromTable(SelectedTable);

            if (baseDataSet != null)
            {
                baseDataSet.QueryById(SelectedRecordId);

                // as yields null when the value is not a CheckListProperty, which falls through to
                // the defaults.
                CheckListProperty checkListProperty = baseDataSet.GetPropertyObjectValue(PropertyId) as CheckListProperty;

                if (checkListProperty != null)
                {
                    sTitle = checkListProperty.sTitle;
                    TreeListItems = checkListProperty.Items;
                }
            }

            BaseDataSet.CreateBase64ImageUrls(TreeListItems);

        }
    }
}
