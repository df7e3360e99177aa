// Stand-in for Microsoft.Owin's IOwinContext / IAuthenticationManager, Microsoft.Owin.Security.Cookies'
// CookieAuthenticationDefaults and Microsoft.Owin.Host.SystemWeb's HttpRequestBase.GetOwinContext():
// the members FenmeNex_Web calls. The signed-in claims identities are kept in the ASP.NET session.
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
	public interface IOwinContext
	{
		IAuthenticationManager Authentication { get; }
	}

	class SessionOwinContext : IOwinContext
	{
		public IAuthenticationManager Authentication { get; set; }
	}
}

namespace Microsoft.Owin.Security
{
	public interface IAuthenticationManager
	{
		void SignIn(params ClaimsIdentity[] identities);
		void SignOut(params string[] authenticationTypes);
		ClaimsPrincipal User { get; }
	}

	// Keeps the signed-in identities in the session (or only for this request when there is none).
	class SessionAuthenticationManager : IAuthenticationManager
	{
		const string Key = "Owin.Identities";
		readonly HttpContextBase Context;
		List<ClaimsIdentity> RequestOnly = new List<ClaimsIdentity>();
		public SessionAuthenticationManager(HttpContextBase context) { Context = context; }
		List<ClaimsIdentity> Identities
		{
			get
			{
				if (Context == null || Context.Session == null) return RequestOnly;
				var list = Context.Session[Key] as List<ClaimsIdentity>;
				if (list == null) { list = new List<ClaimsIdentity>(); Context.Session[Key] = list; }
				return list;
			}
		}
		public void SignIn(params ClaimsIdentity[] identities)
		{
			foreach (var id in identities)
			{
				Identities.RemoveAll(x => x.AuthenticationType == id.AuthenticationType);
				Identities.Add(id);
			}
		}
		public void SignOut(params string[] authenticationTypes)
		{
			if (authenticationTypes == null || authenticationTypes.Length == 0) Identities.Clear();
			else Identities.RemoveAll(x => authenticationTypes.Contains(x.AuthenticationType));
		}
		/// <summary>
		/// User is rebuilt from the stored identities, so SignIn shows at once. Microsoft.Owin's
		/// User is the request's principal, which SignIn leaves unchanged.
		/// </summary>
		public ClaimsPrincipal User { get { return new ClaimsPrincipal(Identities); } }
	}
}

namespace Microsoft.Owin.Security.Cookies
{
	public static class CookieAuthenticationDefaults
	{
		public const string AuthenticationType = "Cookies";
	}
}

namespace System.Web
{
	public static class HttpRequestBaseOwinExtensions
	{
		public static IOwinContext GetOwinContext(this HttpRequestBase request)
		{
			// Each call builds a new manager, so without a session a sign-in is lost along with
			// it.
			return new SessionOwinContext { Authentication = new SessionAuthenticationManager(request.RequestContext?.HttpContext) };
		}
	}
}
