namespace ManagerServer.Extensions
{
    public static class BusinessName
    {
        public static string GetBusinessName(this HttpHandler httpHandler)
        {
            return httpHandler.Objects.GetBusinessName(httpHandler.FileID.Value);
        }
    }
}
