/*
 * Declares a tree-navigation contract plus COM interop for IPersistStreamInit and IStream.
 * HtmlSource.GetHtml casts the page document to IPersistStreamInit and calls Save with a ComStream
 * wrapping a MemoryStream. It then rewinds that stream and reads the page HTML back as text.
 */
using System;
using System.Runtime.InteropServices;
using mshtml;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	/// <summary>
	/// Interfaccia per navigazione interna
	/// </summary>
	public interface INavigable
	{
		void ExpandSelectedNode();
		void CollapseSelectedNode();
		void SetDocument(IHTMLDocument2 document);
	}

	/// <summary>
	/// Interface for salvataggio 
	/// </summary>
	[ComVisible(true), ComImport()]
	[GuidAttribute("7FD52380-4E07-101B-AE2D-08002B2EC713")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPersistStreamInit
	{
		/// <summary>
		/// In a ComImport interface, the method order must follow the COM vtable order, so
		/// reordering or removing members sends calls to the wrong slots.
		/// </summary>
		void GetClassID([In, Out] ref Guid pClassID );
		/// <summary>
		/// PreserveSig returns the HRESULT as an int instead of throwing: 0 (S_OK) means changed
		/// since the last save, 1 (S_FALSE) means unchanged.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.I4)]
		int IsDirty();
		void Load (
			[In, MarshalAs(UnmanagedType.Interface)] IStream pstm);
		/// <summary>
		/// HtmlSource passes 0 for fClearDirty, so saving to read the HTML leaves the document's
		/// dirty flag as it was.
		/// </summary>
		void Save (
			[In, MarshalAs(UnmanagedType.Interface)] IStream pstm, 
			[In, MarshalAs(UnmanagedType.I4)] int fClearDirty);
		void GetSizeMax([Out, MarshalAs(UnmanagedType.LPArray)] long pcbSize);
		void InitNew();
	}

	[ComImport, Guid("0000000C-0000-0000-C000-000000000046"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IStream
	{
		int Read(IntPtr buf, int len);
		int Write(IntPtr buf, int len);
		[return: MarshalAs(UnmanagedType.I8)]
		long Seek([In, MarshalAs(UnmanagedType.I8)] long dlibMove, int dwOrigin);
		void SetSize([In, MarshalAs(UnmanagedType.I8)] long libNewSize);
		[return: MarshalAs(UnmanagedType.I8)]
		long CopyTo([In, MarshalAs(UnmanagedType.Interface)] IStream pstm,
			[In, MarshalAs(UnmanagedType.I8)] long cb,
			[Out, MarshalAs(UnmanagedType.LPArray)] long[] pcbRead);
		void Commit(int grfCommitFlags);
		void Revert();
		void LockRegion([In, MarshalAs(UnmanagedType.I8)] long libOffset,
			[In, MarshalAs(UnmanagedType.I8)] long cb, int dwLockType);
		void UnlockRegion([In, MarshalAs(UnmanagedType.I8)] long libOffset,
			[In, MarshalAs(UnmanagedType.I8)] long cb, int dwLockType);
		void Stat([Out] System.Runtime.InteropServices.ComTypes.STATSTG pStatstg, int grfStatFlag);
		[return: MarshalAs(UnmanagedType.Interface)]
		IStream Clone();
	}
}
