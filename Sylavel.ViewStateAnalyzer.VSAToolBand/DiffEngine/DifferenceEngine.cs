using System;
using System.Collections.Generic;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine
{
	// Compares two lists item by item and reports the blocks that changed
	public class DifferenceEngine
	{
		private DiffStatus[] _sourceStatus;
		private DiffStatus[] _destStatus;

		// Every level gets the longest common subsequence, which is the minimal list of changes.
		public void ProcessDiff(IDiffList source, IDiffList dest, DiffEngineLevel level)
		{
			int n = source.Count();
			int m = dest.Count();
			_sourceStatus = new DiffStatus[n];
			_destStatus = new DiffStatus[m];
			// lcs[i, j]: length of the longest common subsequence of source[i..] and dest[j..]
			int[,] lcs = new int[n + 1, m + 1];
			for (int i = n - 1; i >= 0; i--)
			{
				for (int j = m - 1; j >= 0; j--)
				{
					if (source.GetByIndex(i).CompareTo(dest.GetByIndex(j)) == 0)
						lcs[i, j] = lcs[i + 1, j + 1] + 1;
					else
						lcs[i, j] = Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
				}
			}
			int s = 0, d = 0;
			while (s < n || d < m)
			{
				if (s < n && d < m && source.GetByIndex(s).CompareTo(dest.GetByIndex(d)) == 0)
				{
					_sourceStatus[s++] = DiffStatus.Matched;
					_destStatus[d++] = DiffStatus.Matched;
				}
				else if (d == m || (s < n && lcs[s + 1, d] >= lcs[s, d + 1]))
					_sourceStatus[s++] = DiffStatus.NoMatch;
				else
					_destStatus[d++] = DiffStatus.NoMatch;
			}
		}

		public List<DiffResultSpan> DiffReport()
		{
			List<DiffResultSpan> report = new List<DiffResultSpan>();
			int s = 0, d = 0;
			while (s < _sourceStatus.Length || d < _destStatus.Length)
			{
				int start = s;
				int startDest = d;
				while (s < _sourceStatus.Length && _sourceStatus[s] == DiffStatus.Matched && _destStatus[d] == DiffStatus.Matched)
				{
					s++;
					d++;
				}
				if (s > start)
				{
					report.Add(new DiffResultSpan(DiffResultSpanStatus.NoChange, start, startDest, s - start));
					continue;
				}
				while (s < _sourceStatus.Length && _sourceStatus[s] == DiffStatus.NoMatch)
					s++;
				while (d < _destStatus.Length && _destStatus[d] == DiffStatus.NoMatch)
					d++;
				int replaced = Math.Min(s - start, d - startDest);
				if (replaced > 0)
					report.Add(new DiffResultSpan(DiffResultSpanStatus.Replace, start, startDest, replaced));
				// A span with no item on one side gets -Length there, so that side's range
				// [-Length, 0) holds no index i >= 0.
				if (s - start > replaced)
					report.Add(new DiffResultSpan(DiffResultSpanStatus.DeleteSource, start + replaced, replaced - (s - start), s - start - replaced));
				if (d - startDest > replaced)
					report.Add(new DiffResultSpan(DiffResultSpanStatus.AddDestination, replaced - (d - startDest), startDest + replaced, d - startDest - replaced));
			}
			return report;
		}
	}
}
