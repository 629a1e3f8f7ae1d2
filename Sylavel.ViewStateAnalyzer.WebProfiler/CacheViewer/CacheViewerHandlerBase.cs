/*
 * Base for cache-entry viewers that are also HTTP handlers: SetValue stores a key and its object
 * in fields, and ProcessRequest turns them into HTML. WriteHtml writes an XML document rooted at
 * data that holds the key plus whatever the subclass's PrepareXml adds. It then applies the
 * subclass's XsltDoc stylesheet, passing the request path and the GetStyle text as parameters.
 * SetValue has to run before ProcessRequest, and IsReusable is false, so each instance serves one
 * request.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer {
	/// <summary>
	/// Implementazione delle funzionalità di base
	/// </summary>
	public abstract class CacheViewerHandlerBase : ICacheViewer, IHttpHandler {
		protected object value;
		protected string key;

		public virtual void SetValue(string key, object value) {
			this.key = key;
			this.value = value;
		}

		protected abstract XPathDocument XsltDoc {
			get;
		}

		protected abstract void PrepareXml(XmlTextWriter xml, object value);

		protected virtual void WriteHtml(TextWriter output, string style) {
			using(MemoryStream ms = new MemoryStream()) {
				HttpContext context = HttpContext.Current;
				XmlTextWriter xml = new XmlTextWriter(ms, context.Response.Output.Encoding);
				xml.WriteStartDocument();
				xml.WriteStartElement("data");
				xml.WriteElementString("key", key);
				PrepareXml(xml, value);
				xml.WriteEndElement();
				xml.WriteEndDocument();
				xml.Flush();

				// The writer filled the memory stream, so the stream is rewound to the start
				// before each of the two reads.
				ms.Position = 0;
				XmlDocument doc = new XmlDocument();
				doc.Load(ms);
				ms.Position = 0;

				XslCompiledTransform xslt = new XslCompiledTransform();
				xslt.Load(XsltDoc);

				XPathDocument data = new XPathDocument(ms);

				XsltArgumentList args = new XsltArgumentList();
				args.AddParam("path", string.Empty, context.Request.Path);
				args.AddParam("style", string.Empty, style);
				xslt.Transform(data, args, output);
			}
		}

		/// <summary>
		/// Looks only at non-public instance fields of the runtime type, and returns null when no
		/// such field exists.
		/// </summary>
		protected object GetField(object value, string name) {
			FieldInfo fi = value.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
			if (fi == null)
				return null;
			return fi.GetValue(value);
		}

		protected object GetProperty(object value, string name) {
			return GetProperty(value, name, null);
		}

		/// <summary>
		/// Returns defaultValue both when no non-public instance property has that name and when
		/// the property reads as null.
		/// </summary>
		protected object GetProperty(object value, string name, object defaultValue) {
			PropertyInfo pi = value.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic);
			if (pi == null)
				return defaultValue;
			object ret = pi.GetValue(value, null);
			if (ret == null)
				return defaultValue;
			return ret;
		}

		protected virtual string GetStyle() {
			using(StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer.style.css"))) {
				return reader.ReadToEnd();
			}
		}

		bool IHttpHandler.IsReusable {
			get { return false; }
		}

		void IHttpHandler.ProcessRequest(HttpContext context) {
			WriteHtml(context.Response.Output, GetStyle());
		}
	}
}
