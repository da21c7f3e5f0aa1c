namespace HttpFramework
{
    // A file posted with a multipart form.
    public sealed class HttpFile
    {
        public string Name;

        public string FileName;

        public string ContentType;

        public byte[] Content;
    }
}
