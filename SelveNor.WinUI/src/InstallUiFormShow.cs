/*
 * Whether the install form is shown and auto-closed; HideNeverClose is an alias for NoShow.
 */
namespace SelveNor
{
    internal enum InstallUiFormShow
    {
        NoShow,

        ShowButNoAutoClose,

        ShowAndClose,
        HideNeverClose = NoShow
    }
}
