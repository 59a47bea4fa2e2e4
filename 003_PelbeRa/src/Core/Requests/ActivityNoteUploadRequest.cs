/*
 * Carries the data for uploading an image tied to a clock event: a file path, the raw bytes, the
 * clock event guid, the original file name and a description; no Validate override is declared
 * here.
 */
using System;

namespace PelbeRa.Core.Requests
{
    public class ActivityNoteUploadRequest : BaseRequest
    {
        /// <summary>
        /// Path to the image
        /// </summary>
        public string FileNameWithPath
        {
            get;
            set;
        }

        /// <summary>
        /// Bytes to be uploaded
        /// </summary>
        public byte[] Bytes
        {
            get;
            set;
        }

        public Guid ClockEventGuid
        {
            get;
            set;
        }

        public string OriginalFileName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
