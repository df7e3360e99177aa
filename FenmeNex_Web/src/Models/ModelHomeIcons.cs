/*
 * Builds home-page icon grids as HTML strings of buttons padded with empty div cells. There are
 * three layouts: ten columns with one row per menu group, fixed rows of five named icons, and a
 * centered grid whose width follows the icon count. Each builder reloads the icon lists from the
 * session's GlobalVars and resets nButtonId, which BuildHtmlButton reads and increments. The
 * ten-column and centered builders also copy their result into sHtmlIconGrid, while the
 * five-column builder fills only its own field.
 */
using System;
using System.Collections.Generic;
using System.Web;
using FenmeNex_Web.Models;
using cysafen;

namespace FenmeNex_Web.Models
{
    public class ModelHomeIcons
    {
        public string sHtmlTenColumnIconGrid = "";
        public string sHtmlFiveColumnIconGrid = "";
        public string sHtmlCenteredIconGrid = "";
        public string sHtmlIconGrid = "";
        /// <summary>
        /// Recomputed by BuildCenteredIconGrid; it stays at 7 if that method never runs or finds no
        /// icons.
        /// </summary>
        public int nCenteredIconGridCols = 7;

        /// <summary>
        /// The ten- and five-column grids number buttons from 100 and the centered grid from 300;
        /// each build resets the counter, so ids repeat across calls.
        /// </summary>
        protected int nButtonId = 100;

        public void BuildTenColumnIconGrid()
        {
            sHtmlTenColumnIconGrid = "";

            nButtonId = 100;

            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            HomeIconLists HomeIconLists = new HomeIconLists(GlobalVars);

            HomeIconLists.BuildHomeIconLists();

            // nThisRows counts the group rows written and is later used to pad the grid to five
            // rows.
            int nThisRow, nThisRows = 0;

            foreach (MenuCmdItem MenuCmdItem in HomeIconLists.MenuCmdList)
            {
                if (MenuCmdItem.Visible && MenuCmdItem.Items.Count != 0)
                {
                    // Groups with no visible home-page icons are skipped before any HTML is built;
                    // nIcons is then reset and recounted from the buttons actually rendered.
                    int nIcons = HomeIconLists.GetVisibleHomePageIconCount(MenuCmdItem);

                    if (nIcons == 0)
                        continue;

                    string sHtmlRow = "";
                    nIcons = 0;

                    foreach (MenuCmdItem LoopMenuCmdItem in MenuCmdItem.Items)
                    {
                        if (LoopMenuCmdItem.Visible)
                        {
                            HomeIcon HomeIcon = LoopMenuCmdItem.Value as HomeIcon;

                            if (HomeIcon != null && HomeIcon.bHomepage)
                            {
                                string sHtmlButton = BuildHtmlButton(HomeIcon, true);
                                
                                sHtmlRow += sHtmlButton;
                                sHtmlRow += "\r\n";

                                nIcons++;
                            }
                        }
                    }

                    bool bRight = true;

                    // Pads a group row to 10 cells: 7 icons get 3 empty divs. With more than 10
                    // icons the count is negative and the loop adds nothing.
                    nThisRow = 10 - nIcons;

                    for (int i = 0; i < nThisRow; i++)
                    {
                        if (bRight)
                        {
                            sHtmlRow += "<div></div>";
                        }
                        else
                        {
                            sHtmlRow = "<div></div>" + sHtmlRow;
                        }
                    }

                    sHtmlTenColumnIconGrid += sHtmlRow;
                    sHtmlTenColumnIconGrid += "\r\n";

                    nThisRows++;
                }
            }

            // Tops the grid up to five rows of ten empty divs: 2 group rows get 3 filler rows, and
            // 5 or more get none.
            for (int i = 0; i < (5 - nThisRows); i++)
            {
                sHtmlTenColumnIconGrid += "<div></div><div></div><div></div><div></div><div></div>" + 
                    "<div></div><div></div><div></div><div></div><div></div>\r\n";
            }

            sHtmlIconGrid = sHtmlTenColumnIconGrid;
        }

        /// <summary>
        /// Lays out fixed icons in three rows of five, using small-app buttons. A row whose icons
        /// are all absent or hidden is dropped, and filler rows keep the total at three.
        /// </summary>
        public void BuildFiveColumnIconGrid()
        {
            sHtmlFiveColumnIconGrid = "";
            nButtonId = 100;

            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
            HomeIconLists HomeIconLists = new HomeIconLists(GlobalVars);

            HomeIconLists.BuildHomeIconLists();

            int nThisRows = 0;

            // Rows are built in order, so button ids count up from 100 through row 1, then row 2,
            // then row 3, using only icons that render.
            string sHtmlRow1 = BuildFiveColumnIconRow(HomeIconLists, HomeIconLists.IconTimesheet,
                HomeIconLists.IconTimelogsGrid, HomeIconLists.IconScan,
                HomeIconLists.IconExpensesGrid, HomeIconLists.IconTimeOffGrid);

            string sHtmlRow2 = BuildFiveColumnIconRow(HomeIconLists, HomeIconLists.IconProjectAssistant,
                HomeIconLists.IconProjects, HomeIconLists.IconProjectTasks,
                HomeIconLists.IconUsers, HomeIconLists.IconClients);

            string sHtmlRow3 = BuildFiveColumnIconRow(HomeIconLists, HomeIconLists.IconCategories,
                HomeIconLists.IconInventoryGrid, HomeIconLists.IconInvoices,
                HomeIconLists.IconWipGrid, HomeIconLists.IconWipEmployeeGrid);

            if (!String.IsNullOrEmpty(sHtmlRow1))
            {
                sHtmlFiveColumnIconGrid += sHtmlRow1;
                sHtmlFiveColumnIconGrid += "\r\n";
                nThisRows++;
            }

            if (!String.IsNullOrEmpty(sHtmlRow2))
            {
                sHtmlFiveColumnIconGrid += sHtmlRow2;
                sHtmlFiveColumnIconGrid += "\r\n";
                nThisRows++;
            }

            if (!String.IsNullOrEmpty(sHtmlRow3))
            {
                sHtmlFiveColumnIconGrid += sHtmlRow3;
                sHtmlFiveColumnIconGrid += "\r\n";
                nThisRows++;
            }

            // Example: if row 2 is empty, rows 1 and 3 sit next to each other and one empty row is
            // added at the end.
            int nThisEmptyRows = 3 - nThisRows;

            for (int i = 0; i < nThisEmptyRows; i++)
            {
                sHtmlFiveColumnIconGrid += "<div></div><div></div><div></div><div></div><div></div>\r\n";
            }
        }

        /// <summary>
        /// Collects every home-page icon from every visible group into one list, then lays them out
        /// with a column count near the square root of the total.
        /// </summary>
        public void BuildCenteredIconGrid()
        {
            sHtmlCenteredIconGrid = "";

            nButtonId = 300;

            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
            HomeIconLists HomeIconLists = new HomeIconLists(GlobalVars);

            HomeIconLists.BuildHomeIconLists();

            List<string> IconList = new List<string>();

            foreach (MenuCmdItem MenuCmdItem in HomeIconLists.MenuCmdList)
            {
                if (MenuCmdItem.Visible && MenuCmdItem.Items.Count != 0)
                {
                    int nIcons = HomeIconLists.GetVisibleHomePageIconCount(MenuCmdItem);

                    if (nIcons == 0)
                        continue;

                    foreach (MenuCmdItem LoopMenuCmdItem in MenuCmdItem.Items)
                    {
                        if (LoopMenuCmdItem.Visible)
                        {
                            HomeIcon HomeIcon = LoopMenuCmdItem.Value as HomeIcon;

                            if (HomeIcon != null && HomeIcon.bHomepage)
                            {
                                string sHtmlButton = BuildHtmlButton(HomeIcon, true);

                                IconList.Add(sHtmlButton);
                            }
                        }
                    }
                }
            }

            int nButtons = IconList.Count;

            // With no icons the grid string stays empty, and sHtmlIconGrid and
            // nCenteredIconGridCols keep their previous values.
            if (nButtons == 0)
                return;

            // Columns are the rounded square root of the count, clamped to 4..8: 10 icons give
            // round(3.16)=3, raised to 4; 30 give 5; 100 give 10, cut to 8.
            nCenteredIconGridCols = (int)Math.Round(Math.Sqrt(nButtons));

            if (nCenteredIconGridCols < 4)
                nCenteredIconGridCols = 4;

            if (nCenteredIconGridCols > 8)
                nCenteredIconGridCols = 8;

            // The minimum column width is a floored whole percent: 6 columns give 16 and 8 columns
            // give 12.
            int nPercent = (int)Math.Floor((double)100 / nCenteredIconGridCols);

            sHtmlCenteredIconGrid += 
                "<style>.centered-icon-grid-container { grid-template-columns: repeat(auto-fill, minmax(" +
                nPercent.ToString() + "%, 1fr)); }</style>\r\n";

            for (int i = 0; i < nButtons; i++)
            {
                sHtmlCenteredIconGrid += IconList[i];
                sHtmlCenteredIconGrid += "\r\n";
            }

            // Pads the last row: 10 buttons in 4 columns leave 2, so 2 empty divs are added; a
            // full last row gets none.
            int nRemainingIcons = nButtons % nCenteredIconGridCols;

            if (nRemainingIcons != 0)
            {
                int nEmptyIcons = nCenteredIconGridCols - nRemainingIcons;

                for (int i = 0; i < nEmptyIcons; i++)
                {
                    sHtmlCenteredIconGrid += "<div></div>";
                }

                sHtmlCenteredIconGrid += "\r\n";
            }

            sHtmlIconGrid = sHtmlCenteredIconGrid;
        }

        /// <summary>
        /// Emits one button whose id comes from nButtonId, which is then incremented for the next
        /// button. bFullSizedApp selects the "searchableitem" class; otherwise "smallapphomeicon"
        /// is used. data-stcontent and onclick are added only for non-empty values, and onclick
        /// calls the named function with no arguments.
        /// </summary>
        public string BuildHtmlButton(HomeIcon HomeIcon, bool bFullSizedApp)
        {
            string sHtmlButton = "";

            sHtmlButton += "<button id=\"btnHomeIcons" + nButtonId.ToString() + "\" ";

            if (bFullSizedApp)
            {
                sHtmlButton += "class=\"homeiconbutton searchableitem\" ";
            }
            else
            {
                sHtmlButton += "class=\"homeiconbutton smallapphomeicon\" ";
            }

            sHtmlButton += "data-image=\"" + HomeIcon.sImage + "\" " ;

            sHtmlButton += "data-image-size=\"256\" " ;

            if (!String.IsNullOrEmpty(HomeIcon.sUniqueId))
            {
                sHtmlButton += "data-stcontent=\"" + HomeIcon.sUniqueId + "\" ";
            }

            if (!String.IsNullOrEmpty(HomeIcon.sClickFunction))
            {
                sHtmlButton += "onclick=\"" + HomeIcon.sClickFunction + "();\" ";
            }

            sHtmlButton += "title=\"" + HomeIcon.sToolTip + "\" ";

            sHtmlButton += ">" + HomeIcon.sText + "</button>";

            nButtonId++;

            return sHtmlButton;
        }

        /// <summary>
        /// All five icons must be non-null because sUniqueId is read from each of them. Icons that
        /// don't render are skipped, the rest shift left, and empty divs pad the right side, so 3
        /// rendered icons get 2 fillers. The method returns "" when none render so the caller can
        /// drop the row.
        /// </summary>
        public string BuildFiveColumnIconRow(HomeIconLists HomeIconLists, 
                HomeIcon HomeIcon1, HomeIcon HomeIcon2, HomeIcon HomeIcon3, 
                HomeIcon HomeIcon4, HomeIcon HomeIcon5)
        {
            string sHtmlRow = "";
            int nButtons = 0;

            string sHtmlButton1 = BuildHtmlButtonById(HomeIconLists, HomeIcon1.sUniqueId, false);
            string sHtmlButton2 = BuildHtmlButtonById(HomeIconLists, HomeIcon2.sUniqueId, false);
            string sHtmlButton3 = BuildHtmlButtonById(HomeIconLists, HomeIcon3.sUniqueId, false);
            string sHtmlButton4 = BuildHtmlButtonById(HomeIconLists, HomeIcon4.sUniqueId, false);
            string sHtmlButton5 = BuildHtmlButtonById(HomeIconLists, HomeIcon5.sUniqueId, false);

            AddHtmlButtonToRow(ref sHtmlRow, sHtmlButton1, ref nButtons);
            AddHtmlButtonToRow(ref sHtmlRow, sHtmlButton2, ref nButtons);
            AddHtmlButtonToRow(ref sHtmlRow, sHtmlButton3, ref nButtons);
            AddHtmlButtonToRow(ref sHtmlRow, sHtmlButton4, ref nButtons);
            AddHtmlButtonToRow(ref sHtmlRow, sHtmlButton5, ref nButtons);

            if (nButtons == 0)
                return "";

            int nRemainingSlots = 5 - nButtons;

            for (int i = 0; i < nRemainingSlots; i++)
            {
                sHtmlRow += "<div></div>";
            }

            return sHtmlRow;
        }

        /// <summary>
        /// Returns "" when the id isn't found or the icon isn't marked for the home page; in that
        /// case no button id is used up.
        /// </summary>
        public string BuildHtmlButtonById(HomeIconLists HomeIconLists, string sHomeIconId, bool bFullSizedApp)
        {
            HomeIcon HomeIcon = HomeIconLists.FindByUniqueId(sHomeIconId);

            if (HomeIcon != null && HomeIcon.bHomepage)
            {
                return BuildHtmlButton(HomeIcon, bFullSizedApp);
            }

            return "";
        }

        /// <summary>
        /// Empty strings are ignored, so nButtons counts only rendered buttons.
        /// </summary>
        public void AddHtmlButtonToRow(ref string sHtmlRow, string sHtmlButton, ref int nButtons)
        {
            if (!String.IsNullOrEmpty(sHtmlButton))
            {
                sHtmlRow += sHtmlButton;
                sHtmlRow += "\r\n";

                nButtons++;
            }
        }
    }
}
