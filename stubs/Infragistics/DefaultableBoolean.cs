// Stand-in for the Infragistics type of the same name, written from the forms' calls (frmConfig).
namespace Infragistics.Win
{
	/// <summary>
	/// A yes/no setting that can also be left to the control's default.
	/// </summary>
	public enum DefaultableBoolean
	{
		Default,
		True,
		False
	}
}
