using System.Web.Mvc;
using System.Web.Routing;

namespace FenmeNex_Web
{
	/// <summary>{controller}/{action}/{id}, Home/Index by default.</summary>
	public static class RouteConfig
	{
		public static void RegisterRoutes(RouteCollection routes)
		{
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
			routes.MapRoute("GoogleOAuth", "Home/GoogleOAuthCallback", new { controller = "Home", action = "GoogleOAuthCallback" });
			routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
		}
	}
}
