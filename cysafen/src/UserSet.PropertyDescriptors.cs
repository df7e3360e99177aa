/*
 * Builds the list of property descriptors for a user or group record, starting from the base set
 * and appending user rows. Which rows appear depends on three things worked out at the start:
 * whether the record is a group, whether it is the logged-in user's own record, and which rights
 * the logged-in user holds. Each row carries System.ComponentModel attributes (description,
 * browsable, read-only, type converter, password masking) and category and order attributes that
 * place it in a numbered section. Custom columns for the users view are appended after every
 * built-in row.
 */
using System.IO;
using System.Drawing;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;

namespace cysafen
{
public partial class UserSet : BaseDataSet
{
    /// <summary>
    /// Rebuilds the whole list on every call from the current record and login, so the result can
    /// change as soon as the record's group status, auth type or the logged-in user's rights
    /// change. Nothing is cached, so each call creates a fresh descriptor for every row.
    /// </summary>
    public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
    {
        // The list starts from the base class's descriptors, so those always come first and the
        // user rows below are appended after them.
        List<RecordsetPropertyDescriptor> props = base.GetPropertyDescriptors();

        // This second record set is created only to ask about rights. Every rights check below is
        // made against GlobalVars.UserLogin, the person logged in, not against the record being
        // described.
        UserSet recsetlogin = new UserSet(GlobalVars);
        // True only when someone is logged in and that login's sUserId equals this record's GUID.
        // If nobody is logged in it is false, so none of the read-only flags below that use it are
        // turned on.
        bool bIsLoggedInUser = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.sUserId == GetGUID());
        // The salary and client rights gate the two rate rows in the Billing section. A user who
        // lacks a right sees no rate row at all for any record, their own included.
        bool bCostsSalary = recsetlogin.LoggedInUserHasRight(GlobalVars.UserLogin, UR_COSTS_SALARY);
        bool bCostsClient = recsetlogin.LoggedInUserHasRight(GlobalVars.UserLogin, UR_COSTS_CLIENT);
        // The AI right gates all four rows in the AI section as a block: either all four are added
        // or none of them are.
        bool bAiAccess = recsetlogin.LoggedInUserHasRight(GlobalVars.UserLogin, UR_AI_ACCESS);
        bool bIsLoginAdmin = (GlobalVars.UserLogin == null ? false : GlobalVars.UserLogin.bAdmin);

        // The Name and Description section is sorted as category 1. The rows inside it use order
        // values 1, 2, 4, 5, 6, 7 and 8, and there is no row with order 3.
        props.Add(new RecordsetPropertyDescriptor(this, "Name", "User_Property",
            new CategorySorterAttribute("Name and Description", 1, 15),
            new DescriptionAttribute("Employee name"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(1)));

        // Full name is added for groups as well as users, while the Active, Administrative rights,
        // Can log in and Email rows below are added only for records that are not groups.
        props.Add(new RecordsetPropertyDescriptor(this, "Full name", "Fullname",
            new CategorySorterAttribute("Name and Description", 1, 15),
            new DescriptionAttribute("Full name of employee"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2)));

        // ReadOnlyAttribute takes bIsLoggedInUser. When a user opens their own record, Active
        // cannot be edited in the grid, and the same holds for Administrative rights and Can log
        // in below. Another user's record stays editable.
        if(!IsGroup())
            props.Add(new RecordsetPropertyDescriptor(this, "Active", "Active_Property",
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Is the user actively using the program"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
                new ReadOnlyAttribute(bIsLoggedInUser)));

        // Stored as a bool and shown through YesNoConverter, the same pattern used by Active, Can
        // log in, Contractor and QB export.
        if(!IsGroup())
            props.Add(new RecordsetPropertyDescriptor(this, "Administrative rights", "Admin_Property",
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Can the user administer the program"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
                new ReadOnlyAttribute(bIsLoggedInUser)));

        if(!IsGroup())
            props.Add(new RecordsetPropertyDescriptor(this, "Can log in", "Login_Property",
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Can the user log into the program"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(6),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
                new ReadOnlyAttribute(bIsLoggedInUser)));

        // Email is the last row gated on IsGroup in this section, so a group's Name and
        // Description section holds only Name, Full name and Parent group.
        if(!IsGroup())
            props.Add(new RecordsetPropertyDescriptor(this, "Email", "Email",
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Employee email address"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(7)));

        // Parent group is added for every record, so both users and groups can be placed under a
        // group.
        props.Add(new RecordsetPropertyDescriptor(this, "Parent group", "Workgroup_Property",
            new CategorySorterAttribute("Name and Description", 1, 15),
            new DescriptionAttribute("Which group is this user under"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(8)));



        // The Password and Authentication section, sorted as category 2, is added for groups as
        // well as users. Its first three rows are always present.
        props.Add(new RecordsetPropertyDescriptor(this, "Authenticate", "Authenticate_Property",
            new CategorySorterAttribute("Password and Authentication", 2, 15),
            new DescriptionAttribute("Password"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(1)));

        // PasswordPropertyTextAttribute(true) makes a property grid mask the text with a password
        // character. Both Password and Confirm carry it, and Authenticate does not.
        props.Add(new RecordsetPropertyDescriptor(this, "Password", "Password_Property",
            new CategorySorterAttribute("Password and Authentication", 2, 15),
            new DescriptionAttribute("Password"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2),
            new PasswordPropertyTextAttribute(true)));

        props.Add(new RecordsetPropertyDescriptor(this, "Confirm", "Confirm_Property",
            new CategorySorterAttribute("Password and Authentication", 2, 15),
            new DescriptionAttribute("Password"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(3),
            new PasswordPropertyTextAttribute(true)));

        // The two rows inside this block appear only when GetAuthType returns 2. For any other
        // value the section holds just Authenticate, Password and Confirm.
        if (GetAuthType() == 2)
        {
            // The LDAP row takes order 4 and AD Results takes order 10, so they come after Confirm
            // (order 3) whenever they are shown.
            props.Add(new RecordsetPropertyDescriptor(this, "LDAP", "AuthLdap",
                new CategorySorterAttribute("Password and Authentication", 2, 15),
                new DescriptionAttribute("LDAP server for Active Directory domain controller"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)));

            props.Add(new RecordsetPropertyDescriptor(this, "AD Results", "AD_Property",
                new CategorySorterAttribute("Password and Authentication", 2, 15),
                new DescriptionAttribute("Results of Active Directory test"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(10)));
        }

        // The User Experience section is category 3. Apart from Permission to view data, every row
        // in it is added for groups as well as users.
        props.Add(new RecordsetPropertyDescriptor(this, "Rights", "Rights_Property",
            new CategorySorterAttribute("User Experience", 3, 15),
            new DescriptionAttribute("What can the user see and do"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(1)));

        props.Add(new RecordsetPropertyDescriptor(this, "Email notifications", "EmailNotification_Property",
            new CategorySorterAttribute("User Experience", 3, 15),
            new DescriptionAttribute("Which emails should the user recieve"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2)));

        // Permission to view data is added only for records that are not groups. Its order value
        // of 5 places it between Email notifications (2) and First day of week (20).
        if (!IsGroup())
            props.Add(new RecordsetPropertyDescriptor(this, "Permission to view data", "Assign_Property",
                new CategorySorterAttribute("User Experience", 3, 15),
                new DescriptionAttribute("Access to other user data"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)));

        // First day of week, Time zone and Rounding take order values 20 to 22. This leaves a gap
        // after the lower-numbered rows at the top of the section.
        props.Add(new RecordsetPropertyDescriptor(this, "First day of week", "WeekStart_Property",
            new CategorySorterAttribute("User Experience", 3, 15),
            new DescriptionAttribute("The first day of the work week"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(20)));

        props.Add(new RecordsetPropertyDescriptor(this, "Time zone", "TimeZone_Property",
            new CategorySorterAttribute("User Experience", 3, 15),
            new DescriptionAttribute("Region of the world"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(21)));

        props.Add(new RecordsetPropertyDescriptor(this, "Rounding", "Rounding_Property",
            new CategorySorterAttribute("User Experience", 3, 15),
            new DescriptionAttribute("Round time up or down to the nearest interval"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(22)));

        // Special options and Language code take orders 25 and 26 and are the last two rows in
        // User Experience.
        props.Add(new RecordsetPropertyDescriptor(this, "Special options", "Features",
            new CategorySorterAttribute("User Experience", 3, 15),
            new DescriptionAttribute("Turn on special capabilities in the program"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(25)));

        props.Add(new RecordsetPropertyDescriptor(this, "Language code", "LanguageCode",
            new CategorySorterAttribute("User Experience", 3, 15),
            new DescriptionAttribute("Locale ISO language code"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(26)));

        // The Billing section (category 4) needs both conditions: the record must not be a group,
        // and the logged-in user must hold the matching cost right. For example, a login with only
        // the salary right sees Salary rate but not Client rate.
        if(!IsGroup()) {
            // FormattedDoubleFormatString("C") pairs with FormattedDoubleConverter. "C" is the
            // .NET standard currency format string.
            if (bCostsClient)
                props.Add(new RecordsetPropertyDescriptor(this, "Client rate", "ClientRate_Property",
                    new CategorySorterAttribute("Billing", 4, 15),
                    new DescriptionAttribute("Client rate for billing customers"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(1),
                    new FormattedDoubleFormatString("C"),
                    new TypeConverterAttribute(typeof(FormattedDoubleConverter))));

            if (bCostsSalary)
                props.Add(new RecordsetPropertyDescriptor(this, "Salary rate", "SalaryRate_Property",
                    new CategorySorterAttribute("Billing", 4, 15),
                    new DescriptionAttribute("Salary rate for paying employees"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(2),
                    new FormattedDoubleFormatString("C"),
                    new TypeConverterAttribute(typeof(FormattedDoubleConverter))));
        }

        // The single yes/no Timer running row is added only for records that are not groups, and
        // it is always read-only.
        if (!IsGroup())
            props.Add(new RecordsetPropertyDescriptor(this, "Timer running", "TimerRunning_Property",
                new CategorySorterAttribute("Timers", 5, 15),
                new DescriptionAttribute("Is the timer running for this employee"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1),
                new ReadOnlyAttribute(true),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))));

        // Timers running is added for groups as well as users and is read-only.
        // StringAlignment.Far is cast to int for ColumnHorzAlignAttribute, which right-aligns the
        // count in its column.
        props.Add(new RecordsetPropertyDescriptor(this, "Timers running", "TimersRunning_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("How many timers are running for this employee"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2),
            new ReadOnlyAttribute(true),
            new ColumnHorzAlignAttribute((int)StringAlignment.Far)));


        // The four stop/restart pairs use consecutive order values, stop first and restart second.
        // Pair 1 uses 10 and 11, pair 2 uses 12 and 13, pair 3 uses 14 and 15, and pair 4 uses 16
        // and 17.
        props.Add(new RecordsetPropertyDescriptor(this, "Stop timers 1", "StopTimers_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("Automatically stop user timers"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(10)));

        props.Add(new RecordsetPropertyDescriptor(this, "Restart timers 1", "RsrtTimers_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("Automatically restart user timers"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(11)));



        // The second, third and fourth pairs are built the same way as the first. Only the label,
        // the key suffix and the order value change.
        props.Add(new RecordsetPropertyDescriptor(this, "Stop timers 2", "StopTimers2_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("Automatically stop user timers"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(12)));

        props.Add(new RecordsetPropertyDescriptor(this, "Restart timers 2", "RsrtTimers2_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("Automatically restart user timers"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(13)));



        props.Add(new RecordsetPropertyDescriptor(this, "Stop timers 3", "StopTimers3_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("Automatically stop user timers"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(14)));

        props.Add(new RecordsetPropertyDescriptor(this, "Restart timers 3", "RsrtTimers3_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("Automatically restart user timers"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(15)));



        props.Add(new RecordsetPropertyDescriptor(this, "Stop timers 4", "StopTimers4_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("Automatically stop user timers"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(16)));

        props.Add(new RecordsetPropertyDescriptor(this, "Restart timers 4", "RsrtTimers4_Property",
            new CategorySorterAttribute("Timers", 5, 15),
            new DescriptionAttribute("Automatically restart user timers"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(17)));

        // The three hour totals are added only for records that are not groups, and all are
        // read-only. "F2" is the .NET fixed-point format with two decimals, so 7.5 hours renders
        // as 7.50.
        if (!IsGroup())
        {
            // The Hours section (category 6) starts at order 2 with Today, then This week (3) and
            // Last week (4).
            props.Add(new RecordsetPropertyDescriptor(this, "Today", "TodayHours_Property",
                new CategorySorterAttribute("Hours", 6, 15),
                new DescriptionAttribute("How many hours were logged by this employee today"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2),
                new ReadOnlyAttribute(true),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter))));

            props.Add(new RecordsetPropertyDescriptor(this, "This week", "ThisWeekHours_Property",
                new CategorySorterAttribute("Hours", 6, 15),
                new DescriptionAttribute("How many hours were logged by this employee this week"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3),
                new ReadOnlyAttribute(true),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter))));

            props.Add(new RecordsetPropertyDescriptor(this, "Last week", "LastWeekHours_Property",
                new CategorySorterAttribute("Hours", 6, 15),
                new DescriptionAttribute("How many hours were logged by this employee last week"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new ReadOnlyAttribute(true),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter))));
        }

        // Because bAiAccess is checked against the logged-in user, the whole AI section (category
        // 7) is either shown or hidden for every record that user views. Whether the record is a
        // group is not checked here.
        if (bAiAccess)
        {
            // Each of the four AI rows uses DropdownTypeConverter, so the values are offered as a
            // dropdown list, not as free text.
            props.Add(new RecordsetPropertyDescriptor(this, "AI Provider", "AiProvider_Property",
                new CategorySorterAttribute("AI", 7, 15),
                new DescriptionAttribute("Artificial intelligence machine learning agent and access services"),
                new BrowsableAttribute(true),
                new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                new PropertyOrderAttribute(1)));

            props.Add(new RecordsetPropertyDescriptor(this, "AI Model", "AiModel_Property",
                new CategorySorterAttribute("AI", 7, 15),
                new DescriptionAttribute("Model to fine-tune results for an AI provider"),
                new BrowsableAttribute(true),
                new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                new PropertyOrderAttribute(2)));

            // The failover provider and the failover model are separate rows with orders 3 and 4.
            // They come after the primary provider and model, which use orders 1 and 2.
            props.Add(new RecordsetPropertyDescriptor(this, "AI Failover Provider", "AiFailoverProvider_Property",
                new CategorySorterAttribute("AI", 7, 15),
                new DescriptionAttribute("Provider of the model to switch to if the AI Model above fails (usage limit reached, key rejected, model missing, provider down). Leave empty for no failover. The chat is then sent to this provider."),
                new BrowsableAttribute(true),
                new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                new PropertyOrderAttribute(3)));

            // This row comes last in the AI block, after the failover provider that it is chosen
            // for.
            props.Add(new RecordsetPropertyDescriptor(this, "AI Failover Model", "AiFailoverModel_Property",
                new CategorySorterAttribute("AI", 7, 15),
                new DescriptionAttribute("Model to switch to if the AI Model above fails. Only active models are listed. It must not exclude more data than the AI Model above."),
                new BrowsableAttribute(true),
                new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                new PropertyOrderAttribute(4)));
        }

        // The Extras section is category 10. The categories jump from 7 to 10 here, with no 8 or 9
        // in between. This first block of Extras rows is added only for records that are not
        // groups.
        if (!IsGroup()) {
            props.Add(new RecordsetPropertyDescriptor(this, "Employee ID", "EmployeeNum",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Alternate identifier for barcode scanning"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(20)));

            // Contractor is stored as a bool and shown through YesNoConverter as a yes/no value.
            props.Add(new RecordsetPropertyDescriptor(this, "Contractor", "Contractor",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Is the user a contractor or vendor"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(21),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))));

            props.Add(new RecordsetPropertyDescriptor(this, "Manager", "Manager_Property",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("The person this employee reports to"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(22)));

            // Department and Role take adjacent order values 23 and 24. Resource type follows at
            // 25.
            props.Add(new RecordsetPropertyDescriptor(this, "Department", "Department",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Where this employee works in the organization"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(23)));

            props.Add(new RecordsetPropertyDescriptor(this, "Role", "Role_Property",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Where this employee works in the organization"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(24)));

            props.Add(new RecordsetPropertyDescriptor(this, "Resource type", "ResourceType_Property",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Human, Material, Machine"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(25)));
        }


        // The three free-text rows use orders 35 to 37 and are added for groups as well as users.
        // They sit between the first block of non-group rows (20–25) and the second (40 onward).
        props.Add(new RecordsetPropertyDescriptor(this, "Text 1", "UserText1",
            new CategorySorterAttribute("Extras", 10, 15),
            new DescriptionAttribute("Additional information"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(35)));

        props.Add(new RecordsetPropertyDescriptor(this, "Text 2", "UserText2",
            new CategorySorterAttribute("Extras", 10, 15),
            new DescriptionAttribute("Additional information"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(36)));

        props.Add(new RecordsetPropertyDescriptor(this, "Text 3", "UserText3",
            new CategorySorterAttribute("Extras", 10, 15),
            new DescriptionAttribute("Additional information"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(37)));






        // The second block of non-group rows in Extras takes orders 40 to 43, then 80 and 81.
        if (!IsGroup())
        {
            props.Add(new RecordsetPropertyDescriptor(this, "Skills", "Skills",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Skills to perform project tasks"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(40)));

            // QB export is a bool shown through YesNoConverter. QB employee and Payroll type,
            // which follow, are plain rows.
            props.Add(new RecordsetPropertyDescriptor(this, "QB export", "QBInclude_Property",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Export employee time and expenses"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(41),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))));

            props.Add(new RecordsetPropertyDescriptor(this, "QB employee", "QBEmployee",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Name used in QuickBooks"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(42)));

            props.Add(new RecordsetPropertyDescriptor(this, "Payroll type", "PayrollType",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("Name used in QuickBooks"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(43)));

            // Both totals are read-only and carry a PropertyKindFilterListAttribute holding only
            // PROP_FILTER_ADVANCED. They are the only rows in this method given a kind filter.
            props.Add(new RecordsetPropertyDescriptor(this, "Actual work", "TotalHours_Property",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("How many hours have been logged by this user"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(80),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ReadOnlyAttribute(true),
                new PropertyKindFilterListAttribute(new ArrayList() { PROP_FILTER_ADVANCED })));

            // The lowercase "c" here selects the same .NET currency format as the uppercase "C"
            // used for the rate rows.
            props.Add(new RecordsetPropertyDescriptor(this, "Actual expenses", "TotalExp_Property",
                new CategorySorterAttribute("Extras", 10, 15),
                new DescriptionAttribute("How many expenses have been logged by this user"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(81),
                new FormattedDoubleFormatString("c"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ReadOnlyAttribute(true),
                new PropertyKindFilterListAttribute(new ArrayList() { PROP_FILTER_ADVANCED })));
        }

        // Mileage rate is added after the non-group block but carries order 49, placing it between
        // Payroll type (43) and Actual work (80). It is added for groups as well as users.
        props.Add(new RecordsetPropertyDescriptor(this, "Mileage rate", "MileageRate_Property",
            new CategorySorterAttribute("Extras", 10, 15),
            new DescriptionAttribute("Rate for each mile driven"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(49),
            new FormattedDoubleFormatString("C"),
            new TypeConverterAttribute(typeof(FormattedDoubleConverter))));

        // Its name comes from the COL_ATTACHMENTS constant rather than a literal. The row is added
        // for every record and uses order 70.
        props.Add(new RecordsetPropertyDescriptor(this, COL_ATTACHMENTS, "Attachments_Property",
            new CategorySorterAttribute("Extras", 10, 15),
            new DescriptionAttribute("Files associated with this user"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(70)));

        // Licenses needed for group is read-only and added only when the record is a group. Its
        // section is category 11.
        if (IsGroup())
            props.Add(new RecordsetPropertyDescriptor(this, "Licenses needed for group", "License_Property",
                new CategorySorterAttribute("Licenses", 11, 15),
                new DescriptionAttribute("How many licenses are required for this group"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(100),
                new ReadOnlyAttribute(true)));

        // This row is controlled by IsTopLevelGroup, checked on its own, so a record that passes
        // both checks gets both license rows. It sits in category 12 and is read-only.
        if (IsTopLevelGroup()) 
            props.Add(new RecordsetPropertyDescriptor(this, "Total licenses", "TotalLic_Property",
                new CategorySorterAttribute("Licenses", 12, 15),
                new DescriptionAttribute("How many licenses are available"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(100),
                new ReadOnlyAttribute(true)));

        // Custom columns for the users view are appended after every built-in row, so they always
        // come last in the list.
        AddCustomColumnPropertyDescriptors(props, ColumnSet.VIEW_TYPE.USERS);

        // The caller receives this newly built list. The conditions above decide which rows it
        // contains.
        return props;
    }
}

}//namespace cysafen
