namespace ManagerServer.Extensions
{
    using System;
    using System.Linq;
    using Manager.Model;

    // The reports of a business (Navigation.Reports), as the user may see them.
    public static class Reports
    {
        public sealed class Item
        {
            public string Name;
            public string DisplayName;
            public bool Visible;
        }

        public sealed class Collection
        {
            public Item[] Items;

            public Item CustomerStatements { get { return Items.Single(x => x.Name == "CustomerStatements"); } }

            public Item RemittanceAdvices { get { return Items.Single(x => x.Name == "RemittanceAdvices"); } }

            public Item[] GetAll()
            {
                return Items;
            }
        }

        // fileId: the reports of that business for any user (a user's permissions form), not as the current user sees them
        public static Collection GetReports(this HttpHandler httpHandler, Guid? fileId = null)
        {
            var permissions = fileId == null ? httpHandler.GetCurrentUserPermissions() : null;
            return new Collection
            {
                Items = Navigation.Reports.GetAll().Select(x => new Item
                {
                    Name = x.Namespace,
                    DisplayName = x.DisplayName,
                    Visible = permissions == null || permissions.AccessType != AccessType.CustomAccess || (bool)typeof(UserPermissions).GetField(x.Namespace).GetValue(permissions),
                }).ToArray()
            };
        }
    }
}
