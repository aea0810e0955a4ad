namespace SelveNor {
	/// <summary>
	/// Defines the possible panel placements.
	/// </summary>
	public enum PanelMode {
		/// <summary>
		/// Not to show panel
		/// </summary>
		None = 0,

		/// <summary>
		/// SelveNor task pane location
		/// </summary>
		TaskPane = 1,

		/// <summary>
		/// SelveNor addin panel location
		/// </summary>
		AdxPanel = 2
	}
}
