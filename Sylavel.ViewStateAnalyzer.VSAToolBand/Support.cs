/*
 * ViewStateFilters values are powers of two, so Strings | Numbers gives 5.
 */
using System;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	public enum SearchTypes
	{
		ByID,
		ByTagName,
		FreeText
	}

	[Flags()]
	public enum ViewStateFilters
	{
		None = 0,
		Strings = 1,
		Booleans = 2,
		Numbers = 4
	}
}
