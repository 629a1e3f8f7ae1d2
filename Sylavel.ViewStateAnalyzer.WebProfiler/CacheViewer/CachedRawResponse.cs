/*
 * Renders a cached page output for the cache viewer. PrepareXml writes one cachedRawResponse
 * element holding the text of every buffer found in the value's _rawResponse object. XsltDoc
 * supplies the embedded stylesheet that formats that element.
 */
using System.Xml; 
using System.Text; 
using System.Xml.XPath; 
using System.Reflection; 
using System.Collections; 
using System.Web; 
using System.IO; 

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer 
{   
	public class CachedRawResponse : CacheViewerHandlerBase 
	{       
		protected override XPathDocument XsltDoc {           
			get {               
				// Each read opens the embedded resource again and builds a new XPathDocument,
				// which loads the whole stream before the using block closes it.
				using(Stream xslt = Assembly.GetExecutingAssembly().               
					GetManifestResourceStream(               
					"Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer.CachedRawResponse.xslt"))               
					return new XPathDocument(xslt);           
			}       
		}        
		
		protected override void PrepareXml(XmlTextWriter writer, object value) 
		{           
			writer.WriteStartElement("cachedRawResponse");            
			object rawResponse = GetField(value, "_rawResponse");            
			PropertyInfo propertyInfo = rawResponse.GetType().GetProperty("Buffers",               
				BindingFlags.NonPublic | BindingFlags.Instance);            
			ArrayList buffers = (ArrayList) propertyInfo.GetValue(rawResponse, null);            
			foreach (object elementObj in buffers)            {               
				// GetBytes is an explicit interface implementation, so C# makes it a private
				// method named with the full interface name, and it can only be found with
				// NonPublic.
				MethodInfo getBytesMethod = elementObj.GetType().               
					GetMethod("System.Web.IHttpResponseElement.GetBytes",               
					BindingFlags.Instance | BindingFlags.NonPublic);               
				byte[] content = (byte[]) getBytesMethod.Invoke(elementObj,               
					null);               
				// The bytes are decoded with the encoding of the current response's writer, and
				// successive WriteString calls join all the buffers into one text run.
				string value2 = HttpContext.Current.Response.Output.               
					Encoding.GetString(content);               
				writer.WriteString(value2);           
			}           
			writer.WriteEndElement();       
		}        
		
		public override string ToString()  
		{           
			return "Page output";       
		}   
	} 
}
