/*
 * Captures a page's control tree, each control's view and control state, and the HTML each control
 * rendered, then sends these with a snapshot of the ASP.NET cache to a remote
 * ViewStateComunicator. The calls must come in order: SavePageStateToPersistenceMediumBefore
 * installs one render delegate on the page and on its containers, and
 * SavePageStateToPersistenceMediumAfter builds the tree that OnRendering looks up. The page must
 * also render through a writer from CreateHtmlTextWriter. Cache access goes through non-public
 * runtime members by reflection, with viewers chosen from a lazily built static configuration.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer;

namespace Sylavel.ViewStateAnalyzer.WebProfiler {
	/// <summary>
	/// Descrizione di riepilogo per PageAnalyzerInternal.
	/// </summary>
	public class PageAnalyzerInternal {
		private RenderMethod renderMethod;
		private ViewStateControl mainVSControl;
		private Page page;
		private Hashtable htmlTextWriters = new Hashtable();
		private Type cacheEntryType = Type.GetType("System.Web.Caching.CacheEntry");
		private static object _cacheInternal;
		private static CacheViewer.cacheViewer _cacheConfig;
		private static object _cacheConfigLock = new object();



		public PageAnalyzerInternal(Page page) {
			this.page = page;
			this.renderMethod = new RenderMethod(OnRendering);
		}

		public void SavePageStateToPersistenceMediumBefore(object viewState) {
			page.SetRenderMethodDelegate(this.renderMethod);
			AttachRenderingRecursive(page);
		}

		public void SavePageStateToPersistenceMediumAfter(object viewState) {
			this.mainVSControl = SaveViewStateControlRecursive(null, page);
		}

		/// <summary>
		/// Builds a writer of the same concrete type, so that type needs a constructor taking a
		/// TextWriter; the new writer records output in a TagOffsetStream that also passes it on to
		/// the original inner writer.
		/// </summary>
		public HtmlTextWriter CreateHtmlTextWriter(HtmlTextWriter writer) {
			TextWriter tsw = new TagOffsetStream(new StringBuilder(), writer.InnerWriter);
			Type t = writer.GetType();
			return (HtmlTextWriter)Activator.CreateInstance(t, new object[] { tsw });
		}

		/// <summary>
		/// Mirrors the control tree depth first: each ViewStateControl is made before its children,
		/// and the children are added in Controls order, so sibling positions match the live tree.
		/// </summary>
		private ViewStateControl SaveViewStateControlRecursive(ViewStateControl parent, Control control) {
			if (control == null)
				return null;

			ViewStateControl vsControl = new ViewStateControl(parent, control);
			for (int i = 0; i < control.Controls.Count; i++) {
				ViewStateControl childVs = SaveViewStateControlRecursive(vsControl, control.Controls[i]);
				vsControl.VsControls.Add(childVs);
			}
			return vsControl;
		}

		/// <summary>
		/// Only controls that have children get the delegate; a leaf renders normally, and its
		/// output is measured by the OnRendering of its parent.
		/// </summary>
		private void AttachRenderingRecursive(Control c) {
			for (int i = 0; i < c.Controls.Count; i++) {
				if (c.Controls[i].Controls.Count > 0) {
					c.Controls[i].SetRenderMethodDelegate(this.renderMethod);
					AttachRenderingRecursive(c.Controls[i]);
				}
			}
		}

		/// <summary>
		/// The cast holds only when the page renders through a writer from CreateHtmlTextWriter.
		/// </summary>
		private void OnRendering(HtmlTextWriter output, Control container) {
			TagOffsetStream toSW = (TagOffsetStream)output.InnerWriter;
			toSW.RenderControl(output, container, mainVSControl);
		}

		/// <summary>
		/// Does nothing until SavePageStateToPersistenceMediumAfter has built the tree. A
		/// SocketException, such as a failed connection, is swallowed so the page still renders.
		/// </summary>
		public void Render(HtmlTextWriter writer) {
			if (mainVSControl == null)
				return;
			try {
				ViewStateComunicator comunicator = GetComunicator();
				comunicator.OnViewStateReceived(mainVSControl, page.Request.Url.ToString());
				SendCache(comunicator);
			} catch(SocketException) {
			}
		}

		public static void SendCache() {
			GetComunicator().OnCacheReceived(GetCache());
		}

		/// <summary>
		/// Takes the first non-public one-parameter Remove found on the internal cache's base type
		/// and calls it with the key; if that call returns null, the key is also removed through
		/// the public HttpRuntime.Cache.
		/// </summary>
		public static void DeleteCacheKey(string cacheKey) {
			MethodInfo[] methods = CacheInternal.GetType().BaseType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic);

			foreach(MethodInfo mi in methods) {
				if(mi.Name == "Remove" && mi.GetParameters().Length == 1) {
					object removed = mi.Invoke(CacheInternal, new object[] {cacheKey});
					if(removed == null)
						HttpRuntime.Cache.Remove(cacheKey);
					break;
				}
			}
		}

		/// <summary>
		/// Returns a remoting proxy whose URL puts the configured protocol and host first and VsaID
		/// in the port position.
		/// </summary>
		private static ViewStateComunicator GetComunicator() {
			return (ViewStateComunicator)Activator.GetObject(typeof(ViewStateComunicator),
				string.Format("{0}://{1}:{2}/ViewStateAnalyzer/Comunicator", VSAnalyzerHandler.Settings.protocol, VSAnalyzerHandler.Settings.host, VSAnalyzerHandler.VsaID));
		}

		private void SendCache(ViewStateComunicator comunicator) {
			comunicator.OnCacheReceived(GetCache());
		}

		#region Cache

		protected static object CacheInternal {
			get {
				if(_cacheInternal == null) {
					_cacheInternal = typeof(HttpRuntime).GetProperty("CacheInternal", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
				}
				return _cacheInternal;
			}
		}

		private static System.Collections.Generic.List<CacheEntry> GetCache() {
			// For a cache named CacheMultiple, the entries of every part listed in its _caches
			// field are concatenated; any other cache is read directly.
			if ( CacheInternal.GetType().Name == "CacheMultiple" ) {
				System.Collections.Generic.List<CacheEntry> entries = new System.Collections.Generic.List<CacheEntry>();
				IEnumerable caches = (IEnumerable)CacheInternal.GetType().GetField("_caches", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CacheInternal);
				foreach ( object cache in caches ) {
					entries.AddRange(GetSingleCache(cache));
				}
				return entries;
			} else {
				return GetSingleCache(CacheInternal);
			}
		}

		private static System.Collections.Generic.List<CacheEntry> GetSingleCache(object cacheSingle) {
			// The internal dictionary is copied under the cache's own lock, which the cache holds
			// while it adds or removes entries; the copy is then read with no lock held.
			IDictionary entries = (IDictionary)cacheSingle.GetType().GetField("_entries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cacheSingle);
			DictionaryEntry[] copy;
			lock (cacheSingle.GetType().GetField("_lock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cacheSingle)) {
				copy = new DictionaryEntry[entries.Count];
				entries.CopyTo(copy, 0);
			}

			System.Collections.Generic.List<CacheEntry> list = new System.Collections.Generic.List<CacheEntry>(copy.Length);
			foreach(DictionaryEntry entry in copy) {
				CacheEntry ce = new CacheEntry();
				Type t = entry.Key.GetType();
				// For a key whose type is named CacheEntry, IsPublic and Key come from its base
				// type, while Value, State and the timestamps come from the entry itself; other
				// keys use the dictionary value and leave those fields at their defaults.
				bool isCacheEntry = t.Name == "CacheEntry";
				Type tBase = isCacheEntry ? t.BaseType : t;
				
				ce.IsPublic  = (bool)GetProperty(entry.Key, tBase, "IsPublic");
				ce.Key  = (string)GetProperty(entry.Key, tBase, "Key");
				// Cerco sulla propietà
				object value = entry.Value;
				if(isCacheEntry) {
					value = GetProperty(entry.Key, t, "Value");
					ce.State = GetProperty(entry.Key, t, "State").ToString();
					ce.UtcCreated = (DateTime)GetProperty(entry.Key, t, "UtcCreated");
					ce.UtcExpires = (DateTime)GetProperty(entry.Key, t, "UtcExpires");
					ce.UtcLastUsageUpdate = (DateTime)GetProperty(entry.Key, t, "UtcLastUsageUpdate");
				}
				
				ce.StringValue = GetStringValue(ce.Key, value);

				ce.Value = value;
				list.Add(ce);
			}

			return list;
		}

		private static string GetStringValue(string key, object obj) {
			CacheViewer.ICacheViewer val = GetHandler(key, obj);
			if ( val != null ) {
				return val.ToString();
			} else {
				return obj.ToString();
			}
		}

		/// <summary>
		/// Unlike the base viewer helper, this has no default: the property must exist on t.
		/// </summary>
		private static object GetProperty(object obj, Type t, string name) {
			PropertyInfo pi = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic);
			return pi.GetValue(obj, null);
		}

		private object GetField(object obj, Type t, string name) {
			FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
			return fi.GetValue(obj);
		}

		/// <summary>
		/// Calls the internal cache's non-public DoGet with the visibility flag, the key and the
		/// zero value of whatever enum its third parameter has, then wraps the found object in a
		/// viewer.
		/// </summary>
		public static IHttpHandler GetCacheHandler(bool isPublic, string cacheKey) {
			MethodInfo mi = CacheInternal.GetType().BaseType.GetMethod("DoGet", BindingFlags.NonPublic | BindingFlags.Instance);
			object getParam = Enum.ToObject(mi.GetParameters()[2].ParameterType, 0);
			object obj = mi.Invoke(CacheInternal, new object[] {isPublic, cacheKey, getParam});

			if(obj == null)
				throw new InvalidOperationException("Cannot find key into the cache");

			return GetHandler(cacheKey, obj);
		}

		private static CacheViewer.ICacheViewer GetHandler(string key, object value) {
			if(CacheConfig == null || CacheConfig.viewer == null)
				return null;

			int priority = 0;
			CacheViewer.ICacheViewer ret = null;

			foreach(viewerType handler in CacheConfig.viewer) {
				// The resolved type is stored on the shared config entry, so a successful lookup
				// happens only once; a name that does not resolve stays null and is tried again on
				// the next call.
				if(handler.TrueType == null)
					handler.TrueType = Type.GetType(handler.clrType, false);
				
				// Only an exact runtime type match counts, and >= lets a later entry of equal
				// priority win, so a configured viewer with priority 0 replaces a built-in one for
				// the same type.
				if(handler.TrueType == value.GetType() && handler.priority >= priority) {
					priority = handler.priority;
					try {
						ret = Activator.CreateInstance(Type.GetType(handler.typeHandler)) as CacheViewer.ICacheViewer;
					} catch(Exception ex) {
						throw new ApplicationException("Cannot instanciate " + handler.typeHandler, ex);
					}
					if(ret == null)
						throw new ApplicationException(handler.typeHandler + " does not implement ICacheViewer");
				}
			}

			// Se l'handler non esiste, cerco di usare il tipo primitivo (object, string, int, etc.)
			if(ret == null)
				ret = new PrimitiveCacheHandler();

			ret.SetValue(key, value);
			return ret;
		}

		private static CacheViewer.cacheViewer CacheConfig {
			get {
				lock(_cacheConfigLock) {
					if(_cacheConfig == null) {
						// If the section is missing, an empty configuration still gets the four
						// built-in viewers. The lock keeps other requests out until they are in.
						_cacheConfig = (CacheViewer.cacheViewer)HttpContext.GetAppConfig("cacheViewer");
						if(_cacheConfig == null)
							_cacheConfig = new CacheViewer.cacheViewer();

						// Example: a section with two viewer elements gives l = 2 and a six-slot
						// array, with the built-ins at 0 to 3 and the configured entries copied to
						// 4 and 5.
						int l = ( _cacheConfig.viewer == null ) ? 0 : _cacheConfig.viewer.Length;

						viewerType[] list = new viewerType[4 + l];
						list[0] = new viewerType();
						list[0].clrType = "System.Web.Caching.CachedRawResponse, System.Web, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
						list[0].typeHandler = typeof(CacheViewer.CachedRawResponse).AssemblyQualifiedName;
						list[1] = new viewerType();
						list[1].clrType = "System.Web.SessionState.InProcSessionState, System.Web, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
						list[1].typeHandler = typeof(CacheViewer.InProcSessionState).AssemblyQualifiedName;
						list[2] = new viewerType();
						list[2].TrueType = typeof(System.Data.DataSet);
						list[2].typeHandler = typeof(CacheViewer.DataSet).AssemblyQualifiedName;
						list[3] = new viewerType();
						list[3].clrType = "System.Web.CachedPathData, System.Web, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
						list[3].typeHandler = typeof(CacheViewer.CachedPathData).AssemblyQualifiedName;

						if ( _cacheConfig.viewer != null ) {
							_cacheConfig.viewer.CopyTo(list, 4);
						}
						_cacheConfig.viewer = list;
					}
				}
				return _cacheConfig;
			}
		}
		#endregion

	}
}
