/*
 * Selects what gets attached: only the given files, a folder's contents, or the result of an
 * attachment scan.
 */
namespace SelveNor
{
    public enum AttachFilesMode
    {
        SpecifiedFilesOnly,

        FolderContents,

        ScanAttachments,
        /// <summary>
        /// From here on each name reuses one of the three values above, so AttachFile and
        /// SecureAttach both equal SpecifiedFilesOnly (0).
        /// </summary>
        AttachFile = SpecifiedFilesOnly,
        SecureAttach = SpecifiedFilesOnly,
        AttachFolder = FolderContents,
        SecureAttachFolder = FolderContents,
        AttachAll = ScanAttachments,
        ATTACH_FILES_SEND = ScanAttachments
    }
}
