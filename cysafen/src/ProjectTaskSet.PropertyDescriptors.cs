/*
 * Builds the list of property descriptors that describe one project task. Each descriptor gives a
 * display label, a source name, and attributes for category, order, formatting, column totals and
 * filtering. GetPropertyDescriptors starts from the base class list and then appends task fields
 * group by group, in a fixed sequence. The cost and rate entries, and the two critical-path
 * entries, are added only when the logged-in user's rights or the advanced project-management
 * feature allow it. Custom columns for the task view go last, so callers get built-in fields first
 * and user-defined ones after.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;

namespace cysafen
{
///<summary>
/// ProjectTaskSet DataSet
/// </summary>
/// 
    // Entities

    public partial class ProjectTaskSet : BaseDataSet
    {
      /// <summary>
      /// Returns a new list on every call, built from the base descriptors plus this set's task
      /// fields. Because the right and feature checks run at call time, two calls made under
      /// different logins can return lists of different lengths. Unconditionally, 53 descriptors
      /// are appended. Up to 12 rate and cost descriptors and 2 critical-path descriptors are added
      /// on top, and then any custom columns.
      /// </summary>
      public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
      {
         // Starts from the base class descriptors, so shared entries keep their place ahead of
         // every task field added below. Task fields are only ever appended; none are inserted or
         // removed.
         List<RecordsetPropertyDescriptor> RetVal = base.GetPropertyDescriptors();
         // The user set can come back null. Every right and feature check below treats null as
         // permission granted, so without a user set all gated descriptors are included.
         UserSet LocalUSet = GetGlobalUserSet(false);

         // True when there is no user set, or when the login held in GlobalVars.UserLogin has the
         // UR_COSTS_SALARY right. It gates four descriptors: Salary rate, Cost salary, Cost salary
         // actual and Cost salary remain.
         bool SalaryAllowed = LocalUSet == null || LocalUSet.LoggedInUserHasRight (GlobalVars.UserLogin, cysafen.UserSet.UR_COSTS_SALARY);
         // True when there is no user set, or when the login has the UR_COSTS_CLIENT right. It
         // gates eight descriptors: Client rate, the three Cost client values, Quoted duration,
         // Quoted cost, and both material cost entries.
         bool ClientAllowed = LocalUSet == null || LocalUSet.LoggedInUserHasRight (GlobalVars.UserLogin, cysafen.UserSet.UR_COSTS_CLIENT);

         // Follows the same null-means-granted rule as the rights checks, but tests the UF_PMO
         // feature instead of a per-login right.
         bool ScheduleAvailable = LocalUSet == null || LocalUSet.LoggedInUserHasFeature (Globals.UF_PMO);
         // Unlike the checks above, this one has no null shortcut. It alone decides whether the
         // Critical Path and Critical Why descriptors are added further down.
         bool AdvancedAvailable = HasAdvancedProjectManagementFeature ();

         // In each descriptor, the second argument is the label shown to the user and the third is
         // the source name. Source names take two forms here: table-qualified names such as
         // "ProjectTasks.Name", and names ending in "_Property". The CategorySorterAttribute's
         // second argument rises from 1 to 15 across the groups in the order they are added, and
         // its third argument is 15 in every entry.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Name", "ProjectTasks.Name", new Attribute [] {
                              new CategorySorterAttribute(CATG_NAMEANDDESC, 1, 15),
                              new DescriptionAttribute("Display name"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));

         // Shares category 1 with Name and Description. PropertyOrderAttribute values 1, 2 and 3
         // place these three in sequence within the group.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "ID", "ProjectTasks.ID", new Attribute [] {
                              new CategorySorterAttribute(CATG_NAMEANDDESC, 1, 15),
                              new DescriptionAttribute("Indentifier for sorting"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));

         // This is the first entry whose source name is "_Property"-suffixed rather than
         // table-qualified. TextValueStringConverter controls how the text value is converted for
         // display and editing.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Description", "Description_Property", new Attribute [] {
                              new CategorySorterAttribute(CATG_NAMEANDDESC, 1, 15),
                              new DescriptionAttribute("Details about this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(3),
                              new TypeConverterAttribute(typeof (TextValueStringConverter))}));

         // Client, Project, Subproject and Category form category 2, ordered 1 to 4. Each uses
         // DropdownTypeConverter, so the value is chosen through that converter instead of being
         // typed freely.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Client", "Client_Property", new Attribute [] {
                              new CategorySorterAttribute("Project information", 2, 15),
                              new DescriptionAttribute("Client this task belong under"),
                              new BrowsableAttribute(true),
                              new TypeConverterAttribute(typeof (DropdownTypeConverter)), new PropertyOrderAttribute(1)}));

         // Same attribute layout as Client, with order 2. Keep the order values unique within the
         // group, or the relative position of the four dropdowns depends on how ties are resolved.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Project", "Project_Property", new Attribute [] {
                              new CategorySorterAttribute("Project information", 2, 15),
                              new DescriptionAttribute("Job this task belong under"),
                              new BrowsableAttribute(true),
                              new TypeConverterAttribute(typeof (DropdownTypeConverter)), new PropertyOrderAttribute(2)}));

         // Order 3 within the project information group, using the same dropdown converter as its
         // siblings.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Subproject", "Subproject_Property", new Attribute [] {
                              new CategorySorterAttribute("Project information", 2, 15),
                              new DescriptionAttribute("Breakdown under project"),
                              new BrowsableAttribute(true),
                              new TypeConverterAttribute(typeof (DropdownTypeConverter)), new PropertyOrderAttribute(3)}));

         // The last of the four dropdown fields in category 2, at order 4.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Category", "Category_Property", new Attribute [] {
                              new CategorySorterAttribute("Project information", 2, 15),
                              new DescriptionAttribute("Type of work performed"),
                              new BrowsableAttribute(true),
                              new TypeConverterAttribute(typeof (DropdownTypeConverter)), new PropertyOrderAttribute(4)}));

         // Category 3 starts at order 2, not 1, so only relative order counts within the group.
         // Both PropertyTypeAttribute and ColumnValueTypeAttribute are set to DateTime. GT_MIN
         // makes the column total the smallest value, so with starts of 3 March and 10 March the
         // total row shows 3 March.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Start", "StartDate_Property", new Attribute [] {
                              new CategorySorterAttribute("Task status", 3, 15),
                              new DescriptionAttribute("Date this task begins"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(2),
                              new PropertyTypeAttribute(typeof(DateTime)),
                              new ColumnValueTypeAttribute(typeof(DateTime)),
                              new ColumnHorzAlignAttribute(2),
                              new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MIN)}));

         // Same date layout as Start, but the total uses GT_MAX, so the row shows the latest
         // finish among the tasks. The PROP_FILTER_ADVANCED entry in
         // PropertyKindFilterListAttribute marks this field as belonging to the advanced kind
         // filter; Start has no such entry.
         RetVal.Add(new RecordsetPropertyDescriptor(this, "Finish", "FinishDate_Property", new Attribute[] {new CategorySorterAttribute("Task status", 3, 15), new DescriptionAttribute("Date this task ends"), new BrowsableAttribute (true), new PropertyOrderAttribute(3),
               new PropertyTypeAttribute (typeof (DateTime)), new ColumnValueTypeAttribute (typeof (DateTime)), new ColumnHorzAlignAttribute(2),
               new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_MAX), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // The due date totals with GT_MIN, so the total row shows the earliest due date. It is
         // tagged with the advanced filter just like Finish.
         RetVal.Add(new RecordsetPropertyDescriptor(this, "Due", "DueDate_Property", new Attribute[] {new CategorySorterAttribute("Task status", 3, 15), new DescriptionAttribute("Date this task is due"), new BrowsableAttribute (true), new PropertyOrderAttribute(4),
               new PropertyTypeAttribute (typeof (DateTime)), new ColumnValueTypeAttribute (typeof (DateTime)), new ColumnHorzAlignAttribute(2),
               new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_MIN), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Three entries (start, finish, due) hold the calculation method for each date. Each sits
         // in category 3 at orders 5 to 7, right after the date it governs, and each carries the
         // advanced filter tag.
         RetVal.Add(new RecordsetPropertyDescriptor(this, "Calculate start date", "CalcStart_Property", new Attribute[] { new CategorySorterAttribute("Task status", 3, 15), new DescriptionAttribute("Method used to calculate start date"), new BrowsableAttribute(true), new PropertyOrderAttribute(5), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         RetVal.Add(new RecordsetPropertyDescriptor(this, "Calculate finish date", "CalcFinish_Property", new Attribute[] { new CategorySorterAttribute("Task status", 3, 15), new DescriptionAttribute("Method used to calculate finish date"), new BrowsableAttribute(true), new PropertyOrderAttribute(6), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         RetVal.Add(new RecordsetPropertyDescriptor(this, "Calculate due date", "CalcDue_Property", new Attribute[] { new CategorySorterAttribute("Task status", 3, 15), new DescriptionAttribute("Method used to calculate due date"), new BrowsableAttribute(true), new PropertyOrderAttribute(7), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Order jumps from 7 to 10 here. Status, Priority and the two percentage thresholds
         // occupy orders 10 to 13 of the task status group.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Status", "ProjectTasks.Status", new Attribute [] {
                              new CategorySorterAttribute("Task status", 3, 15),
                              new DescriptionAttribute("Disposition of this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(10), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED }) }));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Priority", "ProjectTasks.Priority", new Attribute [] {
                              new CategorySorterAttribute("Task status", 3, 15),
                              new DescriptionAttribute("Urgency of this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(11), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED }) }));

         // Task % warning and Task % error are paired thresholds at orders 12 and 13. Both read
         // from table-qualified ProjectTasks columns and are tagged advanced.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Task % warning", "ProjectTasks.TaskPercWarn", new Attribute [] {
                              new CategorySorterAttribute("Task status", 3, 15),
                              new DescriptionAttribute("Warn when this percentage has been exceeded"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(12), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Task % error", "ProjectTasks.TaskPercError", new Attribute [] {
                              new CategorySorterAttribute("Task status", 3, 15),
                              new DescriptionAttribute("Display error when this percentage has been exceeded"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(13), new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Declared read-only, with a bool column type and YesNoConverter, so the running state
         // shows as yes or no rather than being editable.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Timer running", "TimerRunning_Property", new Attribute [] {
                              new CategorySorterAttribute("Task status", 3, 15),
                              new DescriptionAttribute("Is the timer running for this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(14), new ReadOnlyAttribute(true),
                              new ColumnValueTypeAttribute (typeof (bool)),
                              new System.ComponentModel.TypeConverterAttribute(typeof (YesNoConverter))}));

         // Category 4 (Duration) begins at order 7. "F2" is the standard fixed-point format with
         // two decimals, so a span of 12.5 days shows as 12.50, and GT_SUM adds the values of all
         // rows in the total.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Calendar days", "CalnDuration_Property", new Attribute [] {
                              new CategorySorterAttribute("Duration", 4, 15),
                              new DescriptionAttribute("Calendar days between start and finish dates"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(7), new FormattedDoubleFormatString ("F2"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })} ));

         // Duration has no PropertyKindFilterListAttribute, unlike the other entries in this
         // group, so it is not tagged for the advanced filter. It uses the same F2 format and
         // GT_SUM total as Calendar days.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Duration", "Duration_Property", new Attribute [] {
                              new CategorySorterAttribute("Duration", 4, 15),
                              new DescriptionAttribute("Estimated hours"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(8), new FormattedDoubleFormatString ("F2"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM)}));

         // Actual work and Remaining (orders 9 and 10) share the F2 format, the
         // FormattedDoubleConverter and GT_SUM totals with Duration. Unlike Duration, they carry
         // the advanced tag.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Actual work", "ActualWork_Property", new Attribute [] {
                              new CategorySorterAttribute("Duration", 4, 15),
                              new DescriptionAttribute("Actual hours"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(9), new FormattedDoubleFormatString ("F2"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Remaining", "Remaining_Property", new Attribute [] {
                              new CategorySorterAttribute("Duration", 4, 15),
                              new DescriptionAttribute("Remaining hours"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(10), new FormattedDoubleFormatString ("F2"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // "0\\%" in source is the .NET custom format 0\%, where the escaped percent is a literal
         // sign and the value is not multiplied by 100. A stored 75 therefore shows as "75%", and
         // 0.75 would show as "1%". Its total is configured by a source name string instead of a
         // GRID_TOTAL value.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "% complete", "Percent_Property", new Attribute [] {
                              new CategorySorterAttribute("Duration", 4, 15),
                              new DescriptionAttribute("Percentage of actual work to estimated duration"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(11), new FormattedDoubleFormatString ("0\\%"),
                              new ColumnTotalTypeAttribute ("Percent_Property"),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // A bool column shown through YesNoConverter. Unlike Timer running it is not marked
         // read-only, so it can be edited.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Completed", "Completed_Property", new Attribute [] {
                              new CategorySorterAttribute("Duration", 4, 15),
                              new DescriptionAttribute("Work on this task has been finished"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(12),
                              new ColumnValueTypeAttribute (typeof (bool)),
                              new TypeConverterAttribute(typeof (YesNoConverter)),
                              new ColumnValueTypeAttribute (typeof (bool)),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Read-only and without a type converter or format string, so the value is shown as
         // supplied by the "ActualWorkByUser_Property" source.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Actual work by user", "ActualWorkByUser_Property", new Attribute [] {
                              new CategorySorterAttribute("Duration", 4, 15),
                              new DescriptionAttribute("Actual hours logged by each employess"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(13), new ReadOnlyAttribute(true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Category 5 groups Qty, Qty built and Unit duration. Qty and Qty built read
         // table-qualified ProjectTasks columns, use F2 and sum in totals, and are not tagged
         // advanced.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Qty", "ProjectTasks.Qty", new Attribute [] {
                              new CategorySorterAttribute("Qty", 5, 15),
                              new DescriptionAttribute("Number of items to build"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(1), new FormattedDoubleFormatString ("F2"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM),
                              new System.ComponentModel.TypeConverterAttribute(typeof (FormattedDoubleConverter))}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Qty built", "ProjectTasks.QtyBuilt", new Attribute [] {
                              new CategorySorterAttribute("Qty", 5, 15),
                              new DescriptionAttribute("Number of items built"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(2), new FormattedDoubleFormatString ("F2"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM),
                              new System.ComponentModel.TypeConverterAttribute(typeof (FormattedDoubleConverter))}));

         // Shares the F2 format with Qty but has no ColumnTotalTypeAttribute, so no total type is
         // set for it, and it carries the advanced tag.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Unit duration", "UnitDuration_Property", new Attribute [] {
                              new CategorySorterAttribute("Qty", 5, 15),
                              new DescriptionAttribute("Expected hours to complete one unit — used as the barcode shot-timer countdown"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(3), new FormattedDoubleFormatString ("F2"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Category 6 collects the assignment fields at orders 1 to 5. Users and the two
         // assignment value fields are untagged, while Resources and Skills are tagged advanced.
         RetVal.Add (new RecordsetPropertyDescriptor (this, "Users", "Assign_Property", new Attribute [] {
                              new CategorySorterAttribute("Users", 6, 15),
                              new DescriptionAttribute("Users and groups assigned to this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(1)}));

         // Assign percent and Assign hours both go through TextValueStringConverter instead of a
         // numeric converter, so their values are handled as text.
         RetVal.Add (new RecordsetPropertyDescriptor (this, "Assign percent", "AssignPercent_Property", new Attribute [] {
                              new CategorySorterAttribute("Users", 6, 15),
                              new DescriptionAttribute("Percentage of work assigned to each user"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(2),
                              new System.ComponentModel.TypeConverterAttribute(typeof (TextValueStringConverter))}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Assign hours", "AssignHours_Property", new Attribute [] {
                              new CategorySorterAttribute("Users", 6, 15),
                              new DescriptionAttribute("Hours assigned to each user"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(3),
                              new TypeConverterAttribute(typeof (TextValueStringConverter))}));

         // Read from table-qualified ProjectTasks columns. These are the only two advanced-tagged
         // entries in the Users category.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Resources", "ProjectTasks.Resources", new Attribute [] {
                              new CategorySorterAttribute("Users", 6, 15),
                              new DescriptionAttribute("Resources required for this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(4),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Skills", "ProjectTasks.Skills", new Attribute [] {
                              new CategorySorterAttribute("Users", 6, 15),
                              new DescriptionAttribute("Skills required to perform this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(5),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Category 7 holds the link fields at orders 13 and 14. Predecessors_Property is also
         // exposed again at the end under the hidden label "Predecessor Names".
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Predecessors", "Predecessors_Property", new Attribute [] {
                              new CategorySorterAttribute("Links", 7, 15),
                              new DescriptionAttribute("Incoming links to this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(13),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Successors", "Successors_Property", new Attribute [] {
                              new CategorySorterAttribute("Links", 7, 15),
                              new DescriptionAttribute("Outgoing links from this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(14),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Category 8 contains only Billable, a bool column shown through YesNoConverter.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Billable", "Billable_Property", new Attribute [] {
                              new CategorySorterAttribute("Billing", 8, 15),
                              new DescriptionAttribute("Hours are billable to a client"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(1),
                              new ColumnValueTypeAttribute (typeof (bool)),
                              new TypeConverterAttribute(typeof (YesNoConverter)), new ColumnValueTypeAttribute (typeof (bool))}));

         // Every entry in category 9 is added only when the matching flag from the start of the
         // method is true. Salary rate, Client rate and the six cost amounts are read-only and use
         // the "C" format, which renders currency according to the current culture.
         if (SalaryAllowed)
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Salary rate", "ProjectTasks.SalaryRate", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Rate for salary calculation"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(1),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ReadOnlyAttribute (true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));

         // Client rate fills order 2 between the salary-gated orders 1 and 3. A user holding only
         // the salary right therefore sees orders 1, 3, 4 and 5 in this category, with gaps left
         // by the missing client entries.
         if (ClientAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Client rate", "ProjectTasks.ClientRate", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Rate for client billing"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(2),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ReadOnlyAttribute (true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         // The three salary cost figures (orders 3 to 5) are read-only currency values totalled
         // with GT_SUM.
         if (SalaryAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Cost salary", "ProjectTasks.CostSalary", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Salary amount"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(3),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM), new ReadOnlyAttribute (true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         if (SalaryAllowed)
         {

            RetVal.Add(new RecordsetPropertyDescriptor (this, "Cost salary actual", "ProjectTasks.CostSalaryActual", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Salary amount"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(4),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM), new ReadOnlyAttribute (true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         if (SalaryAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Cost salary remain", "ProjectTasks.CostSalaryRemain", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Salary amount"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(5),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM), new ReadOnlyAttribute (true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         // The three client cost figures (orders 6 to 8) mirror the salary figures, but they are
         // gated by the client right instead.
         if (ClientAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Cost client", "ProjectTasks.CostClient", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Client billing amount"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(6),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM), new ReadOnlyAttribute (true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         if (ClientAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Cost client actual", "ProjectTasks.CostClientActual", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Client billing amount"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(7),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM), new ReadOnlyAttribute (true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         if (ClientAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Cost client remain", "ProjectTasks.CostClientRemain", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Client billing amount"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(8),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM), new ReadOnlyAttribute (true),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         // Quoted duration uses F2 hours, not currency, yet it is still gated by the client right.
         // It has no advanced tag, unlike every other entry in this category.
         if (ClientAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Quoted duration", "QuotedDuration_Property", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Number of hours given to client as quotation"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(20), new FormattedDoubleFormatString ("F2"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)), new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM)}));
         }

         // Quoted cost and the two material cost entries (orders 21 to 23) are client-gated
         // currency values that are not marked read-only, so they stay editable for users who can
         // see them.
         if (ClientAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Quoted cost", "ProjectTasks.QuotedCost", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Cost given to client as quotation"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(21),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         // This entry shares the source "ProjectTasks.MaterialCost" with the hidden "Material
         // Cost" descriptor in the Values group. Depending on the client right, the list can hold
         // either one or two descriptors over that source.
         if (ClientAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Material cost est", "ProjectTasks.MaterialCost", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Cost of materials for this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(22),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         if (ClientAllowed)
         {
            RetVal.Add(new RecordsetPropertyDescriptor (this, "Material cost act", "ProjectTasks.ActualMaterialCost", new Attribute [] {
                              new CategorySorterAttribute("Rates and Costs", 9, 15),
                              new DescriptionAttribute("Cost of materials for this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(23),
                              new FormattedDoubleFormatString ("C"),
                              new TypeConverterAttribute(typeof (FormattedDoubleConverter)),
                              new ColumnTotalTypeAttribute (GridColumn.GRID_TOTAL.GT_SUM),
                              new PropertyKindFilterListAttribute(new ArrayList () { PROP_FILTER_ADVANCED })}));
         }

         // Uses PROP_FILTER_ADVANCED as the category name itself, at position 10, instead of as a
         // filter tag. Both entries appear only when the advanced project-management check passed.
         if (AdvancedAvailable)
         {
            // A bool column shown through YesNoConverter, placed first in the advanced category.
            RetVal.Add(new RecordsetPropertyDescriptor(this, "Critical Path", "CriticalPath_Property", new Attribute[] {new CategorySorterAttribute(PROP_FILTER_ADVANCED, 10, 15), new DescriptionAttribute("Is the task on the critical path"), new BrowsableAttribute (true), new PropertyOrderAttribute (1), new ColumnValueTypeAttribute(typeof(bool)),
            new System.ComponentModel.TypeConverterAttribute(typeof (YesNoConverter))}));

            // A read-only explanation that sits next to the Critical Path flag, at order 2.
            RetVal.Add(new RecordsetPropertyDescriptor(this, "Critical Why", "CriticalPathWhy_Property", new Attribute[] {new CategorySorterAttribute(PROP_FILTER_ADVANCED, 10, 15), new DescriptionAttribute("Why the task is or is not on the critical path"), new BrowsableAttribute (true), new PropertyOrderAttribute (2), new ReadOnlyAttribute (true)}));
         }

         // Category 11 (Extras) starts here. The brackets in "[Order]" are T-SQL identifier
         // quoting, which matters if the name reaches a SQL statement because ORDER is a reserved
         // word.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Order", "ProjectTasks.[Order]", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Display tasks in this order"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(1)}));

         // The source name "QuickTask" has neither a table prefix nor the "_Property" suffix. It
         // is shown as a bool through YesNoConverter.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Timesheet", "QuickTask", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Display this task in the timesheet"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(2),
                              new ColumnValueTypeAttribute (typeof (bool)),
                              new TypeConverterAttribute(typeof (YesNoConverter))}));

         // Orders jump from 2 to 20 here, and entries 20 to 26 of Extras follow in sequence.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Pay type", "PayType_Property", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("How the employee is compensated for this time"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(20)}));

         // The three free-text fields take orders 21 to 23 and read table-qualified
         // ProjectTasks.UserText columns, with no converter or format.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Text 1", "ProjectTasks.UserText1", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Additional information"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(21)}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Text 2", "ProjectTasks.UserText2", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Additional information"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(22)}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Text 3", "ProjectTasks.UserText3", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Additional information"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(23)}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Color", "Color_Property", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Row color to differentiate project types"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(24)}));

         // Holds a script as a plain property value. Nothing in this method validates or evaluates
         // the script.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Can log time script", "CanLogTimeScript_Property", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Script to decide if time may be logged to this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(25)}));

         // Uses TextValueStringConverter like Description, so longer message text goes through the
         // same converter.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Barcode scan msg", "ProjectTasks.BarcodeScanMsg", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Display this message when task is scanned"),
                              new BrowsableAttribute(true), new TypeConverterAttribute(typeof (TextValueStringConverter)),
                              new PropertyOrderAttribute(26)}));

         // The label comes from the COL_ATTACHMENTS constant rather than a literal, so anything
         // that looks this column up by that constant will match the label exactly.
         RetVal.Add(new RecordsetPropertyDescriptor (this, COL_ATTACHMENTS, "Attachments_Property", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Files associated with this task"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(40)}));

         // Read-only and placed last among the visible Extras at order 50.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "History", "ProjectTasks.History", new Attribute [] {
                              new CategorySorterAttribute("Extras", 11, 15),
                              new DescriptionAttribute("Users who haved edited this record"),
                              new BrowsableAttribute(true), new PropertyOrderAttribute(50), new ReadOnlyAttribute (true)}));

         // From here on every descriptor is in category "Values" at position 15 and has
         // BrowsableAttribute(false) with order 0. These entries are in the list for lookup under
         // their own labels, but they are flagged as not browsable.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Material Cost", "ProjectTasks.MaterialCost", new Attribute [] {
                              new CategorySorterAttribute("Values", 15, 15),
                              new DescriptionAttribute("Estimated cost of materials for this task"),
                              new BrowsableAttribute(false), new PropertyOrderAttribute(0)}));

         // A second, hidden descriptor over the same source as the visible Predecessors entry,
         // reachable under the label "Predecessor Names".
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Predecessor Names", "Predecessors_Property", new Attribute [] {
                              new CategorySorterAttribute("Values", 15, 15),
                              new DescriptionAttribute("Incoming links to this task"),
                              new BrowsableAttribute(false), new PropertyOrderAttribute(0)}));

         // Exposes the ProjectId source under the same name for label and source, described as the
         // project GUID.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "ProjectId", "ProjectId", new Attribute [] {
                              new CategorySorterAttribute("Values", 15, 15),
                              new DescriptionAttribute("Project GUID"),
                              new BrowsableAttribute(false), new PropertyOrderAttribute(0)}));

         // Hidden duplicates of the start, finish and due sources under longer labels. They carry
         // PropertyTypeAttribute(DateTime) but no column or total attributes, unlike the visible
         // Start, Finish and Due entries.
         RetVal.Add(new RecordsetPropertyDescriptor (this, "Start date", "StartDate_Property", new Attribute [] {
                              new CategorySorterAttribute("Values", 15, 15),
                              new DescriptionAttribute("Date this task begins"),
                              new BrowsableAttribute (false), new PropertyOrderAttribute(0), new PropertyTypeAttribute(typeof(DateTime))}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Finish date", "FinishDate_Property", new Attribute [] {
                              new CategorySorterAttribute("Values", 15, 15),
                              new DescriptionAttribute("Date this task ends"),
                              new BrowsableAttribute (false), new PropertyOrderAttribute(0), new PropertyTypeAttribute(typeof(DateTime))}));

         RetVal.Add(new RecordsetPropertyDescriptor (this, "Due date", "DueDate_Property", new Attribute [] {
                              new CategorySorterAttribute("Values", 15, 15),
                              new DescriptionAttribute("Date this task is due"),
                              new BrowsableAttribute (false), new PropertyOrderAttribute(0), new PropertyTypeAttribute(typeof(DateTime))}));

         // Custom columns are appended after every built-in descriptor, using the PROJASK view
         // type, so user-defined fields always come at the end of the list.
         AddCustomColumnPropertyDescriptors(RetVal, ColumnSet.VIEW_TYPE.PROJASK);

         // The caller receives the list built in this call; the same list holds the base entries,
         // the task entries and the custom-column entries.
         return RetVal;
      }
    }
}

// ** EOF **
