namespace HttpFramework
{
    // Values of a form's enctype.
    public static class Enctype
    {
        public const string MultipartFormData = "multipart/form-data";
    }
}
