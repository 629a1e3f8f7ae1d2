/*
 * Viewer for cached path data: it reads the object's non-public Path, PhysicalPath and Exists
 * properties into the XML that the embedded CachedPathData.xslt stylesheet renders.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer {
	public class CachedPathData : CacheViewerHandlerBase {
		protected override XPathDocument XsltDoc {
			get {
				using(Stream xs =Assembly.GetExecutingAssembly().GetManifestResourceStream("Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer.CachedPathData.xslt"))
					return new XPathDocument(xs);
			}
		}
		protected override void PrepareXml(XmlTextWriter writer, object value) {
			writer.WriteElementString("path", this.GetProperty(value, "Path", string.Empty).ToString());
			writer.WriteElementString("physicalPath", this.GetProperty(value, "PhysicalPath", string.Empty).ToString());
			writer.WriteElementString("exists", this.GetProperty(value, "Exists", false).ToString());
		}
		/// <summary>
		/// Gives the path followed by the runtime type name in literal braces, such as "/app
		/// {CachedPathData}", and is empty when no value was set.
		/// </summary>
		public override string ToString() {
			if(this.value != null) {
				object path = this.GetProperty(value, "Path");
				return string.Format("{0} {{{1}}}", path, value.GetType().Name);
			} else {
				return string.Empty;
			}
		}
	}
}
