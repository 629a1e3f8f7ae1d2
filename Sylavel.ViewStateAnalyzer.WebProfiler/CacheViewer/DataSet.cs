/*
 * Renders a cached System.Data.DataSet by writing its rows as XML for the embedded DataSet.xslt.
 * The viewer lists it under the label Dataset.
 */
using System.Xml; 
using System.Xml.XPath; 
using System.Reflection; 
using System.IO; 
using System.Data; 

namespace Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer 
{   
	public class DataSet : CacheViewerHandlerBase 
	{       
		protected override XPathDocument XsltDoc 
		{           
			get {               
				using(Stream xslt = Assembly.GetExecutingAssembly().               
					GetManifestResourceStream(               
					"Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer.DataSet.xslt"))               
					return new XPathDocument(xslt);           
			}       
		}        
		
		/// <summary>
		/// The fully qualified name is needed because this class's own name, DataSet, hides
		/// System.Data.DataSet here. IgnoreSchema writes only the data and no inline XSD.
		/// </summary>
		protected override void PrepareXml(XmlTextWriter writer, object value) 
		{           
			((System.Data.DataSet) value).WriteXml(writer, XmlWriteMode.               
				IgnoreSchema);       
		}        
		
		public override string ToString() 
		{           
			return "Dataset";       
		}   
	} 
} 
