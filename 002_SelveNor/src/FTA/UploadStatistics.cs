namespace SelveNor.FTA
{
    /// <summary>
    /// Throughput sample of an upload: bytes sent since the last sample and the rate.
    /// </summary>
    [SerializablePortable]
    public class UploadStatistics
    {
        public UploadStatistics(long transferred, long bytesPerSecond)
        {
            Transferred = transferred;
            BytesPerSecond = bytesPerSecond;
        }

        public long Transferred { get; private set; }

        public long BytesPerSecond { get; private set; }
    }
}

namespace SelveNor.FTA.Delegates
{
    // Named by a using in RequestStreamHelper.cs; the upload delegates themselves are in SelveNor.FTA.
}
