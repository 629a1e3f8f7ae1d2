// Stand-in for Internet Explorer's SHDocVw interop assembly: the browser object a band receives
// from its site, called members only. The Internet Explorer stand-in (stubs/ExplorerHost)
// subclasses WebBrowserClass to fetch pages and raise the events.
namespace SHDocVw
{
	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

	public class WebBrowserClass
	{
		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public virtual object Document
		{
			get { return null; }
		}

		public virtual string LocationURL
		{
			get { return null; }
		}

		public virtual void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
		}

		/// <summary>
		/// Raises BeforeNavigate2; the host navigates only when the handlers leave Cancel false.
		/// </summary>
		protected bool OnBeforeNavigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			bool cancel = false;
			if (BeforeNavigate2 != null)
				BeforeNavigate2(this, ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers, ref cancel);
			return !cancel;
		}

		protected void OnDocumentComplete(object URL)
		{
			if (DocumentComplete != null)
				DocumentComplete(this, ref URL);
		}
	}
}
