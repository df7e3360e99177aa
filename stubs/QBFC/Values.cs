// Stand-in for QBFC16's field, enum and list-result types (Interop.QBFC16): the members QuickBooksFC calls,
// as plain classes. See QBSessionManager.cs.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Interop.QBFC16
{
	public enum ENConnectionType { ctUnknown, ctLocalQBD, ctLocalQBDLaunchUI }
	public enum ENOpenMode { omSingleUser, omMultiUser, omDontCare }
	public enum ENRqOnError { roeStop, roeContinue, roeRollback }
	public enum ENBillableStatus { bsBillable, bsNotBillable, bsHasBeenBilled }
	public enum ENMatchCriterion { mcStartsWith, mcContains, mcEndsWith }
	public enum ENActiveStatus { asActiveOnly, asInactiveOnly, asAll }
	public enum ENResponseType { rtHostQueryRs, rtCustomerQueryRs, rtCustomerAddRs, rtItemServiceQueryRs, rtItemServiceAddRs,
		rtEmployeeQueryRs, rtClassQueryRs, rtClassAddRs, rtPayrollItemWageQueryRs, rtAccountQueryRs, rtAccountAddRs,
		rtTimeTrackingAddRs, rtCheckAddRs }

	/// <summary>A request field: unset until SetValue.</summary>
	public class QBValue<T>
	{
		public bool IsSet;
		T value;
		public void SetValue(T v) { value = v; IsSet = true; }
		public T GetValue() { return value; }
	}

	public class IQBDateTimeType : QBValue<DateTime>
	{
		public void SetValue(DateTime v, bool asDateOnly) { SetValue(v); }
	}

	public class IQBDurationType : QBValue<TimeSpan>
	{
		public void SetValue(short hours, short minutes, short seconds, bool isNegative)
		{
			TimeSpan t = new TimeSpan(hours, minutes, seconds);
			SetValue(isNegative ? t.Negate() : t);
		}
	}

	public class IQBAmountType : QBValue<double>
	{
		public void SetAsString(string s) { SetValue(double.Parse(s, NumberStyles.Any, CultureInfo.CurrentCulture)); }
	}

	public class IQBBaseRef { public QBValue<string> FullName = new QBValue<string>(); }

	public class INameFilter { public QBValue<ENMatchCriterion> MatchCriterion = new QBValue<ENMatchCriterion>(); public QBValue<string> Name = new QBValue<string>(); }
	public class IORNameFilter { public INameFilter NameFilter = new INameFilter(); }
	public class IListFilter
	{
		public IORNameFilter ORNameFilter = new IORNameFilter();
		public QBValue<int> MaxReturned = new QBValue<int>();
		public QBValue<ENActiveStatus> ActiveStatus = new QBValue<ENActiveStatus>();
		public IQBDateTimeType FromModifiedDate = new IQBDateTimeType();
	}
	public class IORListQuery { public IListFilter ListFilter = new IListFilter(); }
	public class IORCustomerListQuery { public IBSTRList FullNameList = new IBSTRList(); public IListFilter CustomerListFilter = new IListFilter(); }
	public class IORAccountListQuery { public IListFilter AccountListFilter = new IListFilter(); }
	public class IORListQueryWithOwnerIDAndClass { public IListFilter ListWithClassFilter = new IListFilter(); }

	/// <summary>A list of results (customers, host versions...): Count and GetAt.</summary>
	public class QBList<T> : IQBItems
	{
		internal List<T> Items = new List<T>();
		void IQBItems.Add(object item) { Items.Add((T)item); }
		public int Count { get { return Items.Count; } }
		public T GetAt(int index) { return Items[index]; }
	}

	internal interface IQBItems { void Add(object item); }

	public class IBSTRList : QBList<string> { public void Add(string value) { Items.Add(value); } }

	/// <summary>A list entry read back from the company file.</summary>
	public class IQBListRet
	{
		public QBValue<string> Name = new QBValue<string>();
		public QBValue<string> FullName = new QBValue<string>();
		public QBValue<bool> IsActive = new QBValue<bool>();
	}
	public class ICustomerRet : IQBListRet { }
	public class IItemServiceRet : IQBListRet { }
	public class IEmployeeRet : IQBListRet { }
	public class IClassRet : IQBListRet { }
	public class IPayrollItemWageRet : IQBListRet { }
	public class IAccountRet : IQBListRet { }
	public class ICustomerRetList : QBList<ICustomerRet> { }
	public class IItemServiceRetList : QBList<IItemServiceRet> { }
	public class IEmployeeRetList : QBList<IEmployeeRet> { }
	public class IClassRetList : QBList<IClassRet> { }
	public class IPayrollItemWageRetList : QBList<IPayrollItemWageRet> { }
	public class IAccountRetList : QBList<IAccountRet> { }
	public class IHostRet { public IBSTRList SupportedQBXMLVersionList = new IBSTRList(); }

	public class IResponse
	{
		public int StatusCode;
		public string StatusMessage = "Status OK";
		public string StatusSeverity = "Info";
		public object Detail;
		public QBValue<ENResponseType> Type = new QBValue<ENResponseType>();
	}
	public class IResponseList : QBList<IResponse> { }
	public class IMsgSetResponse { public IResponseList ResponseList = new IResponseList(); }
}
