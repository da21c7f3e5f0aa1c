/*
 * Names the roles that a Roled attribute can demand of a page.
 */
namespace ManagerServer.HttpHandlers
{
    public static class RoleNames
    {
        public const string Administrator = "Administrator";
    }
}
