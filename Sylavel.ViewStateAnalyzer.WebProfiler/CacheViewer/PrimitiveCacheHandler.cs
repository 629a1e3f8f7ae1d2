/*
 * Shows a simple cached value as a single value element holding its ToString text, which the
 * embedded Primitive.xslt then formats.
 */
using System.Xml.XPath; 
using System.Reflection; 
using System.IO; 
using System.Xml; 

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer 
{   
	public class PrimitiveCacheHandler : CacheViewerHandlerBase 
	{       
		protected override XPathDocument XsltDoc 
		{           
			get {               
				using(Stream xslt = Assembly.GetExecutingAssembly().               
					GetManifestResourceStream(               
					"Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer.Primitive.xslt"))               
					return new XPathDocument(xslt);           
			}       
		}        
		
		protected override void PrepareXml(XmlTextWriter writer, object value) 
		{           
			writer.WriteElementString("value", value.ToString());       
		}        
		
		public override string ToString() 
		{           
			// Doubled braces are literal braces, so an Int32 holding 42 is labelled "42 {Int32}";
			// when no value is set, the label is empty.
			if ((this.value != null)) {               
				return string.Format("{0} {{{1}}}", value.ToString(),                   value.GetType().Name);           
			} else {               
				return string.Empty;           
			}       
		}   
	} 
} 
