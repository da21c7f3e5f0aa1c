namespace ManagerServer.HttpHandlers
{
    // Concrete page base: also used bare, as the context of the current request (current user, tabs...).
    public class HttpHandler : ManagerServer.HttpHandler
    {
    }
}
