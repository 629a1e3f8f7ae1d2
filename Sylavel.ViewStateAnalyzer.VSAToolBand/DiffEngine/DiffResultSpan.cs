/*
 * Holds one entry of the DifferenceEngine report: a status, the start index in each list and an
 * item count shared by both sides.
 */
namespace Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine
{
	// A block of items of the two lists that share one status
	public class DiffResultSpan
	{
		private DiffResultSpanStatus _status;
		private int _sourceIndex;
		/// <summary>
		/// For a DeleteSource span this holds -Length, and for an AddDestination span SourceIndex
		/// holds -Length, so the side with no items has no index of zero or more.
		/// </summary>
		private int _destIndex;
		/// <summary>
		/// Number of items the span covers, always greater than zero in the report.
		/// </summary>
		private int _length;

		public DiffResultSpan(DiffResultSpanStatus status, int sourceIndex, int destIndex, int length)
		{
			_status = status;
			_sourceIndex = sourceIndex;
			_destIndex = destIndex;
			_length = length;
		}

		public DiffResultSpanStatus Status
		{
			get { return _status; }
		}

		public int SourceIndex
		{
			get { return _sourceIndex; }
		}

		public int DestIndex
		{
			get { return _destIndex; }
		}

		public int Length
		{
			get { return _length; }
		}
	}
}
