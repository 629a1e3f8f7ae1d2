/*
 * Lets a UserControl act as an Internet Explorer band through the shell COM interfaces it
 * implements. The host calls SetSite first: it stores the site and asks it for the browser, which
 * Explorer then exposes. The host then reads sizes and title through GetBandInfo and shows, hides
 * or closes the band through the docking calls; focus goes through the IInputObject members. The
 * static Register and Unregister methods add and remove the CLSID key only for types that carry
 * BandObjectAttribute.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using SHDocVw;

namespace Sylavel.ViewStateAnalyzer.BandObjectLib
{
	/// <summary>
	/// UserControl che Internet Explorer ospita come band
	/// </summary>
	public class BandObject : UserControl, IObjectWithSite, IDeskBand, IDockingWindow, IOleWindow, IInputObject
	{
		/// <summary>
		/// Flag values used by GetBandInfo on the DESKBANDINFO passed in by the host.
		/// </summary>
		private const uint DBIM_BKCOLOR = 0x40;
		private const uint DBIMF_VARIABLEHEIGHT = 0x8;
		/// <summary>
		/// Component category ids that Register writes under "Implemented Categories", chosen by
		/// the style bits.
		/// </summary>
		private const string HorizontalBarCategory = "{00021494-0000-0000-C000-000000000046}";
		private const string VerticalBarCategory = "{00021493-0000-0000-C000-000000000046}";
		/// <summary>
		/// Service id and interface id passed to QueryService in SetSite to obtain the browser.
		/// </summary>
		private static Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
		private static Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E");

		private string _title;
		private IInputObjectSite _bandObjectSite;
		private WebBrowserClass _explorer;

		/// <summary>
		/// Titolo mostrato da IE sopra la band
		/// </summary>
		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		/// <summary>
		/// Il sito che ospita la band
		/// </summary>
		public IInputObjectSite BandObjectSite
		{
			get { return _bandObjectSite; }
		}

		/// <summary>
		/// Il browser che ospita la band
		/// </summary>
		public WebBrowserClass Explorer
		{
			get { return _explorer; }
		}

		#region IObjectWithSite
		public virtual void SetSite(object pUnkSite)
		{
			// A site that does not implement IInputObjectSite, null included, yields null here and
			// also leaves the browser cleared, so a detach call drops both references.
			_bandObjectSite = pUnkSite as IInputObjectSite;
			_explorer = null;
			if (_bandObjectSite != null)
			{
				object browser;
				((_IServiceProvider)pUnkSite).QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowser2, out browser);
				// Stays null when the service result is not a WebBrowserClass.
				_explorer = browser as WebBrowserClass;
			}
		}

		public void GetSite(ref Guid riid, out object ppvSite)
		{
			ppvSite = _bandObjectSite;
		}
		#endregion

		#region IDeskBand, IDockingWindow, IOleWindow
		public void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO pdbi)
		{
			pdbi.ptMinSize = new Point(MinimumSize.Width, MinimumSize.Height);
			// A value of -1 on both axes leaves the maximum size unbounded.
			pdbi.ptMaxSize = new Point(-1, -1);
			pdbi.ptIntegral = new Point(1, 1);
			pdbi.ptActual = new Point(Size.Width, Size.Height);
			pdbi.wszTitle = _title;
			// Lets the host change the band's height.
			pdbi.dwModeFlags = DBIMF_VARIABLEHEIGHT;
			// Lo sfondo resta quello dell'host
			pdbi.dwMask &= ~DBIM_BKCOLOR;
		}

		public void ShowDW(bool fShow)
		{
			if (fShow)
				Show();
			else
				Hide();
		}

		public void CloseDW(uint dwReserved)
		{
			// After CloseDW the control is disposed and cannot be shown again.
			Dispose();
		}

		public void ResizeBorderDW(IntPtr prcBorder, object punkToolbarSite, bool fReserved)
		{
		}

		public void GetWindow(out IntPtr phwnd)
		{
			// Reading Handle creates the window if it does not exist yet.
			phwnd = Handle;
		}

		public void ContextSensitiveHelp(bool fEnterMode)
		{
		}
		#endregion

		#region IInputObject
		public void UIActivateIO(int fActivate, ref MSG msg)
		{
			if (fActivate != 0)
				Focus();
		}

		public int HasFocusIO()
		{
			// Returns S_OK (0) when focus is inside the control and S_FALSE (1) otherwise.
			return ContainsFocus ? 0 : 1;
		}

		/// <summary>
		/// S_FALSE: il messaggio resta all'host
		/// </summary>
		public virtual int TranslateAcceleratorIO(ref MSG msg)
		{
			return 1;
		}
		#endregion

		#region Registrazione COM
		[ComRegisterFunction]
		public static void Register(Type t)
		{
			// With inherit set to false, the attribute must sit on the registered type itself;
			// types without it are skipped.
			object[] attributes = t.GetCustomAttributes(typeof(BandObjectAttribute), false);
			if (attributes.Length == 0)
				return;
			BandObjectAttribute band = (BandObjectAttribute)attributes[0];
			// The key is named after the type's GUID in brace format, for example CLSID\{...}.
			using (RegistryKey clsid = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + t.GUID.ToString("B")))
			{
				// The key's default value holds the band name.
				clsid.SetValue(null, band.Name);
				clsid.SetValue("HelpText", band.HelpText);
				// Each style bit is tested on its own, so a band can be registered in both
				// categories.
				if ((band.Style & BandObjectStyle.Horizontal) != 0)
					clsid.CreateSubKey(@"Implemented Categories\" + HorizontalBarCategory).Close();
				if ((band.Style & BandObjectStyle.Vertical) != 0)
					clsid.CreateSubKey(@"Implemented Categories\" + VerticalBarCategory).Close();
			}
		}

		[ComUnregisterFunction]
		public static void Unregister(Type t)
		{
			// Removes the whole CLSID subtree; the false argument means no exception is thrown
			// when the key is absent.
			if (t.IsDefined(typeof(BandObjectAttribute), false))
				Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B"), false);
		}
		#endregion
	}
}
