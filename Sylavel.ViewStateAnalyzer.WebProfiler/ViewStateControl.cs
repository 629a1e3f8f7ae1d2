using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Web.UI;
using System.Xml;

namespace Sylavel.ViewStateAnalyzer.WebProfiler {
	/// <summary>
	/// A control inside the page
	/// </summary>
	[Serializable]
	public class ViewStateControl : IComparable {
		#region Private Fields
		// Id Client del Control
		private string _id, _clientId;
		// ViewState del Control
		private string _viewState;
		// ControlState del Control
		private string _controlState;
		// Tipo del Control
		private string _controlType;
		// EnableViewState
		private bool _enableViewState;
		// Se il controllo ha ID le mie infos sono sicure
		private bool _hasId;
		// Lista figli
		private ViewStateControlCollection _vsControls;
		/// <summary>
		/// Holds the ID of the nearest ancestor whose view state is disabled, found by
		/// GetControlParentWithViewStateDisabled.
		/// </summary>
		private string _idParentControlWithViewStateDisabled;
		// Cache dei MethodInfo
		private static Hashtable vsMethodInfos = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Both caches are static Hashtables shared by concurrent requests, so writes go through
		/// a synchronized wrapper; types with no such method are looked up again each time.
		/// </summary>
		private static Hashtable csMethodInfos = Hashtable.Synchronized(new Hashtable());
		// Elenco degli eventi attivi
		private EventAnalyze[] _events;
		// Dati da NON serializzare
		[NonSerialized] private Type _controlTypeLoaded;
		/// <summary>
		/// Not serialized, so a copy on the receiving side tries the type load again once.
		/// </summary>
		[NonSerialized] private bool tryToLoadObject;
		[NonSerialized] internal Control control;
		#endregion
		#region Funzioni pubbliche
		private string _html;
		private ViewStateControl _parent;
		public int HtmlStartIndex, HtmlEndIndex;
		[NonSerialized] private object _htmlElement;
		[NonSerialized] public IList DiffResults;
		/// <summary>
		/// Used only while rendering to record buffer offsets; startIndex stays -1 until the
		/// control is measured.
		/// </summary>
		[NonSerialized] internal int startIndex = -1, index = 1;

		/// <summary>
		/// Constructor for the ViewStateControl
		/// </summary>
		public ViewStateControl() {}
		
		/// <summary>
		/// Constructor for the ViewStateControl
		/// </summary>
		public ViewStateControl(ViewStateControl parent, Control control) {
			this.control = control;
			this._parent = parent;

			Type ctrlType = control.GetType();
			MethodInfo mi = this.GetControlViewStateMethod(ctrlType);
			MethodInfo mcsi = this.GetControlControlStateMethod(ctrlType);

			object vs = null;
			// SaveViewState is called only when view state is enabled; control state is collected
			// only for controls that have registered for it.
			if (control.EnableViewState)
				vs = mi.Invoke(control, null);

			object cs = null;
			if(control.Page.RequiresControlState(control))
				cs = mcsi.Invoke(control, null);

			this._id = GetControlID(control);
			this._clientId = control.ClientID;
			// One formatter serializes both states into strings so the object stays serializable
			// when sent remotely.
			ObjectStateFormatter formatter = new ObjectStateFormatter();
			if (vs != null)
				this._viewState = formatter.Serialize(vs);
			if(cs != null)
				this._controlState = formatter.Serialize(cs);
			this._controlType = ctrlType.AssemblyQualifiedName;
			this._enableViewState = control.EnableViewState;
			// The ancestor search runs only when this control has view state enabled.
			if (_enableViewState) {
				Control c = GetControlParentWithViewStateDisabled(control);
				if (c != null){
					// c.ID, not GetControlID(c), which would set this control's _hasId from the ancestor
					this._idParentControlWithViewStateDisabled = c.ID;
				}
					
			}

			GetEvents(control);
		}

		private MethodInfo GetControlViewStateMethod(Type controlType) {
			MethodInfo mi = (MethodInfo)vsMethodInfos[controlType];
			if(mi == null) {
				mi = controlType.GetMethod("SaveViewState", BindingFlags.Instance | BindingFlags.NonPublic);
				vsMethodInfos[controlType] = mi;
			}
			return mi;
		}

		private MethodInfo GetControlControlStateMethod(Type controlType) {
			MethodInfo mi = (MethodInfo)csMethodInfos[controlType];
			if(mi == null) {
				mi = controlType.GetMethod("SaveControlState", BindingFlags.Instance | BindingFlags.NonPublic);
				csMethodInfos[controlType] = mi;
			}
			return mi;
		}

		/// <summary>
		/// Converts the current control to the ViewState
		/// </summary>
		public object ToViewState() {
			if(string.IsNullOrEmpty(_viewState))
				return null;
			try {
				ObjectStateFormatter formatter = new ObjectStateFormatter();
				return formatter.Deserialize(_viewState);
			} catch (Exception )
			{
				return null;
			}
		}

		/// <summary>
		/// Converts the current control to the ControlState
		/// </summary>
		public object ToControlState() {
			if(string.IsNullOrEmpty(_controlState))
				return null;
			try
			{
				ObjectStateFormatter formatter = new ObjectStateFormatter();
				return formatter.Deserialize(_controlState);
			} catch (Exception ) {
				return null;
			}
		}

		/// <summary>
		/// Indicates if the control has ID
		/// </summary>
		public bool HasId {
			get { return _hasId; }
		}

		// Ritorna il dato dell'ID del control
		private string GetControlID(Control control) {
			// Also sets _hasId as a side effect; the ClientID read has no effect on the result.
			this._hasId = (control.ID != null);
			string id = control.ClientID;
			return control.ID;
		}

		// Scala tra i parent fin quando non trova quello che ha la propiet? a false
		private Control GetControlParentWithViewStateDisabled(Control c) {
			// Stops at the nearest ancestor with view state disabled, and returns null once the
			// root is reached.
			if (c.Parent != null && !c.Parent.EnableViewState) {
				return c.Parent;
			} else if (c.Parent != null) {
				return this.GetControlParentWithViewStateDisabled(c.Parent);
			} else {
				return null;
			}
		}

		private void GetEvents(Control c) {
			ArrayList list = new ArrayList();
			Type controlType = c.GetType();
			// Every configured control type the control matches adds its events; types that fail
			// to load are skipped.
			XmlDocument configEvents = VSAnalyzerHandler.ControlsAnalyzes;
			XmlNamespaceManager ns = new XmlNamespaceManager(configEvents.NameTable);
			ns.AddNamespace("ca", VSAnalyzerHandler.ControlsAnalyzesNamespace);

			XmlNodeList nl = configEvents.SelectNodes("/ca:controls/ca:control", ns);
			foreach(XmlElement elem in nl) {
				string sType = elem.GetAttribute("type");
				Type t = Type.GetType(sType, false);
				if (t == null)
					continue;

				if (t == controlType || (controlType.IsSubclassOf(t))) {
					XmlNodeList nl2 = elem.SelectNodes("ca:event", ns);
					foreach (XmlElement elEvent in nl2) {
						string fieldName = elEvent.GetAttribute("fieldName");
						string eventType = elEvent.GetAttribute("eventType");
						// Cerlo se è settato il campo
						System.Delegate ed = null;
						// DeclaredOnly makes the field lookup use the configured type, not the
						// control's own subclass.
						FieldInfo fi = t.GetField(fieldName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
						if (fi != null) {
							// A "Field" event keeps its delegate in the field itself. Otherwise
							// the field holds the key into the control's Events list.
							if (eventType == "Field")
								ed = fi.GetValue(c) as System.Delegate;
							else {
								object o = fi.GetValue(c);
								PropertyInfo pi = typeof(Control).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic);
								if (pi != null) {
									EventHandlerList evList = (EventHandlerList)pi.GetValue(c, null);
									ed = evList[o];
								}
							}
							// An event is added even when no handler is attached, and then it has
							// null Handlers.
							list.Add(new EventAnalyze(elEvent.GetAttribute("eventName"), ed));
						}
					}

					// The array is rebuilt after every matching type, so it ends up with all
					// events gathered so far.
					this._events = new EventAnalyze[list.Count];
					list.CopyTo(this._events);
				}
			}
		}
		/// <summary>
		/// Control ID
		/// </summary>
		public string Id {
			get { return _id; }
		}

		/// <summary>
		/// Control Client ID
		/// </summary>
		public string ClientId {
			get { return _clientId; }
			set { this._clientId = value; }
		}
		/// <summary>
		/// Indicates if a parent control have the ViewState false
		/// </summary>
		public bool HasParentControlWithViewStateDisabled {
			get { return (this._idParentControlWithViewStateDisabled != null); }
		}
		/// <summary>
		/// Id of the parent control with EnableViewState false
		/// </summary>
		public string IdParentControlWithViewStateDisabled {
			get { return _idParentControlWithViewStateDisabled; }
		}
		/// <summary>
		/// CLR Control Type
		/// </summary>
		public Type ControlTypeLoaded {
			get {
				// The type is loaded at most once; a failed load is not tried again.
				if(_controlTypeLoaded == null && !tryToLoadObject) {
					_controlTypeLoaded = Type.GetType(this.ControlType, false);
					tryToLoadObject = true;
				}
				return _controlTypeLoaded;
			}
		}

		public object HtmlElement {
			get {
				return _htmlElement;
			}
			set {
				_htmlElement = value;
			}
		}

		/// <summary>
		/// Indicates if the control as ViewState enabled
		/// </summary>
		public bool EnableViewState {
			get { return _enableViewState; }
		}
		/// <summary>
		/// Serialized ViewState
		/// </summary>
		public string ViewState {
			get { return _viewState; }
		}
		/// <summary>
		/// Serialized ControlState
		/// </summary>
		public string ControlState {
			get { return _controlState; }
		}
		/// <summary>
		/// Enumerator of the list of the control's events
		/// </summary>
		public EventAnalyze[] Events {
			get { return _events; }
		}
		/// <summary>
		/// Parent control, or null
		/// </summary>
		public ViewStateControl Parent {
			get { return _parent; }
		}
		/// <summary>
		/// Output html
		/// </summary>
		public string Html {
			get { return _html; }
			set { this._html = value; }
		}
		/// <summary>
		/// Control type
		/// </summary>
		public string ControlType {
			get { return this._controlType; }
		}
		/// <summary>
		/// Rerturn the children
		/// </summary>
		public ViewStateControlCollection VsControls {
			get {
				if(_vsControls == null)
					_vsControls = new ViewStateControlCollection();
				return _vsControls;
			}
		}
		#endregion

		#region IComparable Members

		int IComparable.CompareTo(object obj) {
			if (!(obj is ViewStateControl)) return -1;

			ViewStateControl brother = (ViewStateControl)obj;

			// Two siblings with IDs are ordered by ID. If only one has an ID, that one sorts first,
			// whichever side is compared.
			if (this.HasId && brother.HasId && brother.Id != this.Id) {
				return this.Id.CompareTo(brother.Id);
			} else if (this.HasId != brother.HasId) {
				return this.HasId ? -1 : 1;
			} else if (brother.ControlTypeLoaded != null && this.ControlTypeLoaded != null) {
				if (brother.ControlTypeLoaded.Equals(this.ControlTypeLoaded)) {
					return 0;
				} else {
					return this.ControlTypeLoaded.AssemblyQualifiedName.CompareTo(brother.ControlTypeLoaded.AssemblyQualifiedName);
				}
			} else {
				// Falls back to the type name strings when either type cannot be loaded.
				return this.ControlType.CompareTo(brother.ControlType);
			}

		}

		#endregion
	}

	/// <summary>
	/// Collection of ViewStateControl
	/// </summary>
	[Serializable]
	public class ViewStateControlCollection : CollectionBase {
		/// <summary>
		/// Return the item's in the specified index position
		/// </summary>
		public ViewStateControl this[int index] {
			get {
				return (ViewStateControl)this.List[index];
			}
		}

		/// <summary>
		/// Add a control to the collection
		/// </summary>
		public int Add(ViewStateControl vsControl) {
			return this.List.Add(vsControl);
		}
		/// <summary>
		/// Remove the item from the collection
		/// </summary>
		public void Remove(ViewStateControl vsControl) {
			this.List.Remove(vsControl);
		}
		/// <summary>
		/// Index od the control in the parent
		/// </summary>
		public int IndexOf(ViewStateControl vsControl) {
			return this.List.IndexOf(vsControl);
		}
	}

	/// <summary>
	/// Event analyzes of a component
	/// </summary>
	[Serializable]
	public class EventAnalyze {
		string _eventName;
		VSAEventHandler[] _handlers;

		public EventAnalyze(string eventName, Delegate handler) {
			this._eventName = eventName;

			// With no delegate attached, Handlers stays null instead of empty.
			if (handler == null) return;

			Delegate[] handlers =  handler.GetInvocationList();
			this._handlers = new VSAEventHandler[handlers.Length];
			for (int i = 0; i < handlers.Length; i++) {
				// Only the method name and declaring type are kept, so the data can be serialized
				// without the target objects.
				_handlers[i] = new VSAEventHandler(handlers[i].Method);
			}
		}

		public string EventName {
			get {return _eventName;}
		}

		public VSAEventHandler[] Handlers {
			get {return _handlers;}
		}
	}

	/// <summary>
	/// Information of a event analyzed
	/// </summary>
	[Serializable]
	public class VSAEventHandler {
		string _methodName;
		string _type;

		[NonSerialized] Type _typeLoaded;
		[NonSerialized] bool tryToLoadObject;

		public VSAEventHandler(MethodInfo mi) {
			_methodName = mi.Name;
			_type = mi.DeclaringType.AssemblyQualifiedName;
		}

		/// <summary>
		/// Load te delegated method
		/// </summary>
		public string MethodName {
			get {return _methodName;}
		}

		/// <summary>
		/// FullName of the handler's type
		/// </summary>
		public string Type {
			get {return _type;}
		}

		/// <summary>
		/// Load the type of the object
		/// </summary>
		public Type TypeLoaded {
			get {
				if(_typeLoaded == null && !tryToLoadObject) {
					_typeLoaded = System.Type.GetType(Type, false);
					tryToLoadObject = true;
				}
				return _typeLoaded;
			}
		}
	}
}
