using System;

namespace SelveNor.FTA
{
    /// <summary>
    /// Throughput sample of an upload: the rate in bytes per second. The transferred count its
    /// caller passes is not kept: nothing reads it.
    /// </summary>
    [Serializable]
    public class UploadStatistics
    {
        public UploadStatistics(long transferred, long bytesPerSecond)
        {
            BytesPerSecond = bytesPerSecond;
        }

        public long BytesPerSecond { get; private set; }
    }
}

namespace SelveNor.FTA.Delegates
{
    // Named by a using in RequestStreamHelper.cs; the upload delegates themselves are in SelveNor.FTA.
}
