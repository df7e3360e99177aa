// Stand-in for QBFC16's QBSessionManager (Interop.QBFC16): QuickBooks Desktop, the host program, is not
// rebuilt here, so requests are answered from a company file on this machine:
// $FENMENEX_QB_COMPANY_DIR/company.xml (default ~/.fenmenex/quickbooks/company.xml), e.g.
//   <QBCompany><Customer Name="Acme" IsActive="true" TimeModified="2024-05-01T00:00:00" /><Employee Name="Ann" /></QBCompany>
// List elements: Customer, ItemService, Employee, Class, PayrollItemWage, Account; added time and cheques
// are written as TimeTracking and Check elements. With no company file, BeginSession fails as
// QuickBooks does when it cannot open one ("Could not start QuickBooks", 0x80040408).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Interop.QBFC16
{
	public class QBSessionManager
	{
		XDocument company;
		bool connected;

		public static string CompanyFilePath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("FENMENEX_QB_COMPANY_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fenmenex", "quickbooks");
				return Path.Combine(dir, "company.xml");
			}
		}

		public void OpenConnection2(string appID, string appName, ENConnectionType connType) { connected = true; }

		public void BeginSession(string qbFile, ENOpenMode openMode)
		{
			string path = string.IsNullOrEmpty(qbFile) ? CompanyFilePath : qbFile;
			if (!connected || !File.Exists(path))
				throw new COMException("Could not start QuickBooks. No company file at " + path, unchecked((int)0x80040408));
			company = XDocument.Load(path);
		}

		public void EndSession() { company = null; }
		public void CloseConnection() { connected = false; }

		public IMsgSetRequest CreateMsgSetRequest(string country, short qbXMLMajorVersion, short qbXMLMinorVersion) { return new IMsgSetRequest(); }

		public IMsgSetResponse DoRequests(IMsgSetRequest request)
		{
			if (company == null) throw new COMException("No QuickBooks session has begun.", unchecked((int)0x80040416));
			IMsgSetResponse set = new IMsgSetResponse();
			bool changed = false;
			foreach (IQBRequest rq in request.Requests)
			{
				IResponse r = new IResponse();
				r.Type.SetValue(rq.ResponseType);
				if (rq is IHostQuery)
				{
					IHostRet host = new IHostRet();
					host.SupportedQBXMLVersionList.Items.AddRange(new[] { "1.0", "2.0", "13.0", "16.0" });
					r.Detail = host;
				}
				else if (rq.IsAdd) changed |= Add(rq, r);
				else Query(rq, r);
				set.ResponseList.Items.Add(r);
				if (r.StatusCode >= 1000 && request.Attributes.OnError == ENRqOnError.roeStop) break;
			}
			if (changed) company.Save(CompanyFilePath);
			return set;
		}

		static string Attr(XElement e, string name) { XAttribute a = e.Attribute(name); return a == null ? "" : a.Value; }
		static string FullName(XElement e) { string s = Attr(e, "FullName"); return s != "" ? s : Attr(e, "Name"); }
		XElement Find(string list, string fullName)
		{
			return company.Root.Elements(list).FirstOrDefault(e => string.Equals(FullName(e), fullName, StringComparison.OrdinalIgnoreCase));
		}

		void Query(IQBRequest rq, IResponse r)
		{
			IListFilter f = rq.Filter;
			var found = company.Root.Elements(rq.List).Where(e =>
			{
				// a FullNameList query asks for these names exactly, and no filter applies
				if (rq.FullNameList != null && rq.FullNameList.Count > 0)
					return rq.FullNameList.Items.Any(n => string.Equals(FullName(e), n, StringComparison.OrdinalIgnoreCase));
				bool active = Attr(e, "IsActive") != "false";
				if (f.ActiveStatus.GetValue() == ENActiveStatus.asActiveOnly && !active) return false;
				if (f.ActiveStatus.GetValue() == ENActiveStatus.asInactiveOnly && active) return false;
				DateTime modified;
				if (f.FromModifiedDate.IsSet && (!DateTime.TryParse(Attr(e, "TimeModified"), out modified) || modified < f.FromModifiedDate.GetValue())) return false;
				if (!f.ORNameFilter.NameFilter.Name.IsSet) return true;
				string name = FullName(e), want = f.ORNameFilter.NameFilter.Name.GetValue() ?? "";
				switch (f.ORNameFilter.NameFilter.MatchCriterion.GetValue())
				{
					case ENMatchCriterion.mcStartsWith: return name.StartsWith(want, StringComparison.OrdinalIgnoreCase);
					case ENMatchCriterion.mcEndsWith: return name.EndsWith(want, StringComparison.OrdinalIgnoreCase);
					default: return name.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0;
				}
			}).ToList();
			if (f.MaxReturned.IsSet) found = found.Take(f.MaxReturned.GetValue()).ToList();
			if (found.Count == 0)
			{
				r.StatusCode = 1;
				r.StatusMessage = "A query request did not find a matching object in QuickBooks";
				return;
			}
			IQBItems list = (IQBItems)Activator.CreateInstance(typeof(IMsgSetRequest).Assembly.GetType("Interop.QBFC16.I" + rq.List + "RetList"));
			Type retType = typeof(IMsgSetRequest).Assembly.GetType("Interop.QBFC16.I" + rq.List + "Ret");
			foreach (XElement e in found)
			{
				IQBListRet ret = (IQBListRet)Activator.CreateInstance(retType);
				ret.Name.SetValue(Attr(e, "Name"));
				ret.FullName.SetValue(FullName(e));
				ret.IsActive.SetValue(Attr(e, "IsActive") != "false");
				list.Add(ret);
			}
			r.Detail = list;
		}

		bool Add(IQBRequest rq, IResponse r)
		{
			XElement e = new XElement(rq.List, new XAttribute("TimeModified", DateTime.Now.ToString("s")));
			IListAdd listAdd = rq as IListAdd;
			if (listAdd != null)
			{
				string name = listAdd.Name.GetValue();
				if (Find(rq.List, name) != null) return Fail(r, 3100, "The name \"" + name + "\" of the list element is already in use.");
				e.Add(new XAttribute("Name", name), new XAttribute("IsActive", listAdd.IsActive.IsSet ? listAdd.IsActive.GetValue() : true));
				IItemServiceAdd item = rq as IItemServiceAdd;
				if (item != null)
				{
					if (!Exists(r, "Account", item.ORSalesPurchase.SalesOrPurchase.AccountRef)) return false;
					e.Add(new XAttribute("Account", item.ORSalesPurchase.SalesOrPurchase.AccountRef.FullName.GetValue()),
						new XAttribute("Price", item.ORSalesPurchase.SalesOrPurchase.ORPrice.Price.GetValue()));
				}
			}
			ITimeTrackingAdd time = rq as ITimeTrackingAdd;
			if (time != null)
			{
				if (!Exists(r, "Employee", time.EntityRef) || !Exists(r, "Customer", time.CustomerRef) || !Exists(r, "ItemService", time.ItemServiceRef)
					|| (time.PayrollItemWageRef.FullName.IsSet && !Exists(r, "PayrollItemWage", time.PayrollItemWageRef))
					|| (time.ClassRef.FullName.IsSet && !Exists(r, "Class", time.ClassRef))) return false;
				e.Add(new XAttribute("Employee", time.EntityRef.FullName.GetValue()), new XAttribute("Customer", time.CustomerRef.FullName.GetValue()),
					new XAttribute("Item", time.ItemServiceRef.FullName.GetValue()), new XAttribute("TxnDate", time.TxnDate.GetValue().ToString("yyyy-MM-dd")),
					new XAttribute("Duration", time.Duration.GetValue()), new XAttribute("Billable", time.BillableStatus.GetValue()),
					new XAttribute("Notes", time.Notes.GetValue() ?? ""));
			}
			ICheckAdd check = rq as ICheckAdd;
			if (check != null)
			{
				if (!Exists(r, "Account", check.AccountRef)) return false;
				e.Add(new XAttribute("Account", check.AccountRef.FullName.GetValue()), new XAttribute("TxnDate", check.TxnDate.GetValue().ToString("yyyy-MM-dd")),
					new XAttribute("Memo", check.Memo.GetValue() ?? ""));
				foreach (IExpenseLineAdd line in check.ExpenseLineAddList.Items)
				{
					if (!Exists(r, "Account", line.AccountRef) || !Exists(r, "Customer", line.CustomerRef)) return false;
					e.Add(new XElement("ExpenseLine", new XAttribute("Account", line.AccountRef.FullName.GetValue()),
						new XAttribute("Customer", line.CustomerRef.FullName.GetValue()), new XAttribute("Amount", line.Amount.GetValue())));
				}
			}
			company.Root.Add(e);
			return true;
		}

		bool Exists(IResponse r, string list, IQBBaseRef reference)
		{
			if (Find(list, reference.FullName.GetValue() ?? "") != null) return true;
			return Fail(r, 3140, "There is an invalid reference to QuickBooks " + list + " \"" + reference.FullName.GetValue() + "\".");
		}

		static bool Fail(IResponse r, int code, string message)
		{
			r.StatusCode = code;
			r.StatusMessage = message;
			r.StatusSeverity = "Error";
			return false;
		}
	}
}
