// Stand-in for the .NET Framework's internal cache (HttpRuntime.CacheInternal), in the shape the
// web profiler's PageAnalyzerInternal reads by reflection: Remove and DoGet on the base type,
// _entries and its _lock on the type itself. It holds Mono's HttpRuntime.Cache; the state and dates that the
// public cache does not give stay at their defaults.
using System.Collections;
using System.Web;

namespace FrameworkInternals
{
	internal enum CacheGetOptions
	{
		None
	}

	internal abstract class CacheInternal
	{
		internal abstract void Refresh();

		internal object DoGet(bool isPublic, string key, CacheGetOptions getOptions)
		{
			return HttpRuntime.Cache.Get(key);
		}

		internal object Remove(string key)
		{
			object removed = HttpRuntime.Cache.Remove(key);
			Refresh();
			return removed;
		}
	}

	internal class CacheSingle : CacheInternal
	{
		private IDictionary _entries = new Hashtable();
		private object _lock = new object();

		/// <summary>
		/// Reads the entries again from HttpRuntime.Cache.
		/// </summary>
		internal override void Refresh()
		{
			Hashtable entries = new Hashtable();
			foreach (DictionaryEntry entry in HttpRuntime.Cache)
				entries.Add(new CacheKey((string)entry.Key), entry.Value);
			lock (_lock)
				_entries = entries;
		}
	}

	internal class CacheKey
	{
		private string _key;

		internal CacheKey(string key)
		{
			_key = key;
		}

		internal bool IsPublic
		{
			get { return true; }
		}

		internal string Key
		{
			get { return _key; }
		}
	}
}
