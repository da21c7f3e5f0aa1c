namespace ManagerServer.HttpHandlers
{
    using System;

    // A page only users of this role may open (RoleNames); HttpApplication refuses the others.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RoledAttribute : Attribute
    {
        public RoledAttribute(string role)
        {
            Role = role;
        }

        public string Role { get; private set; }
    }
}
