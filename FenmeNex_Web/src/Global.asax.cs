using System;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace FenmeNex_Web
{
	/// <summary>The web application: routes at start; each request gets a synchronization context that keeps its HttpContext.</summary>
	public class MvcApplication : HttpApplication
	{
		protected void Application_Start()
		{
			RouteConfig.RegisterRoutes(RouteTable.Routes);
		}

		/// <summary>Mono's ASP.NET has no task-friendly synchronization context: without one an async action
		/// (Index) resumes with no HttpContext.Current, and the session and view lookup fail.</summary>
		protected void Application_BeginRequest()
		{
			SynchronizationContext.SetSynchronizationContext(new RequestSynchronizationContext(HttpContext.Current));
		}
	}

	/// <summary>Runs each continuation of one request in turn, with the request's HttpContext as HttpContext.Current.</summary>
	public class RequestSynchronizationContext : SynchronizationContext
	{
		readonly HttpContext Context;
		readonly object Gate = new object();

		public RequestSynchronizationContext(HttpContext Context) { this.Context = Context; }

		/// <summary>The request's HttpContext, also where a continuation ran inline without HttpContext.Current (Mono
		/// flows the synchronization context to the thread that completes an awaited task).</summary>
		public static HttpContext CurrentHttpContext => HttpContext.Current ?? (Current as RequestSynchronizationContext)?.Context;

		public override SynchronizationContext CreateCopy() { return this; }

		public override void Post(SendOrPostCallback d, object state) { ThreadPool.QueueUserWorkItem(_ => Send(d, state)); }

		public override void Send(SendOrPostCallback d, object state)
		{
			lock (Gate)
			{
				HttpContext Old = HttpContext.Current;
				SynchronizationContext OldSync = Current;
				try
				{
					HttpContext.Current = Context;
					SetSynchronizationContext(this);
					d(state);
				}
				finally
				{
					HttpContext.Current = Old;
					SetSynchronizationContext(OldSync);
				}
			}
		}
	}
}
