/*
 * Holds a view's filter selections as string key/value pairs and turns them into date ranges, SQL
 * date conditions, the selected user and the selected project GUIDs. SetFilterValue is the central
 * setter: it normalizes keys, removes filters that exclude each other, and drops values that name
 * an "all" choice, and the setter helpers below go through it. The same FilterDictionary is
 * persisted in three forms: JSON with one-element arrays, XML Filter and Properties elements, and
 * a Filter persist string; each loader builds a new dictionary rather than merging into the old
 * one. Date filters are resolved by AddDateRangeWhereClause, whose End is exclusive, and the
 * week-shifting methods read that range back through GetWhereClauseDates before writing a new
 * explicit range. Derived options override the virtual property hooks and announce changes through
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace cysafen
{
    /// <summary>
    /// Base for display options. Date ranges, user lookups and SQL date strings below all read from
    /// GlobalVars, so every instance must be built with one.
    /// </summary>
    public class BaseDisplayOptions
    {
        /// <summary>
        /// Throws a plain Exception for a null GlobalVars or a null UserLogin, so no instance
        /// exists without a logged-in user. The week start is then copied from that user.
        /// </summary>
        public BaseDisplayOptions(GlobalVars gv)
        {
            if (gv == null)
                throw new Exception("BaseDisplayOptions ctor GlobalVars is null");
            if (gv.UserLogin == null)
                throw new Exception("BaseDisplayOptions ctor GlobalVars.UserLogin is null");
            GlobalVars = gv;
            _WeekStart = DayOfWeek.Monday;

            if (GlobalVars.UserLogin != null)
                _WeekStart = GlobalVars.UserLogin.WeekStart;
        }
        /// <summary>
        /// Excluded from data-contract serialization. It is the context object passed to every data
        /// set and Globals call in this class.
        /// </summary>
        [IgnoreDataMember]
        public GlobalVars GlobalVars;



        public bool bShowInactiveRecords;

        // Date filtering option properties
        public bool bSupplyDefaultDatesWhenNone = true;
        /// <summary>
        /// Read-only view of _WeekStart. The This week, Last week and Next week ranges are computed
        /// from it.
        /// </summary>
        public DayOfWeek WeekStart { get { return _WeekStart; } }

        public DateTime AutoFilterStartDate;
        public DateTime AutoFilterEndDate;
        /// <summary>
        /// Starts as Monday and is overwritten by the constructor with the user's week start.
        /// Because it is a public field, it can also be set directly.
        /// </summary>
        public DayOfWeek _WeekStart = DayOfWeek.Monday;


        // To indicate any auto filters, like current week or user is ..., or this is results of a search by ...
        public string sAutoFilter = "";


        // The filter dictionary retains the filter selections
        // Key is the attribute name for the filter, like Date range, Clients, Projects, etc
        // Value is the filter value, like This Week, Today, Yesterday, a user name, etc
        public Dictionary<string, string> FilterDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Base options always group records. Derived options can override this.
        /// </summary>
        public virtual bool GroupRecords { get { return true; } }

        /// <summary>
        /// Handler signature for PropertyChanged. SetPropertyObjectValue raises the event through
        /// FirePropertyChanged after the new value has been applied.
        /// </summary>
        public delegate void PropertyChangedEventHandler(object sender, DisplayOptionsPropertyChangedEventArgs e);
        /// <summary>
        /// This is the System.ComponentModel attribute, read by designers and property grids.
        /// </summary>
        [DescriptionAttribute("Occurs when filter items are changed")]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns a new empty dictionary instead of clearing the old one, so a caller still
        /// holding the previous instance keeps the old filters.
        /// </summary>
        public void ClearFilters()
        {
            FilterDictionary = new Dictionary<string, string>();
        }
        /// <summary>
        /// Stores one filter selection after normalizing its key and removing filters that conflict
        /// with it; a null or empty type is ignored. For example, SetFilterValue("Projects", x)
        /// drops any Subprojects, Project tasks and Favorites-Projects filter before storing x.
        /// SetFilterValue("Clients", "All clients") stores the value and then removes it again
        /// through RemoveFilterItemsByALL, so "all" choices leave no key behind.
        /// </summary>
        public void SetFilterValue(string sType, string sFilter)
        {
            if (string.IsNullOrEmpty(sType))
                return;

            // A Remove filter/Unfiltered call still stores that pair at the end of this method, so
            // this removal is what clears it on the next call.
            RemoveFilter("Remove filter");  // could be Remove filter from persisted string -- remove just in case

            // From drop menu, the Filter can be set to Unfiltered only if the type is Remove filter!
            if (sType == "Remove filter" && sFilter == "Unfiltered")
                ClearFilters();


            // Subsystem is the older name for subproject, so make it same
            if (sType.ToLower() == "subsystems")
            {
                sType = "Subprojects";
                // Looks up the subproject named by the value. When it has a project, the Projects
                // filter is set to that project's id so the two stay consistent. The Projects
                // branch below does not run because the type is now Subprojects, so this project
                // filter survives.
                SubprojectSet sbs = new BaseDataSet(GlobalVars).GetSubprojectSet(sFilter, false);
                if (sbs != null && sbs.GetProjectSet() != null)
                    FilterDictionary["Projects"] = sbs.GetProjectId();
            }

            // If filter by project, remove subproject and project task filter
            if (string.Compare(sType, "Projects", true) == 0)
            {
                // Project and favorite-project filters exclude each other and the narrower
                // subproject and task filters, so choosing one removes the others.
                RemoveFilter("Subprojects");
                RemoveFilter("Project tasks");
                RemoveFilter("Favorites-Projects");
            }
            if (string.Compare(sType, "Favorites-Projects", true) == 0)
            {
                RemoveFilter("Projects");
                RemoveFilter("Subprojects");
                RemoveFilter("Project tasks");
            }


            // We allow customers to filter by custom fields: Custom fields~EMPLOYEE~1
            if (string.Compare(sType, "Custom fields", true) == 0)
            {
                // Tokens are split on '~'. The first token names the field and is appended to the
                // key, so each custom field keeps its own entry. The third token, when present,
                // can ask to drop the filter. For example, "EMPLOYEE~1~Sales" is stored whole
                // under the key "Custom fields~EMPLOYEE".
                string[] sTokens = sFilter.Split('~');
                if (sTokens != null && sTokens.Length > 0)
                {
                    // The key keeps the caller's casing of sType. The comparison above ignores
                    // case, but this concatenation does not.
                    sType = sType + "~" + sTokens[0];
                    if (sTokens.Length > 2)
                        if (sTokens[2] == "Do not filter by this")   // so if user does not whish to filter by this anymore, they should set it to nothing
                        {
                            this.RemoveFilter(sType);   // remove the filter altogether so if there are other fields to filter by, the WHERE clause does not become empty
                            return;
                        }
                }
            }

            // Any other Search fields value falls through and is stored under the Search fields
            // key like any other filter.
            if (string.Compare(sType, "Search fields", true) == 0 && sFilter == "Do not filter by this")  // Search only filter - remove all fields - User did not want to search those anymore
            {
                this.RemoveFilter("Item name");
                this.RemoveFilter("Task name");
                for (int i = 1; i <= 3; i++)
                    this.RemoveFilter("Text " + i.ToString());
                return;
            }
            // The indexer overwrites an existing value for the same key, so each filter type holds
            // exactly one value.
            FilterDictionary[sType] = sFilter;
            // Scans every entry, not just the new one, so a value containing an "all " word is
            // removed wherever it is.
            RemoveFilterItemsByALL();  // Remove filter items by ALL
        }
        /// <summary>
        /// Returns "" rather than null for a missing key. The catch also turns a null key, which
        /// Dictionary rejects with an exception, into "".
        /// </summary>
        public string GetFilterValue(string sKey)
        {
            try
            {
                if (FilterDictionary.ContainsKey(sKey))
                    return FilterDictionary[sKey];
                else
                    return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Removing a missing key does nothing. A null key throws inside Dictionary and the
        /// exception is swallowed, so this method does not throw.
        /// </summary>
        public void RemoveFilter(string sKey)
        {
            try{
                FilterDictionary.Remove(sKey);
            }
            catch{
            }
        }
        /// <summary>
        /// Drops every filter whose value contains "all " anywhere, ignoring case. This is a
        /// substring test, not a prefix test, but "all " ending a longer word does not count. Keys
        /// are collected first because the dictionary can't be changed while it is enumerated.
        /// </summary>
        public void RemoveFilterItemsByALL()
        {
            List<string> lsRemove = new List<string>();
            foreach(KeyValuePair<string, string> kv  in FilterDictionary)
                if (kv.Value != null && ContainsAllWord(kv.Value))
                    lsRemove.Add(kv.Key);

            foreach (string sKey in lsRemove)
                FilterDictionary.Remove(sKey);
        }

        /// <summary>
        /// Lower-cases the value and walks each occurrence of "all ", accepting the first one that
        /// is at the start or after a non-letter. In "Small items" the only hit is at index 2,
        /// after 'm', so the result is false. In "Show all tasks" the hit at index 5 follows a
        /// space, so the result is true.
        /// </summary>
        private static bool ContainsAllWord(string sValue)
        {
            string sLower = sValue.ToLower();
            // Searching again from i + 1 lets a valid later occurrence be found after an earlier
            // one that followed a letter.
            for (int i = sLower.IndexOf("all "); i >= 0; i = sLower.IndexOf("all ", i + 1))
                if (i == 0 || !char.IsLetter(sLower[i - 1]))
                    return true;
            return false;
        }

        /// <summary>
        /// Only an empty value or the default-limit label produces "TOP 500". Any explicit limit
        /// choice returns "".
        /// </summary>
        public string GetLimitRecordsAutoFilterLabel()
        {
            string sLimitRecords = GetFilterValue("Limit records");
            if (string.IsNullOrEmpty(sLimitRecords) || sLimitRecords == "Default limit (top 500 records)" )
                return "TOP 500";
            else 
                return "";
        }
        /// <summary>
        /// Appends the label at most once, using Contains as the duplicate check, with ", " between
        /// labels. "This week" becomes "This week, TOP 500", and a second call leaves it unchanged.
        /// Returns the updated field.
        /// </summary>
        public string AddLimitRecordsToAutoFilter()
        {
            string sCurrentTopRecordsLimit = GetLimitRecordsAutoFilterLabel();
            if (! string.IsNullOrEmpty(sCurrentTopRecordsLimit) && !sAutoFilter.Contains(sCurrentTopRecordsLimit))
            {
                if (!string.IsNullOrEmpty(sAutoFilter))
                    sAutoFilter += ", ";

                sAutoFilter += sCurrentTopRecordsLimit;
            }
            return sAutoFilter;
        }

        /// <summary>
        /// Goes through SetFilterValue, so a purpose value containing an "all " word is removed
        /// immediately after being stored.
        /// </summary>
        public void SetSpecialPurposeFilter(string sPurpose)
        {
            SetFilterValue("Special purpose", sPurpose);   // Needed because when Record type is changed - the purpose is reset
        }

        public void SetCustomWhereFilter(string sCustomWhere)
        {
            SetFilterValue("Custom where", sCustomWhere);   // Needed just in case, user create custom queries where there is more than one Custom WHERE part
        }

        /// <summary>
        /// True when the Special purpose filter starts with "Specific records". A missing filter
        /// reads as "" and gives false.
        /// </summary>
        public bool IsSpecificRecords()
        {
            return (GetFilterValue("Special purpose").StartsWith("Specific records"));
        }
        /// <summary>
        /// Any non-empty Custom where value counts, whatever it contains.
        /// </summary>
        public bool IsCustomWhereFilter()
        {
            return (!string.IsNullOrEmpty(GetFilterValue("Custom where")));
        }

        /// <summary>
        /// Resolves the Users filter to a user id and display name, falling back to the logged-in
        /// user. The filter value is tried first as an id and then as a name; when the name lookup
        /// succeeds, the out id becomes the found GUID. Returns true only when a Users filter was
        /// set and was not replaced by the login user because it named a group.
        /// </summary>
        public bool GetFilteredUser(UserLogin UserLogin, bool bAllowGroups, out string sFilterUserId, out string sFilteredUsername)
        {
            sFilterUserId = GetFilterValue("Users");
            // Captured before the fallback below, so defaulting to the login user never counts as
            // a filter.
            bool bReturn = !string.IsNullOrEmpty(sFilterUserId);

            if (string.IsNullOrEmpty(sFilterUserId) && UserLogin != null)
                sFilterUserId = UserLogin.sUserId;

            sFilteredUsername = "";
            // Both out values are assigned on every path. The name stays "" when no user set is
            // found for the id.
            if (!string.IsNullOrEmpty(sFilterUserId))
            {
                BaseDataSet base_ds = new BaseDataSet(GlobalVars);
                UserSet UserSet = base_ds.GetUserSet(sFilterUserId, false);
                if (UserSet == null)
                {
                    UserSet User1 = new UserSet(this.GlobalVars);
                    // The value was not found as an id, so it is treated as a user name.
                    // QueryByName returns the GUID used for a second lookup.
                    string sGuid = User1.QueryByName(sFilterUserId);
                    if (!string.IsNullOrEmpty(sGuid))
                    {
                        UserSet = base_ds.GetUserSet(sGuid, false);
                        if (UserSet != null)
                            sFilterUserId = sGuid;
                    }
                }
                if (UserSet != null)
                {
                    if (UserSet.IsGroup() && ! bAllowGroups)  // if group selected, merely ignore selection  and proceed to get current user timesheet
                    {
                        // When UserLogin is null, the group is kept and its name is returned,
                        // because there is no user to fall back to.
                        if (UserLogin != null)
                        {
                            sFilterUserId = UserLogin.sUserId;
                            sFilteredUsername = UserLogin.sUsername;
                            return false;
                        }
                    }
                    sFilteredUsername = UserSet.GetName();
                }
            }
            return bReturn;
        }
        /// <summary>
        /// Always resolves with groups disallowed, so a group selection yields the login user's
        /// set. If the resolved id has no set, the login user's set is loaded instead; null results
        /// only when neither lookup finds one.
        /// </summary>
        public UserSet GetFilteredUserSet(UserLogin UserLogin)
        {
            BaseDataSet base_ds = new BaseDataSet(GlobalVars);

            string sFilterUserId = "";
            string sFilteredUsername = "";
            GetFilteredUser(UserLogin, false, out sFilterUserId, out sFilteredUsername);

            // The set is looked up again because GetFilteredUser hands back only the id and the
            // name.
            UserSet UserSet = base_ds.GetUserSet(sFilterUserId, false);
            if (UserSet == null && UserLogin != null)
                UserSet = base_ds.GetUserSet(UserLogin.sUserId, false);

            return UserSet;
        }
        /// <summary>
        /// Returns "" when there is no login user. Otherwise returns the resolved set's GUID, or
        /// the login user's id when no set is found.
        /// </summary>
        public string GetFilteredUserId(UserLogin UserLogin)
        {
            if (UserLogin == null)
                return "";
            UserSet UserSet = GetFilteredUserSet(UserLogin);
            if (UserSet != null)
                return UserSet.GetGUID();
            else
                return UserLogin.sUserId;
        }



        /// <summary>
        /// Shifts the current date filter one week back. Start moves back 7 days and End is set 6
        /// days after the new Start as the last included day, so the result always spans one week.
        /// For example, a Start on the 8th becomes "1st ~ 7th". The dates are written with the current culture's short date
        /// format.
        /// </summary>
        public void SetFilterPrevWeek()
        {
            DateTime start = new DateTime();
            DateTime end = new DateTime();

            // Current date filter shows a week not from the beginning of any week -- so this change is from there possibly
            GetWhereClauseDates(out start, out end); 
            // A Start before 1970 is the default DateTime that AddDateRangeWhereClause leaves when
            // no date filter resolves. In that case the relative Last week range is stored instead
            // of shifting.
            if (start.Year < 1970)
            {
                SetFilterValue("Date range", "Last week");
                return;
            }
            start = start.AddDays(-7);
            end = start.AddDays(6);
            string sDates = start.ToShortDateString() + " ~ " + end.ToShortDateString();
            SetFilterValue("Date range", sDates);
        }
        /// <summary>
        /// Mirror of SetFilterPrevWeek: Start moves forward 7 days and End is set 6 days after it,
        /// written as an explicit "start ~ end" range. Without a current date range it falls back
        /// to Next week.
        /// </summary>
        public void SetFilterNextWeek()
        {
            DateTime start = new DateTime();
            DateTime end = new DateTime();

            // Current date filter shows a week not from the beginning of any week -- so this change is from there possibly
            GetWhereClauseDates(out start, out end);
            if (start.Year < 1970)
            {
                SetFilterValue("Date range", "Next week");
                return;
            }
            start = start.AddDays(7);
            end = start.AddDays(6);
            string sDates = start.ToShortDateString() + " ~ " + end.ToShortDateString();
            SetFilterValue("Date range", sDates);
        }
        /// <summary>
        /// Stores the relative name, so the range is recomputed from today and WeekStart each time
        /// it is read.
        /// </summary>
        public void SetFilterThisWeek()
        {
            SetFilterValue("Date range", "This week");
        }
        /// <summary>
        /// Shifts the current range by nWeeks weeks (negative for earlier) and keeps its length.
        /// End from GetWhereClauseDates is exclusive, so subtracting one day gives the last
        /// included day. A range from the 8th with exclusive end on the 15th, shifted by 1, becomes
        /// "15th ~ 21st", which parses back to an exclusive end on the 22nd.
        /// </summary>
        public void SetFilterNextWeeks(int nWeeks)
        {
            DateTime start = new DateTime();
            DateTime end = new DateTime();
            GetWhereClauseDates(out start, out end);    // Current date filter shows a week not from the beginning of any week -- so this change is from there possibly
            if (start.Year < 1970)
            {
                // With no current range, a positive count gives Next week and zero or a negative
                // count gives Last week.
                if (nWeeks > 0)
                    SetFilterValue("Date range", "Next week");
                else
                    SetFilterValue("Date range", "Last week");
                return;
            }
            start = start.AddDays(nWeeks * 7);
            end = end.AddDays(nWeeks * 7 - 1);
            string sDates = start.ToShortDateString() + " ~ " + end.ToShortDateString();
            SetFilterValue("Date range", sDates);
        }

        /// <summary>
        /// Escapes backslashes first and then double quotes, so the added escape backslashes are
        /// not doubled again; null becomes "". A value a"b is written as a\"b.
        /// </summary>
        private static string QuoteFilterJsonText(string sText)
        {
            if (sText == null)
                sText = "";
            return sText.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Does nothing for an empty key or a key that FilterStatus.IsRemovable rejects. Removing
        /// the Custom where text chip also removes the Custom where filter, so the two go together.
        /// </summary>
        public void RemoveFilterByChipKey(string sKey)
        {
            if (string.IsNullOrEmpty(sKey) || !FilterStatus.IsRemovable(sKey))
                return;
            this.RemoveFilter(sKey);
            if (sKey == "Custom where text")
                this.RemoveFilter("Custom where");
        }

        /// <summary>
        /// Loads the given JSON into this object's FilterDictionary, replacing the filters it held,
        /// then removes the chip key and returns what remains as JSON. The object keeps the reduced
        /// filter set afterwards.
        /// </summary>
        public string GetFilterJsonStringWithoutKey(string sFilterJsonString, string sKey)
        {
            this.BuildFilterFromJsonString(sFilterJsonString);
            this.RemoveFilterByChipKey(sKey);
            return this.GetFilterJsonString();
        }

        /// <summary>
        /// Writes each entry as "key": ["value"], a one-element array, which is the shape
        /// BuildFilterFromJsonString reads back. Projects = P1 gives {"Projects": ["P1"]}, and an
        /// empty dictionary gives {}. Any exception yields "" rather than partial JSON.
        /// </summary>
        public virtual string GetFilterJsonString()
        {
            try
            {
                IEnumerable<string> pairs = FilterDictionary.Select(d => string.Format("\"{0}\": [\"{1}\"]", QuoteFilterJsonText(d.Key), QuoteFilterJsonText(d.Value)));
                return "{" +  string.Join(",", pairs) + "}";
            }
            catch (Exception ex)
            {
                string sError = ex.Message;
                return "";
            }
        }
        /// <summary>
        /// Always starts from a new empty dictionary, so a null or empty string clears all filters.
        /// A value may be a string or a list. List items are trimmed, empty items are skipped, and
        /// the rest are joined with commas, so ["A", " ", "B "] becomes "A,B". A value that is
        /// neither a string nor a List&lt;object&gt; is stored as "".
        /// </summary>
        public virtual void BuildFilterFromJsonString(string FilterJsonString)
        {
            FilterDictionary = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(FilterJsonString))
                return;

            Dictionary<string, object> d = Globals.ParseJSON(FilterJsonString);
            foreach (string sParameter in d.Keys)
            {
                // Keys are trimmed and whitespace-only keys are skipped. When two keys trim to the
                // same text, the first one wins.
                if (!string.IsNullOrEmpty(sParameter) && !string.IsNullOrEmpty(sParameter.Trim()) && !FilterDictionary.ContainsKey(sParameter.Trim()))
                {
                    string sValue = "";
                    List<object> values = d[sParameter] as List<object>;
                    string single = d[sParameter] as string;
                    if (single != null)
                        sValue = single;

                    if (values != null)
                    {
                        foreach (object v in values)
                        {
                            if (v != null)
                            {
                                string s = v.ToString();
                                if (!string.IsNullOrEmpty(s))
                                {
                                    s = s.Trim();
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        if (!string.IsNullOrEmpty(sValue))
                                            sValue += ",";
                                        sValue += s;
                                    }
                                }
                            }
                        }
                    }

                    if (sValue == null)
                        sValue = "";

                    sValue = sValue.Trim();
                    FilterDictionary.Add(sParameter.Trim(), sValue.Trim());
                }
            }
        }

        #region "PersistString - Filter and Other Properties"
        /// <summary>
        /// Builds the DisplayOptions root with a Filter child and a Properties child. ObjectType
        /// records the runtime type name, so a derived class writes its own name. An override of a
        /// child builder may return null to omit that child.
        /// </summary>
        public virtual XElement ToXmlElement()
        {
            XElement xmlElement = new XElement("DisplayOptions");
            xmlElement.Add(new XAttribute("PersistType", "DisplayOptions"));
            xmlElement.Add(new XAttribute("ObjectType", GetType().ToString()));

            XElement filtersXmlElement = FiltersToXmlElement();
            if (filtersXmlElement != null)
                xmlElement.Add(filtersXmlElement);

            XElement propertiesXmlElement = PropertiesToXmlElement();
            if (propertiesXmlElement != null)
                xmlElement.Add(propertiesXmlElement);

            return xmlElement;
        }
        /// <summary>
        /// Writes one FilterDictionaryItem with Key and Value attributes per entry, and puts the
        /// SupplyDefaultDatesWhenNone flag on the Filter element itself. BuildFilterFromXElement
        /// and BuildFilterFromPersistString read this shape.
        /// </summary>
        public virtual XElement FiltersToXmlElement()
        {
            XElement filtersXmlElement = new XElement("Filter");
            filtersXmlElement.Add(new XAttribute("PersistType", "Filter"));
            foreach (string sKey in FilterDictionary.Keys)
            {
                XElement filterDictionaryItem = new XElement("FilterDictionaryItem");
                filterDictionaryItem.Add(new XAttribute("Key", sKey));
                filterDictionaryItem.Add(new XAttribute("Value", GetFilterValue(sKey)));
                filtersXmlElement.Add(filterDictionaryItem);
            }
            // XAttribute writes the bool as lowercase true or false.
            filtersXmlElement.Add(new XAttribute("SupplyDefaultDatesWhenNone", bSupplyDefaultDatesWhenNone));
            return filtersXmlElement;
        }
        /// <summary>
        /// The XML text of the Filter element alone, without the DisplayOptions wrapper. This is
        /// the form BuildFilterFromPersistString parses.
        /// </summary>
        public virtual string GetFilterPersistString()
        {
            XElement filterXmlElement = FiltersToXmlElement();
            if (filterXmlElement != null)
                return filterXmlElement.ToString();
            return "";
        }
        /// <summary>
        /// Reads the Filter and Properties children that Globals.FindXElement finds. A missing
        /// child leaves that part of the object unchanged, and the ObjectType attribute is not
        /// consulted.
        /// </summary>
        public virtual void BuildFromXElement(XElement xmlElement)
        {
            if (xmlElement == null)
                return;

            XElement xFilter = Globals.FindXElement(xmlElement, "Filter");
            XElement xProperties = Globals.FindXElement(xmlElement, "Properties");
            if (xFilter != null)
                BuildFilterFromXElement(xFilter);
            if (xProperties != null)
                BuildPropertiesFromXElement(xProperties);
        }
        /// <summary>
        /// Replaces the whole dictionary with the items found, so filters absent from the XML are
        /// dropped. Descendants matches items at any depth. Items without a Key are skipped, and a
        /// repeated Key keeps its last value.
        /// </summary>
        public virtual void BuildFilterFromXElement(XElement xmlElement)
        {
            if (xmlElement == null)
                return;

            foreach (XAttribute attribute in xmlElement.Attributes())
            {
                string sAttribute = attribute.Name.LocalName;
                string sValue = attribute.Value;
                bool bValue = Globals.StringToBool(attribute.Value);
                if (sAttribute == "SupplyDefaultDatesWhenNone")
                {
                    bSupplyDefaultDatesWhenNone = bValue;
                }
            }

            this.FilterDictionary = new Dictionary<string, string>();
            IEnumerable<XElement> xFilterDictionaryItems = xmlElement.Descendants("FilterDictionaryItem");
            if (xFilterDictionaryItems != null)
            {
                foreach (XElement xFilterDictionaryItem in xFilterDictionaryItems)
                {
                    string sKey = "";
                    string sValue = "";
                    foreach (XAttribute attribute in xFilterDictionaryItem.Attributes())
                    {
                        string sAttribute = attribute.Name.LocalName;
                        string sDictionaryItemValue = attribute.Value;
                        switch (sAttribute)
                        {
                            case "Key":
                                sKey = sDictionaryItemValue;
                                break;
                            case "Value":
                                sValue = sDictionaryItemValue;
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(sKey))
                        this.FilterDictionary[sKey] = sValue;
                }
            }
        }
        public virtual void BuildPropertiesFromXElement(XElement xmlElement)
        {
            if (xmlElement == null)
                return;
            foreach (XAttribute attribute in xmlElement.Attributes())
            {
                string sAttribute = attribute.Name.LocalName;
                string sValue = attribute.Value;
                bool bValue = Globals.StringToBool(attribute.Value);
            }
        }

        public virtual void BuildPropertiesFromJsonString(string PropertiesJsonString)
        {
            if (string.IsNullOrEmpty(PropertiesJsonString))
                return;
        }

        /// <summary>
        /// Parses XML text as written by GetFilterPersistString. The SupplyDefaultDatesWhenNone
        /// attribute is read from any root, but the dictionary is replaced only when the root is
        /// named Filter. Malformed XML throws inside XElement.Parse before anything changes; the
        /// exception is swallowed and the current filters stay in place.
        /// </summary>
        public virtual void BuildFilterFromPersistString(string sPersist)
        {
            if (string.IsNullOrEmpty(sPersist))
                return;

            try
            {
                XElement xmlElement = XElement.Parse(sPersist);

                foreach (XAttribute attribute in xmlElement.Attributes())
                {
                    string sAttribute = attribute.Name.LocalName;
                    string sValue = attribute.Value;
                    bool bValue = Globals.StringToBool(attribute.Value);
                    if (sAttribute == "SupplyDefaultDatesWhenNone")
                    {
                        bSupplyDefaultDatesWhenNone = bValue;
                    }
                }
                if (xmlElement.Name.LocalName == "Filter")
                {
                    this.FilterDictionary = new Dictionary<string, string>();
                    IEnumerable<XElement> xFilterDictionaryItems = xmlElement.Descendants("FilterDictionaryItem");
                    if (xFilterDictionaryItems != null)
                    {
                        foreach (XElement xFilterDictionaryItem in xFilterDictionaryItems)
                        {
                            string sKey = "";
                            string sValue = "";
                            foreach (XAttribute attribute in xFilterDictionaryItem.Attributes())
                            {
                                string sAttribute = attribute.Name.LocalName;
                                string sDictionaryItemValue = attribute.Value;
                                switch (sAttribute)
                                {
                                    case "Key":
                                        sKey = sDictionaryItemValue;
                                        break;
                                    case "Value":
                                        sValue = sDictionaryItemValue;
                                        break;
                                }
                            }

                            if (!string.IsNullOrEmpty(sKey))
                                this.FilterDictionary[sKey] = sValue;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                string sMessage = Ex.Message;
            }
        }
        /// <summary>
        /// Base options persist no properties, only the PersistType marker. Overrides add their own
        /// attributes.
        /// </summary>
        public virtual XElement PropertiesToXmlElement() {
            XElement propertiesXmlElement = new XElement("Properties");
            propertiesXmlElement.Add(new XAttribute("PersistType", "Properties"));
            return propertiesXmlElement;
        }
        /// <summary>
        /// XML text of the Properties element, the counterpart of GetFilterPersistString.
        /// </summary>
        public virtual string GetPropertiesPersistString()
        {
            XElement propertiesXmlElement = PropertiesToXmlElement();
            if (propertiesXmlElement != null)
                return propertiesXmlElement.ToString();
            return "";
        }
        /// <summary>
        /// The same Properties element, converted to JSON by Globals.XmlToJsonString.
        /// </summary>
        public virtual string GetPropertiesJsonString()
        {
            return Globals.XmlToJsonString(PropertiesToXmlElement());
        }
        #endregion "PersistString - Filter and Other Properties"


        #region "Property Changes - Display Options - Property Changes"

        public virtual void SetPropertyValue(string sPropertyName, string sValue)
        {
            switch (sPropertyName)
            {
            }
        }
        #endregion "Property Changes - Display Options - Property Changes"


        #region "Persist Custom Objects as String - for Custom Columns (CustomObject ID is in Tag) and Custom Controls in DetailFieldControl (null properties do not get serialized-deserialized)"
        /// <summary>
        /// Appends [PROPERTY-BEGIN]name[TYPE-BEGIN]type[TYPE-END]xml[PROPERTY-END]. A null value is
        /// typed as Object. The type name carries no assembly, so on read it is resolved with
        /// Type.GetType and then, if needed, from the loaded assemblies.
        /// </summary>
        public void AddPropertyToPersistString(ref string sPersist, string sProperty, object value)
        {
            string ObjectType = "Object";   // all derive from Object anyway. CustomObject custom attribute will indicate exact type
            if (value != null)
                ObjectType = value.GetType().ToString();

            sPersist += "[PROPERTY-BEGIN]" + sProperty;
            sPersist += "[TYPE-BEGIN]" + ObjectType;
            sPersist += "[TYPE-END]";
            // The runtime type name written above is what GetPropertyFromPersistString uses to
            // choose the type when it deserializes this XML.
            sPersist += Globals.XmlSerializeOject<Object>(value);
            sPersist += "[PROPERTY-END]";
        }
        /// <summary>
        /// Finds the first begin tag followed by this name and the next [PROPERTY-END], takes the
        /// text between them, peels off the [TYPE-BEGIN]...[TYPE-END] part to pick the type, and
        /// deserializes the remaining XML.
        /// "[PROPERTY-BEGIN]Width[TYPE-BEGIN]System.Int32[TYPE-END]&lt;xml&gt;[PROPERTY-END]" is
        /// read as an Int32 from &lt;xml&gt;. Returns null for an empty string or an absent
        /// property; without type tags the XML is read as Object.
        /// </summary>
        public object GetPropertyFromPersistString(ref string sPersist, string sProperty)
        {
            if (string.IsNullOrEmpty(sPersist))
                return null;

            string sValueInPersist = "";
            string sPropBeginTag = "[PROPERTY-BEGIN]" + sProperty;
            string sPropEndTag = "[PROPERTY-END]";
            int nPropBeginIndex = sPersist.IndexOf(sPropBeginTag);
            // The end tag is searched for from the begin position, so only an end tag after this
            // property's start is matched.
            int nPropEndIndex = nPropBeginIndex >= 0 ? sPersist.IndexOf(sPropEndTag, nPropBeginIndex) : -1;
            if (nPropBeginIndex >= 0 && nPropBeginIndex < nPropEndIndex)
            {
                nPropBeginIndex = nPropBeginIndex + sPropBeginTag.Length;
                sValueInPersist = sPersist.Substring(nPropBeginIndex, nPropEndIndex - nPropBeginIndex);
                Type objType = typeof(Object);
                string sTypeBeginTag = "[TYPE-BEGIN]";
                string sTypeEndTag = "[TYPE-END]";
                int nTypeBeginIndex = sValueInPersist.IndexOf(sTypeBeginTag);
                int nTypeEndIndex = nTypeBeginIndex >= 0 ? sValueInPersist.IndexOf(sTypeEndTag, nTypeBeginIndex) : -1;
                if (nTypeBeginIndex >= 0 && nTypeBeginIndex < nTypeEndIndex)
                {
                    nTypeBeginIndex = nTypeBeginIndex + sTypeBeginTag.Length;
                    string sTypeName = sValueInPersist.Substring(nTypeBeginIndex, nTypeEndIndex - nTypeBeginIndex);
                    // Type.GetType with a bare name only searches the calling assembly and the
                    // core library, so the loaded assemblies are searched next and the first match
                    // is used.
                    objType = System.Type.GetType(sTypeName);
                    if (objType == null)
                        objType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(sTypeName)).FirstOrDefault(t => t != null);
                    // The value XML starts right after [TYPE-END].
                    sValueInPersist = sValueInPersist.Substring(nTypeEndIndex + sTypeEndTag.Length);
                }

                return Globals.XmlDeserializeObject(objType, sValueInPersist);
            }
            return null;
        }
        /// <summary>
        /// Delegates to ReturnPropertyObjectValue, which in the base returns null for every name.
        /// </summary>
        public object GetPropertyObjectValue(string sProperty)
        {
            return ReturnPropertyObjectValue(sProperty);
        }
        /// <summary>
        /// Applies the value through the derived hook first and then notifies subscribers, so
        /// handlers see the updated state.
        /// </summary>
        public void SetPropertyObjectValue(string property, object value)
        {
            ProcessNewPropertyObjectValue(property, value); // This is called from display options window and can set a property from the DisplayOptions
            FirePropertyChanged(new DisplayOptionsPropertyChangedEventArgs(property, value));
        }
        /// <summary>
        /// A null or non-bool current value counts as false, so the first toggle sets true. The
        /// result goes through SetPropertyObjectValue and raises PropertyChanged.
        /// </summary>
        public void ToggleBoolPropertyValue(string property)
        {
            object objValue = ReturnPropertyObjectValue(property);
            bool bValue = false;
            if (objValue is bool)
                bValue = (bool)objValue;
            SetPropertyObjectValue(property, !bValue);
        }

        #region "Implement in derived DisplayOptions - Set/Get Properties of Objects not strings - used when serializing custom columns"
        /// <summary>
        /// The base knows no properties and returns null. Overrides supply the values.
        /// </summary>
        public virtual object ReturnPropertyObjectValue(string property)
        {   // This is used for accessing object properties like Brush and Pen (SolidBrush), and ContentAlignment, Color, Decimal, integer and bool, but not string
            return null;
        }
        /// <summary>
        /// The base ignores the value.
        /// </summary>
        public virtual void ProcessNewPropertyObjectValue(string property, object value)
        {   // This is used for modifying object properties like Brush and Pen (SolidBrush), and ContentAlignment, Color, DateTime, Decimal, integer and bool, but not string
        }
        #endregion "Implement in derived DisplayOptions - Set/Get Properties of Objects not strings - used when serializing custom columns"

        #region "Implement in derived DisplayOptions - Check if Property is Read Only for GetCellValue or GetRowValues"
        /// <summary>
        /// Not virtual, so every display option reports every property as writable.
        /// </summary>
        public bool GetPropertyReadOnly(string property)
        {
            return false;    // DisplayOption props and Column props are read write
        }
        /// <summary>
        /// The base offers no choice list and returns null. The two flags only matter to overrides.
        /// </summary>
        public virtual System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string property, bool bAddAllOption, bool bAddNoneOption)
        {
            return null;
        }
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no handler it does nothing.
        /// </summary>
        public void FirePropertyChanged(DisplayOptionsPropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #endregion "Property Changed events"
        #endregion "Persist Custom Objects as String"


        #region "enum Periods"
        public enum Periods
        {
            Day = 0,
            Week = 1,
            Month = 2,
        }
        #endregion "enum Periods"


        #region "Implement in derived DisplayOptions - for Display Options Window Settings Property Grid"
        /// <summary>
        /// Returns a new empty list, never null, so callers can iterate without a null check.
        /// </summary>
        public virtual List<ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
        {
            List<ContentPropertyDescriptor> descriptors = new List<ContentPropertyDescriptor>();   // Display Options (e.g. Input time, delete confirmation)
            return descriptors;
        }
        #endregion "Implement in derived DisplayOptions - for Display Options Window Settings Property Grid"

        /// <summary>
        /// Resolves the stored Date range filter and, when that yields no dates, tries the Created
        /// filter. A year before 1970 (the DateTime default here) means no range, and End is
        /// exclusive.
        /// </summary>
        public virtual void GetWhereClauseDates(out DateTime Start, out DateTime End)
        {
            GetWhereClauseDates(GetFilterValue("Date range"), "", out Start, out End);
            if (Start.Year < 1970 && End.Year < 1970)
                GetWhereClauseDates(GetFilterValue("Created"), "", out Start, out End);
        }

        #region "Create date where clauses - IMPORTANT:  Filter Semantic -- date range from this day 0 mid night to this day 0 mid night"
        /// <summary>
        /// Runs the full parser with an empty column and discards the WHERE text, keeping only the
        /// dates.
        /// </summary>
        public virtual void GetWhereClauseDates(string sFilter, string sDbDateColumn, out DateTime Start, out DateTime End)
        {
            string sWhere = "";
            AddDateRangeWhereClause(sFilter, sDbDateColumn, ref sWhere, out Start, out End);
        }
        /// <summary>
        /// Appends the condition to sWhere and discards the dates.
        /// </summary>
        public virtual void AddDateRangeWhereClause(string sFilter, string sDbDateColumn, ref string sWhere)
        {
            DateTime Start;
            DateTime End;
            AddDateRangeWhereClause(sFilter, sDbDateColumn, ref sWhere, out Start, out End);
        }
        /// <summary>
        /// Turns one date filter into a half-open range, Start inclusive and End exclusive at
        /// midnight, and appends "(column &gt;= start AND column &lt; end)" to sWhere, joined with
        /// AND when sWhere already has text. An empty filter or All dates leaves sWhere untouched
        /// and both dates at the DateTime default. Text that is neither a known name, a date nor a
        /// two-date range returns the same way.
        /// </summary>
        public virtual void AddDateRangeWhereClause(string sFilter, string sDbDateColumn, ref string sWhere, out DateTime Start, out DateTime End)
        {
            Start = new DateTime();
            End = new DateTime();

            // string.Compare is called without ignoreCase, so only the exact text All dates
            // matches.
            if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All dates") == 0)
                return;


            string sDateRangeWhereClause = "";


            DateTime tomorrow = Globals.GetTomorrow();

            // Named ranges must match exactly, including case. Anything else goes to the default
            // branch for explicit dates.
            switch (sFilter)
            {
                case "Today":
                    Globals.GetToday(out Start, out End);
                    break;

                case "Yesterday":
                    Globals.GetYesterday(out Start, out End);
                    break;

                case "This week":
                    Globals.GetThisWeek(this.WeekStart, out Start, out End);
                    break;

                case "Last week":
                    Globals.GetLastWeek(this.WeekStart, out Start, out End);
                    break;

                case "Next week":
                    Globals.GetNextWeek(this.WeekStart, out Start, out End);
                    break;

                case "This month":
                    Globals.GetThisMonth(out Start, out End);
                    break;

                case "Last month":
                    Globals.GetLastMonth(out Start, out End);
                    break;

                case "Next month":
                    Globals.GetNextMonth(out Start, out End);
                    break;

                case "This quarter":
                    Globals.GetThisQtr(out Start, out End);
                    break;

                case "Last quarter":
                    Globals.GetLastQtr(out Start, out End);
                    break;

                case "This year":
                    Globals.GetThisYear(out Start, out End);
                    break;

                case "Last year":
                    Globals.GetLastYear(out Start, out End);
                    break;

                case "Last 3 days":
                    Globals.GetLastDays(out Start, out End, 3);
                    break;
                case "Last 7 days":
                    Globals.GetLastDays(out Start, out End, 7);
                    break;
                case "Last 14 days":
                    Globals.GetLastDays(out Start, out End, 14);
                    break;
                case "Last 21 days":
                    Globals.GetLastDays(out Start, out End, 21);
                    break;
                case "Last 30 days":
                    Globals.GetLastDays(out Start, out End, 30);
                    break;
                case "Last 60 days":
                    Globals.GetLastDays(out Start, out End, 60);
                    break;
                case "Last 90 days":
                    Globals.GetLastDays(out Start, out End, 90);
                    break;
                case "Last 120 days":
                    Globals.GetLastDays(out Start, out End, 120);
                    break;

                case "Next 3 days":
                    Globals.GetNextDays(out Start, out End, 3);
                    break;
                case "Next 7 days":
                    Globals.GetNextDays(out Start, out End, 7);
                    break;
                case "Next 14 days":
                    Globals.GetNextDays(out Start, out End, 14);
                    break;
                case "Next 21 days":
                    Globals.GetNextDays(out Start, out End, 21);
                    break;
                case "Next 30 days":
                    Globals.GetNextDays(out Start, out End, 30);
                    break;
                case "Next 60 days":
                    Globals.GetNextDays(out Start, out End, 60);
                    break;
                case "Next 90 days":
                    Globals.GetNextDays(out Start, out End, 90);
                    break;
                case "Next 120 days":
                    Globals.GetNextDays(out Start, out End, 120);
                    break;

                case "This pay period":
                    PayPeriodSet.QueryThisPayPeriodDates(GlobalVars, out Start, out End);
                    break;

                case "Last pay period":
                    PayPeriodSet.QueryLastPayPeriodDates(GlobalVars, out Start, out End);
                    break;

                case "Next pay period":
                    PayPeriodSet.QueryNextPayPeriodDates(GlobalVars, out Start, out End);
                    break;

                // The open-ended choices are bounded at 30 years either side of today. Any past
                // dates ends at the next midnight, so today is included.
                case "Any future dates":
                    Start = Globals.GetToday();
                    End = Globals.GetToday().AddYears(30);
                    break;

                case "Any past dates":
                    Start = Globals.GetToday().AddYears(-30);
                    End = Globals.GetToday().AddDays(1);
                    break;

                case "Any future and past dates":
                    Start = Globals.GetToday().AddYears(-30);
                    End = Globals.GetToday().AddYears(30);
                    break;

                // Selects rows whose column is NULL or earlier than 1 January 1970, the value
                // treated as unset. It returns before the range code, so Start and End stay at the
                // default.
                case "Not specified":
                    {
                        if (sWhere.Length > 0)
                            sWhere += " AND\r\n    ";

                        DateTime unspecified = new DateTime(1970, 1, 1, 0, 0, 0);
                        sWhere += "(" + sDbDateColumn + " IS NULL OR " + sDbDateColumn + " < " + Globals.BuildSQLQueryDateString(GlobalVars, unspecified, true) + ")";
                        return;
                    }


                default:
                    {
                        // A single date gives Start at that day's midnight and End at the next
                        // midnight, so 5 March covers 5 March up to 6 March. A year before 1970
                        // produces no condition.
                        if (Globals.IsValidDate(sFilter))
                        {
                            Start = Globals.StringToDateTime(sFilter).Date;
                            if (Start.Year < 1970)
                                return;
                            End = Start.AddDays(1);
                        }
                        else
                        {
                            // Start - End date range

                            string[] Tokens = sFilter.Split(new String[] { "~" }, StringSplitOptions.None);
                            // The "~" separator is tried first. If that does not give exactly two
                            // parts, the value is split on "-", which gives two parts only when
                            // neither date contains a hyphen.
                            if (Tokens == null || Tokens.Length != 2)
                                Tokens = sFilter.Split(new String[] { "-" }, StringSplitOptions.None);
                            if (Tokens != null && Tokens.Length == 2)
                            {
                                string sStart = Tokens[0].Trim();
                                string sEnd = Tokens[1].Trim();

                                if (Globals.IsValidDate(sStart) && Globals.IsValidDate(sEnd))
                                {
                                    Start = Globals.StringToDateTime(sStart).Date;
                                    End = Globals.StringToDateTime(sEnd).Date;
                                    // A year before 1970 on either side counts as no range.
                                    // Otherwise one day is added to the end date, so a range
                                    // ending on the 7th runs up to midnight of the 8th.
                                    if (Start.Year < 1970 || End.Year < 1970)
                                        return;
                                    End = End.AddDays(1);
                                    break;
                                }
                            }

                            return;  // Indicate to caller not to assume any dates specified
                        }
                        break;
                    }
            }


            // Globals.BuildSQLQueryDateString formats both bounds using GlobalVars. The column
            // name is inserted exactly as given.
            string sStartDate = Globals.BuildSQLQueryDateString(GlobalVars, Start, true);
            string sEndDate = Globals.BuildSQLQueryDateString(GlobalVars, End, true);

            sDateRangeWhereClause = sDbDateColumn + " >= " + sStartDate + " AND " + sDbDateColumn + "  < " + sEndDate;


            if (sWhere.Length > 0)
                sWhere += " AND\r\n    ";

            sWhere += "(" + sDateRangeWhereClause + ")";
        }
        #endregion "Create date where clauses - IMPORTANT:  Filter Semantic -- date range from this day 0 mid night to this day 0 mid night"

        #region "Filter further progagates to TimesheetSet, and DisplayOptions ISInPayPeriod?"
        /// <summary>
        /// Finds the pay period containing the start of the current date filter, or today when
        /// there is no filter, and returns it reloaded by GUID through BaseDataSet. The query
        /// receives Start as both bounds; the result is null when no period matches.
        /// </summary>
        public PayPeriodSet IsInPayPeriod()
        {
            DateTime Start = new DateTime();
            DateTime End = new DateTime();
            GetWhereClauseDates(out Start, out End);

            if (Start.Year < 1970)
                Start = DateTime.Now;

            if (End.Year < 1970)
                End = Start.AddDays(7);

            PayPeriodSet payperiod_set = new PayPeriodSet(GlobalVars);


            int nn = payperiod_set.QueryByDates(Start, Start);
            if (nn == 0)
                return null;

            string sPayPeriodGuid = payperiod_set.GetValue("GUID");
            BaseDataSet base_ds = new BaseDataSet(GlobalVars);
            PayPeriodSet CurrentPayPeriodSet = base_ds.GetPayPeriodSet(sPayPeriodGuid, true);
            return CurrentPayPeriodSet;
        }
        #endregion "Filter further progagates to TimesheetSet, and DisplayOptions ISInPayPeriod?"
        /// <summary>
        /// Returns the project GUIDs implied by the filters, checking Clients first, then
        /// Portfolios, then Projects; only the first selected one is used. An empty value or All
        /// clients, All portfolios or All projects counts as no selection, and with no selection
        /// the list is empty.
        /// </summary>
        public System.Collections.ArrayList GetSelectedProjects()
        {
            System.Collections.ArrayList result = new System.Collections.ArrayList();

            string sOption = "";
            string sValue = "";
            string sSelectedProject = GetFilterValue("Projects");
            string sSelectedClient = GetFilterValue("Clients");
            string sSelectedPortfolio = GetFilterValue("Portfolios");

            bool bHasSelectProject = (!string.IsNullOrEmpty(sSelectedProject) && sSelectedProject != "All projects");
            bool bHasSelectClient = (!string.IsNullOrEmpty(sSelectedClient) && sSelectedClient != "All clients");
            bool bHasSelectPortfolio = (!string.IsNullOrEmpty(sSelectedPortfolio) && sSelectedPortfolio != "All portfolios");

            if (bHasSelectClient)
            {
                // Filter.GetFilterParts splits the stored value into an option and a value. Option
                // FOLD queries the projects of a client folder; any other option queries the
                // projects of the client.
                Filter.GetFilterParts(sSelectedClient, out sOption, out sValue);
                ProjectSet project_set = new ProjectSet(GlobalVars);
                if (sOption == "FOLD")
                    project_set.QueryByClientFolder(sValue, true);
                else
                    project_set.QueryByClient(sValue, true);
                result = project_set.GetAllGuids();
            }
            else if (bHasSelectPortfolio)
            {
                Filter.GetFilterParts(sSelectedPortfolio, out sOption, out sValue);
                ProjectSet project_set = new ProjectSet(GlobalVars);
                project_set.QueryByPortfolio(sValue, true);
                result = project_set.GetAllGuids();
            }
            else if (bHasSelectProject)
            {
                // FOLD queries every project in the folder; any other option queries by the
                // project id.
                Filter.GetFilterParts(sSelectedProject, out sOption, out sValue);
                ProjectSet project_set = new ProjectSet(GlobalVars);
                if (sOption == "FOLD")
                    project_set.QueryByFolder(sValue, true);
                else
                    project_set.QueryById(sValue, true);
                result = project_set.GetAllGuids();
            }
            return result;

        }
    }
}
