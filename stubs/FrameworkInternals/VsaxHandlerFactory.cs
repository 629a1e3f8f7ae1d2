// Stand-in for the .NET Framework's HttpApplication.MapHttpHandler with System.Web.VirtualPath.Create
// and for its internal cache, which the web profiler calls by reflection and Mono's System.Web does
// not have. Registered for *.vsax in the example site in place of VSAnalyzerHandler: it does only
// the framework's part and hands everything else to the profiler's own code.
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.UI;
using Sylavel.ViewStateAnalyzer.WebProfiler;

namespace FrameworkInternals
{
	public class VsaxHandlerFactory : IHttpHandlerFactory
	{
		private static CacheSingle cacheInternal = new CacheSingle();
		private IHttpHandlerFactory profiler = new VSAnalyzerHandler();

		static VsaxHandlerFactory()
		{
			// Mono's HttpRuntime has no CacheInternal: the profiler keeps what it read in this field.
			typeof(PageAnalyzerInternal).GetField("_cacheInternal", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, cacheInternal);
		}

		public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			cacheInternal.Refresh();
			if (!String.IsNullOrEmpty(context.Request.Headers["CACHEKEY"]))
				return profiler.GetHandler(context, requestType, url, pathTranslated);

			// Without the VSAID header this throws, as in the profiler's RegisterRemoteObject.
			string vsaID = VSAnalyzerHandler.VsaID;
			string filePath = context.Request.FilePath;
			filePath = filePath.Remove(filePath.Length - Path.GetExtension(filePath).Length);
			// The page's own handler, the work of MapHttpHandler on the path less .vsax.
			IHttpHandler baseHandler = (IHttpHandler)BuildManager.CreateInstanceFromVirtualPath(filePath, typeof(Page));
			MethodInfo getInheritedClass = typeof(VSAnalyzerHandler).GetMethod("GetInheritedClass", BindingFlags.Instance | BindingFlags.NonPublic);
			return (IHttpHandler)getInheritedClass.Invoke(profiler, new object[] { baseHandler });
		}

		public void ReleaseHandler(IHttpHandler handler)
		{
			profiler.ReleaseHandler(handler);
		}
	}
}
