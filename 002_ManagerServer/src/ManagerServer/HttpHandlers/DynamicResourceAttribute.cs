namespace ManagerServer.HttpHandlers
{
    using System;

    // A page made anew from the business's data at each request (the framework caches no page, only ~/resources).
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DynamicResourceAttribute : Attribute
    {
    }
}
