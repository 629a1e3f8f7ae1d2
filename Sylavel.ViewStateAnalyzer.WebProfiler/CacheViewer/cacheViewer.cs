/*
 * XML-serialized configuration: the root holds viewer elements, and each one maps an
 * assembly-qualified clrType to a typeHandler type name with a priority.
 */
using System;
using System.Xml.Serialization;

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer {

	[XmlRoot(Namespace="http://schemas.sylavel.com/CacheViewerConfig", IsNullable=false)]
	[XmlType(Namespace="http://schemas.sylavel.com/CacheViewerConfig")]
	public class cacheViewer {
		
		[XmlElement("viewer")]
		public viewerType[] viewer;
	}

	[XmlType(Namespace="http://schemas.sylavel.com/CacheViewerConfig")]
	public class viewerType {
		
		[XmlAttribute]
		public string clrType;
		
		/// <summary>
		/// Not read from XML; it is filled in once the type name resolves.
		/// </summary>
		[XmlIgnore]
		public Type TrueType;

		[XmlAttribute]
		public string typeHandler;

		[XmlAttribute]
		public int priority;
	}
}
