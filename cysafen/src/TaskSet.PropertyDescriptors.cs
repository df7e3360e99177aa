/*
 * Builds the property descriptors that present a time-log record to property grids and grid
 * columns, and names the entity sets that time-log rows link to through foreign keys.
 * GetPropertyDescriptors starts from the base class list and checks the logged-in user's salary
 * and client cost rights once. It then appends descriptors in a fixed sequence across five sorted
 * categories (Task, Project information, Billing, Rates and Costs, Extras), then hidden Values
 * entries, then custom columns. Cost and overtime descriptors are added only when the matching
 * right is held, so the returned list differs from user to user. GetRelatedEntityBindings returns
 * four foreign-key bindings, each holding a new entity set built on the same GlobalVars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Permission = System.Security.Permissions;
using System.Drawing.Design;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace cysafen {
	public partial class TaskSet : BaseDataSet {

		/// <summary>
		/// Each descriptor gets a display name, a binding string and attributes for category,
		/// tooltip text, visibility, editability, type conversion, alignment and grid totals. The
		/// binding string takes two forms: a computed property name ending in _Property, or a
		/// column named as Tasks.Column. List order is append order; the order within a category is
		/// carried by PropertyOrderAttribute, and the second CategorySorterAttribute argument runs
		/// 1 through 5 across the five categories, each with 5 as the third argument.
		/// </summary>
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors() {
			// The base descriptors are kept at the front, and this same list is appended to and
			// returned, so anything the base class supplies precedes the time-log fields.
			List<RecordsetPropertyDescriptor> lDescriptors = base.GetPropertyDescriptors();

			// This UserSet is built on the shared GlobalVars and is used only to answer the two
			// rights queries below; it is not kept after the method returns.
			UserSet oLoggedInUser = new UserSet(GlobalVars);
			// The salary right alone decides whether Salary rate, Cost salary, Regular hours,
			// Overtime hours, Double-time hours, Overtime summary, Cost salary overtime and Cost
			// salary with overtime are added. Without it these descriptors are absent from the
			// list, not merely hidden.
			bool bShowSalaryCosts = oLoggedInUser.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_SALARY);
			// The client right alone decides whether Client rate, Cost client, Cost client
			// overtime and Cost client with overtime are added. The two rights are tested
			// separately, so a user may see any mix of the two groups.
			bool bShowClientCosts = oLoggedInUser.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT);
			// The null check means that with no login, bUserAdmin is false and the User descriptor
			// below is built with ReadOnlyAttribute(true). Only an admin gets an editable User
			// field, so only an admin can change whose time a log records.
			bool bUserAdmin = GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin;

			// User
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "User", "User_Property",
					new Attribute[] {
						new CategorySorterAttribute("Task", 1, 5),
						new DescriptionAttribute("The person that logged this time"),
						new BrowsableAttribute(true),
						new ReadOnlyAttribute(!bUserAdmin),
						new TypeConverterAttribute(typeof(DropdownTypeConverter)),
						new PropertyOrderAttribute(1)
					}));

			// Start
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Start", "Start_Property",
					new Attribute[] {
						new CategorySorterAttribute("Task", 1, 5),
						new DescriptionAttribute("Date this time log began"),
						new BrowsableAttribute(true),
						new PropertyTypeAttribute(typeof(DateTime)),
						new ColumnValueTypeAttribute(typeof(DateTime)),
						new ColumnHorzAlignAttribute(2),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MIN),
						new RefreshPropertiesAttribute(RefreshProperties.All),
						new PropertyOrderAttribute(2)
					}));

			// Stop
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Stop", "Stop_Property",
					new Attribute[] {
						new CategorySorterAttribute("Task", 1, 5),
						new DescriptionAttribute("Date this time log ended"),
						new BrowsableAttribute(true),
						new PropertyTypeAttribute(typeof(DateTime)),
						new ColumnValueTypeAttribute(typeof(DateTime)),
						new ColumnHorzAlignAttribute(2),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MAX),
						new RefreshPropertiesAttribute(RefreshProperties.All),
						new PropertyOrderAttribute(3)
					}));

			// Actual
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Actual work", "Actual_Property",
					new Attribute[] {
						new CategorySorterAttribute("Task", 1, 5),
						new DescriptionAttribute("Hours this time log has elapsed represented in decimal notation"),
						new BrowsableAttribute(true),
						new ColumnValueTypeAttribute(typeof(Double)),
						new FormattedDoubleFormatString("F2"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new RefreshPropertiesAttribute(RefreshProperties.All),
						new PropertyOrderAttribute(4)
					}));

			// Qty
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Qty", "Tasks.Qty",
					new Attribute[] {
						new CategorySorterAttribute("Task", 1, 5),
						new DescriptionAttribute("Number of items processed"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(5),
						new FormattedDoubleFormatString("F2"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter))
					}));

			// Notes
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Notes", "Notes_Property",
					new Attribute[] {
						new CategorySorterAttribute("Task", 1, 5),
						new DescriptionAttribute("Description of work performed"),
						new BrowsableAttribute(true),
						new TypeConverterAttribute(typeof(TextValueStringConverter)),
						new PropertyOrderAttribute(6)
					}));

			// Client
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Client", "Client_Property",
					new Attribute[] {
						new CategorySorterAttribute("Project information", 2, 5),
						new DescriptionAttribute("Client this time log belongs to"),
						new BrowsableAttribute(true),
						new TypeConverterAttribute(typeof(DropdownTypeConverter)),
						new PropertyOrderAttribute(1)
					}));

			// Project
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Project", "Project_Property",
					new Attribute[] {
						new CategorySorterAttribute("Project information", 2, 5),
						new DescriptionAttribute("Job this time log belongs to"),
						new BrowsableAttribute(true),
						new TypeConverterAttribute(typeof(DropdownTypeConverter)),
						new PropertyOrderAttribute(2)
					}));

			// Subsystem
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Subproject", "Subproject_Property",
					new Attribute[] {
						new CategorySorterAttribute("Project information", 2, 5),
						new DescriptionAttribute("Breakdown under project"),
						new BrowsableAttribute(true),
						new TypeConverterAttribute(typeof(DropdownTypeConverter)),
						new PropertyOrderAttribute(3)
					}));

			// Project Task
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Project Task", "ProjectTask_Property",
					new Attribute[] {
						new CategorySorterAttribute("Project information", 2, 5),
						new DescriptionAttribute("The task performed"),
						new BrowsableAttribute(true),
						new TypeConverterAttribute(typeof(DropdownTypeConverter)),
						new PropertyOrderAttribute(4)
					}));

			// Category
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Category", "Category_Property",
					new Attribute[] {
						new CategorySorterAttribute("Project information", 2, 5),
						new DescriptionAttribute("Type of work performed"),
						new BrowsableAttribute(true),
						new TypeConverterAttribute(typeof(DropdownTypeConverter)),
						new PropertyOrderAttribute(5)
					}));

			// Billing

			// Billable
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Billable", "Billable_Property",
					new Attribute[] {
						new CategorySorterAttribute("Billing", 3, 5),
						new DescriptionAttribute("Hours are billable to a client"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(1),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter)) }));

			// Billed
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Billed", "Billed_Property",
					new Attribute[] {
						new CategorySorterAttribute("Billing", 3, 5),
						new DescriptionAttribute("Hours have been billed"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(2),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));

			// Rates and Costs

			// Salary rate
			//
			if (bShowSalaryCosts) {

				// Salary rate sits at category position 4 with order 1 and uses the standard
				// currency format string C. If only the client right is held, Client rate keeps
				// order 2 and the gap left by this descriptor is not closed.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Salary rate", "SalaryRate_Property",
						new Attribute[] {
							new CategorySorterAttribute("Rates and Costs", 4, 5),
							new DescriptionAttribute("Rate for salary calculation"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(1),
							new FormattedDoubleFormatString("C"),
							new TypeConverterAttribute(typeof(FormattedDoubleConverter))
						}));
			}

			// Client rate
			//
			if (bShowClientCosts) {

				// This block is independent of the salary block above, so Client rate can appear
				// alone, alongside Salary rate, or not at all.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Client rate", "ClientRate_Property",
						new Attribute[] {
							new CategorySorterAttribute("Rates and Costs", 4, 5),
							new DescriptionAttribute("Rate for client billing"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(2),
							new FormattedDoubleFormatString("C"),
							new TypeConverterAttribute(typeof(FormattedDoubleConverter))
					}));
			}

			// Cost salary
			//
			if (bShowSalaryCosts) {

				// Cost salary binds to the column form Tasks.CostSalary rather than a _Property
				// name. GT_SUM makes its grid total the sum of the rows, so three logs costing
				// 100, 50 and 25 total 175.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Cost salary", "Tasks.CostSalary",
						new Attribute[] {
							new CategorySorterAttribute("Rates and Costs", 4, 5),
							new DescriptionAttribute("Salary amount"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(3),
							new FormattedDoubleFormatString("C"),
							new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
							new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM)}));
			}

			// Cost client
			//
			if (bShowClientCosts) {

				// Cost client mirrors Cost salary: it binds to the Tasks.CostClient column, uses
				// currency format C, and sums in grid totals under the client right.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Cost client", "Tasks.CostClient",
						new Attribute[] {
							new CategorySorterAttribute("Rates and Costs", 4, 5),
							new DescriptionAttribute("Client billing amount"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(4),
							new FormattedDoubleFormatString("C"),
							new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
							new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM)
						}));
			}

			// Regular hours
			//
			if (bShowSalaryCosts) {

				// Regular hours is read-only because its value is derived from the overtime rules,
				// not entered. F2 is the standard fixed-point format with two decimals, so 7.5
				// displays as 7.50.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Regular hours", "RegularHours_Property",
						new Attribute[] {
						new CategorySorterAttribute("Rates and Costs", 4, 5),
						new DescriptionAttribute("Hours for this time log that are not overtime or double-time, calculated from the overtime rules"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(5),
						new FormattedDoubleFormatString("F2"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new ReadOnlyAttribute(true)
						}));
			}

			// Overtime hours
			//
			if (bShowSalaryCosts) {

				// Overtime hours is also read-only and formatted F2. It shares the GT_SUM total
				// with the regular and double-time columns, so each bucket gets its own footer
				// sum.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Overtime hours", "Overtime_Property",
						new Attribute[] {
						new CategorySorterAttribute("Rates and Costs", 4, 5),
						new DescriptionAttribute("Overtime hours for this time log, calculated from the overtime rules"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(6),
						new FormattedDoubleFormatString("F2"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new ReadOnlyAttribute(true)
						}));
			}

			// Double-time hours
			//
			if (bShowSalaryCosts) {

				// Double-time hours completes the three hour buckets at orders 5, 6 and 7. All
				// three are read-only and summed separately, so each grid footer shows its own
				// total.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Double-time hours", "DoubleTimeHours_Property",
						new Attribute[] {
						new CategorySorterAttribute("Rates and Costs", 4, 5),
						new DescriptionAttribute("Double-time hours for this time log, calculated from the overtime rules"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(7),
						new FormattedDoubleFormatString("F2"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new ReadOnlyAttribute(true)
						}));
			}

			// Overtime summary
			//
			if (bShowSalaryCosts) {

				// Overtime summary has no converter, format string or total type, so it carries
				// text rather than a number. It is read-only and ordered 8, between the hour
				// columns and the overtime cost columns.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Overtime summary", "OvertimeSummary_Property",
						new Attribute[] {
						new CategorySorterAttribute("Rates and Costs", 4, 5),
						new DescriptionAttribute("Overtime rules that applied to this time log: type, hours, rule name, and result code"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(8),
						new ReadOnlyAttribute(true)
						}));
			}

			// Cost salary overtime
			//
			if (bShowSalaryCosts) {

				// Going by its description, this column holds only the overtime premium. For
				// example, 2 overtime hours at a salary rate of 20 with a rule multiplier of 1.5
				// give 60. Since Cost salary already counts those hours at straight time, summing
				// this column with Cost salary double counts them.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Cost salary overtime", "CostSalaryOvertime_Property",
						new Attribute[] {
						new CategorySorterAttribute("Rates and Costs", 4, 5),
						new DescriptionAttribute("Salary pay for this time log's overtime and double-time hours only: hours x salary rate x rule salary multiplier. Already included in Cost salary at straight time, so do not add the two together; see Cost salary with overtime"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(9),
						new FormattedDoubleFormatString("C"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new ReadOnlyAttribute(true)
						}));
			}

			// Cost client overtime
			//
			if (bShowClientCosts) {

				// This is the client-side counterpart of Cost salary overtime and is gated by the
				// client right instead of the salary right. It is read-only, formatted as currency
				// and summed.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Cost client overtime", "CostClientOvertime_Property",
						new Attribute[] {
						new CategorySorterAttribute("Rates and Costs", 4, 5),
						new DescriptionAttribute("Client billing for this time log's overtime and double-time hours only: hours x client rate x rule client multiplier. Already included in Cost client at straight time, so do not add the two together; see Cost client with overtime"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(10),
						new FormattedDoubleFormatString("C"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new ReadOnlyAttribute(true)
						}));
			}

			// Cost salary with overtime
			//
			if (bShowSalaryCosts) {

				// Going by its description, this is the full salary figure. With 8 regular hours
				// at 20 and the 2 overtime hours above, it is 160 plus 60, or 220, while Cost
				// salary at straight time would show 200.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Cost salary with overtime", "CostSalaryWithOvertime_Property",
						new Attribute[] {
						new CategorySorterAttribute("Rates and Costs", 4, 5),
						new DescriptionAttribute("Total salary pay for this time log with the overtime rules applied: regular hours at the salary rate plus overtime and double-time hours at the rule multipliers"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(11),
						new FormattedDoubleFormatString("C"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new ReadOnlyAttribute(true)
						}));
			}

			// Cost client with overtime
			//
			if (bShowClientCosts) {

				// Ordered 12, this is the last descriptor in Rates and Costs. It is the
				// client-side total with the overtime rules applied, shown only under the client
				// right.
				lDescriptors.Add(
					new RecordsetPropertyDescriptor(this, "Cost client with overtime", "CostClientWithOvertime_Property",
						new Attribute[] {
						new CategorySorterAttribute("Rates and Costs", 4, 5),
						new DescriptionAttribute("Total client billing for this time log with the overtime rules applied: regular hours at the client rate plus overtime and double-time hours at the rule multipliers"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(12),
						new FormattedDoubleFormatString("C"),
						new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
						new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
						new ReadOnlyAttribute(true)
						}));
			}

			// Extras

			// Pay type
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Pay type", "PayType_Property",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("How the employee is compensated for this time"),
						new BrowsableAttribute(true),
						new TypeConverterAttribute(typeof(DropdownTypeConverter)),
						new PropertyOrderAttribute(1)
					}));

			// Text1
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Text 1", "Tasks.UserText1",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Additional information"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(2)
					}));

			// Text2
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Text 2", "Tasks.UserText2",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Additional information"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(3)
					}));

			// Text3
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Text 3", "Tasks.UserText3",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Additional information"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(4)
					}));

			// Workgroup
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Workgroup", "Workgroup_Property",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("The group this was logged under"),
						new BrowsableAttribute(true),
						new ReadOnlyAttribute(true),
						new PropertyOrderAttribute(5)
					}));

			// Location
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Location", "Tasks.Location",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Where the time log originated"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(6)
					}));

			// Device
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Device", "Tasks.Device",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Where the time log originated"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(7)
					}));

			// Entry type
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Entry type", "Tasks.EntryType",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("How the record was created"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(8),
						new ReadOnlyAttribute(true)
					}));

			// Timer
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Timer running", "TimerRunning_Property",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Is the timer running for this time log"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(20),
						new ReadOnlyAttribute(true),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));

			// Approval

			// Approved
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Approved", "Approved_Property",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Has this been approved by a manager"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(40),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));

			// Approved by
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Approved by", "ApprovedBy_Property",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Which manager approved this record"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(41),
						new ReadOnlyAttribute(true)
						}));

			// Approved date
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Approved date", "ApprovedDate_Property",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("When was this approved"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(41),
						new ReadOnlyAttribute(true)
						}));

			// History
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "History", "Tasks.History",
					new Attribute[] {
						new CategorySorterAttribute("Extras", 5, 5),
						new DescriptionAttribute("Users who haved edited this record"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(50),
						new ReadOnlyAttribute(true)
					}));

			//Values
			//
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "ProjectId", "ProjectId",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("Project GUID"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// The Values entries use a plain CategoryAttribute instead of CategorySorterAttribute,
			// BrowsableAttribute(false) and order 0. They stay out of the visible grid but can
			// still be looked up by name. Each ID entry binds to a string equal to its own name.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "ProjectTaskId", "ProjectTaskId",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("Project GUID"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// UserId is hidden like the other IDs, while the visible User field above shows the
			// person through a dropdown converter.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "UserId", "UserId",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("User GUID"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// ClientId pairs with the visible Client dropdown in the same way UserId pairs with
			// User.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "ClientId", "ClientId",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("User GUID"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// CategoryId is the hidden value behind the visible Category dropdown.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "CategoryId", "CategoryId",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("User GUID"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// Here the name and binding string differ: the descriptor is exposed as SubprojectId
			// but bound to SubsystemId. Renaming one side does not rename the other.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "SubprojectId", "SubsystemId",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("User GUID"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// This is added whatever the user's rights and uses the same display name as the
			// visible Client rate above. When the client right is held, the list has two
			// descriptors named Client rate, and this one is non-browsable.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Client rate", "ClientRate_Property",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("Billing rate"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// Like the hidden Client rate, this is added for every user, so the list has two
			// Salary rate descriptors when the salary right is held.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Salary rate", "SalaryRate_Property",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("Billing rate"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// The visible Cost client above binds to the Tasks.CostClient column, while this
			// hidden one binds to CostClient_Property. One display name can therefore refer to two
			// different bindings in the same list.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Cost client", "CostClient_Property",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("Billing rate"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// This hidden Cost salary also differs in binding from its visible namesake:
			// CostSalary_Property here, Tasks.CostSalary above.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Cost salary", "CostSalary_Property",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("Billing rate"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
					}));

			// Date Short binds to StartShort_Property, a short date with no time, and is the last
			// fixed descriptor before the custom columns are appended.
			lDescriptors.Add(
				new RecordsetPropertyDescriptor(this, "Date Short", "StartShort_Property",
					new Attribute[] {
						new CategoryAttribute("Values"),
						new DescriptionAttribute("Short date, no time"),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)}));

			// Add custom column values
			//
			AddCustomColumnPropertyDescriptors(lDescriptors, ColumnSet.VIEW_TYPE.TIMELOG);

			// The custom columns for the TIMELOG view are appended after every fixed descriptor,
			// so they always end the returned list.
			return lDescriptors;
		}

		/// <summary>
		/// Each call builds a new list of four bindings, each with a new entity set built on this
		/// instance's GlobalVars, so callers can change the result without affecting later calls.
		/// </summary>
		public override List<RelatedEntityBinding> GetRelatedEntityBindings() {

			// Each binding pairs a foreign-key column on the time-log row with a prefix for the
			// related set's fields. The prefixes are Projects, Users, Categories and Project
			// Tasks; the last one contains a space.
			return new List<RelatedEntityBinding>() {
				new RelatedEntityBinding() { EntitySet = new ProjectSet(GlobalVars), sFkColumn = "ProjectID", sPrefix = "Projects" },
				new RelatedEntityBinding() { EntitySet = new UserSet(GlobalVars), sFkColumn = "UserID", sPrefix = "Users" },
				new RelatedEntityBinding() { EntitySet = new CategorySet(GlobalVars), sFkColumn = "CategoryID", sPrefix = "Categories" },
				new RelatedEntityBinding() { EntitySet = new ProjectTaskSet(GlobalVars), sFkColumn = "ProjectTaskID", sPrefix = "Project Tasks" }
			};
		}

		/// <summary>
		/// This static message text is for refusing a general time-log update when the user's
		/// rights do not allow it. Being static, it is shared by every TaskSet instance.
		/// </summary>
		public static string sCanLoggedInUserEditTimeLogsError = "Your user rights don't allow you to update time logs. Check with your administrator.";
		/// <summary>
		/// This static message covers the narrower case where a user may not change the dates of a
		/// time log.
		/// </summary>
		public static string sCanLoggedInUserEditTimeLogDatesError = "Your user rights don't allow you to update time log dates. Check with your administrator.";


	}
}
