/*
 * Holds the inputs for an image upload property editor: the selected property and record, the
 * upload's base64 name and data, and a list of tree items.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Infragistics.Web.Mvc;


using cysafen;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class UploadImagePropertyEditor
    {
        public cysafen.GlobalVars GlobalVars;

        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";

        public string Base64Name = "";
        public string Base64Data = "";


        public string Pathname
        {
            get
            {
                if (string.IsNullOrEmpty(SelectedTable) == false)
                {
                    // Doubles each backslash: "C:\img\a.png" becomes "C:\\img\\a.png"; a null or
                    // empty table gives "".
                    return SelectedTable.Replace(@"\", @"\\");
                }

                return "";
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<TreeListItem> TreeListItems = new List<TreeListItem>();


        public UploadImagePropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv;
        }


        public void Build()
        {
        }
    }
}
