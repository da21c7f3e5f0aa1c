namespace ManagerServer.HttpHandlers
{
    using System;

    // A page for logged-in users only: HttpApplication sends every other request, this page's too, to the login first.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SecuredAttribute : Attribute
    {
    }
}
