/*
 * Contract for a cache viewer: an HTTP handler that is also handed the cache key and the value it
 * shows.
 */
using System.Web; 

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer 
{   
	public interface ICacheViewer : IHttpHandler 
	{       
		void SetValue(string key, object value);   
	} 
} 
