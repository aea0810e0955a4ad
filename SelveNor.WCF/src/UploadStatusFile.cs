/*
 * Holds the progress and outcome of one uploaded file. ImportFinalizedState copies post-upload
 * results from another snapshot and reports whether anything changed, and IsFinalized tells
 * whether the file has reached an end state.
 */
namespace SelveNor.WCF
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class UploadStatusFile
    {
        private string _fileName;

        [DataMember]
        public string SourcePath { get; set; }

        [DataMember]
        public string FileName
        {
            // A null or empty stored name falls back to SourcePath, so the getter returns
            // SourcePath as it stands when no name was set.
            get { return !string.IsNullOrEmpty(_fileName) ? _fileName : SourcePath; }
            set { _fileName = value; }
        }

        [DataMember]
        public long BytesTotal { get; set; }

        [DataMember]
        public long BytesUploaded { get; set; }

        [DataMember]
        public string AttachmentId { get; set; }

        [DataMember]
        public Guid ElementId { get; set; }

        [DataMember]
        public DateTime? PlacedInQueue { get; set; }

        [DataMember]
        public DateTime? UploadStarted { get; set; }

        [DataMember]
        public DateTime? UploadFinished { get; set; }

        [DataMember]
        public string Error { get; set; }

        [DataMember]
        public string InfoMessage { get; set; }

        [DataMember]
        public UploadingState State { get; set; }

        [DataMember]
        public bool? IsAvailable { get; set; }

        [DataMember]
        public bool? IsAvInfected { get; set; }

        [DataMember]
        public bool? IsAssembled { get; set; }

        [DataMember]
        public bool? IsProcessed { get; set; }

        /// <summary>
        /// Only the AV, processed, error and info fields are copied; byte counts, timestamps,
        /// State, IsAvailable and IsAssembled keep their values. Comparisons are by value, so null
        /// versus false, or null versus an empty Error, counts as a change. A null source throws
        /// NullReferenceException.
        /// </summary>
        public bool ImportFinalizedState(UploadStatusFile source)
        {
            bool changed = false;
            if (IsAvInfected != source.IsAvInfected)
            {
                changed = true;
                IsAvInfected = source.IsAvInfected;
            }
            if (IsProcessed != source.IsProcessed)
            {
                changed = true;
                IsProcessed = source.IsProcessed;
            }
            if (Error != source.Error)
            {
                changed = true;
                Error = source.Error;
            }
            if (InfoMessage != source.InfoMessage)
            {
                changed = true;
                InfoMessage = source.InfoMessage;
            }

            return changed;
        }
        
        public bool IsFinalized
        {
            get
            {
                // Any one condition is enough, and unknown flags count as false. For example, with
                // IsProcessed null, IsAvailable false and Error empty, the file is not finalized.
                // IsAssembled and InfoMessage play no part.
                return (IsAvInfected ?? false) ||
                       (IsProcessed ?? false) ||
                       (IsAvailable ?? false) ||
                       !string.IsNullOrEmpty(Error);
            }
        }
    }
}
