namespace Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine
{
	// The status of the comparison of two pieces of data in the lists
	internal enum DiffStatus
	{
		// We reached line in the given data source
		Matched = 1, 

		// we didn’t find the line in the given data source
		NoMatch = -1,

		// The status of this line is currently unknown – not processed yet.
		Unknown = -2
	}

	// What level of processing to use to do the diff
	public enum DiffEngineLevel
	{
		/// <summary>
		/// FastImperfect is zero, so an unset level defaults to the fastest setting.
		/// </summary>
		FastImperfect, // This is the fastest to process, but it will not give the most minimal list of changes
		Medium,
		SlowPerfect // This is the most comprehensive way to do the diff, will produce the most minimal list of changes
	}
}
