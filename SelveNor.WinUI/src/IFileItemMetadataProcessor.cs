/*
 * Defines contracts for processing a FileItem's metadata. The factory hands out a processor for an
 * item. The processor is run under a settable timeout and can be canceled, and it then reports its
 * ProcessingState, output file, error text and failure action.
 */
using System;
using System.IO;

namespace SelveNor
{
    public interface IFileItemMetadataProcessor : IDisposable
    {
        void Run();

        FileInfo ProcessedFile { get; }

        void CancelProcessing();

        ProcessingState State { get; }

        string ErrorMessage { get; }

        TimeSpan Timeout { get; set; }

        MetadataCleanFailureAction MetadataCleanFailureAction { get; }
    }

    public interface IFileItemMetadataProcessorFactory
    {
        IFileItemMetadataProcessor NeedProcess(FileItem item);

        /// <summary>
        /// Returns a disposable, so callers can scope the cached data with a using block.
        /// </summary>
        IDisposable CacheData();
    }
}
