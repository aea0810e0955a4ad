namespace SelveNor
{
    /// <summary>
    /// Contract for temp file paths; implementations decide where the temp area lives, and callers
    /// choose a named subfolder or its root.
    /// </summary>
    public interface ITempFileHandler
    {
        /// <summary>
        /// Creates the temp path of a certain file in a folder.
        /// </summary>
        /// <param name="targetFolderName">Name of the target folder.</param>
        /// <param name="fileName">Name of the file.</param>
        string CreateTempFilePath(string targetFolderName, string fileName);

        /// <summary>
        /// Creates the temp path of a certain file in the root of the temp dir.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        string CreateTempFilePath(string fileName);
    }
}
