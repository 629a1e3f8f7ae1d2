using System;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine
{
	// The interface that must be implemented in order to diff a list of IComparables
	public interface IDiffList
	{
		//returns the number of items in the list
		int Count();
		//returns an item at a given index in the list
		IComparable GetByIndex(int index);
	}
}
