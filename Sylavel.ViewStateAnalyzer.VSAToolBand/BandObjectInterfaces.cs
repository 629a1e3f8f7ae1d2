/*
 * Declares the registration metadata (a flags enum and an attribute) and the managed forms of the
 * shell structs and COM interfaces that BandObject implements or calls. The methods of each
 * interface are listed in slot order, so IDockingWindow and IDeskBand repeat the members they
 * build on. PreserveSig members hand back their HRESULT as an int instead of turning failures into
 * exceptions.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Sylavel.ViewStateAnalyzer.BandObjectLib
{
	/// <summary>
	/// Stili di una band: ogni valore è un bit
	/// </summary>
	[Flags]
	public enum BandObjectStyle
	{
		/// <summary>
		/// Each value is a power of two so styles can be combined with |. Register looks only at
		/// Vertical and Horizontal.
		/// </summary>
		Vertical = 1,
		Horizontal = 2,
		ExplorerToolbar = 4,
		TaskbarToolBar = 8
	}

	/// <summary>
	/// Nome, stile e descrizione con cui la band viene registrata
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class BandObjectAttribute : Attribute
	{
		private string _name;
		private BandObjectStyle _style;
		private string _helpText;

		/// <summary>
		/// HelpText is not a constructor argument; it is set as a named argument in the attribute
		/// usage.
		/// </summary>
		public BandObjectAttribute(string name, BandObjectStyle style)
		{
			_name = name;
			_style = style;
		}

		public string Name
		{
			get { return _name; }
		}

		public BandObjectStyle Style
		{
			get { return _style; }
		}

		public string HelpText
		{
			get { return _helpText; }
			set { _helpText = value; }
		}
	}

	/// <summary>
	/// Sequential layout keeps the field order needed to match the native message structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MSG
	{
		public IntPtr hwnd;
		public uint message;
		public uint wParam;
		public uint lParam;
		public uint time;
		public int pt_x;
		public int pt_y;
	}

	/// <summary>
	/// Unicode marshaling together with ByValTStr turns wszTitle into an inline buffer of 256
	/// UTF-16 characters, so longer titles are cut.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DESKBANDINFO
	{
		public uint dwMask;
		public Point ptMinSize;
		public Point ptMaxSize;
		public Point ptIntegral;
		public Point ptActual;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string wszTitle;
		public uint dwModeFlags;
		public int crBkgnd;
	}

	[ComImport, Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IObjectWithSite
	{
		void SetSite([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);
		void GetSite(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvSite);
	}

	[ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleWindow
	{
		void GetWindow(out IntPtr phwnd);
		void ContextSensitiveHelp([In] bool fEnterMode);
	}

	/// <summary>
	/// Repeats the IOleWindow members first because interop interfaces declared this way do not
	/// inherit slots.
	/// </summary>
	[ComImport, Guid("012DD920-7B26-11D0-8CA9-00A0C92DBFE8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDockingWindow
	{
		void GetWindow(out IntPtr phwnd);
		void ContextSensitiveHelp([In] bool fEnterMode);
		void ShowDW([In] bool fShow);
		void CloseDW([In] uint dwReserved);
		void ResizeBorderDW(IntPtr prcBorder, [In, MarshalAs(UnmanagedType.IUnknown)] object punkToolbarSite, bool fReserved);
	}

	/// <summary>
	/// The IDockingWindow members come before GetBandInfo to keep the slot order.
	/// </summary>
	[ComImport, Guid("EB0FE172-1A3A-11D0-89B3-00A0C90A90AC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDeskBand
	{
		void GetWindow(out IntPtr phwnd);
		void ContextSensitiveHelp([In] bool fEnterMode);
		void ShowDW([In] bool fShow);
		void CloseDW([In] uint dwReserved);
		void ResizeBorderDW(IntPtr prcBorder, [In, MarshalAs(UnmanagedType.IUnknown)] object punkToolbarSite, bool fReserved);
		void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO pdbi);
	}

	[ComImport, Guid("68284FAA-6A48-11D0-8C78-00C04FD918B4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInputObject
	{
		void UIActivateIO(int fActivate, ref MSG msg);
		/// <summary>
		/// Returns 0 or 1 to the host directly.
		/// </summary>
		[PreserveSig]
		int HasFocusIO();
		[PreserveSig]
		int TranslateAcceleratorIO(ref MSG msg);
	}

	[ComImport, Guid("F1DB8392-7331-11D0-8C99-00A0C92DBFE8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInputObjectSite
	{
		[PreserveSig]
		int OnFocusChangeIS([MarshalAs(UnmanagedType.IUnknown)] object punkObj, int fSetFocus);
	}

	/// <summary>
	/// Used only through a cast in BandObject.SetSite, to fetch the browser.
	/// </summary>
	[ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface _IServiceProvider
	{
		void QueryService(ref Guid guid, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object Obj);
	}
}
