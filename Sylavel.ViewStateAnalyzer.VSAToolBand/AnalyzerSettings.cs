/*
 * Holds the tool band's settings: whether HTML is colorized, and the listener protocol and port,
 * which default to "tcp" and 1611. Assigning ColorizeHtml notifies subscribers of
 * ColorizeHtmlChanged, and Clone returns a shallow copy.
 */
using System;
using System.Xml.Serialization;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	/// <summary>
	/// Contiene le impostazioni per il tool band
	/// </summary>
    [Serializable]
    public class AnalyzerSettings
	{
		#region Fields (5) 

		private bool _colorizeHtml;
		/// <summary>
		/// Kept out of binary serialization so that the subscribers are not serialized along with
		/// the settings.
		/// </summary>
		[NonSerialized]
		private EventHandler _colorizeHtmlChanged;
		private string _listenerProtocol = "tcp";
		private int _listenerPort = 1611;

		#endregion Fields 

		#region Constructors (1) 

		public AnalyzerSettings() {}

		#endregion Constructors 


		#region Methods (1) 

		// Public Methods (1) 

		public AnalyzerSettings Clone()
		{
			// MemberwiseClone copies the delegate field as well, so the copy starts with the same
			// ColorizeHtmlChanged subscribers as the original.
			return (AnalyzerSettings) MemberwiseClone();
		}
		#endregion Methods 
		#region Events (1) 
		
		public event EventHandler ColorizeHtmlChanged
		{
			add { _colorizeHtmlChanged += value; }
			remove { _colorizeHtmlChanged -= value; }
		}

		#endregion Events 
		#region Properties (3) 

		// Public Properties (3) 

		[XmlIgnore]
		public bool ColorizeHtml
		{
			get { return _colorizeHtml; }
			set 
			{ 
				_colorizeHtml = value; 
				// Raised on every assignment, even when the new value equals the old one.
				if (_colorizeHtmlChanged != null)
					_colorizeHtmlChanged(this, EventArgs.Empty);
			}
		}

		[XmlIgnore]
		public string ListenerProtocol
		{
			get { return _listenerProtocol; }
			set { _listenerProtocol = value; }
		}

		[XmlIgnore]
		public int ListenerPort
		{
			get { return _listenerPort; }
			set { _listenerPort = value; }
		}

		#endregion Properties 
	}
}
