/*
 * Builds the filter tree for the record kind named by ContentType. It resolves a data set class
 * from the content type, instantiates it with the session's GlobalVars and asks it for the tree.
 * It falls back to TaskSet when no class resolves or the result is empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using cysafen;
using FenmeNex_Web.Controllers;

namespace FenmeNex_Web.Models
{
    public class ModelFilterTree
    {
        public List<TreeListItem> TreeListItems = new List<TreeListItem>();

        public string ContentType = "";

        public ModelFilterTree()
        {
        }

        public void Query()
        {
            // The encoded form replaces the field value, so the view later sees the encoded
            // ContentType.
            ContentType = HomeController.OutputEncodeValue(ContentType);

            string sValue = SessionData.GetStringValueFromSession("FilterTreeShowActive");
            int nShowActive = Globals.StringToLong(sValue);

            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            BaseDataSet BaseDataSet = new TaskSet(GlobalVars);

            bool bIsUsed = false;
            bool bIsTaskAttached = false;
            bool bIsProjectAttached = false;
            bool bIsClientAttached = false;

            Type RecordType = BaseDataSet.GetRecordInfoFromContentType(
                ContentType, out bIsUsed, out bIsTaskAttached,
                out bIsProjectAttached, out bIsClientAttached);

            if (RecordType != null)
            {
                // The resolved type is constructed with GlobalVars as its only argument; if it
                // isn't a BaseDataSet, the as cast gives null and the TaskSet fallback below takes
                // over.
                object NewBaseDataSet = Activator.CreateInstance(RecordType, new object[] { GlobalVars });

                BaseDataSet = NewBaseDataSet as BaseDataSet;
            }

            if (BaseDataSet == null)
            {
                BaseDataSet = new TaskSet(GlobalVars);
            }

            TreeListItems = BaseDataSet.BuildFilterTreeList(
                nShowActive);

            // A null or empty tree is replaced by the task tree, so an unknown or empty content
            // type still shows tasks.
            if (TreeListItems == null || TreeListItems.Count == 0)
            {
                TreeListItems = new TaskSet(GlobalVars).BuildFilterTreeList(nShowActive);
            }
            
            BaseDataSet.CreateBase64ImageUrls(TreeListItems);

            TreeListItems = BaseDataSet.BuildHierarchyFromFlatList(TreeListItems);
        }
    }
}
