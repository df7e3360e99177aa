// Stand-in for Intuit.Ipp.Core (ServiceContext), Intuit.Ipp.Security (OAuth2RequestValidator),
// Intuit.Ipp.DataService (DataService) and Intuit.Ipp.QueryFilter (QueryService): the members FenmeNex_Web
// calls. QuickBooks Online answers from a company kept on this machine: one folder a realm under
// $QBO_STANDIN_DIR (default: the temp folder's intuit-qbo/), one JSON file an entity kind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Newtonsoft.Json;

namespace Intuit.Ipp.Security
{
	public class OAuth2RequestValidator
	{
		public string AccessToken { get; private set; }
		public OAuth2RequestValidator(string accessToken) { AccessToken = accessToken; }
	}
}

namespace Intuit.Ipp.Core
{
	public enum IntuitServicesType { QBO, QBD, None }

	public class ServiceContext
	{
		public string RealmId { get; private set; }
		public IntuitServicesType ServiceType { get; private set; }
		public Intuit.Ipp.Security.OAuth2RequestValidator RequestValidator { get; private set; }
		public IppConfiguration IppConfiguration { get; } = new IppConfiguration();
		public ServiceContext(string realmId, IntuitServicesType serviceType, Intuit.Ipp.Security.OAuth2RequestValidator validator)
		{
			if (string.IsNullOrEmpty(realmId)) throw new ArgumentException("realmId is empty");
			// Any non-empty access token passes and is never checked again, even one never issued
			// or already revoked, whereas QuickBooks Online refuses such a token when a request is
			// made.
			if (validator == null || string.IsNullOrEmpty(validator.AccessToken)) throw new InvalidOperationException("Unauthorized: no access token");
			RealmId = realmId; ServiceType = serviceType; RequestValidator = validator;
		}
	}
	public class IppConfiguration
	{
		public ServiceValues MinorVersion { get; } = new ServiceValues();
		public ServiceValues BaseUrl { get; } = new ServiceValues();
	}
	public class ServiceValues { public string Qbo { get; set; } }

	// The company file of one realm on this machine.
	static class LocalCompany
	{
		static readonly object Gate = new object();
		static string Folder(ServiceContext context)
		{
			string root = Environment.GetEnvironmentVariable("QBO_STANDIN_DIR");
			if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "intuit-qbo");
			string dir = Path.Combine(root, string.Concat(context.RealmId.Split(Path.GetInvalidFileNameChars())));
			Directory.CreateDirectory(dir);
			return dir;
		}
		static string FileOf<T>(ServiceContext context) { return Path.Combine(Folder(context), typeof(T).Name + ".json"); }
		public static List<T> Load<T>(ServiceContext context)
		{
			lock (Gate)
			{
				string f = FileOf<T>(context);
				if (!File.Exists(f) && typeof(T) == typeof(CompanyInfo))
					return new List<T> { (T)(object)new CompanyInfo { Id = "1", CompanyName = "Company of realm " + context.RealmId } };
				if (!File.Exists(f)) return new List<T>();
				return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(f)) ?? new List<T>();
			}
		}
		public static T Add<T>(ServiceContext context, T entity) where T : IntuitEntity
		{
			lock (Gate)
			{
				var all = Load<T>(context);
				int next = all.Select(x => int.TryParse(x.Id, out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
				entity.Id = next.ToString();
				entity.SyncToken = "0";
				entity.MetaData = new ModificationMetaData { CreateTime = DateTime.Now, LastUpdatedTime = DateTime.Now };
				all.Add(entity);
				File.WriteAllText(FileOf<T>(context), JsonConvert.SerializeObject(all, Formatting.Indented));
				return entity;
			}
		}
	}
}

namespace Intuit.Ipp.DataService
{
	public class DataService
	{
		readonly ServiceContext Context;
		public DataService(ServiceContext context) { Context = context; }
		public T Add<T>(T entity) where T : IntuitEntity { return LocalCompany.Add(Context, entity); }
	}
}

namespace Intuit.Ipp.QueryFilter
{
	// Queried with LINQ (from m in service where ... select m) or with ExecuteIdsQuery("SELECT * FROM X ...").
	public class QueryService<T> : IEnumerable<T> where T : IntuitEntity
	{
		readonly ServiceContext Context;
		public QueryService(ServiceContext context) { Context = context; }
		/// <summary>
		/// LINQ over this class filters in memory after loading every stored row, while the SDK
		/// turns the expression into a query that the service runs.
		/// </summary>
		public IEnumerator<T> GetEnumerator() { return LocalCompany.Load<T>(Context).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		public ReadOnlyCollection<T> ExecuteIdsQuery(string query)
		{
			// The entity after FROM is ignored, and rows always come from T's file whatever the
			// query names.
			return QuerySql.Run(LocalCompany.Load<T>(Context), query).AsReadOnly();
		}
	}
}
