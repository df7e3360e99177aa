using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.MSProject
{
	#region Enumerations

	#region PjPoolOpen

	/// <summary>
	/// Shared resource-pool open modes. The Guid and TypeIdentifier must match the type library
	/// exactly so this local copy is treated as the same type as the embedded interop type.
	/// </summary>
	[Guid("DB4765B0-2C5B-11D0-8FF5-00A0C903AACF")]
	[TypeIdentifier("a7107640-94df-1068-855e-00dd01075445", "Microsoft.Office.Interop.MSProject.PjPoolOpen")]
	public enum PjPoolOpen
	{
		///<summary>
		///<para>Prompt the user.</para>
		///</summary>
		pjPromptPool = 0,

		///<summary>
		///<para>Open in read-only mode.</para>
		///</summary>
		pjPoolReadOnly = 1,

		///<summary>
		///<para>Open in read-write mode.</para>
		///</summary>
		pjPoolReadWrite = 2,

		///<summary>
		///<para>Open in read-write mode with any additional read-write sharing projects.</para>
		///</summary>
		pjPoolAndSharers = 3,

		///<summary>
		///<para>Do not open pool or sharing projects.</para>
		///</summary>
		pjDoNotOpenPool = 4,

	}

	#endregion

	#region PjSaveType

	/// <summary>
	/// Save choices. The values are passed straight to COM, so they must not be renumbered.
	/// </summary>
	[Guid("B8EBEA20-922E-11CF-982C-00AA00322803")]
	[TypeIdentifier("a7107640-94df-1068-855e-00dd01075445", "Microsoft.Office.Interop.MSProject.PjSaveType")]
	public enum PjSaveType
	{
		///<summary>
		///<para>Do not save.</para>
		///</summary>
		pjDoNotSave = 0,

		///<summary>
		///<para>Save to export file.</para>
		///</summary>
		pjSave = 1,

		///<summary>
		///<para>Prompt the user to save.</para>
		///</summary>
		pjPromptSave = 2,

	}

	#endregion

	#region PjAssignmentTimescaledData

	/// <summary>
	/// Selects which assignment field TimeScaleData returns. The numbers are the type library's
	/// field ids and are neither contiguous nor in declaration order; for example, OvertimeWork is
	/// 9 but is listed after RegularWork at 11.
	/// </summary>
	[Guid("97987800-0119-11D0-8205-00AA004428A2")]
	[TypeIdentifier("a7107640-94df-1068-855e-00dd01075445", "Microsoft.Office.Interop.MSProject.PjAssignmentTimescaledData")]
	public enum PjAssignmentTimescaledData
	{
		///<summary>
		///<para>Total work.</para>
		///</summary>
		pjAssignmentTimescaledWork = 8,

		///<summary>
		///<para>Regular work.</para>
		///</summary>
		pjAssignmentTimescaledRegularWork = 11,

		///<summary>
		///<para>Overtime work.</para>
		///</summary>
		pjAssignmentTimescaledOvertimeWork = 9,

		///<summary>
		///<para>Actual work.</para>
		///</summary>
		pjAssignmentTimescaledActualWork = 10,

		///<summary>
		///<para>Actual overtime work.</para>
		///</summary>
		pjAssignmentTimescaledActualOvertimeWork = 13,

		///<summary>
		///<para>Cumulative work.</para>
		///</summary>
		pjAssignmentTimescaledCumulativeWork = 15,

		///<summary>
		///<para>Baseline work.</para>
		///</summary>
		pjAssignmentTimescaledBaselineWork = 16,

		///<summary>
		///<para>Work over allocation.</para>
		///</summary>
		pjAssignmentTimescaledOverallocation = 17,

		///<summary>
		///<para>Percentage allocated.</para>
		///</summary>
		pjAssignmentTimescaledPercentAllocation = 18,

		///<summary>
		///<para>Peak units.</para>
		///</summary>
		pjAssignmentTimescaledPeakUnits = 19,

		///<summary>
		///<para>Total cost.</para>
		///</summary>
		pjAssignmentTimescaledCost = 26,

		///<summary>
		///<para>Actual cost.</para>
		///</summary>
		pjAssignmentTimescaledActualCost = 28,

		///<summary>
		///<para>Baseline cost.</para>
		///</summary>
		pjAssignmentTimescaledBaselineCost = 32,

		///<summary>
		///<para>Cumulative cost.</para>
		///</summary>
		pjAssignmentTimescaledCumulativeCost = 33,

		///<summary>
		///<para>Budgeted cost of work schedule (BCWS).</para>
		///</summary>
		pjAssignmentTimescaledBCWS = 34,

		///<summary>
		///<para>Budgeted cost of work performed (BCWP).</para>
		///</summary>
		pjAssignmentTimescaledBCWP = 35,

		///<summary>
		///<para>Actual cost to date (ACWP).</para>
		///</summary>
		pjAssignmentTimescaledACWP = 36,

		///<summary>
		///<para>Schedule variance.</para>
		///</summary>
		pjAssignmentTimescaledSV = 37,

		///<summary>
		///<para>Cost Variance.</para>
		///</summary>
		pjAssignmentTimescaledCV = 247,

		///<summary>
		///<para>Baseline 1 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline1Work = 289,

		///<summary>
		///<para>Baseline 1 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline1Cost = 290,

		///<summary>
		///<para>Baseline 2 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline2Work = 298,

		///<summary>
		///<para>Baseline 2 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline2Cost = 299,

		///<summary>
		///<para>Baseline 3 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline3Work = 307,

		///<summary>
		///<para>Baseline 3 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline3Cost = 308,

		///<summary>
		///<para>Baseline 4 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline4Work = 316,

		///<summary>
		///<para>Baseline 4 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline4Cost = 317,

		///<summary>
		///<para>Baseline 5 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline5Work = 325,

		///<summary>
		///<para>Baseline 5 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline5Cost = 326,

		///<summary>
		///<para>Baseline 6 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline6Work = 334,

		///<summary>
		///<para>Baseline 6 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline6Cost = 335,

		///<summary>
		///<para>Baseline 7 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline7Work = 343,

		///<summary>
		///<para>Baseline 7 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline7Cost = 344,

		///<summary>
		///<para>Baseline 8 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline8Work = 352,

		///<summary>
		///<para>Baseline 8 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline8Cost = 353,

		///<summary>
		///<para>Baseline 9 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline9Work = 361,

		///<summary>
		///<para>Baseline 9 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline9Cost = 362,

		///<summary>
		///<para>Baseline 10 Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline10Work = 370,

		///<summary>
		///<para>Baseline 10 Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline10Cost = 371,

		///<summary>
		///<para>Protected Actual Work.</para>
		///</summary>
		pjAssignmentTimescaledActualWorkProtected = 630,

		///<summary>
		///<para>Protected Actual Overtime Work.</para>
		///</summary>
		pjAssignmentTimescaledActualOvertimeWorkProtected = 631,

		///<summary>
		///<para>Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBudgetWork = 669,

		///<summary>
		///<para>Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBudgetCost = 670,

		///<summary>
		///<para>Baseline Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaselineBudgetWork = 673,

		///<summary>
		///<para>Baseline Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaselineBudgetCost = 674,

		///<summary>
		///<para>Baseline 1 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline1BudgetWork = 677,

		///<summary>
		///<para>Baseline 1 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline1BudgetCost = 678,

		///<summary>
		///<para>Baseline 2 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline2BudgetWork = 681,

		///<summary>
		///<para>Baseline 2 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline2BudgetCost = 682,

		///<summary>
		///<para>Baseline 3 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline3BudgetWork = 685,

		///<summary>
		///<para>Baseline 3 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline3BudgetCost = 686,

		///<summary>
		///<para>Baseline 4 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline4BudgetWork = 689,

		///<summary>
		///<para>Baseline 4 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline4BudgetCost = 690,

		///<summary>
		///<para>Baseline 5 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline5BudgetWork = 693,

		///<summary>
		///<para>Baseline 5 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline5BudgetCost = 694,

		///<summary>
		///<para>Baseline 6 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline6BudgetWork = 697,

		///<summary>
		///<para>Baseline 6 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline6BudgetCost = 698,

		///<summary>
		///<para>Baseline 7 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline7BudgetWork = 701,

		///<summary>
		///<para>Baseline 7 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline7BudgetCost = 702,

		///<summary>
		///<para>Baseline 8 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline8BudgetWork = 705,

		///<summary>
		///<para>Baseline 8 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline8BudgetCost = 706,

		///<summary>
		///<para>Baseline 9 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline9BudgetWork = 709,

		///<summary>
		///<para>Baseline 9 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline9BudgetCost = 710,

		///<summary>
		///<para>Baseline 10 Budget Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline10BudgetWork = 713,

		///<summary>
		///<para>Baseline 10 Budget Cost.</para>
		///</summary>
		pjAssignmentTimescaledBaseline10BudgetCost = 714,

		///<summary>
		///<para>Cumulative Actual Work.</para>
		///</summary>
		pjAssignmentTimescaledCumulativeActualWork = 727,

		///<summary>
		///<para>Remaining Cumulative Actual Work.</para>
		///</summary>
		pjAssignmentTimescaledRemainingCumulativeActualWork = 728,

		///<summary>
		///<para>Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledRemainingCumulativeWork = 729,

		///<summary>
		///<para>Baseline Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaselineRemainingCumulativeWork = 730,

		///<summary>
		///<para>Baseline 1 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline1RemainingCumulativeWork = 731,

		///<summary>
		///<para>Baseline 2 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline2RemainingCumulativeWork = 732,

		///<summary>
		///<para>Baseline 3 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline3RemainingCumulativeWork = 733,

		///<summary>
		///<para>Baseline 4 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline4RemainingCumulativeWork = 734,

		///<summary>
		///<para>Baseline 5 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline5RemainingCumulativeWork = 735,

		///<summary>
		///<para>Baseline 6 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline6RemainingCumulativeWork = 736,

		///<summary>
		///<para>Baseline 7 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline7RemainingCumulativeWork = 737,

		///<summary>
		///<para>Baseline 8 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline8RemainingCumulativeWork = 738,

		///<summary>
		///<para>Baseline 9 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline9RemainingCumulativeWork = 739,

		///<summary>
		///<para>Baseline 10 Remaining Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline10RemainingCumulativeWork = 740,

		///<summary>
		///<para>Baseline Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaselineCumulativeWork = 752,

		///<summary>
		///<para>Baseline 1 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline1CumulativeWork = 753,

		///<summary>
		///<para>Baseline 2 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline2CumulativeWork = 754,

		///<summary>
		///<para>Baseline 3 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline3CumulativeWork = 755,

		///<summary>
		///<para>Baseline 4 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline4CumulativeWork = 756,

		///<summary>
		///<para>Baseline 5 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline5CumulativeWork = 757,

		///<summary>
		///<para>Baseline 6 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline6CumulativeWork = 758,

		///<summary>
		///<para>Baseline 7 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline7CumulativeWork = 759,

		///<summary>
		///<para>Baseline 8 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline8CumulativeWork = 760,

		///<summary>
		///<para>Baseline 9 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline9CumulativeWork = 761,

		///<summary>
		///<para>Baseline 10 Cumulative Work.</para>
		///</summary>
		pjAssignmentTimescaledBaseline10CumulativeWork = 762,

	}

	#endregion

	#region PjFileFormat

	/// <summary>
	/// File formats. The values have gaps, such as 1, 2 and 6 to 10, which are not declared here,
	/// so they must not be filled in or renumbered.
	/// </summary>
	[Guid("708BF2E0-9222-11CF-982C-00AA00322803")]
	[TypeIdentifier("a7107640-94df-1068-855e-00dd01075445", "Microsoft.Office.Interop.MSProject.PjFileFormat")]
	public enum PjFileFormat
	{
		///<summary>
		///<para>.mpp file format.</para>
		///</summary>
		pjMPP = 0,

		///<summary>
		///<para>.txt file format.</para>
		///</summary>
		pjTXT = 3,

		///<summary>
		///<para>.csv file format.</para>
		///</summary>
		pjCSV = 4,

		///<summary>
		///<para>.xls file format.</para>
		///</summary>
		pjXLS = 5,

		///<summary>
		///<para>.mpt file format.</para>
		///</summary>
		pjMPT = 11,

		///<summary>
		///<para>.xlsx file format.</para>
		///</summary>
		pjXLSX = 20,

		///<summary>
		///<para>.xlsb file format.</para>
		///</summary>
		pjXLSB = 21,

		///<summary>
		///<para>MPP 9-file format.</para>
		///</summary>
		pjMPP9 = 22,

		///<summary>
		///<para>MPP 12-file format.</para>
		///</summary>
		pjMPP12 = 23,

	}

	#endregion

	#region PjResourceTypes

	/// <summary>
	/// Values for Resource.Type. Zero is a work resource, so a default enum value means Work.
	/// </summary>
	[Guid("0228AF86-6E03-11D2-820F-00C04FB6F3DB")]
	[TypeIdentifier("a7107640-94df-1068-855e-00dd01075445", "Microsoft.Office.Interop.MSProject.PjResourceTypes")]
	public enum PjResourceTypes
	{
		///<summary>
		///<para>Work resource.</para>
		///</summary>
		pjResourceTypeWork = 0,

		///<summary>
		///<para>Material resource.</para>
		///</summary>
		pjResourceTypeMaterial = 1,

		///<summary>
		///<para>Cost resource.</para>
		///</summary>
		pjResourceTypeCost = 2,

	}

	#endregion

	#region PjTaskLinkType

	/// <summary>
	/// Dependency types for task links. Finish-to-Finish is 0, not Finish-to-Start, so a default
	/// value is not the usual link type.
	/// </summary>
	[Guid("4F795040-9231-11CF-982C-00AA00322803")]
	[TypeIdentifier("a7107640-94df-1068-855e-00dd01075445", "Microsoft.Office.Interop.MSProject.PjTaskLinkType")]
	public enum PjTaskLinkType
	{
		///<summary>
		///<para>Finish-to-Finish.</para>
		///</summary>
		pjFinishToFinish = 0,

		///<summary>
		///<para>Finish-to-Start.</para>
		///</summary>
		pjFinishToStart = 1,

		///<summary>
		///<para>Start-to-Finish.</para>
		///</summary>
		pjStartToFinish = 2,

		///<summary>
		///<para>Start-to-Start.</para>
		///</summary>
		pjStartToStart = 3,

	}

	#endregion

	#region PjTimescaleUnit

	/// <summary>
	/// Interval for timescaled data. 255 stands apart from the 0 to 8 sequence and means no valid
	/// unit.
	/// </summary>
	[Guid("39A7D7B0-923C-11CF-982C-001100322803")]
	[TypeIdentifier("a7107640-94df-1068-855e-00dd01075445", "Microsoft.Office.Interop.MSProject.PjTimescaleUnit")]
	public enum PjTimescaleUnit
	{
		///<summary>
		///<para>Years.</para>
		///</summary>
		pjTimescaleYears = 0,

		///<summary>
		///<para>Quarters.</para>
		///</summary>
		pjTimescaleQuarters = 1,

		///<summary>
		///<para>Months.</para>
		///</summary>
		pjTimescaleMonths = 2,

		///<summary>
		///<para>Weeks.</para>
		///</summary>
		pjTimescaleWeeks = 3,

		///<summary>
		///<para>Days.</para>
		///</summary>
		pjTimescaleDays = 4,

		///<summary>
		///<para>Hours.</para>
		///</summary>
		pjTimescaleHours = 5,

		///<summary>
		///<para>Minutes.</para>
		///</summary>
		pjTimescaleMinutes = 6,

		///<summary>
		///<para>Thirds of months.</para>
		///</summary>
		pjTimescaleThirdsOfMonths = 7,

		///<summary>
		///<para>Halves of years.</para>
		///</summary>
		pjTimescaleHalfYears = 8,

		///<summary>
		///<para>No valid scale unit, hides the tier.</para>
		///</summary>
		pjTimescaleNone = 255,

	}

	#endregion

	#endregion Enumerations

	#region Interfaces

	#region Collections

	#region Assignments

	/// <summary>
	/// Assignments collection. The DefaultMember attribute names Item, but no Item member is
	/// declared on this interface.
	/// </summary>
	[ComImport]
	[Guid("000C0C46-0000-0000-C000-000000000046")]
	[DefaultMember("Item")]
	[TypeIdentifier]
	public interface Assignments : IEnumerable
	{
		#region System.Collections.IEnumerable Members
		///<summary>
		///<para>Allow iteration with function not an exposed property.</para>
		///</summary>
		/// <returns>
		/// A <see cref="System.Collections.IEnumerator"/> where each element is a <see cref="Microsoft.Office.Interop.MSProject.Assignment"/> object.
		/// </returns>
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[DispId(-4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new IEnumerator GetEnumerator();
		#endregion

		#region Methods
		///<summary>
		///<para>Adds a new Assignment to the Task and Resource Assignments collections.</para>
		///</summary>
		/// <param name="TaskID">
		/// <para>[in][optional] Task UniqueID for Assignment to add.</para>
		/// </param>
		/// <param name="ResourceID">
		/// <para>[in][optional] Resource UniqueID for Assignment to add.</para>
		/// </param>
		/// <param name="Units">
		/// <para>[in][optional] Units value for Assignment to add.</para>
		/// </param>
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(65526)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		Assignment Add([In, Optional][MarshalAs(UnmanagedType.Struct)] object TaskID, [In, Optional][MarshalAs(UnmanagedType.Struct)] object ResourceID, [In, Optional][MarshalAs(UnmanagedType.Struct)] object Units);
		#endregion
	}

	#endregion

	#region Projects

	/// <summary>
	/// Projects collection. It is dual-interface, and PreserveSig on Add means a failing HRESULT is
	/// not turned into an exception.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[DefaultMember("Item")]
	[Guid("00020B01-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface Projects : IEnumerable
	{
		#region Methods
		///<summary>
		///<para>Adds a new empty project file to the projects collection.</para>
		///</summary>
		/// <param name="DisplayProjectInfo">
		/// <para>[optional] True shows the project properties dialog.</para>
		/// </param>
		/// <param name="Template">
		/// <para>[optional] A template to use in the creation of the new project.</para>
		/// </param>
		/// <param name="FileNewDialog">
		/// <para>[optional] True shows the template selection dialog.</para>
		/// </param>
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(65526)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		Project Add([Optional][MarshalAs(UnmanagedType.Struct)] object DisplayProjectInfo, [Optional][MarshalAs(UnmanagedType.Struct)] object Template, [Optional][MarshalAs(UnmanagedType.Struct)] object FileNewDialog);
		#endregion
	}

	#endregion

	#region Resources

	/// <summary>
	/// Resources collection. Before accepts either a name or an ID, which is why it is passed as an
	/// object variant.
	/// </summary>
	[ComImport]
	[Guid("000C0C42-0000-0000-C000-000000000046")]
	[DefaultMember("Item")]
	[TypeIdentifier]
	public interface Resources : IEnumerable
	{
		#region System.Collections.IEnumerable Members
		///<summary>
		///<para>This function allows an application to iterate through the collection.</para>
		///</summary>
		/// <returns>
		/// A <see cref="System.Collections.IEnumerator"/> where each element is a <see cref="Microsoft.Office.Interop.MSProject.Resource"/> object.
		/// </returns>
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[DispId(-4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new IEnumerator GetEnumerator();
		#endregion

		#region Methods
		///<summary>
		///<para>Adds a new resource record to the resources collection.</para>
		///</summary>
		/// <param name="Name">
		/// <para>[in][optional] This optional parameter is the name of the new resource record.</para>
		/// </param>
		/// <param name="Before">
		/// <para>[in][optional] This optional parameter is a Name or ID number of an existing resource. It controls where the new resource is added in the Resources collection.</para>
		/// </param>
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(65526)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		Resource Add([In, Optional][MarshalAs(UnmanagedType.Struct)] object Name, [In, Optional][MarshalAs(UnmanagedType.Struct)] object Before);
		#endregion
	}

	#endregion

	#endregion Collections

	#region Objects

	#region Assignment

	/// <summary>
	/// Assignment object. DispId 0 makes UniqueID the default member, matching the DefaultMember
	/// attribute.
	/// </summary>
	[ComImport]
	[Guid("000C0C45-0000-0000-C000-000000000046")]
	[DefaultMember("UniqueID")]
	[TypeIdentifier]
	public interface Assignment
	{
		#region Properties
		///<summary>
		///<para>Returns an Integer value representing the unique ID of an assignment record.</para>
		///</summary>
		[DispId(0)]
		int UniqueID { [MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0)] get; }

		///<summary>
		///<para>[read/write] Sets/returns a Single or String value representing the number of resource units the resource is assigned to the task.</para>
		///</summary>
		[DispId(255852551)]
		object Units
		{
			// Units are read as a variant because the value can come back as either a Single or a
			// String; callers must handle both.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(255852551)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			// Units are written as a variant, so either a number or a string can be passed.
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(255852551)]
			set;
		}

		///<summary>
		///<para>[read/write] Sets/returns the cost for work being done by the assigned resource on the task.</para>
		///</summary>
		[DispId(255852570)]
		object Cost
		{
			// Cost is read as a variant, so callers must convert it before doing arithmetic.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(255852570)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			// Cost is written as a variant.
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(255852570)]
			set;
		}

		///<summary>
		///<para>Returns a TimeScaleValues object that represents scaled data for a specified timescale.</para>
		///</summary>
		/// <param name="StartDate">
		/// <para>[in] A date that specifies the beginning of the timescale range.</para>
		/// </param>
		/// <param name="EndDate">
		/// <para>[in] A date that specifies the end of the timescale range.</para>
		/// </param>
		/// <param name="Type">
		/// <para>[in][optional] A constant that specifies the assignment property for which you want to return scaled data.
		/// pjAssignmentTimescaledWork is the default.</para>
		/// </param>
		/// <param name="TimeScaleUnit">
		/// <para>[in][optional] A constant that specifies the time interval for the scaled data.
		/// pjTimescaleWeeks is the default.</para>
		/// </param>
		/// <param name="Count">
		/// <para>[in][optional] The number of consecutive intervals contained in each returned element. 1 is the default.</para>
		/// </param>
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(255852684)]
		TimeScaleValues TimeScaleData([In][MarshalAs(UnmanagedType.Struct)] object StartDate, [In][MarshalAs(UnmanagedType.Struct)] object EndDate, [In] PjAssignmentTimescaledData Type = PjAssignmentTimescaledData.pjAssignmentTimescaledWork, [In] PjTimescaleUnit TimeScaleUnit = PjTimescaleUnit.pjTimescaleWeeks, [In] int Count = 1);

		///<summary>
		///<para>Returns a Resource object that represents the resource for an Assignment object.</para>
		///</summary>
		[DispId(255853267)]
		Resource Resource { [MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(255853267)] get; }
		#endregion Properties
	}

	#endregion

	#region Resource

	/// <summary>
	/// Resource object. ID and UniqueID are different members; only UniqueID is the default member.
	/// </summary>
	[ComImport]
	[DefaultMember("UniqueID")]
	[Guid("000C0C41-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface Resource
	{
		#region Properties
		///<summary>
		///<para>Returns the ID of the resource.</para>
		///</summary>
		[DispId(205520896)]
		int ID { [MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(205520896)] get; }

		///<summary>
		///<para>[read/write] Sets/returns the name of a resource.</para>
		///</summary>
		[DispId(205520897)]
		string Name
		{
			// The name is marshalled as a BSTR.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(205520897)]
			get;
			// The name is written as a BSTR.
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(205520897)]
			set;
		}

		///<summary>
		///<para>[read/write] Sets/returns the standard (default) rate for the resource.</para>
		///</summary>
		[DispId(205520902)]
		object StandardRate
		{
			// The standard rate is read as a variant, so the caller must convert it.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(205520902)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			// The standard rate is written as a variant, so either a number or a string can be
			// passed.
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(205520902)]
			set;
		}

		///<summary>
		///<para>Returns an Integer value representing the unique ID of a resource record.</para>
		///</summary>
		[DispId(0)]
		int UniqueID { [MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0)] get; }

		///<summary>
		///<para>[read/write] Sets/returns the type of resource.</para>
		///</summary>
		[DispId(205521196)]
		PjResourceTypes Type
		{
			// Returns one of the PjResourceTypes values.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(205521196)]
			get;
			// Takes a PjResourceTypes value, which is passed as a plain integer enum.
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(205521196)]
			set;
		}

		///<summary>
		///<para>Returns the GUID of the resource.</para>
		///</summary>
		[DispId(205521624)]
		string Guid { [MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(205521624)] get; }
		#endregion
	}

	#endregion

	#endregion Objects

	#endregion Interfaces
}
