// Stand-in for Intuit.Ipp.Data (QuickBooks Online entities: accounts, customers, vendors, employees, items,
// time activities, purchases, invoices): the members FenmeNex_Web reads and sets.
using System;

namespace Intuit.Ipp.Data
{
	public abstract class IntuitEntity
	{
		public string Id { get; set; }
		public string SyncToken { get; set; }
		/// <summary>
		/// Active starts true and MetaData starts as an empty object here; the SDK's generated
		/// classes leave a bool false and a reference null until it is set or read from the
		/// service.
		/// </summary>
		public bool Active { get; set; } = true;
		public bool ActiveSpecified { get; set; }
		public ModificationMetaData MetaData { get; set; } = new ModificationMetaData();
	}
	public class ModificationMetaData { public DateTime CreateTime { get; set; } public DateTime LastUpdatedTime { get; set; } }
	public class ReferenceType { public string name { get; set; } public string Value { get; set; } public string type { get; set; } }
	public class MemoRef { public string Value { get; set; } }
	public class EmailAddress { public string Address { get; set; } }
	public class PhysicalAddress { public string Line1 { get; set; } public string Line2 { get; set; } public string City { get; set; } public string CountrySubDivisionCode { get; set; } public string PostalCode { get; set; } public string Country { get; set; } public string Note { get; set; } }
	public class TelephoneNumber { public string FreeFormNumber { get; set; } }
	public class Account : IntuitEntity { public string Name { get; set; } public AccountTypeEnum AccountType { get; set; } public bool AccountTypeSpecified { get; set; } }
	public class Customer : IntuitEntity
	{
		public string DisplayName { get; set; }
		public string FullyQualifiedName { get; set; }
		public string ContactName { get; set; }
		public string AltContactName { get; set; }
		public PhysicalAddress BillAddr { get; set; }
		public PhysicalAddress ShipAddr { get; set; }
		public EmailAddress PrimaryEmailAddr { get; set; }
		public TelephoneNumber PrimaryPhone { get; set; }
		public TelephoneNumber AlternatePhone { get; set; }
		public ReferenceType SalesTermRef { get; set; }
		public string PrimaryTaxIdentifier { get; set; }
		public ReferenceType ParentRef { get; set; }
		public bool Job { get; set; }
		public bool JobSpecified { get; set; }
	}
	public class Vendor : IntuitEntity { public string DisplayName { get; set; } }
	public class Employee : IntuitEntity { public string DisplayName { get; set; } public string GivenName { get; set; } public string FamilyName { get; set; } }
	public class Item : IntuitEntity { public string Name { get; set; } public ItemTypeEnum Type { get; set; } public bool TypeSpecified { get; set; } public decimal UnitPrice { get; set; } public bool UnitPriceSpecified { get; set; } public ReferenceType IncomeAccountRef { get; set; } }
	/// <summary>
	/// CompanyAddr starts as an empty address rather than null, so in this stub reading its fields
	/// never meets a null address.
	/// </summary>
	public class CompanyInfo : IntuitEntity { public string CompanyName { get; set; } public PhysicalAddress CompanyAddr { get; set; } = new PhysicalAddress(); }
	public class TimeActivity : IntuitEntity
	{
		public DateTime TxnDate { get; set; }
		public bool TxnDateSpecified { get; set; }
		public DateTime StartTime { get; set; }
		public bool StartTimeSpecified { get; set; }
		public DateTime EndTime { get; set; }
		public bool EndTimeSpecified { get; set; }
		public TimeActivityTypeEnum NameOf { get; set; }
		public bool NameOfSpecified { get; set; }
		public object AnyIntuitObject { get; set; }
		public ItemChoiceType5 ItemElementName { get; set; }
		public ReferenceType CustomerRef { get; set; }
		public ReferenceType ItemRef { get; set; }
		public decimal HourlyRate { get; set; }
		public bool HourlyRateSpecified { get; set; }
		public BillableStatusEnum BillableStatus { get; set; }
		public bool BillableStatusSpecified { get; set; }
		public string Description { get; set; }
	}
	public class Purchase : IntuitEntity
	{
		public DateTime TxnDate { get; set; }
		public bool TxnDateSpecified { get; set; }
		public decimal TotalAmt { get; set; }
		public bool TotalAmtSpecified { get; set; }
		public PrintStatusEnum PrintStatus { get; set; }
		public bool PrintStatusSpecified { get; set; }
		public PaymentTypeEnum PaymentType { get; set; }
		public bool PaymentTypeSpecified { get; set; }
		public string Memo { get; set; }
		public Line[] Line { get; set; }
		public ReferenceType EntityRef { get; set; }
		public ReferenceType AccountRef { get; set; }
	}
	public class Invoice : IntuitEntity
	{
		public DateTime TxnDate { get; set; }
		public bool TxnDateSpecified { get; set; }
		public DateTime DueDate { get; set; }
		public bool DueDateSpecified { get; set; }
		public decimal TotalAmt { get; set; }
		public bool TotalAmtSpecified { get; set; }
		public PrintStatusEnum PrintStatus { get; set; }
		public bool PrintStatusSpecified { get; set; }
		public string PONumber { get; set; }
		public Line[] Line { get; set; }
		public ReferenceType CustomerRef { get; set; }
		public MemoRef CustomerMemo { get; set; }
	}
	public class Line { public string Description { get; set; } public decimal Amount { get; set; } public bool AmountSpecified { get; set; } public LineDetailTypeEnum DetailType { get; set; } public bool DetailTypeSpecified { get; set; } public object AnyIntuitObject { get; set; } }
	public class SalesItemLineDetail { public object AnyIntuitObject { get; set; } public ItemChoiceType ItemElementName { get; set; } public decimal Qty { get; set; } public bool QtySpecified { get; set; } public ReferenceType TaxCodeRef { get; set; } public DateTime ServiceDate { get; set; } public bool ServiceDateSpecified { get; set; } }
	public class AccountBasedExpenseLineDetail { public ReferenceType AccountRef { get; set; } public BillableStatusEnum BillableStatus { get; set; } public decimal TaxAmount { get; set; } public bool TaxAmountSpecified { get; set; } }
	/// <summary>
	/// These enums hold only part of the SDK's members, so a member's numeric value need not equal
	/// the SDK's; AccountTypeEnum, for one, has many more kinds there.
	/// </summary>
	public enum AccountTypeEnum { Bank, OtherExpense, Income, Expense, CreditCard, Cash }
	public enum PaymentTypeEnum { Check, CreditCard, Cash }
	public enum TimeActivityTypeEnum { Employee, Vendor, Other }
	public enum BillableStatusEnum { Billable, NotBillable, HasBeenBilled }
	public enum PrintStatusEnum { NotSet, NeedToPrint, PrintComplete }
	public enum LineDetailTypeEnum { SalesItemLineDetail, AccountBasedExpenseLineDetail }
	public enum ItemTypeEnum { Service, Inventory, NonInventory }
	public enum ItemChoiceType { UnitPrice, RatePercent, PriceLevelRef }
	public enum ItemChoiceType5 { EmployeeRef, VendorRef, OtherNameRef }
}
