/*
 * Read-only event data holding a start and end index into the HTML source, passed to
 * ShowSourceEventHandler delegates.
 */
using System;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	public class ShowSourceEventArgs : EventArgs
	{
		int _htmlStartIndex;
		int _htmlEndIndex;

		public ShowSourceEventArgs(int htmlStartIndex, int htmlEndIndex)
		{
			this._htmlStartIndex = htmlStartIndex;
			this._htmlEndIndex = htmlEndIndex;
		}
		
		public int HtmlStartIndex {get{return this._htmlStartIndex;}}
		public int HtmlEndIndex {get{return this._htmlEndIndex;}}
	}
}
