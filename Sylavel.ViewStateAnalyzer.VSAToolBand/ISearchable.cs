/*
 * FindNew sets up and runs a search; FindNext continues from the last match.
 */
using mshtml;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	public interface ISearchable
	{
		void FindNew(Research research);
		void FindNext();
	}
}
