/*
 * Turns the filter values held in a BaseDisplayOptions into a readable status: a label ("Not
 * filtered", "Filtered" or "Auto filtered"), a comma-joined detail text and one chip per detail.
 * FillStatus resets this state and reads each known filter key. It resolves ids to names through a
 * BaseDataSet and adds each non-empty detail through AddToDetails, which keeps DetailParts,
 * DetailKeys and Chips aligned by index. GetChipEdit works on its own and describes how a chip's
 * filter can be edited: a text prompt, a favorites toggle, or a menu of choices with the current
 * values checked.
 */
using System;
using System.Collections.Generic;

namespace cysafen
{
    /// <summary>
    /// One displayed filter: Key names the filter, Text holds the full detail and ShortText a
    /// truncated form for display.
    /// </summary>
    public class FilterChip
    {
        public string Key;
        public string Text;
        public string ShortText;
        public string ToolTip;
        public bool Removable;
    }

    public class FilterStatus
    {
        public GlobalVars GlobalVars;
        public string FilterLabel = "";
        public List<string> DetailParts = new List<string>();
        public List<string> DetailKeys = new List<string>();
        public List<FilterChip> Chips = new List<FilterChip>();
        /// <summary>
        /// Copied from the display options by FillStatus; it only affects the label when no other
        /// detail was found.
        /// </summary>
        public string sAutoFilter = "";
        /// <summary>
        /// Chip text longer than this is cut to this many characters followed by "...".
        /// </summary>
        public const int MAXCHIPCHARS = 24;
        /// <summary>
        /// Set only by FillStatus, and only when at least one detail was added.
        /// </summary>
        private bool bFiltered = false;

        public string FilterDetails
        {
            get
            {
                // Recomputed on every read, e.g. parts "Favorites" and "Active" give "Favorites,
                // Active".
                return string.Join(", ", DetailParts.ToArray());
            }
        }


        public override string ToString()
        {
            // Gives e.g. "Filtered Favorites, Active", or just "Not filtered" when there are no
            // details.
            return this.FilterLabel + (!String.IsNullOrEmpty(this.FilterDetails) ? " " + this.FilterDetails : "");
        }


        public FilterStatus(GlobalVars gv)
        {
            this.GlobalVars = gv;
        }


        public void FillStatus(BaseDisplayOptions DisplayOptions)
        {
            // Reset happens before the null check, so null options leave "Not filtered" and empty
            // lists; new lists replace the old ones, so lists handed out earlier are left
            // unchanged.
            this.bFiltered = false;
            this.FilterLabel = "Not filtered";
            this.DetailParts = new List<string>();
            this.DetailKeys = new List<string>();
            this.Chips = new List<FilterChip>();

            if (DisplayOptions == null) return;

            // The detail text is always "Favorites", whatever the stored value is.
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Favorites-Projects")))
            {
                this.AddToDetails("Favorites-Projects", "Favorites");
            }

            string sDateRange = DisplayOptions.GetFilterValue("Date range");
            // "All dates", compared case-insensitively, means no filter; each "~" in the stored
            // range is shown as "-".
            if (!string.IsNullOrEmpty(sDateRange) && string.Compare(sDateRange, "All dates", true) != 0)
            {
                sDateRange = sDateRange.Replace("~", "-");
                this.AddToDetails("Date range", sDateRange);
            }
            string sDate = DisplayOptions.GetFilterValue("Created");
            if (!string.IsNullOrEmpty(sDate) && string.Compare(sDate, "All dates", true) != 0)
            {
                sDate = sDate.Replace("~", "-");
                // The "Created: " prefix is one of the labels BuildChip recognizes, so the tooltip
                // does not repeat the filter name.
                this.AddToDetails("Created", "Created: " + sDate);
            }
            string sCutoff = DisplayOptions.GetFilterValue("Timesheet approval dates");
            if (!string.IsNullOrEmpty(sCutoff) && string.Compare(sCutoff, "All dates", true) != 0)
            {
                sCutoff = sCutoff.Replace("~", "-");
                this.AddToDetails("Timesheet approval dates", "Timesheet approval period: " + sCutoff);
            }
            string sDueDate = DisplayOptions.GetFilterValue("Due dates");
            if (!string.IsNullOrEmpty(sDueDate) && string.Compare(sDueDate, "All dates", true) != 0)
            {
                sDueDate = sDueDate.Replace("~", "-");
                this.AddToDetails("Due dates", "Due: " + sDueDate);
            }

            // A new data set is created on each call only for the name lookups below; a lookup
            // that returns null or empty adds nothing, because AddToDetails skips empty text.
            BaseDataSet ds = new BaseDataSet(this.GlobalVars);
            this.AddToDetails("Users", ds.GetUserName(DisplayOptions.GetFilterValue("Users")));
            this.AddToDetails("Clients", ds.GetClientName(DisplayOptions.GetFilterValue("Clients")));
            this.AddToDetails("Projects", ds.GetProjectName(DisplayOptions.GetFilterValue("Projects")));
            this.AddToDetails("Subprojects", ds.GetSubprojectName(DisplayOptions.GetFilterValue("Subprojects")));
            this.AddToDetails("Project tasks", ds.GetProjectTaskName(DisplayOptions.GetFilterValue("Project tasks")));
            this.AddToDetails("Categories", ds.GetCategoryName(DisplayOptions.GetFilterValue("Categories")));
            this.AddToDetails("Portfolios", ds.GetPortfolioName(DisplayOptions.GetFilterValue("Portfolios")));
            this.AddToDetails("Roles", ds.GetRoleName(DisplayOptions.GetFilterValue("Roles")));
            // Project managers are resolved through the user name lookup.
            this.AddToDetails("Project managers", ds.GetUserName(DisplayOptions.GetFilterValue("Project managers")));
            this.AddToDetails("Assembly lines", ds.GetAssemblyLineName(DisplayOptions.GetFilterValue("Assembly lines")));
            this.AddToDetails("Reasons", ds.GetTimeOffReasonName(DisplayOptions.GetFilterValue("Reasons")));
            this.AddToDetails("Inventory", ds.GetInventoryName(DisplayOptions.GetFilterValue("Inventory")));
            // For each of these filters, the matching "All ..." choice, compared
            // case-insensitively, means no filter.
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Active")) && string.Compare(DisplayOptions.GetFilterValue("Active"), "All active and inactive", true) != 0)
            {
                this.AddToDetails("Active", DisplayOptions.GetFilterValue("Active"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Billing")) && string.Compare(DisplayOptions.GetFilterValue("Billing"), "All billing", true) != 0)
            {
                this.AddToDetails("Billing", DisplayOptions.GetFilterValue("Billing"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Timer")) && string.Compare(DisplayOptions.GetFilterValue("Timer"), "All status", true) != 0)
            {
                this.AddToDetails("Timer", DisplayOptions.GetFilterValue("Timer"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Completion")) && string.Compare(DisplayOptions.GetFilterValue("Completion"), "All status", true) != 0)
            {
                this.AddToDetails("Completion", DisplayOptions.GetFilterValue("Completion"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Duration")) && string.Compare(DisplayOptions.GetFilterValue("Duration"), "All durations", true) != 0)
            {
                this.AddToDetails("Duration", DisplayOptions.GetFilterValue("Duration"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Status")) && string.Compare(DisplayOptions.GetFilterValue("Status"), "All status", true) != 0)
            {
                this.AddToDetails("Status", DisplayOptions.GetFilterValue("Status"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Expense template")))
            {
                this.AddToDetails("Expense template", ds.GetExpenseTemplateName(DisplayOptions.GetFilterValue("Expense template")));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Custom where text")))
            {
                this.AddToDetails("Custom where text", DisplayOptions.GetFilterValue("Custom where text"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Item name")))
            {
                this.AddToDetails("Item name", DisplayOptions.GetFilterValue("Item name"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Task name")))
            {
                this.AddToDetails("Task name", DisplayOptions.GetFilterValue("Task name"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Text 1")))
            {
                this.AddToDetails("Text 1", DisplayOptions.GetFilterValue("Text 1"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Text 2")))
            {
                this.AddToDetails("Text 2", DisplayOptions.GetFilterValue("Text 2"));
            }
            if (!string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Text 3")))
            {
                this.AddToDetails("Text 3", DisplayOptions.GetFilterValue("Text 3"));
            }
            // These two are added as stored without a lookup, and either one alone is enough to
            // mark the status as filtered.
            this.AddToDetails("View type", DisplayOptions.GetFilterValue("View type"));
            this.AddToDetails("Special purpose", DisplayOptions.GetFilterValue("Special purpose"));

            // Custom field keys have the form "Custom fields~{field}", and the value's third "~"
            // token is shown, e.g. "a~b~High" gives "High"; values with fewer tokens are skipped.
            foreach (KeyValuePair<string, string> kvp in DisplayOptions.FilterDictionary)
            {
                if (kvp.Key != null && kvp.Key.Contains("Custom fields"))
                {
                    string[] keyTokens = kvp.Key.Split('~');
                    string[] valueTokens = kvp.Value.Split('~');
                    if (keyTokens != null && keyTokens.Length > 1 && valueTokens != null && valueTokens.Length > 2)
                    {
                        string field = keyTokens[1];
                        string choice = valueTokens[2];
                        // The full key is kept so the chip can strip the prefix for its tooltip
                        // and GetChipEdit can fetch that field's choices.
                        this.AddToDetails(kvp.Key, choice);
                    }
                }
            }

            // Any added detail marks the status as filtered.
            if (String.IsNullOrEmpty(this.FilterDetails) == false)
            {
                this.bFiltered = true;
                this.FilterLabel = "Filtered";
            }

            this.sAutoFilter = DisplayOptions.sAutoFilter;
            // "Auto filtered" is only a label; bFiltered stays false, so IsFiltered reports false.
            if (this.bFiltered == false && !String.IsNullOrEmpty(this.sAutoFilter))
            {
                this.FilterLabel = "Auto filtered";
            }
        }

        public bool IsFiltered()
        {
            return this.bFiltered;
        }

        public void AddStatus(TimesheetGridDisplayOptions Options)
        {

        }

        /// <summary>
        /// Empty details are dropped; otherwise the three lists grow together, so index i refers to
        /// the same filter in each.
        /// </summary>
        void AddToDetails(string sKey, string sDetail)
        {
            if (string.IsNullOrEmpty(sDetail))
            {
                return;
            }
            this.DetailParts.Add(sDetail);
            this.DetailKeys.Add(sKey);
            this.Chips.Add(BuildChip(sKey, sDetail));
        }


        // Every filter except Special purpose can be removed from its chip.
        public static bool IsRemovable(string sKey)
        {
            // The comparison is exact and case-sensitive; a null key counts as removable.
            return string.Compare(sKey, "Special purpose", false) != 0;
        }

        /// <summary>
        /// Describes how one chip is edited: Mode is one of the values listed below, ApplyType
        /// names the filter to set, Arg carries the favorites list name and Items holds the menu
        /// tree.
        /// </summary>
        public class FilterChipEdit
        {
            public List<TreeListItem> Items;
            public string Mode = "none"; // menu | prompt | favorites | none
            public string ApplyType = "";
            public string Arg = "";
            public string CurrentValue = "";
        }

        public static FilterChipEdit GetChipEdit(BaseDataSet Recordset, string sKey, int nShowActive, BaseDisplayOptions DisplayOptions)
        {
            var chip = new FilterChipEdit();
            // An empty key, "Special purpose", or a missing data set or options gives Mode "none"
            // with null Items.
            if (String.IsNullOrEmpty(sKey) || !FilterStatus.IsRemovable(sKey) || Recordset == null || DisplayOptions == null) return chip;

            chip.ApplyType = sKey;
            // Defaulting to "" keeps the Split below from failing.
            chip.CurrentValue = DisplayOptions.GetFilterValue(sKey) ?? "";

            // Text-entry filters are edited with a prompt.
            if (sKey == "Item name" || sKey == "Task name" || sKey == "Text 1" || sKey == "Text 2" || sKey == "Text 3")
            {
                chip.Mode = "prompt";
                return chip;
            }
            // Project favorites toggle.
            if (sKey == "Favorites-Projects")
            {
                chip.Mode = "favorites";
                chip.Arg = "Projects";
                return chip;
            }

            chip.Mode = "menu";
            if (sKey.StartsWith("Custom fields~"))
            {
                // The apply type becomes the generic "Custom fields", while the choices are still
                // fetched with the full key.
                chip.ApplyType = "Custom fields";
            }
            List<TreeListItem> items = Recordset.GetFilterChoices(sKey, nShowActive, DisplayOptions);
            if (items == null || items.Count == 0)
            {
                chip.Items = new List<TreeListItem>();
                return chip;
            }
            // Every list except Subprojects is built into a hierarchy.
            if (sKey != "Subprojects")
            {
                // Subprojects stay a flat list.
                items = BaseDataSet.BuildHierarchyFromFlatList(items);
            }
            // Flatten one redundant level (e.g. root "Roles" duplicating child "Roles") while
            // preserving nested parent → child structure for hierarchy lists.
            List<TreeListItem> flattened = new List<TreeListItem>();
            foreach (TreeListItem item in items)
            {
                // A root whose Value equals the key, ignoring case, and that has children is
                // replaced by those children, e.g. a root "Roles" holding the role items.
                if (item.ChildItems != null && item.ChildItems.Count > 0 && String.Compare(item.Value as string, sKey, true) == 0)
                {
                    flattened.AddRange(item.ChildItems);
                }
                else
                {
                    flattened.Add(item);
                }
            }
            items = flattened;
            // Multi-selection values "{item}, {item}" check each listed item.
            string[] CurrentValues = chip.CurrentValue.Split(',');
            MarkCurrentChoices(items, chip.CurrentValue, CurrentValues);
            chip.Items = items;
            return chip;
        }

        /// <summary>
        /// Walks the whole tree and only ever sets Checked, never clears it; an item matches the
        /// whole value or any comma-separated part, ignoring case.
        /// </summary>
        private static void MarkCurrentChoices(List<TreeListItem> Items, String sCurrentValue, string[] CurrentValues)
        {
            if (Items == null || String.IsNullOrEmpty(sCurrentValue)) return;

            foreach (TreeListItem item in Items)
            {
                String sChoice = item.ValueText;
                if (!String.IsNullOrEmpty(sChoice))
                {
                    if (String.Compare(sChoice, sCurrentValue, true) == 0)
                    {
                        item.Checked = true;
                    }
                    else
                    {
                        foreach (string sCurrentValueChoice in CurrentValues)
                        {
                            if (String.Compare(sChoice, sCurrentValueChoice.Trim(), true) == 0)
                            {
                                item.Checked = true;
                                break;
                            }
                        }
                    }
                }
                // Children are visited even when the parent's text is empty; a null ChildItems
                // ends that branch.
                MarkCurrentChoices(item.ChildItems, sCurrentValue, CurrentValues);
            }
        }

        static FilterChip BuildChip(string sKey, string sText)
        {
            var chip = new FilterChip() { Key = sKey, Text = sText };
            // E.g. a 30-character text becomes its first 24 characters plus "...", 27 characters
            // in all.
            chip.ShortText = sText.Length > FilterStatus.MAXCHIPCHARS ? sText.Substring(0, FilterStatus.MAXCHIPCHARS) + "..." : sText;
            chip.Removable = FilterStatus.IsRemovable(sKey);
            // sKey for custom fields is "Custom fields~{field name}"; strip the prefix for display.
            string sName = sKey;
            if (sKey != null && sKey.Contains("~"))
            {
                // The name is everything after the first "~", e.g. "Custom fields~Priority" gives
                // "Priority".
                sName = sKey.Substring(sKey.IndexOf('~') + 1);
            }
            // Date labels already carry their own prefix.
            bool bLabeled = sText.StartsWith("Created: ") || sText.StartsWith("Due: ") || sText.StartsWith("Timesheet approval period: ");
            // Unlabeled details get the filter name in front, e.g. "Users: {name}"; date details
            // already start with their label and are used as they are.
            chip.ToolTip = bLabeled || String.IsNullOrEmpty(sName) ? sText : sName + ": " + sText;
            return chip;
        }
    }
}
