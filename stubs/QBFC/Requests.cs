// Stand-in for QBFC16's request set and request types (Interop.QBFC16): the Append...Rq calls and the
// request fields QuickBooksFC sets, as plain classes. See QBSessionManager.cs.
using System.Collections.Generic;

namespace Interop.QBFC16
{
	public class IQBRequest
	{
		internal string List;       // company file element: Customer, Employee, TimeTracking...
		internal bool IsAdd;
		internal ENResponseType ResponseType;
		internal virtual IListFilter Filter { get { return null; } }
		internal virtual IBSTRList FullNameList { get { return null; } }
	}

	public class IHostQuery : IQBRequest { }

	public class ICustomerQuery : IQBRequest
	{
		public IORCustomerListQuery ORCustomerListQuery = new IORCustomerListQuery();
		internal override IListFilter Filter { get { return ORCustomerListQuery.CustomerListFilter; } }
		internal override IBSTRList FullNameList { get { return ORCustomerListQuery.FullNameList; } }
	}
	public class IItemServiceQuery : IQBRequest
	{
		public IORListQueryWithOwnerIDAndClass ORListQueryWithOwnerIDAndClass = new IORListQueryWithOwnerIDAndClass();
		internal override IListFilter Filter { get { return ORListQueryWithOwnerIDAndClass.ListWithClassFilter; } }
	}
	public class IAccountQuery : IQBRequest
	{
		public IORAccountListQuery ORAccountListQuery = new IORAccountListQuery();
		internal override IListFilter Filter { get { return ORAccountListQuery.AccountListFilter; } }
	}
	/// <summary>Employee, class and payroll wage item queries share the plain list filter.</summary>
	public class IListQuery : IQBRequest
	{
		public IORListQuery ORListQuery = new IORListQuery();
		internal override IListFilter Filter { get { return ORListQuery.ListFilter; } }
	}
	public class IEmployeeQuery : IListQuery { }
	public class IClassQuery : IListQuery { }
	public class IPayrollItemWageQuery : IListQuery { }

	public class IListAdd : IQBRequest { public QBValue<string> Name = new QBValue<string>(); public QBValue<bool> IsActive = new QBValue<bool>(); }
	public class ICustomerAdd : IListAdd { }
	public class IClassAdd : IListAdd { }
	public class IAccountAdd : IListAdd { }
	public class IORPrice { public QBValue<double> Price = new QBValue<double>(); }
	public class ISalesOrPurchase { public IQBBaseRef AccountRef = new IQBBaseRef(); public IORPrice ORPrice = new IORPrice(); public QBValue<string> Desc = new QBValue<string>(); }
	public class IORSalesPurchase { public ISalesOrPurchase SalesOrPurchase = new ISalesOrPurchase(); }
	public class IItemServiceAdd : IListAdd { public IORSalesPurchase ORSalesPurchase = new IORSalesPurchase(); }

	public class ITimeTrackingAdd : IQBRequest
	{
		public QBValue<string> Notes = new QBValue<string>();
		public IQBBaseRef EntityRef = new IQBBaseRef();
		public IQBDurationType Duration = new IQBDurationType();
		public QBValue<System.DateTime> TxnDate = new QBValue<System.DateTime>();
		public IQBBaseRef CustomerRef = new IQBBaseRef();
		public IQBBaseRef ItemServiceRef = new IQBBaseRef();
		public QBValue<ENBillableStatus> BillableStatus = new QBValue<ENBillableStatus>();
		public IQBBaseRef PayrollItemWageRef = new IQBBaseRef();
		public IQBBaseRef ClassRef = new IQBBaseRef();
	}

	public class IExpenseLineAdd
	{
		public IQBAmountType Amount = new IQBAmountType();
		public IQBBaseRef AccountRef = new IQBBaseRef();
		public IQBBaseRef CustomerRef = new IQBBaseRef();
		public QBValue<string> Memo = new QBValue<string>();
		public QBValue<ENBillableStatus> BillableStatus = new QBValue<ENBillableStatus>();
		public IQBBaseRef ClassRef = new IQBBaseRef();
	}
	public class IExpenseLineAddList : QBList<IExpenseLineAdd>
	{
		public IExpenseLineAdd Append() { IExpenseLineAdd line = new IExpenseLineAdd(); Items.Add(line); return line; }
	}
	public class ICheckAdd : IQBRequest
	{
		public QBValue<System.DateTime> TxnDate = new QBValue<System.DateTime>();
		public IQBBaseRef PayeeEntityRef = new IQBBaseRef();
		public IQBBaseRef AccountRef = new IQBBaseRef();
		public QBValue<string> Memo = new QBValue<string>();
		public QBValue<bool> IsToBePrinted = new QBValue<bool>();
		public IExpenseLineAddList ExpenseLineAddList = new IExpenseLineAddList();
	}

	public class IAttributes { public ENRqOnError OnError = ENRqOnError.roeStop; }

	public class IMsgSetRequest
	{
		internal List<IQBRequest> Requests = new List<IQBRequest>();
		public IAttributes Attributes = new IAttributes();
		T Append<T>(T rq, string list, bool isAdd, ENResponseType type) where T : IQBRequest
		{
			rq.List = list; rq.IsAdd = isAdd; rq.ResponseType = type;
			Requests.Add(rq);
			return rq;
		}
		public void ClearRequests() { Requests.Clear(); }
		public IHostQuery AppendHostQueryRq() { return Append(new IHostQuery(), "Host", false, ENResponseType.rtHostQueryRs); }
		public ICustomerQuery AppendCustomerQueryRq() { return Append(new ICustomerQuery(), "Customer", false, ENResponseType.rtCustomerQueryRs); }
		public ICustomerAdd AppendCustomerAddRq() { return Append(new ICustomerAdd(), "Customer", true, ENResponseType.rtCustomerAddRs); }
		public IItemServiceQuery AppendItemServiceQueryRq() { return Append(new IItemServiceQuery(), "ItemService", false, ENResponseType.rtItemServiceQueryRs); }
		public IItemServiceAdd AppendItemServiceAddRq() { return Append(new IItemServiceAdd(), "ItemService", true, ENResponseType.rtItemServiceAddRs); }
		public IEmployeeQuery AppendEmployeeQueryRq() { return Append(new IEmployeeQuery(), "Employee", false, ENResponseType.rtEmployeeQueryRs); }
		public IClassQuery AppendClassQueryRq() { return Append(new IClassQuery(), "Class", false, ENResponseType.rtClassQueryRs); }
		public IClassAdd AppendClassAddRq() { return Append(new IClassAdd(), "Class", true, ENResponseType.rtClassAddRs); }
		public IPayrollItemWageQuery AppendPayrollItemWageQueryRq() { return Append(new IPayrollItemWageQuery(), "PayrollItemWage", false, ENResponseType.rtPayrollItemWageQueryRs); }
		public IAccountQuery AppendAccountQueryRq() { return Append(new IAccountQuery(), "Account", false, ENResponseType.rtAccountQueryRs); }
		public IAccountAdd AppendAccountAddRq() { return Append(new IAccountAdd(), "Account", true, ENResponseType.rtAccountAddRs); }
		public ITimeTrackingAdd AppendTimeTrackingAddRq() { return Append(new ITimeTrackingAdd(), "TimeTracking", true, ENResponseType.rtTimeTrackingAddRs); }
		public ICheckAdd AppendCheckAddRq() { return Append(new ICheckAdd(), "Check", true, ENResponseType.rtCheckAddRs); }
	}
}
