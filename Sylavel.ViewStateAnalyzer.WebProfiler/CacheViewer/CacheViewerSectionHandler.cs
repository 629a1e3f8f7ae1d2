using System.Configuration;
using System.Xml;
using System.Xml.Serialization;

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer {
	/// <summary>
	/// Reads the cacheViewer section of web.config into a cacheViewer object.
	/// </summary>
	public class CacheViewerSectionHandler : IConfigurationSectionHandler {
		public object Create(object parent, object configContext, XmlNode section) {
			return new XmlSerializer(typeof(cacheViewer)).Deserialize(new XmlNodeReader(section));
		}
	}
}
