// Stand-in for the Plugin.FileUploader package: the values passed to and raised by the uploader.
namespace Plugin.FileUploader.Abstractions
{
    /// <summary>
    /// A file on disk and the form field name it is sent under.
    /// </summary>
    public class FilePathItem
    {
        public string FieldName { get; }
        public string Path { get; }

        public FilePathItem(string fieldName, string path)
        {
            FieldName = fieldName;
            Path = path;
        }
    }

    /// <summary>
    /// Outcome of one upload: the HTTP status (0 when no answer came), the response body or error
    /// text, and the caller's tag.
    /// </summary>
    public class FileUploadResponse
    {
        public string Message { get; }
        public int StatusCode { get; }
        public string Tag { get; }

        public FileUploadResponse(string message, int statusCode, string tag)
        {
            Message = message;
            StatusCode = statusCode;
            Tag = tag;
        }
    }

    /// <summary>
    /// Share of the file sent so far, 0 to 100.
    /// </summary>
    public class FileUploadProgress
    {
        public double Percentage { get; }
        public string Tag { get; }

        public FileUploadProgress(double percentage, string tag)
        {
            Percentage = percentage;
            Tag = tag;
        }
    }
}
