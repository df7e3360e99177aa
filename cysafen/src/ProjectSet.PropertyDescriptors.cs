/*
 * Builds the list of property descriptors for project records. It starts from the base data set's
 * list and appends the project fields, grouped into categories. Each entry pairs a display name
 * with a bound field name and a set of attributes. These attributes set the field's category,
 * order within the category, description, visibility, number format, converter, column total and
 * whether it can be edited. The logged-in user's AI access right is checked first and decides
 * whether the AI category appears at all. User-defined custom columns for the projects view are
 * appended last, after all fixed fields.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace cysafen {
    /// <summary>
    /// Contains the Projects recordset
    /// </summary>
    public partial class ProjectSet : BaseDataSet {
        /// <summary>
        /// Add custom column fields to end of this data set
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors() {
            // A fresh UserSet is created from the same GlobalVars on every call, so the rights
            // check below runs each time this method is called and reflects whoever is logged in
            // at that moment.
            var users = new UserSet(GlobalVars);
            // The result is held in a local and used once, near the end, to include or leave out
            // the "Allow AI updates" entry; no other entry depends on it.
            var aiEnabled = users.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_AI_ACCESS);
            // The base descriptors come first and this same list is extended in place, so every
            // project field added below sits after them; the caller receives this list object with
            // all additions.
            var properties = base.GetPropertyDescriptors();
            // The second string binds the entry to its data and appears in three forms in this
            // method: table-qualified ("Projects.Name"), suffixed with "_Property", or a bare name
            // such as "ProjectCode". Keep whichever form the neighbouring entries for that field
            // already use. The CategorySorterAttribute arguments are a category title, a category
            // rank (1 here, rising to 10 for "Extras") and a third value that is 15 in every
            // entry.
            properties.Add(new RecordsetPropertyDescriptor(this, "Name", "Projects.Name", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Job name"), new BrowsableAttribute(true), new PropertyOrderAttribute(1)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Project code", "ProjectCode", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Optional number assigned to this job"), new BrowsableAttribute(true), new PropertyOrderAttribute(2)
            }));
            // TextValueStringConverter is attached to the free-text fields Description, Status,
            // Priority and "Barcode scan msg", and to no numeric or date field.
            properties.Add(new RecordsetPropertyDescriptor(this, "Description", "Description_Property", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Notes about this project"), new BrowsableAttribute(true), new PropertyOrderAttribute(3), new TypeConverterAttribute(typeof(TextValueStringConverter))
            }));
            // Categories are grouped by their title and rank together, so a new entry must repeat
            // both exactly ("Name and Description", 1) to land in this group rather than start a
            // second one.
            properties.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Which users can see and use this item"), new BrowsableAttribute(true), new PropertyOrderAttribute(4)
            }));
            // Client is the only entry here that uses DropdownTypeConverter; Project manager,
            // Department and Portfolio in the same category carry no converter at all.
            properties.Add(new RecordsetPropertyDescriptor(this, "Client", "Client_Property", new Attribute[] {
                new CategorySorterAttribute("Project information", 2, 15),
                new DescriptionAttribute("Client this project belongs to"), new BrowsableAttribute(true), new TypeConverterAttribute(typeof(DropdownTypeConverter)), new PropertyOrderAttribute(1)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Project manager", "Manager_Property", new Attribute[] {
                new CategorySorterAttribute("Project information", 2, 15),
                new DescriptionAttribute("Employee responsible for this project"), new BrowsableAttribute(true), new PropertyOrderAttribute(2)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Department", "Department_Property", new Attribute[] {
                new CategorySorterAttribute("Project information", 2, 15),
                new DescriptionAttribute("Organizational area this project is performed"), new BrowsableAttribute(true), new PropertyOrderAttribute(3)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Portfolio", "Portfolio_Property", new Attribute[] {
                new CategorySorterAttribute("Project information", 2, 15),
                new DescriptionAttribute("Type of project"), new BrowsableAttribute(true), new PropertyOrderAttribute(4)
            }));
            // Yes/no fields always pair ColumnValueTypeAttribute(typeof(bool)) with
            // YesNoConverter. The same pair appears on "Show in timesheet", "Can log time", "Fixed
            // fee" and "Timer running", so a new flag should carry both.
            properties.Add(new RecordsetPropertyDescriptor(this, "Active", "Active_Property", new Attribute[] {
                new CategorySorterAttribute("Display", 3, 15),
                new DescriptionAttribute("Is the job in progress"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter))
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Show in timesheet", "Timesheet", new Attribute[] {
                new CategorySorterAttribute("Display", 3, 15),
                new DescriptionAttribute("Show this job by default in timesheet"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter))
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Can log time", "CanLogTime", new Attribute[] {
                new CategorySorterAttribute("Display", 3, 15),
                new DescriptionAttribute("Can time be entered for this job"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(3), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter))
            }));
            // The dated entries in this category declare DateTime twice, through both
            // PropertyTypeAttribute and ColumnValueTypeAttribute. Their order numbers start at 3,
            // not 1, and run 3 to 6.
            properties.Add(new RecordsetPropertyDescriptor(this, "Start date", "Start_Property", new Attribute[] {
                new CategorySorterAttribute("Project status", 4, 15), new DescriptionAttribute("When the job is to start"), new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), new BrowsableAttribute(true), new PropertyOrderAttribute(3)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Finish date", "Finish_Property", new Attribute[] {
                new CategorySorterAttribute("Project status", 4, 15), new DescriptionAttribute("When the job is to finish"), new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), new BrowsableAttribute(true), new PropertyOrderAttribute(4)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Delivery date", "Delivery_Property", new Attribute[] {
                new CategorySorterAttribute("Project status", 4, 15), new DescriptionAttribute("When the job is to be delivered to customers"), new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), new BrowsableAttribute(true), new PropertyOrderAttribute(5)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Launch date", "Launch_Property", new Attribute[] {
                new CategorySorterAttribute("Project status", 4, 15), new DescriptionAttribute("When the job is to be available to customers"), new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), new BrowsableAttribute(true), new PropertyOrderAttribute(6)
            }));
            // Status and Priority take orders 10 and 11, leaving a gap after "Launch date" at 6.
            // They still sort after the dates, and new status fields can use 7 to 9 without
            // renumbering.
            properties.Add(new RecordsetPropertyDescriptor(this, "Status", "Status_Property", new Attribute[] {
                new CategorySorterAttribute("Project status", 4, 15),
                new DescriptionAttribute("Current condition of this job"), new BrowsableAttribute(true), new TypeConverterAttribute(typeof(TextValueStringConverter)), new PropertyOrderAttribute(10)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Priority", "Priority_Property", new Attribute[] {
                new CategorySorterAttribute("Project status", 4, 15),
                new DescriptionAttribute("Importance of this job"), new BrowsableAttribute(true), new TypeConverterAttribute(typeof(TextValueStringConverter)), new PropertyOrderAttribute(11)
            }));
            // Billing orders run 1, 2, then jump to 7, 8 and 9 for the rates and the fixed-fee
            // flag. Order only needs to increase, not be consecutive.
            properties.Add(new RecordsetPropertyDescriptor(this, "Billing method", "BillingMethod_Property", new Attribute[] {
                new CategorySorterAttribute("Billing", 5, 15),
                new DescriptionAttribute("How client rates are selected"), new BrowsableAttribute(true), new PropertyOrderAttribute(1)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Salary method", "SalaryMethod_Property", new Attribute[] {
                new CategorySorterAttribute("Billing", 5, 15),
                new DescriptionAttribute("How salary rates are selected"), new BrowsableAttribute(true), new PropertyOrderAttribute(2)
            }));
            // The "c" format is the .NET currency specifier and follows the current culture; under
            // en-US a rate of 1234.5 shows as $1,234.50. FormattedDoubleConverter is attached
            // alongside every FormattedDoubleFormatString in this method except the one on "%
            // complete".
            properties.Add(new RecordsetPropertyDescriptor(this, "Client rate", "ClientRate_Property", new Attribute[] {
                new CategorySorterAttribute("Billing", 5, 15),
                new DescriptionAttribute("Hourly rate to charge clients"), new BrowsableAttribute(true), new PropertyOrderAttribute(7), new FormattedDoubleFormatString("c"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter))
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Salary rate", "SalaryRate_Property", new Attribute[] {
                new CategorySorterAttribute("Billing", 5, 15),
                new DescriptionAttribute("Hourly rate to pay employees"), new BrowsableAttribute(true), new PropertyOrderAttribute(8), new FormattedDoubleFormatString("c"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter))
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Fixed fee", "FixedFee", new Attribute[] {
                new CategorySorterAttribute("Billing", 5, 15),
                new DescriptionAttribute("Is the job fixed fee priced"), new BrowsableAttribute(true), new PropertyOrderAttribute(9), new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))
            }));
            // The Budget number fields share one pattern: a format string,
            // FormattedDoubleConverter, a GT_SUM column total and a filter list holding
            // PROP_FILTER_ADVANCED. "F2" is fixed-point with two decimals, so 7.5 hours shows as
            // 7.50. Each entry builds its own ArrayList rather than sharing one instance.
            properties.Add(new RecordsetPropertyDescriptor(this, "Estimated hours", "QuotedDuration_Property", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15),
                new DescriptionAttribute("How many hours should this project take"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            // "Estimated expenses" and "Estimated cost" have the same description text but bind to
            // different fields, EstExpenses_Property and QuotedCost_Property.
            properties.Add(new RecordsetPropertyDescriptor(this, "Estimated expenses", "EstExpenses_Property", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15),
                new DescriptionAttribute("How much should the project cost"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2), new FormattedDoubleFormatString("c"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Estimated cost", "QuotedCost_Property", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15),
                new DescriptionAttribute("How much should the project cost"), new BrowsableAttribute(true),
                new PropertyOrderAttribute(3), new FormattedDoubleFormatString("c"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            // Unlike the other dates in this method, "Estimation date" carries no
            // PropertyTypeAttribute or ColumnValueTypeAttribute.
            properties.Add(new RecordsetPropertyDescriptor(this, "Estimation date", "QuotedDate", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15),
                new DescriptionAttribute("When the job was estimated"), new BrowsableAttribute(true), new PropertyOrderAttribute(4)
            }));
            // This entry binds EstExpenses_Property, the same field as "Estimated expenses" above,
            // under a second name. It uses a plain CategoryAttribute("Values") instead of
            // CategorySorterAttribute, order 0 and BrowsableAttribute(false), so property browsers
            // that honour that attribute do not list it. Renaming the shared field means changing
            // both entries.
            properties.Add(new RecordsetPropertyDescriptor(this, "Est Expenses", "EstExpenses_Property", new Attribute[] { new CategoryAttribute("Values"),
                new DescriptionAttribute("Estimated expenses"), new BrowsableAttribute(false), new PropertyOrderAttribute(0)
            }));
            // This is the hidden twin of "Estimation date", bound to QuotedDate with the same
            // "Values" category, order 0 and BrowsableAttribute(false) as the entry above.
            properties.Add(new RecordsetPropertyDescriptor(this, "Est date", "QuotedDate", new Attribute[] { new CategoryAttribute("Values"),
                new DescriptionAttribute("Estimation date"), new BrowsableAttribute(false), new PropertyOrderAttribute(0)
            }));
            // Qty and "Qty built" bind bare field names, yet they are formatted, converted, summed
            // and filtered like the other Budget figures.
            properties.Add(new RecordsetPropertyDescriptor(this, "Qty", "Qty", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15), new DescriptionAttribute("How many items should be built"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(5), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Qty built", "QtyBuilt", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15), new DescriptionAttribute("How many items have been built"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(6), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            // ReadOnlyAttribute(true) marks this and the next four Budget entries, plus History,
            // as not editable through the standard component model. Their values are shown and
            // totalled but not typed in.
            properties.Add(new RecordsetPropertyDescriptor(this, "Actual work", "TotalHours_Property", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15),
                new DescriptionAttribute("How many hours have been logged to this project"), new BrowsableAttribute(true),
                new PropertyOrderAttribute(7), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ReadOnlyAttribute(true), new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Actual expenses", "TotalExp_Property", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15),
                new DescriptionAttribute("How many expenses have been logged to this project"), new BrowsableAttribute(true),
                new PropertyOrderAttribute(8), new FormattedDoubleFormatString("c"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ReadOnlyAttribute(true), new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            // This entry has a GT_SUM total and the advanced filter, but no format string or
            // converter, unlike the other summed Budget fields.
            properties.Add(new RecordsetPropertyDescriptor(this, "Actual work by user", "ActualWorkByUser_Property", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15),
                new DescriptionAttribute("Actual hours logged by each employess"), new BrowsableAttribute(true),
                new PropertyOrderAttribute(9), new ReadOnlyAttribute(true), new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            // In the format "0\\%" the C# escape leaves 0\% in the string, and .NET treats \% as a
            // literal percent sign instead of scaling by 100. A stored value of 45.3 therefore
            // shows as 45%, so the value is expected to already be a percentage. Its total takes
            // the string "Percent_Property" where the other totals take GT_SUM.
            properties.Add(new RecordsetPropertyDescriptor(this, "% complete", "PercentComplete_Property", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15),
                new DescriptionAttribute("Percentage of actual work to estimated duration"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(10), new FormattedDoubleFormatString("0\\%"), new ColumnTotalTypeAttribute("Percent_Property"),
                new ReadOnlyAttribute(true), new PropertyKindFilterListAttribute(new System.Collections.ArrayList() { PROP_FILTER_ADVANCED })
            }));
            // Timer running is read-only and uses the yes/no pair, but it has no column total and
            // no advanced filter, unlike the Budget entries before it.
            properties.Add(new RecordsetPropertyDescriptor(this, "Timer running", "TimerRunning_Property", new Attribute[] {
                new CategorySorterAttribute("Budget", 6, 15), new DescriptionAttribute("Is the timer running for this project"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(11), new ReadOnlyAttribute(true), new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))
            }));
            // The two task thresholds bind bare field names and carry no converter, format or
            // value-type attribute.
            properties.Add(new RecordsetPropertyDescriptor(this, "Task % warning", "TaskPercWarn", new Attribute[] {
                new CategorySorterAttribute("Project Control", 7, 15), new DescriptionAttribute("Warn when tasks exceed this percentage"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Task % error", "TaskPercError", new Attribute[] {
                new CategorySorterAttribute("Project Control", 7, 15), new DescriptionAttribute("Display error when tasks exceed this percentage"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2)
            }));
            // When the user lacks UR_AI_ACCESS, the whole rank-8 "AI" category is left out of the
            // list rather than shown read-only or hidden.
            if (aiEnabled) {
                // This is the only entry at rank 8, and its order of 9 is its only position in the
                // category. Rank 9 is used by no category here, and "Extras" follows at rank 10.
                properties.Add(new RecordsetPropertyDescriptor(this, "Allow AI updates", "AllowAiUpdates_Property", new Attribute[] {
                    new CategorySorterAttribute("AI", 8, 15), new DescriptionAttribute("Whether AI is allowed to update this project"),
                    new BrowsableAttribute(true), new PropertyOrderAttribute(9)
                }));
            }
            // The three user text fields and PO are bound with the "Projects." table prefix, the
            // same form used for Name, "Barcode scan msg" and History.
            properties.Add(new RecordsetPropertyDescriptor(this, "Text 1", "Projects.UserText1", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Additional information"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Text 2", "Projects.UserText2", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Additional information"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Text 3", "Projects.UserText3", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Additional information"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(3)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "PO", "Projects.PO", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Purchase order for this job"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(4)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Extra information", "Extra", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Additional information"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(5)
            }));
            // "Barcode scan msg" is the only Extras entry with a converter:
            // TextValueStringConverter, the same one used by Description.
            properties.Add(new RecordsetPropertyDescriptor(this, "Barcode scan msg", "Projects.BarcodeScanMsg", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Display this message when project is scanned"),
                new BrowsableAttribute(true), new TypeConverterAttribute(typeof(TextValueStringConverter)), new PropertyOrderAttribute(6)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Can log time script", "CanLogTimeScript_Property", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Script to decide if time may be logged to this project"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(7)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Color", "Color_Property", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Row color to differentiate project types"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(8)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Tasks", "Tasks_Property", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("List of project tasks which can be edited in a text box"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(9)
            }));
            properties.Add(new RecordsetPropertyDescriptor(this, "Folder", "Folder_Property", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Organize by folder"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(10)
            }));
            // The display name comes from the COL_ATTACHMENTS constant instead of a string
            // literal. Other code comparing against that constant keeps matching if its text
            // changes.
            properties.Add(new RecordsetPropertyDescriptor(this, COL_ATTACHMENTS, "Attachments_Property", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Files associated with this job"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(11)
            }));
            // Order 50 puts History after every other Extras entry, which use 1 to 11, leaving
            // room for new Extras fields without renumbering. It is read-only like the computed
            // Budget fields.
            properties.Add(new RecordsetPropertyDescriptor(this, "History", "Projects.History", new Attribute[] {
                new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Users who haved edited this record"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(50), new ReadOnlyAttribute(true)
            }));
            // Custom columns defined for the PROJECTS view are appended after every fixed entry,
            // including the optional AI one. They always come last and may differ from one data
            // set to another.
            AddCustomColumnPropertyDescriptors(properties, ColumnSet.VIEW_TYPE.PROJECTS);
            // The returned list is the one obtained from the base call at the start, now holding
            // base, fixed, optional AI and custom descriptors in that order.
            return properties;
        }
    }
}
