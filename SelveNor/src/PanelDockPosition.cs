/*
 * Sets a panel's dock side, where Undefined is 0 and so is the default of an unset field.
 */
namespace SelveNor {
	public enum PanelDockPosition {
		Undefined,
		Top,
		Bottom,
		Left,
		Right
	}
}
