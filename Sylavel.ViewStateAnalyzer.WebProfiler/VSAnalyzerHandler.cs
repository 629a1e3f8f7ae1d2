using System; 
using System.IO; 
using System.CodeDom; 
using System.Web; 
using System.Web.UI; 
using System.Reflection; 
using System.Collections; 
using System.Runtime.Remoting; 
using System.Runtime.Remoting.Channels; 
using System.Runtime.Remoting.Channels.Tcp; 
using System.Xml; 
using System.Xml.Serialization; 
using System.CodeDom.Compiler; 
using Microsoft.CSharp; 
using System.Web.Caching; 
using System.Xml.XPath; 
using System.Xml.Xsl; 
using System.ComponentModel; 

namespace Sylavel.ViewStateAnalyzer.WebProfiler 
{   
	/// <summary>
	/// Either serves a cache viewer, or maps the request to its real page handler and replaces that
	/// page with a compiled subclass.
	/// </summary>
	public class VSAnalyzerHandler : IHttpHandlerFactory 
	{       
		public const string ControlsAnalyzesNamespace =        
			"http://schemas.vsa-tools.example/ViewStateAnalyzer/ControlsAnalyzes";        
		
		private static VSASettings _settings;       
		private static XmlDocument _controlsAnalyzes;       
		private static Hashtable remoteObjects;       
		
		/// <summary>
		/// Runs once per AppDomain, so the client TCP channel is registered only once. Registering
		/// the same channel a second time would throw.
		/// </summary>
		static VSAnalyzerHandler()       
		{           
			remoteObjects = new Hashtable();           
			
			ChannelServices.RegisterChannel(new TcpChannel());       
		}        
		
		/// <summary>
		/// MapHttpHandler is a private instance member of HttpApplication. These lookups depend on
		/// the System.Web 2.0 internals named here.
		/// </summary>
		private MethodInfo mapHttpHandlerMethod =            
			typeof(HttpApplication).GetMethod("MapHttpHandler",        
			BindingFlags.Instance | BindingFlags.NonPublic);        
		private Type virtualPathType = Type.GetType(               
			"System.Web.VirtualPath, System.Web, Version=2.0.0.0," +               
			" Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");                 
		
		public static VSASettings Settings 
		{           
			get 
			{               
				// Created lazily. The values set here, such as port 1611, replace the VSASettings
				// field initializers, such as port 9000.
				if ((_settings == null)) {                   
					_settings = new VSASettings();                   
					_settings.host = "localhost";                   
					_settings.port = 1611;                   
					_settings.protocol = "tcp";               
				}               
				return _settings;           
			}       
		}        
		
		public static XmlDocument ControlsAnalyzes 
		{           
			get 
			{               
				// Loaded on first access.
				if ((VSAnalyzerHandler._controlsAnalyzes == null)) {                   
					VSAnalyzerHandler.LoadControlsAnalyzes();               
				}               
				
				return VSAnalyzerHandler._controlsAnalyzes;           
			}       
		}        
		
		IHttpHandler IHttpHandlerFactory.GetHandler(HttpContext context,           
			string requestType, string url, string path) 
		{           
			// Controllo se è una pagina degli oggetti in cache           
			string cachedPage = context.Request.Headers["CACHEKEY"];           
			
			// A request carrying a CACHEKEY header is for the cache viewer, not for a page.
			if ((!String.IsNullOrEmpty(cachedPage))) {               
				// Any non-empty DELETE header deletes the entry. Returning null means no handler
				// serves the request.
				if ((!string.IsNullOrEmpty(context.Request.Headers["DELETE"]))) {                   
					// Chiedo la cancellazione dalla cache                   
					PageAnalyzerInternal.DeleteCacheKey(cachedPage);                   
					// Invio la cache aggiornata                   
					PageAnalyzerInternal.SendCache();                    
					// Annullo la richiesta                    
					return null;               
				}               
				
				// A missing header converts to false. A value other than true or false throws
				// FormatException.
				bool isPublic =                   
					Convert.ToBoolean(context.Request.Headers["CACHEISPUBLIC"]);               
				
				return PageAnalyzerInternal.GetCacheHandler(isPublic,                   
					cachedPage);           
			} else {               
				
				// Aggiorno l'url               
				
				IHttpHandler baseHandler = null;               
				//Ricavo estensione               
				string extension =                   
					System.IO.Path.GetExtension(context.Request.Path);               
				// Both paths drop the trailing extension of the request path, e.g. "/a/b.aspx.x"
				// becomes "/a/b.aspx". With no extension, nothing is removed.
				string filePath = context.Request.FilePath;               
				filePath =                   filePath.Remove(filePath.Length - extension.Length,                       extension.Length);               
				string physicalPath = context.Request.PhysicalPath;               
				physicalPath =                   physicalPath.Remove(physicalPath.Length - extension.Length,                       extension.Length);                
				// Registro l'oggetto che faciliterà la comunicazione                
				try {                   
					// VsaID throws InvalidOperationException when the VSAID header is absent, and
					// that case becomes the HttpException below.
					RegisterRemoteObject();               
				} catch (InvalidOperationException) {                   
					// Fallito ad inviare i dati. Perchè non c'è un host su               
					//ascolto                   
					throw new HttpException("Please press the analyze button " +                       "instead of press button");               
				}                
				// Eseguo la richiesta normale                
				try {                   
					// Reflection method for calling HttpApplication::                       
					//MapHttpHandler method.                   
					object virtualPath =                        virtualPathType.InvokeMember("Create",                       BindingFlags.InvokeMethod | BindingFlags.Public |                       BindingFlags.Static, null, null,                       new object[] { filePath });                   
					// Gets the handler the application would normally use for the trimmed path.
					baseHandler =                        (IHttpHandler)mapHttpHandlerMethod.Invoke(                           context.ApplicationInstance, new object[]{                           context,                   
					    requestType,                   
					    virtualPath,                   
					    physicalPath,                   
					    false});               
				} catch (Exception ex) {                   
					// Invoke wraps failures in TargetInvocationException, so the inner exception
					// is rethrown to surface the real error.
					if ((ex.InnerException != null)) {                       
						
						throw ex.InnerException;                   
					}               
					
					throw;               
				}               
				
				return this.GetInheritedClass(baseHandler);           
			}       
		}        
		
		public static string VsaID 
		{           
			get {               
				// Throws when the request has no VSAID header or an empty one.
				lock(remoteObjects.SyncRoot) {                   
					
					string r       = System.Web.HttpContext.Current.Request.Headers["VSAID"];                   
					if ((string.IsNullOrEmpty(r))) {                       
						throw new InvalidOperationException("VSAID header missing");
					}                   
					
					return r;               
				}           
			}       
		}        
		
		/// <summary>        
		/// Registro l'oggetto remoto che servirà a comunicare con l'analizzatore.        
		/// </summary>        
		private void RegisterRemoteObject() 
		{           
			// Ricavo l'id dell'analizzatore           
			string vsaID = VsaID;           
			// Checked once without the lock and again inside it, so concurrent requests add each
			// ID only once.
			if ((!string.IsNullOrEmpty(vsaID) && !remoteObjects.Contains(vsaID))) 
			{             
				lock(remoteObjects.SyncRoot) {                  
					if ((!remoteObjects.Contains(vsaID))) {                       
						remoteObjects[vsaID] = new Object();                   
					}               
				}           
			}       
		}        
		
		/// <summary>        
		/// Ricava il gestore da cui inoltrare le richieste. In realtà creo una        
		/// nuova classe        
		/// </summary>        
		/// <param name="handler"></param>        
		/// <returns></returns>        
		private IHttpHandler GetInheritedClass(IHttpHandler handler) 
		{           
			return this.CreateInheritedClass(handler);       
		}        
		
		/// <summary>        
		/// Crea dinamicamente una nuova classe ereditata dalla classe passata.        
		/// La classe è la PageAnalyzer        
		/// </summary>        
		/// <param name="handler"></param>        
		/// <returns></returns>        
		private IHttpHandler CreateInheritedClass(IHttpHandler handler) 
		{           
			// Only Page handlers are replaced. Async pages and other handlers pass through
			// unchanged.
			if ((!(handler is Page))) {               
				// Pagine asynx o altro: nessun controllo               
				return handler;           
			}                 
			// The original handler is used only for its type, so it is disposed even when the new
			// instance is returned.
			try {               
				Type baseType = handler.GetType();           
				// Definisco la classe, che sostituisce la classe base           
				Assembly execAssembly = Assembly.GetAssembly(this.GetType());           
				// Leggo dall'assembly il codice sorgente           
				using(StreamReader reader =               
					new StreamReader(               
					execAssembly.GetManifestResourceStream(               
					"Sylavel.ViewStateAnalyzer.WebProfiler.PageAnalyzer.cs")))               {               
					string classSource = reader.ReadToEnd();               
					// Every " : System.Web.UI.Page" in the source is replaced, so PageAnalyzer
					// derives from the requested page's class.
					classSource = classSource.Replace(                   " : System.Web.UI.Page",                       string.Format(" : {0}", baseType.FullName));               
					// Each Page request compiles and loads a new in-memory assembly.
					Type newType = this.compileClass(classSource, baseType);               
					// Requires a public parameterless constructor on the compiled type.
					return Activator.CreateInstance(newType) as IHttpHandler;               
				}           
			} finally {                   
				if ((handler is IDisposable)) {                       
					(handler as IDisposable).Dispose();                   
				}               
			}       
		}        
		
		/// <summary>        
		/// Compila la classe passata        
		/// </summary>        
		/// <param name="classSource"></param>        
		/// <param name="baseType"></param>        
		/// <returns></returns>        
		private Type compileClass(string classSource, Type baseType) 
		{           
			CodeDomProvider provider = new CSharpCodeProvider();           
			ICodeCompiler compiler = provider.CreateCompiler();           
			
			// Creo i parametri del compilatore           
			CompilerParameters options = new CompilerParameters();           
			// le DLL copiate nel Runtime Codegen folder non funzionano, perchè ci               
			// sono problemi di accesso alle reference se la classe va in timeout               
			// e cerca di ricomilarsi.               
			// Aggiungo come directory temporanea una sottodirectory della cartella di compilazione                
			string tempDirectory =               
				Path.Combine(HttpRuntime.CodegenDir, "VSA");           
			if ((!Directory.Exists(tempDirectory))) {              
				Directory.CreateDirectory(tempDirectory);           
			}           
			// false means the temporary files are not kept after compilation.
			options.TempFiles = new TempFileCollection(tempDirectory, false);           
			// La compilazione è in memoria           
			options.GenerateInMemory = true;           
			// Pulls in the full reference closure of both assemblies, so the generated class
			// compiles against anything the page uses.
			this.AddTypeReference(GetType().Assembly, options);           
			this.AddTypeReference(baseType.Assembly, options);           
			
			// Aggiungo i riferimenti di tipo           
			options.ReferencedAssemblies.Add(baseType.Assembly.Location);           
			options.ReferencedAssemblies.Add(GetType().Assembly.Location);           
			// Compilo il sorgente           
			CompilerResults res = compiler.CompileAssemblyFromSource(options,                   
				classSource);           
			// Se ci sono errori, li sollevo           
			if ((res.Errors.Count > 0)) {               
				// The collection also holds warnings, so a warning alone aborts. Only the first
				// entry is reported.
				throw new ApplicationException(res.Errors[0].ToString());           
			}           
			// Restituisco il nuovo Type creato           
			return res.CompiledAssembly.GetType(               
				"Sylavel.ViewStateAnalyzer.WebProfiler.PageAnalyzer");       
		}        
		
		/// <summary>        
		/// Aggiunge ricorsivamente tutti i riferimenti degli assembly che fanno        
		/// riferimento all'assembly corrente.        
		/// </summary>        
		/// <param name="asm"></param>        
		/// <param name="options"></param>        
		private void AddTypeReference(Assembly asm,            CompilerParameters options) 
		{           
			// Se ci sono assembly di riferimento, li analizzo           
			foreach (AssemblyName assemblyName in asm.GetReferencedAssemblies()) {               
				// Paths are lowercased both for the check and when added, so an assembly reached
				// twice is added once. Adding before recursing also stops cycles.
				Assembly assembly = Assembly.Load(assemblyName);               
				// Se l'assembly non è già in lista, lo aggiungo               
				if ((!options.ReferencedAssemblies.Contains(assembly.Location.ToLower()))) {                   
					options.ReferencedAssemblies.Add(assembly.Location.ToLower());                   
					this.AddTypeReference(assembly, options);               
				}   
             }
          }
 
         /// <summary> 
         /// Carica le impostazioni dal file XML 
         /// </summary> 
         private static void LoadControlsAnalyzes() 
         { 
             // _controlsAnalyzes is assigned only after a successful load, so a failed load is
             // retried on the next access.
             XmlDocument doc = new XmlDocument(); 
             // Apro lo stream
             using (Stream stream = typeof(VSAnalyzerHandler).Assembly.GetManifestResourceStream( 
                 "Sylavel.ViewStateAnalyzer.WebProfiler.ControlsAnalyzes.xml")) 
             { 
                 // Carico il doc
                 doc.Load(stream); 
             } 
 
             VSAnalyzerHandler._controlsAnalyzes = doc;        } 
 
         /// <summary>
         /// Handlers are created per request and never pooled, so there is nothing to release.
         /// </summary>
         void IHttpHandlerFactory.ReleaseHandler(IHttpHandler handler) 
         { 
             // Niente da fare
         }
     } 
 
     /// <summary> 
     /// Classe che rappresenta le impostazioni del viewstate analyzer 
     /// </summary> 
     [XmlRoot("vsaSettings", Namespace =         "http://schemas.vsa-tools.example/ViewStateAnalyzer/VSAnalyzerSettings",         IsNullable=false)] 
     [XmlType(Namespace =         "http://schemas.vsa-tools.example/ViewStateAnalyzer/VSAnalyzerSettings")] 
     public class VSASettings 
     { 
         /// <summary>
         /// DefaultValue matches each initializer, so XmlSerializer omits attributes left at their
         /// default.
         /// </summary>
         [DefaultValue("tcp")]         [XmlAttribute] 
         public string protocol = "tcp"; 
 
         [DefaultValue("localhost")]         [XmlAttribute] 
         public string host = "localhost"; 
 
         [XmlAttribute]         [DefaultValue(9000)] 
         public int port = 9000; 

     } 
 } 
