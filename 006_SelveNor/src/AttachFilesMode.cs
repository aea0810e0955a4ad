namespace SelveNor
{
    /// <summary>
    /// Chooses which files an attach operation takes in.
    /// </summary>
    public enum AttachFilesMode
    {
        SpecifiedFilesOnly,

        FolderContents,

        ScanAttachments
    }
}
