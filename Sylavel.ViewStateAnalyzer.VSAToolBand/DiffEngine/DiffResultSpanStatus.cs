namespace Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine
{
	// Descrive lo stato di un blocco risultato di un confronto tra due liste differenti
	public enum DiffResultSpanStatus
	{
		/// <summary>
		/// NoChange is zero, so it is this enum's default value.
		/// </summary>
		NoChange,
		Replace,
		DeleteSource,
		AddDestination
	}
}
