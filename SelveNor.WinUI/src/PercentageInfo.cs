/*
 * Serializable value type, hidden from COM, that groups a file name, an element Guid, the bytes
 * uploaded so far and UploadStatistics for one progress report.
 */
using System;
using System.Runtime.InteropServices;
using SelveNor.FTA;

namespace SelveNor
{
    [Serializable]
    [ComVisible(false)]
	public struct PercentageInfo
	{
		public string FileName
        {
            get;
            set;
        }

        public Guid ElementId
        {
            get;
            set;
        }

        public long BytesUploaded
        {
            get;
            set;
        }
        
        public UploadStatistics Statistics
        {
            get;
            set;
        }
	}
}
