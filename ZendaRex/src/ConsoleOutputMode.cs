namespace SelveNor
{
	/// <summary>
	/// What the console shows, chosen with /c: [s]ilent, [n]ormal, [v]erbose, [a]ttachment ids
	/// only, [m]essage only.
	/// </summary>
	public enum ConsoleOutputMode
	{
		Silent,
		NormalVerbose,
		Verbose,
		ExtendedVerbose,
		AttachmentIdOnly,
		MessageOnly
	}
}
