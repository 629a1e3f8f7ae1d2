/*
 * Renders an in-process session as a session element whose timeout and isCookieless attributes
 * come from fields read with GetField. These are followed by one item element for each key of the
 * internal dict collection. Each item's value is fetched through the protected BaseGet method,
 * which is located by reflection.
 */
using System.Xml; 
using System.Reflection; 
using System.Collections.Specialized; 
using System.Xml.XPath; 

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer 
{   
	public class InProcSessionState : CacheViewerHandlerBase 
	{       
		protected override void PrepareXml(XmlTextWriter xml, object value) 
		{           
			// Both fields are turned into attribute text with ToString, so a timeout of 20 is
			// written as the string "20".
			string timeout = GetField(value, "timeout").ToString();           
			string isCookieless = GetField(value, "isCookieless").ToString();           
			NameObjectCollectionBase dict =               
				(NameObjectCollectionBase) GetField(value, "dict");            
			
			xml.WriteStartElement("session");           
			xml.WriteAttributeString("timeout", timeout);           
			xml.WriteAttributeString("isCookieless", isCookieless);           
			
			// NameObjectCollectionBase has BaseGet overloads taking an int and a string, so the
			// loop picks the string overload; asking GetMethod for "BaseGet" by name alone would
			// be ambiguous.
			MethodInfo[] methods = typeof(NameObjectCollectionBase).               
				GetMethods(BindingFlags.NonPublic | BindingFlags.Instance); 
			MethodInfo getMethod = null; 
			foreach (MethodInfo m in methods) { 
				if ((m.Name == "BaseGet") && 
					(m.GetParameters()[0].ParameterType == typeof(string))) { 
					getMethod = m; 
					break; 
				} 
			} 

			foreach (string key in dict.Keys) { 
				xml.WriteStartElement("item"); 
				xml.WriteAttributeString("key", key); 
				object value2 = getMethod.Invoke(dict, new object[]{key}); 
				// A key holding null still gets an item element, with a key attribute but no value
				// attribute; any other value is written as its ToString text.
				if ((value2 != null)) {
					xml.WriteAttributeString("value", value2.ToString()); 
				} 

				xml.WriteEndElement(); 
			}       
		}        
		
		protected override XPathDocument XsltDoc {           
			get {               
				using(System.IO.Stream xslt = Assembly.GetExecutingAssembly().               
					GetManifestResourceStream(               
					"Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer.InProcSessionState.xslt"))               
					return new XPathDocument(xslt);           
			}       
		}        
		
		public override string ToString() 
		{           
			return "Session";       
		}  
	} 
}
