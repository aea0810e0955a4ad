// Stand-in for the host (Add-in Express, Outlook forms part), written from the add-in's calls
// (AddinModule's pane host).
namespace AddinExpress.OL
{
	/// <summary>
	/// How a pane region is shown; Normal is shown at its size.
	/// </summary>
	public enum ADXRegionState
	{
		Normal
	}
}
