using System; 
using System.Collections.Generic; 

namespace Sylavel.ViewStateAnalyzer.WebProfiler 
{     
    public delegate void ViewStateReceivedEventHandler(object s, ViewStateReceivedEventArgs e); 

    public delegate void CacheReceivedEventHandler(object s, CacheReceivedEventArgs e); 

    /// <summary> 
    /// Classe che permette di inviare dei dati dal processo ASP.NET all'host: sono i dati relativi 
    /// alla pagina analizzata (cache, viewstate) 
    /// </summary> 
    public class ViewStateComunicator : MarshalByRefObject 
    { 
        /// <summary> 
        /// Evento in cui ricevo il viewstate di una pagina 
        /// </summary> 
        public event ViewStateReceivedEventHandler ViewStateReceived; 

        /// <summary> 
        /// Evento in cui ricevo la cache della pagina 
        /// </summary> 
        public event CacheReceivedEventHandler CacheReceived; 

        /// <summary> 
        /// Invia al form i dati della cache 
        /// </summary> 
        public void OnCacheReceived(List<CacheEntry> cache) 
        { 
            // With no subscribers the call does nothing.
            if (CacheReceived != null) 
            { 
                CacheReceived(this, new CacheReceivedEventArgs(cache)); 
            } 
        } 

        /// <summary> 
        /// Invia al form i dati del viewstate 
        /// </summary> 
        /// <param name="mainViewStateControl"></param> 
        public void OnViewStateReceived(ViewStateControl mainViewStateControl, 
        	string requestUrl) 
        { 
            // Invio i dati ricevuti al form 
            if (ViewStateReceived != null) 
            { 
                ViewStateReceived(this, new ViewStateReceivedEventArgs( 
                    mainViewStateControl, requestUrl)); 
            } 
        } 

        /// <summary>
        /// A null lease never expires, so the remoted object stays reachable for as long as the
        /// AppDomain lives.
        /// </summary>
        public override object InitializeLifetimeService() 
        { 
            return null; 
        }
    } 
    
     /// <summary>
     /// Carries the cache snapshot. The list is stored as passed, not copied.
     /// </summary>
     public class CacheReceivedEventArgs : EventArgs 
    { 
        private List<CacheEntry> _cache; 

        public CacheReceivedEventArgs(List<CacheEntry> cache) 
        { 
            this._cache = cache; 
        } 

        public List<CacheEntry> Cache 
        { 
            get { return _cache; } 
        }     } 

     /// <summary>
     /// Carries the analyzed page's root view-state control and the URL it came from.
     /// </summary>
     public class ViewStateReceivedEventArgs : EventArgs 
    { 
        private ViewStateControl _mainViewStateControl; 

        public ViewStateReceivedEventArgs(ViewStateControl mainViewStateControl, 
            string requestUrl) 
        { 
            this._mainViewStateControl = mainViewStateControl; 
            this._requestUrl = requestUrl; 
        } 

        public ViewStateControl MainViewStateControl 
        { 
            get 
            { 
                return _mainViewStateControl; 
            } 
        }         private string _requestUrl; 

         public string RequestUrl 
         { 
             get { return _requestUrl; } 
         } 
     } 

     /// <summary>
     /// Serializable, so entries cross the remoting boundary by value.
     /// </summary>
     [Serializable()] 
     public class CacheEntry 
     { 
         public string Key; 

         /// <summary>
         /// Not serialized, so the receiving side always sees null here and must use StringValue.
         /// </summary>
         [NonSerialized()] 
         public object Value; 

         public string StringValue; 

         public string State; 

         public bool IsPublic; 

         public DateTime UtcCreated; 

         public DateTime UtcExpires; 

         public DateTime UtcLastUsageUpdate; 
     } 
 } 
