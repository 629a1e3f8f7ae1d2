/*
 * Adapts a .NET Stream to the IStream interface so COM callers can read, write and seek it. Every
 * other member throws NotSupportedException, so callers must stick to those three operations.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	/// <summary>
	/// IStream COM sopra uno Stream .NET
	/// </summary>
	public class ComStream : IStream
	{
		private Stream stream;

		public ComStream(Stream stream)
		{
			this.stream = stream;
		}

		public int Read(IntPtr buf, int len)
		{
			// Copies through a managed buffer of len bytes. Only the bytes actually read reach
			// buf, and their count, which may be less than len or 0 at the end of the stream, is
			// returned.
			byte[] buffer = new byte[len];
			int read = stream.Read(buffer, 0, len);
			Marshal.Copy(buffer, 0, buf, read);
			return read;
		}

		public int Write(IntPtr buf, int len)
		{
			// Copies all len bytes from native memory before writing, and reports len as written.
			byte[] buffer = new byte[len];
			Marshal.Copy(buf, buffer, 0, len);
			stream.Write(buffer, 0, len);
			return len;
		}

		/// <summary>
		/// STREAM_SEEK_SET, _CUR e _END valgono come SeekOrigin
		/// </summary>
		public long Seek(long dlibMove, int dwOrigin)
		{
			return stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
		}

		public void SetSize(long libNewSize)
		{
			// The members from here on are unsupported and throw.
			throw new NotSupportedException();
		}

		public long CopyTo(IStream pstm, long cb, long[] pcbRead)
		{
			throw new NotSupportedException();
		}

		public void Commit(int grfCommitFlags)
		{
			throw new NotSupportedException();
		}

		public void Revert()
		{
			throw new NotSupportedException();
		}

		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new NotSupportedException();
		}

		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new NotSupportedException();
		}

		public void Stat(System.Runtime.InteropServices.ComTypes.STATSTG pStatstg, int grfStatFlag)
		{
			throw new NotSupportedException();
		}

		public IStream Clone()
		{
			throw new NotSupportedException();
		}
	}
}
