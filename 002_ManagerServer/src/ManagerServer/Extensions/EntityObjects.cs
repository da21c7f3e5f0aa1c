namespace ManagerServer.Extensions
{
    public static class EntityObjects
    {
        // the stored objects of the business the page works on
        public static Manager.Model.Object[] GetEntityObjects(this HttpHandler httpHandler)
        {
            return httpHandler.Objects.Get(httpHandler.FileID.Value);
        }
    }
}
